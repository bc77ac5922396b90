// Online through the realtime database and cloud sync (jobs 10 and 13), run from the start as players run
// them: programs sharing one network folder, each with its own data folder; then the settings and merge rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class FOnlineTests
{
	static IEnumerable<string> Lines(string commands)
	{
		foreach (string raw in commands.Split('\n'))
		{
			string line = raw.Trim();
			Match repeat = Regex.Match(line, @"^(wait \S+) x(\d+)$");
			int times = repeat.Success ? int.Parse(repeat.Groups[2].Value) : 1;
			for (int i = 0; i < times; i++)
				if (line.Length > 0)
					yield return repeat.Success ? repeat.Groups[1].Value : line;
		}
	}

	// runs the commands a line at a time, each waiting for its ">> done", so programs sharing the network folder take
	// turns in game time (each advances frames only on its own commands); returns what was printed since the last Do
	static string Do(Player p, string commands)
	{
		foreach (string line in Lines(commands))
			p.Send(line).Await();
		return p.Read();
	}

	// every program runs its own commands line by line, all at the same time, and all finish a line before the next
	static void Each(Player[] programs, Func<int, string> commands)
	{
		List<string>[] lines = programs.Select((p, i) => Lines(commands(i)).ToList()).ToArray();
		for (int k = 0; k < lines.Max(l => l.Count); k++)
		{
			for (int i = 0; i < programs.Length; i++)
				if (k < lines[i].Count)
					programs[i].Send(lines[i][k]);
			foreach (Player p in programs)
				p.Await();
		}
	}

	static void Each(Player[] programs, string commands)
	{
		Each(programs, i => commands);
	}

	// what a run seeded into the network folder: the database file as the database keeps it
	static void Seed(string net, string json)
	{
		string file = Path.Combine(net, "database.json");
		JsonObject root = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)).AsObject() : new JsonObject();
		foreach (KeyValuePair<string, JsonNode> kv in JsonNode.Parse(json).AsObject().ToList())
		{
			JsonNode value = kv.Value;
			value.Parent?.AsObject().Remove(kv.Key);
			root[kv.Key] = value;
		}
		File.WriteAllText(file, root.ToJsonString());
	}

	static JsonNode Database(string net)
	{
		return JsonNode.Parse(File.ReadAllText(Path.Combine(net, "database.json")));
	}

	static string UserId(string net)
	{
		JsonObject accounts = JsonNode.Parse(File.ReadAllText(Path.Combine(net, "accounts.json"))).AsObject();
		return (string)accounts.Single().Value["uid"];
	}

	static string Run(string data, string net, string commands)
	{
		using (Player p = new Player(net, data).Start())
			return Do(p, commands);
	}

	const string SignIn = "wait 1\nclick ButtonAchievements\nwait 1";

	[Fact]
	public void SignInMergesNameBalanceInventoryAndSeenQuestionsByTheirTimesAndWritesLocalChangesBack()
	{
		string data = Player.Fresh(), net = Player.Fresh();
		string first = Run(data, net, SignIn + "\nclick ButtonEditAvatar\nwait 0.5\ntype PlayerName Анна\nclick ButtonOk\nwait 0.5");
		Assert.Contains("Achievements opened", first);
		string uid = UserId(net);
		Assert.Equal("Анна", (string)Database(net)["users"][uid]["name"]);

		// the cloud is newer: its name, avatar, balance and prizes win
		Seed(net, "{\"users\":{\"" + uid + "\":{\"name\":\"Марина\",\"avatar\":\"0;1;0;0;0&1;0;0;0;0;0\",\"money_balance\":4321,\"money_balance_time\":700000000000000000,"
			+ "\"inventory\":\"501:1,\",\"prizes_not_installed\":\"501,\",\"inventory_time\":700000000000000000,"
			+ "\"questions_was2\":\"2001-2029,\",\"questions_was_time\":700000000000000000}}}");
		Run(data, net, SignIn);
		string menu = Run(data, net, "wait 1\nclick ButtonEditAvatar\nwait 1\nshow\nclick ButtonClose\nwait 1\nclick ButtonPlay\nwait 1\nclick ButtonSingle\nwait 12");
		Assert.Contains("PlayerNameText: Марина", menu);
		Assert.Contains("BadgeCount: 1", menu);
		for (int i = 1; i <= 4; i++)
			Assert.Contains("Balance/Digit" + i + ": \"" + i + "\"", menu);
		// every question but the last was seen on another device
		Assert.Contains("Question: Крупнейшая по площади страна Южной Америки", menu);

		// the cloud's balance is older and differs: the local one is written back
		JsonNode user = Database(net)["users"][uid];
		user["money_balance"] = 5;
		user["money_balance_time"] = 1;
		Seed(net, "{\"users\":{\"" + uid + "\":" + user.ToJsonString() + "}}");
		Run(data, net, SignIn);
		Assert.Equal(4321, (int)Database(net)["users"][uid]["money_balance"]);
	}

	static IEnumerable<XElement> Questions()
	{
		string xml = StringUtils.decrypt(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "xml", "questions2.xml")));
		return XDocument.Parse(xml).Root.Elements("question");
	}

	// the answer of the question the host drew: its id is the one the host has seen, as the code wrote it to the database
	static string Answer(string net)
	{
		string seen = Database(net)["users"].AsObject().Select(u => (string)u.Value["questions_was2"]).First(q => q != null);
		string id = seen.TrimEnd(',');
		return Questions().Single(q => (string)q.Attribute("id") == id).Attribute("answer").Value;
	}

	// a notebook letter that no answer holds
	static char WrongLetter()
	{
		return "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ".Last(c => Questions().All(q => !q.Attribute("answer").Value.Contains(c)));
	}

	static string Line(string output, string pattern)
	{
		return Regex.Match(output, "^.*" + pattern + ".*$", RegexOptions.Multiline).Value.TrimEnd('\r');
	}

	[Fact]
	public void ThreeProgramsMeetInOneRoomAndSeeEachOthersSpinLetterWordAndLeaving()
	{
		string net = Player.Fresh();
		// Boris's device writes decimals with a comma
		Player[] p = { new Player(net).Start(), new Player(net) { Culture = "de_DE.UTF-8" }.Start(), new Player(net).Start() };
		try
		{
			string[] names = { "Анна", "Борис", "Вера" };
			Each(p, i => "wait 1\nclick ButtonEditAvatar\ntype PlayerName " + names[i] + "\nclick ButtonOk\nwait 1\nclick ButtonPlay\nwait 1");
			for (int i = 0; i < 3; i++)
			{
				Do(p[i], "click ButtonOnlineRooms");
				Each(p, "wait 0.5 x2");
			}
			Each(p, "wait 0.5 x34");
			string question = Line(p[0].Output, "^Question: Тема: ");
			foreach (Player one in p)
			{
				Assert.Contains("Info: Тройка игроков сформирована! Скоро начнется игра.", one.Output);
				for (int i = 0; i < 3; i++)
					Assert.Contains("Name" + (i + 1) + ": " + names[i], one.Output);
				Assert.Contains(question, one.Output);
			}

			// Anna spins and names the first letter, then types a wrong word: every program sees it
			string answer = Answer(net);
			char letter = answer[0];
			Do(p[0], "press Wheel");
			Each(p, "wait 0.5 x21");
			Do(p[0], "click Grid/" + letter + "\nclick ButtonOk");
			Each(p, "wait 0.5 x14");
			string word = new string(answer.Select(c => c == letter ? c : 'Ы').ToArray());
			Do(p[0], "click ButtonAnswer\nwait 0.5\n" + string.Concat(answer.Where(c => c != letter).Select(c => "click Grid/Ы\n")) + "click ButtonOk");
			// Boris spins once the host has finished asking him (a spin during the speech leaves him deaf to the others until his next turn)
			Each(p, "wait 0.5 x18");
			string sector = Line(p[0].Output, "Анна.*азывайте букву!");
			Assert.NotEqual("", sector);
			foreach (Player other in p.Skip(1))
			{
				Assert.Contains(sector, other.Output);
				Assert.Contains("Says1: Буква «" + letter + "»!", other.Output);
				Assert.Contains("Letter: " + letter, other.Output);
				Assert.Contains("Says1: " + word, other.Output);
			}
			Assert.Contains("К сожалению, это неправильный ответ. Вы выбываете из игры.", p[0].Output);

			// Boris spins next; Vera leaves, counting a loss, and Boris sees her go
			int mark = p[1].Output.Length;
			Do(p[1], "press Wheel");
			Each(p, "wait 0.5 x18");
			string borisSector = Line(p[1].Output.Substring(mark), "^Leader: ");
			Do(p[2], "click ButtonExit");
			Assert.Contains("ConfirmMessage: Хотите покинуть игру? Вам будет засчитано поражение.", p[2].Output);
			Do(p[2], "click ButtonYes");
			Each(p, "wait 0.5 x2");
			Assert.NotEqual("", borisSector);
			Assert.Contains(borisSector, p[2].Output);
			Assert.Contains("Toast: Вера покинул игру.", p[1].Output);
			string vera = p[2].Output;
			Assert.Contains("PlayerNameText: Вера", vera.Substring(vera.LastIndexOf("click ButtonYes")));
		}
		finally
		{
			foreach (Player one in p)
				one.Dispose();
		}
	}

	// alone: spins, names the answer's first letter, then types the rest of the word
	static string WinAgainstBots(Player p, string net)
	{
		string answer = Answer(net);
		char letter = answer[0];
		return Do(p, "press Wheel\nwait 15\nclick Grid/" + letter + "\nclick ButtonOk\nwait 12\nclick ButtonAnswer\nwait 0.5\n"
			+ string.Concat(answer.Where(c => c != letter).Select(c => "click Grid/" + c + "\n")) + "click ButtonOk\nwait 15");
	}

	const string Leave = "click ButtonExit\nclick ButtonYes\nwait 1";

	[Fact]
	public void AloneThePlayerGetsBotsAfterTheSettingsWaitAndALeftGameIsOfferedBackForAVideo()
	{
		string net = Player.Fresh();
		Seed(net, "{\"settings\":{\"secondsWaitForBots\":5,\"rewardVideoMoneyAmount\":4500,\"helloween2018\":true}}");
		using (Player p = new Player(net).Start())
		{
			string waiting = Do(p, "wait 1\nclick ButtonPlay\nwait 1\nclick ButtonOnlineRooms\nwait 3");
			Assert.Contains("Info: Формирование тройки игроков...", waiting);
			Assert.DoesNotContain("Тройка игроков сформирована", waiting);
			string bots = Do(p, "wait 22");
			Assert.Contains("Info: Тройка игроков сформирована! Скоро начнется игра.", bots);
			Assert.Matches("Name2: \\S+\\s+Name3: \\S+", bots);
			Assert.Contains("Question: Тема: ", bots);
			Assert.Contains("Outfit: HostHalloween", bots);

			string won = WinAgainstBots(p, net);
			Assert.Contains("WinTitle: Раунд выигран!", won);
			Assert.Contains("Video: +4500 руб. за видео", won);
			string points = Regex.Match(won, "WinMessage: Очки: (\\d+)").Groups[1].Value;
			Assert.NotEqual("0", points);
			string kept = "(2 РАУНД, " + points + " очков)";
			Assert.Contains("Info: " + kept, Do(p, "click ButtonMenu\nwait 10\nclick ButtonPlay\nwait 1"));

			// leaving the next game loses the round; the menu offers it back for a video
			string offer = Do(p, "click ButtonOnlineRooms\nwait 3\nwait 22\n" + Leave);
			Assert.Contains("Message: Вам засчитан проигрыш в онлайн игре. Желаете восстановить(2 РАУНД " + points + " очков) за просмотр видео-рекламы?", offer);
			string accepted = Do(p, "click ButtonYes\nwait 1\nclick ButtonPlay\nwait 1");
			Assert.Contains("Ad: rewarded video shown", accepted);
			Assert.Contains("Toast: Раунд и очки восстановлены!", accepted);
			Assert.Contains("Info: " + kept, accepted);

			// the bots play their turns; then leaving and declining, the round and points are gone
			string bots2 = Do(p, "click ButtonOnlineRooms\nwait 3\nwait 22\npress Wheel\nwait 15\nclick Grid/" + WrongLetter() + "\nclick ButtonOk");
			for (int i = 0; i < 60 && !Regex.IsMatch(bots2, "Says2: Буква «.»!"); i++)
				bots2 += Do(p, "wait 0.5");
			Assert.Matches("Says2: Буква «.»!", bots2);
			string declined = Do(p, Leave + "\nclick ButtonNo\nwait 1\nclick ButtonPlay\nwait 1");
			Assert.Contains("Message: Вам засчитан проигрыш", declined);
			Assert.DoesNotContain("Ad: rewarded video shown", declined);
			Assert.Contains("OnlineRooms: Онлайн-комнаты\nInfo: (1 РАУНД)", declined);
		}
	}

	[Fact]
	public void WithAdsSwitchedOffALeftGameLosesItsRoundWithoutAnOffer()
	{
		string net = Player.Fresh();
		Seed(net, "{\"settings\":{\"secondsWaitForBots\":5,\"showAd\":false}}");
		using (Player p = new Player(net).Start())
		{
			Do(p, "wait 1\nclick ButtonPlay\nwait 1\nclick ButtonOnlineRooms\nwait 25");
			string won = WinAgainstBots(p, net);
			Assert.Contains("WinTitle: Раунд выигран!", won);
			Assert.DoesNotContain("за видео", won);
			string menu = Do(p, "click ButtonMenu\nwait 10\nclick ButtonPlay\nwait 1\nclick ButtonOnlineRooms\nwait 25\n" + Leave + "\nclick ButtonPlay\nwait 1");
			Assert.DoesNotContain("Рекламная пауза", menu);
			Assert.DoesNotContain("Вам засчитан проигрыш", menu);
			Assert.Contains("OnlineRooms: Онлайн-комнаты\nInfo: (1 РАУНД)", menu);
		}
	}

	[Fact]
	public void WithNoWaitForBotsSetTheLoneProgramKeepsWaitingAndExitsLeavingTheRoom()
	{
		string net = Player.Fresh();
		using (Player p = new Player(net).Start())
		{
			string waiting = Do(p, "wait 1\nclick ButtonPlay\nwait 1\nclick ButtonOnlineRooms\nwait 60");
			Assert.Contains("Player1: Гость", waiting);
			Assert.DoesNotContain("Тройка игроков сформирована", waiting);
			Assert.NotNull(Database(net)["rooms"]);
			Assert.Contains("Play: Играть", Do(p, "click ButtonExit\nwait 1"));
			Assert.Null(Database(net)?["rooms"]);
		}
	}

	[Fact]
	public void AfterAnEarlierRoomWasEmptiedTheNextPlayerJoinsTheLastRoom()
	{
		// today's first room emptied and was deleted; the second waits with one player
		string net = Player.Fresh(), today = DateTime.Now.ToString("yyyy_M_d");
		Seed(net, "{\"rooms\":{\"" + today + "\":{\"2\":{\"room2\":{\"player1\":{\"id\":\"x\",\"name\":\"Ирина\",\"avatar\":\"0;1;0;0;0&1;0;0;0;0;0\",\"points\":0}}}}}}");
		string waiting = Run(Player.Fresh(), net, "wait 1\nclick ButtonPlay\nwait 1\nclick ButtonOnlineRooms\nwait 8");
		Assert.Contains("Player1: Ирина", waiting);
		Assert.Contains("Player2: Гость", waiting);
	}
}
