/*
 * Drives whole matches through Play's start, step and frames input script, then checks the
 * returned screen text, scene objects and the Map volume. The helper properties look up the live
 * scene each time they are read, so they follow every restart and every change of turn. begin,
 * lineUp, choose and fall set up the states that the tests then step through. Because the scene is
 * static, each test starts its own match with Play.start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The engine stand-in's scene is static, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays matches in Play's Arena through typed input, as a user would, and reads the scene.
/// </summary>
public class GameTests {
	/// <summary>
	/// Looked up fresh on each read, so after a new Play.start it finds the new scene's manager.
	/// </summary>
	static PlayerManager manager => GameObject.Find("GameControl").GetComponent<PlayerManager>();
	/// <summary>
	/// Players are named by turn number, e.g. turn 2 finds "Players/2".
	/// </summary>
	static GameObject current => GameObject.Find("Players/" + manager.turn);
	/// <summary>
	/// With two players this is the opponent; with more, it is the first in playerList that is not
	/// current.
	/// </summary>
	static GameObject other => manager.playerList.First(p => p != current);
	static string info => GameObject.Find("Canvas/GameUI/SpellInfo").GetComponent<Text>().text;
	/// <summary>
	/// The body renderer's color is used as each player's identity, compared with health bars and
	/// win-screen names.
	/// </summary>
	static Color body(GameObject p) => p.transform.GetChild(1).GetChild(0).GetComponent<Renderer>().material.color;

	// Starts a match with 60 seconds a turn and lets the players land.
	static void begin(params string[] args) {
		// The caller's settings follow "time=60", e.g. begin("players=2") passes "time=60",
		// "players=2".
		Play.start(args.Prepend("time=60").ToArray());
		Play.frames(100);
	}

	// The current player at z = 4 facing +z, the other far ahead at z = 28.
	static void lineUp() {
		// Both players take current's height, and with x = 16 they stand on one line along z.
		other.transform.position = new Vector3(16, current.transform.position.y, 28);
		current.transform.position = new Vector3(16, current.transform.position.y, 4);
	}

	static void choose(string spell) {
		// Presses Q until SpellInfo starts with the spell's name, at most 8 times; if the spell
		// never shows, Space still confirms whatever is shown.
		for (int i = 0; i < 8 && !info.StartsWith(spell); i++) {
			Play.step("Q");
		}
		Play.step("Space");
	}

	static void fall(GameObject p) {
		// y = -1 puts the player below ground; the one frame lets the game react, passing the turn
		// or ending the match.
		p.transform.position = new Vector3(p.transform.position.x, -1, p.transform.position.z);
		Play.frames(1);
	}

	[Fact]
	public void aMatchStartsFromTheSavedSettings() {
		Play.start("players=3", "time=60", "AirStrike=3");
		string screen = Play.step("1");
		Assert.StartsWith("level=Arena bars=", screen);
		// The second space-separated field holds the bars; exactly one ends with '*', marking the
		// current player.
		Assert.Single(screen.Split(' ')[1].Split(','), bar => bar.EndsWith("*"));
		Assert.Contains("Countdown=0:59 Wielding=Unarmed", screen);
		Play.frames(100);
		HashSet<Color> colors = new HashSet<Color>();
		foreach (GameObject p in manager.playerList) {
			Vector3 at = p.transform.position;
			Assert.InRange(at.y, 3.5f, 4);
			// Every player lands 3.5 to 4 high and 9 to 12 units horizontally from the centre (16,
			// 16).
			Assert.InRange(MathF.Sqrt((at.x - 16) * (at.x - 16) + (at.z - 16) * (at.z - 16)), 9, 12);
			Assert.True(colors.Add(body(p)));
			// Each health bar is its player's body color with alpha lowered by .5.
			Assert.Equal(body(p) - new Color(0, 0, 0, .5f), GameObject.Find("Canvas/GameUI/Healthbars/" + p.name).transform.GetChild(1).GetChild(0).GetComponent<Image>().color);
			Dictionary<string, int> ammo = p.GetComponent<PlayerControl>().artillery;
			// Each player gets its own ammo dictionary: Bomb defaults to 1, AirStrike takes 3 from
			// the settings, and there are 7 spells.
			Assert.NotSame(manager.artillery, ammo);
			Assert.Equal((1, 3, 7), (ammo["Bomb"], ammo["AirStrike"], ammo.Count));
		}
		Vector3[] before = manager.playerList.Select(p => p.transform.position).ToArray();
		Vector3 walker = current.transform.position;
		Play.step("50 W");
		Assert.InRange(current.transform.position.z - walker.z, 4, 6);
		// The +1 counts the walker, so every other player must still be exactly where it was.
		Assert.Equal(3, manager.playerList.Count(p => before.Contains(p.transform.position)) + 1);
	}

	[Fact]
	public void eachPlayerAnswersToItsOwnControls() {
		// Holds the given inputs for one frame and reads each player's Cast state.
		bool[] casting(params string[] held) {
			Play.frames(1, held);
			return manager.playerList.Select(p => p.GetComponent<PlayerControl>().controls.Cast.IsPressed).ToArray();
		}
		Play.start("players=3", "multiple=1", "keyboard=1");
		// Space and pad1 press Cast for the first two of three players, and the third stays idle.
		Assert.Equal(new[] { true, true, false }, casting("Space", "pad1:Action1"));
		Play.start("players=2", "multiple=1", "keyboard=0");
		// With keyboard=0, Space presses nobody's Cast, and pad2 drives the second player.
		Assert.Equal(new[] { false, true }, casting("Space", "pad2:Action1"));
	}

	[Fact]
	public void theClockAndSkipPassTheTurn() {
		Play.start("players=2", "time=3");
		Play.step("1");
		int first = manager.turn;
		// 160 frames overrun the 3-second turn, so the other bar gets the '*' and the new clock
		// already reads 0:02.
		string screen = Play.step("160");
		Assert.NotEqual(first, manager.turn);
		Assert.Contains("bars=" + (first == 1 ? "1,2*" : "1*,2") + " Countdown=0:02", screen);
		Assert.True(GameObject.Find("Players/" + first + "/Body").activeSelf);
		Assert.True(current.GetComponent<FPControl>().enabled);
		// With two players, Tab skips straight back to the first.
		Play.step("Tab");
		Assert.Equal(first, manager.turn);
	}

	[Fact]
	public void theLastOneStandingWinsWithTheRanking() {
		begin("players=3");
		int first = manager.turn;
		fall(current);
		int second = manager.turn;
		Color secondColor = body(current);
		fall(current);
		string screen = Play.step("1");
		// The survivor is 6 - first - second, e.g. first 1 and second 2 rank P3, then P2, then P1.
		Assert.EndsWith($"Menu=Menu Replay=Replay 1=P{6 - first - second} 2=P{second} 3=P{first}", screen);
		Assert.Equal(secondColor, GameObject.Find("Canvas/Win/People/2").GetComponent<Text>().color);
		// Three players build only three places.
		Assert.Null(GameObject.Find("Canvas/Win/Places/4"));
		Assert.True(Cursor.visible);
	}

	[Fact]
	public void turnsSkipTheDeadAndWaitForAnAction() {
		begin("players=3");
		int first = manager.turn;
		// first % 3 + 1 is the player after first, e.g. 3 gives 1; killing them off-turn leaves
		// the turn alone.
		fall(GameObject.Find("Players/" + (first % 3 + 1)));
		Assert.Equal(first, manager.turn);
		Play.step("Tab");
		// Tab skips the dead player, landing two after first, e.g. first 2 gives 1.
		Assert.Equal((first + 1) % 3 + 1, manager.turn);
		// While tooLate is set, Tab does not pass the turn.
		manager.tooLate = true;
		Play.step("Tab");
		Assert.Equal((first + 1) % 3 + 1, manager.turn);
	}

	[Fact]
	public void theWheelPicksASpell() {
		begin("players=2");
		PlayerControl player = current.GetComponent<PlayerControl>();
		Play.step("Q");
		Assert.True(player.choosing);
		// The wheel holds one entry for each of the 7 spells and starts on Bomb.
		Assert.Equal(7, GameObject.Find("Canvas/GameUI/Wheel").transform.childCount);
		Assert.StartsWith("Bomb", info);
		Play.step("Q");
		Assert.Contains("Wielding=Platform", Play.step("Space"));
		Assert.True(current.GetComponent<PlatformSpell>().enabled);
		Assert.False(current.GetComponent<BombSpell>().enabled || player.choosing);
		Assert.Equal(0, GameObject.Find("Canvas/GameUI/Wheel").transform.childCount);
		// A later opening starts on the last choice, and the wheel wraps.
		Play.step("Q");
		Assert.StartsWith("Platform", info);
		// Six presses from Platform, the second entry, wrap round the seven entries back to Bomb.
		for (int i = 0; i < 6; i++) {
			Play.step("Q");
		}
		Assert.StartsWith("Bomb", info);
	}

	[Fact]
	public void theWheelOffersOnlyTheCurrentPlayersSpellsWithAmmo() {
		// Bomb=0 drops Bomb from the wheel, leaving 6 entries that start at Platform.
		begin("players=2", "Bomb=0");
		Play.step("Q");
		Assert.StartsWith("Platform", info);
		Assert.Equal(6, GameObject.Find("Canvas/GameUI/Wheel").transform.childCount);
		Assert.False(other.GetComponent<PlayerControl>().choosing);
		// Looking level marks nothing, so the cast does nothing.
		choose("AirStrike");
		Play.step("Space");
		Assert.False(manager.tooLate);
		Assert.Null(GameObject.Find("Missile0"));
	}

	[Fact]
	public void theAirStrikeCratersAroundTheMarkAndEndsTheTurn() {
		begin("players=2");
		lineUp();
		GameObject caster = current;
		choose("AirStrike");
		// Five frames of looking down put a marked voxel, shown as '*', into the map.
		Play.step("5 DownArrow");
		Assert.Contains('*', Play.map());
		Play.step("Space");
		Assert.NotNull(GameObject.Find("Missile4"));
		Play.frames(300);
		string map = Play.map();
		Assert.DoesNotContain('*', map);
		Assert.Contains('.', map);
		// The turn has passed, and the caster has spent its one AirStrike while the new player
		// keeps its own.
		Assert.Same(other, caster);
		Assert.Equal(0, caster.GetComponent<PlayerControl>().artillery["AirStrike"]);
		Assert.Equal(1, current.GetComponent<PlayerControl>().artillery["AirStrike"]);
		// The spell's end leaves voxel 0,0,0, which was never marked, as it was.
		Assert.Equal(Play.ground, GameObject.Find("Map").GetComponent<Cubiquity.ColoredCubesVolume>().data.GetVoxel(0, 0, 0));
	}

	[Fact]
	public void theBombBlowsACraterAndEndsTheTurn() {
		begin("players=2");
		lineUp();
		GameObject thrower = current;
		choose("Bomb");
		Assert.False(manager.tooLate);
		Play.step("Space");
		Assert.True(manager.tooLate);
		Play.frames(300);
		// The voxel at (16, 3, 11), between the thrower at z = 4 and the other player, is emptied.
		Assert.Equal(0, GameObject.Find("Map").GetComponent<Cubiquity.ColoredCubesVolume>().data.GetVoxel(16, 3, 11).alpha);
		Assert.Same(other, thrower);
		Assert.Equal(0, thrower.GetComponent<PlayerControl>().artillery["Bomb"]);
	}

	[Fact]
	public void theFuseRunsFourSecondsOnlyOnceThrown() {
		begin("players=2");
		lineUp();
		// A bomb copy placed at the centre and never thrown is named Held, so it can be told apart
		// from the thrown clone.
		GameObject held = UnityEngine.Object.Instantiate(current.GetComponent<BombSpell>().bomb, new Vector3(16, 4, 16), Quaternion.identity);
		held.name = "Held";
		choose("Bomb");
		Play.step("190 Space");
		Assert.NotNull(GameObject.Find("Bomb(Clone)"));
		Play.frames(15);
		// The thrown clone is gone 15 frames later, while the unthrown Held copy remains.
		Assert.Null(GameObject.Find("Bomb(Clone)"));
		Assert.NotNull(GameObject.Find("Held"));
	}

	[Fact]
	public void pauseStopsTheClockAndResumeRearmsTheSpell() {
		begin("players=2");
		choose("AirStrike");
		string screen = Play.step("Escape");
		Assert.EndsWith("Resume=Resume Menu=Menu", screen);
		// Pausing selects the Resume button and disables both the armed spell and the first-person
		// control.
		Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);
		Assert.False(current.GetComponent<AirStrikeSpell>().enabled || current.GetComponent<FPControl>().enabled);
		Play.step("100");
		// After 100 paused frames the clock reads 0:57, and resuming re-enables AirStrike.
		Assert.Contains("Countdown=0:57 Wielding=AirStrike", Play.step("Escape"));
		Assert.True(current.GetComponent<AirStrikeSpell>().enabled);
		// A pause with no spell armed arms none on resume.
		Play.step("Tab");
		Play.step("Escape");
		Play.step("click Canvas/Paused/Resume");
		Assert.False(current.GetComponent<AirStrikeSpell>().enabled);
	}

	[Fact]
	public void noPauseDuringAnActionOrOnTheWinScreen() {
		begin("players=2");
		manager.tooLate = true;
		// With tooLate set, Escape does not pause, and the game screen stays up.
		Assert.Contains("Countdown", Play.step("Escape"));
		manager.tooLate = false;
		string loser = current.name;
		fall(current);
		// On the win screen, Escape leaves the ranking showing.
		Assert.EndsWith("1=P" + manager.turn + " 2=P" + loser, Play.step("Escape"));
	}

	[Fact]
	public void replayKeepsTheMapAndTheAmmoAndMenuLeaves() {
		begin("players=2", "Heal=4");
		// Blows a crater at (5, 3, 5) directly, without a turn, so Replay's kept map can be
		// checked.
		current.GetComponent<BombSpell>().crater(3, new Vector3(5, 3, 5));
		fall(current);
		// Replay restarts the Arena with the same two players, keeping the crater and Heal=4.
		Assert.StartsWith("level=Arena bars=1", Play.step("click Canvas/Win/Replay"));
		Assert.Equal(2, manager.playerList.Count);
		Assert.Equal(0, GameObject.Find("Map").GetComponent<Cubiquity.ColoredCubesVolume>().data.GetVoxel(5, 3, 5).alpha);
		Assert.Equal(4, manager.artillery["Heal"]);
		fall(current);
		Assert.StartsWith("level=Menu", Play.step("click Canvas/Win/Menu"));
	}
}
