using Device;
using UnityEngine;

// Local notifications, off until the device's permission has been asked and granted.
public class NotifManager
{
	public bool IsEnabled
	{
		get { return PlayerPrefs.GetInt(PlayerPrefsKeys.SETTING_NOTIF_ENABLED, 0) == 1; }
	}

	public bool IsInitializedBefore
	{
		get { return PlayerPrefs.GetInt(PlayerPrefsKeys.NOTIF_INIT_BEFORE, 0) == 1; }
	}

	public void Initialize()
	{
		PlayerPrefs.SetInt(PlayerPrefsKeys.NOTIF_INIT_BEFORE, 1);
		PlayerPrefs.SetInt(PlayerPrefsKeys.SETTING_NOTIF_ENABLED, LocalNotifications.RequestPermission() ? 1 : 0);
	}

	// Enabling asks the device again; it stays off when the permission is refused.
	public void SetEnabled(bool enabled)
	{
		if (enabled)
		{
			Initialize();
		}
		else
		{
			PlayerPrefs.SetInt(PlayerPrefsKeys.SETTING_NOTIF_ENABLED, 0);
			ClearAll();
		}
	}

	public void ScheduleNotification(int delayInSeconds, string title, string body, int badge, object extra)
	{
		if (IsEnabled)
		{
			LocalNotifications.Schedule(delayInSeconds, title, body, badge);
		}
	}

	public void ClearAll()
	{
		LocalNotifications.CancelAll();
	}
}
