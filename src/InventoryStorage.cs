/*
 * Keeps the player's items as sorted id-to-count maps and id lists. Init loads them from
 * ObscuredPrefs, and they are written back as comma strings after every change. Each change
 * rewrites the strings, saves the prefs and asks GooglePlayManager to push the parts it touched.
 * The Merge methods instead take in cloud strings and save locally without pushing anything. Init
 * must run before any query, or the maps stay empty.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Lazily created singleton. Инвентарь игрока, общий для всех категорий:
/// inventory - купленная мебель и выигранные (не размещенные) призы, "id:кол-во,";
/// notInstalledPrizes - выигранные, но еще не размещенные призы, "id:кол-во,";
/// prizesInstalled - размещенные в комнатах призы, "id,";
/// avatarElements - купленные элементы аватара, "id,".
/// inventoryTime - время последнего изменения (тики), по нему GooglePlayManager решает, чья копия новее.
/// </summary>
public class InventoryStorage
{
	private static InventoryStorage _instance;
	/// <summary>
	/// Length of the per-room count array; prizes whose roomId is outside 0..7 are left out of the
	/// room counts.
	/// </summary>
	private const int ROOMS_COUNT = 8;

	public ObscuredString inventory = string.Empty;
	public ObscuredString prizesInstalled = string.Empty;
	public ObscuredString notInstalledPrizes = string.Empty;
	public ObscuredString avatarElements = string.Empty;
	public ObscuredLong inventoryTime = 0;

	private SortedDictionary<int, int> inventoryMap = new SortedDictionary<int, int>();
	private SortedDictionary<int, int> notInstalledMap = new SortedDictionary<int, int>();
	private List<int> installedList = new List<int>();
	private List<int> avatarElementsList = new List<int>();

	private InventoryStorage()
	{
	}

	public static InventoryStorage Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new InventoryStorage();
			}
			return _instance;
		}
	}

	public void Init()
	{
		inventory = ObscuredPrefs.GetString("inventory", string.Empty);
		notInstalledPrizes = ObscuredPrefs.GetString("notInstalledPrizes", string.Empty);
		prizesInstalled = ObscuredPrefs.GetString("prizesInstalled", string.Empty);
		avatarElements = ObscuredPrefs.GetString("avatarElements", string.Empty);
		inventoryTime = ObscuredPrefs.GetLong("inventoryTime", 0L);

		inventoryMap = ParseCounts(inventory);
		notInstalledMap = ParseCounts(notInstalledPrizes);
		installedList = ParseIds(prizesInstalled);
		avatarElementsList = ParseIds(avatarElements);
	}

	/// <summary>
	/// Выигранный приз попадает и в инвентарь, и в список неразмещенных. Мебель (isPrize = false)
	/// сразу становится своей; с single = true предмет бывает только в одном экземпляре.
	/// </summary>
	public void AddNewInventoryItem(int id, bool isPrize, bool single = false)
	{
		// The single check looks at the current inventory count. An item whose count has already
		// fallen to zero through selling or installing can therefore be added again.
		if (single && IsInventoryContainsItem(id))
		{
			return;
		}
		Add(inventoryMap, id, 1);
		if (isPrize)
		{
			Add(notInstalledMap, id, 1);
		}
		SaveInventory();

		GooglePlayManager.get().SaveFirebaseInventory();
		if (isPrize)
		{
			GooglePlayManager.get().SaveFirebasePrizesNotInstalled();
		}
	}

	public bool IsInventoryContainsItem(int id)
	{
		return GetCountOfItem(id) > 0;
	}

	public int GetCountOfItem(int id)
	{
		int count;
		// TryGetValue leaves count at 0 for an absent id, which is the answer for items never
		// owned.
		inventoryMap.TryGetValue(id, out count);
		return count;
	}

	public int GetInventoryCount()
	{
		int total = 0;
		// Sums copies, not distinct ids: {12:2, 15:1} gives 3.
		foreach (var count in inventoryMap.Values)
		{
			total += count;
		}
		return total;
	}

	public void SellInventoryItem(int id)
	{
		// Furniture has no entry in notInstalledMap. Add with -1 then yields -1 and only removes
		// an absent key, so the same call serves both furniture and prizes.
		Add(inventoryMap, id, -1);
		Add(notInstalledMap, id, -1);
		SaveInventory();

		GooglePlayManager.get().SaveFirebaseInventory();
		GooglePlayManager.get().SaveFirebasePrizesNotInstalled();
	}

	/// <summary>
	/// Размещенный приз уходит из инвентаря (его счетчик уменьшается) в список размещенных.
	/// </summary>
	public void InstallPrize(int id)
	{
		Add(inventoryMap, id, -1);
		Add(notInstalledMap, id, -1);
		// Installed prizes are listed once per id. Installing a second copy of the same prize
		// lowers the counts but adds nothing here.
		if (!installedList.Contains(id))
		{
			installedList.Add(id);
		}
		SaveInventory();

		GooglePlayManager.get().SaveFirebaseInventory();
		GooglePlayManager.get().SaveFirebasePrizesInstalled();
		GooglePlayManager.get().SaveFirebasePrizesNotInstalled();
	}

	public bool IsPrizeInstalled(int id)
	{
		return installedList.Contains(id);
	}

	public int GetCountNotInstalledPrizes()
	{
		int total = 0;
		foreach (var count in notInstalledMap.Values)
		{
			total += count;
		}
		return total;
	}

	/// <summary>
	/// Кол-во неразмещенных призов по комнатам: индекс массива - PrizeData.roomId.
	/// Призы, которых нет в PrizeDataStorage, не считаются.
	/// </summary>
	public int[] GetCountNotInstalledPrizesOfRooms()
	{
		int[] counts = new int[ROOMS_COUNT];
		foreach (var pair in notInstalledMap)
		{
			PrizeData prize;
			if (PrizeDataStorage.Instance.prizesMap.TryGetValue(pair.Key, out prize)
				&& prize.roomId >= 0 && prize.roomId < ROOMS_COUNT)
			{
				counts[prize.roomId] += pair.Value;
			}
		}
		return counts;
	}

	public void AddNewAvatarElement(int id)
	{
		if (!avatarElementsList.Contains(id))
		{
			avatarElementsList.Add(id);
		}
		SaveAvatarElements();

		GooglePlayManager.get().SaveFirebaseAvatarElements();
	}

	public void RemoveAvatarElement(int id)
	{
		avatarElementsList.Remove(id);
		SaveAvatarElements();

		GooglePlayManager.get().SaveFirebaseAvatarElements();
	}

	public bool IsAvatarElementExist(int id)
	{
		return avatarElementsList.Contains(id);
	}

	/// <summary>
	/// Облачная копия новее: берутся ее кол-ва, предметов, которых в ней нет, больше нет.
	/// Время изменения не трогается.
	/// </summary>
	public void MergeInventory(string cloudInventory)
	{
		// MergeCounts replaces the local map wholesale. SaveInventory then rewrites all three
		// inventory strings from their current maps, including the ones not being merged.
		MergeCounts(inventoryMap, ParseCounts(cloudInventory));
		SaveInventory(false);
	}

	public void MergePrizesNotInstalled(string cloudPrizesNotInstalled)
	{
		MergeCounts(notInstalledMap, ParseCounts(cloudPrizesNotInstalled));
		SaveInventory(false);
	}

	public void MergePrizesInstalled(string cloudPrizesInstalled)
	{
		// The union only adds ids, so a merge never removes an installed prize or an avatar
		// element.
		MergeIds(installedList, ParseIds(cloudPrizesInstalled));
		SaveInventory(false);
	}

	public void MergeAvatarElements(string cloudAvatarElements)
	{
		MergeIds(avatarElementsList, ParseIds(cloudAvatarElements));
		SaveAvatarElements();
	}

	/// <summary>
	/// With updateTime false, inventoryTime keeps its stored value. This way a merge does not make
	/// the local copy look newer than the cloud copy it came from.
	/// </summary>
	private void SaveInventory(bool updateTime = true)
	{
		inventory = CountsToString(inventoryMap);
		notInstalledPrizes = CountsToString(notInstalledMap);
		prizesInstalled = IdsToString(installedList);
		ObscuredPrefs.SetString("inventory", inventory);
		ObscuredPrefs.SetString("notInstalledPrizes", notInstalledPrizes);
		ObscuredPrefs.SetString("prizesInstalled", prizesInstalled);
		if (updateTime)
		{
			inventoryTime = DateTime.Now.Ticks;
			ObscuredPrefs.SetLong("inventoryTime", inventoryTime);
		}
		ObscuredPrefs.Save();
	}

	private void SaveAvatarElements()
	{
		avatarElements = IdsToString(avatarElementsList);
		ObscuredPrefs.SetString("avatarElements", avatarElements);
		ObscuredPrefs.Save();
	}

	private static void Add(SortedDictionary<int, int> map, int id, int delta)
	{
		int count;
		map.TryGetValue(id, out count);
		// Counts are never kept at zero or below. For example, {12:1} with delta -1 gives 0, and
		// the key is removed, so the id also drops out of CountsToString.
		count += delta;
		if (count > 0)
		{
			map[id] = count;
		}
		else
		{
			map.Remove(id);
		}
	}

	private static void MergeCounts(SortedDictionary<int, int> local, SortedDictionary<int, int> cloud)
	{
		local.Clear();
		foreach (var pair in cloud)
		{
			local[pair.Key] = pair.Value;
		}
	}

	private static void MergeIds(List<int> local, List<int> cloud)
	{
		foreach (var id in cloud)
		{
			if (!local.Contains(id))
			{
				local.Add(id);
			}
		}
	}

	/// <summary>
	/// "12:2,15:1," -> {12:2, 15:1}; id без кол-ва считается за 1.
	/// </summary>
	private static SortedDictionary<int, int> ParseCounts(string str)
	{
		var map = new SortedDictionary<int, int>();
		// RemoveEmptyEntries drops the empty piece after the trailing comma, and an empty string
		// gives an empty map.
		foreach (var item in str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			var pair = item.Split(':');
			// Entries run through Add, so repeated ids are summed and non-positive counts vanish:
			// "7:1,7:2,5:0," parses to {7:3}. int.Parse throws FormatException on a non-numeric
			// part.
			int count = pair.Length > 1 ? int.Parse(pair[1]) : 1;
			Add(map, int.Parse(pair[0]), count);
		}
		return map;
	}

	private static string CountsToString(SortedDictionary<int, int> map)
	{
		string result = string.Empty;
		foreach (var pair in map)
		{
			// A SortedDictionary yields its keys in ascending order, so {15:1, 12:2} is written as
			// "12:2,15:1,".
			result += string.Format("{0}:{1},", pair.Key, pair.Value);
		}
		return result;
	}

	private static List<int> ParseIds(string str)
	{
		var list = new List<int>();
		foreach (var item in str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int id = int.Parse(item);
			// Duplicate ids in the stored string collapse to one. The list keeps first-seen order,
			// which IdsToString writes back unchanged.
			if (!list.Contains(id))
			{
				list.Add(id);
			}
		}
		return list;
	}

	private static string IdsToString(List<int> list)
	{
		string result = string.Empty;
		foreach (var id in list)
		{
			result += id + ",";
		}
		return result;
	}
}
