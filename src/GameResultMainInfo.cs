/*
 * Fills the main-game result panel: play time in short format, moves made underlined above the
 * minimum moves, and the counts of hints, sum features and cell excludes. Every label field must
 * be set before SetData runs, since each one is written.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/*
 * Main game results
 */
public class GameResultMainInfo : MonoBehaviour
{
	public TextMeshPro timeLabel;
	public TextMeshPro movesLabelTop;
    public TextMeshPro movesLabelBottom;
    public TextMeshPro hintsLabel;
	public TextMeshPro sumActiveLabel;
	public TextMeshPro sumTotalsLabel;
	public TextMeshPro excludesLabel;

    public void SetData(int levelId, int playTimeInMs, int movesMade, int minMoves, int hintsUsed, int sumActiveUsed, int sumTotalsUsed, int cellExcludesUsed, int lineExcludesUsed)
	{
		timeLabel.SetText(Util.GetFormattedTimeShort(playTimeInMs));
		// The <u> rich-text tag underlines the count, which sits above the minimum-move figure in
		// movesLabelBottom.
		movesLabelTop.SetText("<u>" + movesMade.ToString() + "</u>");
		movesLabelBottom.SetText(minMoves.ToString());
        hintsLabel.SetText(hintsUsed.ToString());
		sumActiveLabel.SetText(sumActiveUsed.ToString());
		sumTotalsLabel.SetText(sumTotalsUsed.ToString());
		excludesLabel.SetText(cellExcludesUsed.ToString());
    }
}
