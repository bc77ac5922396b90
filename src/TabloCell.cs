/*
 * Represents one board cell: an answer letter hidden until Open, a separately typed letter that is
 * compared against it, and a cursor. Clicking a closed cell while any cell may be opened reports
 * its index to GameController and GooglePlayManager. Open also marks the index in the storage's
 * openedSymbols array.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Ячейка табло: буква ответа (видна, когда ячейка открыта), буква, вводимая игроком, и курсор ввода.
/// </summary>
public class TabloCell : MonoBehaviour
{
	public Text bukva;
	public Text bukvaEntering;
	public GameObject cursor;

	[HideInInspector]
	public int indexInAnswer;

	private char symbol;
	private bool opened;
	private Sequence rotating;

	void Awake()
	{
		EventTrigger trigger = GetComponent<EventTrigger>();
		if (trigger == null)
		{
			trigger = gameObject.AddComponent<EventTrigger>();
		}
		var entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.PointerClick;
		entry.callback.AddListener((data) => {
			OnClick();
		});
		// The trigger list is cleared before adding, so the cell ends up with a single click entry
		// even if the component already carried others.
		trigger.triggers.Clear();
		trigger.triggers.Add(entry);
	}

	/// <summary>
	/// Сектор "+": игрок открывает любую закрытую ячейку.
	/// </summary>
	private void OnClick()
	{
		if (opened || !GameController.Instance.IsCanOpenAnyCell())
		{
			return;
		}
		GameController.Instance.PlayerSayCellNumber(indexInAnswer);
		GooglePlayManager.get().SendCellIndex(indexInAnswer);
	}

	public void SetBukva(char symbol)
	{
		this.symbol = symbol;
		Close();
	}

	public void Open()
	{
		StopRotating();
		opened = true;
		bukva.text = symbol + string.Empty;
		bukva.gameObject.SetActive(true);
		bukvaEntering.text = string.Empty;
		SetVisibleCursor(false);

		var openedSymbols = GameController.Instance.Storage.openedSymbols;
		if (openedSymbols != null)
		{
			// indexInAnswer must lie inside openedSymbols; the array is skipped only when it is
			// null.
			openedSymbols[indexInAnswer] = true;
		}
	}

	public void Close()
	{
		StopRotating();
		opened = false;
		bukva.text = string.Empty;
		bukva.gameObject.SetActive(false);
		bukvaEntering.text = string.Empty;
		SetVisibleCursor(false);
	}

	public bool IsOpen()
	{
		return opened;
	}

	public void SetVisibleCursor(bool visible = true)
	{
		cursor.SetActive(visible);
	}

	public void SetEnteringBukva(string ch)
	{
		bukvaEntering.text = ch;
	}

	public void RevertEnteredBukva()
	{
		bukvaEntering.text = string.Empty;
	}

	/// <summary>
	/// Введенная игроком буква совпадает с буквой ответа.
	/// </summary>
	public bool IsCorrected()
	{
		// symbol + string.Empty turns the char into a one-letter string. The comparison is ordinal
		// and case-sensitive, and an empty typed text never counts as correct.
		return bukvaEntering.text.Equals(symbol + string.Empty);
	}

	/// <summary>
	/// Подсказка сектора "+": закрытые ячейки покачиваются, соседние - в разные стороны.
	/// </summary>
	public void StartRotating(bool changeDirection)
	{
		StopRotating();
		// One loop tilts to the angle in 0.3 s, swings to the opposite side in 0.6 s and returns
		// to zero in 0.3 s, 1.2 s in all. SetLoops(-1) repeats it until StopRotating is called.
		float angle = changeDirection ? 10f : -10f;
		rotating = DOTween.Sequence();
		rotating.Append(transform.DOLocalRotate(new Vector3(0, 0, angle), 0.3f));
		rotating.Append(transform.DOLocalRotate(new Vector3(0, 0, -angle), 0.6f));
		rotating.Append(transform.DOLocalRotate(Vector3.zero, 0.3f));
		rotating.SetLoops(-1);
		rotating.Play();
	}

	public void StopRotating()
	{
		if (rotating != null)
		{
			rotating.Kill();
			rotating = null;
			// Rotation is reset only when a sequence was running.
			transform.localRotation = Quaternion.identity;
		}
	}
}
