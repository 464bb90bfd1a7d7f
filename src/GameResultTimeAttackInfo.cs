/*
 * Writes the number of boards a time attack run finished into its single label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/*
 * Timeattack game results
 */
public class GameResultTimeAttackInfo : MonoBehaviour
{
	public TextMeshPro boardsLabel;

	public void SetData(int boardsFinished)
	{
		boardsLabel.SetText(boardsFinished.ToString());
	}
}
