/*
 * Holds the state of one game that the wheel, AI and controller share: three player slots, the
 * current question with its opened and crossed symbols, prize progress, super-final data and the
 * wheel's saved angles. Subclasses supply loading and saving, and the virtual hooks here do
 * nothing unless overridden. A few concrete helpers pick a question, find players and pass the
 * turn.
 */
using Firebase.Database;

using CodeStage.AntiCheat.ObscuredTypes;

public abstract class BaseUserDataManager
{
	public PlayerData[] players = new PlayerData[3];

	/// <summary>
	/// -1 means no question is chosen. InitQuestion draws a new one only then, and Baraban treats
	/// -1 as the super final.
	/// </summary>
	public ObscuredInt questionId = -1;
	public ObscuredInt gameRound = 0;
	public UserDataManager.State state = UserDataManager.State.NULL;
	public QuestionData question;

	/// <summary>
	/// One flag per letter index 0 to 31, the range ControllerAI picks from.
	/// </summary>
	public bool[] crossedSymbols = new bool[32];

	public ObscuredInt prizeStep = 0;
	public ObscuredInt prizeStepMax = 0;
	public ObscuredInt prizeMoneyAmount = 0;
	public ObscuredInt prizeMoneyAmountMax = 0;
	public ObscuredInt prizeItemId = -1;
	public ObscuredString selectedPrizes = string.Empty;

	public ObscuredInt superFinalPrize = 0;
	public ObscuredInt superFinalCharsToSay = 0;
	public ObscuredLong superFinalAnswerTimerStart = 0;

	public ObscuredInt activePlayer;

	public int series;

	public bool[] openedSymbols;

	public float barabanCurrentRotation;
	public float barabanRotation;

	public ObscuredInt superFinalQuestionId;
	public QuestionData superFinalQuestion;

	public abstract void SetPointsToActivePlayer(int points, string action);

	public abstract void Reset(bool resetRound = false);

	public abstract void LoadPlayers();
	public virtual bool IsHaveSavedGame()
	{
		return false;
	}
	public abstract void Load();
	public virtual void LoadSelectedPrizes()
	{
		
	}

	public virtual void LoadSuperFinalPrize()
	{

	}

	public virtual void LoadSuperFinalCharsToSay()
	{

	}

	public virtual void LoadSuperFinalAnswerTimerStart()
	{

	}

	public abstract void LoadOpenedSymbols();

	public abstract void LoadCrossedSymbols();

	public virtual void InitQuestionForSuperFinal()
	{
		
	}

	public abstract void SaveState(UserDataManager.State pState = UserDataManager.State.NULL);

	public virtual void Save()
	{
		
	}

	public virtual void SavePlayers()
	{
		
	}

	public virtual void SaveOpenedSymbols()
	{

	}

	public virtual void SaveCrossedSymbols()
	{

	}

	public virtual void SaveSelectedPrizes(string selectedPrizes)
	{

	}

	public virtual void SaveSuperFinalPrize(int superFinalPrize)
	{

	}

	public virtual void SaveSuperFinalCharsToSay(int count)
	{

	}

	public virtual void SaveSuperFinalAnswerTimerStart(long time)
	{

	}

	public virtual void SaveSuperFinalData()
	{
		
	}

	public virtual int GetMyPlayerPoints()
	{
		return 0;
	}

	public virtual void AddPointsToMyPlayer(int points, string action)
	{

	}

	public long GetSuperFinalAnswerTimerEnd()
	{
		// The answer window is two minutes: 60 * 2 * 1000 ms added to the stored start.
		return (long)superFinalAnswerTimerStart + (60 * 2 * 1000);
	}

	protected void InitQuestion()
	{
		QuestionsStorage.Instance.loadAllQuestions();
		int category;
		if (UserDataManager.get().IsOnlineMode(false))
		{
			category = (int)OnlineManager.get().category;
		}
		else
		{
			category = (int)UserDataManager.get().category;
		}
		// Category comes from the online manager in online mode and from the user's setting
		// otherwise. openedSymbols is reallocated to the answer length, dropping earlier flags.
		var questions = QuestionsStorage.Instance.getQuestions()[category];
		if (questionId == -1)
		{
			questionId = QuestionsStorage.Instance.GetNewQuestionId(category);
		}
		question = questions[questionId];
		openedSymbols = new bool[question.answer.Length];
	}

	public PlayerData GetMe()
	{
		// Scans the three slots and returns null if none is marked as me.
		for (int i = 0; i < 3; i++)
		{
			if (players[i].me)
			{
				return players[i];
			}
		}
		return null;
	}

	public PlayerData GetActivePlayer()
	{
		return players[activePlayer];
	}

	public void ChangeActivePlayer()
	{
		// Advances at most three times with wraparound, skipping players marked out. Example:
		// active 1 with player 2 out moves to 0. If all are out it ends back on the start slot.
		for (int i = 0; i < 3; i++)
		{
			activePlayer++;
			if (activePlayer == players.Length)
			{
				activePlayer = 0;
			}
			if (!players[activePlayer].outFromGame)
			{
				break;
			}
		}
		// State is set to NoActions in memory before SaveState is called with NULL and everything
		// is saved.
		state = UserDataManager.State.NoActions;
		SaveState(UserDataManager.State.NULL);
		Save();
	}

	public void ResetPrizeData()
	{
		// -1 marks no prize item, matching the field's initial value.
		prizeItemId = -1;
		prizeStep = 0;
		prizeStepMax = 0;
		prizeMoneyAmount = 0;
		prizeMoneyAmountMax = 0;
	}
}
