/*
 * Holds the player's subscription state, play-ticket wallet and free-ticket timer, and saves them
 * as one JSON string in PlayerPrefs. Awake sets defaults, and RestoreUser must run after it to
 * load saved data, hook the wallet's balance-change listener and start the timer coroutine. Wallet
 * changes reach OnPlayTicketsChange, which starts or stops the free-ticket timer held in
 * UserBehavior. The coroutine tops the wallet up once that timer has run long enough. Subscription
 * state moves between None, ClientVerified, ServerVerified and Unsubscribed through purchases,
 * server validation replies and a grace period, and most changes broadcast PlayMaker events so the
 * UI refreshes.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using SimpleJSON;
using DG.Tweening;

public class User : MonoBehaviour
{
    private const int PLAY_TICKET_LIMIT = 5;
    private const int UNSUBSCRIBE_GRACE_PERIOD_DAYS = 1;

    /// <summary>
    /// Stays true until the coroutine's first active pass. That first top-up shows a reward popup
    /// instead of a plain update, and ResetFreeTicketRewardFlag re-arms it.
    /// </summary>
    private bool theShowFreeTicketRewardFlag = true;

    // Persistent vars
    private DateTime theContentSubStartTime;
    /// <summary>
    /// Set to local now each time a server validation reply is handled.
    /// </summary>
    private DateTime theLastServerValidationTime;

    private ContentSubscriptionState theContentSubState;
    /// <summary>
    /// DateTime.MinValue means no grace period is running. The first UnsubscribeContent call made
    /// while subscribed sets it.
    /// </summary>
    private DateTime theUnsubscribeGracePeriodTime;


    private Wallet thePlayTickets;

    // Non-persistent vars
    private UserBehavior theBehavior;
    public BaseGame activeGame;

    public bool displayFullUI
    {
        get {
            // The full UI is shown only when the active content is not free content.
            return !Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent;
        }
    }

    public bool hasContentSubscription
    {
        get {
            // Both client-verified and server-verified count as subscribed; None and Unsubscribed
            // do not.
            return theContentSubState == ContentSubscriptionState.ClientVerified || theContentSubState == ContentSubscriptionState.ServerVerified;
        }
    }

    public DateTime lastServerValidationTime {
        get {
            return theLastServerValidationTime;
        }
        set {
            theLastServerValidationTime = value;
        }
    }

    public int playTickets
    {
        get {
            // -1 is a marker for subscribers, not a real balance.
            return this.hasContentSubscription ? -1 : thePlayTickets.balance;
        }
    }

    public bool hasFreeTicketWaiting
    {
        get {
            return !hasContentSubscription && theBehavior.hasFreeTicketWaiting;
        }
    }

    public UserBehavior behavior
    {
        get { return theBehavior; }
    }

    public System.DateTime contentSubscriptionStartTime
    {
        get { return theContentSubStartTime; }
    }

    public void ResetFreeTicketRewardFlag() {
        theShowFreeTicketRewardFlag = true;
    }

    /// <summary>
    /// Seconds go to milliseconds and then into a TimeSpan. Below 3,600,000 ms the result is MM:SS,
    /// otherwise HH:MM:SS. For example, 125 s gives "02:05" and 3725 s gives "01:02:05".
    /// </summary>
    public string GetFormattedSecondsLeftForFreeTicket()
    {
        int timeLeftInMs = theBehavior.secondsUntilNextFreePlayTicket * 1000;
        System.TimeSpan time = System.TimeSpan.FromSeconds(timeLeftInMs / 1000f);

        if (timeLeftInMs < 3600000) {
            return System.String.Format("{0:D2}:{1:D2}", time.Minutes, time.Seconds);
        } else {
            return System.String.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, 
                time.Minutes, time.Seconds);
        }
    }

    #region Persistence    

    /// <summary>
    /// Defaults before any save is read: no subscription, zero-tick times, and a wallet built with
    /// PLAY_TICKET_LIMIT.
    /// </summary>
    void Awake()
    {
        theContentSubState = ContentSubscriptionState.None;
        theContentSubStartTime = new DateTime(0);
        theLastServerValidationTime = new DateTime(0);
        thePlayTickets = new Wallet(PLAY_TICKET_LIMIT);
        theBehavior = new UserBehavior();
    }

    public void RestoreUser()
    {
        // A missing key reads as an empty string, and StringToJSON turns empty or unparsable text
        // into JSONNull. On first launch this takes the else branch and writes the defaults.
        JSONNode saveData = Util.StringToJSON(PlayerPrefs.GetString("STORED_USER_DATA"));
        if (!saveData.IsNull) {
            // Only a bool is saved, so any saved subscription comes back as ServerVerified, even
            // one that was only client-verified.
            theContentSubState = saveData["hasContentSubFlag"].AsBool ? ContentSubscriptionState.ServerVerified : ContentSubscriptionState.None;
            // Times are stored by GetAsJSON as tick counts written as strings.
            theContentSubStartTime = new DateTime(Int64.Parse(saveData["contentSubStartTime"].Value));
            theLastServerValidationTime = new DateTime(Int64.Parse(saveData["lastServerValidationTime"].Value));
            theUnsubscribeGracePeriodTime = new DateTime(Int64.Parse(saveData["unsubscribeGracePeriodTime"].Value));
            // The wallet is replaced only when it was saved as a string; otherwise the one built
            // in Awake stays.
            if (saveData["playTickets"].IsString) {
                thePlayTickets = JsonUtility.FromJson<Wallet>(saveData["playTickets"].Value);
            }

            Singleton<Toolbox>.Shared.TempData.selectedDiff = (Difficulty)saveData["lastDiff"].AsInt;
            Singleton<Toolbox>.Shared.TempData.assistMode = saveData["assistMode"].AsBool;
            Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = saveData["freeLevelPlayed"].AsBool;
        } else {
            StoreUser();
        }
        theBehavior.Restore();

        // The listener and the coroutine are attached only here. Calling RestoreUser a second time
        // would add a second listener and start a second coroutine.
        thePlayTickets.OnBalanceChange.AddListener(OnPlayTicketsChange);
        StartCoroutine(FreeTicketTimerCoroutine());

        Singleton<Toolbox>.Shared.AdManager.Initialize();
    }

    /// <summary>
    /// On a drop from the limit or above to below it while paid content is active, the timer
    /// starts. So 5→4 starts it, but 4→3 does not restart it. A rise to the limit stops the timer.
    /// A rise that stays below the limit starts it only when no countdown is running, that is when
    /// secondsUntilNextFreePlayTicket is 0.
    /// </summary>
    void OnPlayTicketsChange(int oldBalance, int newBalance)
    {
        if (newBalance < oldBalance) { // ticket used by player
            if (!Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && newBalance < PLAY_TICKET_LIMIT && oldBalance >= PLAY_TICKET_LIMIT)
            { // start free ticket timer when ticket max is used
                theBehavior.SetFreePlayTicketTimer(true);
            }
        }
        else if (newBalance > oldBalance) { // ticket added
            if (newBalance >= PLAY_TICKET_LIMIT) { // stop free ticket timer if full
                theBehavior.SetFreePlayTicketTimer(false);
            } else if (theBehavior.secondsUntilNextFreePlayTicket == 0) {
                theBehavior.SetFreePlayTicketTimer(true);
            }
        }
    }

    IEnumerator FreeTicketTimerCoroutine()
    {
        while (true)
        {
            // Polls once a second while subscribed or with no active content, and every half
            // second otherwise.
            if (this.hasContentSubscription || Singleton<Toolbox>.Shared.ContentManager.Active == null) {
                yield return new WaitForSeconds(1);
            } else {
                // The flag is read and cleared together, so only the first active pass after Awake
                // or a reset takes the popup path.
                bool firstCheck = theShowFreeTicketRewardFlag;
                theShowFreeTicketRewardFlag = false;

                if (theBehavior.hasFreeTicketWaiting) {
                    PlayMakerFSM.BroadcastEvent("FreeTicketTimerActive");

                    int secondsSinceTimer = theBehavior.secondsSinceFreePlayTicketTimer;

                    // Once the timer has run at least 72000 seconds, the wallet is topped up to
                    // PLAY_TICKET_LIMIT; a balance of 2 gives an amount of 3. Reaching the limit
                    // goes through OnPlayTicketsChange, which stops the timer.
                    if (secondsSinceTimer >= 72000)
                    {
                        int amount = PLAY_TICKET_LIMIT - thePlayTickets.balance;
                        if (firstCheck)
                        {
                            // No GUI broadcast is sent here; the popup's completion callback sends
                            // both update events instead.
                            AddPlayTicket(amount, false);
                            ShopReward.ShowShopReward(
                                PurchaseManager.ProductId.pluszle_ticket_pack_1,
                                "popup_shop_tickets_item".Localized(amount.ToString()),
                                null,
                                amount,
                                () => {
                                    PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
                                    PlayMakerFSM.BroadcastEvent("PlayTicketsAdded");
                                });
                        }
                        else
                        {
                            AddPlayTicket(amount);
                        }
                    }
                }

                yield return new WaitForSeconds(0.5f);
            }
        }
    }
    #endregion

    #region SubscriptionStates

    public void OnServerValidatedContentSubscription(int responseCode)
    {
        // Uses local time, unlike the UTC start time set in SubscribeContent.
        theLastServerValidationTime = System.DateTime.Now;

        if (responseCode ==  (int)Iap.ResponseStatusCode.Valid) {
            theContentSubState = ContentSubscriptionState.ServerVerified;
        }

        // The error handler is always called but does nothing for a Valid code.
        OnHandleServerContentSubscriptionError(responseCode);
    }

    public void OnHandleServerContentSubscriptionError(int responseCode)
    {
        if (responseCode != (int)Iap.ResponseStatusCode.Valid) {
            Debug.Log("[User] Server validation responded with error #" + responseCode);
            // Only malformed, expired or tampered replies force an unsubscribe, skipping the grace
            // period. Other error codes are only logged.
            switch (responseCode) {
                case (int)Iap.ResponseStatusCode.ErrorMalformed:
                case (int)Iap.ResponseStatusCode.ErrorExpired:
                case (int)Iap.ResponseStatusCode.ErrorTampered:
                    Singleton<Toolbox>.Shared.User.UnsubscribeContent(true);
                    break;
            }
        }
    }

    public bool DidSubscriptionExpire()
    {
        // Unsubscribed acts as a one-shot state. The first call resets it to None, shows the alert
        // with a shop button and returns true; later calls return false.
        if (theContentSubState == ContentSubscriptionState.Unsubscribed) {
            theContentSubState = ContentSubscriptionState.None;

            // Show message giving user a chance to restore subscription
            Util.ShowAlert("popup_sub_expired_title".Localized(), "popup_sub_expired_body".Localized(), new string[1]
            {
                "popup_shop_title".Localized()
            }
            , new UnityAction[1]
            {
                () => {
                    DoozyUI.UIManager.ShowNotification("UINotification/ShopPrefab");
                }
            });

            return true;
        }

        return false;
    }

    public void SubscribeContent()
    {
        // Does nothing when already client- or server-verified.
        if (!this.hasContentSubscription) {
            Debug.Log("[User] Valid subscription, allowed to enter paid content.");

            // Zero ticks means no start time was ever set, so the first subscription's start time
            // is kept across renewals.
            if (theContentSubStartTime.Ticks == 0) {
                theContentSubStartTime = System.DateTime.UtcNow;
            }

            // Clears any pending grace period so a later lapse starts a fresh one.
            theUnsubscribeGracePeriodTime = DateTime.MinValue;
            theContentSubState = ContentSubscriptionState.ClientVerified;
            theBehavior.SetFreePlayTicketTimer(false);
            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
            StoreUser();
        }
    }

    /// <summary>
    /// Does nothing when not subscribed. The first call while subscribed sets a grace period one
    /// day ahead and, unless forced, returns still subscribed. A forced call, or any call after
    /// that time has passed, moves the state to Unsubscribed. This method does not call StoreUser.
    /// </summary>
    public void UnsubscribeContent(bool aForceFromServerFlag = false)
    {
        if (this.hasContentSubscription) {
            DateTime expireTime = theUnsubscribeGracePeriodTime;
            if (theUnsubscribeGracePeriodTime == DateTime.MinValue) {
                // Start grace period time
                expireTime = DateTime.Now.AddDays(UNSUBSCRIBE_GRACE_PERIOD_DAYS);
                theUnsubscribeGracePeriodTime = expireTime;
            }

            if (aForceFromServerFlag || System.DateTime.Now > expireTime) {
                Debug.Log("[User] Subscription expired or invalid.");
                theUnsubscribeGracePeriodTime = DateTime.MinValue;
                theContentSubState = ContentSubscriptionState.Unsubscribed;
                PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");

                // The AdManager is asked for a rewarded video once the subscription lapses.
                Singleton<Toolbox>.Shared.AdManager.RequestRewardedVideo();
            }
        }
    }

    public bool ShouldManualRestoreSubscription() {
        // True only while the purchase is client-verified but not yet confirmed by the server.
        if (theContentSubState == ContentSubscriptionState.ClientVerified) {
            return true;
        }
        return false;
    }
    #endregion

    #region GameManagement

    /// <summary>
    /// Copies the saved level's difficulty, level properties and assist flag into TempData. Returns
    /// false when nothing is saved.
    /// </summary>
    public bool ResumeGame()
    {
        var level = BaseGame.LoadSavedGameState();
        if (!level.IsNull) {
            Singleton<Toolbox>.Shared.TempData.savedGameState = level;
            Singleton<Toolbox>.Shared.TempData.selectedDiff = (Difficulty)level["diff"].AsInt;
            Singleton<Toolbox>.Shared.TempData.selectedLevel = Singleton<Toolbox>.Shared.ContentManager.Active.GetLevelProperties(level["levelId"].AsInt);
            Singleton<Toolbox>.Shared.TempData.assistMode = level["assist"].AsBool;
            
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns an empty string with no active content. Paid content combines its localized title
    /// and year through the "content_title" key.
    /// </summary>
    public string GetContentTitle()
    {
        var content = Singleton<Toolbox>.Shared.ContentManager.Active;
        if (content != null) {
            if (content.isFreeContent) {
                return content.title.Localized();
            } else {
                return "content_title".Localized(content.title.Localized(), content.year.ToString());
            }
        }

        return String.Empty;
    }

    public string GetPreviewTitle()
    {
        return "preview_title".Localized();
    }

    public void PrepareLevel()
    {
        Singleton<Toolbox>.Shared.TempData.selectedLevel.Prepare();
    }

    public LevelPropertiesBase GetActiveLevelProperties()
    {
        return Singleton<Toolbox>.Shared.TempData.selectedLevel;
    }

    public GameObject GetActiveLevel()
    {
        // The prefab is chosen by game type, with "Game" as the default, including when no level
        // is selected. It is loaded from Resources and instantiated at the origin.
        String prefabName = "Game";

        LevelPropertiesBase level = GetActiveLevelProperties();
        if (level != null) {
            switch (level.gameType) {
				case LevelPropertiesBase.GameType.Memory:
                    prefabName = "GameMemory";
                    break;
                case LevelPropertiesBase.GameType.TimeAttack:
                    prefabName = "GameTimeAttack";
                    break;
                default:
                    prefabName = "Game";
                    break;
            }
        }

        return Instantiate(Resources.Load(prefabName), Vector3.zero, Quaternion.Euler(Vector3.zero)) as GameObject;
    }

    #endregion

    #region PlayTickets

    public bool PayPlayTicket(int amount)
    {
        // Subscribers and free content pay nothing and the wallet is untouched. Otherwise
        // Wallet.Pay decides, and only a successful payment is stored and broadcast.
        if (this.hasContentSubscription || 
            Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent) {
            return true;
        }

        if (thePlayTickets.Pay(amount)) {
            StoreUser();
            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Stores right away. GUI events are optional so that a caller can send them later.
    /// </summary>
    public void AddPlayTicket(int amount, bool withGUIUpdate = true)
    {
        thePlayTickets.Add(amount);
        StoreUser();

        if (withGUIUpdate) {
            PlayMakerFSM.BroadcastEvent("PlayTicketsUpdate");
            PlayMakerFSM.BroadcastEvent("PlayTicketsAdded");
        }
    }

    public void PayToPlay(int cost, PlayMakerFSM sender)
    {
        // Cleared before every attempt, because RefundFreeTicket relies on this flag.
        Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = false;

        if (hasContentSubscription || Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent) {
            sender.SendEvent("PaymentFinished");
        } else {
            bool playFreeLevel = Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent && (Singleton<Toolbox>.Shared.User.playTickets < cost);

            if (playFreeLevel || Singleton<Toolbox>.Shared.User.PayPlayTicket(cost)) {

                if (!playFreeLevel && Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent) {
                    Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = true;
                }

                // Spawns one ticket animation per ticket, 0.2 s apart, and finishes 0.4 s after
                // the last one. For a cost of 3, animations start at 0, 0.2 and 0.4 s, and
                // PaymentFinished fires at 1.0 s. Unscaled delays keep this running while time is
                // paused.
                float delay = 0f;
                for (int i = 0; i < cost; ++i) {
                    Singleton<Toolbox>.Shared.DelayedCallUnscaled(delay, () =>
                    {
                        Instantiate(Resources.Load<GameObject>("TicketFly"), GameObject.Find("DoozyUI").transform);
                    });
                    delay += 0.2f;
                }

                Singleton<Toolbox>.Shared.DelayedCallUnscaled(delay + 0.4f, () =>
                {
                    sender.SendEvent("PaymentFinished");
                });
            } else {
                // On failure, the sender is told the payment aborted, every FSM gets the alert,
                // and the no-tickets sound plays.
                sender.SendEvent("PaymentAborted");
                PlayMakerFSM.BroadcastEvent("PlayTicketsAlert");
                Singleton<Toolbox>.Shared.Audio.Play("NoTickets");
            }
        }

        // Saved whatever the outcome.
        StoreUser();
    }

    public void RefundFreeTicket()
    {
        // Only refund a ticket if the player has chosen one for free
        if (Singleton<Toolbox>.Shared.ContentManager.Active.isFreeContent &&
            Singleton<Toolbox>.Shared.TempData.freeLevelPlayed)
        {
            // Cleared before the ticket is added, so a second call adds nothing.
            Singleton<Toolbox>.Shared.TempData.freeLevelPlayed = false;
            AddPlayTicket(1);
        }
    }
    #endregion

    #region Persistence

    public void StoreUser()
    {
        // If serialization fails, an empty string is stored, which RestoreUser reads as no data.
        PlayerPrefs.SetString("STORED_USER_DATA", Util.JSONToString(this.GetAsJSON()) ?? String.Empty);
    }

    /// <summary>
    /// The keys must match those read in RestoreUser. The wallet is nested as a JsonUtility string,
    /// which is why restore checks IsString.
    /// </summary>
    public JSONObject GetAsJSON()
    {
        JSONObject output = new JSONObject();

        output.Add("hasContentSubFlag", new JSONBool(this.hasContentSubscription));
        output.Add("contentSubStartTime", new JSONString(theContentSubStartTime.Ticks.ToString()));
        output.Add("lastServerValidationTime", new JSONString(theLastServerValidationTime.Ticks.ToString()));
        output.Add("unsubscribeGracePeriodTime", new JSONString(theUnsubscribeGracePeriodTime.Ticks.ToString()));
        output.Add("lastDiff", new JSONNumber((int)Singleton<Toolbox>.Shared.TempData.selectedDiff));
        output.Add("assistMode", new JSONBool(Singleton<Toolbox>.Shared.TempData.assistMode));
        output.Add("playTickets", new JSONString(JsonUtility.ToJson(thePlayTickets)));
        output.Add("freeLevelPlayed", new JSONBool(Singleton<Toolbox>.Shared.TempData.freeLevelPlayed));
        return output;
    }
    #endregion
}
