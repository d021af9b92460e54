// Stand-in for the Google Mobile Ads (AdMob) SDK: every request fills and every ad is watched to the end, unless MobileAds.FailRequests.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public static partial class MobileAds
	{
		// Set to make every load report "No fill".
		public static bool FailRequests;

		public static void Initialize(string appId) { }
	}

	public partial class AdRequest
	{
		readonly Dictionary<string, string> Extras = new Dictionary<string, string>();

		public partial class Builder
		{
			readonly AdRequest request = new AdRequest();

			public Builder AddExtra(string key, string value) { request.Extras[key] = value; return this; }
			public AdRequest Build() { return request; }
		}
	}

	public partial class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public partial class Reward : EventArgs
	{
	}

	// Load and show cycle shared by the ad kinds; callbacks fire synchronously.
	public abstract partial class AdBase
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;

		bool loaded;

		public bool IsLoaded() { return loaded; }

		protected void Load()
		{
			loaded = !MobileAds.FailRequests;
			if (loaded) OnAdLoaded?.Invoke(this, EventArgs.Empty);
			else OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
		}

		public void Show()
		{
			if (!loaded) return;
			loaded = false;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			Watched();
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void Watched() { }
	}

	public partial class InterstitialAd : AdBase
	{
		public InterstitialAd(string adUnitId) { }

		public void LoadAd(AdRequest request) { Load(); }
		public void Destroy() { }
	}

	public partial class RewardBasedVideoAd : AdBase
	{
		public static RewardBasedVideoAd Instance { get; private set; } = new RewardBasedVideoAd();

		// A new start of the game (Engine.Reset) is a new app: the SDK's singleton starts afresh.
		internal static void Reset() { Instance = new RewardBasedVideoAd(); }

		public event EventHandler<Reward> OnAdRewarded;

		public void LoadAd(AdRequest request, string adUnitId) { Load(); }

		protected override void Watched() { OnAdRewarded?.Invoke(this, new Reward()); }
	}
}
