/*
 * A clickable price label. Init writes the price with a ruble suffix and the item name, then shows
 * a red tag when the user's balance, cast to int, is below the price. Clicking runs onBuy if it is
 * set.
 */
using UnityEngine;
using DG.Tweening;

public class PriceTag : MonoBehaviour
{
    [Header("Text Objects")]
    public TextMesh priceText;
    public TextMesh nameText;
    [HideInInspector]
    public TweenCallback onBuy;

    public Sprite spriteTagGreen;
    public Sprite spriteTagRed;

    public void Init(int price, string name)
    {
        priceText.text = price + " руб.";
        nameText.text = name;
        // A balance equal to the price counts as affordable and shows green.
        if ((int)UserDataManager.get().moneyBalance < price)
            GetComponent<SpriteRenderer>().sprite = spriteTagRed;
        else
            GetComponent<SpriteRenderer>().sprite = spriteTagGreen;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    void OnMouseDown()
    {
        if (onBuy != null)
        {
            onBuy();
        }
    }
}
