using System.Linq;
using DoozyUI;
using UnityEngine;

// The PlayMaker graphs' part, which the editor holds and this project does not: what each FSM does on its events.
public static class Graphs
{
    static bool theRegistered;

    static Toolbox Shared { get { return Singleton<Toolbox>.Shared; } }

    public static void Register()
    {
        if (theRegistered) return;
        theRegistered = true;
        PlayMakerFSM.EventSent += OnEvent;
    }

    static void OnEvent(PlayMakerFSM fsm, string evt)
    {
        if (fsm == null) OnBroadcast(evt);
        else OnFsmEvent(fsm, fsm.FsmName, evt);
    }

    static void OnBroadcast(string evt)
    {
        switch (evt)
        {
            case "LevelSelect": Open("LevelSelect"); break;
            case "LevelLoaded": StartLevel(); break;
        }
    }

    static void OnFsmEvent(PlayMakerFSM fsm, string name, string evt)
    {
        switch (name + ":" + evt)
        {
            case "LevelButton:PlayLevel": fsm.GetComponent<LevelButtonVisual>().SelectLevel(); break;
            case "LevelSelect:Play":
                var levelSelect = fsm.GetComponent<LevelSelect>();
                if (levelSelect.CheckPlay()) Shared.User.PayToPlay(levelSelect.costForCurrentSelection, fsm);
                break;
            case "LevelSelect:PaymentFinished":
                fsm.GetComponent<LevelSelect>().Play();
                Close(fsm.gameObject);
                Shared.User.PrepareLevel();
                break;
            case "LevelSelect:BackButton": Close(fsm.gameObject); break;
        }
    }

    // A screen template in the scene is copied and shown, so that its Start runs each time it opens.
    static GameObject Open(string screen)
    {
        var template = GameObject.Find("DoozyUI").transform.Cast<Transform>().First(t => t.name == screen);
        var copy = Object.Instantiate(template.gameObject, template.parent);
        copy.name = screen + " (open)";
        copy.SetActive(true);
        return copy;
    }

    static void Close(GameObject screen) { Object.Destroy(screen); }

    static void StartLevel()
    {
        var map = GameObject.Find("AdventureScreen");
        if (map != null) map.SetActive(false);
        Shared.User.GetActiveLevel();
    }

    // The daily game button's graph: the day's game is prepared, then LevelLoaded starts it.
    public static void StartDailyGame(string kind)
    {
        Shared.TempData.selectedLevel = kind == "memory" ? (LevelPropertiesBase)new LevelPropertiesMemory() : new LevelPropertiesTimeAttack();
        Shared.User.PrepareLevel();
        Host.Run(1);
    }
}
