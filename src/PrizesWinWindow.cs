using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Окно с выигранными призами: выбранные призы (и Супер-приз после победы в Супер-игре)
/// попадают в инвентарь, кнопка ведет в меню.
/// </summary>
public class PrizesWinWindow : MonoBehaviour
{
	public Text message;
	public Button buttonOk;

	public void Show(bool superFinal)
	{
		var storage = GameController.Instance.Storage;
		string text = "Ваши призы:";

		string ids = storage.selectedPrizes;
		foreach (var id in ids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			text += "\n" + GivePrize(int.Parse(id));
		}
		if (superFinal)
		{
			text += "\nСупер-приз: " + GivePrize(storage.superFinalPrize);
		}
		// призы выданы: продолжить эту игру уже нельзя
		storage.Reset(true);

		message.text = text;
		gameObject.SetActive(true);

		buttonOk.onClick.RemoveAllListeners();
		buttonOk.onClick.AddListener(() =>
		{
			// Призы выданы, игра не продолжается: LoadMenuScene сбросит ее по этому состоянию.
			GameController.Instance.Storage.state = UserDataManager.State.WON_PRIZE_AND_LEAVE;
			GameController.Instance.LoadMenuScene(true);
		});
	}

	private string GivePrize(int prizeId)
	{
		var prize = PrizeDataStorage.Instance.prizesMap[prizeId];
		InventoryStorage.Instance.AddNewInventoryItem(prize.id, true);
		return prize.itemName;
	}
}
