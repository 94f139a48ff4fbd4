using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pause and resume for the active player, plus replay and menu navigation.
/// </summary>
public class UIControl : MonoBehaviour {
	[HideInInspector]
	public bool paused;
	public GameObject pauseScreen;
	public GameObject gameScreen;
	private PlayerControl activePlayer;
	private string onScript = string.Empty;

	//Load the same map again
	public void replay() {
		GameObject SettingsObj = new GameObject();
		SettingsObj.name = "SettingsContainer";
		DontDestroyOnLoad(SettingsObj);
		SettingsObj.AddComponent<Settings>().enabled = false;
		// Passes the current voxel data and the match's ammo along so the reloaded scene keeps them.
		SettingsObj.GetComponent<Settings>().map = GameObject.Find("GameControl").GetComponent<BlockManager>().blocks.data;
		SettingsObj.GetComponent<Settings>().artillery = GetComponent<PlayerManager>().artillery;
		Application.LoadLevel(Application.loadedLevelName);
	}

	private void Update() {
		if (GameObject.Find("Players/" + GetComponent<PlayerManager>().turn.ToString()))
			activePlayer = GameObject.Find("Players/" + GetComponent<PlayerManager>().turn.ToString()).GetComponent<PlayerControl>();
		bool pausePressed = false;
		//Check any player's pause key, and then pause game if it's allowed
		foreach (GameObject player in GameObject.Find("GameControl").GetComponent<PlayerManager>().playerList) {
			if (player.GetComponent<PlayerControl>().controls.Pause.WasPressed) {
				pausePressed = true;
			}
		}
		// Pausing is ignored once the win screen shows.
		if (pausePressed && !GameObject.Find("Canvas/Win").activeSelf) {
			if (!paused) {
				onPause();
			}
			else {
				onUnpause();
			}
		}
	}

	//Show Pause Screen and put down attack wheel
	private void onPause() {
		// Cannot pause after an action is under way, so time scale is not frozen mid-resolution.
		if (GameObject.Find("GameControl").GetComponent<PlayerManager>().tooLate) {
			return;
		}
		paused = true;
		// Cleared so a pause with no spell armed arms none on resume.
		onScript = string.Empty;
		activePlayer.choosing = false;
		for (int i = 1; i <= GameObject.Find ("Canvas/GameUI/Wheel").transform.childCount; i++) {
			Destroy (GameObject.Find ("Canvas/GameUI/Wheel/" + i.ToString()));
		}
		gameScreen.SetActive(false);
		pauseScreen.SetActive(true);
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(GameObject.Find("/Canvas/Paused/Resume"));
		Time.timeScale = 0;
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		activePlayer.gameObject.GetComponent<FPControl>().enabled = false;
		foreach (KeyValuePair<string, int> pair in activePlayer.artillery)
		{
			if ((activePlayer.gameObject.GetComponent(pair.Key +"Spell") as MonoBehaviour).enabled) {
				// Remembers the enabled spell so onUnpause can turn back on exactly that one.
				onScript = pair.Key + "Spell";
				(activePlayer.gameObject.GetComponent(pair.Key +"Spell") as MonoBehaviour).enabled = false;
				break;
			} 
		}
	}

	//Restore original values
	public void onUnpause() {
		paused = false;
		pauseScreen.SetActive(false);
		gameScreen.SetActive(true);
		Time.timeScale = 1;
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Locked;
		activePlayer.gameObject.GetComponent<FPControl>().enabled = true;
		if (onScript != string.Empty)
			(activePlayer.gameObject.GetComponent(onScript) as MonoBehaviour).enabled = true;
	}

	public void menu() {
		Application.LoadLevel("Menu");
	}
}
