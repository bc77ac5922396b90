using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PanelMoney : MonoBehaviour
{
    Text[] symbols;
    int[] flashCount;

    // Start is called before the first frame update
    void Awake()
    {
        symbols = GetComponentsInChildren<Text>();

        UpdateMoneyCount();
    }

    public void UpdateMoneyCount()
    {
        for (int i = 0; i < symbols.Length; i++)
        {
            symbols[i].text = "0";
        }

        var money = UserDataManager.get().moneyBalance.ToString();
        var len = money.Length;
        var index = 0;
        // Digits go in reverse, so symbols[0] holds the ones digit; a balance with more digits
        // than symbols shows only its lowest ones.
        for (int i = len - 1; i >= 0 && index < symbols.Length; i--)
        {
            symbols[index].text = money[i] + string.Empty;
            index++;
        }
    }

    public void FlashBalanceText()
    {
        var count = symbols.Length;
        // A fresh array on each call keeps a new flash from reusing counts left by an earlier one.
        flashCount = new int[count];
        for (int i = 0; i < count; i++)
        {
            FlashSymbol(i);
        }
    }

    private void FlashSymbol(int index)
    {
        // Each digit flashes red three times on its own; the counter starts again at zero for the
        // next call.
        flashCount[index]++;
        var target = symbols[index];
        var oldColor = target.color;
        target.DOBlendableColor(Color.red, 0.3f).OnComplete(() => {
            target.DOBlendableColor(oldColor, 0.3f).OnComplete(() => {
                if (flashCount[index] < 3)
                {
                    FlashSymbol(index);
                }
                else
                {
                    flashCount[index] = 0;
                }
            });
        });
    }
}
