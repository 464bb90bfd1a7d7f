/*
 * Wraps a rewarded video ad for the game's play tickets. Initialize must run first: on the first
 * call it starts the SDK, matches ad sound to the game's audio setting, stores the shared
 * RewardBasedVideoAd and subscribes the handlers below, and every call then asks for a preload.
 * ShowRewardVideo plays only when ads are allowed (no subscription, initialized) and a loaded ad
 * meets the ticket limit, otherwise it asks for a load. The load and close handlers broadcast
 * "RewardVideoUpdate" to PlayMaker FSMs, and closing preloads the next video.
 */
using GoogleMobileAds.Api;
using System;
using UnityEngine;

public class AdManager : MonoBehaviour
{
	string theAppId = "YOUR_ADMOB_APP_ID";
	string theRewardVideoAdUnitId = "YOUR_REWARDED_AD_UNIT_ID";

	/// <summary>
	/// Stays null until Initialize runs, so it also serves as the initialized flag that
	/// IsAdvertisementAllowed checks.
	/// </summary>
	RewardBasedVideoAd theRewardVideo = null;

	public void Initialize()
	{
		// A repeat call skips SDK setup and subscription, so the handlers are never attached
		// twice, but it still requests a preload below.
		if (theRewardVideo == null)
		{
			MobileAds.Initialize(theAppId);

			// in case player has changed in-game audio -> set app mute state adequately
			MobileAds.SetiOSAppPauseOnBackground(true);
			AdjustVolumeToGameSetting();

			theRewardVideo = RewardBasedVideoAd.Instance;

			//video messages
			theRewardVideo.OnAdLoaded += OnRewardVideoLoaded;
			theRewardVideo.OnAdFailedToLoad += OnRewardVideoFailedToLoad;
			theRewardVideo.OnAdStarted += OnRewardVideoStarted;
			theRewardVideo.OnAdRewarded += OnRewardVideoRewarded;
			theRewardVideo.OnAdClosed += OnRewardVideoClosed;
			theRewardVideo.OnAdLeavingApplication += OnRewardVideoLeftApplication;
		}
		else
		{
			Debug.Log("[AdManager] Already initialized.");
		}
		
		RequestRewardedVideo();
	}

	public void AdjustVolumeToGameSetting()
    {
		// Ads are muted whenever game audio is disabled; call this again after the player changes
		// that setting.
		MobileAds.SetApplicationMuted(Singleton<Toolbox>.Shared.Audio.IsEnabled == false);
	}

	public void ShowRewardVideo()
    {
		if (IsAdvertisementAllowed() == true)
		{
			// A loaded ad is still refused when the player already holds enough tickets; the load
			// request that follows then only logs that one is waiting.
			if (HasRewardVideoReady() == true)
			{
				theRewardVideo.Show();
			}
			else
			{
				Debug.Log("[AdManager] no video advertisement ready to show yet.");
				RequestRewardedVideo();
			}
		}
	}

	public bool HasRewardVideoReady()
	{
		// load highest difficulty tickets for limit
		var enumValues = (Difficulty[])System.Enum.GetValues(typeof(Difficulty));
		// Sorting by integer value makes the last element the highest-numbered difficulty whatever
		// the declaration order, e.g. values 2,0,1 become 0,1,2 and 2 is picked.
		System.Array.Sort(enumValues, delegate (Difficulty a, Difficulty b) { return ((int)a) - ((int)b); } );
		int ticketsRequired = Settings.PlayTicketsForDifficulty(enumValues[enumValues.Length - 1]);

		// If that difficulty costs 3 tickets, a player with 2 gets true and a player with 3 gets
		// false.
		if (theRewardVideo != null && theRewardVideo.IsLoaded() == true && Singleton<Toolbox>.Shared.User.playTickets < ticketsRequired)
		{
			return true;
		}
		return false;
	}

	public void RequestRewardedVideo()
	{
		if (IsAdvertisementAllowed() == true)
		{
			if (theRewardVideo.IsLoaded() == false)
			{
				Debug.Log("[AdManager] Preloading video ad.");

				AdRequest request = new AdRequest.Builder().Build();
				theRewardVideo.LoadAd(request, theRewardVideoAdUnitId);
			}
			else
			{
				Debug.Log("[AdManager] Advertisement already preloaded and waiting.");
			}
		}
	}

	bool IsAdvertisementAllowed()
	{
		// never display ads if player has a subscription
		if (Singleton<Toolbox>.Shared.User.hasContentSubscription == false)
		{
			// The subscription check runs first, so subscribers get false even after Initialize.
			if (theRewardVideo != null)
			{
				return true;
			}
			Debug.LogWarning("[AdManager] prior call to 'AdManager.Initialize' required.");
		}
		else
		{
			Debug.Log("[AdManager] advertisements disabled as user is on a subscription plan.");
		}
		return false;
	}

	private void OnRewardVideoLoaded(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] advertisement preloaded.");
		PlayMakerFSM.BroadcastEvent("RewardVideoUpdate");
	}

	private void OnRewardVideoFailedToLoad(object sender, AdFailedToLoadEventArgs failInfo)
    {
        Debug.Log("[AdManager] advertisement failed to load: " + failInfo.Message);

    }

	private void OnRewardVideoStarted(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] advertisement started.");
	}

	private void OnRewardVideoClosed(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] advertisement closed.");
		RequestRewardedVideo(); // preload next video
		PlayMakerFSM.BroadcastEvent("RewardVideoUpdate");
	}

	private void OnRewardVideoRewarded(object sender, Reward reward)
    {
        string type = reward.Type;
        int amount = (int)reward.Amount;
        Debug.Log("[AdManager] advertisement reward received: " + amount + " " + type);

		switch (type)
		{
			case "Ticket":
				const int minTickets = 1, maxTickets = 5;
				// The cast truncates the amount, and anything outside 1 to 5 falls back to 1: 2.7
				// gives 2, 3 gives 3, 10 gives 1.
				int ticketCount = (amount >= minTickets && amount <= maxTickets) ? amount : minTickets;
				Singleton<Toolbox>.Shared.User.AddPlayTicket(ticketCount, true);
				break;
			// An unknown reward type grants no tickets, but the trophy call after the switch still
			// runs.
			default:
				Debug.LogWarning("[AdManager] unrecognized reward '" + type + "'!");
				break;
		}

		// unlock trophy
		Singleton<Toolbox>.Shared.User.behavior.OnRewardVideo();
	}

	private void OnRewardVideoLeftApplication(object sender, EventArgs args)
    {
        Debug.Log("[AdManager] advertisement triggers leaving app.");
	}
}
