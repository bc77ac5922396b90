using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ConfirmWindow : MonoBehaviour
{
    public Text title, message;
    public Button button1, button2;

    [SerializeField] private GameObject blocker;


    public virtual void Hide()
    {
        this.gameObject.SetActive(!true);
    }
    public virtual void Show()
    {
        Block();
        this.gameObject.SetActive(true);
    }

    public void Init(string textTitle, string textMessage, string textButton1 = "Да", string textButton2 ="Нет")
    {
        title.text = textTitle;
        message.text = textMessage;
        button1.GetComponentInChildren<Text>().text = textButton1;
        button2.GetComponentInChildren<Text>().text = textButton2;
    }

    public void SetTitle(string textTitle)
    {
        title.text = textTitle;
    }
    public void SetMessage(string textMessage)
    {
        message.text = textMessage;
    }
    public void SetVisibleSecondButton(bool visible)
    {
        button2.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Replaces earlier handlers on both buttons. A click unblocks input and hides the window
    /// before its callback, so the callback may reopen it. A click clears its button's handlers
    /// before the callback, so call this again before the next Show (the callback may). A null
    /// onClick2 makes the second button only close.
    /// </summary>
    public void SetListeners(TweenCallback onClick1, TweenCallback onClick2 = null)
    {
        button1.onClick.RemoveAllListeners();
        button1.onClick.AddListener(() => {
            UnBlock();
            button1.onClick.RemoveAllListeners();

            Hide();
            onClick1();
        });
        button2.onClick.RemoveAllListeners();
        button2.onClick.AddListener(() => {
            UnBlock();
            button2.onClick.RemoveAllListeners();

            Hide();
            onClick2?.Invoke();
        });
    }

    /// <summary>
    /// Prefers the window's own blocker, else the global one; UnBlock uses the same test.
    /// </summary>
    private void Block()
    {
        if(blocker != null)
        {
            blocker.SetActive(true);
            return;
        }

        GameController.Instance.Block();
    }
    private void UnBlock()
    {
        if(blocker != null)
        {
            blocker.SetActive(false);
            return;
        }

        GameController.Instance.Unblock();
    }
}
