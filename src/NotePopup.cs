using TMPro;
using UnityEngine;

// On the QuickNotePrefab notification: a short line with a positive or negative sign.
public class NotePopup : MonoBehaviour
{
	public TextMeshProUGUI label;
	public GameObject positiveIcon;
	public GameObject negativeIcon;

	public void Set(string text, bool isPositive)
	{
		label.SetText(text);
		positiveIcon.SetActive(isPositive);
		negativeIcon.SetActive(!isPositive);
	}
}
