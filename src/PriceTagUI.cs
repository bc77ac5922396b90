/*
 * A clickable price label. Init fills the price and name texts, Show and Hide switch them on and
 * off, and a click on the Button runs onBuy, which callers replace for each object. Show does
 * nothing until a caller sets inited, so a tag never appears before it has been filled.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class PriceTagUI : MonoBehaviour {

	[Header("Text Objects")]
	public Text priceText;
	public Text nameText;

	public Image needToBuyMessage;

	[HideInInspector] public TweenCallback onBuy;
	[HideInInspector] public bool inited;

	private void Start() {
		SetNeedToBuyVisible(false);

		// The listener reads onBuy at click time, so assigning a new onBuy later takes effect
		// without registering the listener again.
		GetComponent<Button>().onClick.AddListener(delegate {
			if (onBuy != null) {
				onBuy();
			}
		});
	}

	public void Init(int price, string name) {
		priceText.text = price + " руб.";
		nameText.text = name;
		// Red means the current balance cannot cover the price and green means it can. For
		// example, a balance of 90 against a price of 100 gives red.
		if (UserDataManager.get().moneyBalance < price) {
			priceText.color = Color.red;
		} else {
			priceText.color = Color.green;
		}
	}

	public void Init(string description, string name) {
		priceText.text = description;
		nameText.text = name;
		priceText.color = Color.green;
	}

	public void Show() {
		if (inited) {
			GetComponent<Button>().interactable = true;
			gameObject.SetActive(true);
			priceText.gameObject.SetActive(true);
			nameText.gameObject.SetActive(true);
		}
	}

	public void Hide() {
		if (priceText.gameObject.activeSelf) {
			GetComponent<Button>().interactable = false;
			priceText.gameObject.SetActive(false);
			nameText.gameObject.SetActive(false);
			SetNeedToBuyVisible(false);
		}
	}

	public void SetNeedToBuyVisible(bool visible) {
		needToBuyMessage.gameObject.SetActive(visible);
	}


}
