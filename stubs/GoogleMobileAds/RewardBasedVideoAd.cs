// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): rewarded video ads that load at once.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() => new AdRequest();
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class Reward : EventArgs
	{
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	public static class MobileAds
	{
		public static void Initialize(string appId) => UnityEngine.Engine.Print("[ad] ads initialized for app " + appId);
		/// <summary>
		/// These have empty bodies here, whereas the SDK applies these settings.
		/// </summary>
		public static void SetiOSAppPauseOnBackground(bool pause) { }
		public static void SetApplicationMuted(bool muted) { }
	}

	public class RewardBasedVideoAd
	{
		public static RewardBasedVideoAd Instance { get; private set; } = new RewardBasedVideoAd();
		// What a shown video rewards (Type "Ticket"); the host or a test may change it.
		public static double RewardAmount { get; set; } = 1;
		static RewardBasedVideoAd() { UnityEngine.Engine.Resetting += () => { Instance = new RewardBasedVideoAd(); RewardAmount = 1; }; }
		bool theLoaded;
#pragma warning disable 67
		public event EventHandler<EventArgs> OnAdLoaded, OnAdStarted, OnAdClosed, OnAdLeavingApplication;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<Reward> OnAdRewarded;
#pragma warning restore 67

		/// <summary>
		/// The ad loads at once and never fails or raises OnAdFailedToLoad, unlike the SDK, which
		/// loads over the network and calls back later.
		/// </summary>
		public void LoadAd(AdRequest request, string adUnitId)
		{
			theLoaded = true;
			UnityEngine.Engine.Print("[ad] video loaded for ad unit " + adUnitId);
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public bool IsLoaded() => theLoaded;

		public void Show()
		{
			if (!theLoaded) return;
			theLoaded = false;
			UnityEngine.Engine.Print("[ad] video playing");
			OnAdStarted?.Invoke(this, EventArgs.Empty);
			UnityEngine.Engine.Print("[ad] reward: " + RewardAmount + " Ticket");
			OnAdRewarded?.Invoke(this, new Reward { Type = "Ticket", Amount = RewardAmount });
			UnityEngine.Engine.Print("[ad] video closed");
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
