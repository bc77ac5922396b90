// The storage rules the jobs rest on, through the game's own classes in this process.
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

[Collection("game state in this process")]
public class RulesTests
{
	static RulesTests()
	{
		HostSettings.DataPath = Player.Fresh();
		HostSettings.ResourcesPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
	}

	[Fact]
	public void InventoryCountsInstallsSellsAndMergesFromTheCloud()
	{
		InventoryStorage inventory = InventoryStorage.Instance;
		inventory.Init();
		inventory.AddNewInventoryItem(501, true);
		inventory.AddNewInventoryItem(501, true);
		inventory.AddNewInventoryItem(7, false, true);
		inventory.AddNewInventoryItem(7, false, true);
		Assert.Equal(3, inventory.GetInventoryCount());
		Assert.Equal(2, inventory.GetCountNotInstalledPrizes());

		inventory.InstallPrize(501);
		inventory.SellInventoryItem(501);
		Assert.True(inventory.IsPrizeInstalled(501));
		Assert.False(inventory.IsInventoryContainsItem(501));
		Assert.Equal(0, inventory.GetCountNotInstalledPrizes());

		// what was saved comes back after a restart
		string saved = inventory.inventory;
		inventory.Init();
		Assert.Equal(saved, (string)inventory.inventory);
		Assert.True(inventory.IsPrizeInstalled(501));

		// the cloud's counts win and ids it lacks are gone, installed lists are joined
		inventory.MergeInventory("9:1,");
		inventory.MergePrizesInstalled("502,");
		Assert.Equal(0, inventory.GetCountOfItem(7));
		Assert.Equal(1, inventory.GetCountOfItem(9));
		Assert.True(inventory.IsPrizeInstalled(501) && inventory.IsPrizeInstalled(502));
	}

	[Fact]
	public void QuestionFilesDecodeAndSeenQuestionsAreSkippedThenReset()
	{
		Assert.Equal("Слово <и> знак", StringUtils.decrypt(StringUtils.encrypt("Слово <и> знак")));
		QuestionsStorage questions = QuestionsStorage.Instance;
		var level = questions.getQuestions()[2];
		Assert.True(level.Count > 1);
		Assert.All(level.Values, q => Assert.Matches("^[А-ЯЁ]+$", q.answer));

		// every id but the last seen: the next question is the last one, stored as one range
		int[] ids = level.Keys.OrderBy(id => id).ToArray();
		ObscuredPrefs.SetString(UserDataManager.get().Key("questionsWas", 2), string.Join(",", ids.Take(ids.Length - 1)));
		UserDataManager.get().category = 2;
		questions.BaseInit(true);
		Assert.Equal(ids.Last(), questions.GetNewQuestionId(2));
		string seen = ObscuredPrefs.GetString(UserDataManager.get().Key("questionsWas", 2), "");
		Assert.DoesNotContain(",", seen.TrimEnd(','));

		// all seen: the list starts over
		int next = questions.GetNewQuestionId(2);
		Assert.Contains(next, ids);
		Assert.Equal(next + ",", ObscuredPrefs.GetString(UserDataManager.get().Key("questionsWas", 2), ""));

		// all seen, with an id the level no longer holds: the list starts over as well
		ObscuredPrefs.SetString(UserDataManager.get().Key("questionsWas", 2), string.Join(",", ids) + "," + (ids.Last() + 1));
		questions.BaseInit(true);
		Assert.Contains(questions.GetNewQuestionId(2), ids);
	}

	[Fact]
	public void APlayerIsSavedAsHashSeparatedFieldsAndReadBackFromFullShortOrEmptyForms()
	{
		PlayerData saved = new PlayerData("Анна", 700, false) { npc = true, outFromGame = true, avatar = "1;2;" };
		PlayerData read = new PlayerData(saved.ToString());
		Assert.Equal("Анна#700#1;2;#0#1#1", saved.ToString());
		Assert.True(read.npc && read.outFromGame && read.IsMan() && !read.me);
		Assert.Equal(700, (int)read.points);

		PlayerData shortForm = new PlayerData("Иван#50#0;#1");
		Assert.True(shortForm.me && !shortForm.npc && !shortForm.IsMan());
		Assert.Equal("Гость", new PlayerData("").name);
	}
}
