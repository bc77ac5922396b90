/*
 * Modal yes/no dialog built on BaseMenuPanel's slide. The caller sets the message, button labels
 * and actions, then calls Show, which also fades in a blocking overlay. Each button hides the
 * dialog before running its action.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelConfirmation : BaseMenuPanel
{
	public HorizontalLayoutGroup buttonsGroup;
	public CanvasGroup blockUI;

	public Text message;

	protected override void Start()
	{
		base.Start();
	}

	public void SetText(string newText)
	{
		message.text = newText;
	}

	public void InitButtonsText(string text1, string text2)
	{
		// Inactive children are included, so the second button is still found after
		// HideSecondButton switched it off. At least two buttons are expected.
		var buttons = buttonsGroup.GetComponentsInChildren<Button>(true);

		buttons[1].gameObject.SetActive(true);
		buttons[0].GetComponentInChildren<Text>().text = text1;
		buttons[1].GetComponentInChildren<Text>().text = text2;
	}

	public void HideSecondButton()
	{
		var buttons = buttonsGroup.GetComponentsInChildren<Button>(true);

		buttons[1].gameObject.SetActive(false);
	}

	public void InitListeners(UnityAction action1, UnityAction action2)
	{
		var buttons = buttonsGroup.GetComponentsInChildren<Button>(true);
		
		// Old listeners are dropped first, so a reused dialog runs only the latest pair of
		// actions.
		buttons[0].onClick.RemoveAllListeners();
		buttons[0].onClick.AddListener(() => {
			Hide();
            action1?.Invoke();
		});

		buttons[1].onClick.RemoveAllListeners();
		buttons[1].onClick.AddListener(() => {
			Hide();
            action2?.Invoke();
		});
	}

	public override void Show()
	{
		base.Show();
        blockUI.DOKill();
        blockUI.gameObject.SetActive(true);
        blockUI.alpha = 0;
		blockUI.DOFade(1, 0.5f);
	}

    public override void Hide()
    {
		base.Hide();
		blockUI.DOFade(0, 0.5f).OnComplete(() => {
			blockUI.gameObject.SetActive(false);
		});
	}
}
