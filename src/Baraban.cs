/*
 * Drives the spinning prize wheel. A pointer press calls RotateBaraban, which picks a random spin,
 * nudges it off sector edges and may shift it by whole sectors depending on mode and turn. It then
 * saves the spin and tweens both the wheel and the zoomed copy. When the tween ends, the final
 * angle is mapped to one of 24 sectors, or 8 in the super final, and the matching GameController
 * step runs. Online, the spinning client sends its start angle and spin, and RotateBarabanOnline
 * replays them on the other side. A hand animation loops as a hint until a spin starts.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Firebase.Database;
using CodeStage.AntiCheat.ObscuredTypes;

public class Baraban : MonoBehaviour
{
	public RectTransform barabanTransform;
	public ZoomBaraban zoomBaraban;
	public Dropdown dropdownCheat;
	public Dropdown leaderSpeechDropdown;
	public DOTweenPath hand;

	const int MAX_POINTS_FOR_X2 = 30000;
	const int SECTORS_COUNT = 24;
	/// <summary>
	/// 360 / 24 gives 15 degrees per sector. GetSector divides the wrapped angle by it, so SECTORS
	/// is ordered by increasing angle from zero.
	/// </summary>
	const int SECTOR_SIZE = 360 / SECTORS_COUNT;
	static string[] SECTORS = new string[] { "500", "150", "300", "450", "0", "950", "350", "600", "750", "x2",
											"350", "750", "500", "700", "Б", "850", "450", "500", "+", "600",
											"400", "П", "250", "К" };
	/// <summary>
	/// The super-final wheel has 8 sectors of 45 degrees.
	/// </summary>
	const int SUPER_FINAL_SECTOR_SIZE = 360 / 8;
	const float ROTATE_DURATION = 6;

	WheelPrize[] wheelPrizes;

	int points;

	CanvasGroup handCanvasGroup;

	public BaseUserDataManager Storage { get { return GameController.Instance.Storage; } }

	public PrizeData[] GetPrizesForSuperFinal()
	{
		if (UserDataManager.get().IsOnlineMode(false))
		{
			return PrizeDataStorage.Instance.superFinalPrizesOnline;
		}
		return PrizeDataStorage.Instance.superFinalPrizes;
	}

	void Awake()
	{
		var eventTrigger = gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
		var pointerDown = new UnityEngine.EventSystems.EventTrigger.Entry();
		pointerDown.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
		pointerDown.callback.AddListener((a) => { if (GameController.Instance.IsCanRotateWheel()) { RotateBaraban(); } });
		// Clearing the triggers first leaves this press listener as the only one, and it spins
		// only when GameController allows it.
		eventTrigger.triggers.Clear();
		eventTrigger.triggers.Add(pointerDown);

		// Labels are found including inactive children and stay hidden until InitSuperFinalPrizes
		// shows them.
		wheelPrizes = barabanTransform.GetComponentsInChildren<WheelPrize>(true);
		foreach (var p in wheelPrizes)
		{
			p.gameObject.SetActive(false);
		}

		leaderSpeechDropdown.onValueChanged.AddListener((index) =>
		{
			AudioManager.get.selectedSpeechIndex = index;
		});

		dropdownCheat.gameObject.SetActive(false);
	}

	public void InitSuperFinalPrizes()
	{
		int index = 0;
		foreach (var p in wheelPrizes)
		{
			p.gameObject.SetActive(true);
			// Labels are filled in child order, so the prize array needs at least as many entries
			// as there are WheelPrize children.
			string name = GetPrizesForSuperFinal()[index].itemName;
			name = name.Replace(" ", "\n");
			p.SetPrizeName(name);
			index++;
		}

		zoomBaraban.InitSuperFinalPrizes(GetPrizesForSuperFinal());
	}

	public void RestoreRotation()
	{
		float rotationResult = Storage.barabanCurrentRotation;
		// LocalAxisAdd adds the saved start angle to the current rotation in a near-instant tween,
		// and the zoomed wheel gets the same offset.
		barabanTransform.DOLocalRotate(new Vector3(0, 0, rotationResult), 0.01f, RotateMode.LocalAxisAdd);
		zoomBaraban.Rotate(rotationResult, 0.01f);
	}

	public void RotateBaraban(bool restore = false)
	{
		// A questionId of -1 marks the super final. The flag is captured here for the completion
		// callback.
		bool superFinal = Storage.questionId == -1;

		StopHandHint();

		GameController.Instance.SetStateRollingWheel();

		AudioManager.get.PlaySound(AudioManager.get.rollWheel, 0, null, 0.5f);

		zoomBaraban.SetVisible(false);

		int circlesCount = 720;
		// Integer Random.Range excludes the top, so the spin is 730 to 1049 degrees, negated so
		// the wheel always turns the same way.
		int bonusCircle = UnityEngine.Random.Range(10, 330);

		float currentRotation = barabanTransform.localRotation.eulerAngles.z;

		float rotationAngle = -(circlesCount + bonusCircle);

		if (restore)
		{
			rotationAngle = Storage.barabanRotation;
		}

		float rotationResult = currentRotation + rotationAngle;

		// Example: start 0 and spin -820 give -820 % 15 = -10, an offset of 10, which lies in the
		// middle half (3.75 to 11.25) and stays. An offset of 2 would add 7.5 degrees to both
		// values, so the pointer stops near a sector's center.
		float sectorOffset = Mathf.Abs(rotationResult % SECTOR_SIZE);
		if (sectorOffset <= SECTOR_SIZE * 0.25f || sectorOffset >= SECTOR_SIZE * 0.75f)
		{
			rotationAngle += SECTOR_SIZE * 0.5f;
			rotationResult += SECTOR_SIZE * 0.5f;
		}

		// A restored spin replays its saved angle as it was steered then.
		if (UserDataManager.get().IsSingleMode() && !restore)
		{
			if (!superFinal && GameController.Instance.IsMyTurn())
			{
				// For the local player, a "Б" or "0" landing is moved back one or two sectors
				// while badSectorSkip is above zero, decrementing it. At zero the landing stands
				// and the counter resets to 2. The moved result is not checked again.
				string sector = GetSector(rotationResult);
				if (sector.Equals("Б") || sector.Equals("0"))
				{
					if (UserDataManager.get().badSectorSkip > 0)
					{
						float al = SECTOR_SIZE * UnityEngine.Random.Range(1, 3);
						rotationAngle -= al;
						rotationResult -= al;

						UserDataManager.get().badSectorSkip--;
					}
					else
					{
						UserDataManager.get().badSectorSkip = 2;
					}
					UserDataManager.get().SaveBadSectorSkip();
				}
				else if (sector.Equals("x2"))
				{
					if (UserDataManager.get().myPlayerPoints > MAX_POINTS_FOR_X2)
					{
						float al = SECTOR_SIZE * UnityEngine.Random.Range(1, 3);
						rotationAngle -= al;
						rotationResult -= al;
					}
				}
			}
			else if (!GameController.Instance.IsMyTurn())
			{
				string sector = GetSector(rotationResult);
				if (sector.Equals("П"))
				{
					float al = SECTOR_SIZE * UnityEngine.Random.Range(1, 3);
					rotationAngle -= al;
					rotationResult -= al;
				}
			}
		}
		else if (UserDataManager.get().IsMPMode())
		{
			string sector = GetSector(rotationResult);
			if (sector.Equals("П") || sector.Equals("К"))
			{
				// Random.Range(4, 8) shifts by 4 to 7 sectors, which is 60 to 105 degrees.
				float al = SECTOR_SIZE * UnityEngine.Random.Range(4, 8);
				rotationAngle -= al;
				rotationResult -= al;
			}
		}
		else if (UserDataManager.get().IsOnlineMode(false))
		{
			string sector = GetSector(rotationResult);
			if (GameController.Instance.IsMyTurn())
			{
				if (sector.Equals("x2"))
				{
					int myPoints = Storage.GetMyPlayerPoints();
					if (myPoints > MAX_POINTS_FOR_X2)
					{
						float al = SECTOR_SIZE * UnityEngine.Random.Range(2, 5);
						rotationAngle -= al;
						rotationResult -= al;
					}
				}
			}
			else
			{
				if (FirebaseOnlineDataManager.get().gameWithBots)
				{
					if (sector.Equals("П") || sector.Equals("К"))
					{
						float al = SECTOR_SIZE * UnityEngine.Random.Range(4, 8);
						rotationAngle -= al;
						rotationResult -= al;

						sector = GetSector(rotationResult);
					}
				}
			}
		}

		// The start angle and final spin are saved before the tween, so RestoreRotation and
		// RotateBaraban(true) can rebuild the result after a reload.
		Storage.barabanCurrentRotation = currentRotation;
		Storage.barabanRotation = rotationAngle;
		Storage.Save();

		if (UserDataManager.get().IsOnlineMode(false))
		{
			// Only the start angle and spin are sent, and the receiver adds them itself, so the
			// steering above is not repeated there.
			GooglePlayManager.get().SendRotateBaraban(currentRotation, rotationAngle);
		}

		if (barabanTransform != null)
		{
			var tween = barabanTransform.DOLocalRotate(new Vector3(0, 0, rotationAngle), ROTATE_DURATION, RotateMode.LocalAxisAdd);
			zoomBaraban.Rotate(rotationAngle, ROTATE_DURATION);
			// The zoomed wheel is hidden at the start and shown after three quarters of the tween.
			// rotationResult is captured so the checked sector matches the angle used for
			// steering.
			tween.OnUpdate(()=>{ if (tween.ElapsedPercentage() > 0.75f) { zoomBaraban.SetVisible(true); } });
			tween.OnComplete(() => { AudioManager.get.Stop(0); if (superFinal) { CheckSectorSuperFinal(rotationResult); } else { CheckSector(rotationResult); } });
		}
	}

	public void RotateBarabanOnline(float currentRotation, float newRotation)
	{
		DOVirtual.DelayedCall(0.1f, () =>
		{
			if (barabanTransform != null)
			{
				AudioManager.get.PlaySound(AudioManager.get.rollWheel, 0, null, 0.5f);

				var tween = barabanTransform.DOLocalRotate(new Vector3(0, 0, newRotation), ROTATE_DURATION, RotateMode.LocalAxisAdd);
				zoomBaraban.Rotate(newRotation, ROTATE_DURATION);
				tween.OnUpdate(() => { if (tween.ElapsedPercentage() > 0.75f) { zoomBaraban.SetVisible(true); } });
				// Adds start angle and spin, the same sum RotateBaraban uses, so both sides
				// resolve the same sector.
				tween.OnComplete(() => { AudioManager.get.Stop(0); float r = currentRotation + newRotation; CheckSector(r); });
			}
		});
	}

	string GetSector(float rotation)
	{
		if (rotation < 0)
		{
			// Negative angles wrap by adding 360. Example: -820 becomes 260, and 260 / 15 = 17.3
			// gives index 17, "500".
			while (rotation < 0)
			{
				rotation += 360;
			}
		}
		int index = (int)((rotation % 360) / SECTOR_SIZE);
		return SECTORS[index];
	}

	void CheckSectorSuperFinal(float rotation)
	{
		if (rotation < 0)
		{
			while (rotation < 0)
			{
				rotation += 360;
			}
		}

		// One 15-degree sector is added before dividing by 45. Example: 350 becomes 365, and 365 %
		// 360 = 5 gives index 0.
		rotation += SECTOR_SIZE;
		int index = (int)((rotation % 360) / SUPER_FINAL_SECTOR_SIZE);

		// In single mode, if the first prize is already owned or installed, index 8 is used
		// instead, so the prize array needs at least nine entries.
		if (index == 0 && UserDataManager.get().IsSingleMode())
		{
			PrizeData p = GetPrizesForSuperFinal()[index];
			if (InventoryStorage.Instance.IsInventoryContainsItem(p.id) || InventoryStorage.Instance.IsPrizeInstalled(p.id))
			{
				index = 8;
			}
		}

		PrizeData prize = GetPrizesForSuperFinal()[index];
		Storage.SaveSuperFinalPrize(prize.id);
		GameController.Instance.StepSuperFinalPrize(prize);
	}

	void CheckSector(float rotation)
	{
		string sector = GetSector(rotation);

		// Special sectors play a sound and run their step when it finishes. Numeric sectors skip
		// the sound and parse the label as points.
		points = 0;

		if (sector.Equals("0"))
		{
			AudioManager.get.PlaySound(AudioManager.get.sectorZero, 1, () => { GameController.Instance.StepZero(); });
		}
		else if (sector.Equals("x2"))
		{
			AudioManager.get.PlaySound(AudioManager.get.sector2x, 1, () => { GameController.Instance.StepSelectSymbol(0, true); });
		}
		else if (sector.Equals("К"))
		{
			AudioManager.get.PlaySound(AudioManager.get.sectorKey, 1, () => { GameController.Instance.StepCarKey(); });
		}
		else if (sector.Equals("Б"))
		{
			AudioManager.get.PlaySound(AudioManager.get.sectorBankrot, 1, () => { GameController.Instance.StepBankrot(); });
		}
		else if (sector.Equals("+"))
		{
			AudioManager.get.PlaySound(AudioManager.get.sectorPlus, 1, () => { GameController.Instance.StepOpenSymbol(); });
		}
		else if (sector.Equals("П"))
		{
			AudioManager.get.PlaySound(AudioManager.get.sectorPrize, 1, () => { GameController.Instance.StepPrize(false); });
		}
		else
		{
			points = Int32.Parse(sector);
			GameController.Instance.StepSelectSymbol(points);
		}

	}

	public void ShowHandHint()
	{
		if (handCanvasGroup == null)
		{
			handCanvasGroup = hand.GetComponent<CanvasGroup>();
		}

		hand.DORestart();
		hand.gameObject.SetActive(true);
		// Each cycle fades in, plays the path, then fades out and calls ShowHandHint again,
		// looping until StopHandHint. Listeners are cleared first so cycles do not stack
		// callbacks.
		handCanvasGroup.DOFade(1, 0.5f).OnComplete(() => {
			hand.onComplete.RemoveAllListeners();
			hand.onComplete.AddListener(() =>
			{
				handCanvasGroup.DOFade(0, 0.5f).OnComplete(ShowHandHint);
			});

			hand.DOPlay();
		});
	}

	public void StopHandHint()
	{
		// Returns early when the hint is hidden. Otherwise it pauses the path, kills the group's
		// fades and hides it.
		if (!hand.gameObject.activeSelf)
		{
			return;
		}

		hand.DOPause();
		handCanvasGroup.DOKill();
		hand.gameObject.SetActive(false);
	}
}
