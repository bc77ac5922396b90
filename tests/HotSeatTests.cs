// Job 9, the hot-seat game for three, played from the start command, and the saved hot-seat game
// (MPManager) left, continued after a restart, and started anew.
using System;
using System.IO;
using System.Text.Json;
using Xunit;

public class HotSeatTests
{
	// from the menu to the three players' screen (no saved hot-seat game: no dialog)
	const string Setup = @"
click ButtonPlay
wait 1
click ButtonHotSeat
wait 1
";

	static void InOrder(string output, params string[] lines)
	{
		int at = 0;
		foreach (string line in lines)
		{
			int found = output.IndexOf(line, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "missing after " + at + ": " + line + "\n" + output);
			at = found + line.Length;
		}
	}

	static string Saved(Player player, string key)
	{
		// GetProperty throws if prefs.json has no strings section or no such key, so a missing
		// saved value fails the test rather than returning null.
		JsonElement strings = JsonDocument.Parse(File.ReadAllText(Path.Combine(player.Data, "prefs.json"))).RootElement.GetProperty("strings");
		return strings.GetProperty(key).GetString();
	}

	[Fact]
	public void ThreePlayersAreNamedAndDressedAndPlayARoundInTurn()
	{
		Player player = new Player();
		// Player2 is edited through its own dialog, where ArrowRight changes a part, and names 1
		// and 3 are typed directly. Setup is appended after the finished game so the same run
		// shows the setup screen again.
		string output = player.Play(Setup + @"
click Player2/ButtonEdit
wait 1
click ArrowRight
type Player2/InputName Петя
click ButtonOk
wait 1
type Player1/InputName Вася
type Player3/InputName Маша
click ButtonStart
wait 15
press Wheel
wait 12
press Wheel
wait 12
click Cell1
wait 10
press Wheel
wait 12
click Ю
click ButtonOk
wait 8
press Wheel
wait 12
click Р
click ButtonOk
wait 8
click ButtonAnswer
wait 2
click Е
click И
click Н
click Г
click О
click В
click ButtonOk
wait 20
" + Setup);
		InOrder(output,
			"PlayerName2: Игрок2", "PlayerName3: Игрок3", "Page: 2/", "PlayerName2: Петя",
			"Round: 3 игрока", "Leader: Добрый вечер, дорогие друзья! Мы начинаем игру!",
			"Name1: Вася", "Name2: Петя", "Name3: Маша", "Question: Пролив между Азией и Северной Америкой",
			"Leader: Вася, вращайте, пожалуйста, барабан!", "Сектор «Банкрот»!",
			"Leader: Петя, прошу Вас, вращайте барабан.", "Сектор «Плюс»!", "Says2: Откройте 1-ю букву!", "Letter: Б",
			"Says2: Буква «Ю»!", "Leader: Маша, вращайте, пожалуйста, барабан!", "Says3: Буква «Р»!", "Points3: 00000450",
			"Typed: Е", "Typed: В", "Leader: Да! И это правильный ответ! Вы отгадали слово!", "Leader: Спасибо за игру! До новых встреч!",
			"Play: Играть",
			// the finished game is not offered to continue: the names stay, the setup opens at once
			">> done: click ButtonPlay", "PlayerName1: Вася", "PlayerName2: Петя", "PlayerName3: Маша");
		Assert.DoesNotContain("Хотите продолжить", output);
		// Петя's new hair is what MPManager keeps
		Assert.StartsWith("Петя#0#", Saved(player, "MPplayer1"));
		// The listed fragment must be absent from the saved value, so an unchanged appearance
		// after the arrow click fails.
		Assert.DoesNotContain("#0;0;1;1;0;0;3;2;", Saved(player, "MPplayer1"));
	}

	[Fact]
	public void ALeftGameContinuesAfterARestartOrStartsAnewWithTheSameNames()
	{
		Player player = new Player();
		// Вася misses, Петя opens А, and they leave
		player.Play(Setup + @"
type Player1/InputName Вася
type Player2/InputName Петя
click ButtonStart
wait 15
press Wheel
wait 12
click Б
click ButtonOk
wait 8
press Wheel
wait 12
click А
click ButtonOk
wait 10
click ButtonExit
wait 1
click ButtonYes
wait 5");

		// ButtonYes on the mode dialog takes the saved game. The game is left again at once, so
		// the run after it still finds a saved game to decline.
		string continued = player.Play(Setup + "click ButtonYes\nwait 15\nclick ButtonExit\nwait 1\nclick ButtonYes\nwait 5");
		InOrder(continued, "Message: Хотите продолжить игру или начать новую?", "Yes: Продолжить", "No: Новая игра",
			"Leader: Продолжаем игру!", "Letter: А", "Name1: Вася", "Points2: 00001350", "Name2: Петя", "Name3: Игрок3",
			"Question: Материк, покрытый толстым слоем льда", "Leader: Петя, ");
		// A continued game skips the opening greeting.
		Assert.DoesNotContain("Добрый вечер", continued);

		// ButtonNo starts a new game but keeps the typed names. Neither the 1350 points nor the
		// saved question may come back.
		string anew = player.Play(Setup + "click ButtonNo\nwait 1\nclick ButtonStart\nwait 15");
		InOrder(anew, "Message: Хотите продолжить игру или начать новую?", ">> done: click ButtonNo",
			"PlayerName1: Вася", "PlayerName2: Петя", "Leader: Добрый вечер, дорогие друзья! Мы начинаем игру!",
			"Name1: Вася", "Name2: Петя", "Leader: Вася, вращайте, пожалуйста, барабан!");
		Assert.DoesNotContain("Points2: 00001350", anew);
		Assert.DoesNotContain("Материк", anew);
	}
}
