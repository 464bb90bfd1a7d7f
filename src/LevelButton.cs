/*
 * A level-map button that creates its visual child from a resource prefab and drives it with
 * PlayMaker events. SetData looks up the level's properties and best record and picks the visual
 * state. A tap while the swiper is idle and no notification is showing sends PlayLevel to the
 * visual. A forced selection instead runs the select callback directly, which stores the level in
 * TempData and broadcasts LevelSelect. Gizmos mark the path directions in the editor.
 */
using UnityEngine;
using HutongGames.PlayMaker;

public class LevelButton : MonoBehaviour {
    public const string EVENT_LOCK = "Lock";
    public const string EVENT_UNLOCK = "Unlock";
    public const string EVENT_NEW_UNLOCK = "UnlockAnimated";
    public const string EVENT_COMPLETE = "Complete";
    public const string EVENT_PLAY = "PlayLevel";
    public const string EVENT_LEVEL_SELECT = "LevelSelect";
    public const string EVENT_TYPE_SET = "TypeSet";

    protected LevelButtonVisual theVisual;
    protected LevelPropertiesMain theLevelProperties;

    public LevelPathDirection pathInDirection = LevelPathDirection.Left;
    public LevelPathDirection pathOutDirection = LevelPathDirection.Right;

    public virtual LevelPropertiesMain levelProperties {
        get { return theLevelProperties; }
    }

    protected virtual void Awake() {
        GameObject go = Resources.Load<GameObject>("LevelButtonVisual");
        GameObject visGO = GameObject.Instantiate(go, transform);
        theVisual = visGO.GetComponent<LevelButtonVisual>();
        // Reads theLevelProperties when the callback runs, so it uses the value SetData stored
        // last, or null if SetData has not been called.
        theVisual.OnSelectCallback = delegate () {
            Singleton<Toolbox>.Shared.TempData.selectedLevel = theLevelProperties;
            PlayMakerFSM.BroadcastEvent(EVENT_LEVEL_SELECT);
        };
    }

    /// <summary>
    /// A white square marks the button. A green sphere sits one unit toward the incoming path side,
    /// and a red sphere one unit toward the outgoing side.
    /// </summary>
    void OnDrawGizmos() {
        Gizmos.color = Color.white;
        Gizmos.DrawCube(transform.position, new Vector3(1.5f, 1.5f, 0));

        Gizmos.color = Color.green;
        switch (pathInDirection) {
            case LevelPathDirection.Up:
                Gizmos.DrawSphere(transform.position + Vector3.up, .2f);
                break;

            case LevelPathDirection.Right:
                Gizmos.DrawSphere(transform.position + Vector3.right, .2f);
                break;

            case LevelPathDirection.Down:
                Gizmos.DrawSphere(transform.position + Vector3.down, .2f);
                break;

            case LevelPathDirection.Left:
                Gizmos.DrawSphere(transform.position + Vector3.left, .2f);
                break;
        }

        Gizmos.color = Color.red;
        switch (pathOutDirection) {
            case LevelPathDirection.Up:
                Gizmos.DrawSphere(transform.position + Vector3.up, .2f);
                break;

            case LevelPathDirection.Right:
                Gizmos.DrawSphere(transform.position + Vector3.right, .2f);
                break;

            case LevelPathDirection.Down:
                Gizmos.DrawSphere(transform.position + Vector3.down, .2f);
                break;

            case LevelPathDirection.Left:
                Gizmos.DrawSphere(transform.position + Vector3.left, .2f);
                break;
        }
    }

    protected virtual void OnMouseUp() {
        if (!Util.IsShowingNotification()) {
            Swiper swiper = GameObject.Find("Swiper").GetComponent<Swiper>();
            if (swiper.uiState == Swiper.UIState.Idle) {
                SelectButton();
                // Records this button's local x with the swiper after the selection.
                swiper.SaveCameraPosition(transform.localPosition.x);
            }
        }
    }

    public virtual void SelectButton(bool forced = false) {
        if (forced) {
            theVisual.OnSelectCallback();
        } else {
            theVisual.SendEvent(EVENT_PLAY);
        }
    }

    public virtual void UnlockAnimated() {
        theVisual.SendEvent(EVENT_NEW_UNLOCK);
    }

    public virtual void SetData(int aLevelId) {
        theLevelProperties = Singleton<Toolbox>.Shared.ContentManager.Active.GetLevelProperties(aLevelId);
        int highestUnlockedLevel = Singleton<Toolbox>.Shared.ContentManager.Active.highestLevel;

        if (theLevelProperties != null) {
            // levelId is zero-based. With highestLevel 4, ids 0 through 4 are unlocked and
            // labelled 1 through 5.
            bool unlocked = theLevelProperties.levelId <= highestUnlockedLevel;
            theVisual.SetLabel((theLevelProperties.levelId + 1).ToString());
            theVisual.SendEvent(EVENT_TYPE_SET);

            if (unlocked) {
                var recordInfo = Singleton<Toolbox>.Shared.ContentManager.Active.GetLevelRecordInfo(theLevelProperties.levelId);
                var bestRecord = recordInfo.GetBestRecord();

                // The difficulty is shown as its enum's integer value.
                theVisual.difficultyText = ((int)bestRecord.difficulty).ToString();
                theVisual.assistModeUsed = bestRecord.assistModeUsed;
                theVisual.isCompleted = bestRecord.isFinished; 

                if (bestRecord.isFinished) {
                    theVisual.SendEvent(EVENT_COMPLETE);
                } else {
                    // An unlocked but unfinished level is still shown locked when it is the focus
                    // level and is not the last unlocked level. Otherwise it is shown unlocked.
                    if (Singleton<Toolbox>.Shared.TempData.focusLevel != null &&
                        Singleton<Toolbox>.Shared.TempData.focusLevel.levelId == theLevelProperties.levelId &&
                        theLevelProperties.levelId != Singleton<Toolbox>.Shared.TempData.lastUnlockedLevel) {
                        theVisual.SendEvent(EVENT_LOCK);
                    } else {
                        theVisual.SendEvent(EVENT_UNLOCK);
                    }
                }
            } else {
                theVisual.SendEvent(EVENT_LOCK);
            }
        } else {
            // When the properties are missing, the visual gets no label and no state event.
            Debug.Log("Missing data for level " + aLevelId + "!");
        }
    }
}
