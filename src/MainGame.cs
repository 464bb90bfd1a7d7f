/*
 * Runs the main puzzle mode on top of BaseGame: it wires the hint, totals and sum buttons, takes a
 * snapshot of every cell's state before each tap or long press, and rolls those snapshots back on
 * undo. While the hint toggle is on, a cell tap reveals that cell from the board solution instead
 * of changing it, and then hint mode ends. Finishing stores the level record, shrinks the buttons
 * and submits a signed result; until the level is finished, its state can be saved to PlayerPrefs.
 * Free content levels also hide buttons and show tutorial texts according to the highest level
 * reached.
 */
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using TMPro;

/*
 * Main game play
 */
public class MainGame : BaseGame
{
	// Data
	private Transform theTimerTutorialPoint;
	private Transform theProgressTutorialPoint;

	// Moves
	private Transform theMovesTransform;
	private TextMeshPro theMovesLabel;

	// Totals info and button
	private GameObject theTotalsButton;
	private UIButton theTotalsButtonScript;

	// Sum info and button
	private GameObject theSumButton;
	private UIButton theSumButtonScript;

	// Hint button
	private GameObject theHintButton;
	private UIButton theHintButtonScript;

    // History
    private List<string[,]> theHistory;

    public LevelPropertiesMain properties { get { return theLevelProperties as LevelPropertiesMain; } }
    /// <summary>
    /// Dashed frame drawn around the board while hint mode is on; Awake does not look it up, so it
    /// has to be assigned on the component.
    /// </summary>
    public HintDecoration hintDecoration;

	/// <summary>
	/// Child objects are found by name under the interface, timer and progress transforms, so
	/// renaming them in the scene breaks these lookups; OnHint is registered so it runs on every
	/// hint toggle change.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

        theMovesTransform = theInterfaceTransform.Find("MovesLabel");
        theMovesLabel = theMovesTransform.GetComponent<TextMeshPro>();

        theTimerTutorialPoint = theTimerTransform.Find("Tutorial Pointer");
        theProgressTutorialPoint = theProgressTransform.Find("Tutorial Pointer");

        theTotalsButton = theInterfaceTransform.FindChildren("Totals")[0].gameObject;
        theTotalsButtonScript = theTotalsButton.GetComponent<UIButton>();

        theSumButton = theInterfaceTransform.FindChildren("Sum")[0].gameObject;
        theSumButtonScript = theSumButton.GetComponent<UIButton>();

        theHintButton = theInterfaceTransform.Find("Buttons").Find("Hint").gameObject;
        theHintButtonScript = theHintButton.GetComponent<UIButton>();

        // History
        theHistory = new List<string[,]>();

        // Events
        theHintButton.GetComponent<ToggleButton>().OnToggle.AddListener(OnHint);
	}
	
	protected override void Start()
	{
		base.Start();

		// Totals and sum stay disabled until BoardDidAppear enables them, together with the hint
		// button.
		EnableUIButton(theTotalsButton.transform, false);
		EnableUIButton(theSumButton.transform, false);
	}

	protected override void Init(LevelPropertiesBase levelProps)
	{
		base.Init(levelProps);

		// First play means this difficulty of the level has no finished record yet; SubmitResult
		// sends the value as "first".
		theFirstPlay = !Singleton<Toolbox>.Shared.ContentManager.Active.GetLevelRecordInfo(properties.levelId).GetDifficultyRecord(properties.difficulty).isFinished;
		if (Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent)
		{
			// Free levels are reported one-based, so levelId 0 sends free_start_1.
			Singleton<Toolbox>.Shared.Analytics.CustomEvent(string.Format("free_start_{0}", (properties.levelId + 1)));
		}
		else
		{
			Singleton<Toolbox>.Shared.Analytics.CustomEvent(string.Format("start_{0}", levelProps.difficulty.GetNameForEvent()));
		}
		Singleton<Toolbox>.Shared.Analytics.TrackGameScreen(levelProps.difficulty);
	}

	protected override void BoardDidAppear()
	{
		base.BoardDidAppear();

		// Buttons
		EnableUIButton(theHintButton.transform, true);
		EnableUIButton(theTotalsButton.transform, true);
		EnableUIButton(theSumButton.transform, true);
	}

	protected override void DisableUIButtons()
	{
		base.DisableUIButtons();

		// Data items
		EnableUIButton(theTotalsButton.transform, false);
		EnableUIButton(theSumButton.transform, false);
        // The toggle is switched off first, so hint mode cannot stay active while its button is
        // disabled.
        theHintButtonScript.GetComponent<ToggleButton>().Off();
        EnableUIButton(theHintButton.transform, false);
    }

	protected override void OnBoardSolved()
	{
		base.OnBoardSolved();
	}

	// Update all the UI
	protected override void UpdateInfo()
	{
		base.UpdateInfo();

		// Moves
		theMovesLabel.SetText(theMovesMade.ToString());

		// Timer
		theTimerLabel.SetText(Util.GetFormattedTime(thePlayTimeInMs));
	}

	// Create and store the game result
	protected override void ShowResults()
	{
		// After the base behaviour, the record for this level, difficulty and assist mode is
		// stored with every usage counter.
		base.ShowResults();

		// Store results
		Singleton<Toolbox>.Shared.ContentManager.Active.SetLevelRecord(
			properties.levelId,
			properties.difficulty,
			properties.assistModeEnabled,
			playTimeInMs,
			theHintsUsed,
			theSumActiveUsed,
			theSumTotalsUsed,
			theMovesMade,
			theCellExcludesUsed,
			theLineExcludesUsed
		);

		// Create game result screen
		iTween.ScaleTo(theHintButton, new Vector3(0, 0), 0.7f);
		// Sum and totals take 0.85 and 1 second against the hint button's 0.7, so the three shrink
		// one after another.
		iTween.ScaleTo(theSumButton, new Vector3(0, 0), 0.85f);
		iTween.ScaleTo(theTotalsButton, new Vector3(0, 0), 1f);

		Singleton<Toolbox>.Shared.Analytics.TrackGameResultScreen(properties.difficulty);
	}

    protected override void CreateBoard(Board boardData)
    {
        // History is cleared before the base builds the new board, so undo never restores
        // snapshots from an earlier board, whose grid may differ in size.
        theHistory = new List<string[,]>();
        base.CreateBoard(boardData);
    }

    protected override GameObject CreateLevelResultScreen()
	{
		GameObject resultScreen = base.CreateLevelResultScreen();
		LevelResultScreen resultScript = resultScreen.GetComponent<LevelResultScreen>();

		resultScript.Set(
			properties,
			thePlayTimeInMs,
			theMovesMade,
			theHintsUsed,
			theSumActiveUsed,
			theSumTotalsUsed,
			theCellExcludesUsed,
			theLineExcludesUsed
		);

		return resultScreen;
	}

	// When a target cell is tapped
	protected override void OnTargetCellTap(Cell cell)
	{
        // If hint mode is not active, then allow changes
		if (!theHintButton.GetComponent<ToggleButton>().isOn)
		{
            // The snapshot is taken before the base applies the tap, so undo returns to the board
            // as it was before this tap; in hint mode, target taps are ignored.
            SaveBoardStateToHistory();
            base.OnTargetCellTap(cell);
        }
	}

	// When a grid cell is tapped
	protected override void OnCellTap(Cell cell)
	{
        // If hint mode is active then try to hint
        if (theHintButton.GetComponent<ToggleButton>().isOn)
        {
			// Hint receives this cell's solution value. Only when it returns true does the hint
			// count as used, cost one move and end hint mode, which gives one reveal per toggle.
			// No history snapshot is taken for a hint.
			if (cell.Hint(theCurrentBoard.solution[cell.col, cell.row]))
			{
				CheckSolution(cell.col, cell.row);
                DeactivateHintState();
				theHintsUsed++;
                theMovesMade++;

				// Tap indicator
				TapAtPosition(cell.transform.position);

				// Event and sound
				Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_hint");
				Singleton<Toolbox>.Shared.Audio.PlayRandom(TAP_SOUNDS);
				Singleton<Toolbox>.Shared.Vibration.Vibrate(Vibration.Light);
			}
		}
		else
		{
            // Outside hint mode, a tap is recorded in history before the base changes the cell.
            SaveBoardStateToHistory();
            base.OnCellTap(cell);
        }
	}

	// When a grid cell is long pressed
	protected override void OnCellLongPress(Cell cell)
	{
        // If hint mode is not active, then allow changes
		if (!theHintButton.GetComponent<ToggleButton>().isOn)
		{
            // Long presses are ignored while hint mode is on; otherwise they are recorded in
            // history like taps.
            SaveBoardStateToHistory();
            base.OnCellLongPress(cell);
        }
	}

    /// <summary>
    /// Captures each cell's activeStateName by [col, row], using the dimensions of theGridCells; a
    /// slot whose object has no Cell component holds null.
    /// </summary>
    private string[,] GetBoardState()
    {
        string[,] state = new string[theGridCells.GetLength(0), theGridCells.GetLength(1)];
        for (int row=0; row<theGridCells.GetLength(1); row++)
        {
            for (int col=0; col<theGridCells.GetLength(0); col++)
            {
                Cell cell = theGridCells[col, row].GetComponent<Cell>();
                state[col, row] = cell != null ? cell.activeStateName : null;
            }
        }
        return state;
    }

    /// <summary>
    /// Two snapshots are equal when their sizes match and every slot holds the same string by
    /// value, with null matching only null.
    /// </summary>
    private bool CompareBoardStates(string[,] state1, string[,] state2)
    {
        // Compare dimensions first
        if (state1.GetLength(0) != state2.GetLength(0) || state1.GetLength(1) != state2.GetLength(1))
            return false;

        // Compare cell data on the dimensions that match
        for (int row=0; row<state1.GetLength(1); row++)
        {
            for (int col=0; col<state1.GetLength(0); col++)
            {
                if (state1[col, row] != state2[col, row])
                    return false;
            }
        }

        return true;
    }

    private void SaveBoardStateToHistory()
    {
        string[,] newState = GetBoardState();
        // A snapshot identical to the newest one is skipped. With history [A] and board A, nothing
        // is added; with board B, the list becomes [A, B].
        if (theHistory.Count == 0 || !CompareBoardStates(newState, theHistory[theHistory.Count - 1]))
            theHistory.Add(GetBoardState());
    }

    /// <summary>
    /// Drops the newest snapshot when it equals the one just before it, keeping consecutive entries
    /// distinct.
    /// </summary>
    private void TrimHistory()
    {
        // If there are two similar states in the history, remove the last one
        if (theHistory.Count > 1 && CompareBoardStates(theHistory[theHistory.Count-2], theHistory[theHistory.Count-1]))
        {
            Debug.Log("Removing last entry of history because of duplicate");
            theHistory.RemoveAt(theHistory.Count - 1);
        }
    }

    // Tries to undo one state from history, returns when a change was done or no changes available
    private bool Undo()
    {
        // Returns true when history is empty, meaning nothing is left to undo, or when restoring
        // the newest snapshot changed the board; returns false when that snapshot equals the
        // current board.
        if (theHistory.Count > 0)
        {
            string[,] currentState = GetBoardState();
            string[,] oldState = theHistory[theHistory.Count - 1];
            // The entry is removed before it is applied, so each call consumes exactly one
            // snapshot whatever the outcome.
            theHistory.RemoveAt(theHistory.Count - 1);

            for (int row=0; row<theGridCells.GetLength(1); row++)
            {
                for (int col=0; col<theGridCells.GetLength(0); col++)
                {
                    Cell cell = theGridCells[col, row].GetComponent<Cell>();
                    // Slots captured without a Cell hold null and are skipped here as well.
                    if (cell != null)
                        cell.SetState(oldState[col, row]);
                }
            }

            string[,] newState = GetBoardState();

            // The event is sent for every consumed snapshot, including those that changed nothing.
            Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_undo");

            return !CompareBoardStates(currentState, newState);
        }

        return true;
    }

    /// <summary>
    /// Keeps undoing until the board really changes or history runs out; the loop ends because Undo
    /// returns true on an empty history. Example: board B with history [A, B] pops B with no
    /// change, then pops A and restores it. Afterwards the solved checks run as they would after a
    /// tap.
    /// </summary>
    public override void UndoBoardStateFromHistory()
    {
        // Try to undo one state at a time until a change is detected
        if (!Undo())
        {
            // Undo/discard redundant states until possible user changes are found
            while (!Undo()) {}
        }

        // Check solution statuses like we were after a user tap
        if (levelProperties.assistModeEnabled)
        {
            // Update the locks of all cells
            for (int row = 0; row < theRows; row++)
            {
                for (int col = 0; col < theColumns; col++)
                {
                    // Every cell is checked, so line locks match the restored board rather than
                    // the undone one.
                    LockLinesIfSolved(col, row);
                }
            }

            // If board is solved, show solution and proceed
            if (!theHasFinishedBoard && IsBoardSolved())
            {
                OnBoardSolved();
            }
        }
        else
        {
            CheckSolution(0, 0);
        }
    }

    // Execute any needed tutorials for this level
    protected override void CheckTutorialAtStart()
	{
		base.CheckTutorialAtStart();

		// Tutorial panel for first puzzle
		if (Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent)
		{
			int highestLevel = Singleton<Toolbox>.Shared.ContentManager.Active.highestLevel;
			// Levels are keyed by zero-based levelId. For the first six, hint and totals stay
			// hidden until highestLevel reaches 6; through the tenth, the sum button stays hidden
			// until it reaches 10.
			switch (properties.levelId)
			{
				case 0: // First
					if (highestLevel < 6) { theHintButton.SetActive(false); theTotalsButton.SetActive(false); }
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					InfoText.ShowAbove("tutorial_tapping_cells".Localized(), theBoardTransform.gameObject, false);
					break;
				case 1: // Second
					if (highestLevel < 6) { theHintButton.SetActive(false); theTotalsButton.SetActive(false); }
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					InfoText.ShowBelow("tutorial_play_time".Localized(), theTimerTutorialPoint.gameObject, true);
					break;
				case 2: // Third
					if (highestLevel < 6) { theHintButton.SetActive(false); theTotalsButton.SetActive(false); }
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					break;
				case 3: // Fourth
					if (highestLevel < 6) { theHintButton.SetActive(false); theTotalsButton.SetActive(false); }
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					break;
				case 4: // Fifth
					if (highestLevel < 6) { theHintButton.SetActive(false); theTotalsButton.SetActive(false); }
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					InfoText.ShowAbove("tutorial_grid".Localized(), theBoardTransform.gameObject, false, 12);
					break;
				case 5: // Sixth
					if (highestLevel < 6) { theHintButton.SetActive(false); theTotalsButton.SetActive(false); }
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					break;
				case 6: // Seventh
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					InfoText.ShowAbove("tutorial_info_hint".Localized(), theHintButton, true, 12, 0.8f);
					break;
				case 7: // Eighth
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					InfoText.ShowAbove("tutorial_target_sums".Localized(), theTotalsButton, true, 12, 1f);
					break;
				case 8: // Ninth
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					InfoText.ShowAbove("tutorial_exclude".Localized(), theBoardTransform.gameObject, false);
					break;
				case 9: // Tenth
					if (highestLevel < 10) { theSumButton.SetActive(false); }
					// With assist mode on, the pro-mode-disabled text is shown; otherwise the
					// enabled one is shown.
					InfoText.ShowAbove((theLevelProperties.assistModeEnabled ? "tutorial_pro_mode_disabled" : "tutorial_pro_mode_enabled").Localized(), theBoardTransform.gameObject, false);
					break;
				case 10: // 11th
					InfoText.ShowAbove("tutorial_active_sum".Localized(), theSumButton, true, 14, 0.8f);
					break;
				case 13: // 14th
					InfoText.ShowAbove("tutorial_mark_line".Localized(), theBoardTransform.gameObject, false);
					break;
				// LevelIds 11, 12 and any above 13 get no tutorial.
				default: break;
			}
		}
	}

	// Execute tutorial for second board
	protected override void CheckTutorialAfterBoard()
	{
		base.CheckTutorialAfterBoard();

		if (Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent)
		{
			var levelId = properties.levelId;

			// Tutorial for second board
			if (levelId == 9 && theBoardsFinished == 1 && !theHasFinishedLevel) {
				InfoText.ShowBelow("tutorial_multi_boards".Localized(), theProgressTutorialPoint.gameObject, true);
			}
		}
	}

	// On hint button toggle
	public void OnHint()
	{
        // Activate or deactivate hint mode
		if (theHintButton.GetComponent<ToggleButton>().isOn)
		{
			ActivateHintState();
		}
		else
		{
			DeactivateHintState();
		}
    }

    /// <summary>
    /// When the board or level is finished, no sound plays, no frame is shown, and the toggle is
    /// left as it is.
    /// </summary>
    private void ActivateHintState()
    {
        // Activate hint mode only if the board and level are not finished
        if (!theHasFinishedBoard && !theHasFinishedLevel)
        {
            // Play sound
            Singleton<Toolbox>.Shared.Audio.Play("HintOn");

            // Create decoration
            hintDecoration.Show(boardTopLeft, boardBottomRight);
        }
    }

    /// <summary>
    /// Used both when the toggle is switched off and after a successful hint; it always plays the
    /// off sound, fades the frame out and forces the toggle off.
    /// </summary>
    private void DeactivateHintState()
    {
        // Play sound
        Singleton<Toolbox>.Shared.Audio.Play("HintOff");

        hintDecoration.Hide();

        theHintButton.GetComponent<ToggleButton>().Off();
    }

    protected override JSONArray RestoreGameState(JSONNode from)
    {
        return base.RestoreGameState(from);
    }

    protected override void StoreGameState(JSONNode into)
    {
        base.StoreGameState(into);

        // levelId is written after the base fields, so the saved state records which level it
        // belongs to.
        into.Add("levelId", new JSONNumber(properties.levelId));
    }

    public override void SaveGameState()
    {
        // State is saved only while the level is unfinished; a finished level deletes any saved
        // state instead.
        if (theHasFinishedLevel == false)
        {
            JSONObject data = new JSONObject();
            StoreGameState(data);

            // A null JSON string is stored as empty text under SAVED_GAME_STATE.
            PlayerPrefs.SetString("SAVED_GAME_STATE", Util.JSONToString(data) ?? string.Empty);
        }
        else
        {
            DeleteGameState();
        }
    }

    protected override void SubmitResult()
    {
        // Seconds since the Unix epoch in UTC, as a fractional number formatted with the current
        // culture.
        string date = DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds.ToString();
        string content = Singleton<Toolbox>.Shared.ContentManager.Active.id;
        string level = properties.levelId.ToString();
        string difficulty = ((int)properties.difficulty).ToString();
        string time = playTimeInMs.ToString();
        string moves = theMovesMade.ToString();
        string minMoves = properties.solutionSteps.ToString();
        string excludes = theCellExcludesUsed.ToString();
        string hints = theHintsUsed.ToString();
        string retries = Singleton<Toolbox>.Shared.TempData.levelRetries.ToString();
        string first = theFirstPlay ? "1" : "0";
        // expert is the inverse of assist mode: "1" when assist is off.
        string expert = properties.assistModeEnabled ? "0" : "1";
        // SignData receives the twelve values in the same order as the dictionary below lists
        // them.
        string signature = Singleton<Toolbox>.Shared.CommManager.SignData(date, content, level, difficulty, time, moves, minMoves, excludes, hints, retries, first, expert);
        Dictionary<string, string> data = new Dictionary<string, string>
        {
            { "date", date },
            { "content", content },
            { "level", level },
            { "difficulty", difficulty },
            { "time", time },
            { "moves", moves },
            { "minmoves", minMoves },
            { "excludes", excludes },
            { "hints", hints },
            { "retries", retries },
            { "first", first },
            { "expert", expert }
        };
        Singleton<Toolbox>.Shared.CommManager.PostRequest("https://results.example", "/game/result", data, null, signature);
    }
}
