// Job 12, the rooms: run as a player runs them, from the menu.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

public class RoomTests
{
	const string ToKitchen = "click ButtonRooms\nwait 1\nclick ButtonKitchen\nwait 1\n";

	[Fact]
	public void RoomOpensFromTheMenuShowsTheShopAndLeaves()
	{
		string output = new Player().Play(ToKitchen + @"
show
click ButtonShop
show
click Table
wait 1.5
click PriceTag
wait 1
click ButtonShop
show
click ButtonChangeRoom
wait 1
click ButtonGarage
wait 1
show
click ButtonExit
wait 1
show");
		Assert.DoesNotContain("\n! ", output);
		string[] shows = Regex.Split(output, ">> done: show");
		// each piece ends with a listing; nothing owned: no furniture; in the shop every piece and prize is there to tap
		Assert.DoesNotContain("Room/Table", shows[0]);
		Assert.Contains("Room/Table [on]", shows[1]);
		Assert.Contains("Room/Prizes/Prize112 [on]", shows[1]);
		Assert.Contains("Name: Стол", output);
		Assert.Contains("Price: 800 руб.", output);
		// a balance of 0 buys nothing
		Assert.DoesNotContain("Room/Table", shows[2]);
		Assert.Contains("Canvas/Panel/PanelMoney/Digit4: \"0\"", shows[2]);
		Assert.Contains("Canvas/Panel/ButtonShop", shows[3]);
		Assert.DoesNotContain("Room/Workbench", shows[3]);
		Assert.Contains("Canvas/PanelMainMenu/Group/ButtonRooms", shows[4]);
	}

	[Fact]
	public void MoneyWonInAGameBuysFurnitureThatStaysOwned()
	{
		// the first run reads the question the seed gives, the second answers it
		string start = "click ButtonPlay\nwait 1\nclick ButtonSingle\nwait 25\n";
		string answer = Answer(new Player().Play(start));
		string letters = string.Concat(answer.Select(c => "click " + c + "\n"));
		string output = new Player().Play(start + "click ButtonAnswer\n" + letters + @"
click ButtonOk
wait 10
click ButtonVideo
wait 3
click ButtonMenu
wait 3
" + ToKitchen + @"
click ButtonShop
click Table
wait 1.5
click PriceTag
click ButtonShop
click ButtonExit
wait 3
" + ToKitchen + "show");
		Assert.DoesNotContain("\n! ", output);
		string room = output.Substring(output.LastIndexOf("click ButtonKitchen"));
		// 3000 for the video, 800 for the table
		Assert.Contains("Digit3: 2\nDigit4: 2", output.Replace("\r", ""));
		Assert.Contains("Room/Table [on]", room);
		Assert.Contains("Canvas/Panel/ButtonScreenPost [on]", room);
		Assert.Contains("Canvas/Panel/PanelMoney/Digit4: \"2\"", room);
	}

	[Fact]
	public void WonPrizesArePlacedOnTheirFurnitureOrSoldAndTheRoomIsPosted()
	{
		// the player's saved state: 1000 on the balance, two kitchen prizes and a bedroom one won
		Player player = new Player();
		File.WriteAllText(Path.Combine(player.Data, "prefs.json"),
			"{\"ints\":{\"moneyBalance\":1000},\"strings\":{\"inventory\":\"111:1,112:1,121:1,\",\"notInstalledPrizes\":\"111:1,112:1,121:1,\"}}");
		string output = player.Play(@"
click ButtonAchievements
wait 1
" + ToKitchen + @"
click ButtonPrizes
click Row-prize112
click ButtonPlace
wait 3
click PriceTag
click ButtonPrizes
click ButtonPrizes
click Row-prize112
click ButtonPlace
wait 3
click ButtonShop
show
click ButtonScreenPost
wait 5
click ButtonPrizes
click ButtonPrizes
click Row-prize111
click ButtonSell
click ButtonNo
click Row-prize111
click ButtonSell
click ButtonYes
wait 1
show
click ButtonChangeRoom
wait 1
show");
		Assert.DoesNotContain("\n! ", output);
		string[] shows = Regex.Split(output.Replace("\r", ""), ">> done: show");
		// badges count the prizes not placed, per room
		Assert.Matches("Kitchen: Кухня\\s+BadgeCount: 2\\s+Bedroom: Спальня\\s+BadgeCount: 1", shows[0]);
		// the coffee maker needs the table: its price tag comes with the message, and buying it takes 800
		Assert.Contains("Name: Стол", shows[0]);
		Assert.Contains("NeedToBuyText: Сначала купите мебель для этого приза", shows[0]);
		Assert.Contains("Digit3: 2\nDigit4: 0", shows[0]);
		// placed: on show outside the shop, gone from the list, and the post button is there
		Assert.Contains("Room/Table [on]", shows[0]);
		Assert.Contains("Room/Prizes/Prize112 [on]", shows[0]);
		Assert.DoesNotContain("Content/Row-prize112", shows[0]);
		Assert.Contains("Canvas/Panel/ButtonScreenPost [on]", shows[0]);
		// the post logs in first, shares the screenshot and unlocks its achievement
		Assert.Matches("VK: logged in[\\s\\S]+Shared: Моя комната", shows[1]);
		Assert.Contains("Achievement unlocked: CgkIh5u95r8WEAIQIw", shows[1]);
		// selling asks first: "no" keeps it, "yes" adds its price to the balance
		Assert.Contains("ConfirmMessage: Хотите продать \"Микроволновая печь\" за 400 руб.?", shows[1]);
		Assert.DoesNotContain("Content/Row-prize111", shows[1]);
		Assert.Contains("Canvas/Panel/PanelMoney/Digit3: \"6\"", shows[1]);
		Assert.Contains("ButtonBedroom/Badge/BadgeCount: \"1\"", shows[2]);
		Assert.DoesNotContain("ButtonKitchen/Badge", shows[2]);
	}

	// the answer to the first question the run printed, from the game's question files
	static string Answer(string output)
	{
		string question = Regex.Match(output, "Question: (.+)").Groups[1].Value.Trim();
		foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "xml")))
			foreach (XElement q in XDocument.Parse(StringUtils.decrypt(File.ReadAllText(file))).Descendants("question"))
				if ((string)q.Attribute("text") == question)
					return (string)q.Attribute("answer");
		throw new Exception("no answer for " + question);
	}
}
