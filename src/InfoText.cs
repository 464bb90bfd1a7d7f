/*
 * Shows floating info boxes on the UI canvas, keeps every open box in a static list, and reports
 * whether a screen point hits one. ShowAbove and ShowBelow convert an anchor object to canvas
 * coordinates. Show then loads the prefab once, instantiates it under the canvas object found by
 * name, and hands layout, timing and callbacks to InfoTextElement.Set. Closing runs through Hide,
 * which starts the element's closing animation and drops it from the list. The element's own Hide
 * calls back into this class, so a box leaves the list whichever side closes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public static class InfoText {
    /// <summary>
    /// Loaded on the first Show and reused for every later box.
    /// </summary>
    private static GameObject theInfoBoxPrefab;

    /// <summary>
    /// Holds the GameObjects of open boxes; isShowingInfo is true while this list is non-empty.
    /// </summary>
    private static List<GameObject> theBoxes = new List<GameObject>();

    public enum Layout {
        Above,
        Below
    }

    public static bool isShowingInfo {
        get { return theBoxes.Count > 0; }
    }

    public static InfoTextElement ShowAbove(string label, GameObject anchor, bool withPointer, float lifetime = 0f, float delay = 0, UnityAction onShow = null, UnityAction onClose = null) {
        return Show(label, GetUIPosition(anchor), Layout.Above, withPointer, lifetime, delay, onShow, onClose);
    }

    public static InfoTextElement ShowBelow(string label, GameObject anchor, bool withPointer, float lifetime = 0f, float delay = 0, UnityAction onShow = null, UnityAction onClose = null) {
        return Show(label, GetUIPosition(anchor), Layout.Below, withPointer, lifetime, delay, onShow, onClose);
    }

    public static void Hide(InfoTextElement info) {
        if (info != null) {
            info.Hide();
            theBoxes.Remove(info.gameObject);
        }
    }

    public static void HideAll() {
        // Walks backward because each Hide removes its entry from theBoxes during the loop.
        for (int i = theBoxes.Count - 1; i >= 0; --i) {
            Hide(theBoxes[i].GetComponent<InfoTextElement>());
        }
    }

    public static bool IsPointOnInfoBox(Vector3 touchPosition) {
        // All boxes raycast into one shared results list, so a hit on any box with an enabled
        // GraphicRaycaster makes the result true.
        PointerEventData eventData = new PointerEventData(null);
        eventData.position = touchPosition;
        List<RaycastResult> results = new List<RaycastResult>();

        foreach (GameObject box in theBoxes) {
            GraphicRaycaster raycaster = box.GetComponent<GraphicRaycaster>();
            if (raycaster != null && raycaster.enabled) {
                raycaster.Raycast(eventData, results);
            }
        }

        return results.Count > 0;
    }

    private static InfoTextElement Show(string label, Vector2 anchorPosInUnits, Layout layout, bool withPointer, float lifetime = 0f, float delay = 0f, UnityAction onShow = null, UnityAction onClose = null) {
        if (theInfoBoxPrefab == null) {
            theInfoBoxPrefab = Resources.Load<GameObject>("InfoBox");
        }

        // The same object name is looked up again in GetUIPosition, so an object with that name
        // must exist in the scene for both steps.
        GameObject go = GameObject.Instantiate(theInfoBoxPrefab, GameObject.Find("DoozyUI").transform);
        InfoTextElement elem = go.GetComponent<InfoTextElement>();
        elem.Set(label, anchorPosInUnits, layout, withPointer, lifetime, delay, onShow, onClose);
        theBoxes.Add(go);

        return elem;
    }

    private static Vector2 GetUIPosition(GameObject anchor) {
        Canvas canvas = GameObject.Find("DoozyUI").GetComponent<Canvas>();
        return Extensions.WorldToCanvas(canvas, anchor, null);
    }
}
