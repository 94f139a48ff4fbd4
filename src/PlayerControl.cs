using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// A player's controls and ammo; runs the spell wheel on the player's turn and notices the player's
/// death by falling below the map.
/// </summary>
public class PlayerControl : MonoBehaviour {
	[HideInInspector]
	public actions controls;
	[HideInInspector]
	public int playerNum;
	[HideInInspector]
	public bool choosing;
	[HideInInspector]
	public bool firstSpin = true;
	/// <summary>
	/// This player's ammo, a copy of PlayerManager's template made in Start; empty before.
	/// </summary>
	public Dictionary<string, int> artillery = new Dictionary<string, int>();
	private PlayerManager manager;
	// Indices, in artillery order, of the spells on the wheel, and the one the wheel is on.
	private List<int> items = new List<int>();
	private int item;

	private void Start() {
		manager = GameObject.Find("GameControl").GetComponent<PlayerManager>();
		artillery = new Dictionary<string, int>(manager.artillery);
	}

	private void Update() {
		//Fell below the map: dead
		if (transform.position.y < 0) {
			manager.dead.Add(name);
			manager.pColor.Add(transform.GetChild(1).GetChild(0).GetComponent<Renderer>().material.color);
			manager.playerList.Remove(gameObject);
			gameObject.tag = "Untagged";
			if (manager.turn == playerNum) {
				manager.nextTurn();
			}
			Destroy(gameObject);
			return;
		}
		if (manager.turn != playerNum || manager.tooLate || Time.timeScale == 0) {
			return;
		}
		List<string> keys = new List<string>(artillery.Keys);
		//Open the wheel, or turn it to the next spell
		if (controls.Wheel.WasPressed) {
			if (!choosing) {
				items.Clear();
				for (int k = 0; k < keys.Count; k++) {
					if (artillery[keys[k]] > 0) {
						items.Add(k);
					}
				}
				if (items.Count == 0) {
					return;
				}
				for (int i = 0; i < items.Count; i++) {
					GameObject g = new GameObject();
					g.name = (i + 1).ToString();
					g.AddComponent<Image>().sprite = manager.spellCover[items[i]];
					g.transform.SetParent(GameObject.Find("Canvas/GameUI/Wheel").transform);
				}
				choosing = true;
				// A later opening in the same turn starts on the last choice.
				if (firstSpin) {
					item = 0;
					firstSpin = false;
				}
			}
			else {
				item++;
			}
			item %= items.Count;
			GameObject.Find("Canvas/GameUI/SpellInfo").GetComponent<Text>().text = manager.spellInfo[items[item]];
		}
		//Pick the spell the wheel is on
		else if (choosing && controls.Cast.WasPressed) {
			string chosen = keys[items[item]];
			foreach (string key in keys) {
				(GetComponent(key + "Spell") as MonoBehaviour).enabled = key == chosen;
			}
			GameObject.Find("Canvas/GameUI/Wielding").GetComponent<Text>().text = chosen;
			for (int i = 1; i <= GameObject.Find("Canvas/GameUI/Wheel").transform.childCount; i++) {
				Destroy(GameObject.Find("Canvas/GameUI/Wheel/" + i.ToString()));
			}
			choosing = false;
		}
	}
}
