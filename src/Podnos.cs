/*
 * Shows a tray that holds two boxes, a prize box or car keys, chosen by whichever Set method ran
 * last, and animates it in and out through the Effects component. OpenRandomBox and OpenBoxOnline
 * pick the left or right box at random, have the active points panel's character say the side, and
 * open that box.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Podnos : MonoBehaviour
{
	private void Awake()
	{
		this.effects = base.GetComponent<Effects>();
		this.boxes = base.GetComponentsInChildren<Box>(true);
		this.prizeBox = this.GetPrizeBox();
		this.carKeys = base.GetComponentInChildren<CarKeys>(true);
		// Components are cached while active, including inactive children, then the tray stays off
		// until Show.
		base.gameObject.SetActive(false);
	}

	public void SetForTwoBoxes()
	{
		this.forPrizeBox = false;
		this.forKeys = false;
	}

	public void SetForPrizeBox()
	{
		this.forPrizeBox = true;
		this.forKeys = false;
	}

	public void SetForKeys()
	{
		this.forPrizeBox = false;
		this.forKeys = true;
	}

	public void Show(Ease ease, TweenCallback onShow)
	{
		base.gameObject.SetActive(true);
		base.gameObject.SetActive(false);
		// Both boxes are reset before the mode flags decide which children are visible.
		this.boxes[0].Reset();
		this.boxes[1].Reset();
		if (this.forPrizeBox)
		{
			this.prizeBox.gameObject.SetActive(true);
			this.boxes[0].gameObject.SetActive(false);
			this.boxes[1].gameObject.SetActive(false);
			this.carKeys.gameObject.SetActive(false);
		}
		else if (this.forKeys)
		{
			this.prizeBox.gameObject.SetActive(false);
			this.boxes[0].gameObject.SetActive(false);
			this.boxes[1].gameObject.SetActive(false);
			this.carKeys.gameObject.SetActive(true);
		}
		else
		{
			this.prizeBox.gameObject.SetActive(false);
			this.boxes[0].gameObject.SetActive(true);
			this.boxes[1].gameObject.SetActive(true);
			this.carKeys.gameObject.SetActive(false);
		}
		this.effects.Show(false, true, ease, onShow);
	}

	public void Hide(TweenCallback onHide = null)
	{
		this.effects.Hide(true, onHide);
	}

	public void InitButtonsForPrizeBox(Button[] buttons)
	{
		this.prizeBox.InitButtons(buttons[0], buttons[1]);
	}

	public void GivePrize(PrizeData prize)
	{
		this.prizeBox.GivePrize(prize);
	}

	public void OpenRandomBox()
	{
		// The integer Range excludes the upper bound, so boxIndex is 0 or 1, each equally likely.
		int boxIndex = UnityEngine.Random.Range(0, 2);
		PointsPanel activePointsPanel = GameController.Instance.GetActivePointsPanel();
		if (boxIndex == 0)
		{
			activePointsPanel.playerController.SayLeftBox();
			this.boxes[0].Open(false, -1);
		}
		else
		{
			activePointsPanel.playerController.SayRightBox();
			this.boxes[1].Open(false, -1);
		}
	}

	public void OpenBoxOnline(bool won)
	{
		int boxIndex = UnityEngine.Random.Range(0, 2);
		PointsPanel activePointsPanel = GameController.Instance.GetActivePointsPanel();
		if (boxIndex == 0)
		{
			activePointsPanel.playerController.SayLeftBox();
			// Open gets 1 when won and 0 otherwise, while the offline path passes -1.
			this.boxes[0].Open(false, (!won) ? 0 : 1);
		}
		else
		{
			activePointsPanel.playerController.SayRightBox();
			this.boxes[1].Open(false, (!won) ? 0 : 1);
		}
	}

	/// <summary>
	/// Looks up the PrizeBox among children, inactive ones included, only on the first call and
	/// then reuses it.
	/// </summary>
	public PrizeBox GetPrizeBox()
	{
		if (this.prizeBox == null)
		{
			this.prizeBox = base.GetComponentInChildren<PrizeBox>(true);
		}
		return this.prizeBox;
	}

	private Effects effects;

	public bool canOpenBox;

	private Box[] boxes;

	private PrizeBox prizeBox;

	[HideInInspector]
	public CarKeys carKeys;

	private bool forPrizeBox;

	private bool forKeys;
}
