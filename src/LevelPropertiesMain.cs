/*
 * Main-mode level backed by raw JSON for each difficulty. Prepare parses the selected difficulty's
 * "b" array into Board objects, totals their solution steps and then signals loading. Title and
 * closing lines come from localisation keys, and the title carries the one-based level number.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using HutongGames.PlayMaker;

public class LevelPropertiesMain : LevelPropertiesBase {
    /// <summary>
    /// A difficulty counts as available only when its key exists and its node is not JSON null.
    /// </summary>
    protected readonly Dictionary<Difficulty, JSONNode> theRawData;

    public readonly string contentId;
    public readonly int levelId;

    private int theSolutionSteps;
    
    public LevelPropertiesMain(string contentId, int levelId, Dictionary<Difficulty, JSONNode> data) : base(GameType.Main) {
        theRawData = data;
        this.contentId = contentId;
        this.levelId = levelId;
    }

    public int solutionSteps {
        get { return theSolutionSteps; }
    }

    public override bool HasContentForDifficulty(Difficulty diff) {
        return theRawData.ContainsKey(diff) && !theRawData[diff].IsNull;
    }

    public override void Prepare() {
        base.Prepare();

        theSolutionSteps = 0;

        if (HasContentForDifficulty(difficulty)) {
            JSONArray rawBoards = theRawData[difficulty]["b"].AsArray;
            // A missing or non-array "b" entry leaves the board list empty and the step total at
            // zero.
            if (rawBoards != null) {
                foreach (JSONNode boardData in rawBoards.Children) {
                    Board board = new Board(boardData);
                    theBoardData.Add(board);
					theSolutionSteps += board.solutionSteps;
                }
            }
        } else {
            Debug.LogWarning("[LevelPropertiesMain] Missing content for difficulty level #" + (int)difficulty);
        }

        // Called on both paths, so listeners receive LevelLoaded even when no boards were loaded.
        LevelLoaded();
    }

    public override string GetTitle() {
        return Extensions.Localized("level_finish_title", new string[] { (levelId + 1).ToString() });
    }

    public override string GetSubtitle() {
        return Extensions.Localized("level_finish_subtitle");
    }

    public override string GetSweetTalk() {
        // The int overload of Random.Range excludes its upper bound, so any one of the six keys
        // can be picked.
        return Extensions.Localized(SweetTalk[UnityEngine.Random.Range(0, SweetTalk.Length)]);
    }

    private static string[] SweetTalk = new string[] {
        "level_finish_sweettalk_1",
        "level_finish_sweettalk_2",
        "level_finish_sweettalk_3",
        "level_finish_sweettalk_4",
        "level_finish_sweettalk_5",
        "level_finish_sweettalk_6"
    };
}
