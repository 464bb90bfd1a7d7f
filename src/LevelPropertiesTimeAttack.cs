/*
 * Time-attack level: it always reports content, forces difficulty One without assist, and preloads
 * preloadBoards boards from the board pool. It signals loading when that many have arrived, and
 * its closing line is a time-attack key picked at random.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class LevelPropertiesTimeAttack : LevelPropertiesBase {
    public readonly int timeLimit = 60000; // 1 min
    public readonly int preloadBoards = 5;
    
    public LevelPropertiesTimeAttack() : base(GameType.TimeAttack) {
    }

    public override bool HasContentForDifficulty(Difficulty diff) {
        return true;
    }

    public override void Prepare() {
        base.Prepare();

        // Replaces the difficulty and assist values just copied from TempData, so the selections
        // stored there have no effect in this mode.
        theDifficultyLevel = Difficulty.One;
        theAssistModeFlag = false;

        for (int i = 0; i < preloadBoards; ++i) {
            Singleton<Toolbox>.Shared.BoardPool.GetBoard(gameType, difficulty, (Board aBoard) => {
                boardData.Add(aBoard);

                // With preloadBoards at 5, LevelLoaded fires once, when the fifth board is added.
                if (boardData.Count == preloadBoards) {
                    LevelLoaded();
                }
            });
        }
    }

    public override string GetTitle() {
        return Extensions.Localized("timeattack_finish_title");
    }

    public override string GetSubtitle() {
        return Extensions.Localized("level_finish_subtitle");
    }

    public override string GetSweetTalk() {
        return Extensions.Localized(SweetTalk[UnityEngine.Random.Range(0, SweetTalk.Length)]);
    }

    private static string[] SweetTalk = new string[] {
        "timeattack_finish_sweettalk_1",
        "timeattack_finish_sweettalk_2",
        "timeattack_finish_sweettalk_3",
        "timeattack_finish_sweettalk_4"
    };
}
