/*
 * Checks the map, its worlds and the level-select popup end to end: each scene test boots the
 * game, changes saved progress through Content.SetLevelRecord, TempData or the content manager,
 * reloads or taps, and reads the outcome from scene objects, the shared Toolbox state and the
 * lines in Engine.Output, where FSM transitions appear as "[fsm] <path>: <state>". Engine.Output
 * is a list of whole lines, cleared once so a reload's lines can be told from the boot's.
 * BestRecordIsKeptPerDifficulty works on a LevelRecord alone, with no scene.
 */
using System.Linq;
using NUnit.Framework;
using SimpleJSON;
using UnityEngine;
using Record = LevelRecord.DifficultyRecord;

// The map, the worlds and the level-select popup, and the rules they rest on.
public class MapTests
{
	static Toolbox Shared { get { return Singleton<Toolbox>.Shared; } }

	/// <summary>
	/// Full hierarchy path of the object found by that name, since Host.Tap and Host.Find take
	/// paths.
	/// </summary>
	static string PathOf(string name) { return Engine.PathOf(GameObject.Find(name)); }

	static float CameraX { get { return Camera.main.transform.position.x; } }

	/// <summary>
	/// Matches a whole printed line exactly, not a part of one.
	/// </summary>
	static bool Printed(string line) { return Engine.Output.Contains(line); }

	/// <summary>
	/// Null whenever no object named "LevelSelect (open)" exists, which the tests read as the popup
	/// being closed.
	/// </summary>
	static GameObject Popup { get { return GameObject.Find("LevelSelect (open)"); } }

	/// <summary>
	/// Records a finished run of levelId, by default at difficulty One with assist in 30000 ms; the
	/// other numbers are the same for every call.
	/// </summary>
	static void Finish(Content content, int levelId, Difficulty difficulty = Difficulty.One, bool assist = true, int timeInMs = 30000)
	{
		content.SetLevelRecord(levelId, difficulty, assist, timeInMs, 0, 0, 0, 10, 0, 0);
	}

	// Back to the map, as after a result screen.
	static void ReloadMap()
	{
		// Loading the Game scene again rebuilds the map from the saved progress; the second of
		// frames lets the asynchronous load complete before anything is checked.
		DoozyUI.SceneLoader.Instance.LoadSceneAsync("Game");
		Host.Run(1);
	}

	[Test]
	public void MapShowsTheTutorialAndUnlocksTheNextLevelWithItsAnimation()
	{
		Host.Boot();
		// The FSM lines are printed for the button visuals under each level, so Printed must be
		// given these child paths.
		string level1 = PathOf("Level1") + "/LevelButtonVisual(Clone)", level2 = PathOf("Level2") + "/LevelButtonVisual(Clone)";
		Assert.That(GameObject.Find("Tutorial(Clone)"), Is.Not.Null);
		Assert.That(Printed("[fsm] " + level1 + ": Unlock") && Printed("[fsm] " + level2 + ": Lock"));
		Assert.That(GameObject.Find("Level15").GetComponentInChildren<TMPro.TextMeshPro>().text, Is.EqualTo("15"));
		var path = Object.FindObjectOfType<Adventure>().pathPoints;
		// One start point plus four for each of the 14 steps from Level1 to Level15: 1 + 4 * 14 =
		// 57.
		Assert.That(path.Count, Is.EqualTo(1 + 4 * 14));
		// Indices 1 to 4 belong to the step to Level2, ending on its position at index 4; index 3
		// is the approach point just before it.
		Assert.That(path[3], Is.EqualTo(new Vector3(3, 0.5f)), "Level2 is reached from below");
		Assert.That(path[4], Is.EqualTo(GameObject.Find("Level2").transform.position));

		Host.Tap(PathOf("Level2"));
		Assert.That(Popup, Is.Null, "a locked level does not open");
		Host.Tap(PathOf("Level1"));
		Assert.That(Popup, Is.Not.Null);
		// Level names count from 1 and levelId from 0, so Level1 selects 0; the -1 fallback below
		// tells a missing camera key from a stored 0.
		Assert.That(((LevelPropertiesMain)Shared.TempData.selectedLevel).levelId, Is.EqualTo(0));
		Assert.That(PlayerPrefs.GetFloat(PlayerPrefsKeys.CAMERA_POSITION, -1), Is.EqualTo(0));

		Finish(Shared.ContentManager.Active, 0);
		// Cleared so that the Complete and Lock checks see only the lines of the coming reload.
		Engine.Output.Clear();
		ReloadMap();
		Assert.That(Printed("[fsm] " + level1 + ": Complete") && Printed("[fsm] " + level2 + ": Lock"));
		// After three seconds Level2 plays its unlock animation, the camera centres on it and its
		// popup opens with levelId 1 selected.
		Host.Run(3);
		Assert.That(Printed("[fsm] " + level2 + ": UnlockAnimated"));
		Assert.That(CameraX, Is.EqualTo(GameObject.Find("Level2").transform.position.x));
		Assert.That(((LevelPropertiesMain)Shared.TempData.selectedLevel).levelId, Is.EqualTo(1));
		Assert.That(Popup, Is.Not.Null);
	}

	[Test]
	public void WorldButtonsAndModesSwitchBetweenTutorialAndPremium()
	{
		// A unique path in the temp folder handed to both Host.Boot calls, so the second boot
		// reads the world choice the first one saved.
		string prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "map-test-" + System.Guid.NewGuid().ToString("N"));
		Host.Boot(prefs);
		Assert.That(GameObject.Find("PreviousButton"), Is.Null);
		// Index 14 is the last level of the tutorial world, from which the next button leads on to
		// the first premium world and makes non-free content active.
		Object.FindObjectOfType<Adventure>().CenterLevel(14);
		Host.Tap(PathOf("NextButton"));
		Host.Run(1);
		Assert.That(GameObject.Find("Premium1(Clone)"), Is.Not.Null);
		Assert.That(Shared.ContentManager.Active.isFreeContent, Is.False);

		Host.Boot(prefs);
		Assert.That(GameObject.Find("Premium1(Clone)"), Is.Not.Null);
		Host.Tap(PathOf("PreviousButton"));
		Host.Run(1);
		Assert.That(GameObject.Find("Tutorial(Clone)"), Is.Not.Null);

		// ActivateMode switches worlds directly; going back to Tutorial makes Free the active
		// content again and saves 0 under IS_PREMIUM_ADVENTURE.
		Shared.ContentManager.ActivateMode(ContentMode.Premium);
		Host.Run(1);
		Assert.That(GameObject.Find("Premium1(Clone)"), Is.Not.Null);
		Shared.ContentManager.ActivateMode(ContentMode.Tutorial);
		Host.Run(1);
		Assert.That(Shared.ContentManager.Active, Is.SameAs(Shared.ContentManager.Free));
		Assert.That(PlayerPrefs.GetInt(PlayerPrefsKeys.IS_PREMIUM_ADVENTURE), Is.EqualTo(0));
	}

	[Test]
	public void LevelSelectShowsCoinsAndPassesTheChoiceOn()
	{
		Host.Boot();
		Shared.ContentManager.ActivateMode(ContentMode.Premium);
		Host.Run(2);
		Finish(Shared.ContentManager.Active, 0, Difficulty.Two, false, 42000);
		// Finish sets TempData.focusLevel, and clearing it keeps the reload from moving to and
		// opening the next level by itself.
		Shared.TempData.focusLevel = null;
		ReloadMap();
		Host.Tap(PathOf("Level1"));

		string coins = Engine.PathOf(Popup) + "/Details/Coins/";
		Assert.That(Host.Find(coins + "4").activeSelf && !Host.Find(coins + "5").activeSelf);
		Assert.That(Host.Find(coins + "2/button/Outline").activeSelf && !Host.Find(coins + "2/button/Plus").activeSelf);
		Assert.That(Host.Find(coins + "3/button/Outline").activeSelf, Is.False);
		// The record line shows the stored 42000 ms in Util.GetFormattedTimeShort's format.
		Assert.That(Host.Find(Engine.PathOf(Popup) + "/Record/Score").GetComponent<TMPro.TMP_Text>().text, Is.EqualTo(Util.GetFormattedTimeShort(42000)));

		Host.Tap(coins + "3/button");
		Host.Tap(Engine.PathOf(Popup) + "/Difficulty/Assist");
		Host.Run(0.1f);
		// Only the tap that opened the popup broadcast LevelSelect, so choosing coin 3 and
		// switching assist off did not fall through to the map below.
		Assert.That(Engine.Output.Count(l => l == "[fsm] broadcast LevelSelect"), Is.EqualTo(1), "the popup's taps do not reach the map");
		var levelSelect = Popup.GetComponent<LevelSelect>();
		Assert.That(levelSelect.costForCurrentSelection, Is.EqualTo(2));
		Assert.That(Host.Find(Engine.PathOf(Popup) + "/Details/Selection").transform.position.x, Is.EqualTo(Host.Find(coins + "3").transform.position.x));

		Host.Tap(Engine.PathOf(Popup) + "/PlayButton");
		Host.Run(2);
		// Play hands the popup's choice on to TempData: difficulty Three with assist off.
		Assert.That(Shared.TempData.selectedDiff, Is.EqualTo(Difficulty.Three));
		Assert.That(Shared.TempData.assistMode, Is.False);
	}

	[Test]
	public void BestRecordIsKeptPerDifficulty()
	{
		// Built from JSONNull the record starts empty, so its best record is unfinished.
		var record = new LevelRecord(new JSONNull());
		Assert.That(record.GetBestRecord().isFinished, Is.False);
		// At difficulty Two: 50000 with assist sets the first record, 60000 with assist is slower
		// and loses, 70000 without assist wins though slower, and 10000 with assist loses to the
		// assist-free one however fast.
		Assert.That(record.SetRecord(new Record(Difficulty.Two, true, true, 50000)));
		Assert.That(record.SetRecord(new Record(Difficulty.Two, true, true, 60000)), Is.False);
		Assert.That(record.SetRecord(new Record(Difficulty.Two, true, false, 70000)), "a finish without assist beats one with it");
		Assert.That(record.SetRecord(new Record(Difficulty.Two, true, true, 10000)), Is.False);
		Assert.That(record.SetRecord(new Record(Difficulty.One, true, true, 20000)));

		// After the round trip through ToJSON and JSON.Parse the best over all difficulties is
		// still Two, ahead of One's faster 20000 with assist.
		var stored = new LevelRecord(JSON.Parse(record.ToJSON().ToString()));
		Assert.That(stored.GetBestRecord().difficulty, Is.EqualTo(Difficulty.Two));
		Assert.That(stored.GetDifficultyRecord(Difficulty.Two).playTimeInMs, Is.EqualTo(70000));
		Assert.That(stored.GetDifficultyRecord(Difficulty.Two).assistModeUsed, Is.False);
		Assert.That(stored.GetDifficultyRecord(Difficulty.One).playTimeInMs, Is.EqualTo(20000));
		Assert.That(stored.GetDifficultyRecord(Difficulty.Three).isFinished, Is.False);
	}

	[Test]
	public void OnlyTheHighestLevelUnlocksTheNextAndTheLastEndsTheWorld()
	{
		Host.Boot();
		Content content = Shared.ContentManager.Free;
		// Finishing level 0 raises highestLevel to 1 and sets focusLevel to level 1 as Locked, the
		// state from which the map plays the unlock animation.
		Finish(content, 0);
		Assert.That(content.highestLevel, Is.EqualTo(1));
		Assert.That(Shared.TempData.focusLevel.levelId, Is.EqualTo(1));
		Assert.That(Shared.TempData.focusLevel.type, Is.EqualTo(FocusLevelInfo.Type.Locked));

		Shared.TempData.focusLevel = null;
		// A replay of level 0 at another difficulty and a finish of level 5, beyond highestLevel,
		// move neither highestLevel nor focusLevel; the replay still becomes level 0's best
		// record.
		Finish(content, 0, Difficulty.Two);
		Finish(content, 5);
		Assert.That(content.highestLevel, Is.EqualTo(1));
		Assert.That(Shared.TempData.focusLevel, Is.Null);
		Assert.That(content.GetLevelRecordInfo(0).GetBestRecord().difficulty, Is.EqualTo(Difficulty.Two));

		// Levels 1 to 13 in order bring highestLevel to 14, the last index; finishing 14 then
		// leaves it there and marks the world finished instead.
		for (int i = 1; i < 14; i++) Finish(content, i);
		Assert.That(content.highestLevel, Is.EqualTo(14));
		Assert.That(content.hasFinishedLastLevel || Shared.TempData.finishedCurrentWorld, Is.False);
		Finish(content, 14);
		Assert.That(content.highestLevel, Is.EqualTo(14));
		Assert.That(content.hasFinishedLastLevel && Shared.TempData.finishedCurrentWorld);
	}

	[Test]
	public void AfterTheLastLevelTheMapGoesOnToTheNextWorld()
	{
		Host.Boot();
		// With all 15 free levels finished and focusLevel cleared, the reloaded map moves on to
		// the first premium world within two seconds.
		for (int i = 0; i < 15; i++) Finish(Shared.ContentManager.Free, i);
		Shared.TempData.focusLevel = null;
		ReloadMap();
		Host.Run(2);
		Assert.That(GameObject.Find("Premium1(Clone)"), Is.Not.Null);
	}

	[Test]
	public void TutorialPopupFixesTheFirstLevelsToOneWithAssist()
	{
		Host.Boot();
		// Set away from One with assist first, so Play can be seen to override them.
		Shared.TempData.selectedDiff = Difficulty.Three;
		Shared.TempData.assistMode = false;
		Host.Tap(PathOf("Level1"));
		string popup = Engine.PathOf(Popup);
		// For the tutorial levels the popup shows its Tutorial part in place of the difficulty
		// choice.
		Assert.That(Host.Find(popup + "/Tutorial").activeSelf && !Host.Find(popup + "/Difficulty").activeSelf);
		Popup.GetComponent<LevelSelect>().Play();
		Assert.That(Shared.TempData.selectedDiff, Is.EqualTo(Difficulty.One));
		Assert.That(Shared.TempData.assistMode, Is.True);
	}

	[Test]
	public void PlayAtLevelSixOnOneShowsTheDifficultyTipUntilTheNextTap()
	{
		Host.Boot();
		// Levels 0 to 4 finished make Level6, index 5, the highest level, which opens on the
		// default difficulty One.
		for (int level = 0; level < 5; level++) Finish(Shared.ContentManager.Free, level);
		Shared.TempData.focusLevel = null;
		ReloadMap();
		InfoText.HideAll();
		Host.Tap(PathOf("Level6"));
		Host.Run(1);
		Host.Tap(Engine.PathOf(Popup) + "/PlayButton");
		Host.Run(1);
		Assert.That(Object.FindObjectsOfType(typeof(InfoTextElement)).Length == 1 && Popup != null, "the button's click comes as the finger lifts, so that release leaves its tip");
		// A tap elsewhere on screen dismisses the tip.
		Host.TapAt(new Vector2(540, 300));
		Host.Run(1);
		Assert.That(Object.FindObjectsOfType(typeof(InfoTextElement)), Is.Empty);
	}

	[Test]
	public void NextPlayableLevelIsTheFirstUnfinishedOne()
	{
		Host.Boot();
		// With levels 0 and 1 finished, level 2 (named Level3) is the first unfinished one; the
		// camera moves there at once and the level is selected two seconds later.
		Finish(Shared.ContentManager.Free, 0);
		Finish(Shared.ContentManager.Free, 1);
		Shared.TempData.focusLevel = null;
		ReloadMap();
		Object.FindObjectOfType<Adventure>().GoToNextPlayableLevel();
		Assert.That(CameraX, Is.EqualTo(GameObject.Find("Level3").transform.position.x));
		Host.Run(2);
		Assert.That(((LevelPropertiesMain)Shared.TempData.selectedLevel).levelId, Is.EqualTo(2));
	}

	[Test]
	public void SwiperPansWithinTheWorldBoundsAndADragIsNoTap()
	{
		Host.Boot();
		World world = Object.FindObjectOfType<World>();
		// Swipes start on Level1's screen position, so each drag begins over a level button and
		// must not open it.
		Vector3 level1 = Camera.main.WorldToScreenPoint(GameObject.Find("Level1").transform.position);
		// Twelve 900-pixel swipes go further than the world allows, so the camera must stop
		// exactly at maxCamera.
		for (int i = 0; i < 12; i++) Host.Swipe(new Vector2(level1.x, level1.y), new Vector2(level1.x - 900, level1.y));
		Assert.That(CameraX, Is.EqualTo(world.maxCamera));
		Assert.That(Printed("[fsm] broadcast LevelSelect"), Is.False);
		// Twelve swipes the other way stop it at minCamera.
		for (int i = 0; i < 12; i++) Host.Swipe(new Vector2(100, 960), new Vector2(1000, 960));
		Assert.That(CameraX, Is.EqualTo(world.minCamera));
	}
}
