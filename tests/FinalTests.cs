// Jobs 7 and 8: the final's prize choice and the super game, and a game left through the exit dialog and
// continued, also after the program was restarted; played as a player types it, read from what it prints.
using System;
using System.IO;
using System.Text.Json.Nodes;
using Xunit;

// One run from the menu through the four rounds to the final's prize list; the tests go on from its saved game.
public class FinalRun
{
	public readonly string Output, Data;

	public FinalRun()
	{
		// each round: the wait for the player's turn, then the word typed on the board
		string script = "wait 2\nclick ButtonPlay\nwait 1\nclick ButtonSingle";
		string[] rounds = { "45 КОЛУМБ", "29 ЖЕЛЕЗО", "63 БИОЛОГИЯ", "10 ДИЕЗ" };
		foreach (string round in rounds)
		{
			string[] parts = round.Split(' ');
			script += "\nwait " + parts[0] + "\nclick ButtonAnswer\nwait 2\nclick " + string.Join("\nclick ", parts[1].ToCharArray()) + "\nclick ButtonOk\nwait 10";
			script += round == rounds[3] ? "\nwait 10" : "\nclick ButtonNext";
		}
		// then, in the same run, a letter is named in the super game, the game left and continued, the letter named again
		string super = "\nclick Prize132/Check\nclick ButtonConfirm\nwait 20\nclick ButtonLeft\nwait 12\npress Wheel\nwait 25\nclick Д\nclick ButtonOk\nwait 8";
		string again = "\nclick ButtonExit\nclick ButtonYes\nwait 3\nclick ButtonPlay\nwait 1\nclick ButtonSingle\nwait 1\nclick ButtonYes\nwait 12\nclick Д\nclick ButtonOk";
		Player player = new Player();
		player.Start().Send(script).Await();
		Data = FinalTests.CopyOf(player.Data).Data;
		Output = player.Send(super + again).Finish();
	}
}

public class FinalTests : IClassFixture<FinalRun>
{
	readonly FinalRun final;

	public FinalTests(FinalRun final)
	{
		this.final = final;
	}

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

	// a player whose data folder holds a copy of another's saved game
	internal static Player CopyOf(string data)
	{
		Player player = new Player();
		foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
		{
			string to = Path.Combine(player.Data, Path.GetRelativePath(data, file));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(file, to, true);
		}
		return player;
	}

	// changes one saved text value, as the game keeps it in the data folder
	static void EditSaved(Player player, string key, Func<string, string> change)
	{
		string file = Path.Combine(player.Data, "prefs.json");
		JsonNode prefs = JsonNode.Parse(File.ReadAllText(file));
		prefs["strings"][key] = change((string)prefs["strings"][key]);
		File.WriteAllText(file, prefs.ToJsonString());
	}

	[Fact]
	public void TheFinalWonFromTheMenuGoesOnToASuperGameWonWithItsPrizesInTheInventory()
	{
		InOrder(final.Output, "Question: Мореплаватель, открывший Америку", "WinRound: Впереди: 2 РАУНД",
			"WinRound: Впереди: 3 РАУНД", "WinRound: Впереди: ФИНАЛ", "Round: ФИНАЛ",
			"Leader: Гость, поздравляю с победой в финале! На Ваши 1000 очков выбирайте призы!", "PointsLeft: Осталось очков: 1000",
			"PrizeName: Набор полотенец", "PrizePrice: 800", "PrizeName: Велосипед", "PrizePrice: 2500", "PrizeName: Хрустальная люстра", "PrizePrice: 9000");

		// the program is started again and the saved final continued from the mode dialog
		string output = CopyOf(final.Data).Play(@"
wait 2
click ButtonPlay
wait 1
click ButtonSingle
wait 1
click ButtonYes
wait 10
click ButtonConfirm
click Prize102/Check
click Prize132/Check
click ButtonConfirm
wait 20
click ButtonLeft
wait 12
press Wheel
wait 25
click Е
click ButtonOk
wait 8
click Р
click ButtonOk
wait 8
click С
click ButtonOk
wait 8
click Ю
click ButtonOk
wait 12
click Э
click В
click Т
click ButtonOk
wait 10
click ButtonTake
wait 3");
		InOrder(output, "Info: (СУПЕР ИГРА)", "Message: Хотите продолжить игру или начать новую?", ">> done: click ButtonYes",
			"Leader: Гость, поздравляю с победой в финале!", "PointsLeft: Осталось очков: 1000",
			// nothing checked yet, and a prize dearer than the points left cannot be checked
			"! ButtonConfirm is not interactable", "! Check is not interactable", ">> done: click Prize102/Check",
			"PointsLeft: Осталось очков: 200", "Leader: Призы в студию!", "StudioPrize: Набор полотенец",
			"Leader: Можете забрать призы, а можете сыграть в Супер-игру, рискуя всеми призами. Супер-игра или призы?",
			"Left: Супер-игра", "Right: Призы", "Says1: Cупер-игра!",
			"PrizeLabel1: Домашний кинотеатр", "PrizeLabel4: Мотоцикл", "PrizeLabel8: Камин",
			"Leader: Гость, вращайте барабан! Разыгрываем Супер-приз!", ">> done: press Wheel", "Leader: Ваш Супер-приз: Камин!",
			// ЭВЕРЕСТ has 7 letters: 7 / 2 + 1 = 4 to name
			"Leader: Внимание, вопрос Супер-игры!", "Question: Самая высокая вершина мира", "Leader: Вы можете назвать 4 буквы. Называйте!",
			"Says1: Буква «Е»!", "Letter: Е", "Letter: Е", "Says1: Буква «Ю»!", "Leader: Буквы «Ю» в этом слове нет.",
			"Leader: Время пошло! У Вас две минуты, чтобы назвать слово!", "TimerDigit2: 1",
			"Typed: Э", "Typed: В", "Typed: Т", "Leader: И у нас есть победитель! Поздравляю!",
			"PrizesWon: Ваши призы: Набор полотенец Супер-приз: Камин", ">> done: click ButtonTake", "BadgeCount: 2");
	}

	[Fact]
	public void EachSuperGameStageResumesAfterARestartAndTheSuperGameIsLostByAWrongWordOrTime()
	{
		// the letter named before the super game was left stays crossed when it is continued in the same run
		InOrder(final.Output, "Question: Титул правителя Древнего Египта", "Says1: Буква «Д»!", "Leader: Продолжаем Супер-игру!", ">> done: click Д", "! nothing visible at ButtonOk");

		Player player = CopyOf(final.Data);
		Func<string, string, string> step = (seed, script) => player.Play(script + "\nclick ButtonExit\nclick ButtonYes\nwait 1", "--scene", "GameScene", "--seed", seed);

		// prizes chosen: they are brought in again, then the prizes are taken instead of the super game
		InOrder(step("1", "wait 25\nclick Prize132/Check\nclick ButtonConfirm\nwait 1"), "Leader: Призы в студию!", "ConfirmMessage");
		string taken = CopyOf(player.Data).Play("wait 30\nclick ButtonRight\nwait 10\nclick ButtonTake\nwait 3\nclick ButtonPlay\nwait 1", "--scene", "GameScene");
		InOrder(taken, "Leader: Призы в студию!", "StudioPrize: Набор полотенец", "Супер-игра или призы?", "Says1: Призы!",
			"PrizesWon: Ваши призы: Набор полотенец", ">> done: click ButtonTake", "BadgeCount: 1", "Single: Один игрок\nHotSeat");
		// closed while its prizes are shown: they were given, and there is no game left to continue
		Player closed = CopyOf(player.Data);
		closed.Play("wait 30\nclick ButtonRight\nwait 10", "--scene", "GameScene");
		Assert.DoesNotContain("Хотите продолжить", closed.Play("wait 2\nclick ButtonPlay\nwait 1\nclick ButtonSingle\nwait 1"));

		// the super game chosen: then the wheel, left while it spins (the exit is not taken then), its saved spin replayed
		InOrder(step("1", "wait 30\nclick ButtonLeft\nwait 12"), "Says1: Cупер-игра!", "Разыгрываем Супер-приз!", "ConfirmMessage");
		string spinning = step("17", "wait 12\npress Wheel\nwait 1");
		InOrder(spinning, "PrizeLabel1: Домашний кинотеатр", "Leader: Гость, вращайте барабан! Разыгрываем Супер-приз!", ">> done: press Wheel");
		Assert.DoesNotContain("ConfirmMessage", spinning);
		Player owner = CopyOf(player.Data);

		// the first prize, and the ninth for a player who already owns the first
		InOrder(step("1", "wait 30\nclick И\nclick ButtonOk\nwait 8"), "Leader: Продолжаем Супер-игру!", "Leader: Ваш Супер-приз: Домашний кинотеатр!",
			"Question: Японское искусство складывания фигурок из бумаги", "Leader: Вы можете назвать 4 буквы. Называйте!", "Letter: И", "ConfirmMessage");
		EditSaved(owner, "inventory", value => "301:1,");
		InOrder(owner.Play("wait 12", "--scene", "GameScene"), "Leader: Продолжаем Супер-игру!", "Leader: Ваш Супер-приз: Кожаный диван!");

		// the letters named stay open and crossed, the count goes on; then the answer's time starts
		InOrder(step("1", "wait 10\nclick И\nclick ButtonOk\nclick О\nclick ButtonOk\nwait 8\nclick Р\nclick ButtonOk\nwait 8\nclick Ю\nclick ButtonOk\nwait 12"),
			"Leader: Продолжаем Супер-игру!", "Letter: И", "Leader: Вы можете назвать 3 буквы. Называйте!",
			"! nothing visible at ButtonOk", "Says1: Буква «О»!", "Says1: Буква «Ю»!", "Leader: Время пошло! У Вас две минуты, чтобы назвать слово!", "ConfirmMessage");

		// the answer's saved timer start: time left, then a wrong word; two minutes gone, time out
		Player late = CopyOf(player.Data);
		string lost = player.Play("wait 10\nclick А\nclick Г\nclick М\nclick ButtonOk\nwait 12", "--scene", "GameScene");
		InOrder(lost, "Letter: О", "Letter: Р", "Leader: Время пошло!", "Typed: А", "Typed: Г", "Typed: М",
			"Leader: К сожалению это не правильный ответ. Ваши призы сгорают.", "Leader: Давайте откроем правильный ответ!",
			"Letter: Г", "Letter: А", "Letter: М", "Leader: Спасибо за игру! До новых встреч!", "Play: Играть");
		Assert.DoesNotContain("BadgeCount", lost);
		EditSaved(late, "superFinalAnswerTimerStart_2", start => (long.Parse(start) - 121000).ToString());
		InOrder(late.Play("wait 15", "--scene", "GameScene"), "Leader: Продолжаем Супер-игру!", "Leader: Время вышло!",
			"Leader: К сожалению Вы проиграли. Ваши призы сгорают.", "Leader: Давайте откроем правильный ответ!", "Play: Играть");
	}

	[Fact]
	public void ARoundLeftThroughTheExitDialogIsContinuedFromTheModeDialogAfterARestart()
	{
		Player player = new Player();
		string left = player.Play(@"
wait 2
click ButtonPlay
wait 1
click ButtonSingle
wait 45
press Wheel
wait 11
click К
click ButtonOk
wait 7
click ButtonExit
click ButtonNo
wait 1
click ButtonExit
click ButtonYes
wait 3
click ButtonPlay
wait 1");
		InOrder(left, "Question: Мореплаватель, открывший Америку", "Letter: К", "Points3: 00000500", "Leader: Гость, вращайте, пожалуйста, барабан!",
			"ConfirmMessage: Хотите покинуть текущую игру? Вы сможете продолжить ее позже.", ">> done: click ButtonNo",
			"ConfirmMessage", ">> done: click ButtonYes", "Play: Играть", "Single: Один игрок", "Info: (1 РАУНД, 500 очков)");
		int no = left.IndexOf(">> done: click ButtonNo", StringComparison.Ordinal), yes = left.IndexOf(">> done: click ButtonYes", StringComparison.Ordinal);
		Assert.DoesNotContain("Play:", left.Substring(no, yes - no));

		string continued = player.Play(@"
wait 2
click ButtonPlay
wait 1
click ButtonSingle
wait 1
click ButtonYes
wait 12
press Wheel
wait 12
click К
click ButtonOk
click О
click ButtonOk
wait 8");
		InOrder(continued, "Info: (1 РАУНД, 500 очков)", "Message: Хотите продолжить игру или начать новую?", "Yes: Продолжить", "No: Новая игра",
			"Leader: Продолжаем игру!", "Round: 1 РАУНД", "Letter: К", "Points3: 00000500", "Name3: Гость",
			"Question: Мореплаватель, открывший Америку", "Leader: Гость, вращайте, пожалуйста, барабан!",
			"Leader: 850 очков! Гость, называйте букву!", ">> done: click К", "! nothing visible at ButtonOk");
		// the points history of the first run is kept
		Assert.StartsWith("0:S+500*1:500#500:", (string)JsonNode.Parse(File.ReadAllText(Path.Combine(player.Data, "prefs.json")))["strings"]["historyPoints_2"]);
	}

	[Fact]
	public void APrizeSectorTheTwoBoxesAndASpinningWheelResumeWhereTheyWereLeft()
	{
		const string leave = "\nclick ButtonExit\nclick ButtonYes\nwait 1";

		// the prize sector left at the second offer resumes at it; the prize won goes to the inventory
		Player prize = new Player();
		prize.Play("wait 46\npress Wheel\nwait 20\nclick ButtonRight\nwait 15" + leave, "--scene", "GameScene", "--seed", "12");
		InOrder(prize.Play("wait 30\nclick ButtonRight\nwait 15\nclick ButtonRight\nwait 15\nclick ButtonRight\nwait 20\nclick ButtonClose\nwait 3\nclick ButtonPlay\nwait 1", "--scene", "GameScene"),
			"Leader: Продолжаем игру!", "Points1: 00000750", "Leader: Сектор «Приз» на барабане! Вносите шкатулку!",
			"Leader: Хорошо, даю 2600 рублей! Деньги или приз?", "Leader: Хорошо, даю 3900 рублей!", "Leader: Хорошо, даю 5200 рублей!",
			"Leader: Ваш приз: Торшер!", "ResultPrize: Торшер", ">> done: click ButtonClose", "BadgeCount: 1", "Single: Один игрок\nHotSeat");

		// the two boxes come back; the money found goes to the balance
		Player boxes = new Player();
		boxes.Play("wait 10\npress Wheel\nwait 11\nclick Э\nclick ButtonOk\nwait 7\npress Wheel\nwait 11\nclick Й\nclick ButtonOk\nwait 7\npress Wheel\nwait 12\nclick Н\nclick ButtonOk\nwait 15" + leave,
			"--scene", "GameScene", "--seed", "3");
		InOrder(boxes.Play("wait 12\nclick BoxLeft\nwait 12", "--scene", "GameScene", "--seed", "2"), "Leader: Продолжаем игру!", "Letter: Й", "Points1: 00003100",
			"Leader: Три верные буквы подряд! Две шкатулки в студию!", ">> done: click BoxLeft", "Leader: Поздравляю! Вы угадали шкатулку с деньгами!", "Money1000: 1");

		// the program ends while the wheel spins: the same spin is played again
		Player wheel = new Player();
		wheel.Play("wait 10\npress Wheel\nwait 1", "--scene", "GameScene", "--seed", "3");
		InOrder(wheel.Play("wait 20", "--scene", "GameScene"), "Leader: Продолжаем игру!", "Leader: 350 очков! Гость, называйте букву!");
	}
}
