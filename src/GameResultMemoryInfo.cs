/*
 * Writes a memory game's play time, in short format, and its hint count into two labels.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/*
 * Memory game results
 */
public class GameResultMemoryInfo : MonoBehaviour
{
	public TextMeshPro timeLabel;
	public TextMeshPro hintsLabel;

	public void SetData(int playTimeInMs, int hintsUsed)
	{
		timeLabel.SetText(Util.GetFormattedTimeShort(playTimeInMs));
		hintsLabel.SetText(hintsUsed.ToString());
	}
}
