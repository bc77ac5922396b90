/*
 * Builds, edits and serializes a layered sprite avatar with a man and a woman variant, each a
 * child Animator whose child SpriteRenderers are the body parts. Start caches those renderers,
 * wires six edit buttons and sets draw order; it is guarded by womanParts being null, so Init,
 * InitRandom and UpdateParts call it themselves when they run before Unity does. The shared
 * indexes array holds one selection per renderer slot, and every Change* method adds an offset to
 * its slot, wraps it, updates sprites and visibility, and writes the result back. Init parses a
 * semicolon string into indexes, GetAvatarString writes it back out, and the Say* methods play
 * clips from the sound set chosen by Init or InitRandom.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Spriter2UnityDX;
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Mouth sprite indexes passed to SetEmotion; they select entries in manMouth or womanMouth
	/// directly.
	/// </summary>
	public static readonly int NORMAL = 0;
	public static readonly int SMILE = 1;
	public static readonly int SMILE2 = 2;
	public static readonly int SAD = 3;
	public static readonly int SAD2 = 4;
	/// <summary>
	/// Positions of parts in the man animator's SpriteRenderer list, in GetComponentsInChildren
	/// order; they double as slots in indexes.
	/// </summary>
	private const int MAN_HAIR_BACK_INDEX = 0;
	private const int MAN_CLOTHES_INDEX = 1;
	private const int MAN_HAIR_INDEX = 3;
	private const int MAN_MOUTH_INDEX = 4;
	private const int MAN_NOSE_INDEX = 5;
	private const int MAN_BROW_INDEX = 6;
	private const int MAN_EYES_INDEX = 8;
	private const int MAN_CLOTHES_BACK_INDEX = 12;
	private const int MAN_EARS_INDEX = 13;
	private const int MAN_HAT_INDEX = 14;
	private const int MAN_HAT_BACK_INDEX = 15;
	private const int MAN_GLASSES_INDEX = 16;
	
	/// <summary>
	/// Woman counterparts of the slots above; the same number can mean a different part in the
	/// other variant.
	/// </summary>
	private const int WOMAN_HAIR_BACK_INDEX = 0;
	private const int WOMAN_CLOTHES_INDEX = 2;
	private const int WOMAN_HAIR_INDEX = 4;
	private const int WOMAN_MOUTH_INDEX = 5;
	private const int WOMAN_NOSE_INDEX = 6;
	private const int WOMAN_BROW_INDEX = 7;
	private const int WOMAN_EYES_INDEX = 9;
	private const int WOMAN_EARS_INDEX = 13;
	private const int WOMAN_HAT_INDEX = 14;
	private const int WOMAN_CLOTHES_BACK_INDEX = 15;
	private const int WOMAN_GLASSES_INDEX = 16;
	
	private Animator animatorWoman;
	private Animator animatorMan;
	
	[Header("Accesories")]
	public SpriteRenderer lentaGeorg;
	
	[Header("Sounds")] 
	public PlayerSoundsData soundsWoman;
	public PlayerSoundsData soundsMan;
	private PlayerSoundsData sounds;

	[Header("UI")] public Text textName;
	public AvatarElement[] glassesAE;
	
	[Header("Woman parts")] 
	public AccesoriesData[] womanAccesoriesLenta;
	public HairData[] womanHairs;
	public AvatarElement[] womanHatAE;
	public Sprite[] womanNose;
	public Sprite[] womanMouth;
	public AvatarElement[] womanClothesAE;
	public Sprite[] womanEyesLeft;
	public Sprite[] womanEyesRight;
	public Sprite[] womanBrow;

	[Header("Man parts")]
	public AccesoriesData[] manAccesoriesLenta;
	public HairData[] manHairs;
	public AvatarElement[] manHatAE;
	public Sprite[] manHatBack;
	public Sprite[] manNose;
	public Sprite[] manMouth;
	public AvatarElement[] manClothesAE;
	public Sprite[] manEyesLeft;
	public Sprite[] manEyesRight;
	public Sprite[] manBrow;

	private List<AvatarElement> allAE;
	public bool isMan;

	public int hairColorIndex;
	
	private SpriteRenderer[] womanParts;
	private SpriteRenderer[] manParts;

	/// <summary>
	/// Slots that Init reads from an avatar string, in this order; the other slots keep 0.
	/// </summary>
	private int[] MAN_INDEXES = {MAN_HAIR_BACK_INDEX , MAN_CLOTHES_INDEX , MAN_HAIR_INDEX , MAN_MOUTH_INDEX , MAN_NOSE_INDEX , MAN_BROW_INDEX , MAN_EYES_INDEX , MAN_HAT_INDEX, MAN_GLASSES_INDEX};	
	private int[] WOMAN_INDEXES= {WOMAN_HAIR_BACK_INDEX , WOMAN_CLOTHES_INDEX , WOMAN_HAIR_INDEX , WOMAN_MOUTH_INDEX , WOMAN_NOSE_INDEX , WOMAN_BROW_INDEX , WOMAN_EYES_INDEX , WOMAN_HAT_INDEX, WOMAN_GLASSES_INDEX};	
	/// <summary>
	/// Current selection per renderer slot, sized from womanParts. It serves both variants, so
	/// womanParts must have at least 17 renderers for the man slots up to 16 to fit.
	/// </summary>
	private int[] indexes;
	private Button[] buttons;

	private void Start()
	{
		if (womanParts != null) return;
		allAE = new List<AvatarElement>();
		foreach (AvatarElement ae in manHatAE)
		{
			if (ae != null && ae.IsInapp()) allAE.Add(ae);
		}
		foreach (AvatarElement ae in manClothesAE)
		{
			if (ae != null && ae.IsInapp()) allAE.Add(ae);
		}
		foreach (AvatarElement ae in womanHatAE)
		{
			if (ae != null && ae.IsInapp()) allAE.Add(ae);
		}
		foreach (AvatarElement ae in womanClothesAE)
		{
			if (ae != null && ae.IsInapp()) allAE.Add(ae);
		}
		buttons = GetComponentsInChildren<Button>(true);
		Animator[] animators = GetComponentsInChildren<Animator>(true);
		// Relies on the woman animator coming before the man animator in the child hierarchy.
		animatorWoman = animators[0];
		animatorMan = animators[1];
		animatorWoman.GetComponent<EntityRenderer>().ApplySpriterZOrder = false;
		animatorMan.GetComponent<EntityRenderer>().ApplySpriterZOrder = false;
		womanParts = animatorWoman.GetComponentsInChildren<SpriteRenderer>();
		manParts = animatorMan.GetComponentsInChildren<SpriteRenderer>();

		// Allocated here so Change* calls made before Init have somewhere to write.
		indexes = new int[womanParts.Length];

		buttons[0].onClick.AddListener(() => { ChangeHair(1); });
		buttons[1].onClick.AddListener(() => { ChangeBrow(1); });
		buttons[2].onClick.AddListener(() => { ChangeEyes(1); });
		buttons[3].onClick.AddListener(() => { ChangeNose(1); });
		buttons[4].onClick.AddListener(() => { ChangeHat(1); });
		buttons[5].onClick.AddListener(() => { ChangeClothes(1); });

		// Each instance starts almost frozen, then after 1 to 3 seconds gets a speed between 0.9
		// and 1.1, so several avatars do not animate in step.
		animatorMan.speed = UnityEngine.Random.Range(0, .3f);
		animatorWoman.speed = UnityEngine.Random.Range(0, 0.3f);
		DOVirtual.DelayedCall(UnityEngine.Random.Range(1, 3f), () =>
		{
			// The delayed call can run after this object is destroyed, hence the null checks.
			if (animatorMan != null)
			{
				animatorMan.speed = UnityEngine.Random.Range(0.9f, 1.1f);
			}
			if (animatorWoman != null)
			{
				animatorWoman.speed = UnityEngine.Random.Range(0.9f, 1.1f);
			}
		});
		// Base layer 30. Clothes back is 29, woman hair back 28, man hat back 27, hair 31, glasses
		// 32 and hat 34, so hats draw over hair and glasses.
		foreach (SpriteRenderer spriteRenderer in manParts)
		{
			spriteRenderer.sortingOrder = 30;
		}
		foreach (SpriteRenderer spriteRenderer in womanParts)
		{
			spriteRenderer.sortingOrder = 30;
		}
		manParts[MAN_CLOTHES_BACK_INDEX].sortingOrder = 29;
		womanParts[WOMAN_CLOTHES_BACK_INDEX].sortingOrder = 29;
		
		womanParts[0].sortingOrder = 28;
		manParts[3].sortingOrder = 31;
		womanParts[4].sortingOrder = 31;
		manParts[16].sortingOrder = 32;
		womanParts[16].sortingOrder = 32;
		manParts[14].sortingOrder = 34;
		manParts[15].sortingOrder = 27;
		womanParts[14].sortingOrder = 34;

		// Hats and the man hat back start hidden; ChangeHat shows them only for a non-zero hat.
		manParts[14].gameObject.SetActive(false);
		womanParts[14].gameObject.SetActive(false);
		manParts[15].gameObject.SetActive(false);

		lentaGeorg.gameObject.SetActive(AppodealManager.Instance.may9);
	}

	public void SetVisible(bool visible)
	{
		SetNameTextVisible(visible);
		gameObject.SetActive(visible);
	}

	public void Out()
	{
		SetNameTextVisible(false);
		gameObject.SetActive(false);
	}

	public void SetNameTextVisible(bool visible)
	{
		if (textName != null)
		{
			textName.gameObject.SetActive(visible);			
		}
	}

	/// <summary>
	/// Avatar string layout: field 0 is "1" for a man, and slot s is stored in field s + 1. For
	/// example, with a man the hair slot 3 is read from field 4, and "5&amp;2" there gives hair 5
	/// with hair colour 2.
	/// </summary>
	public void Init(PlayerData playerData, bool visible = false)
	{
		if (womanParts == null) Start();
		string avatarString;
		// In single mode the local player's own avatar comes from the stored user data, not from
		// playerData.
		if (UserDataManager.get().IsSingleMode())
		{
			avatarString = playerData.me ? UserDataManager.get().myPlayer.avatar : playerData.avatar;
		}
		else
		{
			avatarString = playerData.avatar;
		}
		string[] avatarArray = avatarString.Split(';');
		isMan = avatarArray[0].Equals("1");
		if (textName != null)
		{
			string name = playerData.name;
			textName.text = name;
			textName.gameObject.SetActive(visible);
		}

		indexes = new int[womanParts.Length];
		int[] indices = isMan ? MAN_INDEXES : WOMAN_INDEXES;
		foreach (int index in indices)
		{
			// Short strings leave the missing slots at 0.
			if (index + 1 >= avatarArray.Length) continue;
			string partIndexString = avatarArray[index + 1];
			int partIndex = 0;
			if (partIndexString.Length != 0)
			{
				if (partIndexString.Contains("&"))
				{
					string[] values = partIndexString.Split('&');
					// Int32.Parse throws on a non-numeric value here, while the TryParse below
					// leaves 0.
					partIndex = Int32.Parse(values[0]);
					hairColorIndex = Int32.Parse(values[1]);
				}
				else
				{
					Int32.TryParse(partIndexString, out partIndex);
				}
			}
			indexes[index] = partIndex;
		}
		// The indexes already hold the parsed values, so UpdateParts applies them with zero
		// offsets.
		UpdateParts();
		gameObject.SetActive(visible);
		if (visible)
		{
			gameObject.GetComponent<CanvasGroup>().alpha = 1;
		}
		sounds = isMan ? soundsMan : soundsWoman;
	}
	
	/// <summary>
	/// Builds a random avatar. The Change* calls take offsets from the current selection, and
	/// ChangePartIndex resets anything past the end to 0 instead of taking a modulo: with 10 hairs,
	/// current 2 plus 29 gives 0.
	/// </summary>
	public void InitRandom(int [] avatar = null, bool usePremiumClothes = true)
	{
		if (womanParts == null) Start();
		if (avatar != null)
		{
			isMan = avatar[0] == 0;
		}
		else
		{
			isMan = UnityEngine.Random.Range(0, 2) == 1;
		}
		animatorWoman.gameObject.SetActive(!isMan);
		animatorMan.gameObject.SetActive(isMan);
		// Range with int bounds excludes the maximum, so the colour index is 1 to 5.
		hairColorIndex = UnityEngine.Random.Range(1, 6);
		ChangeHair(UnityEngine.Random.Range(0, 30));
		ChangeEyes(UnityEngine.Random.Range(0, 30));
		ChangeNose(UnityEngine.Random.Range(0, 30));
		ChangeMouth(0);
		if (usePremiumClothes)
		{	
			InitRandomClothes();
			InitRandomHat();
			if (UnityEngine.Random.Range(0, 2) == 1)
			{
				InitRandomGlasses();
			}
			else
			{
				ChangeGlasses(0);
			}
		}
		else
		{
			ChangeClothes(UnityEngine.Random.Range(0, 5));
			ChangeHat(0);
			ChangeGlasses(0);
		}
		gameObject.SetActive(true);
		sounds = isMan ? soundsMan : soundsWoman;
	}
	
	/// <summary>
	/// Lists the clothes tied to a seasonal flag that is switched off, then draws random offsets up
	/// to 1000 times until the result is not in that list. If every choice is listed, the last draw
	/// stays.
	/// </summary>
	private void InitRandomClothes()
	{
		List<int> exceptions = new List<int>();
		int amount = isMan ? manClothesAE.Length : womanClothesAE.Length;
		for (int i = 0; i < amount; i++)
		{
			AvatarElement ae = isMan ? manClothesAE[i] : womanClothesAE[i];
			if (AppodealManager.Instance.helloween == false && ae.IsHelloween())
			{
				exceptions.Add(i);
			}
			else if (AppodealManager.Instance.newYear == false && ae.IsNewYear())
			{
				exceptions.Add(i);
			}
			else if (AppodealManager.Instance.february23 == false && ae.Is23February())
			{
				exceptions.Add(i);
			}
			else
			{
			}
		}
		for (int i = 0; i < 1000; i++)
		{
			int n = ChangeClothes(UnityEngine.Random.Range(0, amount));
			if (!exceptions.Contains(n)) break;
		}
	}
	
	private void InitRandomHat()
	{
		// With both of these seasonal flags off, the avatar gets hat 0, meaning no hat.
		if (AppodealManager.Instance.helloween == false && AppodealManager.Instance.newYear == false)
		{
			ChangeHat(0); 
			return;
		}
		List<int> exceptions = new List<int>();
		int amount = isMan ? manHatAE.Length : womanHatAE.Length;
		for (int i = 0; i < amount; i++)
		{
			AvatarElement ae = isMan ? manHatAE[i] : womanHatAE[i];
			// Null entries, such as an empty "no hat" slot, are not checked.
			if (ae == null) continue;
			if (AppodealManager.Instance.helloween == false && ae.IsHelloween())
			{
				exceptions.Add(i);
			}
			else if (AppodealManager.Instance.newYear == false && ae.IsNewYear())
			{
				exceptions.Add(i);
			}
			else if (AppodealManager.Instance.february23 == false && ae.Is23February())
			{
				exceptions.Add(i);
			}
			else
			{
			}
		}
		for (int i = 0; i < 1000; i++)
		{
			int n = ChangeHat(UnityEngine.Random.Range(0, amount));
			if (!exceptions.Contains(n)) break;
		}
	}
	
	private void InitRandomGlasses()
	{
		List<int> exceptions = new List<int>();
		int amount = glassesAE.Length;
		for (int i = 0; i < amount; i++)
		{
			AvatarElement ae = glassesAE[i];
			if (ae == null) continue;
			if (AppodealManager.Instance.helloween == false && ae.IsHelloween())
			{
				exceptions.Add(i);
			}
			else if (AppodealManager.Instance.newYear == false && ae.IsNewYear())
			{
				exceptions.Add(i);
			}
			else if (AppodealManager.Instance.february23 == false && ae.Is23February())
			{
				exceptions.Add(i);
			}
			else
			{
			}
		}

		for (int i = 0; i < 1000; i++)
		{
			int n = ChangeGlasses(UnityEngine.Random.Range(0, amount));
			if (!exceptions.Contains(n)) break;
		}
	}

	/// <summary>
	/// Returns false and changes nothing if the variant is already the requested one.
	/// </summary>
	public bool ChangeSex(bool isMan)
	{
		if (this.isMan == isMan) return false;
		this.isMan = isMan;
		UpdateParts();
		return true;
	}

	/// <summary>
	/// Reapplies every part with zero offsets, so the stored slot numbers are redrawn under the
	/// current variant's layout. The mouth is reset to 0 first, giving a neutral expression.
	/// </summary>
	private void UpdateParts()
	{
		if (womanParts == null) Start();

		if (isMan)
		{
			indexes[MAN_MOUTH_INDEX] = 0;
		}

		if (!isMan)
		{
			indexes[WOMAN_MOUTH_INDEX] = 0;
		}
		
		animatorWoman.gameObject.SetActive(!isMan);
		animatorMan.gameObject.SetActive(isMan);
		// Hair goes before the hat: ChangeHat with hat 0 turns the hair back on, and a non-zero
		// hat then hides or changes the hair.
		ChangeHair(0);
		ChangeBrow(0);
		ChangeClothes(0);
		ChangeEyes(0);
		ChangeMouth(0);
		ChangeNose(0);
		ChangeHat(0);
		ChangeGlasses(0);
	}

	/// <summary>
	/// Tab numbering: 0 hair, 1 eyes, 2 nose, 3 hat, 4 clothes, 5 glasses. Any other tab changes
	/// nothing and returns 0.
	/// </summary>
	public int ChangePart(int index, int dx)
	{
		int n = 0;
		switch (index)
		{
			case 0:
				n = ChangeHair(dx);
				break;
			case 1:
				n = ChangeEyes(dx);
				break;
			case 2:
				n = ChangeNose(dx);
				break;
			case 3:
				n = ChangeHat(dx);
				break;
			case 4:
				n = ChangeClothes(dx);
				break;
			case 5:
				n = ChangeGlasses(dx);
				break;
		}

		return n;
	}

	/// <summary>
	/// Returns null before Start has run or when the part's renderer is hidden, as with no hat or
	/// no glasses. An unknown tab reads slot 0.
	/// </summary>
	public Sprite GetSpriteForPart(int index)
	{
		if (manParts == null) return null;
		int partIndex = 0;
		switch (index)
		{
			case 0:
				partIndex = isMan ? MAN_HAIR_INDEX : WOMAN_HAIR_INDEX;
				break;
			case 1:
				partIndex = isMan ? MAN_EYES_INDEX : WOMAN_EYES_INDEX;
				break;
			case 2:
				partIndex = isMan ? MAN_NOSE_INDEX : WOMAN_NOSE_INDEX;
				break;
			case 3:
				partIndex = isMan ? MAN_HAT_INDEX : WOMAN_HAT_INDEX;
				break;
			case 4:
				partIndex = isMan ? MAN_CLOTHES_INDEX : WOMAN_CLOTHES_INDEX;
				break;
			case 5:
				partIndex = isMan ? MAN_GLASSES_INDEX : WOMAN_GLASSES_INDEX;
				break;
		}
		if (isMan)
		{
			if (!manParts[partIndex].gameObject.activeSelf) return null;
			return manParts[partIndex].sprite;
		}
		else
		{
			if (!womanParts[partIndex].gameObject.activeSelf) return null;
			return womanParts[partIndex].sprite;
		}
	}
	
	/// <summary>
	/// Only hats, clothes and glasses come from AvatarElement arrays; other tabs return null.
	/// </summary>
	public AvatarElement GetAEForPart(int tabIndex)
	{
		if (tabIndex == 5) // glasses
		{
			if (isMan)
			{
				return glassesAE[indexes[MAN_GLASSES_INDEX]];
			}
			return glassesAE[indexes[WOMAN_GLASSES_INDEX]];
		}
		if (tabIndex == 4) // clothes
		{
			if (isMan)
			{
				return manClothesAE[indexes[MAN_CLOTHES_INDEX]];
			}
			return womanClothesAE[indexes[WOMAN_CLOTHES_INDEX]];
		}
		if (tabIndex == 3) // hats
		{
			if (isMan)
			{
				return manHatAE[indexes[MAN_HAT_INDEX]];
			}
			return womanHatAE[indexes[WOMAN_HAT_INDEX]];
		}
		return null;
	}
	
	/// <summary>
	/// Searches only the in-app hats and clothes gathered in Start, not glasses.
	/// </summary>
	public AvatarElement GetAEById(string bundleID)
	{
		foreach (AvatarElement ae in allAE)
		{
			if (ae != null && bundleID.Equals(ae.inappBundle))
			{
				return ae;
			}
		}

		return null;
	}
	
	public int GetCountElementsForTab(int tabIndex)
	{
		int c = 0;
		switch (tabIndex)
		{
			case 0: //hair
				c = isMan ? manHairs.Length : womanHairs.Length;
				break;
			case 1: //eyes
				c = isMan ? manEyesLeft.Length : womanEyesLeft.Length;
				break;
			case 2: //nose
				c = isMan ? manNose.Length : womanNose.Length;
				break;
			case 3: //hats
				c = isMan ? manHatAE.Length : womanHatAE.Length;
				break;
			case 4: //clothes
				c = isMan ? manClothesAE.Length : womanClothesAE.Length;
				break;
			case 5: //glasses
				c = isMan ? glassesAE.Length : glassesAE.Length;
				break;
		}
		return c;
	}

	/// <summary>
	/// Here tab 3 returns the mouth slot, and tab 5 or any unknown tab returns slot 0.
	/// </summary>
	public int GetIndexForTab(int tabIndex)
	{
		int index = 0;
		switch (tabIndex)
		{
			case 0:
				index = isMan ? MAN_HAIR_INDEX : WOMAN_HAIR_INDEX;
				break;
			case 1:
				index = isMan ? MAN_EYES_INDEX : WOMAN_EYES_INDEX;
				break;
			case 2:
				index = isMan ? MAN_NOSE_INDEX : WOMAN_NOSE_INDEX;
				break;
			case 3:
				index = isMan ? MAN_MOUTH_INDEX : WOMAN_MOUTH_INDEX;
				break;
			case 4:
				index = isMan ? MAN_CLOTHES_INDEX : WOMAN_CLOTHES_INDEX;
				break;
		}

		return indexes[index];
	}

	/// <summary>
	/// Same order as the string form: element 0 is 1 for a man, then every slot shifted by one.
	/// </summary>
	public int[] GetAvatarData()
	{
		int[] data = new int[indexes.Length + 1];
		data[0] = isMan ? 1 : 0;
		for (int i = 0; i < indexes.Length; i++)
		{
			data[i + 1] = indexes[i];
		}

		return data;
	}

	/// <summary>
	/// Writes every slot, not only those Init reads, and adds "&amp;" and the colour to the hair
	/// slot, so the output parses back through Init. For example, a man with hair 5 and colour 2
	/// has field 4 equal to "5&amp;2".
	/// </summary>
	public string GetAvatarString()
	{
		string data = String.Empty;
		data = isMan ? "1" : "0";
		for (int i = 0; i < indexes.Length; i++)
		{
			if (isMan == false && i == WOMAN_HAIR_INDEX)
			{
				data = data + ";" + indexes[i] + "&" + hairColorIndex;
			}
			else if (isMan && i == MAN_HAIR_INDEX)
			{
				data = data + ";" + indexes[i] + "&" + hairColorIndex;
			}
			else
			{
				data = data + ";" + indexes[i];
			}
		}

		return data;
	}

	/// <summary>
	/// Steps past either end by one position: with n = 5, index 5 becomes 0 and index -1 becomes 4.
	/// </summary>
	private int ChangePartIndex(int n, int newIndex)
	{
		if (newIndex >= n)
		{
			newIndex = 0;
		}
		else if (newIndex < 0)
		{
			newIndex = n - 1;
		}
		return newIndex;
	}
	
	/// <summary>
	/// Wraps the same way as ChangePartIndex, then sets the renderer at slot k and records the
	/// index. This is the only way sprite-array parts update indexes.
	/// </summary>
	private int ChangePart(Sprite[] sprites, int k, int newIndex)
	{
		if (newIndex >= sprites.Length)
		{
			newIndex = 0;
		}
		else if (newIndex < 0)
		{
			newIndex = sprites.Length - 1;
		}

		if (isMan)
		{
			manParts[k].sprite = sprites[newIndex];
		}
		else
		{
			womanParts[k].sprite = sprites[newIndex];
		}
		indexes[k] = newIndex;
		return newIndex;
	}
	
	private int ChangePart(AvatarElement[] sprites, int k, int newIndex)
	{
		if (newIndex >= sprites.Length)
		{
			newIndex = 0;
		}
		else if (newIndex < 0)
		{
			newIndex = sprites.Length - 1;
		}

		if (isMan)
		{
			manParts[k].sprite = sprites[newIndex].sprite;
		}
		else
		{
			womanParts[k].sprite = sprites[newIndex].sprite;
		}
		indexes[k] = newIndex;
		return newIndex;
	}

	/// <summary>
	/// Always false for the woman variant. For a man, hairs 0 to 2 count as default when the colour
	/// index equals the hair index, hairs 3 to 5 when the colour is 3, and later hairs never do. An
	/// argument of -1 uses the current hair.
	/// </summary>
	public bool IsHairColorDefault(int newHairIndex = -1)
	{
		if (!isMan) return false;
		bool defaultColor = false;
		int hairIndex = GetHairIndex();
		if (newHairIndex > -1) hairIndex = newHairIndex;
		if (hairIndex < 3)
		{
			if (hairColorIndex == hairIndex)
			{
				defaultColor = true;
			}
		}
		else if (hairIndex < 6)
		{
			if (hairColorIndex == 3)
			{
				defaultColor = true;
			}
		}
		return defaultColor;
	}
	
	/// <summary>
	/// A non-zero dx is a user change: the hair is shown and, unless hideHat is false, the hat is
	/// removed. ChangeHat passes false so that setting a hat does not remove it again.
	/// </summary>
	public int ChangeHair(int dx, bool hideHat = true)
	{
		int partIndex = isMan ? MAN_HAIR_INDEX : WOMAN_HAIR_INDEX;
		int newIndex = indexes[partIndex] + dx;
		//change hairs sprite
		HairData[] hairs = isMan ? manHairs : womanHairs;
		newIndex = ChangePartIndex(hairs.Length, newIndex);
		indexes[partIndex] = newIndex;
		
		HairData hairData = hairs[newIndex];
		if (isMan)
		{
			//change brow
			ChangePart(manBrow, MAN_BROW_INDEX, hairColorIndex == 0 ? 0 : 1);
			ChangePart(manBrow, 7, hairColorIndex == 0 ? 0 : 1);

			//change hair colors
			bool defaultColor = IsHairColorDefault(newIndex);
			// For a non-default colour the plain sprite is tinted from the palette; otherwise the
			// pre-coloured sprite is drawn untinted in white.
			if (!defaultColor)
			{
				Color color = hairData.hairColors.colors[hairColorIndex];
				manParts[MAN_HAIR_INDEX].color = color;
				manParts[partIndex].sprite = hairData.hair;
			}
			else
			{
				manParts[MAN_HAIR_INDEX].color = Color.white;
				manParts[partIndex].sprite = hairData.hairColored;
			}

			//if free clothes show hair
			if (dx != 0)
			{
				manParts[MAN_HAIR_INDEX].gameObject.SetActive(true);
				if (hideHat)
				{
					manParts[MAN_HAT_INDEX].gameObject.SetActive(false);
					manParts[MAN_HAT_BACK_INDEX].gameObject.SetActive(false);
					indexes[MAN_HAT_INDEX] = 0;
				}
			}
		}
		else
		{
			womanParts[partIndex].sprite = hairData.hair;
			Color color = hairData.hairColors.colors[hairColorIndex];
			womanParts[WOMAN_HAIR_INDEX].color = color;
			// The back hair layer is shown only when this hair has one, and the ears only when the
			// hair data allows them.
			if (hairData.hairBack != null)
			{
				womanParts[WOMAN_HAIR_BACK_INDEX].sprite = hairData.hairBack;
				womanParts[WOMAN_HAIR_BACK_INDEX].color = color;
			}

			womanParts[WOMAN_HAIR_BACK_INDEX].gameObject.SetActive(hairData.hairBack != null);
			womanParts[WOMAN_EARS_INDEX].gameObject.SetActive(hairData.showEars);
			
			if (dx != 0)
			{
				womanParts[WOMAN_HAIR_INDEX].gameObject.SetActive(true);
				if (hideHat)
				{
					womanParts[WOMAN_HAT_INDEX].gameObject.SetActive(false);
					// Slot 14 is the woman hat slot.
					indexes[14] = 0;
				}
			}
		}

		return newIndex;
	}

	public void HideHat()
	{
		if (isMan)
		{
			manParts[MAN_HAIR_INDEX].gameObject.SetActive(true);
			manParts[MAN_HAT_INDEX].gameObject.SetActive(false);
			manParts[MAN_HAT_BACK_INDEX].gameObject.SetActive(false);
			indexes[MAN_HAT_INDEX] = 0;
		}
		else
		{
			womanParts[WOMAN_HAIR_INDEX].gameObject.SetActive(true);
			womanParts[WOMAN_HAT_INDEX].gameObject.SetActive(false);
			indexes[WOMAN_HAT_INDEX] = 0;
		}
	}

	/// <summary>
	/// Hat 0 means no hat and shows the hair again. A man's hat hides his hair and uses manHatBack
	/// as a list matched to the hat list by index.
	/// </summary>
	private int ChangeHat(int dx)
	{
		int partIndex = isMan ? MAN_HAT_INDEX : WOMAN_HAT_INDEX;
		int newIndex = indexes[partIndex] + dx;
		AvatarElement[] ae = isMan ? manHatAE : womanHatAE;
		newIndex = ChangePartIndex(ae.Length, newIndex);
		if (newIndex == 0)
		{
			indexes[partIndex] = newIndex;
			if (isMan)
			{
				manParts[partIndex].gameObject.SetActive(false);
				manParts[MAN_HAIR_INDEX].gameObject.SetActive(true);
				manParts[MAN_HAT_BACK_INDEX].gameObject.SetActive(false);
			}
			else
			{
				womanParts[partIndex].gameObject.SetActive(false);
				womanParts[WOMAN_HAIR_INDEX].gameObject.SetActive(true);
			}
		}
		else
		{
			if (isMan)
			{
				manParts[MAN_HAIR_INDEX].gameObject.SetActive(false);
				manParts[partIndex].gameObject.SetActive(true);
				Sprite hatBack = manHatBack[newIndex];
				if (hatBack != null)
				{
					manParts[MAN_HAT_BACK_INDEX].gameObject.SetActive(true);
					manParts[MAN_HAT_BACK_INDEX].sprite = hatBack;
				}
				else
				{
					manParts[MAN_HAT_BACK_INDEX].gameObject.SetActive(false);
				}
			}
			else
			{
				womanParts[partIndex].gameObject.SetActive(true);
				//hide hair when hat is back hat
				if (newIndex == 5)
				{
					// ChangeHair adds its offset to the current index, so minus the current index
					// plus 7 selects hair 7 outright. Hat 5 gets hair 7 and every other hat gets
					// hair 0.
					ChangeHair(-indexes[WOMAN_HAIR_INDEX] + 7, false);
				}
				else
				{
					ChangeHair(-indexes[WOMAN_HAIR_INDEX], false);
				}
			}

			newIndex = ChangePart(ae, partIndex, newIndex);
		}

		return newIndex;
	}

	/// <summary>
	/// Returns null only before any indexes exist; it reads the palette of the current hair.
	/// </summary>
	public Color[] GetHairColors()
	{
		if (indexes == null) return null;
		if (isMan)
		{
			int index = indexes[MAN_HAIR_INDEX];
			return manHairs[index].hairColors.colors;
		}
		else
		{
			int index = indexes[WOMAN_HAIR_INDEX];
			return womanHairs[index].hairColors.colors;
		}
	}

	public int GetHairIndex()
	{
		int partIndex = isMan ? MAN_HAIR_INDEX : WOMAN_HAIR_INDEX;
		return indexes[partIndex];
	}
	
	private int ChangeEyes(int dx)
	{
		int partIndex = isMan ? MAN_EYES_INDEX : WOMAN_EYES_INDEX;
		//change eyes index
		int newIndex = indexes[partIndex] + dx;
		//left eye change
		Sprite[] eyesSprites = isMan ? manEyesLeft : womanEyesLeft;
		// The right eye sits in the slot after the left one and gets the same index, so both eye
		// arrays must have the same length.
		ChangePart(eyesSprites, partIndex, newIndex);
		//right eye change
		eyesSprites = isMan ? manEyesRight : womanEyesRight;
		newIndex = ChangePart(eyesSprites, partIndex + 1, newIndex);
		return newIndex;
	}

	private int ChangeNose(int dx)
	{
		int partIndex = isMan ? MAN_NOSE_INDEX: WOMAN_NOSE_INDEX;
		int newIndex = indexes[partIndex] + dx;
		Sprite[] noseSprites = isMan ? manNose : womanNose;
		newIndex = ChangePart(noseSprites, partIndex, newIndex);
		return newIndex;
	}

	private int ChangeMouth(int dx)
	{
		int partIndex = isMan ? MAN_MOUTH_INDEX : WOMAN_MOUTH_INDEX;
		int newIndex = indexes[partIndex] + dx;
		Sprite[] mouthSprites = isMan ? manMouth : womanMouth;
		newIndex = ChangePart(mouthSprites, partIndex, newIndex);
		return newIndex;
	}

	/// <summary>
	/// Glasses use a single list for both variants. Index 0 hides them, and the list entry supplies
	/// both the sprite and a position for each variant.
	/// </summary>
	public int ChangeGlasses(int dx)
	{
		int glassesIndex = isMan ? MAN_GLASSES_INDEX : WOMAN_GLASSES_INDEX;
		int newIndex = indexes[glassesIndex] + dx;
		newIndex = ChangePartIndex(glassesAE.Length, newIndex);
		indexes[glassesIndex] = newIndex;
		SpriteRenderer part = isMan ? manParts[MAN_GLASSES_INDEX] : womanParts[WOMAN_GLASSES_INDEX];
		if (newIndex == 0)
		{
			part.gameObject.SetActive(false);
			return newIndex;
		}
		part.gameObject.SetActive(true);
		AvatarElement ae = glassesAE[newIndex];
		GlassesData glassesData = ae.glassesData;
		part.sprite = glassesData.image;
		part.transform.localPosition = isMan ? glassesData.positionMan : glassesData.position;
		
		return newIndex;
	}

	private int ChangeClothes(int dx)
	{
		int partIndex = isMan ? MAN_CLOTHES_INDEX : WOMAN_CLOTHES_INDEX;
		int newIndex = indexes[partIndex] + dx;
		// Clothes can have a back layer drawn behind the body at order 29; it is hidden when the
		// entry has none.
		AvatarElement[] ae = isMan ? manClothesAE : womanClothesAE;
		newIndex = ChangePart(ae, partIndex, newIndex);
		Sprite clothesBack = ae[newIndex].spriteBack;
		SpriteRenderer part = isMan ? manParts[MAN_CLOTHES_BACK_INDEX] : womanParts[WOMAN_CLOTHES_BACK_INDEX];
		if (clothesBack != null) 
		{
			part.gameObject.SetActive(true);
			part.sprite = clothesBack;
		}
		else
		{
			part.gameObject.SetActive(false);
		}
		if (AppodealManager.Instance.may9 == true)
		{
			lentaGeorg.gameObject.SetActive(true);
			// The accessory arrays are indexed by clothes index, so they must be at least as long
			// as the clothes lists.
			AccesoriesData accesorie = isMan ? manAccesoriesLenta[newIndex] : womanAccesoriesLenta[newIndex];
			lentaGeorg.transform.localPosition = accesorie.position;
			lentaGeorg.sprite = accesorie.image;
		}
		else
		{
			lentaGeorg.gameObject.SetActive(false);
		}
		return newIndex;
	}

	private int ChangeBrow(int dx)
	{
		int partIndex = isMan ? MAN_BROW_INDEX : WOMAN_BROW_INDEX;
		int newIndex = indexes[partIndex] + dx;
		Sprite[] spriteAtlas = isMan ? manBrow : womanBrow;
		// Both brows come from the same array with the same index.
		ChangePart(spriteAtlas, partIndex, newIndex);
		newIndex = ChangePart(spriteAtlas, partIndex + 1, newIndex);
		return newIndex;
	}
	
	/// <summary>
	/// Sets an absolute mouth index, not an offset; out-of-range values wrap one step.
	/// </summary>
	public void SetEmotion(int emotionIndex)
	{
		int partIndex = isMan ? MAN_MOUTH_INDEX : WOMAN_MOUTH_INDEX;
		Sprite[] mouthSprites = isMan ? manMouth : womanMouth;
		ChangePart(mouthSprites, partIndex, emotionIndex);
	}

	/// <summary>
	/// Plays the opening clip, then the clip for the given symbol. Nothing plays if no sound set
	/// was chosen or the user turned leader audio off.
	/// </summary>
	public void SaySymbol(int symbolIndex)
	{
		if (sounds == null) return;
		if (UserDataManager.get().leaderPlayAudio == false) return;
		AudioClip symbol = sounds.bukva[symbolIndex];
		AudioManager.get.PlaySpeechSequence(new[] {sounds.openBukva, symbol});
	}
	
	public void SayCellIndex(int cellIndex)
	{
		if (sounds == null) return;
		if (UserDataManager.get().leaderPlayAudio == false) return;
		AudioClip symbol = sounds.cellIndex[cellIndex];
		AudioManager.get.PlaySpeechSequence(new[] {symbol});
	}
	
	public void SayPrize()
	{
		SaySound(sounds.prize);
	}
	
	public void SayMoney()
	{
		SaySound(sounds.money);
	}
	
	public void SayKey()
	{
		SaySound(sounds.key);
	}
	
	public void SaySymbol() 
	{
		SaySound(sounds.symbol);
	}
	
	public void SaySuperGame()
	{
		SaySound(sounds.superGame);
	}
	
	public void SayPrizes()
	{
		SaySound(sounds.prizes);
	}
	
	public void SayYes()
	{
		SaySound(sounds.yes);
	}
	
	public void SayNo()
	{
		SaySound(sounds.no);
	}
	
	public void SayLeftBox()
	{
		SaySound(sounds.left);
	}
	
	public void SayRightBox()
	{
		SaySound(sounds.right);
	}
	
	/// <summary>
	/// Plays one clip picked at random from the array; an empty array makes the index lookup throw.
	/// </summary>
	private void SaySound(AudioClip[] audios)
	{
		if (sounds == null) return;
		if (UserDataManager.get().leaderPlayAudio == false) return;
		int amount = audios.Length;
		int r = UnityEngine.Random.Range(0, amount);
		AudioClip clip = audios[r];
		AudioManager.get.PlaySpeech(clip, 0);
	}

}
