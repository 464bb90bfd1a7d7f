/*
 * Boots the app through the host and checks its services in two ways: by the lines they print to
 * Engine.Output (requests, sounds, FSM events, notifications, ads, URLs) and by UI text found
 * under the DoozyUI root. Tests that need state kept across boots pass a fresh temp prefs path to
 * Host.Boot and boot twice on it. Purchases succeed only when StoreStandIn.PayingStore returns a
 * receipt, which Receipt builds. Static switches such as the server's minimum version and device
 * vibration are changed by tests and put back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Device;
using DoozyUI;
using GoogleMobileAds.Api;
using NUnit.Framework;
using NUnit.Framework.Legacy;
using static NUnit.Framework.Legacy.ClassicAssert;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

// The services: start, tickets, shop, subscription, ads, settings, language, tips, notifications, vibration, analytics.
public class ServiceTests
{
    /// <summary>
    /// Hierarchy paths for the shop's scroll view, its item list, the alert window and the settings
    /// popup. The tests append child names to them.
    /// </summary>
    const string Scroll = "DoozyUI/ShopPrefab(Clone)/Canvas/ShopSideScroll/";
    const string Items = Scroll + "Contents/List/";
    const string Alert = "DoozyUI/AlertPrefab(Clone)/Canvas/Window/";
    const string Settings_ = "DoozyUI/SettingsPopup/";
    /// <summary>
    /// Products chosen by enum value. Their names, through ToString, give the product ids used by
    /// the shop and analytics checks.
    /// </summary>
    static readonly PurchaseManager.ProductId MonthlySub = (PurchaseManager.ProductId)1, TicketPack1 = (PurchaseManager.ProductId)3;

    static Toolbox Shared => Singleton<Toolbox>.Shared;
    static User User => Shared.User;
    static List<string> Output => Engine.Output;
    static string TempPrefs() => Path.Combine(Path.GetTempPath(), "services-" + Guid.NewGuid().ToString("N"));
    static string Text(string path) => Host.Find(path).GetComponent<TMP_Text>().text;
    static bool Printed(string line) => Output.Contains(line);
    /// <summary>
    /// Printed needs an exact full line, while Count matches by prefix, so repeated requests of one
    /// kind can be counted.
    /// </summary>
    static int Count(string prefix) => Output.Count(l => l.StartsWith(prefix));

    // A paying store's receipt (state 0: purchased), as the store stand-in's validator reads it.
    static string Receipt(string productId, string transactionId, int state = 0) =>
        "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + transactionId + "\",\"productId\":\"" + productId + "\",\"state\":" + state + "}";

    // Premium content, entered before (no welcome tickets): 5 tickets.
    static void BootPremium()
    {
        // The one-second run after activating lets the mode switch settle before tests read the
        // tickets.
        Host.Boot();
        User.behavior.OnEnteredPremiumContent();
        Shared.ContentManager.ActivateMode(ContentMode.Premium);
        Host.Run(1);
    }

    static GameObject UiAnchor()
    {
        // Layer 5 is Unity's UI layer. The anchor is parented under DoozyUI so tips placed against
        // it share that canvas.
        var anchor = new GameObject("Anchor") { layer = 5 };
        anchor.transform.SetParent(GameObject.Find("DoozyUI").transform, false);
        return anchor;
    }

    /// <summary>
    /// A bare FSM object. Its events print as "[fsm] name: event", which the ticket test reads.
    /// </summary>
    static PlayMakerFSM Fsm(string name) => new GameObject(name).AddComponent<PlayMakerFSM>();

    static void OpenShop()
    {
        // Opens the shop through the notification system and runs 0.1 seconds so its items fill
        // in.
        UIManager.ShowNotification("UINotification/ShopPrefab");
        Host.Run(0.1f);
    }

    [Test]
    public void StartSetsUpTheServicesAsksTheMinimumVersionAndLoadsTheGameScene()
    {
        var prefs = TempPrefs();
        // A fresh prefs path makes this the first boot, so the boot counter reads 1.
        Host.Boot(prefs);
        IsTrue(Printed("[request] GET " + Settings.GameHost + Settings.PathGetConfig));
        IsTrue(Printed("[scene] Game"));
        // Versions become numbers as major*1000000 + minor*1000 + patch, so the server's 1.0.0 is
        // 1000000.
        AreEqual(1000000, Shared.CommManager.minimumRequiredVersion);
        IsTrue(Shared.IsVersionOk);
        AreEqual(1, PlayerPrefs.GetInt(PlayerPrefsKeys.APP_BOOT_AMOUNT));
        var id = Settings.AppInstanceId;
        Shared.Audio.Play("ButtonClick");
        AreEqual("[sound] ButtonClick", Output.Last());

        // Raising the server minimum to 1.2.0 makes the app's version too old. The finally block
        // resets it so later tests see 1.0.0.
        GameServer.Server.MinimumVersion = "1.2.0";
        try { Host.Boot(prefs); }
        finally { GameServer.Server.MinimumVersion = "1.0.0"; }
        AreEqual(2, PlayerPrefs.GetInt(PlayerPrefsKeys.APP_BOOT_AMOUNT));
        AreEqual(id, Settings.AppInstanceId);
        IsFalse(Shared.IsVersionOk);
    }

    [Test]
    public void TicketsArePaidToPlayAbortedWhenTooFewAndTheTimersGiftFillsUpToFive()
    {
        BootPremium();
        var payer = Fsm("Payer");
        // Starting from five, paying 3 leaves 2, and below five the free-ticket gift is marked as
        // waiting. The FSM hears PaymentFinished only after a delay, hence the 1.2-second run.
        User.PayToPlay(3, payer);
        AreEqual(2, User.playTickets);
        IsTrue(User.hasFreeTicketWaiting);
        Host.Run(1.2f);
        IsTrue(Printed("[fsm] Payer: PaymentFinished"));

        // With 2 tickets a cost of 3 is refused: nothing is taken, the FSM gets PaymentAborted,
        // and the tickets alert and sound go out.
        User.PayToPlay(3, payer);
        AreEqual(2, User.playTickets);
        IsTrue(Printed("[fsm] Payer: PaymentAborted") && Printed("[fsm] broadcast PlayTicketsAlert") && Printed("[sound] NoTickets"));

        // the timer started 21 hours ago
        PlayerPrefs.SetString(PlayerPrefsKeys.STORED_USER_BEHAVIOR, "{\"vids\":\"\",\"prem\":true,\"fttime\":\"" + DateTime.UtcNow.AddHours(-21).Ticks + "\"}");
        // Restoring behavior with the timer start 21 hours back makes the gift due. The gift fills
        // up to five, 5 - 2 = 3, which the reward popup shows.
        User.behavior.Restore();
        User.ResetFreeTicketRewardFlag();
        Host.Run(1);
        AreEqual(5, User.playTickets);
        IsFalse(User.hasFreeTicketWaiting);
        AreEqual("3", Text("DoozyUI/ShopReward(Clone)/Canvas/Container/TicketPack1(Clone)/Amount"));
    }

    [Test]
    public void ShopShowsPricesDeclinesUnpaidPurchasesAndScrollsToSubscriptionDetails()
    {
        Host.Boot();
        OpenShop();
        // The price label shows the store's localized price string, read back here from the
        // purchase manager.
        var price = Shared.PurchaseManager.GetBuyableByProductId(TicketPack1.ToString()).GetLocalizedPrice();
        AreEqual(price, Text(Items + "TicketPack1/Shop Item/Button/Price"));
        AreEqual("25 tickets", Text(Items + "TicketPack1/Shop Item/Title"));
        AreEqual("100", Text(Items + "TicketPack3/Shop Item/Icon/TicketPack3(Clone)/Amount"));
        AreEqual("Not now", Text(Items + "Video/Shop Item/Button/Price"));
        // At five tickets no rewarded video is offered, so the video button reads Not now and is
        // disabled.
        IsFalse(Host.Find(Items + "Video/Shop Item/Button").GetComponent<Button>().interactable);

        // Without a paying store the purchase fails: the shop FSM gets PurchaseItem, a failure
        // alert opens and no tickets are added.
        Host.Tap(Items + "TicketPack1/Shop Item/Button");
        Host.Run(0.1f);
        IsTrue(Output.Any(l => l.EndsWith("ShopPrefab(Clone): PurchaseItem")));
        AreEqual("Purchase failed", Text(Alert + "Title"));
        AreEqual(5, User.playTickets);

        // Details slides the contents one width left (anchorMin.x -1) and fills in the details
        // text. Back slides it to 0 and clears the title.
        Host.Tap(Items + "SubYear/Shop Item/Details");
        Host.Run(1);
        AreEqual(-1, Host.Find(Scroll + "Contents").GetComponent<RectTransform>().anchorMin.x, 1e-3);
        AreEqual("Yearly subscription", Text(Scroll + "Contents/Details/Title"));
        StringAssert.Contains("€ 4,99 per year", Text(Scroll + "Contents/Details/Body"));
        Host.Tap(Scroll + "BackButton");
        Host.Run(1);
        AreEqual(0, Host.Find(Scroll + "Contents").GetComponent<RectTransform>().anchorMin.x, 1e-3);
        AreEqual("", Text(Scroll + "Contents/Details/Title"));

        var shopFsm = Host.Find("DoozyUI/ShopPrefab(Clone)").GetComponent<PlayMakerFSM>();
        // ShowReward with nothing bought still sends ShowRewardFinished to the shop FSM.
        shopFsm.GetComponent<Shop>().ShowReward(shopFsm);
        IsTrue(Output.Any(l => l.EndsWith("ShopPrefab(Clone): ShowRewardFinished")));
    }

    [Test]
    public void PaidTicketPackIsAddedWithItsRewardPopup()
    {
        Host.Boot();
        // PayingStore answers each purchase with a purchased receipt for that product, using a
        // transaction id built from the product.
        StoreStandIn.PayingStore = p => Receipt(p.definition.id, "T-" + p.definition.id);
        PurchaseManager.Result result = null;
        // Bought directly, the result reports a pack of 25 as a new purchase, not a restore.
        IsTrue(Shared.PurchaseManager.BuyProduct(TicketPack1, r => result = r));
        IsTrue(result.success);
        AreEqual(25, result.item.amount);
        IsFalse(result.isRestorePurchase);

        // the shop's graph on a paid item, through the shop item
        OpenShop();
        Host.Tap(Items + "TicketPack1/Shop Item/Button");
        Host.Run(0.1f);
        // 30 is the boot's five tickets plus one pack of 25, and the shop flow also shows the
        // reward popup. Pressing OK broadcasts PlayTicketsAdded.
        AreEqual(30, User.playTickets);
        AreEqual("25", Text("DoozyUI/ShopReward(Clone)/Canvas/Container/TicketPack1(Clone)/Amount"));
        Host.Tap("DoozyUI/ShopReward(Clone)/Canvas/OkButton");
        IsTrue(Printed("[fsm] broadcast PlayTicketsAdded"));

    }

    [Test]
    public void SubscriptionIsServerValidatedAtMostEvery12HoursAndExpiryOffersTheShop()
    {
        Host.Boot();
        StoreStandIn.PayingStore = p => Receipt(p.definition.id, "T-" + p.definition.id);
        // InitValidation runs before the purchase so the receipt goes to the subscription server.
        Shared.PurchaseManager.InitValidation();
        PurchaseManager.Result result = null;
        Shared.PurchaseManager.BuyProduct(MonthlySub, r => result = r);
        Host.Run(0.1f);
        var validate = "[request] POST " + Settings.SubscriptionHost + Settings.PathValidateReceipt;
        IsTrue(result.success);
        AreEqual(1, Count(validate));
        IsTrue(Printed("[request] 200 {\"status\":0}"));
        // Server status 0 turns the subscription on, and the ticket count then reads -1.
        IsTrue(User.hasContentSubscription);
        AreEqual(-1, User.playTickets);

        // Pause and resume revalidate only when the last validation is over 12 hours old. Right
        // after buying nothing is sent; with the time set 13 hours back, one request goes out.
        Host.Pause(); Host.Resume();
        AreEqual(1, Count(validate));
        User.lastServerValidationTime = DateTime.Now.AddHours(-13);
        Host.Pause(); Host.Resume();
        AreEqual(2, Count(validate));

        bool restored = false;
        // Restoring purchases validates again, which makes the third request.
        Shared.PurchaseManager.RestorePurchases(ok => restored = ok);
        Host.Run(0.1f);
        IsTrue(restored);
        AreEqual(3, Count(validate));

        // An expired code ends the subscription and records the expiry. It also opens an alert
        // whose first button opens the shop.
        User.OnServerValidatedContentSubscription((int)Iap.ResponseStatusCode.ErrorExpired);
        IsFalse(User.hasContentSubscription);
        IsTrue(User.DidSubscriptionExpire());
        AreEqual("Subscription ended", Text(Alert + "Title"));
        Host.Tap(Alert + "Buttons/Button0");
        Host.Run(0.1f);
        IsNotNull(GameObject.Find("ShopPrefab(Clone)"));
    }

    [Test]
    public void ServerCodesAndTheGracePeriodDecideTheSubscriptionState()
    {
        Host.Boot();
        var codes = new List<int>();
        // Four receipts are sent in order: a purchased one, one with state 1, one from another
        // store, and text that is not JSON. The server answers 0, 2, 3 and 1, collected in the
        // order sent.
        foreach (var receipt in new[] { Receipt("x_subscription_m", "T1"), Receipt("x_subscription_m", "T2", 1),
            "{\"Store\":\"Elsewhere\",\"TransactionID\":\"T3\",\"productId\":\"x_subscription_m\",\"state\":0}", "garbage" })
        {
            var receipts = new JSONArray();
            receipts.Add(receipt);
            Shared.CommManager.ValidateSubscriptionContent(receipts, codes.Add);
        }
        Host.Run(0.1f);
        CollectionAssert.AreEqual(new[] { 0, 2, 3, 1 }, codes);

        // Code 0 turns the subscription on, -1 leaves it as it is, and ErrorTampered ends it.
        // UnsubscribeContent alone leaves it on while the grace period runs.
        User.OnServerValidatedContentSubscription(0);
        IsTrue(User.hasContentSubscription);
        User.OnServerValidatedContentSubscription(-1);
        IsTrue(User.hasContentSubscription);
        User.UnsubscribeContent();
        IsTrue(User.hasContentSubscription);
        User.OnServerValidatedContentSubscription((int)Iap.ResponseStatusCode.ErrorTampered);
        IsFalse(User.hasContentSubscription);

        // a grace period that ended a day ago
        PlayerPrefs.SetString(PlayerPrefsKeys.STORED_USER_DATA, "{\"hasContentSubFlag\":true,\"contentSubStartTime\":\"0\",\"lastServerValidationTime\":\""
            + DateTime.Now.Ticks + "\",\"unsubscribeGracePeriodTime\":\"" + DateTime.Now.AddDays(-1).Ticks + "\",\"lastDiff\":1}");
        // The stored user data has a grace period that ended a day ago. After restoring, the flag
        // is still on, but the next UnsubscribeContent ends it at once.
        User.RestoreUser();
        IsTrue(User.hasContentSubscription);
        User.UnsubscribeContent();
        IsFalse(User.hasContentSubscription);
    }

    [Test]
    public void RewardedVideoBelowTheHighestCostAddsOneToFiveTickets()
    {
        BootPremium();
        // A rewarded video is offered only below three tickets, the highest play cost: none at
        // five or at three, one at two.
        IsFalse(Shared.AdManager.HasRewardVideoReady());
        User.PayPlayTicket(2);
        IsFalse(Shared.AdManager.HasRewardVideoReady());
        User.PayPlayTicket(1);
        IsTrue(Shared.AdManager.HasRewardVideoReady());

        OpenShop();
        AreEqual("Watch", Text(Items + "Video/Shop Item/Button/Price"));
        // Watching adds one ticket here, taking 2 to 3, and stores the watch times in the
        // behavior's vids as digits.
        Host.Tap(Items + "Video/Shop Item/Button");
        IsTrue(Printed("[ad] video playing"));
        AreEqual(3, User.playTickets);
        StringAssert.IsMatch("^[0-9]+$", Util.StringToJSON(PlayerPrefs.GetString(PlayerPrefsKeys.STORED_USER_BEHAVIOR))["vids"].Value);

        // From zero tickets, a reward amount between one and five is added as a whole number: 4
        // gives 4 and 2.9 gives 2. Amounts outside that range, 0 and 20, give 1.
        foreach (var (amount, added) in new[] { (4.0, 4), (20.0, 1), (0.0, 1), (2.9, 2) })
        {
            User.PayPlayTicket(User.playTickets);
            RewardBasedVideoAd.RewardAmount = amount;
            Shared.AdManager.ShowRewardVideo();
            AreEqual(added, User.playTickets, "reward " + amount);
        }
        IsTrue(User.behavior.watchedMultipleVideosRecently);

        // With a subscription, no reward video plays at all.
        User.SubscribeContent();
        int shown = Count("[ad] video playing");
        Shared.AdManager.ShowRewardVideo();
        AreEqual(shown, Count("[ad] video playing"));
    }

    [Test]
    public void SettingsTogglesAreStoredAndTheSupportLinkCarriesTheDeviceData()
    {
        var prefs = TempPrefs();
        Host.Boot(prefs);
        // The popup starts inactive. Activating it and running a frame sets the toggles from the
        // stored settings.
        Host.Find(Settings_.TrimEnd('/')).SetActive(true);
        Host.Run(0.1f);
        IsTrue(Host.Find(Settings_ + "Audio/Toggle").GetComponent<Toggle>().isOn);
        IsFalse(Host.Find(Settings_ + "Tutorial").activeSelf);
        StringAssert.EndsWith("v" + Application.version, Text(Settings_ + "Version"));
        AreEqual("FlagEN", Host.Find(Settings_.TrimEnd('/')).GetComponent<SettingsPopup>().GetActiveLanguageFlag().name);

        // Turning audio off also mutes the toggle's own click, so ToggleOff is never printed.
        Host.Tap(Settings_ + "Audio/Toggle");
        IsFalse(Shared.Audio.IsEnabled);
        IsFalse(Printed("[sound] ToggleOff"));
        // Switching vibration off and on again vibrates once as feedback, with style 1.
        Host.Tap(Settings_ + "Vibration/Toggle");
        Host.Run(0.1f);
        Host.Tap(Settings_ + "Vibration/Toggle");
        IsTrue(Shared.Vibration.IsEnabled && Printed("[vibrate] style 1"));

        // Turning notifications on asks for permission. With permission denied, the toggle springs
        // back off and an alert explains why.
        Host.Tap(Settings_ + "Notifications/Toggle");
        IsTrue(Printed("[notification] permission granted") && Shared.NotifManager.IsEnabled);
        Host.Tap(Settings_ + "Notifications/Toggle");
        LocalNotifications.GrantPermission = false;
        Host.Tap(Settings_ + "Notifications/Toggle");
        AreEqual("Notifications are off", Text(Alert + "Title"));
        IsFalse(Host.Find(Settings_ + "Notifications/Toggle").GetComponent<Toggle>().isOn);

        // The support link carries the device data as a query parameter and ends with the active
        // language.
        Host.Tap(Settings_ + "Support/Button");
        var url = Output.Last(l => l.StartsWith("[url] "));
        StringAssert.StartsWith("[url] https://www.support.example/feedback?data=", url);
        StringAssert.EndsWith("&lang=EN", url);

        // Rebooting on the same prefs shows each toggle's stored state.
        Host.Boot(prefs);
        IsFalse(Shared.Audio.IsEnabled);
        IsFalse(Shared.NotifManager.IsEnabled);
        IsTrue(Shared.Vibration.IsEnabled);
    }

    [Test]
    public void LanguageSelectSwitchesTheStringsAndTheFontFollowsTheLanguage()
    {
        var prefs = TempPrefs();
        Host.Boot(prefs);
        Host.Find("DoozyUI/LanguageSelect").SetActive(true);
        // Calls the handler as the DE button would: it plays the click and broadcasts RefreshLoca
        // so open texts reload.
        Host.Call("DoozyUI/LanguageSelect", "LanguageSelect.SelectLanguage", "DoozyUI/LanguageSelect/DE");
        IsTrue(Printed("[sound] ButtonClick") && Printed("[fsm] broadcast RefreshLoca"));
        AreEqual("DE", Shared.LocaManager.activeLanguageKey);
        AreEqual("FlagDE", Shared.LocaManager.activeLanguageFlag.name);
        AreEqual("7 Tickets", "popup_shop_tickets_item".Localized("7"));

        UIManager.ShowNotification("UINotification/ShopReward");
        Host.Run(0.1f);
        AreEqual("Weiter", Text("DoozyUI/ShopReward(Clone)/Canvas/OkButton/Label"));

        // A tip label picks its font from the active language when its TMProFontSwitcher
        // refreshes. It uses the semi-bold font for DE and the Japanese font after switching to
        // JP.
        var tip = InfoText.ShowAbove("tip", UiAnchor(), false);
        AreSame(Shared.fontOverpassSemiBold, tip.label.font);
        Shared.LocaManager.SetLanguage("JP");
        tip.label.GetComponent<TMProFontSwitcher>().Refresh();
        AreSame(Shared.fontJapaneseSansNormal, tip.label.font);
        AreEqual("Continue", "button_continue".Localized());

        Shared.LocaManager.SetLanguage("DE");
        // The chosen language is stored, so after a reboot on the same prefs the DE texts come
        // back.
        Host.Boot(prefs);
        AreEqual("Weiter", "button_continue".Localized());
    }

    [Test]
    public void StringsFillTheirTokensAndAMissingKeyShowsItself()
    {
        Host.Boot();
        // Tokens {0} and {1} are filled in argument order. With null arguments the raw text comes
        // back, and an unknown key returns the key itself.
        AreEqual("Play for 3", "button_play_level_ticket".Localized("3"));
        AreEqual("January 2019", "content_title".Localized("January", "2019"));
        AreEqual("Level {0}", Shared.LocaManager.Get("level_finish_title", null));
        AreEqual("no_such_key", "no_such_key".Localized("1"));
    }

    [Test]
    public void TipsShowAboveOrBelowAndCloseAndEscapeClosesTipsThenTheTopNotification()
    {
        Host.Boot();
        InfoText.HideAll();
        Host.Run(1);
        var anchor = UiAnchor();

        // ShowAbove places the box over the anchor with its pointer at the bottom. Given a time of
        // 2, the box has closed by three seconds after opening and plays an exit sound.
        var above = InfoText.ShowAbove("above", anchor, true, 2);
        Host.Run(1.5f);
        IsTrue(above.bottomPointer.activeSelf && !above.topPointer.activeSelf);
        IsTrue(Printed("[sound] TutorialBoxEnter"));
        // IsPointOnInfoBox tests screen points against the box rectangle: its centre counts, but a
        // point 50 px right of and below the box does not.
        var box = RectTransformUtility.ScreenRect(above.background.GetComponent<RectTransform>());
        IsTrue(InfoText.IsPointOnInfoBox(new Vector2(box.x + box.width / 2, box.y + box.height / 2)));
        IsFalse(InfoText.IsPointOnInfoBox(new Vector3(box.x + box.width + 50, box.y - 50)));
        Host.Run(1.5f);
        IsFalse(InfoText.isShowingInfo);
        IsTrue(Printed("[sound] TutorialBoxExit"));

        var below = InfoText.ShowBelow("below", anchor, true);
        Host.Run(1.5f);
        // ShowBelow flips the background vertically (negative y scale) and uses the top pointer. A
        // tap outside the box closes it.
        IsTrue(below.topPointer.activeSelf && below.background.transform.localScale.y < 0);
        Host.TapAt(new Vector2(100, 100));
        IsFalse(InfoText.isShowingInfo);

        InfoText.ShowBelow("below", anchor, true);
        Util.ShowAlert("title", "body");
        Host.Run(0.1f);
        // Escape acts on the topmost item first: the tip, then the alert's BackButton. BackButton
        // is broadcast only once no notification is left.
        Input.PressKey(KeyCode.Escape); Host.Run(0.1f);
        IsFalse(InfoText.isShowingInfo);
        Input.PressKey(KeyCode.Escape); Host.Run(0.1f);
        IsTrue(Output.Any(l => l.EndsWith("AlertPrefab(Clone): BackButton")));
        foreach (var note in Host.Find("DoozyUI").GetComponentsInChildren<UINotification>()) note.Hide();
        Host.Run(0.1f);
        Input.PressKey(KeyCode.Escape); Host.Run(0.1f);
        IsTrue(Printed("[fsm] broadcast BackButton"));
    }

    [Test]
    public void PauseSchedulesTheNotificationsResumeClearsThemAndTheLinksOpen()
    {
        BootPremium();
        Shared.AskForNotificationPermission();
        Host.Run(0.1f);
        AreEqual("Stay up to date", Text(Alert + "Title"));
        // Accepting the permission alert grants notifications and broadcasts Continue.
        Host.Tap(Alert + "Buttons/Button0");
        IsTrue(Printed("[notification] permission granted") && Printed("[fsm] broadcast Continue"));

        // Paying one ticket leaves four, so pause schedules a free-ticket notice 7200 s (two
        // hours) out, next to daily games at 172800 s (48 hours) and new puzzles. Pause also sets
        // timeScale to 0.
        User.PayPlayTicket(1);
        Host.Pause();
        AreEqual(0, Time.timeScale);
        IsTrue(Printed("[notification] scheduled in 172800s: New daily games"));
        IsTrue(Output.Any(l => l.StartsWith("[notification] scheduled in 7200") && l.EndsWith(": Free tickets!")));
        IsTrue(Output.Any(l => l.EndsWith(": New puzzles")));
        // Resume clears all three notifications, restores timeScale and counts one resume in the
        // prefs.
        Host.Resume();
        IsTrue(Printed("[notification] cleared 3"));
        AreEqual(1, Time.timeScale);
        AreEqual(1, PlayerPrefs.GetInt(PlayerPrefsKeys.APP_RESUME_AMOUNT));
        Host.Resume();
        Host.Pause();
        AreEqual(0, Time.timeScale, "a resume with no pause before it, as the engine sends at start, leaves the next pause freezing time");
        Host.Resume();
        AreEqual(1, Time.timeScale);

        // The loader hides after about five seconds, so 5.1 seconds are run.
        Shared.DelayedHideInitialLoader();
        Host.Run(5.1f);
        IsTrue(Printed("[fsm] broadcast HideInitialLoader"));
        // Each of the three link methods prints its URL, in call order.
        Shared.OpenPrivacyPolicyURL();
        Shared.OpenTermsOfServiceURL();
        Shared.UpdateFromStore();
        CollectionAssert.AreEqual(new[] { "[url] https://www.games.example/privacy-policy", "[url] https://www.games.example/terms-of-services",
            "[url] market://details?id=com.example.game" }, Output.Skip(Output.Count - 3));
    }

    [Test]
    public void ReviewIsAskedOnceAfterADayThreeStartsAndTenPremiumLevels()
    {
        var prefs = TempPrefs();
        // Asking right after the first boot shows nothing, even with ten premium levels set,
        // because the install is new and the boot count is 1.
        Host.Boot(prefs);
        User.behavior.OnEnteredPremiumContent();
        Shared.ContentManager.ActivateMode(ContentMode.Premium);
        Host.Run(1);
        PlayerPrefs.SetInt(PlayerPrefsKeys.GetContentProgressKey(Shared.ContentManager.Active.id), 10);
        Shared.AskForUserReview();
        IsNull(GameObject.Find("AlertPrefab(Clone)"));

        // An install date two days back and a boot count of 2 become three boots with the next
        // Boot, which meets every condition.
        PlayerPrefs.SetString(PlayerPrefsKeys.APP_INSTALL_DATE, DateTime.UtcNow.AddDays(-2).Ticks.ToString());
        PlayerPrefs.SetInt(PlayerPrefsKeys.APP_BOOT_AMOUNT, 2);
        Host.Boot(prefs);
        Shared.AskForUserReview();
        Host.Run(0.1f);
        AreEqual("Enjoying the puzzles?", Text(Alert + "Title"));
        // The first button opens the store page, and the prompt does not appear again afterwards.
        Host.Tap(Alert + "Buttons/Button0");
        AreEqual("[url] market://details?id=com.example.game", Output.Last(l => l.StartsWith("[url]")));
        Shared.AskForUserReview();
        Host.Run(0.1f);
        IsNull(GameObject.Find("AlertPrefab(Clone)"));
    }

    [Test]
    public void NotificationAndAudioSettings()
    {
        Host.Boot();
        var notif = Shared.NotifManager;
        // Before Initialize the manager is off and scheduling prints nothing. After it, scheduling
        // prints and disabling clears the one pending notification. Enabling with permission
        // denied leaves it off.
        IsFalse(notif.IsEnabled || notif.IsInitializedBefore);
        notif.ScheduleNotification(60, "title", "body", 1, null);
        AreEqual(0, Count("[notification] scheduled"));
        notif.Initialize();
        IsTrue(notif.IsEnabled && notif.IsInitializedBefore);
        notif.ScheduleNotification(60, "title", "body", 1, null);
        AreEqual("[notification] scheduled in 60s: title", Output.Last());
        notif.SetEnabled(false);
        AreEqual("[notification] cleared 1", Output.Last());
        LocalNotifications.GrantPermission = false;
        notif.SetEnabled(true);
        IsFalse(notif.IsEnabled);

        var audio = Shared.Audio;
        // LoadAmbientSounds calls back once loading is done, and the callback starts ambient set
        // 2.
        audio.LoadAmbientSounds(2, () => audio.StartAmbient(2));
        AreEqual("[ambient] start Ambient2", Output.Last());
        // Disabling mutes the running ambient and stores 0. While audio is off, sounds and
        // stopping the ambient print nothing.
        audio.SetEnabled(false);
        AreEqual("[ambient] muted Ambient2", Output.Last());
        AreEqual(0, PlayerPrefs.GetInt(PlayerPrefsKeys.SETTING_AUDIO_ENABLED));
        int lines = Output.Count;
        audio.PlayRandom(new[] { "CellClick1", "CellClick2" });
        audio.StopAmbient();
        AreEqual(lines, Output.Count);
        // Once re-enabled, the three printed lines are start, sound and stop; the later
        // StartAmbient(1) adds no line.
        audio.SetEnabled(true);
        audio.StartAmbient(2);
        audio.Play("Solve");
        audio.StopAmbient();
        audio.StartAmbient(1);
        CollectionAssert.AreEqual(new[] { "[ambient] start Ambient2", "[sound] Solve", "[ambient] stop Ambient2" }, Output.Skip(lines));
    }

    [Test]
    public void LevelResultIsPostedSignedAndTheServerRefusesAWrongSignature()
    {
        Host.Boot();
        var comm = Shared.CommManager;
        // SignData joins its values with "|" and signs them with HMAC-SHA256 under DataSignSecret,
        // returning lowercase hex.
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(Settings.DataSignSecret)))
            AreEqual(Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes("a|b"))).ToLowerInvariant(), comm.SignData("a", "b"));

        var keys = new[] { "date", "content", "level", "difficulty", "time", "moves", "minmoves", "excludes", "hints", "retries", "first", "expert" };
        var data = keys.ToDictionary(k => k, k => k.Length.ToString());
        var codes = new List<long>();
        // The signature covers the values in key order. The unchanged request gets 200; changing
        // time after signing makes the server answer 403.
        comm.PostRequest("https://results.example", Settings.PathSubmitResult, data, (code, text) => codes.Add(code), comm.SignData(keys.Select(k => data[k]).ToArray()));
        var signature = comm.SignData(keys.Select(k => data[k]).ToArray());
        data["time"] = "1";
        comm.PostRequest("https://results.example", Settings.PathSubmitResult, data, (code, text) => codes.Add(code), signature);
        Host.Run(0.1f);
        CollectionAssert.AreEqual(new long[] { 200, 403 }, codes);
        IsTrue(Printed("[request] POST https://results.example/game/result"));
    }

    [Test]
    public void LibraryCalls()
    {
        // EnergyLarge amounts to 25 and None to 0.
        AreEqual(25, RewardItem.GetAmountForType(RewardItem.Type.EnergyLarge));
        AreEqual(0, RewardItem.GetAmountForType(RewardItem.Type.None));
        // A Wallet refuses to pay more than its balance or a negative amount, and ignores a
        // negative Add. OnBalanceChange fires only on real changes: 2>0, then 0>5.
        var wallet = new Wallet(2);
        var changes = new List<string>();
        wallet.OnBalanceChange.AddListener((from, to) => changes.Add(from + ">" + to));
        IsFalse(wallet.Pay(3) || wallet.Pay(-1));
        wallet.Add(-4);
        IsTrue(wallet.Pay(2));
        wallet.Add(5);
        CollectionAssert.AreEqual(new[] { "2>0", "0>5" }, changes);
        // Ticket costs by difficulty index 0 to 6 are 3, 1, 1, 2, 2, 3, 3.
        CollectionAssert.AreEqual(new[] { 3, 1, 1, 2, 2, 3, 3 }, Enumerable.Range(0, 7).Select(d => Settings.PlayTicketsForDifficulty((Difficulty)d)));
        AreEqual("LEVEL_RESULT_abc_3", PlayerPrefsKeys.GetLevelResultKey("abc", 3));
        AreEqual("PROGRESS_abc", PlayerPrefsKeys.GetContentProgressKey("abc"));
        // Content ids are year and month, offset by the given number of months from now.
        AreEqual(DateTime.Now.AddMonths(1).ToString("yyyyMM"), Util.GetContentIdFromDate(1));
        Assert.That(Util.GetDaysLeftInCurrentMonth(), Is.InRange(1, 30));
        AreEqual("aMOobGxv", Util.Base64Encode("hèllo"));
        // Bad JSON gives a null node instead of an exception.
        IsTrue(Util.StringToJSON("{not json").IsNull);
        AreEqual(7, Util.StringToJSON(Util.JSONToString(Util.StringToJSON("{\"a\":[7]}")))["a"][0].AsInt);
    }

    [Test]
    public void UtilFormatsVersionsDecryptAndSignatureCheck()
    {
        // Times are in milliseconds, so 83456 is 1 min 23.456 s. The short form uses s.hh under a
        // minute (5230 gives 5.23) and adds hours when needed (3723000 gives 01:02:03).
        AreEqual("01:23", Util.GetFormattedTime(83456));
        AreEqual("01:23.456", Util.GetFormattedTime(83456, true));
        CollectionAssert.AreEqual(new[] { "5.23", "01:23", "01:02:03" }, new[] { 5230, 83456, 3723000 }.Select(Util.GetFormattedTimeShort));
        // 1.2.3 becomes 1*1000000 + 2*1000 + 3. Comparing by number makes 1.10.0 (1010000) rank
        // above 1.9.9 (1009009).
        AreEqual(1002003, Util.VersionStringToLong("1.2.3"));
        Greater(Util.VersionStringToLong("1.10.0"), Util.VersionStringToLong("1.9.9"));

        using (var aes = Aes.Create())
        {
            var plain = "level data ünïcode";
            // Decrypt is checked against AES-CBC with the same key and IV, on text that includes
            // non-ASCII characters.
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV);
            AreEqual(plain, Util.Decrypt(cipher, aes.Key, aes.IV));
        }
        var bytes = Encoding.UTF8.GetBytes("content");
        // A random 256-byte signature must not verify.
        IsFalse(Util.IsValidSign(bytes, RandomNumberGenerator.GetBytes(256)));
    }

    [Test]
    public void VibrationIsStoredAndAtMostOnePer50Milliseconds()
    {
        Host.Boot();
        var vibration = Shared.Vibration;
        IsTrue(vibration.IsSupported && vibration.IsEnabled);
        Host.Run(0.1f);
        // A vibration within 50 ms of the last one is dropped. Medium (style 2) plays, Heavy right
        // after it is skipped, and Light (style 1) plays 60 ms later.
        vibration.Vibrate(Vibration.Medium);
        vibration.Vibrate(Vibration.Heavy);
        Host.Run(0.06f);
        vibration.Vibrate(Vibration.Light);
        CollectionAssert.AreEqual(new[] { "[vibrate] style 2", "[vibrate] style 1" }, Output.Where(l => l.StartsWith("[vibrate]")));
        vibration.SetEnabled(false);
        AreEqual(0, PlayerPrefs.GetInt(PlayerPrefsKeys.SETTING_VIBRATION_ENABLED));
        // With the device unable to vibrate, enabling vibration leaves it off. The finally block
        // restores the device flag for other tests.
        AndroidJavaObject.deviceCanVibrate = false;
        try { vibration.SetEnabled(true); IsFalse(vibration.IsEnabled, "unsupported"); }
        finally { AndroidJavaObject.deviceCanVibrate = true; }
    }

    [Test]
    public void AnalyticsEventsReachTheService()
    {
        Host.Boot();
        // Boot tracks the adventure screen.
        IsTrue(Printed("[analytics] screen adventure"));
        var analytics = Shared.Analytics;
        // Screen names join the screen with the lowercase difficulty. Purchase events carry the
        // product id, price and currency.
        analytics.TrackGameScreen(Difficulty.Three);
        analytics.TrackGameResultScreen(Difficulty.Six);
        analytics.CustomEvent("hint_used");
        analytics.SelectContent("daily", "memory");
        analytics.Purchase(Shared.PurchaseManager.GetBuyableByProductId(TicketPack1.ToString()));
        CollectionAssert.AreEqual(new[] { "[analytics] screen game_three", "[analytics] screen game_result_six", "[analytics] event hint_used",
            "[analytics] event select_content: content_type=daily, item_id=memory",
            "[analytics] event purchase: item_id=" + TicketPack1 + ", price=1.99, currency=EUR" }, Output.Skip(Output.Count - 5));
    }
}
