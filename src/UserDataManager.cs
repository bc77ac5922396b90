/*
 * Keeps the player's profile, settings and the current game's progress in ObscuredPrefs, and
 * restores them on startup and whenever the category changes. A single lazily created instance
 * loads global settings and the current category's game data in BaseInit. Most game keys get a
 * "_category" suffix from Key, so each category keeps its own saved game, while settings such as
 * money and ads use fixed keys. Save methods write to prefs and most call ObscuredPrefs.Save at
 * once. The file also holds helpers for game mode checks, Android toasts and screen aspect checks.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UserDataManager : BaseUserDataManager
{


    public enum GameMode
    {
        SINGLE, MULTY_PLAYER, ONLINE, FONLINE
    };

    /// <summary>
    /// Values are stored in prefs as their int value, so inserting or reordering members changes
    /// how saved games load. NULL is -1 and NoActions is 0, so SelectingPrizes is 10, and
    /// SuperFinalPrepare is an alias that shares that value.
    /// </summary>
    public enum State
    {
        SuperFinalPrepare = SelectingPrizes,
        NULL = -1,
        NoActions,
        RollWheel,
        RollingWheel,
        SaySymbol,
        OpenSymbol,
        SayWord,
        Prize,
        PrizeOrMoneySelect,
        TwoBoxesChoose,
        OpeningSymbol,
        SelectingPrizes,
        SuperFinalSelect,
        SuperFinalWheel,
        SuperFinalCharSay,
        SuperFinalCharSaying,
        SuperFinalAnswerSay,
        WON_CAR_AND_LEAVE,
        WON_PRIZE_AND_LEAVE,
        LEAVE_BY_EXIT,
        LEAVE_BY_WRONG_ANSWER,
        LEAVE_BY_WON_GAME,
        KeyOrSymbolSelect
    };

    private static UserDataManager _instance;
    public UserDataManager.GameMode gameMode;
    /// <summary>
    /// The selected question category. It is 2 on first run, and it is the suffix Key adds to
    /// per-category prefs names.
    /// </summary>
    public ObscuredInt category = 0;
    public ObscuredInt myPlayerPoints;
    public ObscuredInt badSectorSkip;
    public ObscuredInt carKeyFail = 0;
    public ObscuredInt helloweenPrizeBoxOpen = 0;
    /// <summary>
    /// BaseInit reads this with a default of 3, so a fresh install starts with 3 rather than the
    /// field's initial 0.
    /// </summary>
    public ObscuredInt adsExist=0;
    public ObscuredLong adsShowTime=0;
    public ObscuredInt moneyBalance = 0;
    public ObscuredLong moneyBalanceTime = 0;

    public bool leaderPlayAudio = true;

    public PlayerData myPlayer;
    public UserStatistics userStatistics;

    /// <summary>
    /// Running log of the local player's point changes, made of "old:action:new#" entries appended
    /// by the point methods.
    /// </summary>
    private ObscuredString historyPoints;

    private string toastString;
    private bool shortLength;
    private AndroidJavaObject currentActivity;

    private string[] rounds = { "1 РАУНД", "2 РАУНД", "3 РАУНД", "ФИНАЛ", "СУПЕР ИГРА" };

    private UserDataManager()
    {
    }

    /// <summary>
    /// Creates the instance on first call and runs BaseInit only then, so every later call returns
    /// the same loaded state.
    /// </summary>
    public static UserDataManager get()
    {
        if( _instance == null)
        {
            _instance = new UserDataManager();
            _instance.BaseInit();
        }
        return _instance;
    }
    public static UserDataManager Instance() { return get(); }
    
    /// <summary>
    /// Passing -1 substitutes the current category, so with category 2, Key("state") gives
    /// "state_2". An explicit value such as 0 gives "myPlayer_0" whatever the current category is.
    /// </summary>
    public string Key(string keyId, int pCategory = -1)
    {
        if (pCategory == -1)
        {
            pCategory = category;
        }
        return keyId + "_" + pCategory;
    }
    
    /// <summary>
    /// Category must be read first, because every Key(..., -1) call below depends on it. LoadState
    /// then restores the saved state and wheel angles before the inventory and question stores are
    /// set up.
    /// </summary>
    void BaseInit()
    {       
        userStatistics = new UserStatistics();
        category = ObscuredPrefs.GetInt("category", 2);
        String json = ObscuredPrefs.GetString(Key("myPlayer", -1), string.Empty);
        myPlayer = new PlayerData(json);

        moneyBalance = ObscuredPrefs.GetInt("moneyBalance", 0);
        moneyBalanceTime = ObscuredPrefs.GetLong("moneyBalanceTime", 0);

        gameRound = ObscuredPrefs.GetInt(Key("gameRound", -1), 0);
        myPlayerPoints = ObscuredPrefs.GetInt(Key("myPlayerPoints", -1), 0);
        historyPoints = ObscuredPrefs.GetString(Key("historyPoints", -1), string.Empty);
        badSectorSkip = ObscuredPrefs.GetInt("badSectorSkip", 0);
        carKeyFail = ObscuredPrefs.GetInt("carKeyFail", 0);
        helloweenPrizeBoxOpen = ObscuredPrefs.GetInt("helloweenPrizeBoxOpen", 0);
        adsExist = ObscuredPrefs.GetInt("adsExist", 3);
        adsShowTime = ObscuredPrefs.GetLong("adsShowTime", 0);

        leaderPlayAudio = ObscuredPrefs.GetBool("leaderPlayAudio", true);

        LoadState();
        InventoryStorage.Instance.Init();
        QuestionsStorage.Instance.BaseInit(true);
    }

    public void SetLeaderPlayAudio(bool play)
    {
        leaderPlayAudio = play;
        ObscuredPrefs.SetBool("leaderPlayAudio", leaderPlayAudio);
        ObscuredPrefs.Save();
    }


    /// <summary>
    /// Rereads every per-category value under the new category's keys. It resets openedSymbols to
    /// null so the old question's opened letters are not carried over, and reloads crossed symbols
    /// and state for the new category.
    /// </summary>
    void OnCategoryChanged()
    {
        String json = ObscuredPrefs.GetString(Key("myPlayer", -1), string.Empty);
        myPlayer = new PlayerData(json);
        series = ObscuredPrefs.GetInt(Key("series", -1), 0);
        gameRound = ObscuredPrefs.GetInt(Key("gameRound", -1), 0);
        myPlayerPoints = ObscuredPrefs.GetInt(Key("myPlayerPoints", -1), 0);
        activePlayer = ObscuredPrefs.GetInt(Key("activePlayer", -1), 0);
        historyPoints = ObscuredPrefs.GetString(Key("historyPoints", -1), string.Empty);

        QuestionsStorage.Instance.BaseInit(false);
        LoadCrossedSymbols();
        openedSymbols = null;
        LoadState();
    }

    /// <summary>
    /// Indexes past the end fall back to the last entry, so with five entries, roundIndex 7 returns
    /// rounds[4].
    /// </summary>
    public string GetRoundName(int roundIndex)
    {
        if (roundIndex >= rounds.Length)
        {
            roundIndex = rounds.Length - 1;
        }
        return rounds[roundIndex];
    }

    public bool IsCheat()
    {
        // True only when the profile name exactly equals the fixed literal.
        return myPlayer.name.Equals("ТестерТТ");
    }

    /// <summary>
    /// Stamps the save with DateTime.Now.Ticks and flushes before pushing the balance to Firebase
    /// through GooglePlayManager.
    /// </summary>
    public void SaveMoneyBalance()
    {
        ObscuredPrefs.SetInt("moneyBalance", moneyBalance);
        moneyBalanceTime = DateTime.Now.Ticks;
        ObscuredPrefs.SetLong("moneyBalanceTime", moneyBalanceTime);
        ObscuredPrefs.Save();
        
        GooglePlayManager.get().SaveFirebaseMoneyBalance();
    }

    public void SaveBadSectorSkip()
    {
        ObscuredPrefs.SetInt("badSectorSkip", badSectorSkip);
        ObscuredPrefs.Save();
    }
    
    public void SaveCarKeyFail()
    {
        ObscuredPrefs.SetInt("carKeyFail", carKeyFail);
        ObscuredPrefs.Save();
    }


    public void SaveHelloweenPrizeBoxOpen()
    {
        ObscuredPrefs.SetInt("helloweenPrizeBoxOpen", helloweenPrizeBoxOpen);
        ObscuredPrefs.Save();
    }

    public void SaveAdsParameters()
    {
        ObscuredPrefs.SetInt("adsExist", adsExist);
        ObscuredPrefs.SetLong("adsShowTime",adsShowTime);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// resetRound also clears the round, points and history. The other fields are always reset to
    /// their starting values. Save, SaveCrossedSymbols and SaveOpenedSymbols persist them, and then
    /// the super final fields are cleared and written by SaveSuperFinalData.
    /// </summary>
    public override void Reset(bool resetRound = false)
    {
        questionId = -1;
        ResetPrizeData();
        if (resetRound)
        {            
            gameRound = 0;
            myPlayerPoints = 0;

            historyPoints = string.Empty;
            ObscuredPrefs.SetString(Key("historyPoints", -1), historyPoints);
        }
        openedSymbols = null;
        // Replaced with a fresh array of 32 entries, all false, instead of clearing the existing
        // one.
        crossedSymbols = new bool[32];
        series = 0;
        activePlayer = 0;
        barabanCurrentRotation = 0;
        barabanRotation = 0;
        state = State.NoActions;

        Save();
        SaveCrossedSymbols();
        SaveOpenedSymbols(); 

        superFinalAnswerTimerStart = 0;
        superFinalPrize = 0;
        superFinalCharsToSay = 0;
        superFinalQuestion = null;
        superFinalQuestionId = -1;
        SaveSuperFinalData();
    }

    /// <summary>
    /// Rereads questionId from prefs and overwrites the field. A stored id above -1 means a round
    /// is in progress. Otherwise the state already held in memory is checked against the states a
    /// game can be resumed from.
    /// </summary>
    public override bool IsHaveSavedGame()
    {
        questionId = ObscuredPrefs.GetInt(Key("questionId", -1), -1);
        if (questionId > -1)
        {
            return true;
        }

        if (state.Equals(State.SelectingPrizes))
        {
            return true;
        }

        if (state.Equals(State.SuperFinalSelect))
        {
            return true;
        }

        if (state.Equals(State.SuperFinalWheel))
        {
            return true;
        }

        if (state.Equals(State.RollingWheel))
        {
            return true;
        }

        if (state.Equals(State.SuperFinalCharSay))
        {
            return true;
        }

        if (state.Equals(State.SuperFinalCharSaying))
        {
            return true;
        }

        if (state.Equals(State.SuperFinalAnswerSay))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// InitQuestion runs in both branches. A stored question id restores the series, state, players
    /// and symbol marks. Without one, a new set of players is created and saved at once.
    /// </summary>
    public override void Load()
    {
        questionId = ObscuredPrefs.GetInt(Key("questionId", -1), -1);
        bool loadLastGame = questionId > -1;

        InitQuestion();

        if (loadLastGame)
        {
            series = ObscuredPrefs.GetInt(Key("series", -1), 0);

            LoadState();

            LoadPlayers();
            LoadOpenedSymbols();
            LoadCrossedSymbols();
        }
        else
        {
            InitRandomPlayers();
            Save();
        }
    }



    /// <summary>
    /// The chosen question id is saved as soon as it is picked, so resuming the super final gives
    /// the same question. openedSymbols is sized to that answer's length.
    /// </summary>
    public override void InitQuestionForSuperFinal()
    {
        Dictionary<int, QuestionData> superFinalQuestions = QuestionsStorage.Instance.getQuestions()[category];
        int maxQuestionCount = superFinalQuestions.Count;
        int[] keys = new int[maxQuestionCount];
        superFinalQuestions.Keys.CopyTo(keys, 0);

        superFinalQuestionId = ObscuredPrefs.GetInt(Key("superFinalQuestionId", -1), -1);
        if (superFinalQuestionId == -1)
        {
            superFinalQuestionId = QuestionsStorage.Instance.GetNewQuestionId(category);
            ObscuredPrefs.SetInt(Key("superFinalQuestionId", -1), superFinalQuestionId);
            ObscuredPrefs.Save();
        }

        superFinalQuestion = superFinalQuestions[superFinalQuestionId];
        openedSymbols = new bool[superFinalQuestion.answer.Length];
    }

    /// <summary>
    /// stateValue is parsed only when the state is Prize. It holds five semicolon-separated ints in
    /// SaveState's order, so "3;5;1000;2000;7" sets prizeStep 3, prizeStepMax 5, prizeMoneyAmount
    /// 1000, prizeMoneyAmountMax 2000 and prizeItemId 7.
    /// </summary>
    void LoadState()
    {
        state = (State)ObscuredPrefs.GetInt(Key("state", -1), (int)State.NoActions);
        String stateValue = ObscuredPrefs.GetString(Key("stateValue", -1), string.Empty);
        barabanCurrentRotation = ObscuredPrefs.GetFloat(Key("barabanCurrentRotation", -1), 0f);
        barabanRotation = ObscuredPrefs.GetFloat(Key("barabanRotation", -1), 0f);

        if (!stateValue.Equals(string.Empty) && state.Equals(State.Prize))
        {
            String[] data = stateValue.Split(';');
            prizeStep = int.Parse(data[0]);
            prizeStepMax = int.Parse(data[1]);
            prizeMoneyAmount = int.Parse(data[2]);
            prizeMoneyAmountMax = int.Parse(data[3]);
            prizeItemId = int.Parse(data[4]);
        }
    }

    /// <summary>
    /// Reads exactly three slots, stored as "player0" to "player2" with the category suffix, such
    /// as "player1_2".
    /// </summary>
    public override void LoadPlayers()
    {
        activePlayer = ObscuredPrefs.GetInt(Key("activePlayer", -1), 0);
        for (int i = 0; i < 3; i++)
        {
            String json = ObscuredPrefs.GetString(Key("player" + i, -1), string.Empty);
            players[i] = new PlayerData(json);
        }
    }

    /// <summary>
    /// Clears every mark first, then sets each index in the saved list. A string "0;5;" splits into
    /// "0", "5" and "", and the empty token fails TryParse and is skipped.
    /// </summary>
    public override void LoadCrossedSymbols()
    {
        for (int i = 0; i < crossedSymbols.Length; i++)
        {
            crossedSymbols[i] = false;
        }

        String strCrosssedSymbols = ObscuredPrefs.GetString(Key("crossed", -1), string.Empty);
        if (strCrosssedSymbols.Length > 0)
        {
            String[] strArray = strCrosssedSymbols.Split(';');
            foreach (String s in strArray)
            {
                int index;
                if (int.TryParse(s, out index))
                {
                    crossedSymbols[index] = true;
                }
            }
        }
    }

    /// <summary>
    /// Allocates the array to the answer length when it is missing and a question is loaded.
    /// Otherwise it clears the existing marks before applying the saved indexes in the same "i;"
    /// format used for crossed symbols.
    /// </summary>
    public override void LoadOpenedSymbols()
    {
        if (openedSymbols == null && question != null)
        {
            openedSymbols = new bool[question.answer.Length];
        }
        if (openedSymbols != null)
        {
            for (int i = 0; i < openedSymbols.Length; i++)
            {
                openedSymbols[i] = false;
            }
        }
        else {
            if (question != null) {
                openedSymbols=new bool[question.answer.Length];
            }
        }


        String strOpenedSymbols = ObscuredPrefs.GetString(Key("opened", -1), string.Empty);
        if (strOpenedSymbols.Length > 0)
        {
            String[] strArray = strOpenedSymbols.Split(';');
            foreach (String s in strArray)
            {
                int index;
                if (int.TryParse(s, out index))
                {
                    openedSymbols[index] = true;
                }
            }
        }
    }

    public override void LoadSelectedPrizes()
    {
        selectedPrizes = ObscuredPrefs.GetString(Key("selectedPrizes", -1), string.Empty);
    }

    public override void LoadSuperFinalPrize()
    {
        superFinalPrize = ObscuredPrefs.GetInt(Key("superFinalPrize", -1), 0);
    }

    public override void LoadSuperFinalCharsToSay()
    {
        superFinalCharsToSay = ObscuredPrefs.GetInt(Key("superFinalCharsToSay", -1), 0);
    }

    public override void LoadSuperFinalAnswerTimerStart()
    {
        superFinalAnswerTimerStart = ObscuredPrefs.GetLong(Key("superFinalAnswerTimerStart", -1), 0);
    }

    public override int GetMyPlayerPoints()
    {
        return myPlayerPoints;
    }

    /// <summary>
    /// Reads the first semicolon-separated field of the avatar string, so "1;..." counts as male.
    /// </summary>
    public bool IsMale()
    {
        if (UserDataManager.get().myPlayer == null)
        {
            return false;
        }
        String avatar = UserDataManager.get().myPlayer.avatar;

        string[] avatarData = avatar.Split(';');
        return avatarData[0].Equals("1");
    }





    /// <summary>
    /// Persists the new category and then reloads all per-category data under it.
    /// </summary>
    public void SaveCategory()
    {
        ObscuredPrefs.SetInt("category", category);
        ObscuredPrefs.Save();
        OnCategoryChanged();
    }

    /// <summary>
    /// Writes all scalar progress fields, the current state through SaveState(State.NULL), which
    /// leaves state unchanged, and all players, then flushes once.
    /// </summary>
    public override void Save()
    {
        ObscuredPrefs.SetInt(Key("gameRound", -1), gameRound);
        ObscuredPrefs.SetInt(Key("myPlayerPoints", -1), myPlayerPoints);
        ObscuredPrefs.SetInt(Key("questionId", -1), questionId);
        ObscuredPrefs.SetInt(Key("activePlayer", -1), activePlayer);
        ObscuredPrefs.SetInt(Key("series", -1), series);
        ObscuredPrefs.SetFloat(Key("barabanRotation", -1), barabanRotation);
        ObscuredPrefs.SetFloat(Key("barabanCurrentRotation", -1), barabanCurrentRotation);

        SaveState(State.NULL);
        SavePlayers();
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// State.NULL means "store the current state as is". The extra prize string is written only for
    /// Prize, and in any other state the previous stateValue is left in place, which LoadState
    /// ignores.
    /// </summary>
    public override void SaveState(State pState = State.NULL)
    {

        if (!pState.Equals(State.NULL))
        {
            state = pState;
        }

        ObscuredPrefs.SetInt(Key("state", -1), (int)state);
        if (state.Equals(State.Prize))
        {
            ObscuredPrefs.SetString(Key("stateValue", -1), string.Format("{0};{1};{2};{3};{4}", prizeStep, prizeStepMax, prizeMoneyAmount, prizeMoneyAmountMax, prizeItemId));
        }
    }

    /// <summary>
    /// Null slots are skipped, so whatever was previously stored for them stays in prefs.
    /// </summary>
    public override void SavePlayers()
    {
        for (int i = 0; i < 3; i++)
        {
            PlayerData player = players[i];
            if (player != null)
            {
                ObscuredPrefs.SetString(Key("player" + i, -1), player.ToString());
            }
        }
    }

    /// <summary>
    /// The profile is written under all three category keys (0, 1 and 2), so OnCategoryChanged
    /// finds the same profile whichever category is selected.
    /// </summary>
    public void SaveMyPlayer(bool saveToFirebase=true)
    {
        ObscuredPrefs.SetString(Key("myPlayer", 0), myPlayer.ToString());
        ObscuredPrefs.SetString(Key("myPlayer", 1), myPlayer.ToString());
        ObscuredPrefs.SetString(Key("myPlayer", 2), myPlayer.ToString());
        ObscuredPrefs.Save();

        if (saveToFirebase)
        {
            GooglePlayManager.get().SaveFirebaseUserData(myPlayer.name, myPlayer.avatar);
        }
    }

    /// <summary>
    /// Stores the index of each crossed symbol followed by ";". Crossed indexes 0 and 5 give
    /// "0;5;", and none gives an empty string.
    /// </summary>
    public override void SaveCrossedSymbols()
    {
        String strCrosssedSymbols = string.Empty;
        for (int i = 0; i < crossedSymbols.Length; i++)
        {
            if (crossedSymbols[i])
            {
                strCrosssedSymbols += i + ";";
            }
        }
        ObscuredPrefs.SetString(Key("crossed", -1), strCrosssedSymbols);
        ObscuredPrefs.Save();
    }

    public override void SaveOpenedSymbols()
    {
        String strOpenedSymbols = string.Empty;
        if (openedSymbols != null)
        {
            for (int i = 0; i < openedSymbols.Length; i++)
            {
                if (openedSymbols[i])
                {
                    strOpenedSymbols += i + ";";
                }
            }            
        }
        ObscuredPrefs.SetString(Key("opened", -1), strOpenedSymbols);
        ObscuredPrefs.Save();
    }

    public override void SaveSelectedPrizes(String selectedPrizes)
    {
        this.selectedPrizes = selectedPrizes;
        ObscuredPrefs.SetString(Key("selectedPrizes", -1), selectedPrizes);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalPrize(int superFinalPrize)
    {
        this.superFinalPrize = superFinalPrize;
        ObscuredPrefs.SetInt(Key("superFinalPrize", -1), superFinalPrize);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalCharsToSay(int count)
    {
        superFinalCharsToSay = count;
        ObscuredPrefs.SetInt(Key("superFinalCharsToSay", -1), superFinalCharsToSay);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalAnswerTimerStart(long time)
    {
        superFinalAnswerTimerStart = time;
        ObscuredPrefs.SetLong(Key("superFinalAnswerTimerStart", -1), superFinalAnswerTimerStart);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Writes all super final fields together with one flush. Reset relies on this to persist the
    /// cleared values.
    /// </summary>
    public override void SaveSuperFinalData()
    {
        ObscuredPrefs.SetString(Key("selectedPrizes", -1), selectedPrizes);
        ObscuredPrefs.SetInt(Key("superFinalPrize", -1), superFinalPrize);
        ObscuredPrefs.SetInt(Key("superFinalCharsToSay", -1), superFinalCharsToSay);
        ObscuredPrefs.SetLong(Key("superFinalAnswerTimerStart", -1), superFinalAnswerTimerStart);
        ObscuredPrefs.SetInt(Key("superFinalQuestionId", -1), superFinalQuestionId);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Slot 0 is the local player, marked with true, and the other two are computer players with
    /// fixed names. All three start at 0 points.
    /// </summary>
    public void InitRandomPlayers()
    {
        players[0] = new PlayerData(myPlayer.name, 0, true);
        players[1] = new PlayerData("Николай", 0, false);
        players[2] = new PlayerData("Петр", 0, false);
    }

    /// <summary>
    /// Sets an absolute score, not a delta. Only the local player's change is logged and mirrored
    /// into myPlayerPoints. For example, going from 100 to 250 appends "100:action:250#".
    /// </summary>
    public override void SetPointsToActivePlayer(int points, String action)
    {
        PlayerData player = GetActivePlayer();
        int oldPoints = player.points;
        int curPoints = points;

        player.points = points;

        if (player.me)
        {
            String newHistoryPoints = String.Format("{0}:{1}:{2}#", oldPoints, action, curPoints);
            historyPoints += newHistoryPoints;
            ObscuredPrefs.SetString(Key("historyPoints", -1), historyPoints);

            myPlayerPoints = points;
            ObscuredPrefs.SetInt(Key("myPlayerPoints", -1), myPlayerPoints);

            ObscuredPrefs.Save();
        }
        SavePlayers();
    }

    /// <summary>
    /// Adds a delta to the local player. For example, 100 plus 50 logs "100:action:150#" and stores
    /// 150 in myPlayerPoints.
    /// </summary>
    public override void AddPointsToMyPlayer(int points, String action)
    {
        PlayerData player = GetMe();
        int oldPoints = player.points;
        int curPoints = oldPoints + points;

        String newHistoryPoints = String.Format("{0}:{1}:{2}#", oldPoints, action, curPoints);
        historyPoints += newHistoryPoints;
        ObscuredPrefs.SetString(Key("historyPoints", -1), historyPoints);


        player.points += points;
        myPlayerPoints = player.points;
        ObscuredPrefs.SetInt(Key("myPlayerPoints", -1), myPlayerPoints);
        ObscuredPrefs.Save();
        SavePlayers();
    }

    public String GetHistoryPoints()
    {
        return historyPoints;
    }




    public bool IsSingleMode()
    {
        return gameMode == GameMode.SINGLE;
    }

    public bool IsMPMode()
    {
        return gameMode == GameMode.MULTY_PLAYER;
    }

    /// <summary>
    /// By default FONLINE also counts as online, and passing true limits the check to ONLINE.
    /// </summary>
    public bool IsOnlineMode(bool onlyGooglePlayService = false)
    {
        if (onlyGooglePlayService)
            return gameMode == GameMode.ONLINE;
        else
            return gameMode == GameMode.ONLINE || gameMode == GameMode.FONLINE;
    }

    public bool IsFOnlineMode()
    {
        return gameMode == GameMode.FONLINE;
    }

    /// <summary>
    /// Does nothing on platforms other than Android.
    /// </summary>
    public void ShowToast(String message, bool shortLength = true)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            showToastOnUiThread(message, shortLength);
        }
    }

    /// <summary>
    /// The runnable takes no arguments, so the message and length are kept in fields. showToast
    /// reads them when it runs on the UI thread, so it shows whatever values they hold at that
    /// moment.
    /// </summary>
    void showToastOnUiThread(String toastString, bool shortLength)
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        this.toastString = toastString;
        this.shortLength = shortLength;

        currentActivity.Call("runOnUiThread", new AndroidJavaRunnable(showToast));
    }

    void showToast()
    {
        AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
        AndroidJavaClass Toast = new AndroidJavaClass("android.widget.Toast");
        AndroidJavaObject javaString = new AndroidJavaObject("java.lang.String", toastString);

        AndroidJavaObject toast = Toast.CallStatic<AndroidJavaObject>("makeText", context, javaString, shortLength ? Toast.GetStatic<int>("LENGTH_SHORT") : Toast.GetStatic<int>("LENGTH_LONG"));
        toast.Call("show");
    }

    /// <summary>
    /// Multiplying by 1.0f avoids integer division. A 1024x768 screen gives 1.33, which is true,
    /// and 1920x1080 gives 1.78, which is false. Any portrait screen has a ratio below 1, so it
    /// also returns true.
    /// </summary>
    public bool Is4X3()
    {
        bool result = false;
        float ratio = Screen.width * 1.0f / Screen.height;
        result = ratio < 1.51f;

        return result;
    }

    /// <summary>
    /// True from 2.0 up, so 2160x1080 counts and 1920x1080 does not.
    /// </summary>
    public bool Is2X1()
    {
        bool result = false;
        float ratio = Screen.width * 1.0f / Screen.height;
        result = ratio >= 2.0f;

        return result;
    }
}
