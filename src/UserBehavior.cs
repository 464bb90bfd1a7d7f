/*
 * Tracks a user's reward-video watch times, whether premium content was entered, and when a
 * free-play ticket timer started. Every change is written straight to PlayerPrefs as JSON under
 * one key, and Restore reads it back. A timer start of zero ticks means no ticket timer is
 * running.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using SimpleJSON;
using UnityEngine;

public class UserBehavior : ScriptableObject
{
    /// <summary>
    /// 72000 seconds is 20 hours between free tickets.
    /// </summary>
    private const int FreeSecondsBeforeTicketGift = 72000;
    
    private List<DateTime> theVideoWatchTimes;
    private bool theHasEnteredPremiumContentFlag;
    private DateTime theFreePlayTicketTimerStart;
    
    public UserBehavior()
    {
        theVideoWatchTimes = new List<DateTime> ();
        theFreePlayTicketTimerStart = new DateTime(0L);
    }

    /// <summary>
    /// A start of zero ticks is the inactive state, written by the constructor and by
    /// SetFreePlayTicketTimer(false).
    /// </summary>
    public bool hasFreeTicketWaiting { get { return theFreePlayTicketTimerStart.Ticks > 0; } }
    
    public int secondsSinceFreePlayTicketTimer
    {
        get
        {
            if (hasFreeTicketWaiting)
            {
                DateTime now = DateTime.UtcNow;
                return (int)(now - theFreePlayTicketTimerStart).TotalSeconds;
            }

            return 0;
        }
    }

    public int secondsUntilNextFreePlayTicket
    {
        get
        {
            if (hasFreeTicketWaiting)
            {
                // Example: a timer started 18000 seconds ago leaves 54000 seconds; once 20 hours
                // have passed the result is clamped to 0.
                return Mathf.Max(0, FreeSecondsBeforeTicketGift - secondsSinceFreePlayTicketTimer);
            }                

            // returning a max value to stay out of the 'reward ready!' region of the TicketPurchaseBaloon
            return 9999999;
        }
    }

    public bool watchedMultipleVideosRecently
    {
        get
        {
            // how many times did we watch a video in the past 24 hours
            DateTime limit = DateTime.UtcNow.AddDays(-1);
            int videoWatchAmount = 0;
            foreach (DateTime videoDateTime in theVideoWatchTimes)
            {
                if (videoDateTime > limit)
                {
                    videoWatchAmount++;
                }
            }

            // Three watches within the last 24 hours count as "multiple". Only the latest seven
            // are kept, so the count can never exceed 7.
            return videoWatchAmount >= 3;
        }
    }
    
    public bool HasEnteredPremiumContentBefore { get { return theHasEnteredPremiumContentFlag; } }
    
    public void OnRewardVideo()
    {
        theVideoWatchTimes.Add(DateTime.UtcNow);
        // Drops the oldest entry so at most seven watch times are stored.
        if (theVideoWatchTimes.Count > 7)
        {
            theVideoWatchTimes.RemoveAt (0);
        }

        Store();
    }

    public void SetFreePlayTicketTimer(bool active)
    {
        if (active)
        {
            // The modulo keeps progress through the current cycle. Example: a timer running 80000
            // seconds gives 80000 % 72000 = 8000, so the new start is 8000 seconds in the past. An
            // inactive timer gives 0 and starts now.
            int passedFreeTimeInSeconds = secondsSinceFreePlayTicketTimer % FreeSecondsBeforeTicketGift;
            theFreePlayTicketTimerStart = DateTime.UtcNow.AddSeconds(-passedFreeTimeInSeconds);
            PlayMakerFSM.BroadcastEvent("FreeTicketTimerActive");
        }
        else
        {
            theFreePlayTicketTimerStart = new DateTime(0L);
            PlayMakerFSM.BroadcastEvent("FreeTicketTimerReset");
        }
        
        Store();
    }
    
    public void OnEnteredPremiumContent()
    {
        theHasEnteredPremiumContentFlag = true;
        Store();
    }

    public void Restore()
    {
        JSONNode node = Util.StringToJSON(PlayerPrefs.GetString("STORED_BEHAVIOR"));
        if (!node.IsNull)
        {
            if (node["vids"].Value.Length > 0)
            {
                // Each entry is a tick count written by Store; long.Parse throws if an entry is
                // not a number.
                theVideoWatchTimes = new List<string>(node ["vids"].Value.Split(','))
					.ConvertAll(s => new DateTime(long.Parse(s)));
            }
            
            theHasEnteredPremiumContentFlag = node["prem"].AsBool;

            // Store writes "0" for an inactive timer, which restores to the same zero-tick
            // inactive state.
            if (node["fttime"].Value != string.Empty)
            {
                theFreePlayTicketTimerStart = new DateTime(long.Parse(node["fttime"].Value));
            }
        }
    }
    
    private void Store()
    {
        // set stored video view times
        JSONObject jsonObj = new JSONObject();
        // Dates are saved as comma-joined tick counts so Restore can rebuild them exactly.
        jsonObj.Add("vids", new JSONString(string.Join(",", theVideoWatchTimes.ConvertAll(dt => dt.Ticks.ToString()).ToArray ())));
        jsonObj.Add("prem", new JSONBool(theHasEnteredPremiumContentFlag));
        jsonObj.Add("fttime", new JSONString(theFreePlayTicketTimerStart.Ticks.ToString()));
            
        // save to disk
        PlayerPrefs.SetString ("STORED_BEHAVIOR", Util.JSONToString (jsonObj) ?? string.Empty);
    }
    
    private void Log()
    {
        // set stored video view times
        Debug.Log("vids: " + string.Join(",", theVideoWatchTimes.ConvertAll(dt => dt.ToString()).ToArray ()));
        Debug.Log("prem: " + theHasEnteredPremiumContentFlag);
        Debug.Log("fttime: " + theFreePlayTicketTimerStart.ToLongDateString());
    }
}
