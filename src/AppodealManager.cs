/*
 * Wraps the Appodeal ad SDK in a lazily created singleton that also holds feature and event flags
 * kept in ObscuredPrefs. The constructor loads the flags from prefs and then overrides the
 * seasonal ones from the device's current date. Init configures the SDK and initializes it, with
 * this object as the banner and interstitial listener, and also as the rewarded and non-skippable
 * video listener when that is enabled. Callers then cache ads, check readiness and show them.
 * Rewarded flows keep success and failure callbacks in fields; the SDK listener methods call each
 * one once and then clear it, running success on the game thread.
 */
using System;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;
using UnityEngine.SceneManagement;
using GooglePlayGames.OurUtils;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine.Events;

public class AppodealManager : IInterstitialAdListener, IBannerAdListener, IRewardedVideoAdListener, IPermissionGrantedListener, INonSkippableVideoAdListener
{

	/// <summary>
	/// Backing field for Instance, created on first access.
	/// </summary>
	private static AppodealManager _instance;
	/// <summary>
	/// Set by the public ShowRewardVideo. Whichever of onRewardedVideoClosed or
	/// onRewardedVideoFinished runs first calls it and clears it, so it fires at most once per
	/// store.
	/// </summary>
	private UnityAction rewardVideoSuccessCallback;
	/// <summary>
	/// Called and cleared by onRewardedVideoFailedToLoad; it may stay null because the parameter
	/// defaults to null.
	/// </summary>
	private UnityAction rewardVideoFailedCallback;
	/// <summary>
	/// Set true whenever ShowInterstitial or ShowRewardVideo triggers an SDK show. Both ad kinds
	/// share it, and it decides which check those methods try first on the next call.
	/// </summary>
	private bool appodealShown;
	string appKey = "YOUR_APPODEAL_APP_KEY";

	/// <summary>
	/// These flags and numbers are read from ObscuredPrefs in the constructor, using the defaults
	/// given there.
	/// </summary>
	public ObscuredBool showAd;
	public ObscuredBool showInterstitial;
	public ObscuredBool showRewardVideoOnPause;
	public ObscuredInt rewardVideoMoneyAmount;

	public ObscuredInt versionServer;

	public ObscuredBool showAdbuddiz;
	public ObscuredBool showAdbuddizInterstitial;
	public ObscuredBool showAdbuddizRewardVideoOnPause;

	public ObscuredBool techWorks;
	public ObscuredBool techWorksFO;
	public ObscuredInt secondsWaitForBots;

	public ObscuredBool helloween;
	public ObscuredInt helloweenPrizeBoxCount;

	/// <summary>
	/// The constructor's date check always overwrites these three, so their stored values never
	/// survive loading.
	/// </summary>
	public ObscuredBool newYear;
	public ObscuredBool newYearMusic;
	public ObscuredBool newYearSnow;

	/// <summary>
	/// The date check can only force this true; otherwise it keeps its stored value.
	/// </summary>
	public ObscuredBool february23;

	/// <summary>
	/// This has no prefs key: it starts false and only the date check in the constructor can set
	/// it.
	/// </summary>
	public ObscuredBool may9;

	/// <summary>
	/// Like may9, this has no prefs key and is set only by the date check.
	/// </summary>
	public ObscuredBool footballCup;

	public ObscuredInt adsRewardWaitMinutes;
	public ObscuredInt adsRewardAmount;

	/// <summary>
	/// Only Instance creates this object, so the prefs reads and date checks run once, on first
	/// access.
	/// </summary>
	AppodealManager()
	{
		showAd = ObscuredPrefs.GetBool("showAd", true);
		showInterstitial = ObscuredPrefs.GetBool("showInterstitial", true);
		showRewardVideoOnPause = ObscuredPrefs.GetBool("showRewardVideoOnPause", true);
		rewardVideoMoneyAmount = ObscuredPrefs.GetInt("rewardVideoMoneyAmount", 3000);

		versionServer = ObscuredPrefs.GetInt("versionServer", 1);

		showAdbuddiz = ObscuredPrefs.GetBool("showAdbuddiz", true);
		showAdbuddizInterstitial = ObscuredPrefs.GetBool("showAdbuddizInterstitial", true);
		showAdbuddizRewardVideoOnPause = ObscuredPrefs.GetBool("showAdbuddizRewardVideoOnPause", true);

		techWorks = ObscuredPrefs.GetBool("techWorks", false);
		techWorksFO = ObscuredPrefs.GetBool("techWorksFO", false);
		secondsWaitForBots = ObscuredPrefs.GetInt("secondsWaitForBots", 0);

		helloween = ObscuredPrefs.GetBool("helloween", false);
		helloweenPrizeBoxCount = ObscuredPrefs.GetInt("helloweenPrizeBoxCount", 1000);

		newYear = ObscuredPrefs.GetBool("newYear", false);
		newYearMusic = ObscuredPrefs.GetBool("newYearMusic", false);
		newYearSnow = ObscuredPrefs.GetBool("newYearSnow", false);

		february23 = ObscuredPrefs.GetBool("february23", false);

		adsRewardWaitMinutes = ObscuredPrefs.GetInt("adsRewardWaitMinutes", 30);
		adsRewardAmount = ObscuredPrefs.GetInt("adsRewardAmount", 5000);

		// For example, day 5 of month 1 takes the Day < 11 branch and turns all three on, while
		// day 11 of month 1 turns them off.
		if(DateTime.Now.Month == 12)
		{
			newYear = newYearMusic = newYearSnow = true;
		}
		else if(DateTime.Now.Month == 1)
		{
			if(DateTime.Now.Day < 11)
			{
				newYear = newYearMusic = newYearSnow = true;
			}
			else
			{
				newYear = newYearMusic = newYearSnow = false;
			}
		}
		else
		{
			newYear = newYearMusic = newYearSnow = false;
		}

		// Covers day 22 through the end of month 2.
		if(DateTime.Now.Month == 2 && DateTime.Now.Day >= 22)
		{
			february23 = true;
		}

		// The range is inclusive: days 8 to 14 of month 5.
		if(DateTime.Now.Month == 5 && DateTime.Now.Day >= 8 && DateTime.Now.Day <= 14)
		{
			may9 = true;
		}

		// && binds tighter than ||, so this holds from day 11 of month 6 through day 15 of month
		// 7. Day 15 of month 7 gives true and day 16 gives false.
		if(DateTime.Now.Month == 6 && DateTime.Now.Day >= 11 || DateTime.Now.Month == 7 && DateTime.Now.Day <= 15)
		{
			footballCup = true;
		}
	}


	public static AppodealManager Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new AppodealManager();
			}
			
			return _instance;
		}
	}

	/// <summary>
	/// Each value goes to the same key the constructor reads, and Save flushes them to storage.
	/// </summary>
	public void SaveSettings()
	{
		ObscuredPrefs.SetBool("showAd", showAd);
		ObscuredPrefs.SetBool("showInterstitial", showInterstitial);
		ObscuredPrefs.SetInt("rewardVideoMoneyAmount", rewardVideoMoneyAmount);

		ObscuredPrefs.SetInt("versionServer", versionServer);

		ObscuredPrefs.SetBool("showAdbuddiz", showAdbuddiz);
		ObscuredPrefs.SetBool("showAdbuddizInterstitial", showAdbuddizInterstitial);
		ObscuredPrefs.SetBool("showAdbuddizRewardVideoOnPause", showAdbuddizRewardVideoOnPause);

		ObscuredPrefs.SetBool("techWorks", techWorks);
		ObscuredPrefs.SetBool("techWorksFO", techWorksFO);
		ObscuredPrefs.SetInt("secondsWaitForBots", secondsWaitForBots);

		ObscuredPrefs.SetBool("helloween", helloween);
		ObscuredPrefs.SetInt("helloweenPrizeBoxCount", helloweenPrizeBoxCount);

		ObscuredPrefs.SetBool("newYear", newYear);
		ObscuredPrefs.SetBool("newYearMusic", newYearMusic);
		ObscuredPrefs.SetBool("newYearSnow", newYearSnow);

		ObscuredPrefs.SetBool("february23", february23);

		ObscuredPrefs.SetInt("adsRewardWaitMinutes", adsRewardWaitMinutes);
		ObscuredPrefs.SetInt("adsRewardAmount", adsRewardAmount);

		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Does nothing when showAd is false; the later cache and show methods also check showAd on
	/// their own.
	/// </summary>
	public void Init()
	{
		if(showAd)
		{
			UserSettings userSettings = new UserSettings();

			bool gender = UserDataManager.get().IsMale();
			userSettings.setGender(gender == true ? UserSettings.Gender.MALE : UserSettings.Gender.FEMALE);

			Appodeal.disableNetwork("facebook");
			Appodeal.disableNetwork("inmobi");
			Appodeal.disableNetwork("ogury");

			Appodeal.muteVideosIfCallsMuted(true);
			Appodeal.setBannerCallbacks(this);
			Appodeal.setInterstitialCallbacks(this);

			Appodeal.disableWriteExternalStoragePermissionCheck();
			Appodeal.disableLocationPermissionCheck();

			// With automatic caching off, ads load only through CacheInterstitial and
			// CacheRewardedVideo.
			Appodeal.setAutoCache(Appodeal.INTERSTITIAL, false);
			Appodeal.setAutoCache(Appodeal.REWARDED_VIDEO, false);
        	Appodeal.setAutoCache(Appodeal.REWARDED_VIDEO, false);

			bool useRewardVideoOnPause = showRewardVideoOnPause;

			// Rewarded and non-skippable callbacks are registered before initialize. Those ad
			// types are requested only when showRewardVideoOnPause is set; otherwise only
			// interstitials are initialized.
			if(useRewardVideoOnPause)
			{
				Appodeal.setNonSkippableVideoCallbacks(this);
				Appodeal.setRewardedVideoCallbacks(this);

				Appodeal.initialize(appKey, Appodeal.INTERSTITIAL | Appodeal.REWARDED_VIDEO | Appodeal.NON_SKIPPABLE_VIDEO);
			}
			else
			{
				Appodeal.initialize(appKey, Appodeal.INTERSTITIAL);
			}

			// Pre-caches a rewarded video when either online manager reports that lost progress
			// can be restored.
			if(OnlineManager.get().IsCanRestoreLoseProgress() || FirebaseOnlineDataManager.get().IsCanRestoreLoseProgress())
			{
				CacheRewardedVideo();
			}
		}
	}

	/// <summary>
	/// Skips the cache request when an interstitial is already loaded, so no second request is
	/// issued.
	/// </summary>
	public void CacheInterstitial()
	{
		if(showAd && !Appodeal.isLoaded(Appodeal.INTERSTITIAL))
		{
			Appodeal.cache(Appodeal.INTERSTITIAL);
		}
	}

	public void CacheRewardedVideo()
	{
		if(showAd && !Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
		{
			Appodeal.cache(Appodeal.REWARDED_VIDEO);
		}
	}

	public void CacheSkippableVideo()
	{
	}



	/// <summary>
	/// When appodealShown is false, a loaded interstitial is tried first; when it is true,
	/// IsReadyToShowAnotherAd is checked first and clears the flag if it passes. With that method
	/// returning false, both branches end up showing a loaded interstitial and setting the flag,
	/// and neither does anything when nothing is loaded.
	/// </summary>
	public void ShowInterstitial()
	{
		if(showAd == true)
		{
			if(!appodealShown)
			{
				if(Appodeal.isLoaded(Appodeal.INTERSTITIAL))
				{
					appodealShown = true;
					Appodeal.show(Appodeal.INTERSTITIAL);
				}
				else if(IsReadyToShowAnotherAd())
				{
					appodealShown = false;
				}
			}
			else
			{
				if(IsReadyToShowAnotherAd())
				{
					appodealShown = false;
				}
				else if(Appodeal.isLoaded(Appodeal.INTERSTITIAL))
				{
					appodealShown = true;
					Appodeal.show(Appodeal.INTERSTITIAL);
				}
			}
		}
	}

	/// <summary>
	/// Returns false, so the fallback branches in ShowInterstitial and IsInterstitialReady are not
	/// taken.
	/// </summary>
	bool IsReadyToShowAnotherAd()
	{
		return false;
	}

	bool IsReadyToShowAnotherRewardAd()
	{
		return false;
	}

	/// <summary>
	/// Shows without checking isLoaded and without storing callbacks. Callbacks stored earlier by
	/// ShowRewardVideo still fire from the listener methods.
	/// </summary>
	public void ShowVideo()
	{
		if(showAd == true)
		{
			Appodeal.show(Appodeal.REWARDED_VIDEO);
		}
	}

	public bool IsVideoReady()
	{
		if(showAd == false)
		{
			return false;
		}

		return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO);
	}

	/// <summary>
	/// Returns false if ads are off or no internet connection is possible; otherwise it reports the
	/// SDK's loaded state.
	/// </summary>
	public bool IsInterstitialReady()
	{
		if(showAd == false)
		{
			return false;
		}

		if(GooglePlayManager.get().IsInternetConnectionPossible() == false)
		{
			return false;
		}

		bool isReady = Appodeal.isLoaded(Appodeal.INTERSTITIAL);
		if(isReady == false && showAdbuddizInterstitial == true)
		{
			isReady = IsReadyToShowAnotherAd();
		}

		return isReady;
	}

	/// <summary>
	/// Stores the callbacks before showing and overwrites any pending pair. If no video is loaded,
	/// nothing is shown and the callbacks stay stored until a later listener event.
	/// </summary>
	public void ShowRewardVideo(UnityAction callbackSuccess, UnityAction callbackFailed = null)
	{
		rewardVideoSuccessCallback = callbackSuccess;
		rewardVideoFailedCallback = callbackFailed;
		ShowRewardVideo();
	}

	/// <summary>
	/// Uses the same branch order as ShowInterstitial: with IsReadyToShowAnotherRewardAd returning
	/// false, it shows a loaded rewarded video and sets appodealShown.
	/// </summary>
	void ShowRewardVideo()
	{
		if(showAd == true)
		{
			if(!appodealShown)
			{
				if(Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
				{
					appodealShown = true;
					Appodeal.show(Appodeal.REWARDED_VIDEO);
				}
				else if(showAdbuddizRewardVideoOnPause == true && IsReadyToShowAnotherRewardAd())
				{
					appodealShown = false;
				}
			}
			else
			{
				if(showAdbuddizRewardVideoOnPause == true && IsReadyToShowAnotherRewardAd())
				{
					appodealShown = false;
				}
				else if(Appodeal.isLoaded(Appodeal.REWARDED_VIDEO))
				{
					appodealShown = true;
					Appodeal.show(Appodeal.REWARDED_VIDEO);
				}
			}
		}
	}

	/// <summary>
	/// Calls the success callback without clearing it, unlike the listener methods.
	/// </summary>
	void DoRewardAdbuddiz()
	{
		if(rewardVideoSuccessCallback != null)
		{
			rewardVideoSuccessCallback();
		}
	}

	/// <summary>
	/// Uses the same gating as IsInterstitialReady, applied to rewarded video.
	/// </summary>
	public bool IsRewardedVideoReady()
	{
		if(showAd == false)
		{
			return false;
		}

		if(GooglePlayManager.get().IsInternetConnectionPossible() == false)
		{
			return false;
		}

		bool isReady = Appodeal.isLoaded(Appodeal.REWARDED_VIDEO);
		if(isReady == false && showAdbuddizRewardVideoOnPause == true)
		{
			isReady = IsReadyToShowAnotherRewardAd();
		}

		return isReady;
	}

	#region IBannerAdListener
	public void onBannerLoaded(bool isPrecache)
	{
	}

	public void onBannerFailedToLoad()
	{
	}

	/// <summary>
	/// Hides the bottom banner whenever it appears in a scene whose name does not contain
	/// "GameScene".
	/// </summary>
	public void onBannerShown()
	{
		if(SceneManager.GetActiveScene().name.Contains("GameScene") == false)
		{
			Appodeal.hide(Appodeal.BANNER_BOTTOM);
			return;
		}
	}

	public void onBannerClicked()
	{
	}

	public void onBannerExpired()
	{
	}

	#endregion <IBannerListener>

	#region IInterstitialAdListener

	public void onInterstitialLoaded(bool isPrecache)
	{
	}

	public void onInterstitialFailedToLoad()
	{
	}

	public void onInterstitialShown()
	{
	}

	public void onInterstitialClicked()
	{
	}

	public void onInterstitialClosed()
	{
	}

	public void onInterstitialExpired()
	{
	}
	#endregion <IInterstitialListener>

	#region INonSkippableVideoAdListener

	public void onSkippableVideoLoaded()
    {
    }

    public void onSkippableVideoFailedToLoad() 
    {
    }

    public void onSkippableVideoShown() 
    {
    }

    public void onSkippableVideoClosed() 
    {
    }

    public void onSkippableVideoFinished() 
    {
    }

	public void onNonSkippableVideoLoaded(bool precache) 
	{
	}

	public void onNonSkippableVideoFailedToLoad() 
	{
	}

	public void onNonSkippableVideoShown() 
	{
	}

	public void onNonSkippableVideoClosed(bool finished) 
	{
	}

	public void onNonSkippableVideoFinished() 
	{
	}

	public void onNonSkippableVideoExpired() 
	{
	}

	#endregion <INonSkippableVideoAdListener>
	#region IRewardedVideoAdListener

	public void onRewardedVideoLoaded(bool precache)
	{
		// Called when rewarded video loaded
	}

	/// <summary>
	/// The failure callback runs directly on the calling thread, not through RunOnGameThread, and
	/// only it is cleared; any stored success callback remains.
	/// </summary>
	public void onRewardedVideoFailedToLoad()
	{
		// Called when rewarded video failed to load

		if(rewardVideoFailedCallback != null)
		{
			rewardVideoFailedCallback();
			rewardVideoFailedCallback = null;
		}
	}

	public void onRewardedVideoShown()
	{
		// Called when rewarded video is shown
	}

	/// <summary>
	/// Success fires whether or not the video finished. The outer null check avoids posting an
	/// empty action. The inner check runs on the game thread, so if Finished and then Closed both
	/// arrive, the first call clears the callback and the second finds it null.
	/// </summary>
	public void onRewardedVideoClosed(bool finished)
	{
		if (rewardVideoSuccessCallback != null)
		{
			PlayGamesHelperObject.RunOnGameThread(new Action(() =>
			{
			    if (rewardVideoSuccessCallback != null)
			    {
					rewardVideoSuccessCallback();
					rewardVideoSuccessCallback = null;
			    }
			}));
		}

		// Called when rewarded video is closed
	}

	/// <summary>
	/// Uses the same pattern as onRewardedVideoClosed; amount and name are not used.
	/// </summary>
	public void onRewardedVideoFinished(double amount, string name)
	{
		if (rewardVideoSuccessCallback != null)
		{
			PlayGamesHelperObject.RunOnGameThread(new Action(() =>
			{
			    if (rewardVideoSuccessCallback != null)
			    {
					rewardVideoSuccessCallback();
					rewardVideoSuccessCallback = null;
			    }
			}));
		}
		// Called when rewarded video is finished
	}

	public void onRewardedVideoExpired()
	{
		// Called when rewarded video is expired
	}
	#endregion <IRewardedVideoListener>

	#region IPermissionGrantedListener

	public void writeExternalStorageResponse(int result)
	{
	}

	public void accessCoarseLocationResponse(int result)
	{
	}

	public void SendVideoOfferEvent(string place, bool ready)
	{
	}

	public void SendVideoAcceptEvent(string place, bool accept)
	{
	}

	public void SendVideoSuccessEvent(string place, bool success)
	{
	}

	public void SendGameStartEvent(string mode, int category)
	{
	}

	public void SendOnlineGameSuccessEvent(int category, bool success)
	{
	}
	#endregion <IPermissionGrantedListener>
}
