using System;
using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A difficulty's coin in the level-select popup: its number, an outline once finished, a plus when finished with
/// assist. A click (while its UIButton is enabled) tells OnClickCallback the coin's difficulty.
/// </summary>
public class DetailCoin : MonoBehaviour
{
	public TMP_Text label;
	public GameObject outline;
	public GameObject plus;

	public Action<int> OnClickCallback;

	int theDifficulty;

	void Awake()
	{
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	void OnClick()
	{
		if (GetComponent<UIButton>().enabled && OnClickCallback != null)
		{
			OnClickCallback(theDifficulty);
		}
	}

	public void SetDifficulty(int difficulty, bool finished, CoinType type)
	{
		theDifficulty = difficulty;
		label.SetText(difficulty.ToString());
		outline.SetActive(finished);
		plus.SetActive(type == CoinType.GoldPlusOutline);
	}
}
