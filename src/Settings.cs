/*
 * Holds build-wide constants (keys, free-content level limits, play-ticket rules, hosts and
 * request paths) plus a little per-install state. Init must run before AppInstanceId or
 * AppInstallDate are read. It stores the first-launch date and a random instance id in PlayerPrefs
 * once, then loads both into static fields, so later launches return the same values.
 */
using UnityEngine;

public static class Settings
{
	public const string SignPublicKey = "<RSAKeyValue><Modulus>yYpWYqi4P0Yeh2/1lqgplbt0XDGWH4/sr//66pwrHsjNXP2J0oDBQCse5v0Y/Fat4LAT7fctTcntjpKXo1KsWBVW5N4dmFFi6mw1A/xtAUkD8pIgH71Y0B9fKdNL603jWFQrJ3qCMTe1II/7F+Pox/JylM4kZarJkd5z5c4Z3x7+Sm0kk8pHJSRGPtCZi1fNCTKfUNKxCr9LFzrU9SwGkMc1C4qDrDYD4Q+TIfAlryinxvtUh6fpEFI9ksS2dzvJ3jU9j84kwp9KOMD6VE8l0dYxo7P/FG4/UIKZq8/ddekqYBP0w8nLOaLHOZsxRhQ1MVK+TTMfq6nHSCCWPFYsrQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
	public const string AesKey = "YOUR_AES_KEY";
	
	public const int FreeContentMaxBasicLevels = 5;
	public const int FreeContentMaxEasyLevels = 10;
	public const int FreeContentEndLevel = 15;
	
	public const int StartPlayTickets = 5;
	public const int ExtraFreePlayTickets = 10;
	public const int MaxAutoRenewPlayTickets = 5;
	public const int AutoRenewPlayTicketsIntervalInSeconds = 72000;   // every 20 hour
	public const int SavedGameStateVersion = 1;
	
	public const int RequestTimeoutInSeconds = 20;
	
	public const string DataSignSecret = "YOUR_DATA_SIGN_SECRET";
	
	public const bool DevBuild = false;
	
    public const string SubscriptionHost = "https://content.puzzle-studio.example";
    public const string GameHost = "https://game.puzzle-studio.example";
	public const string ContentHost = "https://s3.amazonaws.com";
	
	public const string PrivacyPolicyURL = "https://www.puzzle-studio.example/privacy-policy";
	public const string TermsOfServiceURL = "https://www.puzzle-studio.example/terms-of-services";
	public const string SupportURL = "https://www.puzzle-studio.example/feedback";
	public const string StoreUrl = "market://details?id=com.example.game";
	public const string UnityGameId = "YOUR_UNITY_GAME_ID";
	
	public const bool ReleaseBuild = true;
	
	public const string PathGetConfig = "/pluszle/config";
	public const string PathSubmitResult = "/game/result";
	public const string PathValidateReceipt = "/subscription/validate";
	public const string PathDownloadContent = "/pluszle/content/{0}";
	
	public static string AppInstanceId 
	{ 
		get { return theAppInstanceId; }
	}
	
	public static System.DateTime AppInstallDate
	{
		get { return theAppInstallDate; }
	}
	
	public static int BootAmount
	{
		// Reads the same key as PlayerPrefsKeys.APP_BOOT_AMOUNT and reports 1 when nothing has
		// been stored yet; this class only reads it.
		get { return PlayerPrefs.GetInt("APP_BOOT_AMOUNT", 1); }
	}
	
	public static int ResumeAmount
	{
		get { return PlayerPrefs.GetInt("APP_RESUME_AMOUNT", 1); }
	}

	/// <summary>
	/// Maps a difficulty to the play tickets a game costs: One and Two cost 1, Three and Four cost
	/// 2, and every other value, including any added later, costs 3.
	/// </summary>
	public static int PlayTicketsForDifficulty(Difficulty difficulty)
	{
		switch (difficulty) {
		case Difficulty.One:
        case Difficulty.Two:
			return 1;
		case Difficulty.Three:
		case Difficulty.Four:
			return 2;
		default:
			return 3;
		}
	}
	
	public static void Init ()
	{
		Application.targetFrameRate = 60;
		if (PlayerPrefs.HasKey(PlayerPrefsKeys.APP_INSTALL_DATE) == false)
		{
			// Stored as UTC tick-count text so it parses back exactly; the HasKey check keeps the
			// first launch's date on every later boot.
			PlayerPrefs.SetString(PlayerPrefsKeys.APP_INSTALL_DATE, System.DateTime.UtcNow.Ticks.ToString());
		}
		
		// The rebuilt DateTime has an unspecified kind, even though the ticks came from UtcNow.
		theAppInstallDate = new System.DateTime(System.Int64.Parse(PlayerPrefs.GetString(PlayerPrefsKeys.APP_INSTALL_DATE, "0")));
		
		theAppInstanceId = PlayerPrefs.GetString(PlayerPrefsKeys.APP_INSTANCE_ID) ?? string.Empty;
		// An empty or missing id means first launch, so a new GUID is generated and saved; later
		// launches reuse the stored one.
		if (AppInstanceId.Length == 0) 
		{
			theAppInstanceId = System.Guid.NewGuid().ToString();
			PlayerPrefs.SetString(PlayerPrefsKeys.APP_INSTANCE_ID, AppInstanceId);
		}
	}

	private static string theAppInstanceId = string.Empty;
	/// <summary>
	/// Until Init runs, AppInstallDate returns the time the class was initialized and AppInstanceId
	/// returns an empty string.
	/// </summary>
	private static System.DateTime theAppInstallDate = System.DateTime.UtcNow;
}
