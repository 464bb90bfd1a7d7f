/*
 * Drives the settings popup. On Start it copies the current audio, notification and vibration
 * states into the toggles. It shows or hides sections by device support, active content and
 * subscription status, and wires the toggles and the support, subscription and tutorial buttons to
 * handlers. The toggle handlers push each change to the shared services through Toolbox.Shared and
 * play a feedback sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPopup : MonoBehaviour 
{
	public Toggle audioToggle;
	public Toggle notifToggle;
	public Toggle vibrationToggle;
	
	public Button supportButton;
	
	public Button manageSubButton;
	public Button restorePurchaseButton;
	
	public Button tutorialButton;
	
	public GameObject versionLabel;
	
	public Transform vibrationSection;
	public Transform manageSubSection;
	public Transform restorePurchaseSection;
	public Transform tutorialSection;
	
	private void Start () 
	{
		// The toggles are set before any listener is attached, so loading the saved state here
		// does not fire the handlers.
		audioToggle.isOn = Toolbox.Shared.Audio.IsEnabled;
		
		notifToggle.isOn = Toolbox.Shared.NotifManager.IsEnabled;
		
		vibrationSection.gameObject.SetActive(Toolbox.Shared.Vibration.IsSupported);
		vibrationToggle.isOn = Toolbox.Shared.Vibration.IsEnabled;
		
		audioToggle.onValueChanged.AddListener(OnAudioToggled);
		notifToggle.onValueChanged.AddListener(OnNotificationsToggled);
		vibrationToggle.onValueChanged.AddListener(OnVibrationToggled);
		
		supportButton.onClick.AddListener(OnSupportTap);
		manageSubButton.onClick.AddListener(OnManageSubTap);
		
		// The tutorial button is wired only when paid content is active; with no active content,
		// or with free content, the section stays hidden.
		if (Toolbox.Shared.ContentManager.Active == null || Toolbox.Shared.ContentManager.Active.isFreeContent) 
		{
			tutorialSection.gameObject.SetActive(false);
		} 
		else 
		{
			tutorialSection.gameObject.SetActive(true);
			tutorialButton.onClick.AddListener(OnTutorialTap);
		}
		
		versionLabel.SetTMPComponentText("Pluszle v" + Application.version);
		
		manageSubSection.gameObject.SetActive(Toolbox.Shared.User.hasContentSubscription);
		
		restorePurchaseSection.gameObject.SetActive(false);
	}

    public Sprite GetActiveLanguageFlag()
    {
        return Toolbox.Shared.LocaManager.activeLanguageFlag;
    }
	
	private void OnAudioToggled (bool enabled) 
	{
		Toolbox.Shared.Audio.SetEnabled(enabled);
		Toolbox.Shared.Audio.Play(enabled ? "ToggleOn" : "ToggleOff");
	}
	
	private void OnNotificationsToggled (bool enabled) 
	{
		var wasInitializedBefore = Toolbox.Shared.NotifManager.IsInitializedBefore;
		Toolbox.Shared.NotifManager.SetEnabled(enabled);
		Toolbox.Shared.Audio.Play(enabled ? "ToggleOn" : "ToggleOff");
		
		// Handles a request to enable notifications after they were set up once, where the manager
		// still reports them disabled. The alert explains this and the toggle is switched back
		// off, which fires this handler again with false.
		if (wasInitializedBefore && enabled && Toolbox.Shared.NotifManager.IsEnabled == false)
		{
			Util.ShowAlert(Extensions.Localized("popup_notifications_disabled_title"), Extensions.Localized("popup_notifications_disabled_body"));
			notifToggle.isOn = false;
		}
	}
	
	private void OnVibrationToggled (bool enabled) 
	{
		Toolbox.Shared.Vibration.SetEnabled(enabled);
		Toolbox.Shared.Audio.Play(enabled ? "ToggleOn" : "ToggleOff");
		
		// Checks the resulting state rather than the requested one, so the light pulse plays only
		// if vibration really turned on.
		if (Toolbox.Shared.Vibration.IsEnabled)
		{
			Toolbox.Shared.Vibration.Vibrate(Vibration.Light);
		}
	}
	
	private void OnManageSubTap ()
	{
		Application.OpenURL("market://details?id=" + Application.identifier);
	}
	
	private void OnTutorialTap ()
	{
		// Sends the popup's own FSM its back event before switching the content to tutorial mode.
		GetComponent<PlayMakerFSM>().SendEvent("BackButton");
		Toolbox.Shared.ContentManager.ActivateMode(ContentMode.Tutorial);
	}
	
	private void OnSupportTap ()
	{
		Toolbox.Shared.OpenSupportURL();
	}
}
