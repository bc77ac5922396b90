/*
 * Runs one player's score panel: a score padded to eight digits, a speech bubble that fades in and
 * out with DOTween, a player portrait group, a countdown timer and a pair of choice buttons. Awake
 * caches the child components and hides the bubble, both buttons and the timer. Every other method
 * except SetActive relies on those cached references. Every Ask method relabels the same two
 * buttons. AskKeyOrSymbol, AskSuperGameOrPrizes and AskShowVideo also replace the click listeners,
 * while AskPrizeOrMoney keeps whatever listeners the buttons already have. Say chains a fade-in, a
 * one second hold and HideMessage, so its callback fires about two seconds later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Spriter2UnityDX;
using DG.Tweening;

public class PointsPanel : MonoBehaviour
{
    /// <summary>
    /// SetActive puts one of these two sprites on this object's Image to mark the panel as active
    /// or normal.
    /// </summary>
    public Sprite activeSprite, normalSprite;
    Text textPoints;
    public GameObject bubble;
    public CanvasGroup playerCanvasGroup;
    EntityRenderer[] renderer;
    Text bubbleText;
    CanvasGroup bubbleCanvasGroup;
    /// <summary>
    /// Only indices 0 and 1 are used, in hierarchy order. Button 0 must have at least two Text
    /// children, because the Ask methods write a second label at index 1.
    /// </summary>
    Button[] buttons;
    /// <summary>
    /// ShowTimer fetches this again if it is still null, so it also works when called before Awake
    /// has run.
    /// </summary>
    PlayerTimer playerTimer;
    [HideInInspector]
    public PlayerController playerController;

	void Awake () 
    {
        // Passing true finds components even on inactive children. The first Text in hierarchy
        // order becomes the score label.
        textPoints = GetComponentInChildren<Text>(true);
        bubbleText = bubble.GetComponentInChildren<Text>(true);
        bubbleCanvasGroup = bubble.GetComponentInChildren<CanvasGroup>(true);
        buttons = GetComponentsInChildren<Button>(true);

        // Starting from alpha 0 and inactive means the first Say fades in from fully transparent.
        bubbleCanvasGroup.alpha = 0;
        bubbleCanvasGroup.gameObject.SetActive(false);
        buttons[0].gameObject.SetActive(false);
        buttons[1].gameObject.SetActive(false);

        renderer = playerCanvasGroup.GetComponentsInChildren<EntityRenderer>(true);

        playerTimer = GetComponentInChildren<PlayerTimer>(true);
        playerTimer.gameObject.SetActive(false);
	}

    public void SetActive(bool active)
    {
        GetComponent<Image>().sprite = active ? activeSprite : normalSprite;
    }

    public void SetPoints(int points)
    {
        // Zeros are prepended until the string has eight characters. For example, 1234 gives
        // "1234", four zeros are needed, and the result is "00001234". A number with eight or more
        // digits skips the loop and is shown whole.
        string s = string.Empty + points;
        int countChars = s.Length;
        int countNullsNeed = 8 - countChars;
        for (int i = 0; i < countNullsNeed; i++)
        {
            s = "0" + s;
        }

        textPoints.text = s;
    }

    public void Say(string message, TweenCallback callback = null)
    {
        // Any open choice is hidden so that the bubble shows on its own.
        buttons[0].gameObject.SetActive(false);
        buttons[1].gameObject.SetActive(false);

        bubbleCanvasGroup.gameObject.SetActive(true);
        // The alpha is reset to 0 so that a repeated Say fades in from zero again, even if the
        // bubble was still visible.
        bubbleCanvasGroup.alpha = 0;
        bubbleText.text = message;

        // The steps are a 0.5 s fade-in, then a 1 s hold, then HideMessage's 0.5 s fade-out, and
        // only then the callback.
        bubbleCanvasGroup.DOFade(1f, 0.5f).OnComplete(delegate
        {
            DOVirtual.DelayedCall(1f, () =>
            {
                HideMessage(callback);
            });
        });
    }

    public void HideMessage(TweenCallback callback = null)
    {
        // The bubble is hidden before the callback, which may show it again.
        bubbleCanvasGroup.DOFade(0, 0.5f).OnComplete(delegate
        {
            bubbleCanvasGroup.gameObject.SetActive(false);
            // The callback is optional. The bubble is simply hidden when none is given.
            if(callback != null)
            {
                callback();
            }
        });
    }

    public void SetVisiblePlayer(bool visible, TweenCallback callback = null)
    {
        // Hiding is instant and never invokes the callback. Only the visible branch fades and then
        // calls it.
        if(!visible)
        {
            playerCanvasGroup.gameObject.SetActive(false);
            playerCanvasGroup.alpha = 0;
        }
        else
        {
            playerCanvasGroup.gameObject.SetActive(true);
            // After a hide the alpha is 0, so showing fades the portrait in from transparent over
            // 0.5 s.
            playerCanvasGroup.DOFade(1f, 0.5f).OnComplete(callback);
        }
    }

    public void AskKeyOrSymbol()
    {
        buttons[0].gameObject.SetActive(true);
        buttons[1].gameObject.SetActive(true);

        buttons[0].GetComponentInChildren<Text>().text = "Ключ";
        buttons[1].GetComponentInChildren<Text>().text = "Букву";
        // This clears the secondary label that AskPrizeOrMoney fills with a money amount.
        buttons[0].GetComponentsInChildren<Text>()[1].text = string.Empty;

        buttons[0].onClick.RemoveAllListeners();
        buttons[0].onClick.AddListener(delegate ()
        {
            // Clicks do nothing unless the stored state is KeyOrSymbolSelect. The choice is
            // reported as true for the key button and false for the symbol button.
            if(GameController.Instance.Storage.state.Equals(UserDataManager.State.KeyOrSymbolSelect))
            {
                GameController.Instance.StepCarKeySelectKey();
                GooglePlayManager.get().SendSelectKeyOrSymbol(true);
            }
        });

        buttons[1].onClick.RemoveAllListeners();
        buttons[1].onClick.AddListener(delegate ()
        {
            if (GameController.Instance.Storage.state.Equals(UserDataManager.State.KeyOrSymbolSelect))
            {
                GameController.Instance.StepCarKeySelectSymbol();
                GooglePlayManager.get().SendSelectKeyOrSymbol(false);
            }
        });

        // The game step is advanced only after both listeners have been attached.
        GameController.Instance.StepCarKeyOrSymbol();
    }

    public void AskPrizeOrMoney(int moneyPrize)
    {
        buttons[0].gameObject.SetActive(true);
        buttons[1].gameObject.SetActive(true);

        buttons[0].GetComponentInChildren<Text>().text = "Деньги";
        buttons[1].GetComponentInChildren<Text>().text = "Приз";
        // The secondary label shows the amount followed by a currency suffix; for example, 500
        // becomes "500 руб.".
        buttons[0].GetComponentsInChildren<Text>()[1].text = moneyPrize + " руб.";

        GameController.Instance.StepPrizeOrMoneyChoose();
    }

    public void AskSuperGameOrPrizes()
    {
        buttons[0].gameObject.SetActive(true);
        buttons[1].gameObject.SetActive(true);

        buttons[0].GetComponentInChildren<Text>().text = "Супер-игра";
        buttons[1].GetComponentInChildren<Text>().text = "Призы";
        buttons[0].GetComponentsInChildren<Text>()[1].text = string.Empty;

        buttons[0].onClick.RemoveAllListeners();
        buttons[0].onClick.AddListener(delegate ()
        {
            // The bubble and speech use the local player's panel returned by GameController, not
            // necessarily this panel. StepSuperFinal runs after that bubble has hidden.
            var pointsPanel = GameController.Instance.GetMyPlayerPointsPanel();
            pointsPanel.playerController.SaySuperGame();
            pointsPanel.Say("Cупер-игра!", delegate ()
            {
                GameController.Instance.StepSuperFinal();
            });
        });

        buttons[1].onClick.RemoveAllListeners();
        buttons[1].onClick.AddListener(delegate ()
        {
            GameController.Instance.StepTakePrizes();
        });
    }

    public void AskShowVideo(TweenCallback onYes, TweenCallback onNo)
    {
        // The buttons appear only after the camera has finished moving left.
        GameController.Instance.MoveCameraToLeft(delegate
        {
            buttons[0].gameObject.SetActive(true);
            buttons[1].gameObject.SetActive(true);

            buttons[0].GetComponentInChildren<Text>().text = "Да";
            buttons[1].GetComponentInChildren<Text>().text = "Нет";
            buttons[0].GetComponentsInChildren<Text>()[1].text = string.Empty;

            buttons[0].onClick.RemoveAllListeners();
            buttons[0].onClick.AddListener(delegate ()
            {
                // Each answer first moves the camera back. The player then speaks and the bubble
                // plays, and onYes or onNo fires after the bubble hides.
                GameController.Instance.MoveCameraToBase(delegate ()
                {
                    playerController.SayYes();
                    Say("Да", onYes);
                });
            });

            buttons[1].onClick.RemoveAllListeners();
            buttons[1].onClick.AddListener(delegate ()
            {
                GameController.Instance.MoveCameraToBase(delegate ()
                {
                    playerController.SayNo();
                    Say("Нет", onNo);
                });
            });
        });
    }

    public Button[] GetButtons()
    {
        // Returns the cached array itself, so changes a caller makes to these buttons affect this
        // panel.
        return buttons;
    }

    public void ShowTimer(bool visible, int secondsLeft = -1)
    {
        if(playerTimer == null)
        {
            playerTimer = GetComponentInChildren<PlayerTimer>(true);
        }

        if (visible)
        {
            // secondsLeft is passed only when showing. A call that gives visible without a time
            // passes -1.
            playerTimer.SetTime(secondsLeft);
        }

        // A repeated call with the same visibility stops here, so the buttons below are hidden
        // only when the timer goes from shown to hidden.
        if (playerTimer.gameObject.activeSelf == visible)
        {
            return;
        }

        playerTimer.gameObject.SetActive(visible);

        if(!visible)
        {
            buttons[0].gameObject.SetActive(false);
            buttons[1].gameObject.SetActive(false);
        }
    }

    public void HideButtons()
    {
        buttons[0].gameObject.SetActive(false);
        buttons[1].gameObject.SetActive(false);
    }
}
