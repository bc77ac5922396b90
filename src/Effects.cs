/*
 * Shows and hides its object with optional DOTween animations. It keeps one tween handle, so each
 * new Show or Hide first kills the running tween. Killing does not run the completion callback, so
 * any callback queued by the interrupted call is dropped. Finish runs the callback at once when no
 * tween was started, so a Hide without fade deactivates the object immediately.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Появление и скрытие объекта с анимацией: fade - прозрачность через CanvasGroup,
/// scale - рост из нулевого масштаба. Колбэк вызывается по окончании анимации.
/// </summary>
public class Effects : MonoBehaviour
{
	public float duration = 0.3f;

	private Tween tween;

	public void Show(bool fade, bool scale = false, Ease ease = Ease.OutQuad, TweenCallback onShow = null)
	{
		KillTween();
		gameObject.SetActive(true);
		transform.localScale = Vector3.one;
		if (fade)
		{
			GetCanvasGroup().alpha = 0;
			tween = GetCanvasGroup().DOFade(1, duration).SetEase(ease);
		}
		if (scale)
		{
			transform.localScale = Vector3.zero;
			// When both fade and scale are on, the handle and the callback follow the scale tween.
			// Both tweens use the same duration and ease, so they end together.
			tween = transform.DOScale(1f, duration).SetEase(ease);
		}
		Finish(onShow);
	}

	public void Hide(bool fade, TweenCallback onHide = null)
	{
		KillTween();
		if (fade)
		{
			tween = GetCanvasGroup().DOFade(0, duration);
		}
		Finish(() =>
		{
			gameObject.SetActive(false);
			if (fade)
			{
				GetCanvasGroup().alpha = 1;
			}
			if (onHide != null)
			{
				onHide();
			}
		});
	}

	private void Finish(TweenCallback callback)
	{
		if (tween == null)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}
		tween.OnComplete(() =>
		{
			tween = null;
			if (callback != null)
			{
				callback();
			}
		});
	}

	private void KillTween()
	{
		if (tween != null)
		{
			tween.Kill();
			tween = null;
		}
	}

	private CanvasGroup GetCanvasGroup()
	{
		var canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup == null)
		{
			canvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
		return canvasGroup;
	}
}
