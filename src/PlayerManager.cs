/*
 * Sets up a match and then drives its turns. Start takes ammo from a carried-over
 * SettingsContainer, or from defaults overridden by PlayerPrefs. It spawns players on a ring over
 * the terrain, gives each a colour, health bar and input bindings, and picks a random first turn.
 * Each frame the countdown runs, and Skip or a timeout passes the turn unless tooLate is set. When
 * finish is set, wait disables the used spell and charges one ammo. Once a second has passed and
 * all bodies are still, it calls nextTurn, which moves to the next living player or fills the win
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerManager : MonoBehaviour {
	[HideInInspector]
	public int players;
	[HideInInspector]
	public int turn;
	[HideInInspector]
	public int turnSeconds;
	[HideInInspector]
	public bool tooLate;
	[HideInInspector]
	public bool finish;
	[HideInInspector]
	public List<GameObject> playerList = new List<GameObject>();
	[HideInInspector]
	public List<string> dead = new List<string>();
	[HideInInspector]
	public List<Color> pColor = new List<Color>();
	public GameObject player;
	public GameObject health;
	public BlockManager blocks;
	public GameObject winScreen;
	public Dictionary<string, int> artillery = new Dictionary<string, int>();
	public List<Sprite> spellCover = new List<Sprite>();
	public List<string> spellInfo = new List<string>();
	private float countdown;
	private float deathWait;
	private actions controls;

	private void Start() {
		// Time.timeScale is global and outlives scene loads, so a pause left at 0 would otherwise
		// freeze the new match.
		Time.timeScale = 1;
		players = PlayerPrefs.GetInt("players");
		turnSeconds = PlayerPrefs.GetInt("time");
		Settings settings = null;
		//Get values from settings
		if (GameObject.Find("SettingsContainer") != null) {
			settings = GameObject.Find("SettingsContainer").GetComponent<Settings>();
			foreach (KeyValuePair<string, int> pair in settings.artillery) {
				artillery.Add(pair.Key, pair.Value);
			}
			// The container is destroyed once read, so a later load only sees a container that was
			// created anew.
			Destroy(settings.gameObject);
		}
		//Default values
		else {
			artillery.Add("Bomb", 1);
			artillery.Add("Platform", 1);
			artillery.Add("Heal", 1);
			artillery.Add("AirStrike", 1);
			artillery.Add("Jetpack", 1);
			artillery.Add("Mine", 1);
			artillery.Add("Fireball", 1);
			// Keys are copied first because assigning dictionary entries while enumerating that
			// same dictionary throws.
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, int> pair in artillery)
			{
				keys.Add(pair.Key);
			}
			foreach (string key in keys) {
				if (PlayerPrefs.HasKey(key)) {
					artillery[key] = PlayerPrefs.GetInt(key);
				}
			}
		}

		List<Color> uniqueColors = new List<Color>();
		countdown = turnSeconds;
		float startAngle = Random.value * 360;

		//Create players and initialize them
		for (int i = 1; i <= players; i++) {
			GameObject p = null;
			float shortSide = ((blocks.dim.x > blocks.dim.z) ? blocks.dim.z : blocks.dim.x);
			// Spawn points lie on a circle of radius shortSide/3 around the map centre. For
			// example, a 64 by 48 floor gives radius 16 around (32, 24), and with 3 players the
			// integer angles are 120, 240 and 360 plus the random start angle.
			Ray ray = new Ray(new Vector3(blocks.dim.x/2 + shortSide/3 * Mathf.Cos(Mathf.Deg2Rad * (i*360/players + startAngle)), 2 * blocks.dim.y, blocks.dim.z/2 + shortSide/3 * Mathf.Sin(Mathf.Deg2Rad * (i*360/players + startAngle))), Vector3.down);
			Cubiquity.PickVoxelResult blockPicked;
			if (Cubiquity.Picking.PickFirstSolidVoxel(blocks.blocks, ray, (3 * blocks.dim.y), out blockPicked)) {
				Vector3 newPos = new Vector3(blockPicked.volumeSpacePos.x, blockPicked.volumeSpacePos.y + 10, blockPicked.volumeSpacePos.z);
				p = Instantiate(player, newPos, Quaternion.identity);
			}
			else {
				// When the ring point misses solid ground, random columns are retried until a ray
				// hits one.
				while (p == null) {
					ray = new Ray(new Vector3(Random.value * blocks.dim.x, 2 * blocks.dim.y, Random.value * blocks.dim.z), Vector3.down);
					if (Cubiquity.Picking.PickFirstSolidVoxel(blocks.blocks, ray, (3 * blocks.dim.y), out blockPicked)) {
						Vector3 newPos = new Vector3(blockPicked.volumeSpacePos.x, blockPicked.volumeSpacePos.y + 5, blockPicked.volumeSpacePos.z);
						p = Instantiate(player, newPos, Quaternion.identity);
					}
				}
			}
			
			playerList.Add(p);
			// Players are found by the path "Players/" plus this number, which the turn loop and
			// togglePlayer depend on.
			p.name = i.ToString();
			p.transform.SetParent(GameObject.Find("Players").transform);
			p.GetComponent<PlayerControl>().playerNum = i;

			Color newColor = Color.white;
			bool taken;
			do {
				taken = false;
				// Each channel is 0 or 1, giving 8 possible colours; the loop rerolls until the
				// colour differs from every colour already chosen.
				newColor = new Color(Random.Range(0, 2), Random.Range(0, 2), Random.Range(0, 2), 1);
				foreach (Color c in uniqueColors) {
					if (newColor == c) {
						taken = true;
					}
				}
			} while (taken);
			uniqueColors.Add(newColor);
			p.transform.GetChild(1).transform.GetChild(0).GetComponent<Renderer>().material.color = newColor;
			//Initialize HUD
			GameObject h = Instantiate(health);
			h.transform.SetParent(GameObject.Find("Canvas/GameUI/Healthbars").transform);
			RectTransform r = h.GetComponent<RectTransform>();
			// Each bar takes a 5% band from the top. For example, player 2 spans heights .90 to
			// .95 and widths .01 to .25.
			r.anchorMin = new Vector2(.01f, 1 - (.05f * i));
			r.anchorMax = new Vector2(.25f, 1 - .05f * (i-1));
			r.offsetMax = new Vector2(0, 0);
			r.offsetMin = new Vector2(0, 0);
			h.name = i.ToString ();
			// The bar uses the player's colour with alpha lowered by .5.
			h.transform.GetChild(1).transform.GetChild(0).GetComponent<Image>().color = p.transform.GetChild(1).transform.GetChild(0).GetComponent<Renderer>().material.color - new Color(0,0,0,.5f);
			//Set Controls to play for the player
			PlayerControl pc = p.GetComponent<PlayerControl>();
			pc.controls = new actions();
			// If multiple is 0, every player gets both keyboard and controller. If keyboard is 0,
			// player i gets device i-1. Otherwise player 1 has the keyboard, so player i gets
			// device i-2.
			if (PlayerPrefs.GetInt("multiple") == 0) {
				pc.controls.bindKeyboard();
				pc.controls.bindController();
			}
			else if (PlayerPrefs.GetInt("keyboard") == 0) {
				pc.controls.bindController();
				pc.controls.Device = InControl.InputManager.Devices[i-1];
			}
			else if (i == 1) {
				pc.controls.bindKeyboard();
			}
			else {
				pc.controls.bindController();
				pc.controls.Device = InControl.InputManager.Devices[i-2];
			}
		}
		// The integer Random.Range excludes its upper bound, giving 1 to players.
		turn = Random.Range(1, players+1);
		togglePlayer(turn, true);
	}
	
	private void Update() {
		timer ();
		if (Time.timeScale != 0) {
			if (controls.Skip.WasPressed || countdown <= 0) {
				// A turn is not passed once the action has been taken or when one player is left.
				if (!tooLate && GameObject.FindGameObjectsWithTag("Player").Length > 1) {
					nextTurn();
				}
			}
		}
		wait ();
	}

	//Wait for objects to stop moving
	private void wait() {
		if (!finish) {
			return;
		}
		//Player killed, check if bodies are finished forces
		if (deathWait >= 1) {
			bool settled = true;
			for (int i = 1; i <= players; i++) {
				GameObject body = GameObject.Find ("Players/" + i.ToString ());
				if (body && body.GetComponent<Rigidbody> ().velocity != Vector3.zero) {
					settled = false;
				}
			}
			if (settled) {
				nextTurn ();
				deathWait = 0;
				finish = false;
				return;
			}
		}
		//First frame after the action: lock the player and spend the used spell's ammo
		else if (deathWait == 0) {
			tooLate = true;
			//Ignore current weapon spell
			GameObject player = GameObject.Find ("Players/" + turn.ToString ());
			// Hands the player to physics so the blast can move the body.
			player.GetComponent<Rigidbody> ().isKinematic = false;
			player.GetComponent<CharacterController> ().enabled = false;
			player.GetComponent <FPControl> ().enabled = false;
			Dictionary<string, int> artillery = player.GetComponent <PlayerControl>().artillery;
			string key = string.Empty;
			int val = 0;
			foreach (KeyValuePair<string, int> pair in artillery)
			{
				// Spells are looked up by name as the key plus Spell; if several are enabled, the
				// last one found is charged, against the player's own ammo.
				if ((player.GetComponent(pair.Key +"Spell") as MonoBehaviour).enabled) {key = pair.Key; val = pair.Value; (player.GetComponent(pair.Key +"Spell") as MonoBehaviour).enabled = false;}
			}
			// If no spell was enabled, key stays empty and nothing is charged.
			if (key != string.Empty)
				artillery [key] = val - 1;
		}
		deathWait += Time.deltaTime;
	}

	//Pass turn, but check if there's a winner
	public void nextTurn() {
		if (GameObject.FindGameObjectsWithTag("Player").Length == 1) {
			// If the current player is dead, the turn moves first, so the survivor's camera shows
			// the win screen.
			if (GameObject.Find ("Players/" + turn.ToString ()).tag != "Player") {
				setNext ();
			}
			GameObject lastPlayer = GameObject.FindWithTag ("Player");
			lastPlayer.GetComponent<PlayerControl>().enabled = false;
			lastPlayer.tag = "Untagged";
			// dead and pColor grow together, so index i holds the same player in both lists.
			dead.Add (lastPlayer.name);
			pColor.Add (lastPlayer.transform.GetChild(1).transform.GetChild(0).GetComponent<Renderer>().material.color);
			lastPlayer.GetComponent<Rigidbody> ().isKinematic = false;
			lastPlayer.GetComponent<CharacterController> ().enabled = false;
			lastPlayer.GetComponent <FPControl> ().enabled = false;
			foreach (KeyValuePair<string, int> pair in artillery)
			{
				(lastPlayer.GetComponent(pair.Key +"Spell") as MonoBehaviour).enabled = false;
			}
			GameObject.Find ("Canvas/GameUI").SetActive(false);
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			winScreen.SetActive(true);
			UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(GameObject.Find ("Canvas/Win/Menu"));
			Cursor.visible = true;
			//Delete reminaining rank slots
			for (int i = 3; i <= 8; i++) {
				if (i > dead.Count) {
					Destroy (GameObject.Find ("Canvas/Win/Places/" + i.ToString()));
					Destroy (GameObject.Find ("Canvas/Win/People/" + i.ToString()));
				}
			}
			//Set rank labels
			int counter = 1;
			// Walking dead backwards puts the last entry, the survivor, in slot 1.
			for (int i = dead.Count - 1; i >= 0; i--) {
				Text t = GameObject.Find ("Canvas/Win/People/" + counter.ToString()).GetComponent<Text>();
				t.text = "P" + dead[i];
				t.color = pColor[i];
				counter++;
			}
			//Set rank gradient
			for (int i = 1; i <= dead.Count; i++) {
				// Slot k gets band (n-k)/n to (n-k+1)/n. For example, with 3 entries slot 1 spans
				// 2/3 to 1 at the top and slot 3 spans 0 to 1/3.
				RectTransform r = GameObject.Find ("Canvas/Win/Places/" + (dead.Count - i + 1).ToString()).GetComponent<RectTransform>();
				r.anchorMin = new Vector2(0, (float)(i - 1)/dead.Count);
				r.anchorMax = new Vector2(1, (float)i/dead.Count);
				r = GameObject.Find ("Canvas/Win/People/" + (dead.Count - i + 1).ToString()).GetComponent<RectTransform>();
				r.anchorMin = new Vector2(0, (float)(i - 1)/dead.Count);
				r.anchorMax = new Vector2(1, (float)i/dead.Count);
			}
		}
		else {
			setNext();
		}
	}

	//Create a new turn
	private void setNext() {
		tooLate = false;
		PlayerControl current = GameObject.Find("Players/" + turn.ToString()).GetComponent<PlayerControl>();
		//Delete currently active attack selection
		current.choosing = false;
		current.firstSpin = true;
		if (GameObject.Find ("Canvas/GameUI")) {
			//Attack selection wheel
			for (int i = 1; i <= GameObject.Find ("Canvas/GameUI/Wheel").transform.childCount; i++) {
				// Wheel entries are destroyed by their names 1 to childCount.
				Destroy (GameObject.Find ("Canvas/GameUI/Wheel/" + i.ToString ()));
			}

			GameObject.Find("Canvas/GameUI/Wielding").GetComponent<Text>().text = "Unarmed";
			GameObject.Find("Canvas/GameUI/SpellInfo").GetComponent<Text>().text = string.Empty;
		}
		togglePlayer(turn, false);
		//Loop for dead players
		do {
			// Wraps past the last player to 1 and skips numbers whose object is gone. For example,
			// with 4 players, turn 4 moves to 1, or to 2 if Players/1 no longer exists.
			turn++;
			if (turn > players) turn = 1;
		} while (GameObject.Find("Players/" + turn) == null);

		togglePlayer(turn, true);
		controls = GameObject.Find("Players/" + turn.ToString()).GetComponent<PlayerControl>().controls;
	}

	//Rudimentary timer, output "#:##"
	private void timer() {
		countdown -= Time.deltaTime;
		// Both parts are floored and clamped at 0. For example, 75.4 gives "1:15", 5.2 gives
		// "0:05", and a negative countdown gives "0:00".
		float minutes = Mathf.Clamp(Mathf.Floor(countdown/60f), 0, Mathf.Infinity);
		float seconds = Mathf.Clamp(Mathf.Floor(countdown - (minutes*60)), 0, Mathf.Infinity);
		string mSec = minutes.ToString();
		string sSec = seconds.ToString();
		if (seconds < 10) {
			sSec = "0" + sSec;
		}
		//Only update the display while the in-game UI exists
		if (GameObject.Find("Canvas/GameUI") != null) {
			GameObject.Find("Canvas/GameUI/Countdown").GetComponent<Text>().text = mSec + ":" + sSec;
		}
	}

	//Toggle a player between being playable and not playable
	public void togglePlayer(int num, bool active) {
		if (GameObject.Find("Players/" + num.ToString()) == null) {
			return;
		}
		GameObject.Find("Players/" + num.ToString() + "/FirstPersonCharacter").GetComponent<Camera>().enabled = active;
		GameObject.Find("Players/" + num.ToString() + "/FirstPersonCharacter").GetComponent<AudioListener>().enabled = active;
		GameObject.Find ("Players/" + num.ToString ()).GetComponent<CharacterController>().enabled = active; 
		GameObject.Find ("Players/" + num.ToString ()).GetComponent<FPControl>().enabled = active;
		// A kinematic body lets the CharacterController move the active player without physics
		// interfering; the Body model is hidden from its own first-person camera.
		GameObject.Find ("Players/" + num.ToString ()).GetComponent<Rigidbody>().isKinematic = active;
		GameObject.Find ("Players/" + num.ToString () + "/Body").SetActive(!active);
		//Enlarge the health bar of the player whose turn it is
		if (active) {
			RectTransform r = GameObject.Find("Canvas/GameUI/Healthbars/" + num.ToString()).GetComponent<RectTransform>();
			// Widens the active bar to .3 and grows it .01 above and below its band.
			r.anchorMax = new Vector2(.3f, 1 - .05f * (num - 1) + .01f);
			r.anchorMin = new Vector2(.01f, 1 - (.05f * num + .01f));
			controls = GameObject.Find("Players/" + num.ToString()).GetComponent<PlayerControl>().controls;
		}
		//Restore health bar size
		else {
			// Leaving a turn resets the countdown and disables every spell named in this manager's
			// ammo keys.
			countdown = turnSeconds;
			RectTransform r = GameObject.Find("Canvas/GameUI/Healthbars/" + num.ToString()).GetComponent<RectTransform>();
			r.anchorMax = new Vector2(.25f, 1 - (.05f * (num - 1)));
			r.anchorMin = new Vector2(.01f, 1 - (.05f * num));
			//Deactivate all scripts
			foreach (KeyValuePair<string, int> pair in artillery)
			{
				(GameObject.Find ("Players/" + num.ToString()).GetComponent(pair.Key +"Spell") as MonoBehaviour).enabled = false;
			}
		}
	}
}
