/*
 * Runs the prize box shown after a prize choice. Its two buttons route a money-or-prize choice to
 * GameController, and in online mode they also report it. GivePrize credits the item only on the
 * local player's turn, clears and saves the stored prize data, lifts the lid and fades it out.
 * ShowPrizeImage then scales and raises the prize picture, has the leader announce it, fades it
 * out, moves lid and picture back and calls Hide. Hide closes the parent Podnos and then either
 * leaves the game or lets the active player go. Start must run first, because it measures the
 * distances that these animations use.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PrizeBox : MonoBehaviour
{
    public RectTransform boxTop, boxFront;
    public RectTransform panelMoneyAmount;
    public Button buttonMoney, buttonPrize;
    public Image prizeImage;
    /// <summary>
    /// These are measured once in Start. The lid travels three lid heights, and the prize picture
    /// rises 1.25 front heights.
    /// </summary>
    float distForBoxTop, boxHeight;

    void Start()
    {
        distForBoxTop = boxTop.rect.height * 3;
        boxHeight = boxFront.rect.height;
        prizeImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// The old listeners are replaced. Each click is ignored unless it is the local player's turn.
    /// </summary>
    public void InitButtons(Button button1, Button button2)
    {
        buttonMoney = button1;
        buttonPrize = button2;

        buttonMoney.onClick.RemoveAllListeners();
        buttonMoney.onClick.AddListener(delegate ()
        {
            if (GameController.Instance.IsMyTurn())
            {
                Money();
            }
        });
        buttonPrize.onClick.RemoveAllListeners();
        buttonPrize.onClick.AddListener(delegate ()
        {
            if (GameController.Instance.IsMyTurn())
            {
                Prize();
            }
        });

        prizeImage.gameObject.SetActive(false);
    }

    public void Money()
    {
        // This returns early when GameController does not allow a choice. Otherwise it advances
        // the game and, in online mode, sends false for money.
        if (!GameController.Instance.IsCanSelectPrizeOrMoney())
        {
            return;
        }
        GameController.Instance.StepPrizePlayerChooseMoney();

        if (UserDataManager.get().IsOnlineMode())
        {
            GooglePlayManager.get().SendSectorPrizeSelect(false);
        }
    }

    public void Prize()
    {
        // This uses the same guard as Money, but sends true because the prize was chosen.
        if (!GameController.Instance.IsCanSelectPrizeOrMoney())
        {
            return;
        }
        GameController.Instance.StepPrizePlayerChoosePrize();

        if (UserDataManager.get().IsOnlineMode())
        {
            GooglePlayManager.get().SendSectorPrizeSelect(true);
        }
    }

    /// <summary>
    /// Выдача приза игроку и его отображение
    /// </summary>
    public void GivePrize(PrizeData prize)
    {
        // Inventory and prizeWonId change only on the local player's turn. The stored prize data
        // is cleared and the animation runs in either case.
        bool giveToMainPlayer = true;
        // The item goes to the local inventory only when it is the local player's turn; otherwise
        // only the animation is shown.
        if(!GameController.Instance.IsMyTurn())
        {
            giveToMainPlayer = false;
        }

        if(giveToMainPlayer)
        {
            // With the helloween flag set and a negative prize id, an avatar element is added. Its
            // id is the stored prizeItemId negated, so -7 gives element 7. The box-open marker is
            // then set to -1 and saved.
            if(AppodealManager.Instance.helloween && prize.id < 0)
            {
                //если приз со знаком "-", то это аватар
                var avatarElementID = -(int)GameController.Instance.Storage.prizeItemId;
                InventoryStorage.Instance.AddNewAvatarElement(avatarElementID);
                UserDataManager.get().helloweenPrizeBoxOpen = -1;
                UserDataManager.get().SaveHelloweenPrizeBoxOpen();
            }
            else
            {
                InventoryStorage.Instance.AddNewInventoryItem(prize.id, true);
            }
            
            GameController.Instance.prizeWonId = prize.id;
        }

        // Stored prize data is cleared and saved before any animation starts.
        GameController.Instance.Storage.ResetPrizeData();
        GameController.Instance.Storage.Save();

        // The lid rises over 1 s, then fades over 1 s, and only then is the prize picture shown.
        boxTop.DOLocalMoveY(boxTop.localPosition.y + distForBoxTop, 1f).OnComplete(delegate
        {
            boxTop.GetComponent<CanvasGroup>().DOFade(0, 1f).OnComplete(delegate
            {
                ShowPrizeImage(prize);
            });
        });
    }

    private void ShowPrizeImage(PrizeData prize)
    {
        prizeImage.gameObject.SetActive(true);
        prizeImage.sprite = prize.image;
        string prizeName = prize.itemName;
        // Native size comes first, so the scale below is computed from the sprite's own pixel
        // size.
        prizeImage.SetNativeSize();

        RectTransform imageTransform = prizeImage.rectTransform;

        //подгоняем картинку приза
        float width = imageTransform.sizeDelta.x, height = imageTransform.sizeDelta.y;
        // A taller-than-wide picture gets a height of 400; otherwise, squares included, the width
        // becomes 300. For example, 200x500 scales by 0.8 to 160x400, and 600x300 scales by 0.5 to
        // 300x150.
        float scale;

        if (height > width)
        {
            scale = 400f / height;
        }
        else
        {
            scale = 300f / width;
        }
        imageTransform.DOSizeDelta(new Vector2(imageTransform.sizeDelta.x * scale, imageTransform.sizeDelta.y * scale), duration: 1f);

        // The state is set back to RollWheel and saved while the picture is still animating.
        GameController.Instance.Storage.state = UserDataManager.State.RollWheel;
        GameController.Instance.Storage.Save();

        float offset = boxHeight * 1.25f;
        imageTransform.DOLocalMoveY(imageTransform.localPosition.y + offset, 1f).OnComplete(delegate
        {
            var prizeYoursAudiClip = AudioManager.get.leader.prizeYours;
            GameController.Instance.GetLeaderController().Say(Lang.PrizeIs(prizeName), prizeYoursAudiClip, delegate
            {
                prizeImage.GetComponent<CanvasGroup>().DOFade(0, 1f).OnComplete(delegate 
                {
                    // After the fade, lid and picture move back almost at once, in 0.01 s. Their
                    // alpha is restored later, in Hide's callback.
                    boxTop.DOLocalMoveY(boxTop.localPosition.y - distForBoxTop, 0.01f);
                    imageTransform.DOLocalMoveY(imageTransform.localPosition.y - offset, 0.01f);
                    Hide();
                });
            }, 1f);
        });
    }

    public void Show()
    {
        // Shows the buttons' parent object, not the box itself.
        buttonMoney.transform.parent.gameObject.SetActive(true);
    }

    private void Hide()
    {
        // The branch runs only after Podnos has finished hiding. In online and offline play alike,
        // the local winner leaves with state WON_PRIZE_AND_LEAVE, and otherwise the active player
        // is let out.
        GetComponentInParent<Podnos>().Hide(delegate ()
        {
            if (UserDataManager.get().IsOnlineMode())
            {
                if (GameController.Instance.IsMyTurn())
                {
                    //код работает только при условии, что активный игрок может получить только один приз
                    //а т.к. призы пока не могут быть только деньгами, этого пока достаточно
                    GameController.Instance.LeaveRoom(UserDataManager.State.WON_PRIZE_AND_LEAVE);
                }
                else
                {
                    // The online and offline branches differ only in how the winner leaves: online
                    // it leaves the room, and offline it sets the state and loads the menu scene.
                    GameController.Instance.ActivePlayerGetOut();
                }
            }
            else
            {
                if(GameController.Instance.IsMyTurn())
                {
                    GameController.Instance.Storage.state = UserDataManager.State.WON_PRIZE_AND_LEAVE;
                    GameController.Instance.LoadMenuScene(true);
                }
                else
                {
                    GameController.Instance.ActivePlayerGetOut();
                }
            }

            // Alpha is restored last, so the box is ready to be shown again.
            boxTop.GetComponent<CanvasGroup>().alpha = 1;
            prizeImage.GetComponent<CanvasGroup>().alpha = 1;
        });
    }
}
