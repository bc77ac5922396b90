/*
 * Fills the round-won dialog of ConfirmWindow and offers money for a rewarded video when one is
 * ready. Every Show also counts won rounds in PlayerPrefs and reports the achievement.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Окно выигранного раунда: очки, следующий раунд и деньги за просмотр видео-рекламы.
/// button1 - в меню, button2 - играть следующий раунд.
/// </summary>
public class WinWindow : ConfirmWindow
{
	public Text roundText;
	public Button buttonVideo;

	[HideInInspector]
	public bool wasVideoAd;

	public override void Show()
	{
		Init("Раунд выигран!", string.Empty, "В меню", "Следующий раунд");
		SetVisibleSecondButton(true);
		base.Show();

		PlayerPrefs.SetInt("won_round", PlayerPrefs.GetInt("won_round", 0) + 1);
		PlayerPrefs.Save();
		GooglePlayManager.get().AchievRoundWin();
	}

	public void UpdateRoundInfo(int round)
	{
		roundText.text = string.Format("Впереди: {0}", UserDataManager.get().GetRoundName(round));
	}

	public void InitVideoReward()
	{
		wasVideoAd = false;
		// The offer event is sent whether or not a video is ready. When none is ready, the button
		// stays hidden and no listener is attached.
		bool ready = AppodealManager.Instance.IsRewardedVideoReady();
		AppodealManager.Instance.SendVideoOfferEvent("WinWindow", ready);
		buttonVideo.gameObject.SetActive(ready);
		if (!ready)
		{
			return;
		}

		// The amount is read once here, so the reward matches the sum shown on the button.
		int amount = AppodealManager.Instance.rewardVideoMoneyAmount;
		buttonVideo.GetComponentInChildren<Text>().text = string.Format("+{0} руб. за видео", amount);
		buttonVideo.onClick.RemoveAllListeners();
		buttonVideo.onClick.AddListener(() =>
		{
			// Hiding the button first stops a second press while the video plays. The balance
			// grows only in the success callback, which also caches the next video.
			buttonVideo.gameObject.SetActive(false);
			wasVideoAd = true;
			AppodealManager.Instance.SendVideoAcceptEvent("WinWindow", true);
			AppodealManager.Instance.ShowRewardVideo(() =>
			{
				UserDataManager.get().moneyBalance += amount;
				UserDataManager.get().SaveMoneyBalance();
				GameController.Instance.canvasUI.GetComponentInChildren<PanelMoney>(true).UpdateMoneyCount();

				AppodealManager.Instance.SendVideoSuccessEvent("WinWindow", true);
				AppodealManager.Instance.CacheRewardedVideo();
			}, () =>
			{
				AppodealManager.Instance.SendVideoSuccessEvent("WinWindow", false);
			});
		});
	}
}
