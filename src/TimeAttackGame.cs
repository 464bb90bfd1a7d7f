/*
 * Runs time attack: the level ends once play time reaches the level's time limit. Each solved
 * board requests another from the pool and moves on at once, so the number of finished boards is
 * the result.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using DoozyUI;
using TMPro;

/*
 * Time attack game play
 */
public class TimeAttackGame : BaseGame
{
	/// <summary>
	/// Becomes negative once time runs out; UpdateInfo clamps the shown value to zero.
	/// </summary>
	public int timeLeft { get { return properties.timeLimit - thePlayTimeInMs; } }
    public LevelPropertiesTimeAttack properties { get { return theLevelProperties as LevelPropertiesTimeAttack; } }

    protected override void Awake()
	{
		base.Awake();
	}

	protected override void Init(LevelPropertiesBase levelProps)
	{
		base.Init(levelProps);

		Singleton<Toolbox>.Shared.Analytics.SelectContent("DAILY", "TimeAttack");
	}

	protected override void Update()
	{
		// Check end of level here
		if (theHasFinishedLevel == false && timeLeft <= 0)
		{
			// The flag is set before the end sequence starts, so it runs only once; this check
			// comes ahead of base.Update.
			theHasFinishedLevel = true;
			ShowNextEndSequence();
		}

		base.Update();
	}

	// Update all the UI
	protected override void UpdateInfo()
	{
		base.UpdateInfo();

		// Timer
		theTimerLabel.SetText(Util.GetFormattedTime(timeLeft > 0 ? timeLeft : 0));
	}

	// Get next board
	protected override void OnBoardDidSolve()
	{
		// The new board is appended only when board data exists; NextBoard runs right after the
		// request, whether or not the callback has run.
		Singleton<Toolbox>.Shared.BoardPool.GetBoard(theLevelProperties.gameType, theLevelProperties.difficulty, aBoard =>
		{
			if (theAllBoardData != null)
			{
				theAllBoardData.Add(aBoard);
			}
		});
		NextBoard();
	}

	// Create or find next board
	protected override void InitProgress()
	{
		theProgressScript.SetBoardAmount(1);
	}

	protected override void UpdateProgress()
	{
		// The bar always shows one slot beyond the current board: with 3 boards finished, it shows
		// 5 slots and progress 3.
		theProgressScript.SetBoardAmount(theBoardsFinished + 2);
		theProgressScript.SetProgress(theBoardsFinished);
	}

	// Create and store the game result
	protected override GameObject CreateLevelResultScreen()
	{
		GameObject resultScreen = base.CreateLevelResultScreen();

		LevelResultScreen resultScript = resultScreen.GetComponent<LevelResultScreen>();
		resultScript.Set(properties, theBoardsFinished);

		return resultScreen;
	}
}
