/*
 * Shows one row of the prize list: name, price in points, how many the player owns, and a toggle.
 * Callers subscribe to the toggle and can read it, clear it or lock it.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrizeListItem : MonoBehaviour
{
    public int id;
	public Text itemNameText;
	public Text itemPriceText;
	public Text itemCountExistText;
	public Toggle checkBox;

    [HideInInspector]
    public PrizeData prizeData;

    public void Init (PrizeData prizeData)
	{
        this.prizeData = prizeData;
        id = prizeData.id;
		itemNameText.text = prizeData.itemName;
		itemPriceText.text = "" + prizeData.pointsPrice;
		checkBox.isOn = false;

        // An installed prize counts as one more owned copy; for example, two in the inventory plus
        // one installed shows 3.
        int c = InventoryStorage.Instance.GetCountOfItem(id);
		if(InventoryStorage.Instance.IsPrizeInstalled(id))
		{
			c += 1;
		}
        itemCountExistText.text = "" + c;
	}

    public void InitListener(UnityEngine.Events.UnityAction<bool> onCheck)
    {
        // Listeners are added without removing old ones, so calling this twice makes each toggle
        // change run both.
        checkBox.onValueChanged.AddListener(onCheck);
    }

    public bool IsChecked()
    {
        return checkBox.isOn;
    }

    public void UnCheck()
    {
        // If the toggle was on, clearing it also invokes the listeners added through InitListener.
        checkBox.isOn = false;
    }

    public void SetInteractable(bool value)
    {
        checkBox.interactable = value;
    }
}
