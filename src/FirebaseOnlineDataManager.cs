/*
 * Keeps the local player's progress in an online match (round, points, a running points history,
 * super-final data, opened and crossed symbols, game state and the room path) and persists it
 * through ObscuredPrefs. A single lazily created instance loads everything in BaseInit, which
 * reads the category from UserDataManager first because most keys get that category appended by
 * Key, so each category keeps its own saved game. The backup, restore, finished and room-path
 * values use fixed keys that every category shares. Most setters write to prefs and call
 * ObscuredPrefs.Save immediately, and Reset clears the round state and rewrites every persisted
 * piece in one pass.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class FirebaseOnlineDataManager : BaseUserDataManager {
    /// <summary>
    /// Created on the first call to get, which also loads its saved values.
    /// </summary>
    private static FirebaseOnlineDataManager _instance;

    public ObscuredInt myPlayerPoints;
    
    /// <summary>
    /// Log of point changes, each entry "old:action:new#", appended by AddPointsToMyPlayer and
    /// SetPointsToActivePlayer; RestorePoints replaces it with a single "restore:N#" entry.
    /// </summary>
    private ObscuredString historyPoints;
    public ObscuredBool canRestore;
    public ObscuredBool gameFinished;

    /// <summary>
    /// Snapshot of round and points taken by SaveBackupData; IsCanRestoreLoseProgress checks
    /// backupGameRound to decide whether progress can be restored.
    /// </summary>
    public ObscuredInt backupGameRound;
    public ObscuredInt backupPoints;

    public ObscuredInt category = 0;

    public bool isHost;

    public bool gameWithBots;

    /// <summary>
    /// Slash-separated room path; GetServerPathToGame reads segments 1 to 3 of it, and segment 0 is
    /// ignored. SavePathToRoom persists it and Reset clears it.
    /// </summary>
    public string pathToMyRoom = string.Empty;

    private FirebaseOnlineDataManager() {}

    /// <summary>
    /// Runs BaseInit once, on creation, so the saved values are loaded before any caller sees the
    /// instance.
    /// </summary>
    public static FirebaseOnlineDataManager get() {
        if (_instance == null) {
            _instance = new FirebaseOnlineDataManager();
            _instance.BaseInit();
        }

        return _instance;
    }
    public static FirebaseOnlineDataManager Instance() { return get(); }

    /// <summary>
    /// Builds a key scoped to a category: Key("fom_state") with category 2 gives "fom_state_2". The
    /// default -1 uses the current category, and passing a category explicitly reads another
    /// category's value.
    /// </summary>
    public string Key (string keyId, int pCategory = -1) {
        if (pCategory == -1) {
            pCategory = (int)category;
        }

        return keyId + "_" + pCategory;
    }

    public void BaseInit () {
        // Category must be set before the Key calls below, or they would read the keys of the
        // previous category.
        category = UserDataManager.get().category;
       
        state = (UserDataManager.State)ObscuredPrefs.GetInt(Key("fom_state"), 0);
        gameRound = ObscuredPrefs.GetInt(Key("fom_gameRound"), 0);
        myPlayerPoints = ObscuredPrefs.GetInt(Key("fom_myPlayerPoints"), 0);
        historyPoints = ObscuredPrefs.GetString(Key("fom_historyPoints"), string.Empty);

        backupGameRound = ObscuredPrefs.GetInt("fom_backupGameRound", 0);
        backupPoints = ObscuredPrefs.GetInt("fom_backupPoints", 0);

        canRestore = ObscuredPrefs.GetBool("fom_canRestore", false);
        // gameFinished defaults to true, so with nothing saved IsCanRestoreLoseProgress returns
        // false as soon as gameRound is above zero.
        gameFinished = ObscuredPrefs.GetBool("fom_gameFinished", true);

        pathToMyRoom = ObscuredPrefs.GetString("fom_path_to_room", string.Empty);
    }

    /// <summary>
    /// Copies the current round and points into the backup fields and persists them under fixed
    /// keys, which do not change with the category.
    /// </summary>
    public void SaveBackupData() {
        backupGameRound = gameRound;
        backupPoints = myPlayerPoints;

        ObscuredPrefs.SetInt("fom_backupGameRound", backupGameRound);
        ObscuredPrefs.SetInt("fom_backupPoints", backupPoints);

        ObscuredPrefs.Save();
    }

    public void SetCanRestore(bool value) {
        canRestore = value;

        ObscuredPrefs.SetBool("fom_canRestore", canRestore);

        ObscuredPrefs.Save();
    }

    public void SetGameFinished(bool value) {
        gameFinished = value;

        ObscuredPrefs.SetBool("fom_gameFinished", gameFinished);

        ObscuredPrefs.Save();
    }

    public void SavePathToRoom () {
        ObscuredPrefs.SetString("fom_path_to_room", pathToMyRoom);
        ObscuredPrefs.Save();
    }

    public override void LoadSelectedPrizes() {
        selectedPrizes = ObscuredPrefs.GetString(Key("fom_selectedPrizes"), string.Empty);
    }

    public override void LoadSuperFinalPrize() {
        superFinalPrize = ObscuredPrefs.GetInt(Key("fom_superFinalPrize"), 0);
    }

    public override void LoadSuperFinalCharsToSay() {
        superFinalCharsToSay = ObscuredPrefs.GetInt(Key("fom_superFinalCharsToSay"), 0);
    }

    public override void LoadSuperFinalAnswerTimerStart() {
        superFinalAnswerTimerStart = ObscuredPrefs.GetLong(Key("fom_superFinalAnswerTimerStart"), 0L);
    }

    /// <summary>
    /// Persists only round, points and history; state, symbols and super-final values have their
    /// own save methods.
    /// </summary>
    public override void Save() {
        ObscuredPrefs.SetInt(Key("fom_gameRound"), gameRound);
        ObscuredPrefs.SetInt(Key("fom_myPlayerPoints"), myPlayerPoints);
        ObscuredPrefs.SetString(Key("fom_historyPoints"), historyPoints);

        ObscuredPrefs.Save();
    }

    public override void SaveSelectedPrizes(string selectedPrizes) {
        this.selectedPrizes = selectedPrizes;
        ObscuredPrefs.SetString(Key("fom_selectedPrizes"), selectedPrizes);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalPrize(int superFinalPrize) {
        this.superFinalPrize = superFinalPrize;
        ObscuredPrefs.SetInt(Key("fom_superFinalPrize"), superFinalPrize);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalCharsToSay(int count) {
        superFinalCharsToSay = count;
        ObscuredPrefs.SetInt(Key("fom_superFinalCharsToSay"), superFinalCharsToSay);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalAnswerTimerStart(long time) {
        superFinalAnswerTimerStart = time;
        ObscuredPrefs.SetLong(Key("fom_superFinalAnswerTimerStart"), superFinalAnswerTimerStart);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Writes all five super-final values from the current fields in one go, including
    /// superFinalQuestionId, which has no separate setter here; Reset uses this to store the
    /// cleared values.
    /// </summary>
    public override void SaveSuperFinalData() {
        ObscuredPrefs.SetString(Key("fom_selectedPrizes"), selectedPrizes);
        ObscuredPrefs.SetInt(Key("fom_superFinalPrize"), superFinalPrize);
        ObscuredPrefs.SetInt(Key("fom_superFinalCharsToSay"), superFinalCharsToSay);
        ObscuredPrefs.SetLong(Key("fom_superFinalAnswerTimerStart"), superFinalAnswerTimerStart);
        ObscuredPrefs.SetInt(Key("fom_superFinalQuestionId"), superFinalQuestionId);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Adds points and logs the change: with 120 points, points = 30 and action "bonus", it appends
    /// "120:bonus:150#" and myPlayerPoints becomes 150. Save then persists round, points and
    /// history.
    /// </summary>
    public override void AddPointsToMyPlayer(int points, string action) {
        int oldPoints = myPlayerPoints;
        int newPoints = oldPoints + points;

        string historyPointsString = string.Format("{0}:{1}:{2}#", oldPoints, action, newPoints );

        historyPoints += historyPointsString;
        myPlayerPoints = newPoints;

        Save();
    }

    /// <summary>
    /// Sets the active player's points outright instead of adding to them. Points and history are
    /// logged and persisted only when the active player is the local one; for other players only
    /// the in-memory PlayerData changes.
    /// </summary>
    public override void SetPointsToActivePlayer(int points, string action) {
        PlayerData pd = GetActivePlayer();

        int oldPoints = pd.points;
        int newPoints = points;

        pd.points = points;

        if (pd.me) {

            string historyPointsString = string.Format("{0}:{1}:{2}#", oldPoints, action, newPoints);

            historyPoints += historyPointsString;

            ObscuredPrefs.SetString(Key("fom_historyPoints"), historyPoints);

            myPlayerPoints = points;
            ObscuredPrefs.SetInt(Key("fom_myPlayerPoints"), myPlayerPoints);
            ObscuredPrefs.Save();
        }
    }

    /// <summary>
    /// Discards the accumulated history and restarts it with one entry holding the current points,
    /// e.g. "restore:150#". Nothing is written to prefs until Save runs.
    /// </summary>
    public void RestorePoints () {
        historyPoints = string.Format("restore:{0}#", myPlayerPoints);
    }

    /// <summary>
    /// Returns true only when restore is enabled, the game is not a finished one with rounds
    /// played, and backupGameRound is nonzero and below 4. Example: canRestore true, gameRound 2,
    /// gameFinished false and backupGameRound 3 give true; backupGameRound 4 gives false.
    /// </summary>
    public bool IsCanRestoreLoseProgress() {
        if (!canRestore) {
            return false;
        }

        if (gameRound > 0 && gameFinished) {
            return false;
        }

        if (backupGameRound == 0) {
            return false;
        }

        if (backupGameRound >= 4) {
            return false;
        }

        return true;
    }

    public bool IsSuperGame() {
        // Relies on the enum order: every State value that lies numerically from SuperFinalPrepare
        // through SuperFinalAnswerSay counts as the super game.
        return state >= UserDataManager.State.SuperFinalPrepare && state <= UserDataManager.State.SuperFinalAnswerSay;
    }

    public void DeletePlayers() {
        // Clears player slots 0 to 2.
        for (int i = 0; i < 3; i++) {
            players[i] = null;
        }
    }

    /// <summary>
    /// Always resets the per-question state, and also resets round, points, history and super-final
    /// values when resetRound is true. Both paths end by writing state, round data, crossed and
    /// opened symbols and the now empty room path, so the saved game matches memory.
    /// </summary>
    public override void Reset (bool resetRound = false) {
        isHost = false;
        pathToMyRoom = string.Empty;

        questionId = -1;

        openedSymbols = null;
        // A fresh 32-entry array is allocated instead of cleared, so SaveCrossedSymbols below
        // stores an empty list.
        crossedSymbols = new bool[32];
        series = 0;
        activePlayer = 0;
        barabanCurrentRotation = 0;
        barabanRotation = 0;
        state = UserDataManager.State.NoActions;

        for (int i = 0; i < 3; i++) {
            if (players[i] != null) {
                players[i].points = 0;
                players[i].outFromGame = false;
            }
        }

        if (resetRound) { 
            historyPoints = string.Empty;
            gameRound = 0;
            myPlayerPoints = 0;

            selectedPrizes = string.Empty;
            superFinalPrize = 0;
            superFinalCharsToSay = 0;
            superFinalAnswerTimerStart = 0;
            superFinalQuestionId = -1;

            // Persists the cleared super-final values, including question id -1, so
            // InitQuestionForSuperFinal draws a new question next time.
            SaveSuperFinalData();
        }

        // NULL means keep the current state, so this stores the NoActions set above.
        SaveState(UserDataManager.State.NULL);
        Save();
        SaveCrossedSymbols();
        // openedSymbols is null at this point, so an empty string is saved.
        SaveOpenedSymbols();
        SavePathToRoom();
    }

    public override int GetMyPlayerPoints() {
        return myPlayerPoints;
    }

    /// <summary>
    /// Slot 0 holds the local player, created with the saved points and marked as me; slots 1 and 2
    /// are bot players who start at zero.
    /// </summary>
    public override void LoadPlayers() {
        activePlayer = 0;

        players[0] = new PlayerData(UserDataManager.get().myPlayer.name,
                                    myPlayerPoints, true);

        players[0].avatar = UserDataManager.get().myPlayer.avatar;

        players[1] = new PlayerData("Николай", 0, false);
        players[2] = new PlayerData("Петр", 0, false);
    }

    /// <summary>
    /// A saved game exists only in the prize-selection state and the five super-final states
    /// listed; every other state returns false.
    /// </summary>
    public override bool IsHaveSavedGame() {
        if (state.Equals(UserDataManager.State.SelectingPrizes)) {
            return true;
        }
        if (state.Equals(UserDataManager.State.SuperFinalAnswerSay)) {
            return true;
        }
        if (state.Equals(UserDataManager.State.SuperFinalCharSay)) {
            return true;
        }
        if (state.Equals(UserDataManager.State.SuperFinalCharSaying)) {
            return true;
        }
        if (state.Equals(UserDataManager.State.SuperFinalSelect)) {
            return true;
        }
        if (state.Equals(UserDataManager.State.SuperFinalWheel)) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True for any state that is neither a saved-game state nor one of the four leave or win
    /// states, so this treats every other stored state as an interrupted session.
    /// </summary>
    public bool IsStateDisconnect()
    {
        if (IsHaveSavedGame())
        {
            return false;
        }

        if (state.Equals(UserDataManager.State.LEAVE_BY_WON_GAME))
        {
            return false;
        }
        if (state.Equals(UserDataManager.State.WON_CAR_AND_LEAVE))
        {
            return false;
        }
        if (state.Equals(UserDataManager.State.WON_PRIZE_AND_LEAVE))
        {
            return false;
        }
        if (state.Equals(UserDataManager.State.LEAVE_BY_EXIT))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the host picks the question and sends it through GooglePlayManager; for non-hosts this
    /// does nothing.
    /// </summary>
    public override void Load() {
        if (isHost) {
            InitQuestion();
            GooglePlayManager.get().SendQuestion();
        }
    }

    /// <summary>
    /// Looks up the question in the category held by UserDataManager, not in this class's own
    /// category field, and resets openedSymbols to one false entry per answer character.
    /// </summary>
    public void SetQuestion (int pQuestionId) {
        Dictionary<int, QuestionData> questions = QuestionsStorage.Instance.getQuestions()[UserDataManager.get().category];

        questionId = pQuestionId;
        question = questions[questionId];

        openedSymbols = new bool[question.answer.Length];
    }

    /// <summary>
    /// The question id is read from prefs first, so a resumed super final keeps its question; only
    /// when none is saved (-1) is a new id drawn and persisted at once.
    /// </summary>
    public override void InitQuestionForSuperFinal() {
        Dictionary<int, QuestionData> questions = QuestionsStorage.Instance.getQuestions()[category];

        int questCount = questions.Count;
        int[] arr = new int[questCount];
        questions.Keys.CopyTo(arr, 0);

        superFinalQuestionId = ObscuredPrefs.GetInt(Key("fom_superFinalQuestionId"), -1);

        if (superFinalQuestionId == -1) {
            superFinalQuestionId = QuestionsStorage.Instance.GetNewQuestionId(category);

            ObscuredPrefs.SetInt(Key("fom_superFinalQuestionId"), superFinalQuestionId);
            ObscuredPrefs.Save();
        }
        
        superFinalQuestion = questions[superFinalQuestionId];

        openedSymbols = new bool[superFinalQuestion.answer.Length];
    }

    /// <summary>
    /// Stores the indices of opened characters as a list in which each index is followed by ";", so
    /// {false,true,false,true} becomes "1;3;". A null array stores an empty string.
    /// </summary>
    public override void SaveOpenedSymbols() {
        string openedStr = string.Empty;

        if (openedSymbols != null) {
            for (int i = 0; i < openedSymbols.Length; i++) {
                if (openedSymbols[i]) {
                    openedStr += i + ";";
                }
            }
        }

        ObscuredPrefs.SetString(Key("fom_opened"), openedStr);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Makes sure an array exists and is all false, then sets the saved indices. Splitting "1;3;"
    /// yields "1", "3" and "", and the empty trailing piece fails TryParse and is skipped.
    /// </summary>
    public override void LoadOpenedSymbols() {
        if (openedSymbols == null && question != null) {
            openedSymbols = new bool[question.answer.Length];
        }

        if (openedSymbols != null) {
            for (int i = 0; i < openedSymbols.Length; i++) {
                openedSymbols[i] = false;
            }
        }
        else if (question != null) {
            openedSymbols = new bool[question.answer.Length];
        }

        string openedStr = ObscuredPrefs.GetString(Key("fom_opened"), string.Empty);

        if (openedStr.Length > 0) {
            string[] sarr = openedStr.Split(';');

            foreach (string number in sarr) {
                int num;

                if (int.TryParse(number, out num)) {
                    openedSymbols[num] = true;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same index-list format as SaveOpenedSymbols, under its own key.
    /// </summary>
    public override void SaveCrossedSymbols() {
        string crossedStr = string.Empty;

        for (int i = 0; i < crossedSymbols.Length; i++) {
            if (crossedSymbols[i]) {
                crossedStr += i + ";";
            }
        }

        ObscuredPrefs.SetString(Key("fom_crossed"), crossedStr);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Clears the existing array in place, so its length stays whatever Reset or the caller
    /// allocated.
    /// </summary>
    public override void LoadCrossedSymbols() {
        for (int i = 0; i < crossedSymbols.Length; i++) {
            crossedSymbols[i] = false;
        }
        
        string crossedStr = ObscuredPrefs.GetString(Key("fom_crossed"), string.Empty);

        if (crossedStr.Length > 0) {
            string[] sarr = crossedStr.Split(';');

            foreach (string number in sarr) {
                int num;

                if (int.TryParse(number, out num)) {
                    crossedSymbols[num] = true;
                }
            }
        }
    }

    /// <summary>
    /// The default NULL saves the current state unchanged; any other value replaces the state
    /// first.
    /// </summary>
    public override void SaveState(UserDataManager.State pState = UserDataManager.State.NULL) {
        if (!pState.Equals(UserDataManager.State.NULL)) {
            state = pState;
        }

        ObscuredPrefs.SetInt(Key("fom_state"), (int)state);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Builds "rooms/&lt;count&gt;/&lt;type&gt;/&lt;id&gt;" from path segments 1 to 3: for
    /// "x/2/classic/abc" it returns "rooms/2/classic/abc".
    /// </summary>
    public string GetServerPathToGame() {
        string[] arr = pathToMyRoom.Split('/');

        string countPlayers = arr[1];
        string gameType = arr[2];
        string roomId = arr[3];

        string path = string.Format("rooms/{0}/{1}/{2}", countPlayers, gameType, roomId);

        return path;
    }
}
