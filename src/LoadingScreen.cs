/*
 * Links the overlay animator to the UIElement's animations: it is enabled and reset when the
 * in-animation starts and disabled after the out-animation finishes.
 */
using DoozyUI;
using UnityEngine;

[RequireComponent(typeof(UIElement))]
public class LoadingScreen : MonoBehaviour {
    private Animator theAnimator;

    private void Awake() {
        theAnimator = transform.Find("LoaderOverlay").GetComponent<Animator>();

        GetComponent<UIElement>().OnInAnimationsStart.AddListener(() => {
            theAnimator.enabled = true;
            theAnimator.SetTrigger("Reset");
        });

        GetComponent<UIElement>().OnOutAnimationsFinish.AddListener(() => {
            theAnimator.enabled = false;
        });
    }
}
