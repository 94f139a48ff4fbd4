// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.EventSystems), which can't be
// had here: only the members that the game's scripts call, plus the host's entry points (marked so).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cubiquity;

namespace UnityEngine {
	public class HideInInspector : Attribute {}

	public record struct Vector2(float x, float y);

	public record struct Vector3(float x, float y, float z) {
		public static Vector3 zero => new Vector3(0, 0, 0);
		public static Vector3 up => new Vector3(0, 1, 0);
		public static Vector3 down => new Vector3(0, -1, 0);
		public static Vector3 forward => new Vector3(0, 0, 1);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
		public static Vector3 operator *(float f, Vector3 a) => a * f;
	}

	public record struct Quaternion(float x, float y, float z, float w) {
		public static Quaternion identity => new Quaternion(0, 0, 0, 1);
		static Quaternion axis(float degrees, float x, float y, float z) {
			float h = degrees * Mathf.Deg2Rad / 2, s = MathF.Sin(h);
			return new Quaternion(x * s, y * s, z * s, MathF.Cos(h));
		}
		// As Unity: about z, then x, then y.
		public static Quaternion Euler(float x, float y, float z) => axis(y, 0, 1, 0) * axis(x, 1, 0, 0) * axis(z, 0, 0, 1);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
			a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
			return new Vector3(r.x, r.y, r.z);
		}
	}

	public record struct Color(float r, float g, float b, float a) {
		public static Color white => new Color(1, 1, 1, 1);
		public static Color operator -(Color x, Color y) => new Color(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a);
	}

	public record struct Ray(Vector3 origin, Vector3 direction);

	public static class Mathf {
		public const float Deg2Rad = MathF.PI / 180, Infinity = float.PositiveInfinity;
		public static float Cos(float f) => MathF.Cos(f);
		public static float Sin(float f) => MathF.Sin(f);
		public static float Floor(float f) => MathF.Floor(f);
		public static float Round(float f) => MathF.Round(f);
		public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
	}

	public static class Random {
		static System.Random random = new System.Random();
		public static float value => (float)random.NextDouble();
		public static int Range(int min, int max) => random.Next(min, max);
		public static float Range(float min, float max) => min + value * (max - min);
	}

	public static class Time {
		public static float timeScale = 1;
		/// <summary>
		/// Fixed at 0.02 s times timeScale in this stub, while Unity measures the real frame time.
		/// </summary>
		public static float deltaTime => 0.02f * timeScale;
	}

	/// <summary>
	/// In this stub PlayerPrefs holds only ints in memory, and they are lost when the program ends;
	/// Unity also stores floats and strings and saves them to disk.
	/// </summary>
	public static class PlayerPrefs {
		static Dictionary<string, int> ints = new Dictionary<string, int>();
		public static int GetInt(string key) => ints.GetValueOrDefault(key);
		public static bool HasKey(string key) => ints.ContainsKey(key);
		public static void SetInt(string key, int value) => ints[key] = value;
		public static void DeleteAll() => ints.Clear();
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor {
		public static bool visible;
		public static CursorLockMode lockState;
	}

	public class Object {
		public string name;
		internal bool destroyed, kept;
		static bool gone(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b) => gone(a) ? gone(b) : (object)a == b;
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !gone(o);
		internal Object clone() => (Object)MemberwiseClone();

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj) {
			// In this stub only a GameObject is destroyed; passing a component does nothing, while
			// Unity removes that component.
			if (obj is GameObject g && g) GameObject.doomed.Add(g);
		}
		public static void DontDestroyOnLoad(Object target) => target.kept = true;
		public static GameObject Instantiate(GameObject original) {
			GameObject g = original.copy(null);
			g.name = original.name + "(Clone)";
			return g;
		}
		public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
			GameObject g = Instantiate(original);
			g.transform.position = position;
			g.transform.rotation = rotation;
			return g;
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> roots = new List<GameObject>(), doomed = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public string tag = "Untagged";
		public Transform transform;
		public bool activeSelf { get; private set; } = true;
		public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		public GameObject() {
			name = "New Game Object";
			transform = AddComponent<Transform>();
			roots.Add(this);
		}

		// Host entry point, not Unity's API: takes the object out of the scene as a prefab asset.
		public void makePrefab() => roots.Remove(this);

		public void SetActive(bool value) => activeSelf = value;

		public T AddComponent<T>() where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(string type) => components.Find(c => c.GetType().Name == type);

		internal GameObject copy(Transform parent) {
			GameObject g = (GameObject)clone();
			g.components = components.Select(c => (Component)c.clone()).ToList();
			foreach (Component c in g.components) {
				c.gameObject = g;
				if (c is MonoBehaviour m) m.started = false;
			}
			g.transform = g.GetComponent<Transform>();
			g.transform.children = new List<Transform>();
			g.transform.parent = null;
			g.transform.SetParent(parent);
			foreach (Transform child in transform.children) child.gameObject.copy(g.transform);
			return g;
		}

		// Every object in the scene, in hierarchy order.
		internal static List<GameObject> scene() {
			List<GameObject> all = new List<GameObject>();
			void walk(GameObject g) {
				all.Add(g);
				foreach (Transform c in g.transform.children) walk(c.gameObject);
			}
			roots.ForEach(walk);
			return all;
		}

		internal void remove() {
			if (transform.parent is null) roots.Remove(this);
			else transform.parent.children.Remove(transform);
			void kill(GameObject g) {
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
				g.transform.children.ForEach(c => kill(c.gameObject));
			}
			kill(this);
		}

		// A name finds an active object; in a path 'A/B/C' (A a root when it starts with '/'), the parts after
		// A are children of those names, active or not.
		public static GameObject Find(string path) {
			string[] parts = path.TrimStart('/').Split('/');
			foreach (GameObject g in scene()) {
				if (!g.activeInHierarchy || g.name != parts[0] || (path[0] == '/' && g.transform.parent is not null)) continue;
				Transform t = g.transform;
				for (int i = 1; t is not null && i < parts.Length; i++) t = t.children.Find(c => c.gameObject.name == parts[i]);
				if (t is not null) return t.gameObject;
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag) => scene().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public new string name => gameObject.name;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(string type) => gameObject.GetComponent(type);
	}

	public class Transform : Component {
		internal Transform parent;
		internal List<Transform> children = new List<Transform>();
		/// <summary>
		/// Here a plain field: SetParent leaves it alone, and moving a parent does not move its
		/// children, unlike Unity, where a child's world position follows its parent.
		/// </summary>
		public Vector3 position;
		public Quaternion localRotation = Quaternion.identity;
		// The getter composes the parents' rotations; the scripts set it on root objects only.
		public Quaternion rotation {
			get => parent is null ? localRotation : parent.rotation * localRotation;
			set => localRotation = value;
		}
		public int childCount => children.Count;
		public Transform GetChild(int index) => children[index];
		public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

		public void SetParent(Transform newParent) {
			if (parent is null) GameObject.roots.Remove(gameObject);
			else parent.children.Remove(this);
			parent = newParent;
			if (parent is null) GameObject.roots.Add(gameObject);
			else parent.children.Add(this);
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
		internal void call(string method) => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
			?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
	}

	public class Camera : Behaviour {}
	public class AudioListener : Behaviour {}
	public class Sprite : Object {}

	public struct Material {
		public Color color;
	}

	public class Renderer : Behaviour {
		// A struct here, so that each copy of an object has its own material.
		public Material material;
	}

	public class MeshRenderer : Renderer {}

	public class RectTransform : Component {
		public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
	}

	public class Rigidbody : Component {
		internal static List<ColoredCubesVolume> volumes = new List<ColoredCubesVolume>();
		internal static Vector3 gravity = new Vector3(0, -9.81f, 0);
		public bool isKinematic, useGravity = true;
		Vector3 speed;
		public Vector3 velocity {
			get => isKinematic ? Vector3.zero : speed;
			set => speed = value;
		}

		internal void step() {
			if (isKinematic) return;
			if (useGravity) speed += gravity * Time.deltaTime;
			if (!move(transform, speed * Time.deltaTime)) speed = Vector3.zero;
		}

		// Moves by the step unless it ends in a solid voxel of a map volume.
		internal static bool move(Transform t, Vector3 step) {
			if (volumes.Any(v => v.solid(t.position + step))) return false;
			t.position += step;
			return true;
		}
	}

	public class CharacterController : Behaviour {
		float fall;
		public void SimpleMove(Vector3 speed) {
			if (!enabled) return;
			fall += Rigidbody.gravity.y * Time.deltaTime;
			Rigidbody.move(transform, new Vector3(speed.x, 0, speed.z) * Time.deltaTime);
			if (!Rigidbody.move(transform, new Vector3(0, fall * Time.deltaTime, 0))) fall = 0;
		}
	}

	public static class Application {
		public static string loadedLevelName;
		// Host entry point, not Unity's API: the builder of each level's scene.
		public static Dictionary<string, Action> levels = new Dictionary<string, Action>();

		public static void LoadLevel(string name) {
			foreach (GameObject g in GameObject.roots.ToList()) {
				if (!g.kept) g.remove();
			}
			loadedLevelName = name;
			if (levels.TryGetValue(name, out Action build)) build();
		}

		// Host entry point, not Unity's API: one frame (physics, Start, Update, then the Destroys).
		public static void frame() {
			List<Component> live = GameObject.scene().Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();
			Rigidbody.volumes = live.OfType<ColoredCubesVolume>().ToList();
			foreach (Rigidbody body in live.OfType<Rigidbody>()) body.step();
			List<MonoBehaviour> scripts = live.OfType<MonoBehaviour>().ToList();
			foreach (MonoBehaviour m in scripts.Where(m => m.enabled && !m.started)) {
				m.started = true;
				m.call("Start");
			}
			foreach (MonoBehaviour m in scripts.Where(m => m.enabled && m.started).ToList()) {
				if (m.enabled && m.gameObject.activeInHierarchy) m.call("Update");
			}
			foreach (GameObject g in GameObject.doomed.ToList()) {
				if (g) g.remove();
			}
			GameObject.doomed.Clear();
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Behaviour {
		public string text = "";
		public Color color;
	}

	public class Image : Behaviour {
		public Color color;
		public Sprite sprite;
	}
}

namespace UnityEngine.EventSystems {
	public class EventSystem {
		public static EventSystem current = new EventSystem();
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
	}
}
