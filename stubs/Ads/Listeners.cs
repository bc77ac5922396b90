// Stand-in for the ad SDK's listener interfaces and user settings (AppodealAds.Unity.Common / .Api), written for this project.
namespace AppodealAds.Unity.Common
{
	public interface IInterstitialAdListener
	{
		void onInterstitialLoaded(bool isPrecache);
		void onInterstitialFailedToLoad();
		void onInterstitialShown();
		void onInterstitialClicked();
		void onInterstitialClosed();
		void onInterstitialExpired();
	}

	public interface IBannerAdListener
	{
		void onBannerLoaded(bool isPrecache);
		void onBannerFailedToLoad();
		void onBannerShown();
		void onBannerClicked();
		void onBannerExpired();
	}

	public interface IRewardedVideoAdListener
	{
		void onRewardedVideoLoaded(bool precache);
		void onRewardedVideoFailedToLoad();
		void onRewardedVideoShown();
		void onRewardedVideoFinished(double amount, string name);
		void onRewardedVideoClosed(bool finished);
		void onRewardedVideoExpired();
	}

	public interface INonSkippableVideoAdListener
	{
		void onNonSkippableVideoLoaded(bool precache);
		void onNonSkippableVideoFailedToLoad();
		void onNonSkippableVideoShown();
		void onNonSkippableVideoFinished();
		void onNonSkippableVideoClosed(bool finished);
		void onNonSkippableVideoExpired();
	}

	public interface IPermissionGrantedListener
	{
		void writeExternalStorageResponse(int result);
		void accessCoarseLocationResponse(int result);
	}
}

namespace AppodealAds.Unity.Api
{
	public class UserSettings
	{
		public enum Gender { MALE, FEMALE }

		/// <summary>
		/// setGender does nothing in this stub, while the SDK's UserSettings passes the gender on
		/// to the native ad SDK.
		/// </summary>
		public void setGender(Gender gender) { }
	}
}
