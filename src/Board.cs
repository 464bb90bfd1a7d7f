// Board JSON: {"v":[[values of row 0],[row 1],...],"s":["0110",...] (per row, 1 = the cell is in the solution),"t":"rc"} (t: "r" row targets, "c" column targets)
using SimpleJSON;

/*
 * One puzzle: its numbers, its solution and the target sums of the solution's lines
 */
public class Board
{
    public int columnCount { get; private set; }

    public int rowCount { get; private set; }

    public bool hasRowTargets { get; private set; }

    public bool hasColumnTargets { get; private set; }

    public int[] rowTargets { get; private set; }

    public int[] columnTargets { get; private set; }

    public int[,] grid { get; private set; } // [col,row]

    public bool[,] solution { get; private set; } // [col,row]

    /// <summary>
    /// Number of cells in the solution.
    /// </summary>
    public int solutionSteps { get; private set; }

    public Board(JSONNode data) : this(ReadGrid(data["v"]), ReadSolution(data["s"]), data["t"].Value)
    {
    }

    public Board(int[,] grid, bool[,] solution, string targets)
    {
        this.grid = grid;
        this.solution = solution;
        columnCount = grid.GetLength(0);
        rowCount = grid.GetLength(1);
        // "rc" enables both kinds of target, "r" or "c" one kind.
        hasRowTargets = targets.Contains("r");
        hasColumnTargets = targets.Contains("c");
        rowTargets = new int[rowCount];
        columnTargets = new int[columnCount];

        // Targets are the sums of solution cells: a row holding 3, 5, 2 with solution "101" gets
        // target 5. They are computed even for a kind of target that is not enabled.
        for (var c = 0; c < columnCount; c++)
        {
            for (var r = 0; r < rowCount; r++)
            {
                if (solution[c, r])
                {
                    rowTargets[r] += grid[c, r];
                    columnTargets[c] += grid[c, r];
                    solutionSteps++;
                }
            }
        }
    }

    /// <summary>
    /// Sums every value in the row, whether or not it is in the solution.
    /// </summary>
    public int GetRowTotal(int row)
    {
        var total = 0;
        for (var c = 0; c < columnCount; c++)
        {
            total += grid[c, row];
        }

        return total;
    }

    public int GetColTotal(int col)
    {
        var total = 0;
        for (var r = 0; r < rowCount; r++)
        {
            total += grid[col, r];
        }

        return total;
    }

    private static int[,] ReadGrid(JSONNode rows)
    {
        // The width comes from the first row's length; shorter rows leave zeros.
        var result = new int[rows[0].Count, rows.Count];
        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < rows[r].Count; c++)
            {
                result[c, r] = rows[r][c].AsInt;
            }
        }

        return result;
    }

    private static bool[,] ReadSolution(JSONNode rows)
    {
        // The width comes from the first string's length; any character other than '1' means the
        // cell is not in the solution.
        var result = new bool[rows[0].Value.Length, rows.Count];
        for (var r = 0; r < rows.Count; r++)
        {
            for (var c = 0; c < rows[r].Value.Length; c++)
            {
                result[c, r] = rows[r].Value[c] == '1';
            }
        }

        return result;
    }
}
