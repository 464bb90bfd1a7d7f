/*
 * Sets the language from the clicked object's name, then signals its own state machine and
 * broadcasts a localisation refresh.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class LanguageSelect : MonoBehaviour {
    public void SelectLanguage(GameObject sender) {
        Singleton<Toolbox>.Shared.Audio.Play("ButtonClick");
        Singleton<Toolbox>.Shared.LocaManager.SetLanguage(sender.name);
        
        GetComponent<PlayMakerFSM>().SendEvent("Selected");
        PlayMakerFSM.BroadcastEvent("RefreshLoca");
    }
}
