/*
 * A single info box. Set sizes the box to fit the text, places it above or below an anchor while
 * keeping it inside its parent's width, and starts a grow-in tween whose callbacks play the show
 * animation and sound and then call onShow. Update closes the box on a left-button release when
 * allowTapToClose is set, or when a positive lifetime runs out. Hide runs once per box: it
 * unregisters from InfoText and starts a shrink tween that ends by calling onClose and destroying
 * the object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class InfoTextElement : MonoBehaviour {
    public TextMeshProUGUI label;
    public GameObject bottomPointer;
    public GameObject topPointer;
    public GameObject background;

    public bool allowTapToClose = true;

    private RectTransform theTransform;
    /// <summary>
    /// Target size for both tweens; each OnAnim update method multiplies it by the tween progress.
    /// </summary>
    private Vector3 theFinalSize;
    /// <summary>
    /// Seconds left before the box closes itself; a value of zero or less at Set means it stays
    /// until tapped or hidden.
    /// </summary>
    private float theLifetime;
    private UnityAction theShowCallback;
    private UnityAction theCloseCallback;
    /// <summary>
    /// Makes Hide run only once, including the re-entry that comes back through InfoText.Hide.
    /// </summary>
    private bool theIsClosing;

    public void Set(string text, Vector2 anchorPosInUnits, InfoText.Layout layout, bool withPointer, float lifetime, float delay, UnityAction onShow = null, UnityAction onClose = null) {
        label.GetComponent<TMProFontSwitcher>().Refresh(); // Add correct font
		theTransform = GetComponent<RectTransform>();
        theLifetime = lifetime;
        theShowCallback = onShow;
        theCloseCallback = onClose;

        float startLabelHeight = label.rectTransform.sizeDelta.y;
        // Measures the wrapped text at the label's current width with unlimited height.
        Vector2 actualLabelRect = label.GetPreferredValues(text, label.rectTransform.sizeDelta.x, Mathf.Infinity);
        theFinalSize = theTransform.sizeDelta;
        // Example: a label 40 high whose text needs 100 grows the box by 60 plus 10 padding, so by
        // 70; text that already fits leaves the prefab size unchanged.
        float extraHeight = actualLabelRect.y - startLabelHeight;
        if (extraHeight > 0f) {
            float padding = 10f;
            theFinalSize = new Vector3(theTransform.sizeDelta.x, theTransform.sizeDelta.y + extraHeight + padding);
        }

        Vector3 anchorPosition = new Vector3(anchorPosInUnits.x, anchorPosInUnits.y, -250);

        bottomPointer.SetActive(false);
        topPointer.SetActive(false);
        GameObject pointer = null;
        switch (layout) {
            case InfoText.Layout.Above:
                pointer = bottomPointer;
                // Above pins the pivot to the bottom edge, so the box grows upward from a point
                // 100 units above the anchor.
                theTransform.pivot = new Vector2(0.5f, 0f);
                anchorPosition.y += 100;
                break;
            case InfoText.Layout.Below:
                pointer = topPointer;
                background.transform.localScale = new Vector3(1f, -1f, 1f);
                // Below flips the background vertically and pins the pivot to the top edge, 70
                // units under the anchor.
                theTransform.pivot = new Vector2(0.5f, 1f);
                anchorPosition.y -= 70;
                break;
        }

        if (withPointer && pointer != null) {
            pointer.SetActive(true);
        }

        RectTransform parentRT = transform.parent.GetComponent<RectTransform>();
        float sidePadding = 15f;
        // The borders keep the box centre far enough in that the box stays sidePadding inside the
        // parent. Example: with a parent 1080 wide and a box 600 wide, rightBorder is 225 and
        // leftBorder -225. An anchor x of 300 gives shiftX -75, so the box centre moves to 225 and
        // the pointer moves +75, which keeps it over the anchor.
        float rightBorder = (parentRT.sizeDelta.x - theFinalSize.x) / 2f - sidePadding;
        float leftBorder = -rightBorder;
        float shiftX = 0f;

        Vector2 pointerPos = pointer.GetComponent<RectTransform>().anchoredPosition;
        if (anchorPosition.x < leftBorder) {
            shiftX = leftBorder - anchorPosition.x;
            anchorPosition.x = leftBorder;
        } else if (anchorPosition.x > rightBorder) {
            shiftX = rightBorder - anchorPosition.x;
            anchorPosition.x = rightBorder;
        }
        pointerPos.x -= shiftX;
        pointer.GetComponent<RectTransform>().anchoredPosition = pointerPos;
        theTransform.anchoredPosition3D = anchorPosition;
        // The box starts at a tenth of full scale and stays that way during the delay; the first
        // OnAnimInUpdate resets the scale to 1 and animates sizeDelta instead.
        theTransform.localScale = new Vector3(0.1f, 0.1f, 0.1f);

        iTween.ValueTo(gameObject, iTween.Hash("from", 0.1f,
                                               "to", 1f,
                                               "time", 1.25f,
                                               "delay", delay,
                                               "easeType", iTween.EaseType.easeOutExpo,
                                               "onUpdate", "OnAnimInUpdate",
                                               "onStart", "OnAnimInStart",
                                               "onStartTarget", gameObject,
                                               "onComplete", "OnAnimInComplete",
                                               "onCompleteTarget", gameObject
                                               ));

        label.SetText(text);
    }

    private void Update() {
        // A left-button release anywhere on screen closes the box, and this check runs before the
        // lifetime countdown.
        if (Input.GetMouseButtonUp(0) && allowTapToClose) {
            Hide();
        } else if (!theIsClosing && theLifetime > 0f) {
            theLifetime -= Time.deltaTime;
            if (theLifetime <= 0f) {
                Hide();
            }
        }
    }

    public void Hide() {
        if (!theIsClosing) {
            theIsClosing = true;
            // theIsClosing is set before this call, so InfoText.Hide's call back into this method
            // returns at once.
            InfoText.Hide(this);

            // The close tween ignores the time scale, so it still runs when the game's time scale
            // is changed.
            iTween.ValueTo(gameObject, iTween.Hash("from", 1f,
                                                   "to", 0f,
                                                   "time", .45f,
                                                   "ignoretimescale", true,
                                                   "easeType", iTween.EaseType.easeInCubic,
                                                   "onUpdate", "OnAnimOutUpdate",
                                                   "onComplete", "OnAnimOutComplete",
                                                   "onCompleteTarget", gameObject
                                                   ));

            GetComponent<Animator>().Play("InfoBoxHide");
            Singleton<Toolbox>.Shared.Audio.Play("TutorialBoxExit");
        }
    }

    private void OnAnimInStart() {
        GetComponent<Animator>().Play("InfoBoxShow");
        Singleton<Toolbox>.Shared.Audio.Play("TutorialBoxEnter");
    }

    private void OnAnimInUpdate(float progress) {
        theTransform.localScale = new Vector3(1f, 1f, 1f);
        theTransform.sizeDelta = new Vector3(theFinalSize.x * progress, theFinalSize.y * progress);
    }

    private void OnAnimInComplete() {
        if (theShowCallback != null) {
            theShowCallback();
        }
    }

    private void OnAnimOutUpdate(float progress) {
        theTransform.sizeDelta = new Vector3(theFinalSize.x * progress, theFinalSize.y * progress);
    }

    /// <summary>
    /// The close callback runs before Destroy, while this object still exists.
    /// </summary>
    private void OnAnimOutComplete() {
        if (theCloseCallback != null) {
            theCloseCallback();
        }
        Destroy(gameObject);
    }
}
