/*
 * Runs an air strike in three phases, switched by the fired flag. While aiming, the player's
 * camera ray marks the first solid voxel by inverting its colour, and the shared PickToggle object
 * keeps that position. Pressing Cast drops five missiles over the mark and sets tooLate; once none
 * remain, PlayerManager.finish is set.
 */
using UnityEngine;

public class AirStrikeSpell : MonoBehaviour {
	private bool fired;
	private BlockManager blocks;
	private actions controls;
	private PickToggle toggle;
	public GameObject missile;

	private void Start() {
		blocks = GameObject.Find("GameControl").GetComponent<BlockManager>();
		controls = GetComponent<PlayerControl>().controls;
	}

	private void Update() {
		// The toggler object keeps the mark between frames, and PickToggle undoes the mark once
		// this spell is disabled.
		if (!GameObject.Find("toggler")) {
			GameObject g = new GameObject();
			g.name = "toggler";
			g.AddComponent<PickToggle>();
			toggle = g.GetComponent<PickToggle>();
		}
		if (!fired && controls.Cast.WasPressed && toggle.lastPos != Vector3.zero) {
			//Restore map to original color
			Cubiquity.QuantizedColor c = blocks.blocks.data.GetVoxel((int)toggle.lastPos.x, (int)toggle.lastPos.y, (int)toggle.lastPos.z);
			// Inverting each channel twice returns the original colour, e.g. red 200 becomes 55
			// and then 200 again, so this clears the mark before firing.
			blocks.blocks.data.SetVoxel((int)toggle.lastPos.x, (int)toggle.lastPos.y, (int)toggle.lastPos.z, new Cubiquity.QuantizedColor((byte)(255 - c.red), (byte)(255 - c.green), (byte)(255 - c.blue), 255));
			//Instantiate missiles
			for (int i = 0; i < 5; i++) {
				// Missiles start within 4 units of the mark in x and z and 5 to 10 units above the
				// map's top; the wait phase searches for them by these names.
				GameObject g = Instantiate(missile, new Vector3(toggle.lastPos.x + Random.Range(-4f, 4f), blocks.dim.y + Random.Range(5f, 10f), toggle.lastPos.z + Random.Range(-4f, 4f)), Quaternion.identity);
				g.name = "Missile" + i;
			}
			toggle.lastPos = Vector3.zero;
			fired = true;
			GameObject.Find("GameControl").GetComponent<PlayerManager>().tooLate = true;
		}
		//Mark destination
		else if (!fired) {
			Cubiquity.PickVoxelResult blockPicked;
			Ray ray = new Ray(transform.position + 1.5f * Vector3.up, GameObject.Find("Players/" + name + "/FirstPersonCharacter").transform.TransformDirection( Vector3.forward));
			//If shot is not null and it's a different position than last time, change color
			if (Cubiquity.Picking.PickFirstSolidVoxel(blocks.blocks, ray, 1e3f, out blockPicked) && toggle.lastPos != new Vector3(blockPicked.volumeSpacePos.x, blockPicked.volumeSpacePos.y, blockPicked.volumeSpacePos.z)) {
				Cubiquity.QuantizedColor c = blocks.blocks.data.GetVoxel((int)toggle.lastPos.x, (int)toggle.lastPos.y, (int)toggle.lastPos.z);
				if (toggle.lastPos != Vector3.zero) {
					blocks.blocks.data.SetVoxel((int)toggle.lastPos.x, (int)toggle.lastPos.y, (int)toggle.lastPos.z, new Cubiquity.QuantizedColor((byte)(255 - c.red), (byte)(255 - c.green), (byte)(255 - c.blue), 255));
				}
				toggle.lastPos = new Vector3(blockPicked.volumeSpacePos.x, blockPicked.volumeSpacePos.y, blockPicked.volumeSpacePos.z);
				c = blocks.blocks.data.GetVoxel((int)toggle.lastPos.x, (int)toggle.lastPos.y, (int)toggle.lastPos.z);
				blocks.blocks.data.SetVoxel((int)toggle.lastPos.x, (int)toggle.lastPos.y, (int)toggle.lastPos.z, new Cubiquity.QuantizedColor((byte)(255 - c.red), (byte)(255 - c.green), (byte)(255 - c.blue), 255));
			}
		}
		//Wait for missiles to impact arena
		else if (fired) {
			bool missilesDone = true;
			for (int i = 0; i < 5; i++) {
				if (GameObject.Find ("Missile" + i)) {
					missilesDone = false;
				}
			}
			if (missilesDone) {
				fired = false;
				GameObject.Find("GameControl").GetComponent<PlayerManager>().finish = true;
			}
		}
	}
}

public class MissileControl : MonoBehaviour {
	private BlockManager blocks;
	private BombSpell bombspell;

	private void Start() {
		blocks = GameObject.Find("GameControl").GetComponent<BlockManager>();
		bombspell = GameObject.Find("Players/" + GameObject.Find("GameControl").GetComponent<PlayerManager>().turn.ToString()).GetComponent<BombSpell>();
	}

	private void Update() {
		//Missile no longer falling and inside map area: crater and destroy; below the map: destroy
		if (GetComponent<Rigidbody>().velocity.y >= 0 && transform.position.y < blocks.dim.y) {
			bombspell.crater(4, transform.position);
			Destroy(gameObject);
		}
		else if (transform.position.y < 0) {
			Destroy(gameObject);
		}
	}
}
