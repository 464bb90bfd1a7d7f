using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

/*
 * A cell of the board: a number, a target sum or the corner between the targets
 */
public class Cell : MonoBehaviour
{
    private enum State
    {
        Idle,
        Active,     // selected: counts in the sums
        Inactive    // excluded
    }

    public TextMeshPro label;

    public UnityEvent FadeOutEvent = new UnityEvent();

    private State theState;
    private bool theLockedFlag;
    private int theValue;

    public int col { get; private set; }

    public int row { get; private set; }

    public bool isTarget { get; private set; }

    public bool isIdle => theState == State.Idle && !theLockedFlag;

    public bool isActive => theState == State.Active;

    public bool isInactive => theState == State.Inactive && !theLockedFlag;

    public int activeVal => isActive ? theValue : 0;

    public string activeStateName => theState + (theLockedFlag ? "Locked" : "");

    public void Init(int col, int row, int value, bool isTarget, float delay)
    {
        this.col = col;
        this.row = row;
        this.isTarget = isTarget;
        theValue = value;
        ShowOriginalTargetValue();
        Refresh();
        Appear(delay);
    }

    public void Appear(float delay)
    {
        transform.localScale = Vector3.zero;
        Invoke("OnAppear", delay);
    }

    public void Disappear(float delay)
    {
        Invoke("OnDisappear", delay);
    }

    private void OnAppear()
    {
        transform.localScale = Vector3.one;
    }

    private void OnDisappear()
    {
        transform.localScale = Vector3.zero;
    }

    public bool Toggle()
    {
        if (isTarget || theLockedFlag)
        {
            return false;
        }

        theState = theState == State.Idle ? State.Active : State.Idle;
        Refresh();
        return true;
    }

    public bool Inactivate()
    {
        if (isTarget || theLockedFlag || theState == State.Inactive)
        {
            return false;
        }

        theState = State.Inactive;
        Refresh();
        return true;
    }

    // Shows the cell as it is in the solution and freezes it
    public bool Hint(bool solution)
    {
        if (isTarget || theLockedFlag)
        {
            return false;
        }

        theState = solution ? State.Active : State.Inactive;
        Lock();
        return true;
    }

    public void Lock()
    {
        theLockedFlag = true;
        Refresh();
    }

    public void LockWithDelay(float delay)
    {
        Invoke("Lock", delay);
    }

    public void SetState(string state)
    {
        ForceState(state);
    }

    public void ForceState(string state)
    {
        theLockedFlag = state.EndsWith("Locked");
        theState = (State)Enum.Parse(typeof(State), state.Replace("Locked", ""));
        Refresh();
    }

    public void ShowTemporaryTargetValue(int value)
    {
        label.SetText(value.ToString());
    }

    public void ShowOriginalTargetValue()
    {
        if (label != null)
        {
            label.SetText(theValue.ToString());
        }
    }

    // Memory game: the HintCell graph hides the number on "HideCell", then calls this when it has faded out
    public void HideValue()
    {
        label.gameObject.SetActive(false);
        FadeOutEvent.Invoke();
    }

    // Memory game: the HintCell graph shows the number again on "ShowCell"
    public void ShowValue()
    {
        label.gameObject.SetActive(true);
    }

    // The look of each state (a locked target shows its line solved)
    private void Refresh()
    {
        GetComponent<Animator>().Play(activeStateName);
    }
}
