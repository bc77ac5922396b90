using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Камера комнаты. Рядом на объекте - два ScreenTransformGesture (сдвиг и масштаб),
/// RoomObject и RoomPrizeObject читают их состояние.
/// </summary>
public class CameraController : MonoBehaviour
{
	public float moveDuration = 1f;
	// ценник комнаты: его заполняет выбранный объект, а показывается он по прилете камеры
	public PriceTagUI priceTag;

	private Vector3 basePosition;
	private Tween moving;

	void Awake()
	{
		basePosition = transform.position;
	}

	/// <summary>
	/// Подлет камеры к объекту: zoom - какая доля пути от объекта до исходной точки камеры
	/// остается (0.5 - вдвое ближе). slow - подлет вдвое медленнее (к размещаемому призу, без ценника).
	/// </summary>
	public void MoveToGameObject(Transform target, float zoom, TweenCallback onComplete, bool slow)
	{
		if (moving != null)
		{
			moving.Kill();
		}
		Vector3 position = Vector3.Lerp(target.position, basePosition, zoom);
		moving = transform.DOMove(position, slow ? moveDuration * 2 : moveDuration).OnComplete(() =>
		{
			moving = null;
			if (!slow && priceTag != null)
			{
				priceTag.Show();
			}
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}

	public bool IsPointerOverUIObject()
	{
		return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
	}
}
