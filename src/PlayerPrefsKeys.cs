/*
 * Centralizes the string keys under which the game reads and writes PlayerPrefs values, as fixed
 * constants plus two builders that form per-content keys by string concatenation.
 */
using UnityEngine;

public static class PlayerPrefsKeys
{
	public const string STORED_USER_DATA = "STORED_USER_DATA";
	/// <summary>
	/// The constant's name and its stored key string differ here, as they do for APP_INSTANCE_ID
	/// and CAMERA_POSITION; PlayerPrefs only sees the string value, so changing it would stop
	/// existing installs from finding data saved under the old key.
	/// </summary>
	public const string STORED_USER_BEHAVIOR = "STORED_BEHAVIOR";
	public const string APP_INSTANCE_ID = "APPID";
	public const string SETTING_AUDIO_ENABLED = "SETTING_AUDIO_ENABLED";
	public const string SETTING_NOTIF_ENABLED = "SETTING_NOTIF_ENABLED";
	public const string SETTING_VIBRATION_ENABLED = "SETTING_VIBRATION_ENABLED";
	public const string NOTIF_INIT_BEFORE = "NOTIF_INIT_BEFORE";
	public const string SETTING_ACTIVE_LANG = "SETTING_ACTIVE_LANG";
	public const string INFO_SEEN_WELCOME = "INFO_SEEN_WELCOME";
	public const string INFO_SEEN_DAILY_GAME_BUTTON = "INFO_SEEN_DAILY_GAME_BUTTON";
	public const string INFO_SEEN_BACK_TO_TUTORIAL = "INFO_SEEN_BACK_TO_TUTORIAL";
	public const string INFO_SEEN_FREE_TICKET_TIMER = "INFO_SEEN_FREE_TICKET_TIMER";
	public const string ACTIVE_CONTENT = "ACTIVE_CONTENT";
	public const string IS_PREMIUM_ADVENTURE = "IS_PREMIUM_ADVENTURE";
	public const string CAMERA_POSITION = "CAM_POS";
	public const string APP_INSTALL_DATE = "APP_INSTALL_DATE";
	public const string APP_BOOT_AMOUNT = "APP_BOOT_AMOUNT";
	public const string APP_RESUME_AMOUNT = "APP_RESUME_AMOUNT";
	public const string RATE_REQUEST_AMOUNT = "RATE_REQUEST_AMOUNT";
	public const string PURCHASE_COUNT = "PURCHASE_COUNT";
	public const string SAVED_GAME_STATE = "SAVED_GAME_STATE";
	
	/// <summary>
	/// Joins the content id and level with underscores, so content "abc" at level 3 gives
	/// "LEVEL_RESULT_abc_3".
	/// </summary>
	public static string GetLevelResultKey (string contentId, int level)
	{
		return "LEVEL_RESULT_" + contentId + "_" + level;
	}
	
	public static string GetContentProgressKey (string contentId)
	{
		return "PROGRESS_" + contentId;
	}
}
