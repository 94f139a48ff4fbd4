using UnityEngine;

/// <summary>
/// The voxel map: takes the map a SettingsContainer carries, and keeps the size of the volume.
/// </summary>
public class BlockManager : MonoBehaviour {
	public Cubiquity.ColoredCubesVolume blocks;
	[HideInInspector]
	public Vector3 dim;

	private void Start() {
		GameObject container = GameObject.Find("SettingsContainer");
		if (container != null && container.GetComponent<Settings>().map != null) {
			blocks.data = container.GetComponent<Settings>().map;
		}
		Cubiquity.Region r = blocks.data.enclosingRegion;
		dim = new Vector3(r.upperCorner.x - r.lowerCorner.x + 1, r.upperCorner.y - r.lowerCorner.y + 1, r.upperCorner.z - r.lowerCorner.z + 1);
	}
}
