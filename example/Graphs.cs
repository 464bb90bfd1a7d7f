/*
 * Turns PlayMaker events into game actions. Register hooks PlayMakerFSM.EventSent once and routes
 * each event. Events with no FSM are broadcasts and go to OnBroadcast. Events from an FSM go to
 * OnFsmEvent, which switches on the key "FsmName:event". Screens open as copies of templates under
 * the DoozyUI root and close by destroying the copy, and BlockMap switches the map's Swiper off
 * while any copy is open. Level play, purchases and the daily game all go through the shared
 * Toolbox, and theAsked remembers which result screens have already asked for notification
 * permission.
 */
using System;
using System.Linq;
using DoozyUI;
using TMPro;
using UnityEngine;

// The PlayMaker graphs' part, which the editor holds and this project does not: what each FSM does on its events.
public static class Graphs
{
    /// <summary>
    /// Keeps Register from adding the handler a second time, which would run every reaction twice
    /// per event.
    /// </summary>
    static bool theRegistered;
    /// <summary>
    /// HashSet.Add returns false for an FSM already present, so the first Continue from an FSM asks
    /// for permission and a later one loads the scene.
    /// </summary>
    static readonly System.Collections.Generic.HashSet<PlayMakerFSM> theAsked = new System.Collections.Generic.HashSet<PlayMakerFSM>();

    static Toolbox Shared { get { return Singleton<Toolbox>.Shared; } }

    public static void Register()
    {
        if (theRegistered) return;
        theRegistered = true;
        // A null FSM marks a broadcast, so the same subscription serves both paths.
        PlayMakerFSM.EventSent += (fsm, evt) => { if (fsm == null) OnBroadcast(evt); else OnFsmEvent(fsm, evt); };
    }

    static void OnBroadcast(string evt)
    {
        switch (evt)
        {
            case "LevelSelect": Open("LevelSelect"); break;
            case "LevelLoaded": StartLevel(); break;
            case "GameLoaded": ScreenElement("LoadingScreen")?.Hide(); break;
            case "HideInitialLoader": ScreenElement("InitialLoader")?.Hide(); break;
            case "PlayTicketsUpdate": ShowTickets(); break;
            case "RefreshLoca":
                // Language change: every localized label, font switcher and open settings popup is
                // refreshed in place.
                foreach (Loca loca in UnityEngine.Object.FindObjectsOfType(typeof(Loca))) loca.UpdateLoca();
                foreach (TMProFontSwitcher font in UnityEngine.Object.FindObjectsOfType(typeof(TMProFontSwitcher))) font.Refresh();
                foreach (SettingsPopup settings in UnityEngine.Object.FindObjectsOfType(typeof(SettingsPopup))) ShowFlag(settings);
                break;
        }
    }

    static void OnFsmEvent(PlayMakerFSM fsm, string evt)
    {
        var go = fsm.gameObject;
        // Any object with a UINotification handles BackButton here, whatever its FSM is named, and
        // the return keeps the switch's BackButton cases from also running for it.
        if (evt == "BackButton" && go.GetComponent<UINotification>() != null)
        {
            // the shop's details page scrolls back first
            var scroll = go.GetComponentInChildren<ShopSideScroll>();
            // Contents anchored more than half a width to the left is taken as the details page
            // being shown, so Back slides back instead of closing the notification.
            if (scroll != null && scroll.transform.Find("Contents").GetComponent<RectTransform>().anchorMin.x < -0.5f) scroll.Back();
            else go.GetComponent<UINotification>().Hide();
            return;
        }
        switch (fsm.FsmName + ":" + evt)
        {
            case "AdventureScreen:START":
                GameObject.Find("AdventureScreen/HUD/Title").SetTMPComponentText(Shared.User.GetContentTitle());
                ShowTickets();
                Shared.PurchaseManager.InitValidation();
                // When ResumeGame reports a game to resume, the level is prepared right away
                // rather than waiting for the player.
                if (Shared.User.ResumeGame()) Shared.User.PrepareLevel();
                break;
            case "InitialLoader:START": Shared.DelayedHideInitialLoader(); break;
            // A button whose Lock child is active ignores the tap, so LevelButtonLooks is what
            // gates play.
            case "LevelButton:PlayLevel": if (!go.transform.Find("Lock").gameObject.activeSelf) go.GetComponent<LevelButtonVisual>().SelectLevel(); break;
            case "LevelButton:Lock": LevelButtonLooks(go, true, false); break;
            case "LevelButton:Unlock":
            case "LevelButton:UnlockAnimated": LevelButtonLooks(go, false, false); break;
            case "LevelButton:Complete": LevelButtonLooks(go, false, true); break;
            case "LevelSelect:Play":
                var levelSelect = go.GetComponent<LevelSelect>();
                // Payment only starts when CheckPlay allows it, and the FSM is handed on together
                // with the cost of the current selection.
                if (levelSelect.CheckPlay()) Shared.User.PayToPlay(levelSelect.costForCurrentSelection, fsm);
                break;
            case "LevelSelect:PaymentFinished":
                // Order: the selection is played and the popup closed (which may unblock the map),
                // then the loading screen shows while the level is prepared.
                go.GetComponent<LevelSelect>().Play();
                Close(go);
                ScreenElement("LoadingScreen").Show();
                Shared.User.PrepareLevel();
                break;
            case "LevelSelect:BackButton":
            case "SettingsPopup:BackButton":
            case "LanguageSelect:BackButton":
            case "LanguageSelect:Selected": Close(go); break;
            case "SettingsButton:OpenSettings": ShowFlag(Open("SettingsPopup").GetComponent<SettingsPopup>()); break;
            case "SettingsPopup:Language": Open("LanguageSelect"); break;
            case "LanguageButton:Select": go.transform.parent.GetComponent<LanguageSelect>().SelectLanguage(go); break;
            case "TicketsButton:OpenShop": UIManager.ShowNotification("UINotification/ShopPrefab"); break;
            // The day of the month picks the game: on the 14th it is time attack, on the 15th
            // memory.
            case "DailyGame:Open": StartDailyGame(DateTime.Today.Day % 2 == 0 ? "timeattack" : "memory"); break;
            case "Shop:PurchaseItem": Purchase(fsm); break;
            case "Shop:ShowRewardFinished": go.GetComponent<UINotification>()?.Hide(); break;
            case "ShopItem:ShowDetails":
                var item = go.GetComponent<ShopItem>();
                item.scroller.ShowSubscriptionDetails(Shared.PurchaseManager.GetBuyableByProductId(item.productId.ToString()));
                break;
            case "TicketFly:START":
            // These effect objects remove themselves 0.3 s of scaled time after they start.
            case "CellTap:START": Shared.DelayedCallScaled(0.3f, () => UnityEngine.Object.Destroy(go)); break;
            // The object may be destroyed during the 0.15 s delay, and Unity's bool check is false
            // then, so the callback skips it.
            case "HintCell:HideCell": Shared.DelayedCallScaled(0.15f, () => { if (go) go.transform.parent.GetComponent<Cell>().HideValue(); }); break;
            case "HintCell:ShowCell": go.transform.parent.GetComponent<Cell>().ShowValue(); break;
            case "GameFinishedInterface:Animate": Shared.DelayedCallScaled(1f, () => { if (go) go.GetComponent<LevelResultScreen>().ShowContinue(); }); break;
            case "GameFinishedInterface:Continue":
                // first the notification permission is asked (which answers with Continue), then the map comes back
                if (theAsked.Add(fsm)) Shared.AskForNotificationPermission();
                else SceneLoader.Instance.LoadSceneAsync("Game");
                break;
        }
    }

    // A screen template in the scene is copied and shown, so that its Start runs each time it opens.
    static GameObject Open(string screen)
    {
        // Only direct children of DoozyUI are searched, and First throws when no template has that
        // name.
        var template = GameObject.Find("DoozyUI").transform.Cast<Transform>().First(t => t.name == screen);
        var copy = UnityEngine.Object.Instantiate(template.gameObject, template.parent);
        // The suffix keeps later lookups by the template's name on the template, and it is how
        // Close recognizes open copies.
        copy.name = screen + " (open)";
        copy.SetActive(true);
        BlockMap(true);
        return copy;
    }

    static void Close(GameObject screen)
    {
        // Destroy takes effect only at the end of the frame, so the copy is also deactivated here
        // to keep the check below from counting it as still open.
        UnityEngine.Object.Destroy(screen);
        screen.SetActive(false);
        // The map is unblocked only when no other open copy is active, so with Language open above
        // Settings the map stays blocked until both are closed.
        if (!GameObject.Find("DoozyUI").transform.Cast<Transform>().Any(t => t.name.EndsWith(" (open)") && t.gameObject.activeSelf)) BlockMap(false);
    }

    // While a popup is open, the map's buttons and drags are off.
    static void BlockMap(bool blocked)
    {
        // A scene without a Swiper (no map) makes blocking a no-op.
        var swiper = GameObject.Find("Swiper")?.GetComponent<Swiper>();
        if (swiper == null) return;
        if (blocked) { swiper.DisableButtons(); swiper.OnUIBlocked(); }
        else { swiper.EnableButtons(); swiper.OnUIUnblocked(); }
    }

    static UIElement ScreenElement(string name)
    {
        var ui = GameObject.Find("DoozyUI");
        // Returns null when the DoozyUI root is missing, no direct child has the name, or that
        // child has no UIElement.
        return ui == null ? null : ui.transform.Cast<Transform>().FirstOrDefault(t => t.name == name)?.GetComponent<UIElement>();
    }

    static void ShowFlag(SettingsPopup settings)
    {
        settings.transform.Find("Language/Flag").GetComponent<UnityEngine.UI.Image>().sprite = settings.GetActiveLanguageFlag();
    }

    static void ShowTickets()
    {
        var label = GameObject.Find("AdventureScreen/HUD/TicketsButton/Label");
        // A content subscription shows "unlimited" instead of the ticket count; without the HUD
        // label nothing happens.
        if (label != null) label.SetTMPComponentText(Shared.User.hasContentSubscription ? "unlimited" : Shared.User.playTickets.ToString());
    }

    static void LevelButtonLooks(GameObject visual, bool locked, bool completed)
    {
        // The Lock child's active state is also what the PlayLevel case checks before selecting a
        // level.
        visual.transform.Find("Lock").gameObject.SetActive(locked);
        var coin = visual.transform.Find("Coin").gameObject;
        coin.SetActive(completed);
        // A completed level's coin shows the button's difficulty text.
        if (completed) coin.SetTMPComponentText(visual.GetComponent<LevelButtonVisual>().difficultyText);
    }

    static void StartLevel()
    {
        var map = GameObject.Find("AdventureScreen");
        if (map != null) map.SetActive(false);
        Shared.User.GetActiveLevel();
    }

    static void Purchase(PlayMakerFSM shopFsm)
    {
        // The shop FSM must hold variables named "ShopItem" and "ProductId" of these types, or the
        // casts throw.
        var item = (ShopItem)shopFsm.FsmVariables.GetFsmObject("ShopItem").Value;
        var productId = (PurchaseManager.ProductId)shopFsm.FsmVariables.GetFsmEnum("ProductId").Value;
        Shared.PurchaseManager.BuyProduct(productId, result =>
        {
            // A failed purchase leaves the item and the shop untouched; on success the item is
            // updated before the shop records it and shows the reward.
            if (!result.success) return;
            item.OnPurchaseSuccess();
            shopFsm.GetComponent<Shop>().SetPurchasedShopItem(item);
            shopFsm.GetComponent<Shop>().ShowReward(shopFsm);
        });
    }

    // The daily game button's graph: the day's game is prepared, then LevelLoaded starts it.
    public static void StartDailyGame(string kind)
    {
        // Any kind other than "memory" gives a time attack level.
        Shared.TempData.selectedLevel = kind == "memory" ? (LevelPropertiesBase)new LevelPropertiesMemory() : new LevelPropertiesTimeAttack();
        ScreenElement("LoadingScreen")?.Show();
        Shared.User.PrepareLevel();
    }
}
