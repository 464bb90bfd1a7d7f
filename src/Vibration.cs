/*
 * Wraps an Android Java vibration helper. Awake creates it with the current activity and loads the
 * enabled setting from PlayerPrefs. Vibrate forwards the Light, Medium or Heavy style code only
 * when the device supports vibration, the setting is on, and at least 0.05 s of unscaled time has
 * passed since the last one.
 */
using UnityEngine;
using UnityEngine.Events;

public class Vibration : MonoBehaviour
{
    public const int Light = 1;
    public const int Medium = 2;
    public const int Heavy = 3;

    private const float MinTimeBetweenVibrations = 0.05f;

    private AndroidJavaObject javaObject;

    private bool theEnabledFlag;
    private float theLastVibrationTime;

    public bool IsSupported
    {
        get { return javaObject.Call<bool>("isSupported"); }
    }

    public bool IsEnabled
    {
        get { return IsSupported && theEnabledFlag; }
    }

    void Awake()
    {
        theEnabledFlag = PlayerPrefs.GetInt("SETTING_VIBRATION_ENABLED", 1) == 1;

        using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");

            javaObject = new AndroidJavaObject("com.pluszle.game.vibration.Vibration", new object[0]);
            javaObject.Call("setContext", activity);
        }

        // On an unsupported device this saves false, overwriting the stored setting.
        SetEnabled(theEnabledFlag && IsSupported);
    }

    public void SetEnabled(bool enabled)
    {
        theEnabledFlag = enabled;
        PlayerPrefs.SetInt("SETTING_VIBRATION_ENABLED", theEnabledFlag ? 1 : 0);
    }

    public void Vibrate(int style)
    {
        // Calls inside the minimum gap are dropped, not queued. Unscaled time keeps the throttle
        // working while the game is paused.
        if (!IsEnabled || Time.unscaledTime - theLastVibrationTime < MinTimeBetweenVibrations) {
            return;
        }

        theLastVibrationTime = Time.unscaledTime;
        javaObject.Call("vibrate", new object[] {style});
    }
}
