/*
 * Runs one level of a grid puzzle as a Unity component: it builds boards from the level's queued
 * board data, turns touches and mouse clicks into cell taps, long presses and line exclusions,
 * checks each change against the board's solution and, after the last board, scrolls the camera to
 * a result screen. Start calls Init, may restore a saved state (which drops already finished
 * boards from the queue), creates the first board and only then reapplies the saved cell states.
 * Boards advance through NextBoard, which either creates a board or animates the current one out
 * and, through OnBoardAnimOut, removes it and calls NextBoard again. Update drives the appear
 * timer, input, play time and long-press timer only while Time.timeScale is above zero. Several
 * steps are virtual hooks left empty here, such as UpdateInfo, SaveGameState, SubmitResult and the
 * tutorial checks, so subclasses supply that behaviour.
 */
using System.Collections.Generic;
using System.Text;
using DoozyUI;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(SwipeGesture))]
public class BaseGame : MonoBehaviour
{
    /// <summary>
    /// Seconds the camera takes to slide between the game view and the result view, used by every
    /// iTween move in this class.
    /// </summary>
    private const float SCREEN_SCROLL_DURATION = 0.65f;

    /// <summary>
    /// A press counts as long once the long-press timer, advanced in Update, exceeds this value
    /// during a Moved or Stationary phase.
    /// </summary>
    public const int LONG_PRESS_THRESHOLD = 500; // in milliseconds

    /// <summary>
    /// One of these sounds is played at random for each effective tap, long press or target tap.
    /// </summary>
    protected readonly string[] TAP_SOUNDS = { "CellClick1", "CellClick2", "CellClick3" };

    private GameObject theCellPrefab;

    private GameObject theCellTargetPrefab;

    private GameObject theCellCornerPrefab;

    private GameObject theCellTapPrefab;

    private Camera theGameCamera;

    private GameObject theResultInterface;

    protected Transform theTimerTransform;

    protected Transform theProgressTransform;

    protected RectTransform theInterfaceTransform;

    protected RectTransform theBoardTransform;

    protected BoardProgressBar theProgressScript;

    protected int theRows;

    protected int theColumns;

    protected LevelPropertiesBase theLevelProperties;

    protected Board theCurrentBoard;

    /// <summary>
    /// Indexed [column, row]. When the board has row targets there is one extra column at index
    /// theColumns holding them; when it has column targets there is one extra row at index theRows;
    /// with both, [theColumns, theRows] holds the corner cell.
    /// </summary>
    protected GameObject[,] theGridCells;

    /// <summary>
    /// Queue of boards still to play; NextBoard takes from index 0, so it holds only boards after
    /// the current one.
    /// </summary>
    protected List<Board> theAllBoardData;

    protected GameObject theCornerCell;

    protected TextMeshPro theTimerLabel;

    /// <summary>
    /// Counts calls to ShowNextEndSequence; Init resets it to 0 and the value 1 shows the results.
    /// </summary>
    protected int theEndSequenceState;

    protected int theBoardsFinished;

    protected int theMovesMade;

    protected int theHintsUsed;

    protected int theSumActiveUsed;

    protected int theSumTotalsUsed;

    protected int thePlayTimeInMs;

    /// <summary>
    /// Carries the sub-millisecond remainder between frames so that whole-millisecond play time
    /// does not drift.
    /// </summary>
    private float thePlayTimeFractionInMs;

    protected int theCellExcludesUsed;

    protected int theLineExcludesUsed;

    protected bool theGameDidStart;

    protected bool theHasFinishedLevel;

    protected bool theHasFinishedBoard;

    protected bool theFirstPlay;

    /// <summary>
    /// Counts up while a press is held; -1 means the long press already fired for this touch and
    /// counting stops until the next Began.
    /// </summary>
    private int theLongPressTimerInMs;

    /// <summary>
    /// Counts down from the appear duration set in CreateBoard; when it reaches zero the board is
    /// treated as fully shown and input is enabled.
    /// </summary>
    private int theBoardAppearTimerInMs;

    private bool theBoardDidAppear;

    private bool theLongPressDidTrigger;

    /// <summary>
    /// Cell where the current press began; a tap or long press only counts if it ends on this same
    /// cell.
    /// </summary>
    private GameObject theStartTapCell;

    private GameObject theLevelResultScreen;

    private bool theScrollingFlag;

    /// <summary>
    /// Stagger step per cell, shrinking as boards get wider. With 5 columns: 0.16 / 6 ≈ 0.0267
    /// seconds.
    /// </summary>
    private float CellDelay => 0.16f / (theColumns + 1);

    public LevelPropertiesBase levelProperties => theLevelProperties;

    public int playTimeInMs => thePlayTimeInMs;

    public bool isScrolling => theScrollingFlag;

    /// <summary>
    /// True when no boards remain queued, which means the board currently shown is the last one.
    /// </summary>
    public bool isLastBoard => theAllBoardData.Count == 0;

    /// <summary>
    /// World position of the top-left outer edge of the playing grid: the centre of cell [0,0]
    /// shifted half a cell left and up, scaled by the board scale because cells are one local unit
    /// wide.
    /// </summary>
    public Vector3 boardTopLeft => theGridCells[0, 0].transform.position + new Vector3(-0.5f, .5f, 0) * theBoardTransform.localScale.x;

    /// <summary>
    /// World position of the bottom-right outer edge of the last playing cell; target cells beyond
    /// it are not included.
    /// </summary>
    public Vector3 boardBottomRight => theGridCells[theColumns - 1, theRows - 1].transform.position + new Vector3(.5f, -.5f, 0) * theBoardTransform.localScale.x;

    public static JSONNode LoadSavedGameState()
    {
        // Reads the saved state stored in PlayerPrefs as JSON.
        var saved = Util.StringToJSON(PlayerPrefs.GetString("SAVED_GAME_STATE"));
        if (!saved.IsNull)
        {
            // The key is deleted as soon as a non-null state is read, so a saved state is handed
            // out only once, even when its version does not match and it is discarded.
            PlayerPrefs.DeleteKey("SAVED_GAME_STATE");
            // States written with another format version are ignored, and the caller gets a
            // JSONNull as if nothing was saved.
            if (saved["v"].AsInt == Settings.SavedGameStateVersion)
            {
                return saved;
            }
        }

        return new JSONNull();
    }

    /// <summary>
    /// Caches prefabs and scene children by name; the board, camera, interface, timer label and
    /// progress bar must exist under these exact names or later lookups fail.
    /// </summary>
    protected virtual void Awake()
    {
        theCellPrefab = Resources.Load<GameObject>("Cell");
        theCellTargetPrefab = Resources.Load<GameObject>("TargetCell");
        theCellCornerPrefab = Resources.Load<GameObject>("CornerCell");
        theCellTapPrefab = Resources.Load<GameObject>("CellTap");
        theBoardTransform = transform.Find("Board") as RectTransform;
        theGameCamera = transform.Find("Game Camera").GetComponent<Camera>();
        theResultInterface = Resources.Load<GameObject>("GameFinishedInterface");
        theInterfaceTransform = transform.Find("Interface") as RectTransform;
        theTimerTransform = theInterfaceTransform.Find("TimerLabel");
        theTimerLabel = theTimerTransform.GetComponent<TextMeshPro>();
        theProgressTransform = theInterfaceTransform.Find("Level Progression");
        theProgressScript = theProgressTransform.GetComponent<BoardProgressBar>();

        // Swipe is kept off during play and only enabled once the result screen becomes visible.
        var swipeGesture = GetComponent<SwipeGesture>();
        swipeGesture.SetEnabled(false);
        swipeGesture.OnSwipe.AddListener(OnSwipe);
    }

    protected virtual void Start()
    {
        // The order matters: Init must fill the board queue before RestoreGameState removes
        // finished boards from it, and NextBoard must build theGridCells before saved cell states
        // can be applied.
        DisableUIButtons();
        LayoutInterface();

        var user = Singleton<Toolbox>.Shared.User;
        Init(user.GetActiveLevelProperties());

        JSONArray savedGrid = null;
        var savedState = Singleton<Toolbox>.Shared.TempData.savedGameState;

        if (savedState != null)
        {
            // Restores counters, drops finished boards and returns the saved grid rows, which are
            // applied only after the board exists.
            savedGrid = RestoreGameState(savedState);

            // Cleared so that the same saved state is not restored a second time.
            Singleton<Toolbox>.Shared.TempData.savedGameState = null;
        }

        NextBoard();

        // Restore the saved grid
        if (savedGrid != null)
        {
            // Each saved row is a comma-separated list with one entry per grid column, target
            // column included, in the same order StoreGameState writes them.
            for (var r = 0; r < theGridCells.GetLength(1); r++)
            {
                var stateStr = savedGrid[r].Value.Split(',');
                for (var c = 0; c < theGridCells.GetLength(0); c++)
                {
                    theGridCells[c, r].GetComponent<Cell>().ForceState(stateStr[c]);
                }
            }
        }

        // Saved right away so that the restored or new game is persisted from its first frame.
        SaveGameState();
        CheckTutorialAtStart();

        PlayMakerFSM.BroadcastEvent("GameLoaded");
    }

    protected virtual void Init(LevelPropertiesBase levelProps)
    {
        theLevelProperties = levelProps;
        theHasFinishedLevel = false;
        theEndSequenceState = 0;
        thePlayTimeInMs = 0;
        // Progress is initialised from this list's count before any restore removes finished
        // boards, so the bar shows the level's full board count.
        theAllBoardData = theLevelProperties.boardData;

        // Registers this game as the user's active one; OnDestroy clears it again.
        Singleton<Toolbox>.Shared.User.activeGame = this;

        InitProgress();
        UpdateInfo();
    }

    public string GetTitle()
    {
        return levelProperties.GetTitle();
    }

    /// <summary>
    /// Enables or disables both the Unity button and the DoozyUI button on the same transform, so
    /// they stay in step.
    /// </summary>
    protected void EnableUIButton(Transform button, bool enabled)
    {
        button.GetComponent<UnityEngine.UI.Button>().enabled = enabled;
        button.GetComponent<UIButton>().enabled = enabled;
    }

    /// <summary>
    ///     Calculates a slight delay for cells to appear (create an animation staggering)
    /// </summary>
    /// <returns></returns>
    private float GetCellDelay(int cellNum)
    {
        // Every cell waits at least half a second, then each further cell adds one CellDelay. With
        // 5 columns, cell 10 waits 0.5 + 10 × 0.0267 ≈ 0.77 seconds.
        return 0.5f + CellDelay * cellNum;
    }

    /// <summary>
    ///     Since all other scene element have a relative layout to the screen,
    ///     adjust the Interface width (background) to match the screen size
    /// </summary>
    private void LayoutInterface()
    {
        // The game's width is adjusted only when it differs from the screen width in world units;
        // the background sprite is then widened to the new width minus the interface's left
        // offset.
        var screenWidth = Util.GetScreenWidthInUnits();
        var gameTransform = transform as RectTransform;
        if (!Mathf.Approximately(gameTransform.sizeDelta.x, screenWidth))
        {
            gameTransform.sizeDelta = new Vector2(screenWidth, gameTransform.sizeDelta.y);
            var background = theInterfaceTransform.GetComponent<SpriteRenderer>();
            background.size = new Vector2(screenWidth - theInterfaceTransform.offsetMin.x, background.size.y);
        }
    }

    /// <summary>
    ///     Take the next board from the board data and "print" it to the screen
    /// </summary>
    protected void NextBoard()
    {
        // With no board shown, the next board is created at once; with a board shown, it is first
        // animated out, and OnBoardAnimOut calls back here after RemoveBoard has set
        // theCurrentBoard to null.
        if (theCurrentBoard == null)
        {
            if (!isLastBoard)
            {
                var board = theAllBoardData[0];
                // Removing the board from the queue is what makes isLastBoard and the progress
                // count reflect boards still to come.
                theAllBoardData.RemoveAt(0);

                CreateBoard(board);
            }
            else
            {
                Debug.LogError("[Game] No board data found!");
            }
        }
        else
        {
            RemoveBoardAnimated();
        }
    }

    /// <summary>
    ///     Create a new board with the given parameters
    /// </summary>
    /// <returns></returns>
    protected virtual void CreateBoard(Board boardData)
    {
        // cellNum gives each created cell its place in the appear animation: row by row, the row
        // target first, then the playing cells, then the column targets and finally the corner.
        var cellNum = 0;
        theCurrentBoard = boardData;
        theColumns = boardData.columnCount;
        theRows = boardData.rowCount;
        // One extra column is added for row targets and one extra row for column targets. A 5×5
        // board with both target kinds gives a 6×6 array.
        theGridCells = new GameObject[theColumns + (boardData.hasRowTargets ? 1 : 0), theRows + (boardData.hasColumnTargets ? 1 : 0)];
        // Cleared here so that input and solution checks resume for the new board.
        theHasFinishedBoard = false;

        for (var r = 0; r < theRows; r++)
        {
            if (boardData.hasRowTargets)
            {
                CreateCell(theColumns, r, boardData.rowTargets[r], true, cellNum);
                cellNum++;
            }

            for (var c = 0; c < theColumns; c++)
            {
                CreateCell(c, r, boardData.grid[c, r], false, cellNum);
                cellNum++;
            }
        }

        if (boardData.hasColumnTargets) // If there are column targets
        {
            for (var c = 0; c < theColumns; c++)
            {
                CreateCell(c, theRows, boardData.columnTargets[c], true, cellNum);
                cellNum++;
            }
        }

        if (boardData.hasRowTargets && boardData.hasColumnTargets)
        {
            // Needs corner
            theCornerCell = Instantiate(theCellCornerPrefab, theBoardTransform);
            // Placed where CreateCell would place a cell at [theColumns, theRows]: x = columns −
            // columns/2, y = rows/2 − rows.
            var pos = new Vector3(theColumns / 2F, -theRows / 2F, 0);
            theCornerCell.transform.localPosition = pos;
            var cell = theCornerCell.GetComponent<Cell>();
            cell.Appear(GetCellDelay(cellNum));
            cellNum++;
            theGridCells[theColumns, theRows] = theCornerCell;
        }

        theBoardDidAppear = false;
        // The board counts as shown once the last cell's delay has passed. A 5×5 board with both
        // target kinds ends with cellNum 36: (0.5 + 36 × 0.16/6) × 1000 = 1460 ms.
        theBoardAppearTimerInMs = (int)(GetCellDelay(cellNum) * 1000);

        // Calculate and apply board scale (grid size)
        var boardSize = Mathf.Min(theBoardTransform.rect.width, theBoardTransform.rect.height);
        var newScale = Mathf.Min(boardSize / theGridCells.GetLength(0), boardSize / theGridCells.GetLength(1));
        theBoardTransform.localScale = new Vector3(newScale, newScale, 1);

        // Runs after the current board has left the queue, so the bar shows boards left after this
        // one.
        UpdateProgress();
        UpdateInfo();
    }

    protected virtual void BoardDidAppear()
    {
        // Called once per board by Update when the appear timer runs out; it opens input and play
        // time counting.
        theGameDidStart = true;
    }

    private GameObject CreateCell(int col, int row, int value, bool isTarget, int cellNum = 0)
    {
        // Offsets centre the grid on the board: with row targets the extra column is included.
        // With 5 columns, x runs from −2.5 to 2.5 with targets and from −2 to 2 without them.
        var offsetX = theCurrentBoard.hasRowTargets ? theColumns / 2F : (theColumns - 1) / 2F;
        var offsetY = theCurrentBoard.hasColumnTargets ? theRows / 2F : (theRows - 1) / 2F;

        var t = Instantiate(!isTarget ? theCellPrefab : theCellTargetPrefab, theBoardTransform);
        // Rows grow downwards, so row 0 is at the top.
        var pos = new Vector3(col - offsetX, offsetY - row, 0);
        t.transform.localPosition = pos;
        var cell = t.GetComponent<Cell>();
        cell.Init(col, row, value, isTarget, GetCellDelay(cellNum));
        theGridCells[col, row] = t;

        return t;
    }

    private void RemoveBoardAnimated()
    {
        // Each cell with a Cell component disappears 0.02 seconds after the previous one, starting
        // at 0.1 seconds.
        var cellCounter = 0;

        for (var r = 0; r < theGridCells.GetLength(1); r++)
        {
            for (var c = 0; c < theGridCells.GetLength(0); c++)
            {
                if (theGridCells[c, r] != null)
                {
                    var cell = theGridCells[c, r].GetComponent<Cell>();
                    if (cell != null)
                    {
                        cell.Disappear(0.1f + cellCounter * 0.02f);
                        cellCounter++;
                    }
                }
            }
        }

        // The callback waits until the last cell's delay plus 0.3 seconds. For 36 cells: 0.1 + 36
        // × 0.02 + 0.3 = 1.12 seconds. Invoke looks the method up by name, so OnBoardAnimOut must
        // keep that name.
        Invoke("OnBoardAnimOut", 0.1f + cellCounter * 0.02f + 0.3f);
    }

    protected void RemoveBoard()
    {
        //Destroy board
        for (var r = 0; r < theGridCells.GetLength(1); r++)
        {
            for (var c = 0; c < theGridCells.GetLength(0); c++)
            {
                Destroy(theGridCells[c, r]);
            }
        }

        // Setting this to null makes the next NextBoard call create a board instead of animating
        // one out.
        theCurrentBoard = null;
    }

    private void OnBoardAnimOut()
    {
        RemoveBoard();
        NextBoard();
    }

    /// <summary>
    ///     Unity's frame update - use to update info while the game is running (time, score...)
    /// </summary>
    protected virtual void Update()
    {
        // A time scale of zero freezes the appear timer, input, play time and the long-press timer
        // together.
        if (Time.timeScale > 0) // Only update when the game isn't paused
        {
            // Decremented every frame, but it only acts once per board because theBoardDidAppear
            // is reset only in CreateBoard.
            theBoardAppearTimerInMs -= (int)(Time.deltaTime * 1000);
            if (!theBoardDidAppear)
            {
                if (theBoardAppearTimerInMs <= 0)
                {
                    theBoardDidAppear = true;
                    BoardDidAppear();
                }
            }

            // Input and play time run only between the board appearing and the board being solved,
            // since BoardSolved clears theGameDidStart and IsBoardSolved sets theHasFinishedBoard.
            if (theGameDidStart && !theHasFinishedLevel && !theHasFinishedBoard)
            {
                // Touches take precedence; the mouse is read only when no touch is present, so
                // editor and desktop play use the same handler.
                if (Input.touches.Length > 0)
                {
                    foreach (var t in Input.touches)
                    {
                        HandleTouch(t.fingerId, t.position, t.phase);
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // The mouse uses a fixed finger id; the id is passed on but HandleTouch
                        // ignores it, so all touches share one start cell and one long-press
                        // timer.
                        HandleTouch(10, Input.mousePosition, TouchPhase.Began);
                    }

                    // GetMouseButton is also true on the frame the button goes down, so a Moved
                    // event follows Began in the same frame.
                    if (Input.GetMouseButton(0))
                    {
                        HandleTouch(10, Input.mousePosition, TouchPhase.Moved);
                    }

                    if (Input.GetMouseButtonUp(0))
                    {
                        HandleTouch(10, Input.mousePosition, TouchPhase.Ended);
                    }
                }

                // Whole milliseconds are moved into the play time and the fraction is kept. At
                // 16.7 ms per frame: 16 is added and 0.7 kept, then 17.4 gives 17 added and 0.4
                // kept.
                thePlayTimeFractionInMs += Time.deltaTime * 1000;
                thePlayTimeInMs += (int)thePlayTimeFractionInMs;
                thePlayTimeFractionInMs -= (int)thePlayTimeFractionInMs;

                // Counting happens after HandleTouch, so the threshold is checked against the
                // value from the previous frame.
                if (theLongPressTimerInMs > -1)
                {
                    theLongPressTimerInMs += (int)(Time.deltaTime * 1000);
                }
            }

            // Runs every unpaused frame, even before the board appears or after it is solved, so
            // displays such as the timer stay current.
            UpdateInfo();
        }
    }

    /// <summary>
    ///     Update display of info about the game
    /// </summary>
    protected virtual void UpdateInfo()
    {
    }

    /// <summary>
    ///     Initialize board progress indicator
    /// </summary>
    protected virtual void InitProgress()
    {
        // Sets the total number of boards in the level on the progress bar.
        theProgressScript.SetBoardAmount(theAllBoardData.Count);
    }

    /// <summary>
    ///     Update indicator of how many boards are left
    /// </summary>
    protected virtual void UpdateProgress()
    {
        theProgressScript.SetBoardsLeft(theAllBoardData.Count);
    }

    /// <summary>
    ///     Handle touches or clicks/mouse actions in the game scene
    /// </summary>
    /// <param name="touchFingerId"></param>
    /// <param name="touchPosition"></param>
    /// <param name="touchPhase"></param>
    private void HandleTouch(int touchFingerId, Vector3 touchPosition, TouchPhase touchPhase)
    {
        switch (touchPhase)
        {
            // A new press resets the long-press state and remembers the cell under it; the corner
            // cell is never remembered, so presses on it do nothing.
            case TouchPhase.Began:
                theStartTapCell = null;
                theLongPressTimerInMs = 0;
                theLongPressDidTrigger = false;

                var startCell = GetCellByPosition(touchPosition);
                if (null != startCell && startCell.gameObject != theCornerCell)
                {
                    theStartTapCell = startCell.gameObject;
                }

                break;

            case TouchPhase.Ended:
                // Any temporary sums shown by OnShowActiveSums or OnShowTotalSums go back to the
                // real target values when the finger lifts.
                ShowOriginalTargetValues();

                var endCell = GetCellByPosition(touchPosition);
                if (endCell != null)
                {
                    // A tap counts only when the press ends on the cell where it began. Target
                    // taps count even after a long press; playing-cell taps are suppressed once
                    // the long press has fired.
                    if (theStartTapCell == endCell.gameObject)
                    {
                        if (endCell.isTarget)
                        {
                            OnTargetCellTap(endCell);
                        }
                        else if (!theLongPressDidTrigger)
                        {
                            OnCellTap(endCell);
                        }
                    }
                }

                break;

            case TouchPhase.Stationary:
            case TouchPhase.Moved:
                // Once past the threshold, the timer is set to -1 so the long press fires at most
                // once per touch and Update stops counting.
                if (theLongPressTimerInMs > LONG_PRESS_THRESHOLD)
                {
                    theLongPressTimerInMs = -1;
                    theLongPressDidTrigger = true;

                    var cell = GetCellByPosition(touchPosition);
                    if (null != cell && theStartTapCell == cell.gameObject)
                    {
                        if (!cell.isTarget)
                        {
                            OnCellLongPress(cell);
                        }
                    }
                }

                break;
        }
    }

    /// <summary>
    ///     Make a particle effect appear where the last tap happened
    /// </summary>
    protected void TapAtPosition(Vector3 position)
    {
        // The tap effect is a child of the scaled board, so its scale is the inverse of the board
        // scale to keep it at one world-unit size.
        var s = 1 / theBoardTransform.localScale.x;
        var tap = Instantiate(theCellTapPrefab, theBoardTransform);
        tap.transform.position = position;
        tap.transform.localScale = new Vector3(s, s, s);
    }

    private Cell GetCellByPosition(Vector3 position)
    {
        Cell result = null;

        // Points over an info box never resolve to a cell, so taps on the box do not reach the
        // grid.
        if (!InfoText.IsPointOnInfoBox(position))
        {
            var tapWorld = theGameCamera.ScreenToWorldPoint(position);
            // A raycast with zero direction and zero distance acts as a point query at the touch's
            // world position.
            var hit = Physics2D.Raycast(new Vector2(tapWorld.x, tapWorld.y), Vector2.zero, 0f);
            if (hit.collider != null)
            {
                result = hit.transform.GetComponent<Cell>();
            }
        }

        return result;
    }

    protected virtual void OnTargetCellTap(Cell cell)
    {
        var tapDidDoAnything = false;

        // A target in the extra column (col == theColumns) belongs to a row; a target in the extra
        // row (row == theRows) belongs to a column.
        if (cell.col == theColumns)
        {
            //Make row inactive
            for (var i = 0; i < theColumns; i++)
            {
                Cell c = theGridCells[i, cell.row].GetComponent<Cell>();
                // Only idle cells are excluded; cells already active or inactive keep their state.
                if (c.isIdle)
                {
                    c.Inactivate();
                    tapDidDoAnything = true;
                    theCellExcludesUsed++;
                }
            }
        }
        else if (cell.row == theRows)
        {
            //Make column inactive
            for (var i = 0; i < theRows; i++)
            {
                var c = theGridCells[cell.col, i].GetComponent<Cell>();
                if (c.isIdle)
                {
                    c.Inactivate();
                    tapDidDoAnything = true;
                    theCellExcludesUsed++;
                }
            }
        }

        // Sound, effect, analytics and the line counter respond only when at least one cell
        // changed; theCellExcludesUsed counts every cell excluded this way. No solution check runs
        // here.
        if (tapDidDoAnything)
        {
            Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_target_mark");
            TapAtPosition(cell.transform.position);
            Singleton<Toolbox>.Shared.Audio.PlayRandom(TAP_SOUNDS);
            theLineExcludesUsed++;
        }
    }

    protected virtual void OnCellTap(Cell cell)
    {
        // Nothing happens when Toggle returns false.
        if (cell.Toggle())
        {
            Singleton<Toolbox>.Shared.Audio.PlayRandom(TAP_SOUNDS);

            // Only toggles that leave the cell active count as moves.
            if (cell.isActive)
            {
                theMovesMade++;
            }

            CheckSolution(cell.col, cell.row);
            UpdateInfo();

            //Make visual feedback for tap
            TapAtPosition(cell.transform.position);
        }
    }

    protected virtual void OnCellLongPress(Cell cell)
    {
        var previous = cell.isActive;
        // && binds tighter than ||: idle or active cells are inactivated, and inactive cells are
        // toggled back. The whole branch runs only when the chosen call returns true.
        if ((cell.isIdle || cell.isActive) && cell.Inactivate() || cell.isInactive && cell.Toggle())
        {
            Singleton<Toolbox>.Shared.Audio.PlayRandom(TAP_SOUNDS);

            theCellExcludesUsed++;

            // previous is read before the change, so a move is counted only when an active cell
            // was excluded.
            if (previous)
            {
                theMovesMade++;
            }

            CheckSolution(cell.col, cell.row);
            UpdateInfo();

            //Make visual feedback for tap
            TapAtPosition(cell.transform.position);
            Singleton<Toolbox>.Shared.Vibration.Vibrate(Vibration.Light);
        }
    }

    /// <summary>
    ///     Iterate over all cells, check if the game is solved and flag accordingly.
    /// </summary>
    protected bool IsBoardSolved()
    {
        // Only playing cells are compared; the target column, target row and corner are skipped.
        for (var c = 0; c < theColumns; c++)
        {
            for (var r = 0; r < theRows; r++)
            {
                Cell cell = theGridCells[c, r].GetComponent<Cell>();
                if (!IsCellSolution(cell.col, cell.row))
                {
                    return false;
                }
            }
        }

        // Setting this flag stops input in Update and any further solution check for this board.
        theHasFinishedBoard = true;
        return true;
    }

    protected bool IsCellSolution(int col, int row)
    {
        var isActive = theGridCells[col, row].GetComponent<Cell>().isActive;
        // A cell matches when its active state equals the solution value at the same position.
        return isActive == theCurrentBoard.solution[col, row];
    }

    protected virtual void DisableUIButtons()
    {
    }

    /// <summary>
    /// Counts the board, blocks input until the next board appears, and on the last board adds
    /// three medium vibrations 0.2 seconds apart on unscaled time.
    /// </summary>
    protected virtual void BoardSolved()
    {
        DisableUIButtons();

        theBoardsFinished++;
        theGameDidStart = false;

        Singleton<Toolbox>.Shared.Audio.Play("FinishLevel");

        if (isLastBoard)
        {
            for (var i = 0; i < 3; ++i)
            {
                Singleton<Toolbox>.Shared.DelayedCallUnscaled(i * 0.2f, () => { Singleton<Toolbox>.Shared.Vibration.Vibrate(Vibration.Medium); });
            }
        }
    }

    protected virtual void OnBoardSolved()
    {
        OnBoardDidSolve();
    }

    /// <summary>
    /// After the last board the saved state is deleted before the results are shown, so the
    /// finished level is not offered for restore; otherwise the next board is started.
    /// </summary>
    protected virtual void OnBoardDidSolve()
    {
        if (isLastBoard)
        {
            theHasFinishedLevel = true;
            DeleteGameState();
            ShowNextEndSequence();
            SubmitResult();
        }
        else
        {
            NextBoard();
        }

        CheckTutorialAfterBoard();
    }

    protected virtual void CheckSolution(int col, int row)
    {
        if (!theHasFinishedBoard)
        {
            // In assist mode, solved rows and columns through the tapped cell are locked as they
            // complete, and the board is checked straight away.
            if (levelProperties.assistModeEnabled == true)
            {
                var tapDidSolveLine = LockLinesIfSolved(col, row);

                if (IsBoardSolved())
                {
                    BoardSolved();
                    OnBoardSolved();

                    // When the same tap also solves the board, only the board-solved sound plays.
                    tapDidSolveLine = false; // Board solved sound takes priority. Avoid double solve-sound
                }

                if (tapDidSolveLine)
                {
                    Singleton<Toolbox>.Shared.Audio.Play("Solve");
                    Singleton<Toolbox>.Shared.Vibration.Vibrate(Vibration.Light);
                }
            }
            else if (IsBoardSolved())
            {
                // Without assist mode, every cell in the array, targets and corner included, locks
                // with a stagger of CellDelay, and OnBoardSolved runs on scaled time once the last
                // lock delay has passed.
                var cellNum = 0;

                for (var r = 0; r < theGridCells.GetLength(1); r++)
                {
                    for (var c = 0; c < theGridCells.GetLength(0); c++)
                    {
                        theGridCells[c, r].GetComponent<Cell>().LockWithDelay(cellNum * CellDelay);
                        cellNum++;
                    }
                }

                BoardSolved();
                Singleton<Toolbox>.Shared.DelayedCallScaled(cellNum * CellDelay, OnBoardSolved);
            }
        }
    }

    /// <summary>
    /// Checks only the row and the column through the given cell, and each only when the board has
    /// targets of that kind. A tap at (2,3) on a board with row targets checks row 3 against the
    /// solution; if it matches, the row is locked.
    /// </summary>
    protected bool LockLinesIfSolved(int col, int row)
    {
        bool isCellSolution;
        var tapDidSolveLine = false;

        if (theCurrentBoard.hasRowTargets)
        {
            isCellSolution = true;
            for (var c = 0; c < theColumns; c++)
            {
                if (!IsCellSolution(c, row))
                {
                    isCellSolution = false;
                    break;
                }
            }

            if (isCellSolution)
            {
                LockRow(row);
                tapDidSolveLine = true;
            }
        }

        if (theCurrentBoard.hasColumnTargets)
        {
            isCellSolution = true;
            for (var r = 0; r < theRows; r++)
            {
                if (!IsCellSolution(col, r))
                {
                    isCellSolution = false;
                    break;
                }
            }

            if (isCellSolution)
            {
                LockColumn(col);
                tapDidSolveLine = true;
            }
        }

        return tapDidSolveLine;
    }

    private void LockRow(int row)
    {
        // GetLength is used, so the lock also reaches the row's target cell in the extra column.
        for (var i = 0; i < theGridCells.GetLength(0); i++)
        {
            theGridCells[i, row].GetComponent<Cell>().Lock();
        }
    }

    private void LockColumn(int col)
    {
        // GetLength is used, so the lock also reaches the column's target cell in the extra row.
        for (var i = 0; i < theGridCells.GetLength(1); i++)
        {
            theGridCells[col, i].GetComponent<Cell>().Lock();
        }
    }

    protected virtual void ShowNextEndSequence()
    {
        // Each call moves to the next stage; this class acts only on stage 1 and ignores later
        // calls.
        ++theEndSequenceState;
        switch (theEndSequenceState)
        {
            case 1:
                ShowResults();
                break;
        }
    }

    protected virtual void ShowResults()
    {
        theProgressScript.SetCompleted();

        Util.ShowNote(Extensions.Localized("note_level_finish"), true, 1f);
        InfoText.HideAll();
        PlayMakerFSM.BroadcastEvent("GameFinished");

        var gameTransform = transform as RectTransform;
        theLevelResultScreen = CreateLevelResultScreen();

        // Set while the camera moves and cleared in OnResultsVisible; other code can read it
        // through isScrolling.
        theScrollingFlag = true;

        // The result screen sits one game width to the right, so the camera moves there after a
        // 1.2 second delay; iTween calls OnResultsVisible by name when the move ends.
        iTween.MoveTo(theGameCamera.gameObject, iTween.Hash(
            "x", gameTransform.sizeDelta.x,
            "time", SCREEN_SCROLL_DURATION,
            "delay", 1.2f,
            "easeType", iTween.EaseType.easeOutQuart,
            "onComplete", "OnResultsVisible",
            "onCompleteTarget", gameObject));
    }

    private void OnResultsVisible()
    {
        // EndGameShowGame is passed in so the result screen can scroll the view back to the game.
        theLevelResultScreen.GetComponent<LevelResultScreen>().ShowResults(EndGameShowGame);
        GetComponent<SwipeGesture>().SetEnabled(true);
        theScrollingFlag = false;

        // The result arrow in the interface is shown and wired to scroll to the results; this is
        // looked up by child name, so the first match must exist.
        var showResultArrow = theInterfaceTransform.FindChildren("Swipe icon results")[0].gameObject;
        showResultArrow.SetActive(true);
        showResultArrow.GetComponent<Button>().onClick.AddListener(EndGameShowResult);
    }

    protected virtual GameObject CreateLevelResultScreen()
    {
        if (theResultInterface == null)
        {
            Debug.LogError("[BaseGame] ResultInterface resource not set!");
        }

        var gameTransform = transform as RectTransform;

        var resultGO = Instantiate(theResultInterface, gameTransform);
        // The result screen gets the game's width and is offset by one game width to the right,
        // where ShowResults moves the camera.
        resultGO.GetComponent<RectTransform>().sizeDelta = new Vector2(gameTransform.sizeDelta.x, 0);
        var resultRect = resultGO.GetComponent<SpriteRenderer>();
        resultRect.size = new Vector2(gameTransform.sizeDelta.x, resultRect.size.y);
        ((RectTransform)resultGO.transform).offsetMin = new Vector2(gameTransform.sizeDelta.x, 0);
        ((RectTransform)resultGO.transform).offsetMax = new Vector2(gameTransform.sizeDelta.x, 0);

        return resultGO;
    }

    /// <summary>
    ///     Check if there's a tutorial (figure) to play at the beginning of the game (first board)
    /// </summary>
    protected virtual void CheckTutorialAtStart()
    {
    }

    /// <summary>
    ///     Check if there's a tutorial (figure + text) to play after correctly solving the board
    /// </summary>
    protected virtual void CheckTutorialAfterBoard()
    {
    }

    public virtual void OnHintTap()
    {
    }

    public virtual void OnShowTotalSums()
    {
        // Ignored once the board or level is finished; the totals shown are temporary and revert
        // on the next touch end.
        if (theHasFinishedBoard || theHasFinishedLevel) { return; }

        if (theCurrentBoard.hasRowTargets)
        {
            for (var i = 0; i < theCurrentBoard.rowCount; i++)
            {
                // Row totals go to the target cells in the extra column; column totals go to those
                // in the extra row.
                theGridCells[theColumns, i].GetComponent<Cell>().ShowTemporaryTargetValue(theCurrentBoard.GetRowTotal(i));
            }
        }

        if (theCurrentBoard.hasColumnTargets)
        {
            for (var i = 0; i < theCurrentBoard.columnCount; i++)
            {
                theGridCells[i, theRows].GetComponent<Cell>().ShowTemporaryTargetValue(theCurrentBoard.GetColTotal(i));
            }
        }

        theSumTotalsUsed++;

        Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_sum_total");
    }

    public virtual void OnShowActiveSums()
    {
        // Shows, in each target cell, the sum of activeVal over the playing cells of its row or
        // column; like the totals, it reverts when the finger lifts.
        if (theHasFinishedBoard || theHasFinishedLevel) { return; }

        if (theCurrentBoard.hasRowTargets)
        {
            for (var i = 0; i < theCurrentBoard.rowCount; i++)
            {
                var sum = 0;
                for (var j = 0; j < theCurrentBoard.columnCount; j++)
                {
                    sum += theGridCells[j, i].GetComponent<Cell>().activeVal;
                }

                theGridCells[theColumns, i].GetComponent<Cell>().ShowTemporaryTargetValue(sum);
            }
        }

        if (theCurrentBoard.hasColumnTargets)
        {
            for (var i = 0; i < theCurrentBoard.columnCount; i++)
            {
                var sum = 0;
                for (var j = 0; j < theCurrentBoard.rowCount; j++)
                {
                    sum += theGridCells[i, j].GetComponent<Cell>().activeVal;
                }

                theGridCells[i, theRows].GetComponent<Cell>().ShowTemporaryTargetValue(sum);
            }
        }

        theSumActiveUsed++;

        Singleton<Toolbox>.Shared.Analytics.CustomEvent("feature_sum_active");
    }

    private void ShowOriginalTargetValues()
    {
        // Guarded because touch end can happen while no board is set, between RemoveBoard and the
        // next CreateBoard.
        if (theCurrentBoard != null)
        {
            if (theCurrentBoard.hasRowTargets)
            {
                for (var i = 0; i < theCurrentBoard.rowCount; i++)
                {
                    theGridCells[theColumns, i].GetComponent<Cell>().ShowOriginalTargetValue();
                }
            }

            if (theCurrentBoard.hasColumnTargets)
            {
                for (var i = 0; i < theCurrentBoard.columnCount; i++)
                {
                    theGridCells[i, theRows].GetComponent<Cell>().ShowOriginalTargetValue();
                }
            }
        }
    }

    public virtual void UndoBoardStateFromHistory()
    {
    }

    /// <summary>
    ///     Restore the game from a previously saved state (usually after game crash or app shut down)
    /// </summary>
    /// <param name="from">JSON object containing the saved game state</param>
    protected virtual JSONArray RestoreGameState(JSONNode from)
    {
        // Missing keys read as 0 here, since each counter is read with AsInt.
        thePlayTimeInMs = from["time"].AsInt;
        theBoardsFinished = from["boards"].AsInt;
        theMovesMade = from["moves"].AsInt;
        theHintsUsed = from["hints"].AsInt;
        theSumActiveUsed = from["sumactive"].AsInt;
        theSumTotalsUsed = from["sumtotals"].AsInt;
        theCellExcludesUsed = from["cellexcl"].AsInt;
        theLineExcludesUsed = from["lineexcl"].AsInt;
        // The retry count is overwritten only when the saved state has a non-empty value for it;
        // otherwise the current value is kept.
        Singleton<Toolbox>.Shared.TempData.levelRetries = !string.IsNullOrEmpty(from["retries"].Value) ? from["retries"].AsInt : Singleton<Toolbox>.Shared.TempData.levelRetries;

        // Remove all boards that were previously beaten
        for (var i = 0; i < theBoardsFinished; i++)
        {
            theAllBoardData.RemoveAt(0);
        }

        return from["grid"].AsArray;
    }

    /// <summary>
    ///     Store the game's data that's required to restore the game in JSON format in the given param
    /// </summary>
    /// <param name="into">JSON object into which to store the game state</param>
    protected virtual void StoreGameState(JSONNode into)
    {
        // Load and restore depend on these keys matching those read in RestoreGameState and
        // LoadSavedGameState.
        into.Add("v", new JSONNumber(Settings.SavedGameStateVersion)); // Save a version number in case we change the saved state format
        into.Add("diff", new JSONNumber((int)Singleton<Toolbox>.Shared.TempData.selectedDiff));
        into.Add("assist", new JSONBool(Singleton<Toolbox>.Shared.TempData.assistMode));
        into.Add("time", new JSONNumber(thePlayTimeInMs));
        into.Add("boards", new JSONNumber(theBoardsFinished));
        into.Add("moves", new JSONNumber(theMovesMade));
        into.Add("hints", new JSONNumber(theHintsUsed));
        into.Add("sumactive", new JSONNumber(theSumActiveUsed));
        into.Add("sumtotals", new JSONNumber(theSumTotalsUsed));
        into.Add("cellexcl", new JSONNumber(theCellExcludesUsed));
        into.Add("lineexcl", new JSONNumber(theLineExcludesUsed));
        into.Add("retries", new JSONNumber(Singleton<Toolbox>.Shared.TempData.levelRetries));
        var rows = new JSONArray();
        // Rows are written top to bottom, each as a comma-joined list of one state name per array
        // column, target column included; empty slots are written as "-". Start splits this format
        // back by the same indices.
        for (var r = 0; r < theGridCells.GetLength(1); r++) // Start at the top row
        {
            var cells = new List<string>();
            for (var c = 0; c < theGridCells.GetLength(0); c++) // Start at the left-most column
            {
                var cell = theGridCells[c, r];
                var s = cell != null ? cell.GetComponent<Cell>() : null;
                cells.Add(s != null ? s.activeStateName : "-");
            }

            rows.Add(string.Join(",", cells.ToArray()));
        }

        into.Add("grid", rows);
    }

    /// <summary>
    ///     Save the currently running game so that it can be restored on app launch
    /// </summary>
    public virtual void SaveGameState()
    {
    }

    /// <summary>
    ///     Delete any stored game state (was previously stored to resume the game on app launch)
    /// </summary>
    public void DeleteGameState()
    {
        // Uses the same key that LoadSavedGameState reads and clears.
        PlayerPrefs.DeleteKey("SAVED_GAME_STATE");
    }

    /// <summary>
    ///     Make game show the result (called from the SwipeArrow button)
    /// </summary>
    public void EndGameShowResult()
    {
        // Moves the camera one game width right, to where the result screen sits;
        // OnEndGameShowResultComplete clears the scrolling flag by name when done.
        theScrollingFlag = true;
        var gameTransform = transform as RectTransform;
        iTween.MoveTo(theGameCamera.gameObject, iTween.Hash(
            "x", gameTransform.sizeDelta.x,
            "time", SCREEN_SCROLL_DURATION,
            "easeType", iTween.EaseType.easeOutQuart,
            "onComplete", "OnEndGameShowResultComplete",
            "onCompleteTarget", gameObject));
    }

    private void OnEndGameShowResultComplete()
    {
        theScrollingFlag = false;
    }

    /// <summary>
    ///     Make game show the gameplay (called from the SwipeArrow button)
    /// </summary>
    public void EndGameShowGame()
    {
        theScrollingFlag = true;
        // Moves the camera back to x = 0, the gameplay view; the flag stays set until iTween calls
        // OnEndGameShowGameComplete.
        iTween.MoveTo(theGameCamera.gameObject, iTween.Hash(
            "x", 0,
            "time", SCREEN_SCROLL_DURATION,
            "easeType", iTween.EaseType.easeOutQuart,
            "onComplete", "OnEndGameShowGameComplete",
            "onCompleteTarget", gameObject));
    }

    public void OnEndGameShowGameComplete()
    {
        theScrollingFlag = false;
    }

    public void DisableSwipeGesture()
    {
        GetComponent<SwipeGesture>().SetEnabled(false);
    }

    /// <summary>
    ///     Submit the retult of the level to the leaderboard. This can be more complex
    ///     than just sending the play time, eg. in fusion mode
    /// </summary>
    protected virtual void SubmitResult()
    {
    }

    /// <summary>
    /// A left swipe moves to the results and a right swipe back to the game; other directions are
    /// ignored. This only fires after OnResultsVisible has enabled the gesture.
    /// </summary>
    private void OnSwipe(SwipeDirection direction)
    {
        switch (direction)
        {
            case SwipeDirection.Left:
                EndGameShowResult();
                break;

            case SwipeDirection.Right:
                EndGameShowGame();
                break;
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Gives subclasses a chance to persist the game whenever the app is paused or resumed.
        SaveGameState();
    }

    private void OnDestroy()
    {
        InfoText.HideAll();

        // The active-game registration from Init is cleared only when the toolbox instance is
        // still present.
        if (Singleton<Toolbox>.Shared != null)
        {
            Singleton<Toolbox>.Shared.User.activeGame = null;
        }
    }
}
