/*
 * Visual half of a level button: it forwards event names to its PlayMaker state machine, writes
 * one text to all of its labels, and invokes the select callback that its owner assigns.
 */
using HutongGames.PlayMaker;
using TMPro;
using UnityEngine;

public class LevelButtonVisual : MonoBehaviour {
    public const string EVENT_LOCK = "Lock";
    public const string EVENT_UNLOCK = "Unlock";
    public const string EVENT_COMPLETE = "Complete";
    public const string EVENT_PLAY = "PlayLevel";
    public const string EVENT_LEVEL_SELECT = "LevelSelect";
    
    public delegate void OnSelectLevel();

    [HideInInspector]
    public bool isCompleted = false;
    [HideInInspector]
    public string difficultyText = string.Empty;
    [HideInInspector]
    public bool assistModeUsed = true;
    public TextMeshPro[] labels;
    public OnSelectLevel OnSelectCallback;

    private PlayMakerFSM theFSM;

    void Awake() {
        // SendEvent uses this cached reference, so it depends on Awake having run.
        theFSM = GetComponent<PlayMakerFSM>();
    }

    public void SendEvent(string evt) {
        theFSM.SendEvent(evt); 
    }

    public void SetLabel(string label) {
        // Every label in the array receives the same text.
        foreach (TextMeshPro textMesh in labels) {
            textMesh.SetText(label);
        }
    }

    public void SelectLevel() {
        // Does nothing until a callback has been assigned.
        if (OnSelectCallback != null) {
            OnSelectCallback();
        }
    }
}
