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
        theOnFlag = !theOnFlag;
        OnToggle.Invoke();
    }

    // Turns it off without telling OnToggle: the callers leave the hint mode themselves
    public void Off()
    {
        theOnFlag = false;
    }
}
