/*
 * Runs one box-opening step. A click or a supplied result opens the box once, decides whether
 * money is inside, animates the lid and then the money, and reports the outcome to GameController.
 * Start wires the click and measures how far the lid and money travel, so it must run before Open.
 * Podnos.canOpenBox gates each opening and is cleared here. Reset restores only the faded alphas,
 * not the positions.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Box : MonoBehaviour
{
    Podnos podnos;

    public RectTransform money;
    public RectTransform boxTop;

    float distForBoxTop = 0;
    float distForMoney = 0;

    // Start is called before the first frame update
    void Start()
    {
        podnos = gameObject.GetComponentInParent<Podnos>();

        EventTrigger trigger = gameObject.GetComponent<EventTrigger>();
        var entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerClick;
        entry.callback.AddListener((data) => {
            Open(true);
        });
        // Clearing first makes the click entry the trigger's only entry, replacing any entries set
        // up in the editor.
        trigger.triggers.Clear();
        trigger.triggers.Add(entry);

        // Each part rises by twice its own height. For example, a lid 40 units tall moves up 80
        // and later snaps back down the same 80.
        distForBoxTop = boxTop.rect.height * 2;
        distForMoney = money.rect.height * 2;
    }

    public void Reset()
    {
        boxTop.GetComponent<CanvasGroup>().alpha = 1;
        money.GetComponent<CanvasGroup>().alpha = 1;
    }

    /// <summary>
    /// clicked is true for a local pointer click. A result of 1 forces a win, 0 forces a loss, and
    /// the default -1 keeps the random roll.
    /// </summary>
    public void Open(bool clicked, int result = -1)
    {
        if(clicked && GameController.Instance.IsMyTurn() == false)
        {
            return;
        }

        if(podnos.canOpenBox == false)
        {
            return;
        }

        podnos.canOpenBox = false;

        // Range(0, 100) yields 0 to 99, so only 51 to 99 win: 49 chances in 100.
        var win = Random.Range(0, 100) > 50;
        if(result > -1)
        {
            win = result == 1;
        }

        money.gameObject.SetActive(win);

        // Online, the step timer restarts, and only the player whose turn it is sends the outcome.
        if (UserDataManager.get().IsOnlineMode())
        {
            GameController.Instance.ResetStepTime();

            if (GameController.Instance.IsMyTurn())
            {
                GooglePlayManager.get().SendResultForTwoBoxes(win);
            }
        }

        boxTop.DOLocalMoveY(boxTop.localPosition.y + distForBoxTop, 1).SetEase(Ease.OutBounce).OnComplete(() => {
            boxTop.GetComponent<CanvasGroup>().DOFade(0, 1).OnComplete(() => {
                // After fading, the lid jumps back to its start position so the next opening
                // starts from the same place. It stays invisible until Reset restores its alpha.
                boxTop.DOLocalMoveY(boxTop.localPosition.y - distForBoxTop, 0.01f);

                if (win)
                {
                    ShowMoney();
                }
                else
                {
                    GameController.Instance.StepSeries3Finished(false);
                }
            });
        });
    }

    void ShowMoney()
    {
        money.DOLocalMoveY(money.localPosition.y + distForMoney, 1).SetEase(Ease.Flash).OnComplete(() => {
            money.GetComponent<CanvasGroup>().DOFade(0, 1).OnComplete(()=> {
                money.DOLocalMoveY(money.localPosition.y - distForMoney, 0.01f);
                GameController.Instance.StepSeries3Finished(true);
            });
        });
    }
}
