/*
 * Plays the puzzle end to end. Each game test boots the host, builds or loads a level and lets
 * frames run. It touches cells by turning their world positions into screen points for simulated
 * Input. Play sets the shared TempData, prepares the level, waits for the game to appear and keeps
 * the level's boards in the static Boards field, which Solve reads. At, Text and Result find
 * objects by hierarchy path and clone name, so renaming a prefab or moving a child breaks them.
 * The Board, BoardPool and Cell tests call Engine.Reset instead of booting.
 */
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;
using NUnit.Framework.Legacy;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The puzzle: boards, cells, the main game, resume, and the two daily games, played through Input and frames.
public class PuzzleTests
{
    // 2x2, both targets: rows 1 and 4, columns 1 and 4
    const string Diagonal = "{\"v\":[[1,2],[3,4]],\"s\":[\"10\",\"01\"],\"t\":\"rc\"}";
    // 3x2, row targets only: 8 and 5
    const string RowsOnly = "{\"v\":[[2,5,3],[4,6,1]],\"s\":[\"011\",\"101\"],\"t\":\"r\"}";
    // 3x3, both targets: rows 4, 5, 9; columns 1, 5, 12
    const string Square = "{\"v\":[[1,2,3],[4,5,6],[7,8,9]],\"s\":[\"101\",\"010\",\"001\"],\"t\":\"rc\"}";

    static Toolbox Shared => Singleton<Toolbox>.Shared;
    /// <summary>
    /// Set by each Play call to the level's boards in play order. Solve and the board-count checks
    /// read it, so it only describes the latest game.
    /// </summary>
    static List<Board> Boards;

    /// <summary>
    /// Wraps the given board JSON under key b, for difficulty One only, with level id 11. The
    /// main-level test later looks up that id in the level records.
    /// </summary>
    static LevelPropertiesMain Level(params string[] boards)
    {
        var data = JSON.Parse("{\"b\":[" + string.Join(",", boards) + "]}");
        return new LevelPropertiesMain("test", 11, new Dictionary<Difficulty, JSONNode> { { Difficulty.One, data } });
    }

    // What the level-select and the graph do: choose, prepare, and instantiate the game on "LevelLoaded" (the map's tip closed).
    static GameObject Play(LevelPropertiesBase level, bool assist = false)
    {
        InfoText.HideAll();
        Shared.TempData.selectedDiff = Difficulty.One;
        Shared.TempData.assistMode = assist;
        Shared.TempData.selectedLevel = level;
        // Order matters: the selection fields must be set before PrepareLevel reads them. The
        // 2.5-second run lets the game load and instantiate before Game() searches for it.
        Shared.User.PrepareLevel();
        Boards = level.boardData.ToList();
        Host.Run(2.5f);
        return Game();
    }

    /// <summary>
    /// Takes the first root object carrying a BaseGame. After a reboot this finds the resumed game,
    /// which the resume test relies on.
    /// </summary>
    static GameObject Game() => Engine.Roots.First(r => r.GetComponent<BaseGame>() != null);

    /// <summary>
    /// Cells are matched by clone name as well as by column and row, because target cells share
    /// grid coordinates. Row targets sit in column columnCount and column targets in row rowCount,
    /// as (3,0) and (0,3) do on the 3x3 board.
    /// </summary>
    static Cell At(GameObject game, int c, int r, string kind = "Cell") =>
        game.transform.Find("Board").GetComponentsInChildren<Cell>().First(x => x.name == kind + "(Clone)" && x.col == c && x.row == r);

    /// <summary>
    /// Locked states carry a Locked suffix, so a cell can be locked whether or not it is active.
    /// </summary>
    static bool Locked(Cell cell) => cell.activeStateName.EndsWith("Locked");

    static string Text(GameObject game, string path) => game.transform.Find(path).GetComponent<TMP_Text>().text;

    /// <summary>
    /// Reads the game's own camera on every call, so a touch lands on the cell wherever the camera
    /// is.
    /// </summary>
    static Vector3 Screen(Transform t) => t.root.Find("Game Camera").GetComponent<Camera>().WorldToScreenPoint(t.position);

    // A finger on the cell, held for the given time
    static void Touch(Cell cell, float hold = 0)
    {
        // The finger stays down for the hold plus one frame, so a hold of zero still lasts a
        // frame. The tests use 0.6 seconds as a long press. The frame after release lets the game
        // handle the lift.
        var p = Screen(cell.transform);
        Input.SetTouch(p, TouchPhase.Began);
        Host.Run(hold + Host.FrameTime);
        Input.SetTouch(p, TouchPhase.Ended);
        Host.Run(Host.FrameTime);
    }

    static void Click(GameObject game, string button)
    {
        // Invokes the button's handler directly, with no hit test, then runs one frame so the game
        // can react.
        game.transform.Find("Interface/Buttons/" + button).GetComponent<Button>().onClick.Invoke();
        Host.Run(Host.FrameTime);
    }

    static void Solve(GameObject game, Board board)
    {
        // Touches only solution cells that are not already active, so a cell a hint has locked in,
        // or one left active earlier, is not toggled off again.
        for (var r = 0; r < board.rowCount; r++)
            for (var c = 0; c < board.columnCount; c++)
                if (board.solution[c, r] && !At(game, c, r).isActive) Touch(At(game, c, r));
    }

    /// <summary>
    /// Result panels are instantiated under the finished interface and named after their info type,
    /// such as GameResultMainInfo.
    /// </summary>
    static Transform Result(GameObject game, string info) => game.transform.Find("GameFinishedInterface(Clone)/Info/" + info + "(Clone)");

    [Test]
    public void BoardReadsItsRowsAndTakesTargetsFromTheSolution()
    {
        // grid is indexed [column, row], so grid[2,1] is row 1's third value, 6. Targets are
        // summed through the s masks: row 0 "101" gives 1+3 = 4, and column 2 gives 3+9 = 12.
        // solutionSteps counts the 1s, 2+1+1 = 4. GetRowTotal(1) sums the whole row regardless of
        // the mask: 4+5+6 = 15.
        var board = new Board(JSON.Parse(Square));
        ClassicAssert.AreEqual(3, board.columnCount);
        ClassicAssert.AreEqual(6, board.grid[2, 1]);
        ClassicAssert.IsTrue(board.solution[2, 0] && !board.solution[1, 0]);
        CollectionAssert.AreEqual(new[] { 4, 5, 9 }, board.rowTargets);
        CollectionAssert.AreEqual(new[] { 1, 5, 12 }, board.columnTargets);
        ClassicAssert.AreEqual(4, board.solutionSteps);
        ClassicAssert.AreEqual(15, board.GetRowTotal(1));
        ClassicAssert.AreEqual(18, board.GetColTotal(2));
        // With t "r" only the row targets exist. The two inner arrays make two rows of three, with
        // targets 5+3 = 8 and 4+1 = 5.
        var rowsOnly = new Board(JSON.Parse(RowsOnly));
        ClassicAssert.IsTrue(rowsOnly.hasRowTargets && !rowsOnly.hasColumnTargets);
        ClassicAssert.AreEqual(2, rowsOnly.rowCount);
    }

    [Test]
    public void PoolBoardsAreSizedByDifficultyAndReachTheirTargets()
    {
        // The pool hands out boards through a callback. The checks read board right after
        // GetBoard, so they expect the callback to have run before GetBoard returns.
        Engine.Reset();
        var pool = new GameObject("Pool").AddComponent<BoardPool>();
        // Difficulty sets the square size: One gives 3x3, Four gives 5x5 and Six gives 6x6.
        foreach (var (difficulty, size) in new[] { (Difficulty.One, 3), (Difficulty.Four, 5), (Difficulty.Six, 6) })
        {
            Board board = null;
            pool.GetBoard(LevelPropertiesBase.GameType.TimeAttack, difficulty, b => board = b);
            ClassicAssert.AreEqual(size, board.columnCount);
            ClassicAssert.AreEqual(size, board.rowCount);
            ClassicAssert.IsTrue(board.hasRowTargets && board.hasColumnTargets);
            // Each row target must equal the sum of that row's solution values, so a generated
            // board is solved by its own solution.
            for (var r = 0; r < size; r++)
                ClassicAssert.AreEqual(board.rowTargets[r], Enumerable.Range(0, size).Where(c => board.solution[c, r]).Sum(c => board.grid[c, r]));
        }
    }

    [Test]
    public void CellsToggleExcludeLockAndKeepTheirStateNames()
    {
        Engine.Reset();
        // Init takes the column, row and value first; the value 7 becomes activeVal.
        var cell = Object.Instantiate(Resources.Load<GameObject>("Cell")).GetComponent<Cell>();
        cell.Init(1, 2, 7, false, 0);
        ClassicAssert.IsTrue(cell.Toggle() && cell.isActive);
        ClassicAssert.AreEqual(7, cell.activeVal);
        ClassicAssert.IsTrue(cell.Toggle() && cell.isIdle);
        // Inactivate reports whether anything changed, so a second call on an excluded cell
        // returns false. Toggle on an excluded cell brings it back to idle, not to active.
        ClassicAssert.IsTrue(cell.Inactivate() && cell.isInactive);
        ClassicAssert.IsFalse(cell.Inactivate());
        ClassicAssert.IsTrue(cell.Toggle() && cell.isIdle, "an excluded cell is restored");
        cell.Toggle();
        // After Lock, every change call returns false and the cell keeps its active state.
        cell.Lock();
        ClassicAssert.IsFalse(cell.Toggle() || cell.Inactivate() || cell.Hint(false));
        ClassicAssert.IsTrue(cell.isActive);
        // The state name saves as a single comma-free token. ForceState ignores the lock, and
        // SetState with the saved name restores both active and locked.
        var saved = cell.activeStateName;
        StringAssert.DoesNotContain(",", saved);
        cell.ForceState("Idle");
        ClassicAssert.IsTrue(cell.isIdle && cell.Toggle());
        cell.SetState(saved);
        ClassicAssert.IsTrue(cell.isActive && Locked(cell));

        var hinted = Object.Instantiate(Resources.Load<GameObject>("Cell")).GetComponent<Cell>();
        hinted.Init(0, 0, 3, false, 0);
        // A hint on an idle cell locks it in a third state that is neither active nor idle.
        ClassicAssert.IsTrue(hinted.Hint(false));
        ClassicAssert.IsTrue(Locked(hinted) && !hinted.isActive && !hinted.isIdle);

        var target = Object.Instantiate(Resources.Load<GameObject>("TargetCell")).GetComponent<Cell>();
        // Target cells ignore Toggle and Inactivate. ShowTemporaryTargetValue only swaps the label
        // until ShowOriginalTargetValue puts the target back.
        target.Init(2, 0, 12, true, 0);
        ClassicAssert.IsFalse(target.Toggle() || target.Inactivate());
        target.ShowTemporaryTargetValue(5);
        ClassicAssert.AreEqual("5", target.label.text);
        target.ShowOriginalTargetValue();
        ClassicAssert.AreEqual("12", target.label.text);
    }

    [Test]
    public void MainLevelPlaysItsBoardsInTurnToTheResultScreen()
    {
        Host.Boot();
        // Progression shows one character per board: '.' for a board not yet solved and 'o' for a
        // solved one.
        var game = Play(Level(Diagonal, RowsOnly));
        ClassicAssert.AreEqual("..", Text(game, "Interface/Level Progression"));
        // Cell (1,0) holds 2, which is not in the solution. This touch and the next one undo each
        // other, and the first still counts on the moves label.
        Touch(At(game, 1, 0));
        ClassicAssert.AreEqual("1", Text(game, "Interface/MovesLabel"));
        Touch(At(game, 1, 0));
        ClassicAssert.IsTrue(At(game, 1, 0).isIdle);
        Solve(game, Boards[0]);
        // After three seconds the second board is showing, and its row-0 target at column 3 reads
        // 5+3 = 8.
        Host.Run(3);
        ClassicAssert.AreEqual("o.", Text(game, "Interface/Level Progression"));
        ClassicAssert.AreEqual("8", At(game, 3, 0, "TargetCell").label.text);
        Host.Run(1);
        ClassicAssert.AreNotEqual("00:00", Text(game, "Interface/TimerLabel"));
        Solve(game, Boards[1]);
        Host.Run(4);

        ClassicAssert.AreEqual("oo", Text(game, "Interface/Level Progression"));
        // MovesBottom is the sum of both boards' solutionSteps, 2 + 4 = 6.
        var info = Result(game, "GameResultMainInfo");
        ClassicAssert.AreEqual("<u>7</u>", info.Find("MovesTop").GetComponent<TMP_Text>().text);
        ClassicAssert.AreEqual("6", info.Find("MovesBottom").GetComponent<TMP_Text>().text);
        ClassicAssert.IsTrue(game.transform.Find("GameFinishedInterface(Clone)/Buttons/Continue").gameObject.activeSelf);
        var camera = game.transform.Find("Game Camera");
        // The camera ends on the result panel at x 5.4, and a rightward swipe brings it back to
        // the board at 0.
        ClassicAssert.AreEqual(5.4f, camera.position.x, 0.01f);
        ClassicAssert.IsTrue(Shared.ContentManager.Active.GetLevelRecordInfo(11).GetDifficultyRecord(Difficulty.One).isFinished);
        // Engine.Output collects the lines the host logs, here including the result request.
        ClassicAssert.IsTrue(Engine.Output.Any(l => l.Contains("/game/result")), "the result is posted");

        Host.Swipe(new Vector2(200, 960), new Vector2(900, 960));
        Host.Run(1);
        ClassicAssert.AreEqual(0, camera.position.x, 0.01f);
    }

    [Test]
    public void ExcludesTargetsSumsHintsAndUndoActOnTheBoard()
    {
        Host.Boot();
        var game = Play(Level(Square));
        // A touch held for 0.6 seconds is a long press: it excludes an idle cell and restores an
        // excluded one.
        Touch(At(game, 0, 0), 0.6f);
        ClassicAssert.IsTrue(At(game, 0, 0).isInactive, "a long press excludes");
        Touch(At(game, 0, 0), 0.6f);
        ClassicAssert.IsTrue(At(game, 0, 0).isIdle, "and restores");
        Touch(At(game, 1, 0));
        // Touching a row target excludes every other idle cell in that row, even when the active
        // cells fall short of the target (2 against 4). The active cell stays unlocked.
        Touch(At(game, 3, 0, "TargetCell"));
        ClassicAssert.IsTrue(At(game, 0, 0).isInactive && At(game, 2, 0).isInactive && At(game, 1, 0).isActive);
        ClassicAssert.IsFalse(Locked(At(game, 1, 0)));

        // Each Undo reverts one action: first the excludes from the target touch, then the
        // activation.
        Click(game, "Undo");
        ClassicAssert.IsTrue(At(game, 0, 0).isIdle && At(game, 1, 0).isActive);
        Click(game, "Undo");
        ClassicAssert.IsTrue(At(game, 1, 0).isIdle);

        Touch(At(game, 1, 1));
        // Sum replaces each target with the line's active total: row 1 holds the active 5 and
        // column 0 holds nothing. Totals shows each line's full total, 7+8+9 = 24 for row 2 and
        // 1+4+7 = 12 for column 0, until a tap elsewhere brings the targets back.
        Click(game, "Sum");
        ClassicAssert.AreEqual("5", At(game, 3, 1, "TargetCell").label.text);
        ClassicAssert.AreEqual("0", At(game, 0, 3, "TargetCell").label.text);
        Click(game, "Totals");
        ClassicAssert.AreEqual("24", At(game, 3, 2, "TargetCell").label.text);
        ClassicAssert.AreEqual("12", At(game, 0, 3, "TargetCell").label.text);
        Host.TapAt(new Vector2(540, 1700));
        ClassicAssert.AreEqual("9", At(game, 3, 2, "TargetCell").label.text, "released: the targets again");

        // With Hint on, the touched solution cell (2,2) becomes active and locked, and the hint
        // toggle switches itself off.
        Click(game, "Hint");
        ClassicAssert.IsTrue(game.transform.Find("HintDecoration").gameObject.activeSelf);
        Touch(At(game, 2, 2));
        ClassicAssert.IsTrue(At(game, 2, 2).isActive && Locked(At(game, 2, 2)));
        ClassicAssert.IsFalse(game.transform.Find("Interface/Buttons/Hint").GetComponent<ToggleButton>().isOn);
        // (0,0), (2,0), (1,1) and (2,2) make up the full solution, so these two touches finish the
        // board.
        Touch(At(game, 0, 0));
        Touch(At(game, 2, 0));
        Host.Run(4);
        var info = Result(game, "GameResultMainInfo");
        ClassicAssert.AreEqual("1", info.Find("Hints").GetComponent<TMP_Text>().text);
        ClassicAssert.AreEqual("1", info.Find("SumTotals").GetComponent<TMP_Text>().text);
        ClassicAssert.AreEqual("4", info.Find("Excludes").GetComponent<TMP_Text>().text);
    }

    [Test]
    public void AssistModeLocksEachSolvedLine()
    {
        Host.Boot();
        // In assist mode a line whose active cells reach its target is locked. The 5 at (1,1) is
        // the whole target of both row 1 and column 1.
        var game = Play(Level(Square), assist: true);
        Touch(At(game, 1, 1));
        ClassicAssert.IsTrue(Locked(At(game, 0, 1)) && Locked(At(game, 1, 2)), "row 1 and column 1 are solved");
        ClassicAssert.IsTrue(Locked(At(game, 3, 1, "TargetCell")));
        ClassicAssert.IsFalse(Locked(At(game, 0, 0)));
        // Locked cells ignore touches, so (0,1) stays inactive.
        Touch(At(game, 0, 1));
        ClassicAssert.IsFalse(At(game, 0, 1).isActive, "a locked cell does not change");
        Solve(game, Boards[0]);
        Host.Run(4);
        ClassicAssert.IsNotNull(Result(game, "GameResultMainInfo"));
    }

    [Test]
    public void PausedLevelResumesAtTheNextStart()
    {
        // Uses its own prefs file, so the second boot reads the state that the pause saved.
        var prefs = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "puzzle-resume-" + System.Guid.NewGuid().ToString("N"));
        Host.Boot(prefs);
        // Uses level 11 from the active content rather than a built level, so a fresh boot can
        // find it again by id.
        var game = Play(Shared.ContentManager.Active.GetLevelProperties(11));
        Touch(At(game, 0, 0));
        Host.Run(3);
        // Pausing stores the level in progress, and the next boot on the same prefs resumes it.
        Host.Pause();

        Host.Boot(prefs);
        Host.Run(2);
        game = Game();
        ClassicAssert.AreEqual(11, ((MainGame)game.GetComponent<BaseGame>()).properties.levelId);
        ClassicAssert.IsTrue(At(game, 0, 0).isActive);
        ClassicAssert.AreEqual("1", Text(game, "Interface/MovesLabel"));
        // The resumed timer keeps the seconds already played: at least 00:01 and under ten
        // seconds.
        StringAssert.StartsWith("00:0", Text(game, "Interface/TimerLabel"));
        ClassicAssert.AreNotEqual("00:00", Text(game, "Interface/TimerLabel"));
    }

    [Test]
    public void TimeAttackCountsTheBoardsSolvedInSixtySeconds()
    {
        Host.Boot();
        // Time attack draws its own boards, and five are prepared for the sixty seconds.
        var game = Play(new LevelPropertiesTimeAttack());
        ClassicAssert.AreEqual(5, Boards.Count);
        Solve(game, Boards[0]);
        Host.Run(3);
        Solve(game, Boards[1]);
        Host.Run(3);
        ClassicAssert.AreEqual("oo..", Text(game, "Interface/Level Progression"));
        // When the sixty seconds run out, the timer reads 00:00 and the result counts the two
        // solved boards.
        Host.Run(60);
        ClassicAssert.AreEqual("00:00", Text(game, "Interface/TimerLabel"));
        ClassicAssert.AreEqual("2", Result(game, "GameResultTimeAttackInfo").Find("Boards").GetComponent<TMP_Text>().text);
    }

    [Test]
    public void MemoryHidesTheNumbersThenPlaysAndShowsThemOnAHint()
    {
        Host.Boot();
        // While the countdown runs (above 8 when checked), touches are ignored. After 10 seconds
        // the numbers are hidden.
        var game = Play(new LevelPropertiesMemory());
        ClassicAssert.AreEqual(3, Boards.Count);
        Touch(At(game, 0, 0));
        ClassicAssert.IsFalse(At(game, 0, 0).isActive, "no play while the numbers show");
        ClassicAssert.IsTrue(int.Parse(Text(game, "Interface/WaitTimerLabel")) > 8, "the countdown runs");
        Host.Run(10);
        var label = At(game, 0, 0).label.gameObject;
        ClassicAssert.IsFalse(label.activeSelf);
        // A hint shows the numbers again briefly, and 1.2 seconds later they are hidden again.
        Click(game, "Hint");
        ClassicAssert.IsTrue(label.activeSelf);
        Host.Run(1.2f);
        ClassicAssert.IsFalse(label.activeSelf);
        for (var i = 0; i < 3; i++)
        {
            Solve(game, Boards[i]);
            // Each 13-second run covers the board change and the next countdown before the next
            // Solve.
            Host.Run(13);
        }
        var info = Result(game, "GameResultMemoryInfo");
        ClassicAssert.AreEqual("1", info.Find("Hints").GetComponent<TMP_Text>().text);
        ClassicAssert.AreNotEqual("0.00", info.Find("Time").GetComponent<TMP_Text>().text);
    }
}
