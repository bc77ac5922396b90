// The main menu, categories, settings, avatar editor and mode choice, played from the start command.
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class MenuTests
{
	// what the device remembers of this player, as if from earlier games
	static Player WithPrefs(string json)
	{
		// The prefs file is written before the first run, so the game starts as if these values
		// had been saved earlier.
		Player player = new Player();
		File.WriteAllText(Path.Combine(player.Data, "prefs.json"), json);
		return player;
	}

	static Player WithSettings(string settings)
	{
		Player player = new Player();
		// The settings object is wrapped in a database.json in the player's Net folder, which
		// these tests read as the online settings.
		File.WriteAllText(Path.Combine(player.Net, "database.json"), "{\"settings\":" + settings + "}");
		return player;
	}

	static string Prefs(Player player)
	{
		// The checks below match raw JSON substrings such as "\"musicVolume\":0.25", so they
		// depend on the saved file having no spaces.
		return File.ReadAllText(Path.Combine(player.Data, "prefs.json"));
	}

	[Fact]
	public void MenuOpensSignsInForAchievementsAndLeaderboardsAndEscapeQuits()
	{
		string output = new Player().Play(@"
wait 1
click ButtonAchievements
wait 1
click ButtonHighscores
wait 1
click ButtonCategories
wait 1
key Escape
wait 1
key Escape
show");
		Assert.Contains("Category: Вопросы для эрудитов", output);
		Assert.Contains("Signed in to Google Play Games", output);
		Assert.Contains("Achievements opened", output);
		Assert.Contains("Leaderboards opened", output);
		// the first Escape closes the categories, the second quits before the next command
		Assert.Single(Regex.Matches(output, ">> done: key Escape"));
		Assert.DoesNotContain(">> done: show", output);
	}

	[Fact]
	public void BadgeCountsPrizesToPlaceAndAWonRoundUnlocksVoteAndGroup()
	{
		// won_round 1 and two not-yet-placed prizes of kind 501 give a badge count of 2.
		string output = WithPrefs("{\"ints\":{\"won_round\":1},\"strings\":{\"inventory\":\"501:2,\",\"notInstalledPrizes\":\"501:2,\"}}").Play(@"
wait 1
click ButtonVote
click ButtonGroup
wait 1
show");
		Assert.Contains("BadgeCount: 2", output);
		Assert.Contains("Open URL: https://play.google.com/store/apps/details?id=com.example.quizwheel", output);
		Assert.Contains("Open URL: https://vk.com/club100000000", output);
		// The "[on]" marker is checked for each button on its own: ButtonVote must show it and
		// ButtonGroup must not.
		Assert.DoesNotContain("ButtonGroup [on]", output);
		Assert.Contains("ButtonVote [on]", output);
	}

	[Fact]
	public void PickedCategoryIsShownAndKeptAfterARestart()
	{
		Player player = new Player();
		string first = player.Play("wait 1\nclick ButtonCategories\nwait 1\nclick ButtonKids\nwait 1");
		Assert.Contains("Kids: Вопросы для детей", first);
		Assert.Contains("Category: Вопросы для детей", first);
		// A second Play is a restart over the same data folder, so the category must have come
		// from the saved prefs.
		string second = player.Play("wait 1");
		Assert.Contains("Category: Вопросы для детей", second);
	}

	[Fact]
	public void SettingsShowVersionAndUserIdOpenPolicyAndSaveOnClose()
	{
		Player player = new Player();
		string output = player.Play(@"
wait 1
click ButtonAchievements
wait 1
click ButtonSettings
wait 1
slide Music 0.25
slide Effects 0.5
slide Speech 0.75
slide SpeechSpeed 1.25
click ButtonPolicy
click ButtonClose
wait 1");
		Assert.Contains("Version: Ver. 1.0", output);
		Assert.Matches("UserIdText: IkP\\w+", output);
		Assert.Contains("Open URL: https://policy.example/p/201.html", output);
		// Prefs are read after the run ends, so these values were written when ButtonClose shut
		// the settings.
		string prefs = Prefs(player);
		Assert.Contains("\"musicVolume\":0.25", prefs);
		Assert.Contains("\"fxVolume\":0.5", prefs);
		Assert.Contains("\"speechVolume\":0.75", prefs);
		Assert.Contains("\"speechSpeed\":1.25", prefs);
	}

	[Fact]
	public void EditedNameAndAvatarAreSavedAcrossARestart()
	{
		Player player = new Player();
		string first = player.Play(@"
wait 1
click ButtonEditAvatar
wait 1
type PlayerName Вася
click TabEyes
click ArrowRight
click ButtonOk
wait 1");
		// The third "Page:" line in the first run is the eyes page after ArrowRight. The second
		// run must show that same page when the eyes tab opens.
		string eyes = Regex.Matches(first, "Page: (\\d+/\\d+)")[2].Groups[1].Value;
		Assert.Contains("Name: Вася", first);
		string second = player.Play("wait 1\nclick ButtonEditAvatar\nwait 1\nclick TabEyes");
		Assert.Contains("Name: Вася", second);
		Assert.Contains("PlayerNameText: Вася", second);
		Assert.Contains("Page: " + eyes, second);
	}

	[Fact]
	public void ModeChoiceShowsInfoLinesAndOfflineOnlineButtonsAskForAConnection()
	{
		string output = new Player().Play(@"
wait 1
click ButtonPlay
wait 1
click ButtonOnline
wait 1
click ButtonYes
wait 1
click ButtonOnlineRooms
wait 1
show
click ButtonYes
click ButtonOnline
wait 1
show", "--offline");
		// Both mode screens reached in the offline run show the round-only Info line, one per
		// screen.
		Assert.Equal(2, Regex.Matches(output, "Info: \\(1 РАУНД\\)").Count);
		Assert.Contains("Message: Проверьте наличие подключения к интернету.", output);
		Assert.Contains("Yes: Хорошо", output);
		Assert.Contains("PanelConfirmation/Message: \"Проверьте наличие подключения к интернету.\"", output);
		Assert.DoesNotContain("PanelConfirmation/Buttons/ButtonNo", output);
		// closed and at once opened again, the dialog stays
		Assert.Contains("PanelConfirmation/Message", output.Substring(output.LastIndexOf(">> done: click ButtonOnline")));
	}

	[Fact]
	public void NewerVersionInTheSettingsOffersAnUpdateInTheMenuAndBeforeOnlinePlay()
	{
		// A settings version of 30 makes the game offer an update twice: once before online play
		// with the longer message, and once from ButtonUpdate in the menu.
		string output = WithSettings("{\"version\":30}").Play(@"
wait 1
click ButtonAchievements
wait 1
click ButtonPlay
wait 1
click ButtonOnline
wait 1
click ButtonNo
wait 1
key Escape
wait 1
click ButtonUpdate
wait 1
click ButtonYes
wait 1");
		Assert.Contains("Message: Доступна новая версия игры. Для игры в режиме 'Онлайн' необходимо обновить игру. Желаете обновить?", output);
		Assert.Contains("Update: Обновить", output);
		Assert.Contains("Message: Доступна новая версия игры. Желаете обновить?", output);
		Assert.Contains("Open URL: https://play.google.com/store/apps/details?id=com.example.quizwheel", output);
	}

	[Fact]
	public void TechnicalWorksStopBothOnlineModes()
	{
		string output = WithSettings("{\"techWorks\":true,\"techWorksFO\":true}").Play(@"
wait 1
click ButtonAchievements
wait 1
click ButtonPlay
wait 1
click ButtonOnline
wait 1
click ButtonYes
wait 1
click ButtonOnlineRooms
wait 1
show");
		Assert.Contains("Message: Ведутся технические работы на сервере. Попробуйте, пожалуйста, позже.", output);
		Assert.Contains("PanelConfirmation/Message: \"Ведутся технические работы", output);
		// No "Scene " line means neither online mode loaded another scene.
		Assert.DoesNotContain("Scene ", output);
	}

	[Fact]
	public void EscapeClosesTheEditorThenTheSettingsBeforeQuitting()
	{
		string output = new Player().Play(@"
wait 1
click ButtonEditAvatar
wait 1
key Escape
wait 1
click ButtonSettings
wait 1
slide Music 0.5
key Escape
wait 1
key Escape
show");
		// Three Escapes yield two "done" lines: the editor closes, then the settings close, and
		// the third press quits before printing.
		Assert.Equal(2, Regex.Matches(output, ">> done: key Escape").Count);
		Assert.DoesNotContain(">> done: show", output);
	}

	[Fact]
	public void SettingsLeftOpenAtQuitAreNotSaved()
	{
		Player player = new Player();
		// Music is moved but the settings are never closed before the run ends, so prefs.json must
		// not gain musicVolume.
		player.Play("wait 1\nclick ButtonSettings\nwait 1\nslide Music 0.25\nwait 1");
		Assert.DoesNotContain("musicVolume", Prefs(player));
	}

	[Fact]
	public void GameMoneyPartIsBoughtFromTheBalanceAndKept()
	{
		Player player = WithPrefs("{\"ints\":{\"moneyBalance\":5000}}");
		// With a balance of 5000 and a hat priced 3000, the balance's Digit4 goes from 5 to 2,
		// since 5000 − 3000 = 2000.
		string first = player.Play(@"
wait 1
click ButtonEditAvatar
wait 1
click ButtonMan
click TabHat
click ArrowLeft
wait 1
click ButtonBuy
wait 1
click ButtonOk
wait 1");
		Assert.Contains("PriceGameMoneyText: 3000", first);
		Assert.Contains("Digit4: 5", first);
		Assert.Contains("Digit4: 2", first);
		// On the restart the hat tab opens on page 5/5 with OK enabled and no buy button, so the
		// bought part is owned and kept.
		string second = player.Play("wait 1\nclick ButtonEditAvatar\nwait 1\nclick TabHat\nwait 1\nshow");
		Assert.Contains("Digit4: 2", second);
		Assert.Contains("Page: 5/5", second);
		Assert.Contains("PlayerEdit/ButtonOk [on]", second);
		Assert.DoesNotContain("PlayerEdit/ButtonBuy", second);
	}

	[Fact]
	public void TooLittleMoneySaysSoAndTheLockedPartIsNotKept()
	{
		Player player = new Player();
		// A fresh player cannot pay 2000, so the purchase is refused. Switching tabs away and back
		// returns the glasses to page 1/4.
		string first = player.Play(@"
wait 1
click ButtonEditAvatar
wait 1
click ButtonMan
click TabGlasses
click ArrowLeft
wait 1
click ButtonBuy
wait 1
click ButtonYes
wait 1
click TabHair
click TabGlasses
wait 1
show");
		Assert.Contains("PriceGameMoneyText: 2000", first);
		Assert.Contains("Message: У Вас недостаточно игровых денег для покупки!", first);
		Assert.Contains("Yes: Понятно", first);
		// leaving the tab steps back from the locked part
		Assert.Contains("PlayerEdit/Pages/Page: \"1/4\"", first);
		Assert.Contains("PlayerEdit/ButtonOk [on]", first);
	}

	[Fact]
	public void StorePartIsAnsweredUnpaidAndNeedsAConnection()
	{
		// Online, the store answers "payment declined" and the buy button stays on. The offline
		// run below never reaches the store and shows the connection message instead.
		string online = new Player().Play(@"
wait 1
click ButtonEditAvatar
wait 1
click ButtonMan
click TabHat
click ArrowRight
wait 1
click ButtonBuy
wait 1
show");
		Assert.Contains("Store: avatar.man.hat1 payment declined", online);
		Assert.Contains("PlayerEdit/ButtonBuy [on]", online);
		string offline = new Player().Play(@"
wait 1
click ButtonEditAvatar
wait 1
click ButtonMan
click TabHat
click ArrowRight
wait 1
click ButtonBuy
wait 1", "--offline");
		Assert.Contains("Message: Проверьте наличие подключения к интернету.", offline);
		Assert.DoesNotContain("Store:", offline);
	}

	[Fact]
	public void SexSwitchChangesThePartListsAndANameIsSavedOnlyWhileEditing()
	{
		Player player = new Player();
		// The name is typed in the menu before the editor opens, and the editor is closed with
		// ButtonClose. After the restart the name reads Гость, so neither change was saved.
		string first = player.Play(@"
wait 1
type PlayerName Петя
click ButtonEditAvatar
wait 1
click ButtonMan
click TabHair
click ButtonWoman
click ButtonClose
wait 1");
		// the man has eight hairstyles, the woman ten
		Assert.Matches("Page: \\d+/8", first);
		Assert.Matches("Page: \\d+/10", first);
		string second = player.Play("wait 1");
		Assert.Contains("PlayerNameText: Гость", second);
	}

	[Fact]
	public void EachCategoryKeepsItsOwnGameInProgress()
	{
		string output = new Player().Play(@"
wait 1
click ButtonPlay
wait 1
click ButtonSingle
wait 8
click ButtonExit
wait 1
click ButtonYes
wait 3
click ButtonCategories
wait 1
click ButtonKids
wait 1
click ButtonPlay
wait 1
show
key Escape
wait 1
click ButtonCategories
wait 1
click ButtonErudites
wait 1
click ButtonPlay
wait 1
click ButtonSingle
wait 1
click ButtonNo
wait 3");
		// Searching starts where the kids category is shown, so the earlier single game for the
		// erudites is left out.
		string kids = output.Substring(output.IndexOf("Category: Вопросы для детей"));
		Assert.Contains("ButtonSingle/Single: \"Один игрок\"", kids);
		// Before "show", the kids single button has no Info line because that category has no game
		// in progress. The "0 очков" Info and the continue dialog come from the erudites' game
		// left earlier.
		Assert.DoesNotContain("ButtonSingle/Info", kids.Substring(0, kids.IndexOf(">> done: show")));
		Assert.Contains("Info: (1 РАУНД, 0 очков)", kids);
		Assert.Contains("Message: Хотите продолжить игру или начать новую?", kids);
		Assert.Contains("No: Новая игра", kids);
	}
}
