using UnityEngine;
using UnityEngine.Events;

/*
 * A button that stays on or off; its Button's onClick calls Toggle
 */
public class ToggleButton : MonoBehaviour
{
    public UnityEvent OnToggle = new UnityEvent();

    private bool theOnFlag;

    public bool isOn => theOnFlag;

    public void Toggle()
    {
        Set(!theOnFlag);
    }

    public void Off()
    {
        Set(false);
    }

    // Tells OnToggle only of a change, so a listener may call Off() again
    private void Set(bool on)
    {
        if (theOnFlag != on)
        {
            theOnFlag = on;
            OnToggle.Invoke();
        }
    }
}
