/*
 * Detects a horizontal swipe made with the first touch and, while enabled, raises OnSwipe with its
 * direction.
 */
using UnityEngine;
using UnityEngine.Events;

/*
 * A horizontal swipe over the screen, told while enabled
 */
public class SwipeGesture : MonoBehaviour
{
    public float minDistance = 150; // in pixels

    public UnityEvent<SwipeDirection> OnSwipe = new UnityEvent<SwipeDirection>();

    private bool theEnabledFlag;
    private bool theTrackingFlag;
    private Vector2 theStartPosition;

    public void SetEnabled(bool enabled)
    {
        theEnabledFlag = enabled;
        // Drops any half-tracked touch, so a swipe started before a toggle is not reported.
        theTrackingFlag = false;
    }

    private void Update()
    {
        if (!theEnabledFlag || Input.touchCount == 0)
        {
            return;
        }

        var touch = Input.touches[0];
        if (touch.phase == TouchPhase.Began)
        {
            theStartPosition = touch.position;
            theTrackingFlag = true;
        }
        else if (touch.phase == TouchPhase.Ended && theTrackingFlag)
        {
            theTrackingFlag = false;
            var move = touch.position - theStartPosition;
            // The horizontal travel must exceed minDistance and outweigh the vertical: a move 200
            // px left and 50 px up reports Left, while 100 px left reports nothing.
            if (Mathf.Abs(move.x) > minDistance && Mathf.Abs(move.x) > Mathf.Abs(move.y))
            {
                OnSwipe.Invoke(move.x < 0 ? SwipeDirection.Left : SwipeDirection.Right);
            }
        }
    }
}
