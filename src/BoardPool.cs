using System;
using UnityEngine;

/*
 * Random boards for the daily games: random numbers and a random solution whose line sums are the targets,
 * kept only when no other selection reaches the same targets
 */
public class BoardPool : MonoBehaviour
{
    public void GetBoard(LevelPropertiesBase.GameType gameType, Difficulty difficulty, Action<Board> callback)
    {
        var size = Mathf.Min(6, 3 + (int)difficulty / 2);
        Board board;
        do
        {
            var grid = new int[size, size];
            var solution = new bool[size, size];
            for (var c = 0; c < size; c++)
            {
                for (var r = 0; r < size; r++)
                {
                    grid[c, r] = UnityEngine.Random.Range(1, 10);
                    solution[c, r] = UnityEngine.Random.Range(0, 2) == 1;
                }
            }

            board = new Board(grid, solution, "rc");
        } while (CountSolutions(board, 0, new int[size]) != 1);

        callback(board);
    }

    // Selections (counted up to 2) from the given row down whose row and column sums reach the targets
    private static int CountSolutions(Board board, int row, int[] columnSums)
    {
        if (row == board.rowCount)
        {
            for (var c = 0; c < board.columnCount; c++)
            {
                if (columnSums[c] != board.columnTargets[c]) { return 0; }
            }

            return 1;
        }

        var count = 0;
        for (var mask = 0; mask < 1 << board.columnCount && count < 2; mask++)
        {
            var sums = (int[])columnSums.Clone();
            var rowSum = 0;
            var fits = true;
            for (var c = 0; c < board.columnCount; c++)
            {
                if ((mask >> c & 1) == 1)
                {
                    rowSum += board.grid[c, row];
                    sums[c] += board.grid[c, row];
                    fits &= sums[c] <= board.columnTargets[c];
                }
            }

            if (fits && rowSum == board.rowTargets[row])
            {
                count += CountSolutions(board, row + 1, sums);
            }
        }

        return count;
    }
}
