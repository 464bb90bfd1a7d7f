/*
 * Runs the memory mode. Each board is first shown for hideAfterTime milliseconds, then every
 * cell's HintCell is told to hide, and play is allowed only after all cells report their label
 * fade-out. A hint shows the cells again for hintTime milliseconds, after which they hide and fade
 * the same way. theState and the countdown in theWaitTimeInMs drive this cycle from Update;
 * solving a board resets the countdown and shows the hourglass.
 */
using SimpleJSON;
using UnityEngine;
using DoozyUI;
using TMPro;

/*
 * Memory game play
 */
public class MemoryGame : BaseGame
{
	// Labels and sprites
	private Transform theWaitTimerTransform;
	private TextMeshPro theWaitTimerLabel;

	// Hint button
	private GameObject theHintButton;
	private UIButton theHintButtonScript;

    // States
    private enum GameState
    {
        Init,       // init all
        Wait,       // look at the board
        Play,       // user can move tiles
        HintWait,   // show hint and look at the board
        Finished    // finished stage
    }
	private GameState theState;

	// Timers
	private int theWaitTimeInMs; // look time or wait time
	/// <summary>
	/// Cells still to report a label fade-out; it is reset to rows × columns before each hide, and
	/// reaching zero moves the state to Play.
	/// </summary>
	private int theFadeRefCount;

    public LevelPropertiesMemory properties { get { return theLevelProperties as LevelPropertiesMemory; } }
	/// <summary>
	/// True only during Wait or HintWait while time remains, so Update hides the cells exactly
	/// once, when the countdown crosses zero.
	/// </summary>
	private bool isWaiting { get { return ((theState == GameState.Wait || theState == GameState.HintWait) && theWaitTimeInMs > 0); } }

	protected override void Awake()
	{
		base.Awake();

		// The labels and sprites
		theWaitTimerTransform = theInterfaceTransform.Find("WaitTimerLabel");
		theWaitTimerLabel = theWaitTimerTransform.GetComponent<TextMeshPro>();

		// Buttons
		theHintButton = theInterfaceTransform.Find("Buttons").Find("Hint").gameObject;
		theHintButtonScript = theHintButton.GetComponent<UIButton>();
	}

	protected override void Init(LevelPropertiesBase levelProps)
	{
		base.Init(levelProps);

		theWaitTimeInMs = properties.hideAfterTime;
		theState = GameState.Init;

		Singleton<Toolbox>.Shared.Analytics.SelectContent("DAILY", "Memory");
	}


	protected override void Update()
	{
		base.Update();

		// Update timer if waiting
		if (isWaiting)
		{
			// Frame time is truncated to whole milliseconds, so a 0.0166 s frame subtracts 16; the
			// value can go below zero.
			theWaitTimeInMs -= (int)(Time.deltaTime * 1000);

			// Hide cells if it's time
			if (isWaiting == false)
			{
				HideCells();
			}
		}
	}

	// Update all the UI
	protected override void UpdateInfo()
	{
		base.UpdateInfo();

		// Timer
		theTimerLabel.SetText(Util.GetFormattedTime(thePlayTimeInMs));
		// Whole seconds rounded up: 2500 ms shows 3, and 0 or less shows 0.
		theWaitTimerLabel.SetText(Mathf.CeilToInt(theWaitTimeInMs / 1000f).ToString());
	}

	protected override void OnBoardDidSolve()
	{
		base.OnBoardDidSolve();

        // Finished keeps isWaiting false, so the refilled countdown does not run and cell taps are
        // ignored until the next board sets Wait.
        theGameDidStart = false;
		theWaitTimeInMs = properties.hideAfterTime;

        // Animate timer
        ShowHourglass();

        theState = GameState.Finished;

        UpdateInfo();
	}

	protected override void BoardDidAppear()
	{
		base.BoardDidAppear();

        theGameDidStart = false;

        for (int row = 0; row < theRows; row++)
        {
            for (int col = 0; col < theColumns; col++)
            {
                // Listeners are cleared first, so repeated calls do not stack handlers on the same
                // cell.
                theGridCells[col, row].GetComponent<Cell>().FadeOutEvent.RemoveAllListeners();
                theGridCells[col, row].GetComponent<Cell>().FadeOutEvent.AddListener(OnCellLabelFadeOut);
            }
        }

        // Every cell must report its fade-out before play begins.
        theFadeRefCount = theRows * theColumns;
        theState = GameState.Wait;
    }

	protected override void DisableUIButtons()
	{
		base.DisableUIButtons();
        EnableUIButton(theHintButton.transform, false);
	}

    private void HideCells()
    {
        theGameDidStart = true;
        // The hint button becomes usable only once the cells start hiding; DisableUIButtons turns
        // it off again.
        EnableUIButton(theHintButton.transform, true);

        HideHourglass();

        for (int row = 0; row < theRows;  row++)
        {
            for (int col = 0; col < theColumns; col++)
            {
                theGridCells[col, row].transform.FindChildren("HintCell")[0].GetComponent<PlayMakerFSM>().SendEvent("HideCell");
            }
        }
    }

    private void OnCellLabelFadeOut()
    {
        // Fade events arriving after the count reaches zero are ignored, so the move to Play
        // happens once per hide.
        if (theFadeRefCount > 0)
        {
            theFadeRefCount--;
            if (theFadeRefCount <= 0)
            {
                theState = GameState.Play;
            }
        }
    }

    private void ShowCells()
    {
        // Reset here so the hide that follows a hint waits for all cells again.
        theFadeRefCount = theRows * theColumns;

        for (int row = 0; row < theRows; row++)
        {
            for (int col = 0; col < theColumns; col++)
            {
                theGridCells[col, row].transform.FindChildren("HintCell")[0].GetComponent<PlayMakerFSM>().SendEvent("ShowCell");
            }
        }
    }

	// When a grid cell is tapped
	protected override void OnCellTap(Cell cell)
	{
        if (theState == GameState.Play)
        {
            base.OnCellTap(cell);
        }
    }

	// When a grid cell is long pressed
	protected override void OnCellLongPress(Cell cell)
	{
	}

	// Create and store the game result
	protected override void ShowResults()
	{
		base.ShowResults();

		// Create game result screen
		iTween.ScaleTo(theHintButton, new Vector3(0, 0), 0.7f);

	}

    public override void OnHintTap()
    {
        // Hints work only in Play, so none can be stacked while cells are still shown or fading.
        if (!theHasFinishedBoard && !theHasFinishedLevel && theState == GameState.Play)
        {
            theHintsUsed++;
            theState = GameState.HintWait;
            // The wait time is set right after the cells are shown; Update counts it down and then
            // hides them again.
            ShowCells();

            // Wait amount
            theWaitTimeInMs = properties.hintTime;
        }

    }

    protected override GameObject CreateLevelResultScreen()
	{
		GameObject resultScreen = base.CreateLevelResultScreen();
		LevelResultScreen resultScript = resultScreen.GetComponent<LevelResultScreen>();

		resultScript.Set(properties, thePlayTimeInMs, theHintsUsed);

		return resultScreen;
	}

    /// <summary>
    /// Target cells do nothing in this mode.
    /// </summary>
    protected override void OnTargetCellTap(Cell cell)
    {
    }

	private void ShowHourglass()
	{
        // Plays animator states by name on this object's Animator.
        GetComponent<Animator>().Play("GameMemoryHourglassShow");
    }

	private void HideHourglass()
	{
        GetComponent<Animator>().Play("GameMemoryHourglassHide");
	}

}
