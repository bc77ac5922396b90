/*
 * Shows one prize's sprite and name; on OK it hides itself, then runs the given callback. Each
 * Show replaces the button's listener, so only the latest callback fires.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Окно выигранного приза перед выходом в меню.
/// </summary>
public class ResultWindow : MonoBehaviour
{
	public Image prizeImage;
	public Text prizeName;
	public Button buttonOk;

	public void Show(int prizeId, TweenCallback callback)
	{
		var prize = PrizeDataStorage.Instance.prizesMap[prizeId];
		prizeImage.sprite = prize.image;
		prizeName.text = prize.itemName;
		gameObject.SetActive(true);

		buttonOk.onClick.RemoveAllListeners();
		buttonOk.onClick.AddListener(() =>
		{
			gameObject.SetActive(false);
			callback();
		});
	}
}
