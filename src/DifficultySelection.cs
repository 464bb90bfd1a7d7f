using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level-select popup's choice: a difficulty between a minimum and a maximum (lower and higher buttons, or a
/// coin through SetDifficulty) and the assist mode (a toggle). Each change is told to SelectionDidChange.
/// </summary>
public class DifficultySelection : MonoBehaviour
{
	public Button lowerButton;
	public Button higherButton;
	public Toggle assistToggle;

	public Action<Difficulty, bool> SelectionDidChange;

	Difficulty theSelected;
	Difficulty theMin;
	Difficulty theMax;
	bool theAssistMode;

	void Awake()
	{
		lowerButton.onClick.AddListener(() => SetDifficulty((int)theSelected - 1));
		higherButton.onClick.AddListener(() => SetDifficulty((int)theSelected + 1));
		assistToggle.onValueChanged.AddListener(OnAssistToggled);
	}

	public void Init(Difficulty selected, bool assistMode, Difficulty min, Difficulty max)
	{
		theMin = min;
		theMax = max;
		theSelected = Clamp((int)selected);
		theAssistMode = assistMode;
		assistToggle.isOn = assistMode;
		Notify();
	}

	public void SetDifficulty(int difficulty)
	{
		theSelected = Clamp(difficulty);
		Notify();
	}

	void OnAssistToggled(bool isOn)
	{
		theAssistMode = isOn;
		Notify();
	}

	Difficulty Clamp(int difficulty)
	{
		return (Difficulty)Mathf.Clamp(difficulty, (int)theMin, (int)theMax);
	}

	void Notify()
	{
		if (SelectionDidChange != null) SelectionDidChange(theSelected, theAssistMode);
	}
}
