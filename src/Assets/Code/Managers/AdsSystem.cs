/*
 * Shows ads from two networks, Unity Ads and AdMob, and pays the player an in-game currency called
 * wings for watching them. It also stores wing totals and the state of a prepaid ad pack in
 * PlayerPrefs. OneTimeInit must run first: it loads saved values, starts both SDKs and, if consent
 * was saved earlier, calls SetGDPRConsent, which builds the AdMob cache-retry entries. Each frame,
 * unless frozen after an ad opens, Update pays any pending reward, shows a queued ad, or ticks the
 * retries that request AdMob ads. SDK callbacks only set toRewardAd, so the reward is paid later
 * in Update.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using GoogleMobileAds.Api;


public class AdsSystem : MonoBehaviour
{
	/// <summary>
	/// Wing amounts. ReceiveRewardAfter credits StaticAdsNumWings, RewardedAdsNumWings or
	/// RegularNumWings depending on the ad type.
	/// </summary>
	public const int StaticAdsNumWings = 50;
	public const int RewardedAdsNumWings = 250;
	public const int PackSmallNumWings = 500;
	public const int PackMediumNumWings = 1000;
	public const int PackLargeNumWings = 1500;
	public const int RegularNumWings = 150;
	
	public enum AdType
	{
		None,
		Static,
		Video,
		Rewarded,
		Interstitial
	}
	
	
	/// <summary>
	/// Cache delay of one million seconds, so the video retry does not fire in practice.
	/// PrepareAdsPack and PrepareForRegularAds cut it to 0.5 s because it exceeds BackupCacheTime.
	/// </summary>
	private const float DisabledTime = 1e6f;
		
	/// <summary>
	/// Unity Ads placement ids passed to Advertisement.IsReady and Advertisement.Show.
	/// </summary>
	private static readonly string ZoneUnityVideoAd = "video";
	private static readonly string ZoneUnityRewardedAd = "rewardedVideo";
	
	private static readonly string ErrorSystemNotReady = "The adverts system isn't operational!\n\nMake sure you (RE)START THE APP WITH INTERNET ENABLED if you wish to watch ads and get rewarded.";
	/// <summary>
	/// PlayerPrefs keys. Saved data is read back under these exact strings, so renaming one drops
	/// the stored value on existing installs.
	/// </summary>
	private static readonly string GDPRConsentKey = "GDPRConsent";
	private static readonly string ValCurentaKey = "ValCurenta";
	private static readonly string ValTotalaKey = "ValTotala";
	private static readonly string ValCumparataKey = "ValCumparata";
	private static readonly string ValImprumutKey = "ValImprumut";
	private static readonly string NumRamaseKey = "NumRamase";
	private static readonly string NumTotalKey = "NumTotal";
	private static readonly string RegularAdsKey = "RegularAds";
	public static readonly string SampleAdsKey = "SampleAds";
	
	
	public string ErrorText	{ get { return errorText; } }
	public int SelPackNumWings  { get { return selPackNumWings; } }
	public int SelPackCrtNumAds { get { return selPackCrtNumAds; } }
	public int SelPackTotalNumAds { get { return selPackTotalNumAds; } }
	public bool MustShowPackAds	{ get { return selPackCrtNumAds > 0; } }
	
	/// <summary>
	/// The setter also saves the flag as 1 or 0, which OneTimeInit reads back on later runs.
	/// </summary>
	public bool CanShowRegularAds 
	{ 
		get { return showRegularAds; } 
		private set
		{
			showRegularAds = value; 
			PlayerPrefs.SetInt(RegularAdsKey, (value ? 1 : 0));
		}
	}
	
	public bool IsAnyUnityAdReady
	{
		get { return Advertisement.isInitialized && (Advertisement.IsReady(ZoneUnityVideoAd) || Advertisement.IsReady(ZoneUnityRewardedAd)); }
	}
	
	public bool IsAnyMobAdReady
	{
		get { return HasMobStaticAd || HasMobVideoAd || HasMobRewardedAd; }
	}
	
	public bool HasMobStaticAd	
	{ 
		get { return mobStatic != null && mobStatic.IsLoaded(); }
	}
	
	public bool HasMobVideoAd	
	{ 
		get { return mobVideo != null && mobVideo.IsLoaded(); }
	}
	
	public bool HasMobRewardedAd	
	{ 
		get { return mobRewarded != null && mobRewarded.IsLoaded(); }
	}
	
	/// <summary>
	/// 3 means full consent and 2 partial consent, matching the log messages in SetGDPRConsent;
	/// other values mean none. 0 also means nothing was chosen yet. TryCacheAds needs a value above
	/// 1.
	/// </summary>
	public int GDPRConsent { get; set; }
	
	public string GDPRWarning
	{
		// Returns null at full consent, so passing it to SetAdsNetworkError clears any shown
		// warning.
		get { return GDPRConsent < 3 ? "WARNING! There might be fewer ads available because you haven't gave CONSENT." +
					"\n\nTo CHANGE CONSENT go back to the main screen and open the PRIVACY POLICY menu." : null; }
	}
	
	
	// private
	private UIManager manager;
	private MissionsManager missionMng;
		
	private string errorText;
	
	private int selPackNumWings;
	private int selPackCrtNumAds;
	private int selPackTotalNumAds;
	
	private bool showRegularAds;
		
	/// <summary>
	/// Index into AdsNetwork. ShowAd advances it modulo 2 after each network it tries, so the
	/// network that served an ad is tried last on the next call.
	/// </summary>
	private int crtAdsNetwork;
		
	/// <summary>
	/// One retry entry per AdMob ad type. It stays null until SetGDPRConsent runs.
	/// </summary>
	private AdCacheAttempt[] cacheAttempts;
	
	/// <summary>
	/// Work queued for Update. toShowAd is set by the OnWatch handlers; toRewardAd is set by the
	/// ad-finished callbacks.
	/// </summary>
	private AdType toShowAd;
	private AdType toRewardAd;
		
	/// <summary>
	/// Set to FreezeUpdateTime when an AdMob ad opens. While it is positive, Update only counts it
	/// down.
	/// </summary>
	private float freezeUpdateTimer;
	/// <summary>
	/// Set to CooloffVideosTime after each video reward. ShowAd refuses videos while it is
	/// positive.
	/// </summary>
	private float cooloffVideosTimer;
	
	private ShowOptions afterUnityVideoAd;
	private ShowOptions afterUnityRewardedAd;
	
	private InterstitialAd mobStatic;
	private InterstitialAd mobVideo;
	private RewardBasedVideoAd mobRewarded;
	
	
	
	public enum AdsNetwork
	{
		UnityAds,
		AdMob
	}
	
	
	/// <summary>
	/// Countdown for one ad type on one network. A positive Timer counts down and fires once when
	/// it crosses zero, then stays idle until SetToTryAgain arms it again.
	/// </summary>
	private sealed class AdCacheAttempt
	{
		public AdType TypeAd;
		public AdsNetwork AdsNetwork;
		public float Timer;
		
		public int TimeIndex;
		
		public AdCacheAttempt(AdType typeAd, AdsNetwork network, float initialTime)
		{
			TypeAd = typeAd;
			AdsNetwork = network;
			Timer = initialTime;
		}
		
		/// <summary>
		/// A positive resetTime is used as the delay. 0 restarts the backoff, and a negative value
		/// continues it. From TimeIndex 0, repeated failures wait 0.1, 5.1, 10.1, 15.1, 20.1 and
		/// 25.1 s, then 30.1 s every time, since TimeIndex stops at 6.
		/// </summary>
		public void SetToTryAgain(float resetTime = -1)
		{
			if (resetTime > 0)
			{
				Timer = resetTime;
			}
			else
			{
				if (resetTime == 0)
				{
					TimeIndex = 0;
				}
				
				Timer = 0.1f + TimeIndex * 5;
				
				if (TimeIndex < 6)
				{
					// try again after a few seconds but increase next time
					TimeIndex ++;
				}
			}
		}
		
		/// <summary>
		/// Returns true only on the single call where the timer crosses zero. Idle timers at or
		/// below zero always return false.
		/// </summary>
		public bool CanTryNow(float dt)
		{
			if (Timer > 0.0f)
			{
				Timer -= dt;
				
				if (Timer <= 0.0f)
				{
					// time to try again!
					return true;
				}
			}
			
			return false;
		}
	}
	

	
	// public
	[Space(8)]
	public string UnityAdsAndroidId = string.Empty;
	public string UnityAdsIOSId = string.Empty;
	
	[Space(3)]
	public string AdMobAndroidAppId = string.Empty;
	public string AdMobAndroidStaticId = string.Empty;
	public string AdMobAndroidVideoId = string.Empty;
	public string AdMobAndroidRewardedId = string.Empty;
	
	[Space(3)]
	public string AdMobIOSAppId = string.Empty;
	public string AdMobIOSStaticId = string.Empty;
	public string AdMobIOSVideoId = string.Empty;
	public string AdMobIOSRewardedId = string.Empty;
	
	public bool RefreshCacheAds = true;
		
	public float BackupCacheTime = 50.0f;
	public float FreezeUpdateTime = 3.0f;
	public float CooloffVideosTime = 40.0f;
	
	[Space(8)]
	public bool UseAdMobSampleAds;
	[Space(8)]
	public AdsNetwork StartingAdsNetwork;
	
	
	public void OneTimeInit(UIManager manager, string prevVersion)
	{
		this.manager = manager;
		missionMng = manager.MissionsMng;
		
		// When ResetFunds is set, the default funds overwrite the saved values. Otherwise the
		// saved ones are loaded and kept.
		bool useSavedVal = !missionMng.ResetFunds;
		
		int w = SaveVal(missionMng.DefaultStartFunds, ValCurentaKey, useSavedVal);
		int tw = SaveVal(missionMng.DefaultStartFunds, ValTotalaKey, useSavedVal);
		int pm = SaveVal(0, ValCumparataKey, useSavedVal);
		
		// Without saved values, the in-memory pack fields are written over the stored ones.
		SaveLoadPackAds(useSavedVal);
		
		// An empty previous version counts as a first run, which enables regular ads.
		if (!String.IsNullOrEmpty(prevVersion))
		{
			// Load
			CanShowRegularAds = PlayerPrefs.GetInt(RegularAdsKey, 0) > 0;
		}
		else
		{
			// First time
			CanShowRegularAds = true;
		}
		
		missionMng.ResetInitialW(w, tw, pm);
		
		// A true inspector flag wins; otherwise the flag saved under SampleAdsKey decides.
		if (!UseAdMobSampleAds)
		{
			UseAdMobSampleAds = PlayerPrefs.GetInt(SampleAdsKey, 0) > 0;
		}
		
		crtAdsNetwork = (int)StartingAdsNetwork;
		
		InitUnityAds();
		InitAdMob();
		
		// With no saved consent, SetGDPRConsent is not called here. cacheAttempts then stays null
		// and TryCacheAds does nothing until it is called.
		int consent = PlayerPrefs.GetInt(GDPRConsentKey, 0);
		if (consent > 0)
		{
			SetGDPRConsent(consent);
		}
	}
	
	private void InitUnityAds()
	{
		// The SDK is only initialized off desktop and where supported. The ShowOptions below are
		// built either way, so the result callbacks are always wired.
		if (!Useful.IsDesktopApp && Advertisement.isSupported)
		{
			string appId = null;
			
			appId = UnityAdsAndroidId;
			
			Advertisement.Initialize(appId);
		}
		
		
		afterUnityVideoAd = new ShowOptions();
		afterUnityVideoAd.resultCallback = OnVideoUnityAd;
		
		afterUnityRewardedAd = new ShowOptions();
		afterUnityRewardedAd.resultCallback = OnRewardedUnityAd;
	}
	
	private void InitAdMob()
	{
		string appId = AdMobAndroidAppId;
		
		MobileAds.Initialize(appId);
			
		// The rewarded object is a shared instance, so its handlers are attached once here. The
		// interstitials get new handlers on each request instead.
		mobRewarded = RewardBasedVideoAd.Instance;
		if (mobRewarded != null)
		{
			mobRewarded.OnAdLoaded += OnCacheRewardedMob;
			mobRewarded.OnAdFailedToLoad += OnFailLoadRewardedMob;
			mobRewarded.OnAdOpening += OnOpeningRewardedMob;
			mobRewarded.OnAdRewarded += OnCompleteRewardedMob;
			mobRewarded.OnAdClosed += OnClosedRewardedMob;
		}

		// These overwrite the Android unit id fields, which the Request methods read.
		if (UseAdMobSampleAds)
		{
			// Sample Unit IDs
			AdMobAndroidStaticId = "ca-app-pub-3940256099942544/1033173712";
			AdMobAndroidVideoId = "ca-app-pub-3940256099942544/8691691433";
			AdMobAndroidRewardedId = "ca-app-pub-3940256099942544/5224354917";
		}
	}
	
	public void SetGDPRConsent(int gdprConsent)
	{
		// A negative value keeps the current consent, or sets 3 if none was given. With
		// GDPRConsent 2, passing -1 keeps 2; with GDPRConsent 0 it becomes 3.
		if (gdprConsent < 0)
		{
			int consentVal = GDPRConsent;
			
			// Full consent by default if it wasn't given
			gdprConsent = (consentVal > 0 ? consentVal : 3);
		}
		
		GDPRConsent = gdprConsent;
		
		PlayerPrefs.SetInt(GDPRConsentKey, gdprConsent);
		
		MetaData gdprData = new MetaData("gdpr");
		// Unity Ads gets "true" only for full consent. Partial consent is sent as "false".
		gdprData.Set("consent", (gdprConsent == 3 ? "true" : "false"));
		Advertisement.SetMetaData(gdprData);
		
		if (gdprConsent == 3)
		{
			manager.LogAdsNetworkEvent("GDPR FULL CONSENT");
		}
		else
		{
			manager.LogAdsNetworkEvent(gdprConsent == 2 ? "GDPR PARTIAL CONSENT" : "GDPR NO CONSENT");
		}

		manager.SetAdsNetworkError(GDPRWarning);
			
		// reset
		if (cacheAttempts == null) // problem, because it can be called before AdMob is fully initialized
		{
			// The start delays are staggered: static after 3 s, rewarded after 4.5 s, video after
			// 9 s. Video stays disabled unless a pack or regular ads are active.
			cacheAttempts = new AdCacheAttempt[3];
			
			float startTimeCacheStatic = 3.0f;
			float startTimeCacheVideo = 9.0f;
			float startTimeCacheRewarded = 4.5f;
			
			cacheAttempts[0] = new AdCacheAttempt(AdType.Static, AdsNetwork.AdMob, startTimeCacheStatic);
			cacheAttempts[1] = new AdCacheAttempt(AdType.Video, AdsNetwork.AdMob, (MustShowPackAds || CanShowRegularAds) ? startTimeCacheVideo : DisabledTime);
			cacheAttempts[2] = new AdCacheAttempt(AdType.Rewarded, AdsNetwork.AdMob, startTimeCacheRewarded);
		}
	}

	
	private void Update()
	{
		// The cooloff loses at most one second per frame, so one long frame, such as after an ad
		// overlay, cannot clear it at once.
		float dt = Useful.RealDT;
		
		if (cooloffVideosTimer > 0.0f)
		{
			cooloffVideosTimer -= Mathf.Min(dt, 1.0f);
		}
		
		// Freeze?
		if (freezeUpdateTimer > 0.0f)
		{
			freezeUpdateTimer -= dt;
		}
		else
		{
			// A pending reward is paid before a queued ad is shown. Both wait until the freeze
			// ends.
			if (toRewardAd != AdType.None)
			{
				ReceiveRewardAfter(toRewardAd);
				toRewardAd = AdType.None;
			}
			
			// A frame that shows a queued ad skips caching, and its retry timers do not tick.
			if (toShowAd != AdType.None)
			{
				ShowAd(toShowAd);
				toShowAd = AdType.None;
			}
			else if (RefreshCacheAds)
			{
				// Try caching
				TryCacheAds(dt);
			}
		}
	}
	
	
	/// <summary>
	/// Pays the wings for a finished ad and reports them to the UI manager. Pack videos pay 0,
	/// since PrepareAdsPack credited the whole pack up front.
	/// </summary>
	private void ReceiveRewardAfter(AdType adType)
	{
		int numWings;
		
		if (adType == AdType.Video)
		{
			// The cooloff starts after every video, both pack and regular.
			cooloffVideosTimer = CooloffVideosTime;
				
			if (selPackCrtNumAds > 0)
			{
				selPackCrtNumAds --;
					
				// at the end, clear total to distinguish from the regular missions
				if (!MustShowPackAds)
				{
					selPackNumWings = 0;
					selPackTotalNumAds = 0;
				}
					
				SaveLoadPackAds();
			
				numWings = 0;  // reward for video already received
			}
			else
			{
				numWings = AdsSystem.RegularNumWings;
			}
		}
		else if (adType == AdType.Rewarded)
		{
			numWings = RewardedAdsNumWings;
		}
		else
		{
			numWings = StaticAdsNumWings;
		}
		
		missionMng.AddW(numWings);
		manager.AfterAdShown(adType, numWings);
	}

	
	/// <summary>
	/// Only AdMob entries are handled. An ad is requested when its timer fires and nothing is
	/// loaded. A fired entry whose ad is already loaded stays idle until an opening or closed
	/// callback arms it again.
	/// </summary>
	private void TryCacheAds(float dt)
	{
		if (cacheAttempts == null) return;   // GdprConsent is handling this 
		
		if (GDPRConsent <= 1) return;
		
		// prevent crashing
		try
		{
			foreach (AdCacheAttempt cacheAttempt in cacheAttempts)
			{
				if (cacheAttempt.CanTryNow(dt))
				{
					// Time to try again!
					// (this ignores which network is more 'in depth')
					
					if (cacheAttempt.AdsNetwork == AdsNetwork.AdMob)
					{
						if (cacheAttempt.TypeAd == AdType.Static)
						{
							if (!HasMobStaticAd)
							{
								RequestStaticMob();
							}
						}
						else if (cacheAttempt.TypeAd == AdType.Video)
						{
							if (!HasMobVideoAd)
							{
								RequestVideoMob();
							}
						}
						else if (cacheAttempt.TypeAd == AdType.Rewarded)
						{
							if (!HasMobRewardedAd)
							{
								RequestRewardedMob();
							}
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			manager.LogAdsNetworkEvent(String.Format("! - Caching Exception: {0} -", e.Message));
		}
	}
	
	/// <summary>
	/// Array.Find returns null when no entry matches and throws on a null array, so cacheAttempts
	/// must already exist.
	/// </summary>
	private AdCacheAttempt FindCacheAttempt(AdType adType, AdsNetwork network)
	{
		return Array.Find(cacheAttempts, ca => ca.TypeAd == adType && ca.AdsNetwork == network);
	}
	
	private void SetCacheAttemptToTryAgain(AdType adType, AdsNetwork network, float resetTime = -1)
	{
		AdCacheAttempt cacheAttempt = FindCacheAttempt(adType, network);
		
		if (cacheAttempt != null)
		{
			cacheAttempt.SetToTryAgain(resetTime);
		}
	}
	
	
	/// <summary>
	/// Tries the current network first and then the other, at most once each, and returns true if
	/// one showed the ad. On failure it builds an error message and reports it to the UI manager.
	/// </summary>
	public bool ShowAd(AdType adType)
	{
		if (adType == AdType.Video)
		{
			// Video?
			if (!CanShowRegularAds && !MustShowPackAds)
			{
				// Video requires a pack of ads
				if ( (toShowAd != adType) )
				{
					return false;
				}
			}
			
			if (cooloffVideosTimer > 0.0f)
			{
				return false;
			}
		}
		
		errorText = null;
		int testedNetworks = 0;
		
		// Setting testedNetworks to 100 on success ends the loop after the increment below.
		while (testedNetworks < 2)
		{
			if (crtAdsNetwork == (int)AdsNetwork.UnityAds)
			{
				// UNITY ADS
				if (!Advertisement.isInitialized)
				{
					// An error from an earlier network is kept. If AdMob reported "video" and
					// Unity Ads is not initialized, the message stays about video.
					if (errorText == null)
					{
						errorText = ErrorSystemNotReady;
					}
				}
				else if (adType == AdType.Video)
				{
					if (Advertisement.IsReady(ZoneUnityVideoAd))
					{
						manager.LogAdsNetworkEvent("Showing Unity Video Ad");
						Advertisement.Show(ZoneUnityVideoAd, afterUnityVideoAd);
						
						errorText = null;
						testedNetworks = 100;
					}
					else
					{
						errorText = "video";
					}
				}
				else if (adType == AdType.Rewarded)
				{
					if (Advertisement.IsReady(ZoneUnityRewardedAd))
					{
						manager.LogAdsNetworkEvent("Showing Unity Rewarded Ad");
						Advertisement.Show(ZoneUnityRewardedAd, afterUnityRewardedAd);
						
						errorText = null;
						testedNetworks = 100;
					}
					else
					{
						errorText = "rewarded video";
					}
				}
			
			}
			else if (crtAdsNetwork == (int)AdsNetwork.AdMob)
			{
				// ADMOB
				if (adType == AdType.Static)
				{
					if (HasMobStaticAd)
					{	
						manager.LogAdsNetworkEvent("Showing AdMob Static Ad");
						mobStatic.Show();
						
						errorText = null;
						testedNetworks = 100;
					}
					else
					{
						errorText = "static";
					}
				}
				else if (adType == AdType.Rewarded)
				{
					if (HasMobRewardedAd)
					{	
						manager.LogAdsNetworkEvent("Showing AdMob Rewarded Ad");
						mobRewarded.Show();
						
						errorText = null;
						testedNetworks = 100;
					}
					else
					{
						errorText = "rewarded video";
					}
				}
				else  // video
				{
					if (HasMobVideoAd)
					{	
						manager.LogAdsNetworkEvent("Showing AdMob Video Ad");
						mobVideo.Show();
						
						errorText = null;
						testedNetworks = 100;
					}
					else
					{
						errorText = "video";
					}
				}
			}
			
			testedNetworks ++;
			// Example: crtAdsNetwork is AdMob and no rewarded ad is loaded, so errorText becomes
			// "rewarded video". Unity Ads then shows one and clears it, and the index moves back
			// to AdMob for the next call.
			crtAdsNetwork = (crtAdsNetwork + 1) % 2;  // 2 = number of networks already existent! 
		}
		
		// Except for the not-ready text, errorText holds a plain ad kind that is inserted twice
		// into the message.
		if (errorText != null)
		{
			if (errorText == ErrorSystemNotReady)
			{
				errorText = ErrorSystemNotReady;
				manager.LogAdsNetworkEvent("! - Ads System Not Initialized -");
			}
			else
			{
				errorText = string.Format("Could not show {0} ad!\n\nIt's possible that there are no more {0} ads available in your region at this time. Please try later.", errorText);
			}
			
			manager.SetAdsNetworkError(errorText);
			return false;
		}
	
		manager.SetAdsNetworkError(null);
		return true;
	}
	
	/// <summary>
	/// Returns 0 to 1 as the video cooloff runs out. With CooloffVideosTime 40 and 10 s left,
	/// InverseLerp gives 0.75. It is capped at 0.8 while neither network has a video ready.
	/// </summary>
	public float CheckVideoCachingProgress()
	{
		float toRet = Mathf.InverseLerp(CooloffVideosTime, 0.0f, cooloffVideosTimer);
		
		if (!HasMobVideoAd && !Advertisement.IsReady(ZoneUnityVideoAd))
		{
			toRet = Mathf.Min(toRet, 0.8f);
		}
		
		return toRet;
	}
	
	/// <summary>
	/// Needs at least one ad ready on either network. It credits all numWings at once and saves the
	/// pack.
	/// </summary>
	public bool PrepareAdsPack(int numWings, int numAds)
	{
		if (IsAnyMobAdReady || IsAnyUnityAdReady)
		{
			missionMng.AddW(numWings);
			
			selPackNumWings = numWings;
			selPackCrtNumAds = selPackTotalNumAds = numAds;
					
			SaveLoadPackAds();
			
			// A long video wait, such as DisabledTime or the backup delay, is cut to 0.5 s so the
			// pack's videos start loading.
			if (!HasMobVideoAd)
			{
				AdCacheAttempt cacheAttempt = FindCacheAttempt(AdType.Video, AdsNetwork.AdMob);
				if (cacheAttempt != null && cacheAttempt.Timer > BackupCacheTime)
				{
					cacheAttempt.SetToTryAgain(0.5f);
				}
			}
			
			return true;
		}
		else
		{
			errorText = ErrorSystemNotReady;
			return false;
		}
	}
	
	public void PrepareForRegularAds(bool showRegularAds)
	{
		CanShowRegularAds = showRegularAds;
		
		// Same video timer shortcut as in PrepareAdsPack.
		if (showRegularAds && !HasMobVideoAd)
		{
			AdCacheAttempt cacheAttempt = FindCacheAttempt(AdType.Video, AdsNetwork.AdMob);
			if (cacheAttempt != null && cacheAttempt.Timer > BackupCacheTime)
			{
				cacheAttempt.SetToTryAgain(0.5f);
			}
		}
	}

	
	public void SaveCrtVal(int val)
	{
		SaveVal(val, ValCurentaKey);
	}
	
	public void SaveTotVal(int val)
	{
		SaveVal(val, ValTotalaKey);
	}
	
	public void SavePurVal(int val)
	{
		SaveVal(val, ValCumparataKey);
	}
	
	
	/// <summary>
	/// With atStart, it loads the stored value using val as the default and writes it back.
	/// Otherwise it just stores val. Either way it returns the value written.
	/// </summary>
	private int SaveVal(int val, string key, bool atStart = false)
	{
		if (atStart)
		{
			val = PlayerPrefs.GetInt(key, val);
		}
		
		PlayerPrefs.SetInt(key, val);
		
		return val;
	}
	
	/// <summary>
	/// With load, it reads the three values and writes them back unchanged. Without it, it saves
	/// the current fields.
	/// </summary>
	private void SaveLoadPackAds(bool load = false)
	{
		if (load)
		{
			selPackNumWings 	= PlayerPrefs.GetInt(ValImprumutKey, 0);
			selPackCrtNumAds 	= PlayerPrefs.GetInt(NumRamaseKey, 0);
			selPackTotalNumAds 	= PlayerPrefs.GetInt(NumTotalKey, 0);
		}
		
		PlayerPrefs.SetInt(ValImprumutKey, selPackNumWings);
		PlayerPrefs.SetInt(NumRamaseKey, selPackCrtNumAds);
		PlayerPrefs.SetInt(NumTotalKey, selPackTotalNumAds);
	}


	/// <summary>
	/// Only queues the ad. Update shows it on a later frame once the freeze has ended.
	/// </summary>
	private void OnWatchStaticAd()
	{
		toShowAd = AdType.Static;
		
		Useful.PlayClickButtonSound();
	}
	
	private void OnWatchRewardedAd()
	{
		toShowAd = AdType.Rewarded;
		
		Useful.PlayClickButtonSound();
	}
	
	private void OnWatchVideoAd()
	{
		toShowAd = AdType.Video;
		
		Useful.PlayClickButtonSound();
	}
	
	private void OnToggleRefreshCache(int val)
	{
		// Positive turns caching on. A magnitude above 1 also plays the click sound, so -2 turns
		// caching off with sound and -1 silently.
		bool boolVal = (val > 0);
		
		RefreshCacheAds = boolVal;
		
		manager.LogAdsNetworkEvent( "Refresh Cache " + (boolVal ? "ON" : "OFF"));
		
		if (Mathf.Abs(val) > 1)
		{
			Useful.PlayClickButtonSound();
		}
	}
	
	
	// Unity Ads
	void OnVideoUnityAd(ShowResult result)
	{
		// A skipped video still earns the regular reward.
		if (result == ShowResult.Finished || result == ShowResult.Skipped)
		{
			manager.LogAdsNetworkEvent("Unity Video Ad Shown");
			
			toRewardAd = AdType.Video;
		}
		else if (result == ShowResult.Failed)
		{
			manager.LogAdsNetworkEvent("! - FAIL Show Unity Video Ad -");
		}
	}
	
	void OnRewardedUnityAd(ShowResult result)
	{
		// Unlike the video zone, only Finished earns the reward here.
		if (result == ShowResult.Finished)
		{
			manager.LogAdsNetworkEvent("Unity Rewarded Ad Finished");
			
			toRewardAd = AdType.Rewarded;
		}
		else if (result == ShowResult.Skipped)
		{
			manager.LogAdsNetworkEvent("Unity Rewarded Ad Skipped");
		}
		else if (result == ShowResult.Failed)
		{
			manager.LogAdsNetworkEvent("! - FAIL Show Unity Rewarded Ad -");
		}
	}
	
	
	
	// AdMob
	private AdRequest IssueAdMobRequest(AdType infoAdType)
	{
		manager.LogAdsNetworkEvent("Issuing AdMob Request for " + infoAdType.ToString());
		// The "npa" extra is "1", asking for non-personalized ads, unless consent is full (3).
		return new AdRequest.Builder().AddExtra("npa", (GDPRConsent == 3 ? "0" : "1")).Build();
	}
	
	
	// static (skippable)
	private void RequestStaticMob()
	{
		// The previous interstitial is destroyed and a new one made, since each instance loads
		// only once and the handlers go on the new instance.
		string id = AdMobAndroidStaticId;
		
		if (mobStatic != null)
		{
			mobStatic.Destroy();
		}
		
		mobStatic = new InterstitialAd(id);
		
		mobStatic.OnAdLoaded += OnCacheStaticMob;
		mobStatic.OnAdFailedToLoad += OnFailLoadStaticMob;
		mobStatic.OnAdOpening += OnOpeningStaticMob;
		mobStatic.OnAdClosed += OnClosedStaticMob;
		
		mobStatic.LoadAd(IssueAdMobRequest(AdType.Static));
	}
	
	void OnCacheStaticMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Static Ad Cached");
	}
	
	void OnFailLoadStaticMob(object sender, AdFailedToLoadEventArgs args)
	{
		manager.LogAdsNetworkEvent(String.Format("! - FAIL Load AdMob Static: {0} -", args.Message));
		
		// Continues the backoff, so repeated failures wait longer each time.
		SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.AdMob, -1);
	}
	
	void OnOpeningStaticMob(object sender, EventArgs args)
	{
		// Freezes Update while the ad is up and arms a retry BackupCacheTime seconds away. The
		// closed callback normally replaces it with 0.1 s.
		manager.LogAdsNetworkEvent("AdMob Opening Static Ad");
		
		freezeUpdateTimer = FreezeUpdateTime;
		
		SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.AdMob, BackupCacheTime);
	}
	
	void OnClosedStaticMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Static Ad Closed");
		
		// The reward is paid on close. Restarting the backoff loads the next ad 0.1 s later.
		toRewardAd = AdType.Static;
		SetCacheAttemptToTryAgain(AdType.Static, AdsNetwork.AdMob, 0);
	}
	
	
	// video (skippable)
	private void RequestVideoMob()
	{
		// Same rebuild-per-request pattern as RequestStaticMob.
		string id = AdMobAndroidVideoId;
		
		if (mobVideo != null)
		{
			mobVideo.Destroy();
		}
		
		mobVideo = new InterstitialAd(id);
		
		mobVideo.OnAdLoaded += OnCacheVideoMob;
		mobVideo.OnAdFailedToLoad += OnFailLoadVideoMob;
		mobVideo.OnAdOpening += OnOpeningVideoMob;
		mobVideo.OnAdClosed += OnClosedVideoMob;
		
		mobVideo.LoadAd(IssueAdMobRequest(AdType.Video));
	}
	
	void OnCacheVideoMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Video Ad Cached");
	}
	
	void OnFailLoadVideoMob(object sender, AdFailedToLoadEventArgs args)
	{
		manager.LogAdsNetworkEvent(String.Format("! - FAIL Load AdMob Video: {0} -", args.Message));
		
		SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.AdMob, -1);
	}
	
	void OnOpeningVideoMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Opening Video Ad");
		
		freezeUpdateTimer = FreezeUpdateTime;
		
		SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.AdMob, BackupCacheTime);
	}
	
	void OnClosedVideoMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Video Ad Closed");
		
		// Closing pays the video reward even if the video ended early.
		toRewardAd = AdType.Video;
		SetCacheAttemptToTryAgain(AdType.Video, AdsNetwork.AdMob, 0);
	}
	
	
	// rewarded
	private void RequestRewardedMob()
	{
		// Reuses the shared instance, whose handlers were attached in InitAdMob.
		if (mobRewarded == null) return;
		
		string id = AdMobAndroidRewardedId;
		
		mobRewarded.LoadAd(IssueAdMobRequest(AdType.Rewarded), id);
	}
	
	void OnCacheRewardedMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Rewarded Ad Cached");
	}
	
	void OnFailLoadRewardedMob(object sender, AdFailedToLoadEventArgs args)
	{
		manager.LogAdsNetworkEvent(String.Format("! - FAIL Load AdMob Rewarded: {0} -", args.Message));
		
		SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.AdMob, -1);
	}
	
	void OnOpeningRewardedMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Opening Rewarded Ad");
		
		freezeUpdateTimer = FreezeUpdateTime;
		
		SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.AdMob, BackupCacheTime);
	}
	
	void OnCompleteRewardedMob(object sender, Reward args)
	{
		manager.LogAdsNetworkEvent("AdMob Completed Rewarded Ad");
		
		// The reward is given here on completion. The closed callback only arms the next load.
		toRewardAd = AdType.Rewarded;
	}
	
	void OnClosedRewardedMob(object sender, EventArgs args)
	{
		manager.LogAdsNetworkEvent("AdMob Rewarded Ad Closed");
		
		// Restarts the backoff, so the next rewarded ad is requested 0.1 s later.
		SetCacheAttemptToTryAgain(AdType.Rewarded, AdsNetwork.AdMob, 0);
	}
}
