/*
 * Lazily created singleton that holds an online game's progress and stores it through
 * ObscuredPrefs. Most keys go through Key, which appends the category, so each category keeps its
 * own round, points, history, state, symbols and super-final data; the backup, restore and
 * finished flags are stored without a category. BaseInit reads the saved values once, when the
 * instance is created, and the Save methods write them back and flush. It also checks which saved
 * states count as a resumable game or a disconnect, picks questions for the host and the super
 * final, and matches remote participants to player slots.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

public class OnlineManager : BaseUserDataManager {

    private static OnlineManager _instance;
    public ObscuredInt myPlayerPoints;
    private ObscuredString historyPoints;
    public ObscuredBool canRestore;
    public ObscuredBool gameFinished;
    public ObscuredInt backupGameRound;
    public ObscuredInt backupPoints;
    public bool isHost;
    public ObscuredInt category = 0;

    private OnlineManager()
    {
    }

    /// <summary>
    /// The first call creates the instance and runs BaseInit, which copies UserDataManager's
    /// category at that moment.
    /// </summary>
    public static OnlineManager get()
    {
        if (_instance == null)
        {
            _instance = new OnlineManager();
            _instance.BaseInit();
        }
        return _instance;
    }
    public static OnlineManager Instance() { return get(); }

    /// <summary>
    /// -1 means "use the current category". For example, Key("om_state") with category 2 gives
    /// "om_state_2"; a category of -1 itself can never be requested explicitly.
    /// </summary>
    public string Key(string keyId, int pCategory = -1){
        if (pCategory == -1){
            pCategory = category;
        }
        return keyId + "_" + pCategory;
    }

    public void BaseInit(){
        category = UserDataManager.get().category;
        state = (UserDataManager.State)ObscuredPrefs.GetInt(Key("om_state", -1), 0);
        gameRound = ObscuredPrefs.GetInt(Key("om_gameRound", -1), 0);
        myPlayerPoints = ObscuredPrefs.GetInt(Key("om_myPlayerPoints", -1), 0);
        historyPoints = ObscuredPrefs.GetString(Key("om_historyPoints", -1), string.Empty);
        backupGameRound = ObscuredPrefs.GetInt("om_backupGameRound", 0);
        backupPoints = ObscuredPrefs.GetInt("om_backupPoints", 0);
        canRestore = ObscuredPrefs.GetBool("om_canRestore", false);
        // With nothing saved, a game counts as finished.
        gameFinished = ObscuredPrefs.GetBool("om_gameFinished", true);
    }

    /// <summary>
    /// Copies the current round and points into the backup fields and stores them under keys with
    /// no category suffix.
    /// </summary>
    public void SaveBackupData(){
        backupGameRound = gameRound;
        backupPoints = myPlayerPoints;
        ObscuredPrefs.SetInt("om_backupGameRound", backupGameRound);
        ObscuredPrefs.SetInt("om_backupPoints", backupPoints);
        ObscuredPrefs.Save();
    }

    public void SetCanRestore(bool value){
        canRestore = value;
        ObscuredPrefs.SetBool("om_canRestore", canRestore);
        ObscuredPrefs.Save();
    }

    public void SetGameFinished(bool value){
        gameFinished = value;
        ObscuredPrefs.SetBool("om_gameFinished", gameFinished);
        ObscuredPrefs.Save();
    }

    public override void LoadSelectedPrizes(){
        selectedPrizes = ObscuredPrefs.GetString(Key("om_selectedPrizes", -1), string.Empty);        
    }

    public override void LoadSuperFinalPrize(){
        superFinalPrize = ObscuredPrefs.GetInt(Key("om_superFinalPrize", -1), 0);    
    }

    public override void LoadSuperFinalCharsToSay(){
        superFinalCharsToSay = ObscuredPrefs.GetInt(Key("om_superFinalCharsToSay", -1), 0);        
    }

    public override void LoadSuperFinalAnswerTimerStart(){
        superFinalAnswerTimerStart = ObscuredPrefs.GetLong(Key("om_superFinalAnswerTimerStart", -1), 0);            
    }

    /// <summary>
    /// Writes only the round, the points and the history; state is stored by SaveState and the
    /// symbols by their own save methods.
    /// </summary>
    public override void Save(){
        ObscuredPrefs.SetInt(Key("om_gameRound", -1), gameRound);
        ObscuredPrefs.SetInt(Key("om_myPlayerPoints", -1), myPlayerPoints);   
        ObscuredPrefs.SetString(Key("om_historyPoints", -1), historyPoints);
        ObscuredPrefs.Save();

    }

    public override void SaveSelectedPrizes(string selectedPrizes){
        this.selectedPrizes = selectedPrizes;
        ObscuredPrefs.SetString(Key("om_selectedPrizes", -1), selectedPrizes);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalPrize(int superFinalPrize){
        this.superFinalPrize = superFinalPrize;
        ObscuredPrefs.SetInt(Key("om_superFinalPrize", -1), superFinalPrize);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalCharsToSay(int count){
        superFinalCharsToSay = count;
        ObscuredPrefs.SetInt(Key("om_superFinalCharsToSay", -1), superFinalCharsToSay);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalAnswerTimerStart(long time){
        superFinalAnswerTimerStart = time;
        ObscuredPrefs.SetLong(Key("om_superFinalAnswerTimerStart", -1), superFinalAnswerTimerStart);
        ObscuredPrefs.Save();
    }

    public override void SaveSuperFinalData(){        
        ObscuredPrefs.SetString(Key("om_selectedPrizes", -1), selectedPrizes);
        ObscuredPrefs.SetInt(Key("om_superFinalPrize", -1), superFinalPrize);
        ObscuredPrefs.SetInt(Key("om_superFinalCharsToSay", -1), superFinalCharsToSay);
        ObscuredPrefs.SetLong(Key("om_superFinalAnswerTimerStart", -1), superFinalAnswerTimerStart);        
        ObscuredPrefs.SetInt(Key("om_superFinalQuestionId", -1), superFinalQuestionId);
        ObscuredPrefs.Save();

    }

    /// <summary>
    /// Appends an "old:action:new#" entry. For example, 100 points plus 50 with action "x" appends
    /// "100:x:150#", then Save stores it. The players array is not updated here.
    /// </summary>
    public override void AddPointsToMyPlayer(int points, string action){
        int oldPoints = myPlayerPoints;
        int newPoints = oldPoints + points;
        string data =  oldPoints + ":" + action + ":" + newPoints + "#";
        historyPoints += data;
        myPlayerPoints = newPoints;
        Save();
    }

    /// <summary>
    /// The active player's points always change in memory, but history and stored points are
    /// updated only when that player is the local one.
    /// </summary>
    public override void SetPointsToActivePlayer(int points, string action){
        PlayerData pl = GetActivePlayer();
        int oldPoints = pl.points;
        int newPoints = points;
        pl.points = points;
        if (pl.me){
            string data =  oldPoints + ":" + action + ":" + newPoints + "#";
            historyPoints += data;
            ObscuredPrefs.SetString(Key("om_historyPoints", -1), historyPoints);      
            myPlayerPoints = points;
            ObscuredPrefs.SetInt(Key("om_myPlayerPoints", -1), myPlayerPoints); 
            ObscuredPrefs.Save();
        }
    }

    /// <summary>
    /// Replaces the whole history with a single "restore:N#" entry; it is stored only when Save
    /// runs later.
    /// </summary>
    public void RestorePoints(){
        historyPoints = string.Format("restore:{0}#", myPlayerPoints);
    }

    /// <summary>
    /// True only when restoring is allowed, the run is not a finished game already past round 0,
    /// and the backup round is between 1 and 3. For example, backupGameRound 4 gives false.
    /// </summary>
    public bool IsCanRestoreLoseProgress(){
        if (canRestore == false){
            return false;
        } 
        if (gameRound > 0 && gameFinished == true){
            return false;
        }          
        if (backupGameRound == 0){
            return false;
        } 
        if (backupGameRound >= 4 ) {
            return false;
        }    
        
        return true;
    }

    /// <summary>
    /// Clears the current question state and zeroes every existing player's points and out-of-game
    /// flag. With resetRound it also wipes the round, the local points, the history and the
    /// super-final data, and stores them. The steps at the end then store the state, the round data
    /// and both symbol sets.
    /// </summary>
    public override void Reset(bool resetRound = false) {
        questionId = -1;
        openedSymbols = null;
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
            SaveSuperFinalData();
        }
        // Passing NULL keeps the NoActions state set above and just stores it.
        SaveState(UserDataManager.State.NULL);
        Save();
        SaveCrossedSymbols();
        SaveOpenedSymbols();
    }

    public override int GetMyPlayerPoints() {
        return myPlayerPoints;
    }

    /// <summary>
    /// Slot 0 is the local player, built from UserDataManager with the stored online points; slots
    /// 1 and 2 get fixed placeholder names, zero points and are not local.
    /// </summary>
    public override void LoadPlayers() {
        activePlayer = 0;
        players[0] = new PlayerData(UserDataManager.get().myPlayer.name, myPlayerPoints, true);
        players[0].avatar = UserDataManager.get().myPlayer.avatar;
        players[1] = new PlayerData("Николай", 0, false); 
        players[2] = new PlayerData("Петр", 0, false);
    }

    /// <summary>
    /// Only the prize-selection and super-final states count as a saved game that can be resumed.
    /// </summary>
    public override bool IsHaveSavedGame() {
        if (state.Equals(UserDataManager.State.SelectingPrizes)){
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
    /// Any state that is neither a saved game nor one of the four leave states counts as a
    /// disconnect, including NoActions.
    /// </summary>
    public bool IsStateDisconnect(){
        if (IsHaveSavedGame()) {
            return false;
        }  
        if (state.Equals(UserDataManager.State.LEAVE_BY_WON_GAME)) {
            return false;
        }
        if (state.Equals(UserDataManager.State.WON_CAR_AND_LEAVE)) {
            return false;
        }
        if (state.Equals(UserDataManager.State.WON_PRIZE_AND_LEAVE)) {
            return false;
        }
        if (state.Equals(UserDataManager.State.LEAVE_BY_EXIT)) {
            return false;
        }
        return true;
    }



    /// <summary>
    /// Only the host picks the question and sends it through GooglePlayManager; on other devices
    /// this does nothing.
    /// </summary>
    public override void Load() {
        if (get().isHost) {
            InitQuestion();
            GooglePlayManager.get().SendQuestion();
        }
    }

    /// <summary>
    /// Looks up the question in UserDataManager's current category, not in this.category, and
    /// resets openedSymbols to one false flag per answer character. An id missing from the
    /// dictionary throws KeyNotFoundException.
    /// </summary>
    public void SetQuestion(int pQuestionId) {
        Dictionary<int, QuestionData>[] kek = QuestionsStorage.Instance.getQuestions();
        Dictionary<int, QuestionData> questions = kek[UserDataManager.get().category];
        questionId = pQuestionId;
        question = questions[questionId];
        openedSymbols = new bool[question.answer.Length];
    }

    /// <summary>
    /// A stored super-final question id is reused, so a restarted game gets the same question. When
    /// none is stored (-1), a new id is drawn and stored right away.
    /// </summary>
    public override void InitQuestionForSuperFinal() {
        Dictionary<int, QuestionData>[] kek = QuestionsStorage.Instance.getQuestions();
        Dictionary<int, QuestionData> questions = kek[category];

        int count = questions.Count;

        int[] keys = new int[count];
        questions.Keys.CopyTo(keys, 0);

        superFinalQuestionId = ObscuredPrefs.GetInt(Key("om_superFinalQuestionId", -1), -1); 
        if (superFinalQuestionId == -1){
            superFinalQuestionId = QuestionsStorage.Instance.GetNewQuestionId(category);
            ObscuredPrefs.SetInt(Key("om_superFinalQuestionId", -1), superFinalQuestionId);         
            ObscuredPrefs.Save();
        }

        superFinalQuestion = questions[superFinalQuestionId];
        openedSymbols = new bool[superFinalQuestion.answer.Length];       
    }

    /// <summary>
    /// Stores the indices of the opened characters, each followed by ';'. For example,
    /// [true,false,true] becomes "0;2;", and a null array becomes an empty string.
    /// </summary>
    public override void SaveOpenedSymbols() {
        string openedText = string.Empty;
        if (openedSymbols != null) {
            for (int i = 0; i < openedSymbols.Length; i++) {
                if (openedSymbols[i]) {
                    openedText += i + ";";
                }
            }
        }
        ObscuredPrefs.SetString(Key("om_opened", -1), openedText);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Makes sure the array exists and matches the current question, clears it, then sets the
    /// stored indices. The empty piece after the trailing ';' fails TryParse and is skipped.
    /// </summary>
    public override void LoadOpenedSymbols() {
        if (openedSymbols == null && question != null) {
            openedSymbols = new bool[question.answer.Length];
        }
        if (openedSymbols != null) {
            for (int i = 0; i < openedSymbols.Length; i++) {
                openedSymbols[i] = false;
            }
        } else {
            if (question != null) {
                openedSymbols = new bool[question.answer.Length];
            }
        }

        string openedText = ObscuredPrefs.GetString(Key("om_opened", -1), string.Empty);
        if (openedText.Length > 0) {
            string[] openedList = openedText.Split(';');
            foreach (string opened in openedList) {
                int id = 0;
                if (int.TryParse(opened, out id)) {
                    openedSymbols[id] = true;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same "i;" format as SaveOpenedSymbols, over the crossedSymbols array.
    /// </summary>
    public override void SaveCrossedSymbols() {
        string crossedText = string.Empty;
        for (int i = 0; i < crossedSymbols.Length; i++) {
            if (crossedSymbols[i]) {
                crossedText += i + ";";
            }
        }
        ObscuredPrefs.SetString(Key("om_crossed", -1), crossedText);
        ObscuredPrefs.Save();
    }

    public override void LoadCrossedSymbols() {
        for (int i = 0; i < crossedSymbols.Length; i++) {
            crossedSymbols[i] = false;
        }
        string crossedText = string.Empty;
        crossedText = ObscuredPrefs.GetString(Key("om_crossed", -1), string.Empty);
        if (crossedText.Length > 0) {
            string[] crossedList = crossedText.Split(';');
            foreach (string crossed in crossedList) {
                int id = 0;
                if (int.TryParse(crossed, out id)) {
                    crossedSymbols[id] = true;
                }
            }
        }
    }

    /// <summary>
    /// NULL means "keep the current state"; either way the state is written as an int under the
    /// category key.
    /// </summary>
    public override void SaveState(UserDataManager.State pState = UserDataManager.State.NULL) {
        if (!pState.Equals(UserDataManager.State.NULL)) {
            state = pState;
        }
        ObscuredPrefs.SetInt(Key("om_state", -1), (int)state);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Counts matched participants across calls; nothing in this class resets it.
    /// </summary>
    public int playersInited = 0;

    /// <summary>
    /// Substrings that cause a proposed name to be rejected.
    /// </summary>
    private string[] BAD = { "хуй", "хуе", "пизда", "жопа", "пидарас", "мразь", "гондон", "бляд", "гость", "залупа" };

    /// <summary>
    /// Finds the slot whose participantId matches, sets its avatar, sets its name unless the filter
    /// rejects it, and sets its points only after round 0 and only if they parse. It returns true
    /// only when the count reaches exactly 2.
    /// </summary>
    public bool InitPlayer(string participantId, string avatar, string name, string points) {
        foreach (PlayerData p in players) {
            if (participantId.Equals(p.participantId)) {
                p.avatar = avatar;   
                if (!IsNameBad(name)){
                    p.name = name;         
                }
                if ((int)(get().gameRound) > 0) {
                    int parsedPoints;
                    if (int.TryParse(points, out parsedPoints)) {
                        p.points = parsedPoints;
                    }
                }
                playersInited++;
                break;
            }
        }
        return (playersInited == 2);
    }

    /// <summary>
    /// The comparison ignores case because the name is lowered first, and an entry anywhere inside
    /// the name is enough for a match.
    /// </summary>
    public bool IsNameBad(string name){
        foreach (var item in BAD){
            if (name.ToLower().Contains(item)){
                return true;                
            } 
        }
        return false;
    }

}
