/*
 * Memory-mode level that always reports content for every difficulty, fixes difficulty One without
 * assist, and asks the board pool for boardCount boards. LevelLoaded fires once the last requested
 * board has arrived. Its closing line is a memory key picked at random.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class LevelPropertiesMemory : LevelPropertiesBase {
    public readonly int hintTime = 1000; // 1 s
    public readonly int hideAfterTime = 10000; // 10 s
    public readonly int boardCount = 3;
    
    public LevelPropertiesMemory() : base(GameType.Memory) {
    }

    public override bool HasContentForDifficulty(Difficulty diff) {
        return true;
    }

    public override void Prepare() {
        base.Prepare();

        // Replaces the values base.Prepare copied from TempData.
        theDifficultyLevel = Difficulty.One;
        theAssistModeFlag = false;

        for (int i = 0; i < boardCount; ++i) {
            Singleton<Toolbox>.Shared.BoardPool.GetBoard(gameType, difficulty, (Board aBoard) => {
                boardData.Add(aBoard);

                // The count check works whether the pool answers at once or later, because
                // LevelLoaded fires only when the list reaches boardCount.
                if (boardData.Count == boardCount) {
                    LevelLoaded();
                }
            });
        }
    }

    public override string GetTitle() {
        return Extensions.Localized("memory_finish_title");
    }

    public override string GetSubtitle() {
        return Extensions.Localized("level_finish_subtitle");
    }

    public override string GetSweetTalk() {
        return Extensions.Localized(SweetTalk[UnityEngine.Random.Range(0, SweetTalk.Length)]);
    }

    private static string[] SweetTalk = new string[] {
        "memory_finish_sweettalk_1",
        "memory_finish_sweettalk_2",
        "memory_finish_sweettalk_3"
    };
}
