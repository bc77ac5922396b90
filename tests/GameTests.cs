// Job 6, the single-player round, played from the start command as a player types it and read from what
// the game prints. Where the wheel decides, the seed gives a repeatable run that reaches the sector named.
using System;
using Xunit;

public class GameTests
{
	// the game scene started directly (fresh player: single mode, the erudites' questions)
	static string Studio(int seed, string script)
	{
		// Naming the scene on the command line skips the menu, so the script's first wait counts
		// from the game scene itself. A seeded script is only known to reach its sector with
		// exactly these waits and clicks.
		return new Player().Play(script, "--seed", seed.ToString(), "--scene", "GameScene");
	}

	// the lines appear in this order
	static void InOrder(string output, params string[] lines)
	{
		// at moves past the end of each match, so every line must occur after the one before it
		// and matches cannot overlap. A line listed twice, like "Letter: Е" four times, needs that
		// many separate occurrences. A failure reports the offset reached and the whole output.
		int at = 0;
		foreach (string line in lines)
		{
			int found = output.IndexOf(line, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "missing after " + at + ": " + line + "\n" + output);
			at = found + line.Length;
		}
	}

	/// <summary>
	/// Returns the output from the first occurrence of marker onward and fails if the marker is
	/// absent. It lets a test forbid text after some point while allowing it earlier.
	/// </summary>
	static string After(string output, string marker)
	{
		int at = output.IndexOf(marker, StringComparison.Ordinal);
		Assert.True(at >= 0, "missing: " + marker + "\n" + output);
		return output.Substring(at);
	}

	[Fact]
	public void RoundFromTheMenuIsWonAndGoesOnToTheNextRound()
	{
		// Only О Л У М Б are typed for the answer because К was already opened by the spin before.
		// "Typed: О" followed later by "Letter: Б" shows the typed letters fill the cells still
		// closed.
		string output = new Player().Play(@"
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
click ButtonAnswer
wait 2
click О
click Л
click У
click М
click Б
click ButtonOk
wait 10
click ButtonNext
wait 12");
		// The other two players name З and Н before the guest's first turn, so the guest is the
		// third seat and scores into Points3 and Says3.
		InOrder(output,
			"Leader: Добрый вечер, дорогие друзья! Мы начинаем игру!",
			"Question: Мореплаватель, открывший Америку",
			"Says1: Буква «З»!", "Буквы «З» в этом слове нет.",
			"Says2: Буква «Н»!", "Буквы «Н» в этом слове нет.",
			"Leader: Гость, вращайте, пожалуйста, барабан!",
			"Leader: 500 очков! Гость, называйте букву!",
			"Says3: Буква «К»!", "Есть такая буква! Откройте букву «К»!", "Letter: К", "Points3: 00000500",
			"Typed: О", "Typed: Б", "Letter: Б",
			"Leader: Да! И это правильный ответ! Вы отгадали слово!",
			"WinTitle: Раунд выигран!", "WinMessage: Очки: 500", "WinRound: Впереди: 2 РАУНД",
			"Leader: Прервемся на рекламную паузу!", "Ad: interstitial shown",
			"Round: 2 РАУНД", "Leader: Внимание, задание!");
	}

	[Fact]
	public void RightLettersScoreX2DoublesACrossedLetterIsNotTakenAndThreeInARowBringTheBoxes()
	{
		string output = Studio(3, @"
wait 10
press Wheel
wait 11
click Э
click ButtonOk
wait 7
press Wheel
wait 11
click Э
click ButtonOk
click Й
click ButtonOk
wait 7
press Wheel
wait 12
click Н
click ButtonOk
wait 15
click BoxLeft
wait 12");
		// The worked sum with seed 3 runs as follows. Э is worth 350. Й at 600 appears twice, so
		// 350 + 2 × 600 = 1550. The x2 sector then doubles 1550 to 3100 on Н, and that third right
		// letter in a row brings the two boxes.
		InOrder(output,
			"Question: Учёный, создавший теорию относительности",
			"Leader: 350 очков! Гость, называйте букву!", "Says1: Буква «Э»!", "Points1: 00000350",
			// Э is crossed in the notebook: tapping it again brings no OK
			"Leader: 600 очков! Гость, называйте букву!", ">> done: click Э", "! nothing visible at ButtonOk",
			"Says1: Буква «Й»!", "Letter: Й", "Letter: Й", "Points1: 00001550",
			"Leader: Сектор «x2»! Гость, угадаете букву — Ваши 1550 очков удвоятся!", "Says1: Буква «Н»!", "Points1: 00003100",
			"Leader: Три верные буквы подряд! Две шкатулки в студию!",
			"Leader: В одной из шкатулок деньги. Выбирайте!", ">> done: click BoxLeft",
			"Leader: Поздравляю! Вы угадали шкатулку с деньгами!", "Money1000: 1",
			"Leader: Гость, вращайте, пожалуйста, барабан!");

		// "+" after an x2 spin opens a cell and gives no points: the doubled 3800 stays
		string plus = new Player().Play("click ButtonPlay\nwait 1\nclick ButtonSingle\nwait 95\npress Wheel\nwait 12\nclick О\nclick ButtonOk\nwait 8\npress Wheel\nwait 12\nclick И\nclick ButtonOk\nwait 8\npress Wheel\nwait 12\nclick Г\nclick ButtonOk\nwait 15\nclick BoxLeft\nwait 12\npress Wheel\nwait 12\nclick Cell8\nwait 10", "--seed", "22");
		// The round's final WinMessage of 3800 equals the doubled 1900, which ties the score to
		// the x2 step and not to the Плюс cell.
		InOrder(plus, "Ваши 1900 очков удвоятся!", "Points3: 00003800", "Сектор «Плюс»!", "Letter: Я", "WinMessage: Очки: 3800");

		// a letter four times in the word opens all four cells
		string four = new Player().Play("click ButtonPlay\nwait 1\nclick ButtonSingle\nwait 57.5\npress Wheel\nwait 10.5\nclick Grid/Е\nwait 0.3\nclick ButtonOk\nwait 7.5", "--seed", "51");
		// The four "Letter: Е" lines are matched one after another, so a board opening fewer than
		// four cells fails here.
		InOrder(four, "Откройте букву «Е»!", "Letter: Е", "Letter: Е", "Letter: Е", "Letter: Е", "Points3: 00001400");
	}

	[Fact]
	public void BankruptTakesThePointsUnlessTheRewardedVideoSavesThem()
	{
		// {0} is filled by string.Format with the answer to the Банкрот offer: ButtonLeft is "Да"
		// and ButtonRight is "Нет". Seed 5 makes both runs reach the same sector after the guest's
		// 500 points.
		const string script = @"
wait 45
press Wheel
wait 11
click С
click ButtonOk
wait 7
press Wheel
wait 14
click {0}
wait 8";
		string saved = Studio(5, string.Format(script, "ButtonLeft"));
		InOrder(saved, "Points3: 00000500",
			"Leader: Сектор «Банкрот»! Но Вы можете сохранить свои очки за просмотр видео-рекламы. Согласны?",
			"Left: Да", "Right: Нет", "Says3: Да", "Ad: rewarded video shown",
			"Leader: Ваши очки сохранены! А ход переходит к следующему игроку.", "Leader: Сергей, прошу Вас, вращайте барабан.");
		// Only the text after the sector's announcement is searched, so just a reset caused by
		// Банкрот can fail this check.
		Assert.DoesNotContain("Points3: 00000000", After(saved, "Сектор «Банкрот»"));

		string lost = Studio(5, string.Format(script, "ButtonRight"));
		InOrder(lost, "Says3: Нет", "Points3: 00000000",
			"Leader: Очки сгорают. Ход переходит к следующему игроку.", "Leader: Сергей, прошу Вас, вращайте барабан.");
		// The refusing run must not have shown the video at all.
		Assert.DoesNotContain("Ad: rewarded video shown", lost);
	}

	[Fact]
	public void ZeroPassesTheTurn()
	{
		string output = Studio(33, "wait 10\npress Wheel\nwait 12");
		InOrder(output, "Leader: Гость, прошу Вас, вращайте барабан.", ">> done: press Wheel",
			"Leader: Сектор «Ноль»! Увы, ход переходит к следующему игроку.", "Leader: Антон, прошу Вас, вращайте барабан.");
		// The guest is never asked for a letter after the Ноль spin.
		Assert.DoesNotContain("Гость, называйте букву", output);
	}

	[Fact]
	public void PlusOpensTheTappedCell()
	{
		string output = Studio(4, "wait 27\npress Wheel\nwait 12\nclick Cell2\nwait 15");
		InOrder(output, "Question: Крупнейшая по площади страна Южной Америки",
			"Leader: Сектор «Плюс»! Откройте любую букву на табло!", "Says2: Откройте 2-ю букву!",
			"Leader: Открываем! Такая буква в слове одна.", "Letter: Р", "Leader: Гость, прошу Вас, вращайте барабан.");
	}

	[Fact]
	public void PrizeSectorRaisesTheOfferUntilTheBoxIsTakenOrTheMoney()
	{
		// Each "Приз" answer raises the offer by 1300: 1300, then 2600, 3900 and 5200. After the
		// fourth refusal the box is opened and the prize is shown.
		string prize = Studio(12, @"
wait 46
press Wheel
wait 20
click ButtonRight
wait 15
click ButtonRight
wait 15
click ButtonRight
wait 15
click ButtonRight
wait 20
click ButtonClose
wait 3");
		InOrder(prize, "Leader: Сектор «Приз» на барабане! Вносите шкатулку!",
			"Leader: Предлагаю Вам 1300 рублей вместо шкатулки! Деньги или приз?", "Left: Деньги", "LeftSum: 1300 руб.", "Right: Приз",
			"Says2: Приз!", "Leader: Хорошо, даю 2600 рублей! Деньги или приз?",
			"Leader: Хорошо, даю 3900 рублей!", "Leader: Хорошо, даю 5200 рублей!",
			"Leader: Ваш приз: Торшер!", "ResultPrize: Торшер", ">> done: click ButtonClose", "Play: Играть");

		string money = Studio(12, "wait 46\npress Wheel\nwait 20\nclick ButtonLeft\nwait 12");
		// Taking the 1300 shows on the balance display as a 1 in the thousands place and a 3 in
		// the hundreds place.
		InOrder(money, "LeftSum: 1300 руб.", "Says2: Деньги!", "Money100: 3", "Money1000: 1",
			"Leader: 500 очков! Гость, называйте букву!");
	}

	[Fact]
	public void KeySectorGivesASecondKeyForAVideoAndTheCarOpensWithTheRightOne()
	{
		string missed = Studio(58, @"
wait 27
press Wheel
wait 20
click ButtonLeft
wait 12
click Key1
wait 20
click ButtonLeft
wait 12
click Key2
wait 25");
		InOrder(missed, "Leader: Сектор «Ключ»! Вы можете попробовать открыть автомобиль!",
			"Leader: Что выбираете: ключ или букву?", "Left: Ключ", "Right: Букву", "Says2: Ключ!",
			"Leader: Выберите один из ключей.", ">> done: click Key1",
			"Leader: Вы можете попробовать еще один ключ за просмотр видео-рекламы. Согласны?", "Says2: Да",
			"Ad: rewarded video shown", "Leader: Выбирайте еще один ключ!", ">> done: click Key2",
			"Leader: Увы! Повезет в следующий раз! 500 очков! Называйте букву!");

		// Seed 403 with these shorter waits makes the first key open the car, which ends the game
		// with the result window and an interstitial.
		string won = Studio(403, "wait 26\npress Wheel\nwait 15\nclick ButtonLeft\nwait 9\nclick Key1\nwait 30\nclick ButtonClose\nwait 3");
		InOrder(won, ">> done: click Key1", "Leader: Поздравляю! Автомобиль Ваш!",
			"Leader: Вы забираете автомобиль и покидаете игру. Счастливого пути!", "ResultPrize: Автомобиль",
			"Ad: interstitial shown", ">> done: click ButtonClose", "Play: Играть");
	}

	[Fact]
	public void AWrongWordEndsTheGameWithTheAnswerShown()
	{
		string output = Studio(3, @"
wait 10
click ButtonAnswer
wait 2
click А
click Б
click В
click Г
click Д
click Ж
click З
click И
click ButtonOk
wait 25");
		InOrder(output, "Typed: А", "Typed: И",
			"Leader: К сожалению, это неправильный ответ. Вы выбываете из игры.",
			"Leader: Давайте откроем правильный ответ!", "Letter: Э", "Letter: Н",
			"Leader: Спасибо за игру! До новых встреч!", "Play: Играть");
	}

	[Fact]
	public void WinWindowVideoPaysTheRewardAndSkipsTheAdPause()
	{
		// Э Й Н Ш Т Е Й Н fills the whole word. ButtonVideo pays the 3000 shown on the window,
		// which appears as 3 in the thousands place, and ButtonMenu then leaves without the ad
		// pause.
		string output = Studio(3, @"
wait 10
click ButtonAnswer
wait 2
click Э
click Й
click Н
click Ш
click Т
click Е
click Й
click Н
click ButtonOk
wait 10
click ButtonVideo
wait 1
click ButtonMenu
wait 3");
		InOrder(output, "Leader: Да! И это правильный ответ! Вы отгадали слово!",
			"WinTitle: Раунд выигран!", "Video: +3000 руб. за видео",
			"Ad: rewarded video shown", ">> done: click ButtonVideo", "Money1000: 3", ">> done: click ButtonMenu", "Play: Играть");
		Assert.DoesNotContain("Рекламная пауза", output);
	}

	[Fact]
	public void ABalanceLongerThanTheDisplayShowsItsLastDigitsAndTheGameStarts()
	{
		Player player = new Player();
		// The prefs file is written before the first run with only an ints section. For 12345678
		// the units place shows 8 and the millions place shows 2.
		System.IO.File.WriteAllText(System.IO.Path.Combine(player.Data, "prefs.json"), "{\"ints\":{\"moneyBalance\":12345678}}");
		InOrder(player.Play("wait 5", "--scene", "GameScene"), "Money1: 8", "Money1000000: 2", "Leader: Добрый вечер, дорогие друзья!");
	}
}
