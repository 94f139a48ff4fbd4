using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Match settings carried into the next level load: the ammo and the map. Filled by the menu or by a replay.
/// </summary>
public class Settings : MonoBehaviour {
	public Dictionary<string, int> artillery = new Dictionary<string, int>();
	public Cubiquity.ColoredCubesVolumeData map;
}
