/*
 * Acts as the app-wide singleton hub. Awake registers the managers as components, exposes them to
 * PlayMaker through FSM global variables, then restores the user and starts the version check.
 * Escape presses and app pause/resume are handled here. Pausing freezes time, saves the user and
 * schedules local notifications; resuming reverses the freeze and refreshes ads and counters. Time
 * freezing is reference counted, so nested freeze/unfreeze pairs only restore Time.timeScale when
 * the last one is released.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using HutongGames.PlayMaker;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

public class Toolbox : Singleton<Toolbox>
{
    // time freeze bookkeeping
    private int theFreezeTimeRefCount = 0;
    /// <summary>
    /// Time.timeScale captured at the first freeze and written back when the count returns to zero.
    /// </summary>
    private float theSavedTimeScale = 0.0f;
    
    // references
    public FsmTemplate fsmFontSwitcherTemplate;
    public TMP_FontAsset fontOverpassSemiBold;
    public TMP_FontAsset fontOverpassBlack;
    public TMP_FontAsset fontArvoBold;
    public TMP_FontAsset fontJapaneseSerifNormal;
    public TMP_FontAsset fontJapaneseSerifBold;
    public TMP_FontAsset fontJapaneseSansNormal;
    public TMP_FontAsset fontJapaneseSansBold;
    
    // flags
    public Sprite flagNL;
    public Sprite flagEN;
    public Sprite flagPT;
    public Sprite flagES;
    public Sprite flagIT;
    public Sprite flagFR;
    public Sprite flagDE;
    public Sprite flagFI;
    public Sprite flagNO;
    public Sprite flagDA;
    public Sprite flagTR;
    public Sprite flagKR;
    public Sprite flagCN;
    public Sprite flagJP;
    
    // shared
    public TempData TempData;
    public LocaManager LocaManager;
    public NotifManager NotifManager;
    [HideInInspector] public Audio Audio;
    [HideInInspector] public User User;
    [HideInInspector] public BoardPool BoardPool;
    [HideInInspector] public CommManager CommManager;
    [HideInInspector] public PurchaseManager PurchaseManager;
    [HideInInspector] public Analytics Analytics;
    [HideInInspector] public ContentManager ContentManager;
    [HideInInspector] public DailyGameManager DailyGameManager;
    [HideInInspector] public Vibration Vibration;
    [HideInInspector] public AdManager AdManager;

    public bool IsDevBuild
    {
        get { return false; }
    }


    
    public bool IsVersionOk
    {
        // A minimum of 0 means no requirement. Otherwise the running version, converted by
        // Util.VersionStringToLong, must be at least the server's minimum.
        get { return CommManager.minimumRequiredVersion == 0 || Util.VersionStringToLong(Application.version) >= CommManager.minimumRequiredVersion; }
    }

    protected override void Awake()
    {
        base.Awake();
        
        // protect but don't destroy
        if (gameObject.name == "Destroyed") { return; }
        
        Settings.Init();
        
        // Counts app launches across sessions in PlayerPrefs.
        PlayerPrefs.SetInt("APP_BOOT_AMOUNT", PlayerPrefs.GetInt("APP_BOOT_AMOUNT", 0) + 1);
        
        // setup components
        Analytics = RegisterComponent<Analytics>();
        LocaManager = new LocaManager ();
        NotifManager = new NotifManager ();
        // Audio lives on a child named "Audio" rather than being added; if that child is absent,
        // Find returns null and GetComponent throws.
        Audio = transform.Find ("Audio").GetComponent<Audio>();
        BoardPool = RegisterComponent<BoardPool>();
        ContentManager = RegisterComponent<ContentManager>();
        DailyGameManager = RegisterComponent<DailyGameManager>();
        CommManager = RegisterComponent<CommManager>();
        User = RegisterComponent<User>();
        PurchaseManager = RegisterComponent<PurchaseManager>();
        Vibration = RegisterComponent<Vibration>();
        AdManager = RegisterComponent<AdManager>();
        TempData = new TempData();
        
        // assign to fsm global vars
        FsmVariables.GlobalVariables.GetFsmGameObject ("Toolbox").Value = gameObject;
        // These assignments must follow the registrations above, or the FSMs would read null
        // references.
        FsmVariables.GlobalVariables.GetFsmObject ("ToolboxScript").Value = GetComponent<Toolbox> ();
        FsmVariables.GlobalVariables.GetFsmObject ("Analytics").Value = Analytics;
        FsmVariables.GlobalVariables.GetFsmObject ("ContentManager").Value = ContentManager;
        FsmVariables.GlobalVariables.GetFsmObject ("PurchaseManager").Value = PurchaseManager;
        FsmVariables.GlobalVariables.GetFsmObject ("User").Value = User;
        FsmVariables.GlobalVariables.GetFsmObject ("Audio").Value = Audio;
        FsmVariables.GlobalVariables.GetFsmObject ("Vibration").Value = Vibration;
        FsmVariables.GlobalVariables.GetFsmObject ("AdManager").Value = AdManager;

        // The user is restored only once every manager and FSM global exists.
        User.RestoreUser();
        
        Audio.Setup();


        // check for new version
        CommManager.CheckMinimumRequiredVersion();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape (the Android back button) closes open info texts first. Otherwise it sends
            // BackButton only to the topmost notification's FSM, and broadcasts it to all FSMs
            // only when no notification is showing.
            if (InfoText.isShowingInfo)
            {
                InfoText.HideAll();
            }
            else
            {
                Transform t = Util.GetTopNotification();
                if (t != null)
                {
                    t.GetComponent<PlayMakerFSM>().SendEvent("BackButton");    
                }
                else
                {
                    PlayMakerFSM.BroadcastEvent("BackButton");    
                }
            }
        }
    }

    private IEnumerator Wait(float seconds, bool unscaled, System.Action callback)
    {
        if (unscaled)
        {
            // Real-time waiting still completes while time is frozen at timeScale 0, where
            // WaitForSeconds would stall.
            yield return new WaitForSecondsRealtime(seconds);
        }
        else
        {
            yield return new WaitForSeconds(seconds);    
        }
        
        callback();
    }

    public void DelayedHideInitialLoader()
    {
        // Uses unscaled time so the loader still hides after 5 seconds even if time is frozen.
        DelayedCallUnscaled(5.0f, delegate { PlayMakerFSM.BroadcastEvent("HideInitialLoader"); });
    }

    public void OpenPrivacyPolicyURL()
    {
        Application.OpenURL("https://www.games.example/privacy-policy");
    }

    public void OpenTermsOfServiceURL()
    {
        Application.OpenURL("https://www.games.example/terms-of-services");
    }

    public void UpdateFromStore()
    {
        string storeURL = "market://details?id=com.example.game";
        if (!string.IsNullOrEmpty(storeURL))
        {
            Application.OpenURL(storeURL);
        }
    }

    public void OpenSupportURL()
    {
        JSONObject data = new JSONObject();
        data.Add("os", "Android");
        data.Add("osVersion", new JSONString(SystemInfo.operatingSystem));
        data.Add("device", new JSONString(SystemInfo.deviceModel));
        data.Add("appVersion", new JSONString(Application.version));
		
        // Device and app details are sent as Base64-encoded JSON in a query parameter, with the
        // active language key appended.
        string supportURL = "https://www.support.example/feedback?data=" + Util.Base64Encode(Util.JSONToString(data)) + "&lang=" + LocaManager.activeLanguageKey;
        Application.OpenURL(supportURL);
    }

    
    
    public bool IsIphoneX()
    {
        return false;
    }

    public void AskForUserReview()
    {
        // The counter is raised before the alert is shown, so once it reaches 1 this check fails
        // and the review prompt appears at most once per stored preferences. Example: zero prior
        // requests, installed 30 hours ago, 2 boots but 6 resumes, and level 12 reached in paid
        // content, so all four conditions hold and the alert is shown.
        bool isAllowedToBugUser = PlayerPrefs.GetInt("RATE_REQUEST_AMOUNT", 0) == 0;
        bool isInstalledMoreThanADay = (DateTime.UtcNow - Settings.AppInstallDate).TotalDays >= 1;
        bool isOpenedAFewTimes = Settings.BootAmount >= 3 || Settings.ResumeAmount >= 6;
        bool isPlayedContentMoreThanIntro = ContentManager.Active != null && !ContentManager.Active.isFreeContent && ContentManager.Active.highestLevel >= 10;
         
        if (isAllowedToBugUser && isInstalledMoreThanADay && isOpenedAFewTimes && isPlayedContentMoreThanIntro)
        {
            PlayerPrefs.SetInt("RATE_REQUEST_AMOUNT", PlayerPrefs.GetInt("RATE_REQUEST_AMOUNT", 0) + 1);
            Util.ShowAlert ("popup_rate_app_title".Localized(), "popup_rate_app_message".Localized (), new [] { "button_rate".Localized() }, new UnityAction[] { OpenStoreReviewPage }, null);
        }
    }

    public void AskForNotificationPermission()
    {
        // if first time and not for free content
        if (!Shared.NotifManager.IsInitializedBefore && !Shared.ContentManager.Active.isFreeContent)
        {
            // ContinueNotificationPermission is passed both as the button action and as the last
            // argument, so the flow reaches the Continue event through it.
            Util.ShowAlert ("popup_notifications_title".Localized(), "popup_notifications_body".Localized (), new [] { "button_continue".Localized() }, new UnityAction[] { ContinueNotificationPermission }, ContinueNotificationPermission);
        }
        else
        {
            PlayMakerFSM.BroadcastEvent("Continue");
        }
    }

    private void ContinueNotificationPermission()
    {
        // Broadcasts the same Continue event as the no-prompt path, so listening FSMs handle both
        // outcomes alike.
        Shared.NotifManager.Initialize();
        PlayMakerFSM.BroadcastEvent("Continue");
    }
    
    private void OpenStoreReviewPage()
    {
        Application.OpenURL("market://details?id=com.example.game");
    }
    
    
    public void DelayedCallUnscaled(float seconds, System.Action callback)
    {
        // The coroutine runs on this MonoBehaviour, so it stops with it if the object is disabled
        // or destroyed.
        StartCoroutine(Wait(seconds, true, callback));
    }

    public void DelayedCallScaled(float seconds, System.Action callback)
    {
        StartCoroutine(Wait(seconds, false, callback));
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Each pause adds one freeze that the matching resume releases; the user is saved
            // while the app may still be killed in the background.
            Toolbox.FreezeTime();
            User.StoreUser();
            SetLocalNotifications();
        }
        else
        {
            Toolbox.UnfreezeTime();
            // Notifications scheduled at pause are cleared on return, so they only fire while the
            // app stays away.
            NotifManager.ClearAll();
            AdManager.RequestRewardedVideo();
            User.ResetFreeTicketRewardFlag();

            PlayerPrefs.SetInt("APP_RESUME_AMOUNT", PlayerPrefs.GetInt("APP_RESUME_AMOUNT", 0) + 1);
        }
    }

    private void SetLocalNotifications()
    {
        if (User.hasFreeTicketWaiting)
        {
            // Fires 5 seconds after the free ticket becomes ready.
            NotifManager.ScheduleNotification(User.behavior.secondsUntilNextFreePlayTicket + 5, "notification_free_ticket_title".Localized(), "notification_free_ticket_body".Localized(), 1, null);
        }

        // daily
        NotifManager.ScheduleNotification(172800, "notification_new_daily_title".Localized (), "notification_new_daily_body".Localized (), 1, null);

        // monthly
        NotifManager.ScheduleNotification(3600 + (Util.GetDaysLeftInCurrentMonth () + 1) * 24 * 3600, "notification_new_content_title".Localized (), "notification_new_content_body".Localized (), 1, null);
    }

    #region Freeze time
    
    private void FreezeTimeInternal()
    {
        theFreezeTimeRefCount += 1;
        // Only the first freeze saves the scale. A nested second freeze must not overwrite the
        // saved value with the 0 already in effect.
        if (theFreezeTimeRefCount == 1)
        {
            theSavedTimeScale = Time.timeScale;
            Time.timeScale = 0.0f;
        }
    }

    private void UnfreezeTimeInternal()
    {
        // A resume with no pause before it (the engine sends one at start) has nothing to unfreeze
        if (theFreezeTimeRefCount == 0)
        {
            return;
        }

        --theFreezeTimeRefCount;
        // Time resumes only when every freeze has been released. Example: two freezes and one
        // unfreeze leave the count at 1, so time stays at 0.
        if (theFreezeTimeRefCount == 0)
        {
            Time.timeScale = theSavedTimeScale;
        }
    }
    
    /// <summary>
    /// These static entry points route through the Shared instance, so callers need no Toolbox
    /// reference.
    /// </summary>
    public static T RegisterComponent<T>() where T : Component { return Shared.GetOrAddComponent<T>(); }
    public static void FreezeTime() { Shared.FreezeTimeInternal(); }
    public static void UnfreezeTime() { Shared.UnfreezeTimeInternal(); }
    
    #endregion
}
