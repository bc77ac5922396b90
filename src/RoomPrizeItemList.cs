/*
 * One row in the owned-prizes panel, showing the prize icon and how many are owned. Clicking the
 * row reveals its install and sell buttons after the controller hides those on every other row.
 * Install moves the camera to the matching prize object, then either installs the prize or shows
 * the price tag's need-to-buy message. Sell asks for confirmation through the shared
 * ConfirmWindow. A completed install or sale refreshes the prizes and rebuilds the whole panel,
 * which replaces this row.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class RoomPrizeItemList : MonoBehaviour {

	private RoomController roomController;
	private PrizeData prizeData;
	public Button install;
	public Button sell;

	public Text countText;

	public void Init(RoomController pRoomController, PrizeData data) {
		roomController = pRoomController;

		prizeData = data;

		HideButtons();

		//icon
		GetComponent<Image>().sprite = data.image;

		//onclick
		GetComponent<Button>().onClick.RemoveAllListeners();
		GetComponent<Button>().onClick.AddListener(OnClick);

		//install
		install.GetComponentInChildren<Text>(true).text = "РАЗМЕСТИТЬ";

		install.onClick.AddListener(Install);
		sell.onClick.AddListener(SellMessage);

		countText.text = "x" + InventoryStorage.Instance.GetCountOfItem(prizeData.id);
	}



	private void OnClick() {
		roomController.HideAllButtonsOnPrizes();

		ShowButtons();
	}


	private void Install() {
		HideButtons();

		RoomPrizeObject roomPrize = roomController.GetRoomPrizeObjectByID(prizeData.id);

		// The prize is installed only after the camera move finishes, inside its callback.
		if (roomPrize.IsCanInstall()) {
			roomPrize.MoveCameraToNeedObject(delegate {
				InventoryStorage.Instance.InstallPrize(prizeData.id);
				roomController.RefreshPrizes();
				roomController.UpdatePrizesListPanel();

				GooglePlayManager.get().InstallPrize(prizeData.id);
			});
		} else {
			roomPrize.MoveCameraToNeedObject(delegate {
				roomController.priceTag.SetNeedToBuyVisible(true);
			});
		}
	}

	private void SellMessage() {
		HideButtons();

		string message = string.Format("Хотите продать \"{0}\" за {1} руб.?", prizeData.itemName, prizeData.sellPrice);
		roomController.confirmWindow.Init("ПРОДАЖА", message, "Да", "Нет");
		// Sell runs only when the user confirms; nothing is attached to the second button.
		roomController.confirmWindow.SetListeners(Sell, null);
		roomController.confirmWindow.Show();
	}

	private void Sell() {
		UserDataManager.get().moneyBalance += prizeData.sellPrice;
		UserDataManager.get().SaveMoneyBalance();

		InventoryStorage.Instance.SellInventoryItem(prizeData.id);
		roomController.RefreshPrizes();
		roomController.UpdatePrizesListPanel();

		roomController.panelMoney.UpdateMoneyCount();

		GooglePlayManager.get().SellPrize();
	}

	public void ShowButtons() {
		// An installed prize offers only the sell button.
		if (!InventoryStorage.Instance.IsPrizeInstalled(prizeData.id)) {
			install.gameObject.SetActive(true);
		}
		sell.gameObject.SetActive(true);
	}

	public void HideButtons() {
		install.gameObject.SetActive(false);
		sell.gameObject.SetActive(false);
	}

}
