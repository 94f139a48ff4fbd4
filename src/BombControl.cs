using UnityEngine;

/// <summary>
/// The fuse runs only while the bomb is non-kinematic, that is, after launch.
/// </summary>
public class BombControl : MonoBehaviour {
	public bool fired;
	public float fuse = 4;
	private float fuseTime;
	private int explodeState;
	private GameObject player;

	private void Start() {
		player = GameObject.Find("Players/" + GameObject.Find("GameControl").GetComponent<PlayerManager>().turn.ToString());
	}

	private void Update() {
		//Go off once the fuse time has passed
		if (!GetComponent<Rigidbody>().isKinematic) {
			fuseTime += Time.deltaTime;
			//Hide and center the bomb on the voxel grid
			if (fuseTime >= fuse && explodeState == 0) {
				explodeState = 1;
				GetComponent<MeshRenderer>().enabled = false;
				GetComponent<Rigidbody>().useGravity = false;
				// Snapped to whole coordinates so the crater centres on a voxel.
				transform.position = new Vector3(Mathf.Round(transform.position.x), Mathf.Round(transform.position.y), Mathf.Round(transform.position.z));
				transform.rotation = Quaternion.identity;
			}
			//Next frame, blow the crater and remove the bomb
			else if (explodeState == 1) {
				player.GetComponent<BombSpell>().crater(5, transform.position);
				Destroy(gameObject);
			}
		}
	}
}
