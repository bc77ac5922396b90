// The shared avatar rig prefab and its catalogue of parts, and the audio manager with its clips and host voices.
using System.Collections.Generic;
using System.Reflection;
using Spriter2UnityDX;
using UnityEngine;
using UnityEngine.UI;

public static class Avatar
{
	/// <summary>
	/// Built once by Rig and returned on every later call; nothing here resets it.
	/// </summary>
	static GameObject rig;

	// body slots in the order PlayerController indexes them (WOMAN_*/MAN_* constants)
	static readonly string[] womanSlots = { "HairBack", "Body", "Clothes", "Neck", "Hair", "Mouth", "Nose", "BrowLeft", "BrowRight", "EyeLeft", "EyeRight", "Head", "Hands", "Ears", "Hat", "ClothesBack", "Glasses" };
	static readonly string[] manSlots = { "HairBack", "Clothes", "Body", "Hair", "Mouth", "Nose", "BrowLeft", "BrowRight", "EyeLeft", "EyeRight", "Head", "Hands", "ClothesBack", "Ears", "Hat", "HatBack", "Glasses" };

	// in-app bundles as InAppManager lists them, by part
	static readonly Dictionary<string, string> bundles = new Dictionary<string, string>
	{
		{ "ManHat1", "avatar.man.hat1" }, { "ManHat2", "avatar.man.hat2" }, { "ManHat3", "avatar.man.hat3" },
		{ "ManClothes6", "avatar.man.clothes6" }, { "ManClothes7", "avatar.man.clothes7" }, { "ManClothes8", "avatar.man.clothes8" },
		{ "WomanClothes9", "avatar.woman.clothes9" }, { "WomanClothes11", "avatar.woman.clothes11" }, { "WomanClothes12", "avatar.woman.clothes12" },
		{ "WomanClothes13", "avatar.woman.clothes13" }, { "WomanClothes17", "avatar.woman.clothes17" },
		{ "WomanHat1", "avatar.woman.hat1" }, { "WomanHat2", "avatar.woman.hat2" },
	};

	// game-money prices; every other part without a bundle is free
	static readonly Dictionary<string, int> prices = new Dictionary<string, int>
	{
		{ "ManHat4", 3000 }, { "WomanHat3", 3000 }, { "WomanHat4", 1500 },
		{ "ManClothes5", 2000 }, { "ManClothes9", 5000 },
		{ "WomanClothes5", 2000 }, { "WomanClothes6", 2500 }, { "WomanClothes7", 3000 }, { "WomanClothes8", 4000 },
		{ "WomanClothes10", 5000 }, { "WomanClothes14", 6000 }, { "WomanClothes15", 8000 }, { "WomanClothes16", 10000 },
		{ "Glasses2", 1000 }, { "Glasses3", 2000 },
	};

	public static GameObject Rig()
	{
		if (rig != null)
			return rig;
		// Rig assembles the whole avatar in code and caches it. It adds the prefab, six edit
		// buttons, the woman and man bodies, a PlayerController with its voices, and every part
		// catalogue.
		rig = Make.Prefab("Avatar");
		rig.AddComponent<CanvasGroup>();
		foreach (string part in new[] { "EditHair", "EditBrow", "EditEyes", "EditNose", "EditHat", "EditClothes" })
			Make.Button(part, rig.transform);
		Body("Woman", womanSlots);
		Body("Man", manSlots);
		PlayerController player = rig.AddComponent<PlayerController>();
		player.lentaGeorg = Make.Obj<SpriteRenderer>("Ribbon", rig.transform);
		player.textName = Make.Text("Name", rig.transform);
		// Each player voice gets 30 clips for cellIndex and 32 for bukva; its other clip arrays
		// get two.
		player.soundsWoman = Voice<PlayerSoundsData>("Woman", new Dictionary<string, int> { { "cellIndex", 30 }, { "bukva", 32 } });
		player.soundsMan = Voice<PlayerSoundsData>("Man", new Dictionary<string, int> { { "cellIndex", 30 }, { "bukva", 32 } });

		Color[] colors = { Color.black, new Color(0.35f, 0.2f, 0.1f), new Color(0.9f, 0.8f, 0.4f), new Color(0.6f, 0.3f, 0.1f), new Color(0.8f, 0.2f, 0.1f), new Color(0.6f, 0.6f, 0.6f) };
		// One HairColorsData holding these six colours is shared by every hair of both sexes.
		HairColorsData palette = Asset<HairColorsData>("HairColors");
		palette.colors = colors;
		player.womanHairs = Hairs("Woman", 10, palette);
		player.manHairs = Hairs("Man", 8, palette);
		player.womanEyesLeft = Make.Sprites("WomanEyeLeft", 6);
		player.womanEyesRight = Make.Sprites("WomanEyeRight", 6);
		player.manEyesLeft = Make.Sprites("ManEyeLeft", 6);
		player.manEyesRight = Make.Sprites("ManEyeRight", 6);
		player.womanNose = Make.Sprites("WomanNose", 6);
		player.manNose = Make.Sprites("ManNose", 6);
		// normal, smile, smile 2, sad, sad 2
		player.womanMouth = Make.Sprites("WomanMouth", 5);
		player.manMouth = Make.Sprites("ManMouth", 5);
		player.womanBrow = Make.Sprites("WomanBrow", 2);
		player.manBrow = Make.Sprites("ManBrow", 2);
		// hat 0 is no hat
		player.manHatAE = Elements("ManHat", 100, 5);
		// Five entries, one per man hat; only hats 1 and 3 have a back sprite.
		player.manHatBack = new[] { null, Make.Sprite("ManHatBack1"), null, Make.Sprite("ManHatBack3"), null };
		player.womanHatAE = Elements("WomanHat", 200, 6);
		player.manClothesAE = Elements("ManClothes", 300, 10);
		player.womanClothesAE = Elements("WomanClothes", 400, 18);
		// Index 9 is the last man outfit and index 16 the second-to-last woman outfit; these two
		// get holliday values 1 and 2.
		player.manClothesAE[9].holliday = 1;
		player.womanClothesAE[16].holliday = 2;
		player.glassesAE = Elements("Glasses", 500, 4);
		// The loop starts at 1, so glasses element 0 gets no GlassesData. Elements 1..3 share the
		// same woman and man offsets.
		for (int i = 1; i < player.glassesAE.Length; i++)
		{
			GlassesData glasses = Asset<GlassesData>("GlassesData" + i);
			glasses.image = Make.Sprite("Glasses" + i);
			glasses.position = new Vector3(0f, 0.5f, 0f);
			glasses.positionMan = new Vector3(0f, 0.6f, 0f);
			player.glassesAE[i].glassesData = glasses;
		}
		// One ribbon is made per clothes element, so the ribbon arrays have 10 and 18 entries.
		player.womanAccesoriesLenta = Ribbons("Woman", player.womanClothesAE.Length);
		player.manAccesoriesLenta = Ribbons("Man", player.manClothesAE.Length);
		return rig;
	}

	static void Body(string name, string[] slots)
	{
		GameObject body = Make.Obj(name, rig.transform);
		body.AddComponent<Animator>();
		body.AddComponent<EntityRenderer>();
		// Each slot becomes a SpriteRenderer named after the slot. Its sprite name is the body
		// name plus the slot, e.g. "WomanHair".
		foreach (string slot in slots)
			Make.Obj<SpriteRenderer>(slot, body.transform).sprite = Make.Sprite(name + slot);
	}

	static T Asset<T>(string name) where T : ScriptableObject
	{
		// Assets are created in memory and given the name passed in; nothing here saves them as
		// project files.
		T asset = ScriptableObject.CreateInstance<T>();
		asset.name = name;
		return asset;
	}

	static HairData[] Hairs(string sex, int count, HairColorsData palette)
	{
		HairData[] hairs = new HairData[count];
		for (int i = 0; i < count; i++)
		{
			HairData hair = hairs[i] = Asset<HairData>(sex + "Hair" + i);
			hair.hair = Make.Sprite(sex + "Hair" + i);
			hair.hairColored = Make.Sprite(sex + "HairColored" + i);
			// Only odd indices get a back layer (1, 3, 5, ...), and ears show on 0, 3, 6 and 9.
			hair.hairBack = i % 2 == 1 ? Make.Sprite(sex + "HairBack" + i) : null;
			hair.hairColors = palette;
			hair.showEars = i % 3 == 0;
		}
		return hairs;
	}

	static AvatarElement[] Elements(string kind, int firstId, int count)
	{
		AvatarElement[] elements = new AvatarElement[count];
		for (int i = 0; i < count; i++)
		{
			AvatarElement e = elements[i] = Asset<AvatarElement>(kind + i);
			e.id = firstId + i;
			e.sprite = Make.Sprite(kind + i);
			// Clothes 2, 5, 8, ... get a back sprite. Hats and glasses never do, since their kind
			// does not end in "Clothes".
			if (kind.EndsWith("Clothes") && i % 3 == 2)
				e.spriteBack = Make.Sprite(kind + "Back" + i);
			string bundle;
			int price;
			// A bundle takes precedence over a game-money price and sets the price to 99. A part
			// in neither table keeps AvatarElement's default price.
			if (bundles.TryGetValue(kind + i, out bundle))
			{
				e.inappBundle = bundle;
				e.price = 99;
			}
			else if (prices.TryGetValue(kind + i, out price))
				e.price = price;
		}
		return elements;
	}

	static AccesoriesData[] Ribbons(string sex, int count)
	{
		AccesoriesData[] ribbons = new AccesoriesData[count];
		for (int i = 0; i < count; i++)
		{
			ribbons[i] = Asset<AccesoriesData>(sex + "Ribbon" + i);
			ribbons[i].image = Make.Sprite(sex + "Ribbon" + i);
			ribbons[i].position = new Vector3(0.2f, -0.8f, 0f);
		}
		return ribbons;
	}

	// a sound set: every clip field a blank clip, every clip array two blank clips unless counted
	static T Voice<T>(string name, Dictionary<string, int> counts) where T : ScriptableObject
	{
		T set = Asset<T>(name);
		// Only public instance fields are filled, chosen by type. Each AudioClip field gets one
		// clip. Each AudioClip[] field gets its counted number of clips, or two when its name is
		// not in counts. Fields of other types are left alone.
		foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			int count;
			if (field.FieldType == typeof(AudioClip))
				field.SetValue(set, Make.Clip(name + "." + field.Name));
			else if (field.FieldType == typeof(AudioClip[]))
				field.SetValue(set, Make.Clips(name + "." + field.Name, counts.TryGetValue(field.Name, out count) ? count : 2));
		}
		return set;
	}

	// the audio manager, kept across scenes once built (its Awake calls DontDestroyOnLoad)
	public static AudioManager Audio()
	{
		// An existing AudioManager.get is returned, so only the first call builds a manager.
		if (AudioManager.get != null)
			return AudioManager.get;
		GameObject go = Make.Obj("AudioManager");
		for (int i = 0; i < 3; i++)
			go.AddComponent<AudioSource>();
		AudioManager audio = Make.Fill(go.AddComponent<AudioManager>());
		// The same counts serve both host voices; fields not listed here get two clips each.
		Dictionary<string, int> counts = new Dictionary<string, int> { { "sectorPrizeTorg", 4 }, { "pointsValues", 12 }, { "bukva", 32 }, { "timeIsOut", 4 } };
		// the host's voices, picked by the game screen's speech dropdown
		LeaderSoundsData[] leaders = { Voice<LeaderSoundsData>("Leader0", counts), Voice<LeaderSoundsData>("Leader1", counts) };
		// leaders is a non-public instance field reached by reflection. GetField returns null if
		// the name differs, and SetValue on that null then throws NullReferenceException.
		typeof(AudioManager).GetField("leaders", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(audio, leaders);
		return audio;
	}
}
