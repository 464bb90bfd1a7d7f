using DoozyUI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// On the AlertPrefab notification: a title, a body and a button per name (a copy of the hidden button template).
// A button closes the alert and runs its callback; closing it otherwise (close button, back key) runs the close callback.
public class AlertPopup : MonoBehaviour
{
	public TextMeshProUGUI titleLabel;
	public TextMeshProUGUI bodyLabel;
	public Button buttonTemplate;

	private UnityAction theCloseCallback;
	private bool theButtonChosen;

	public void Set(string title, string body, string[] buttonNames, UnityAction[] buttonCallbacks, UnityAction closeCallback)
	{
		titleLabel.SetText(title);
		bodyLabel.SetText(body);
		theCloseCallback = closeCallback;

		for (int i = 0; buttonNames != null && i < buttonNames.Length; ++i)
		{
			Button button = Instantiate(buttonTemplate, buttonTemplate.transform.parent);
			button.name = "Button" + i;
			button.gameObject.SetActive(true);
			button.transform.Find("Label").GetComponent<TextMeshProUGUI>().SetText(buttonNames[i]);
			UnityAction callback = buttonCallbacks != null && i < buttonCallbacks.Length ? buttonCallbacks[i] : null;
			button.onClick.AddListener(() => OnButton(callback));
		}
	}

	private void OnButton(UnityAction callback)
	{
		if (theButtonChosen)
		{
			return;
		}
		theButtonChosen = true;
		GetComponent<UINotification>().Hide();
		if (callback != null)
		{
			callback();
		}
	}

	// Wired to the notification's onHide.
	public void OnHide()
	{
		if (!theButtonChosen && theCloseCallback != null)
		{
			theCloseCallback();
		}
	}
}
