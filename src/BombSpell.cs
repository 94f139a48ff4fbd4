using UnityEngine;

/// <summary>
/// Throws a bomb along the camera on Cast and ends the action once it is gone; crater clears the voxels
/// that the bomb and the missiles blow away.
/// </summary>
public class BombSpell : MonoBehaviour {
	public GameObject bomb;
	public float throwSpeed = 12;
	private bool fired;
	private GameObject thrown;
	private actions controls;

	private void Start() {
		controls = GetComponent<PlayerControl>().controls;
	}

	private void Update() {
		//Throw from the head
		if (!fired && controls.Cast.WasPressed) {
			thrown = Instantiate(bomb, transform.position + 1.5f * Vector3.up, Quaternion.identity);
			Rigidbody r = thrown.GetComponent<Rigidbody>();
			r.isKinematic = false;
			r.velocity = throwSpeed * transform.GetChild(0).TransformDirection(Vector3.forward);
			fired = true;
			GameObject.Find("GameControl").GetComponent<PlayerManager>().tooLate = true;
		}
		//Wait for the bomb to go off
		else if (fired && thrown == null) {
			fired = false;
			GameObject.Find("GameControl").GetComponent<PlayerManager>().finish = true;
		}
	}

	//Clear every voxel within the radius of the position
	public void crater(int radius, Vector3 position) {
		Cubiquity.ColoredCubesVolumeData data = GameObject.Find("GameControl").GetComponent<BlockManager>().blocks.data;
		for (int x = (int)Mathf.Floor(position.x - radius); x <= position.x + radius; x++) {
			for (int y = (int)Mathf.Floor(position.y - radius); y <= position.y + radius; y++) {
				for (int z = (int)Mathf.Floor(position.z - radius); z <= position.z + radius; z++) {
					Vector3 d = new Vector3(x, y, z) - position;
					if (d.x * d.x + d.y * d.y + d.z * d.z <= radius * radius) {
						data.SetVoxel(x, y, z, new Cubiquity.QuantizedColor(0, 0, 0, 0));
					}
				}
			}
		}
	}
}
