/*
 * Builds a checkable row for each prize in GameController.mapPrizes and keeps the sum of checked
 * prices within the player's points. On OK it stores the checked ids and the state, then hands
 * control back to GameController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Выбор призов после финала: призы по возрастанию цены, отмечать можно, пока хватает очков.
/// </summary>
public class SelectPrizesWindow : MonoBehaviour
{
	public PrizeListItem prizeListItemPrefab;
	public Transform content;
	public Text pointsText;
	public Button buttonOk;

	private List<PrizeListItem> rows = new List<PrizeListItem>();
	private int points;

	public void Show()
	{
		gameObject.SetActive(true);

		// Rows from an earlier Show are destroyed first, so reopening the window never duplicates
		// the list.
		foreach (var row in rows)
		{
			Destroy(row.gameObject);
		}
		rows.Clear();

		points = GameController.Instance.Storage.GetMyPlayerPoints();

		var prizes = new List<PrizeData>(GameController.Instance.mapPrizes.Values);
		prizes.Sort();
		foreach (var prize in prizes)
		{
			var row = Instantiate(prizeListItemPrefab);
			row.transform.SetParent(content, false);
			row.Init(prize);
			row.InitListener((isOn) => UpdateRows());
			rows.Add(row);
		}

		buttonOk.onClick.RemoveAllListeners();
		buttonOk.onClick.AddListener(OnOkClicked);
		UpdateRows();
	}

	private void UpdateRows()
	{
		// Example: with 1000 points and a checked 300 prize, 700 is left. An unchecked 800 prize
		// is then disabled, while a 700 one stays enabled.
		int left = points;
		bool anyChecked = false;
		foreach (var row in rows)
		{
			if (row.IsChecked())
			{
				left -= row.prizeData.pointsPrice;
				anyChecked = true;
			}
		}

		// Неотмеченный приз, на который не хватает очков, выбрать нельзя.
		foreach (var row in rows)
		{
			row.SetInteractable(row.IsChecked() || row.prizeData.pointsPrice <= left);
		}

		pointsText.text = string.Format("Осталось очков: {0}", left);
		buttonOk.interactable = anyChecked;
	}

	private void OnOkClicked()
	{
		var ids = new List<string>();
		foreach (var row in rows)
		{
			if (row.IsChecked())
			{
				ids.Add(row.id.ToString());
			}
		}
		if (ids.Count == 0)
		{
			return;
		}

		var storage = GameController.Instance.Storage;
		// Ids are joined without a trailing comma, e.g. "3,7". The state is saved before
		// StepSuperFinalShowSelectedPrizes runs.
		storage.SaveSelectedPrizes(string.Join(",", ids.ToArray()));
		storage.SaveState(UserDataManager.State.SuperFinalSelect);

		gameObject.SetActive(false);
		GameController.Instance.StepSuperFinalShowSelectedPrizes(true);
	}
}
