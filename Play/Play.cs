// The start program: the host's part of the engine. It builds the Arena scene and runs frames from typed input.
using System;
using System.Linq;
using Cubiquity;
using InControl;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host: the Arena scene, the input steps and the screen.
/// </summary>
public static class Play {
	public static readonly string[] spells = { "Bomb", "Platform", "Heal", "AirStrike", "Jetpack", "Mine", "Fireball" };
	static readonly string[] infos = { "Bomb: blows a crater where it lies after 4 s", "Platform", "Heal", "AirStrike: 5 missiles fall around the mark",
		"Jetpack", "Mine", "Fireball" };
	public static readonly QuantizedColor ground = new QuantizedColor(80, 160, 60, 255);

	/// <summary>
	/// Each input line becomes one step and one printed screen line, until end of input. An unknown
	/// key or control name, or a pad number outside 1 to 8, fails inside step with an
	/// ArgumentException or FormatException (the out-of-range index is an ArgumentException too).
	/// That prints "not understood" and the loop goes on; any other exception ends the program.
	/// </summary>
	public static void Main(string[] args) {
		start(args);
		for (string line; (line = Console.ReadLine()) != null;) {
			try {
				Console.WriteLine(step(line));
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException) {
				Console.WriteLine("not understood: " + line);
			}
		}
	}

	/// <summary>
	/// Each argument must be NAME=INT, such as "x=3", which sets PlayerPrefs "x" to 3 after all
	/// earlier prefs are cleared. The arena is then built through Application.LoadLevel.
	/// </summary>
	public static void start(params string[] args) {
		PlayerPrefs.DeleteAll();
		foreach (string arg in args) {
			string[] pair = arg.Split('=');
			PlayerPrefs.SetInt(pair[0], int.Parse(pair[1]));
		}
		InputManager.Devices.Clear();
		// Eight fresh pads, so the tokens pad1 to pad8 reach Devices[0] to Devices[7].
		for (int i = 0; i < 8; i++) {
			InputManager.Devices.Add(new InputDevice());
		}
		// The builder has to be registered before LoadLevel, which clears the scene's roots that
		// are not kept and then calls it.
		Application.levels["Arena"] = arena;
		Application.LoadLevel("Arena");
	}

	// One input line; returns what the screen shows after it.
	public static string step(string line) {
		// With empty entries removed, an empty line gives no words, so one frame runs with nothing
		// held.
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 1 && words[0] == "map") {
			return map() + screen();
		}
		if (words.Length == 2 && words[0] == "click") {
			// The buttons' handlers, as the scene would wire them.
			GameObject button = GameObject.Find(words[1]);
			UIControl ui = GameObject.Find("GameControl")?.GetComponent<UIControl>();
			// Find returns only an active object, and the second check covers an active object
			// whose parent is hidden. "Menu" exists under both Paused and Win, and both call
			// ui.menu(). Any other name runs no handler, but the frame still runs.
			switch (button && button.activeInHierarchy ? button.name : "") {
				case "Resume": ui.onUnpause(); break;
				case "Menu": ui.menu(); break;
				case "Replay": ui.replay(); break;
			}
			frames(1);
			return screen();
		}
		int n = 1;
		// A leading number is a frame count: "30 W A" holds W and A for 30 frames. When the first
		// word is not a number, TryParse leaves n at 0, and the next line turns it back to 1.
		string[] held = words.Length > 0 && int.TryParse(words[0], out n) ? words.Skip(1).ToArray() : words;
		n = Math.Max(n, 1);
		frames(n, held);
		// A release frame after holding. Without it, "Space" twice in a row would give the second
		// step a frame where Space was held both before and now, so WasPressed would be false.
		if (held.Length > 0) {
			frames(1);
		}
		return screen();
	}

	// A Key name, or padK:Control; one not understood throws before the first frame of its step runs.
	static void hold(string token) {
		// "pad2:Action1" holds Action1 on Devices[1]; any other token, such as "Space", is parsed
		// as a keyboard Key.
		string[] pad = token.Split(':');
		if (pad.Length == 2 && pad[0].StartsWith("pad")) {
			InputManager.Devices[int.Parse(pad[0].Substring(3)) - 1].held.Add(Enum.Parse<InputControlType>(pad[1]));
		}
		else {
			InputManager.keys.Add(Enum.Parse<Key>(token));
		}
	}

	/// <summary>
	/// nextFrame empties the held sets, so the tokens are added again on every frame before the
	/// engine frame runs.
	/// </summary>
	public static void frames(int n, params string[] held) {
		for (int i = 0; i < n; i++) {
			InputManager.nextFrame();
			foreach (string token in held) {
				hold(token);
			}
			Application.frame();
		}
	}

	// level=NAME bars=1,2*,3 (the enlarged bar starred), then name=text for every active Text.
	public static string screen() {
		// A sample result: "level=Arena bars=1,2* Wielding=Unarmed".
		string s = "level=" + Application.loadedLevelName + " bars=";
		GameObject bars = GameObject.Find("Canvas/GameUI/Healthbars");
		// With no Healthbars object active, the list stays empty.
		for (int i = 0; bars && i < bars.transform.childCount; i++) {
			Transform bar = bars.transform.GetChild(i);
			s += (i > 0 ? "," : "") + bar.name + (bar.GetComponent<RectTransform>().anchorMax.x > .25f ? "*" : "");
		}
		void texts(Transform t) {
			// Stopping at an object that is itself inactive skips its whole subtree, so only Texts
			// that are active in the hierarchy are listed, in hierarchy order.
			if (!t.gameObject.activeSelf) {
				return;
			}
			Text text = t.GetComponent<Text>();
			if (text) {
				s += " " + t.name + "=" + text.text;
			}
			for (int i = 0; i < t.childCount; i++) {
				texts(t.GetChild(i));
			}
		}
		if (GameObject.Find("Canvas")) {
			texts(GameObject.Find("Canvas").transform);
		}
		return s;
	}

	// The top view, +z up: a player's number, * for a top voxel not of the ground colour, . for an empty
	// column, else the top voxel's height as a letter.
	public static string map() {
		if (!GameObject.Find("Map")) {
			return "";
		}
		ColoredCubesVolumeData data = GameObject.Find("Map").GetComponent<ColoredCubesVolume>().data;
		Transform players = GameObject.Find("Players").transform;
		Region r = data.enclosingRegion;
		string rows = "";
		// Rows run from high z to low, so +z is up, and x runs left to right.
		for (int z = r.upperCorner.z; z >= r.lowerCorner.z; z--) {
			for (int x = r.lowerCorner.x; x <= r.upperCorner.x; x++) {
				char c = '.';
				// The scan goes upward and keeps the last solid voxel, so the highest one decides.
				// In the fresh arena, ground fills y 0 to 3, so each column prints 'd', and a
				// crater that empties y 3 leaves 'c'.
				for (int y = r.lowerCorner.y; y <= r.upperCorner.y; y++) {
					QuantizedColor v = data.GetVoxel(x, y, z);
					if (v.alpha > 0) {
						c = v == ground ? (char)('a' + y - r.lowerCorner.y) : '*';
					}
				}
				// Players are drawn over the terrain at their rounded x and z. A later child
				// overwrites an earlier one in the same cell.
				for (int i = 0; i < players.childCount; i++) {
					Vector3 p = players.GetChild(i).position;
					if (MathF.Round(p.x) == x && MathF.Round(p.z) == z) {
						c = players.GetChild(i).name[0];
					}
				}
				rows += c;
			}
			rows += "\n";
		}
		return rows;
	}

	static GameObject make(string name, GameObject parent) {
		GameObject g = new GameObject();
		g.name = name;
		if (parent) {
			g.transform.SetParent(parent.transform);
		}
		return g;
	}

	static GameObject label(string name, GameObject parent, string text) {
		GameObject g = make(name, parent);
		g.AddComponent<Text>().text = text;
		return g;
	}

	/// <summary>
	/// Taken out of roots, a prefab is never started or updated by frames; only Instantiate copies
	/// of it run.
	/// </summary>
	static GameObject prefab(string name) {
		GameObject g = make(name, null);
		g.makePrefab();
		return g;
	}

	// The Arena scene, with its fields set as the inspector would.
	public static void arena() {
		GameObject control = make("GameControl", null);
		BlockManager blocks = control.AddComponent<BlockManager>();
		PlayerManager manager = control.AddComponent<PlayerManager>();
		UIControl ui = control.AddComponent<UIControl>();
		blocks.blocks = make("Map", null).AddComponent<ColoredCubesVolume>();
		// A 32 by 12 by 32 box; the loops below fill y 0 to 3 with ground and leave y 4 to 11
		// empty.
		blocks.blocks.data = VolumeData.CreateEmptyVolumeData<ColoredCubesVolumeData>(new Region(0, 0, 0, 31, 11, 31));
		for (int x = 0; x < 32; x++) {
			for (int z = 0; z < 32; z++) {
				for (int y = 0; y <= 3; y++) {
					blocks.blocks.data.SetVoxel(x, y, z, ground);
				}
			}
		}
		manager.blocks = blocks;
		make("Players", null);

		GameObject canvas = make("Canvas", null);
		ui.gameScreen = make("GameUI", canvas);
		make("Healthbars", ui.gameScreen);
		label("Countdown", ui.gameScreen, "");
		make("Wheel", ui.gameScreen);
		label("Wielding", ui.gameScreen, "Unarmed");
		label("SpellInfo", ui.gameScreen, "");
		ui.pauseScreen = make("Paused", canvas);
		label("Resume", ui.pauseScreen, "Resume");
		label("Menu", ui.pauseScreen, "Menu");
		// The pause and win screens start inactive, so Find and screen skip them until they are
		// shown.
		ui.pauseScreen.SetActive(false);
		manager.winScreen = make("Win", canvas);
		label("Menu", manager.winScreen, "Menu");
		label("Replay", manager.winScreen, "Replay");
		GameObject places = make("Places", manager.winScreen);
		GameObject people = make("People", manager.winScreen);
		for (int i = 1; i <= 8; i++) {
			make(i.ToString(), places).AddComponent<RectTransform>();
			label(i.ToString(), people, "").AddComponent<RectTransform>();
		}
		manager.winScreen.SetActive(false);
		// spellCover and spellInfo are filled in spells order, index for index.
		for (int i = 0; i < spells.Length; i++) {
			manager.spellCover.Add(new Sprite());
			manager.spellInfo.Add(infos[i]);
		}

		GameObject missile = prefab("Missile");
		missile.AddComponent<Rigidbody>();
		missile.AddComponent<MissileControl>();
		GameObject bomb = prefab("Bomb");
		// The prefab is kinematic so it stays put; BombSpell turns this off on each thrown copy.
		bomb.AddComponent<Rigidbody>().isKinematic = true;
		bomb.AddComponent<MeshRenderer>();
		bomb.AddComponent<BombControl>();
		manager.player = prefab("Player");
		manager.player.tag = "Player";
		manager.player.AddComponent<Rigidbody>();
		manager.player.AddComponent<CharacterController>().enabled = false;
		manager.player.AddComponent<PlayerControl>();
		manager.player.AddComponent<FPControl>().enabled = false;
		manager.player.AddComponent<BombSpell>().bomb = bomb;
		manager.player.AddComponent<AirStrikeSpell>().missile = missile;
		manager.player.AddComponent<PlatformSpell>();
		manager.player.AddComponent<HealSpell>();
		manager.player.AddComponent<JetpackSpell>();
		manager.player.AddComponent<MineSpell>();
		manager.player.AddComponent<FireballSpell>();
		// Every spell starts disabled, found by the name spell + "Spell"; PlayerControl enables
		// only the one picked from the wheel.
		foreach (string spell in spells) {
			(manager.player.GetComponent(spell + "Spell") as MonoBehaviour).enabled = false;
		}
		// This order of children is relied on elsewhere. The camera must be child 0, which
		// BombSpell and FPControl aim by. Body must be child 1, with Mesh as its child 0, whose
		// material colour PlayerControl records on death.
		GameObject eye = make("FirstPersonCharacter", manager.player);
		eye.AddComponent<Camera>().enabled = false;
		eye.AddComponent<AudioListener>().enabled = false;
		make("Mesh", make("Body", manager.player)).AddComponent<MeshRenderer>();
		manager.health = prefab("Healthbar");
		manager.health.AddComponent<RectTransform>();
		make("Background", manager.health);
		make("Fill", make("Health", manager.health)).AddComponent<Image>();
	}
}
