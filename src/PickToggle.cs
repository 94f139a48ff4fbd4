using UnityEngine;

/// <summary>
/// Holds the air strike's marked voxel and clears it when the spell ends.
/// </summary>
public class PickToggle : MonoBehaviour {
	private AirStrikeSpell spell;
	public Vector3 lastPos;

	private void Start() {
		spell = GameObject.Find("Players/" + GameObject.Find("GameControl").GetComponent<PlayerManager>().turn.ToString()).GetComponent<AirStrikeSpell>();
	}

	private void Update() {
		//Once the spell is no longer active, restore the marked voxel and remove itself
		if (!spell || !spell.enabled) {
			// Inverting the marked voxel once more restores its colour; zero means nothing is marked.
			Cubiquity.QuantizedColor c = GameObject.Find("GameControl").GetComponent<BlockManager>().blocks.data.GetVoxel((int)lastPos.x, (int)lastPos.y, (int)lastPos.z);
			if (lastPos != Vector3.zero)
				GameObject.Find("GameControl").GetComponent<BlockManager>().blocks.data.SetVoxel((int)lastPos.x, (int)lastPos.y, (int)lastPos.z, new Cubiquity.QuantizedColor((byte)(255 - c.red), (byte)(255 - c.green), (byte)(255 - c.blue), 255));
			Destroy(gameObject);
		}
	}
}
