/*
 * Draws board progress as text marks, 'o' for each finished board and '.' for each remaining one,
 * redrawn after every setter.
 */
using TMPro;
using UnityEngine;

/*
 * A dot per board of the level: filled for the boards done
 */
public class BoardProgressBar : MonoBehaviour
{
    private int theBoardAmount;
    private int theBoardsFinished;

    public void SetBoardAmount(int amount)
    {
        theBoardAmount = amount;
        Refresh();
    }

    public void SetBoardsLeft(int left)
    {
        // Counts the board in play as unfinished: 5 boards with 3 left gives 1, so 'o....'; left
        // must stay below the amount, or the count turns negative and new string throws.
        theBoardsFinished = theBoardAmount - left - 1;
        Refresh();
    }

    public void SetProgress(int boardsFinished)
    {
        theBoardsFinished = boardsFinished;
        Refresh();
    }

    public void SetCompleted()
    {
        theBoardsFinished = theBoardAmount;
        Refresh();
    }

    private void Refresh()
    {
        GetComponent<TextMeshPro>().SetText(new string('o', theBoardsFinished) + new string('.', theBoardAmount - theBoardsFinished));
    }
}
