// Stand-in for the Cubiquity voxel library, which can't be had here: a box of coloured cubes in memory,
// with only the members that the game's scripts call.
using System;
using UnityEngine;

namespace Cubiquity {
	public record struct QuantizedColor(byte red, byte green, byte blue, byte alpha);

	public record struct Vector3i(int x, int y, int z);

	public class Region {
		public Vector3i lowerCorner, upperCorner;
		public Region(int lowerX, int lowerY, int lowerZ, int upperX, int upperY, int upperZ) {
			lowerCorner = new Vector3i(lowerX, lowerY, lowerZ);
			upperCorner = new Vector3i(upperX, upperY, upperZ);
		}
	}

	public class VolumeData {
		public Region enclosingRegion;
		public static T CreateEmptyVolumeData<T>(Region region) where T : VolumeData, new() {
			return new T { enclosingRegion = region };
		}
	}

	public class ColoredCubesVolumeData : VolumeData {
		QuantizedColor[,,] cubes;
		QuantizedColor[,,] voxels => cubes ??= new QuantizedColor[enclosingRegion.upperCorner.x - enclosingRegion.lowerCorner.x + 1,
			enclosingRegion.upperCorner.y - enclosingRegion.lowerCorner.y + 1, enclosingRegion.upperCorner.z - enclosingRegion.lowerCorner.z + 1];
		bool inside(int x, int y, int z) => Math.Min(x, Math.Min(y, z)) >= 0 && x < voxels.GetLength(0) && y < voxels.GetLength(1) && z < voxels.GetLength(2);

		// Outside the region a voxel is empty and setting it does nothing.
		public QuantizedColor GetVoxel(int x, int y, int z) {
			Vector3i l = enclosingRegion.lowerCorner;
			return inside(x - l.x, y - l.y, z - l.z) ? voxels[x - l.x, y - l.y, z - l.z] : default;
		}
		public void SetVoxel(int x, int y, int z, QuantizedColor color) {
			Vector3i l = enclosingRegion.lowerCorner;
			if (inside(x - l.x, y - l.y, z - l.z)) voxels[x - l.x, y - l.y, z - l.z] = color;
		}
	}

	public class ColoredCubesVolume : MonoBehaviour {
		public ColoredCubesVolumeData data;

		// Voxel (x, y, z) fills the unit cube centred on (x, y, z).
		internal static Vector3i voxel(Vector3 p) => new Vector3i((int)MathF.Round(p.x), (int)MathF.Round(p.y), (int)MathF.Round(p.z));
		internal bool solid(Vector3 p) {
			Vector3i v = voxel(p);
			return data.GetVoxel(v.x, v.y, v.z).alpha > 0;
		}
	}

	public struct PickVoxelResult {
		public Vector3i volumeSpacePos;
	}

	public static class Picking {
		// Walks the ray in small steps up to the distance.
		public static bool PickFirstSolidVoxel(ColoredCubesVolume volume, Ray ray, float distance, out PickVoxelResult result) {
			result = default;
			for (float t = 0; t <= distance; t += 0.05f) {
				Vector3 p = ray.origin + ray.direction * t;
				if (volume.solid(p)) {
					result.volumeSpacePos = ColoredCubesVolume.voxel(p);
					return true;
				}
			}
			return false;
		}
	}
}
