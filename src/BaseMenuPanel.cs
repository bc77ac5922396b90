using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel that slides up from below on Show and back down on Hide. The visible flag makes repeated
/// Show or Hide calls no-ops.
/// </summary>
public class BaseMenuPanel : MonoBehaviour
{
	
	public Button buttonClose;
    [HideInInspector]
	public TweenCallback onHideCallback;
    protected float baseY;
    protected float height;

	protected bool visible = false;
	protected RectTransform rectTransform;

	protected bool disactiveOnHide = true;

	protected virtual void Start()
	{
		if (buttonClose)
		{
			buttonClose.onClick.AddListener(Hide);
		}

		// The base position and height are captured once, by whichever of Start or Show runs
		// first, so every slide returns to the original y.
		if (!rectTransform)
		{
			rectTransform = gameObject.GetComponent<RectTransform>();
            baseY = rectTransform.localPosition.y;
			height = rectTransform.rect.height;
		}
	}

	public virtual void Show()
	{
		if (visible)
		{
			return;
        }

        visible = true;

		if (!rectTransform)
		{
			rectTransform = gameObject.GetComponent<RectTransform>();
			baseY = rectTransform.localPosition.y;
			height = rectTransform.rect.height;
		}

        // The panel is deactivated, jumped two heights below baseY, then reactivated and slid up
        // over 0.5 s. For example, height 800 and baseY 0 start it at -1600. A slide-out still
        // running is killed first, so its completion cannot hide the panel again.
        rectTransform.DOKill();
        gameObject.SetActive(false);

		float from = height * 2;

        rectTransform.DOLocalMoveY(baseY - from, 0.01f).OnComplete(() =>
		{
			gameObject.SetActive(true);
			rectTransform.DOLocalMoveY(baseY, 0.5f);
		});
    }

    public virtual void Hide()
	{
        if (!visible)
        {
            return;
        }
		
        visible = false;

        float from = height * 2;

        rectTransform.DOLocalMoveY(baseY - from, 0.5f).OnComplete(() =>
        {
            // Runs after the slide-out completes and before the optional deactivation.
            onHideCallback?.Invoke();
			if (disactiveOnHide)
			{
				gameObject.SetActive(false);
			}
        });
    }

}
