// Stand-in for the ad SDK's entry point (AppodealAds.Unity.Api.Appodeal), written for this project: cache loads an ad 0.5 s of game time later, show plays it at once through the listeners.
using System;
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
	public static class Appodeal
	{
		public const int INTERSTITIAL = 1;
		public const int BANNER_BOTTOM = 2;
		public const int REWARDED_VIDEO = 4;
		public const int NON_SKIPPABLE_VIDEO = 8;
		static readonly int[] adTypes = { INTERSTITIAL, REWARDED_VIDEO, NON_SKIPPABLE_VIDEO };
		const float LoadSeconds = 0.5f;

		static IInterstitialAdListener interstitialListener;
		static IRewardedVideoAdListener rewardedListener;
		static INonSkippableVideoAdListener nonSkippableListener;
		static readonly HashSet<int> loaded = new HashSet<int>();
		static readonly HashSet<int> manualCache = new HashSet<int>();
		static readonly Dictionary<int, float> loading = new Dictionary<int, float>();
		static bool hooked;

		/// <summary>
		/// Does nothing here, while the SDK stops loading ads from the named network.
		/// </summary>
		public static void disableNetwork(string network) { }
		public static void muteVideosIfCallsMuted(bool value) { }
		public static void disableWriteExternalStoragePermissionCheck() { }
		public static void disableLocationPermissionCheck() { }
		/// <summary>
		/// The listener is dropped, so no banner callbacks ever come, unlike in the SDK.
		/// </summary>
		public static void setBannerCallbacks(IBannerAdListener listener) { }
		public static void setInterstitialCallbacks(IInterstitialAdListener listener) { interstitialListener = listener; }
		public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { rewardedListener = listener; }
		public static void setNonSkippableVideoCallbacks(INonSkippableVideoAdListener listener) { nonSkippableListener = listener; }

		public static void setAutoCache(int adTypes, bool autoCache)
		{
			foreach (int t in Appodeal.adTypes)
			{
				if ((adTypes & t) == t)
				{
					if (autoCache) manualCache.Remove(t); else manualCache.Add(t);
				}
			}
		}

		public static void initialize(string appKey, int adTypes)
		{
			foreach (int t in Appodeal.adTypes)
			{
				if ((adTypes & t) == t && !manualCache.Contains(t)) cache(t);
			}
		}

		public static void cache(int adTypes)
		{
			if (!hooked)
			{
				hooked = true;
				EngineLoop.FrameUpdate += Tick;
			}
			foreach (int t in Appodeal.adTypes)
			{
				if ((adTypes & t) == t && !loaded.Contains(t) && !loading.ContainsKey(t)) loading[t] = LoadSeconds;
			}
		}

		public static bool isLoaded(int adTypes)
		{
			return loaded.Contains(adTypes);
		}

		public static bool show(int adTypes)
		{
			int t = adTypes;
			if (!loaded.Contains(t)) return false;
			loaded.Remove(t);
			if (t == INTERSTITIAL)
			{
				HostSettings.Print("Ad: interstitial shown");
				if (interstitialListener != null)
				{
					interstitialListener.onInterstitialShown();
					interstitialListener.onInterstitialClosed();
				}
			}
			else if (t == REWARDED_VIDEO)
			{
				HostSettings.Print("Ad: rewarded video shown");
				if (rewardedListener != null)
				{
					rewardedListener.onRewardedVideoShown();
					// The reward is fixed at 1 "reward" here; the SDK passes the amount and
					// currency set for the app.
					rewardedListener.onRewardedVideoFinished(1, "reward");
					rewardedListener.onRewardedVideoClosed(true);
				}
			}
			else if (t == NON_SKIPPABLE_VIDEO)
			{
				HostSettings.Print("Ad: video shown");
				if (nonSkippableListener != null)
				{
					nonSkippableListener.onNonSkippableVideoShown();
					nonSkippableListener.onNonSkippableVideoFinished();
					nonSkippableListener.onNonSkippableVideoClosed(true);
				}
			}
			if (!manualCache.Contains(t)) cache(t);
			return true;
		}

		/// <summary>
		/// Does nothing here; the SDK hides the shown banner.
		/// </summary>
		public static void hide(int adTypes) { }

		// an ad in loading is ready after LoadSeconds; with no network it fails to load instead
		static void Tick()
		{
			if (loading.Count == 0) return;
			foreach (int t in new List<int>(loading.Keys))
			{
				float left = loading[t] - Time.unscaledDeltaTime;
				if (left > 0f)
				{
					loading[t] = left;
					continue;
				}
				loading.Remove(t);
				bool ok = !HostSettings.Offline;
				if (ok) loaded.Add(t);
				if (t == INTERSTITIAL && interstitialListener != null)
				{
					if (ok) interstitialListener.onInterstitialLoaded(false); else interstitialListener.onInterstitialFailedToLoad();
				}
				else if (t == REWARDED_VIDEO && rewardedListener != null)
				{
					if (ok) rewardedListener.onRewardedVideoLoaded(false); else rewardedListener.onRewardedVideoFailedToLoad();
				}
				else if (t == NON_SKIPPABLE_VIDEO && nonSkippableListener != null)
				{
					if (ok) nonSkippableListener.onNonSkippableVideoLoaded(false); else nonSkippableListener.onNonSkippableVideoFailedToLoad();
				}
			}
		}
	}
}
