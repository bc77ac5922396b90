/// <summary>
/// Фразы ведущего и игроков.
/// </summary>
public static class Lang
{
	/// <summary>
	/// Each method returns one fixed or formatted line. The texts are written inline here, not
	/// loaded from any resource.
	/// </summary>
	public static string Welcome()
	{
		return "Добрый вечер, дорогие друзья! Мы начинаем игру!";
	}

	public static string ThreeToStudio()
	{
		return "Приглашаю в студию первую тройку игроков!";
	}

	public static string Task()
	{
		return "Внимание, задание!";
	}

	/// <summary>
	/// The x2 sector has two wordings: with 0 points there is nothing to double, otherwise the
	/// current points are named. Any other sector simply states the points and then calls the
	/// player by name for a letter; for example, 500 points without x2 opens with "500 очков!".
	/// </summary>
	public static string SelectSymbol(string name, int points, bool x2)
	{
		if (x2)
		{
			if (points == 0)
			{
				return string.Format("Сектор «x2»! {0}, удваивать пока нечего, но угаданная буква принесет удачу. Называйте букву!", name);
			}
			return string.Format("Сектор «x2»! {0}, угадаете букву — Ваши {1} очков удвоятся! Называйте букву!", name, points);
		}
		// The placeholders are swapped relative to the argument order: {1} is the points at the
		// start and {0} is the name.
		return string.Format("{1} очков! {0}, называйте букву!", name, points);
	}

	public static string Bukva(char symbol)
	{
		return string.Format("Буква «{0}»!", symbol);
	}

	/// <summary>
	/// The index is inserted exactly as given, followed by the ordinal ending.
	/// </summary>
	public static string OpenCellIndex(int index)
	{
		return string.Format("Откройте {0}-ю букву!", index);
	}

	public static string WrongSymbol(char symbol)
	{
		return string.Format("Буквы «{0}» в этом слове нет.", symbol);
	}

	public static string CorrectSymbol(char symbol)
	{
		return string.Format("Есть такая буква! Откройте букву «{0}»!", symbol);
	}

	/// <summary>
	/// A count of 1 gets a fixed sentence; any other count, including 0, goes into the plural
	/// sentence.
	/// </summary>
	public static string OpenCellBySectorPlus(int count)
	{
		if (count == 1)
		{
			return "Открываем! Такая буква в слове одна.";
		}
		return string.Format("Открываем! Таких букв в слове: {0}.", count);
	}

	public static string Zero()
	{
		return "Сектор «Ноль»! Увы, ход переходит к следующему игроку.";
	}

	public static string Bankrot()
	{
		return "Сектор «Банкрот»! Все Ваши очки сгорают. Ход переходит к следующему игроку.";
	}

	/// <summary>
	/// This wording offers to keep the points in exchange for a rewarded video. BankrotSaveOk is
	/// the line that confirms the saved points and passes the turn.
	/// </summary>
	public static string BankrotWithSave()
	{
		return "Сектор «Банкрот»! Но Вы можете сохранить свои очки за просмотр видео-рекламы. Согласны?";
	}

	public static string BankrotSaveOk()
	{
		return "Ваши очки сохранены! А ход переходит к следующему игроку.";
	}

	public static string ChangePlayerTurn()
	{
		return "Очки сгорают. Ход переходит к следующему игроку.";
	}

	public static string OpenAnySymbol()
	{
		return "Сектор «Плюс»! Откройте любую букву на табло!";
	}

	public static string Win(string name)
	{
		return string.Format("{0} отгадывает слово и побеждает в раунде!", name);
	}

	public static string Series3box()
	{
		return "Три верные буквы подряд! Две шкатулки в студию!";
	}

	public static string Series3boxChoose()
	{
		return "В одной из шкатулок деньги. Выбирайте!";
	}

	public static string Series3boxWin()
	{
		return "Поздравляю! Вы угадали шкатулку с деньгами!";
	}

	public static string Series3boxLose()
	{
		return "Увы, эта шкатулка пуста!";
	}

	public static string LoseWrongWord()
	{
		return "К сожалению, это неправильный ответ. Вы выбываете из игры.";
	}

	public static string Lose(string name, string myName)
	{
		// myName ({1}) opens the sentence and the winner's name ({0}) comes later, the reverse of
		// the parameter order.
		return string.Format("{1}, к сожалению, в этот раз победа досталась игроку {0}. Игра окончена!", name, myName);
	}

	public static string ShowAnswer()
	{
		return "Давайте откроем правильный ответ!";
	}

	public static string ByeBye()
	{
		return "Спасибо за игру! До новых встреч!";
	}

	public static string WinFinal(string name, int points)
	{
		return string.Format("{0}, поздравляю с победой в финале! На Ваши {1} очков выбирайте призы!", name, points);
	}

	public static string SectorPrize()
	{
		return "Сектор «Приз» на барабане! Вносите шкатулку!";
	}

	public static string GiveMoneyAndNoPrize(int money, int step)
	{
		// A step of 0 or 1 gives the opening-offer wording; any later step uses the raised-offer
		// wording with the new sum.
		if (step <= 1)
		{
			return string.Format("Предлагаю Вам {0} рублей вместо шкатулки! Деньги или приз?", money);
		}
		return string.Format("Хорошо, даю {0} рублей! Деньги или приз?", money);
	}

	public static string SectorAutoKey()
	{
		return "Сектор «Ключ»! Вы можете попробовать открыть автомобиль!";
	}

	public static string SectorAutoKeyAgree()
	{
		return "Что выбираете: ключ или букву?";
	}

	public static string SectorAutoKeyChoose()
	{
		return "Выберите один из ключей. Только один из них открывает автомобиль!";
	}

	public static string SectorAutoKeyChooseSecondChance()
	{
		return "Выбирайте еще один ключ!";
	}

	public static string SectorAutoKeyWin()
	{
		return "Поздравляю! Автомобиль Ваш!";
	}

	public static string SectorAutoKeyWinBye()
	{
		return "Вы забираете автомобиль и покидаете игру. Счастливого пути!";
	}

	public static string SuperGameOrPrizes()
	{
		return "Можете забрать призы, а можете сыграть в Супер-игру, рискуя всеми призами. Супер-игра или призы?";
	}

	public static string RollWheel(string name)
	{
		return string.Format("{0}, вращайте барабан! Разыгрываем Супер-приз!", name);
	}

	public static string SuperFinalPrize(string prizeName)
	{
		return string.Format("Ваш Супер-приз: {0}!", prizeName);
	}

	public static string SuperFinalQuestion()
	{
		return "Внимание, вопрос Супер-игры!";
	}

	public static string SuperFinalSaySymbol(int count)
	{
		// 1 букву, 2-4 буквы, 5 букв, 11-14 букв
		string word = "букв";
		// The last digit chooses the form and the last two digits exclude 11..14. So 21 gives
		// "букву", 22 gives "буквы", and 12 and 25 give "букв". 0 and negative counts also give
		// "букв", because C# remainders of negative numbers are zero or negative.
		if (count % 10 == 1 && count % 100 != 11)
		{
			word = "букву";
		}
		else if (count % 10 >= 2 && count % 10 <= 4 && (count % 100 < 12 || count % 100 > 14))
		{
			word = "буквы";
		}
		// The count is printed as digits before the chosen word.
		return string.Format("Вы можете назвать {0} {1}. Называйте!", count, word);
	}

	public static string SuperFinalMinuteForAnswer()
	{
		return "Время пошло! У Вас две минуты, чтобы назвать слово!";
	}

	public static string TimeIsOut(int index)
	{
		string[] texts = {
			"Время на исходе!",
			"Поторопитесь!",
			"Время истекает!",
			"Скорее, время уходит!" };
		// index must be 0..3; any other value throws IndexOutOfRangeException. The array is
		// rebuilt on every call.
		return texts[index];
	}

	public static string PrizeIs(string prizeName)
	{
		return string.Format("Ваш приз: {0}!", prizeName);
	}
}
