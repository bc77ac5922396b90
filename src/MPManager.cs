/*
 * Keeps the state of a three-player game on one device in ObscuredPrefs, under keys that all start
 * with "MP". One lazily created instance loads the three players when it is created. Load then
 * either restores round, series, state, baraban rotations, players and symbol lists, or, with no
 * saved question, writes the current values. Save writes the scalar fields, the state and the
 * players and then flushes. The opened and crossed symbol lists are written only by their own save
 * methods, which flush on their own. Reset clears everything and stores questionId as -1, which
 * IsHaveSavedGame reads as no saved game.
 */
using System;
using UnityEngine;


public class MPManager : BaseUserDataManager
{
    static MPManager _instance;

    MPManager()
    {

    }
    /// <summary>
    /// Creates the instance on the first call and runs BaseInit once, so that first call also reads
    /// UserDataManager's player. Later calls return the same object, and Instance is an alias for
    /// this method.
    /// </summary>
    public static MPManager get()
    {
        if (_instance == null)
        {
            _instance = new MPManager();
            _instance.BaseInit();            
        }
        return _instance;
    }
    public static MPManager Instance() { return get(); }

    void BaseInit()
    {
        LoadPlayers();
    }


    /// <summary>
    /// Starts from three default players, the first copying the name and avatar of
    /// UserDataManager's player. It then replaces each player whose "MPplayer"+index string is
    /// non-empty with one parsed from that string. The active player index is restored here too,
    /// defaulting to 0.
    /// </summary>
    public override void LoadPlayers()
    {
        activePlayer = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("MPactivePlayer", 0);
        players[0] = new PlayerData(UserDataManager.get().myPlayer.name, 0, true);
        players[0].avatar = UserDataManager.get().myPlayer.avatar;

        players[1] = new PlayerData("Игрок2", 0, true);
        players[1].avatar = "0;0;1;1;0;0;3;2;0;0;0;0;0;0;0";
        players[2] = new PlayerData("Игрок3", 0, true);
        players[2].avatar = "1;0;1;1;0;0;1;1;0;0;0;0;0;0;0";

        for (int i = 0; i < 3; i++)
        {
            string saved = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("MPplayer" + i, string.Empty);
            if (saved.Length > 0)
            {
                players[i] = new PlayerData(saved);
            }
            // Every slot is set to me = true and outFromGame = false, whatever the saved string
            // held.
            players[i].me = true;
            players[i].outFromGame = false;
        }
    }

    /// <summary>
    /// Writes each non-null player with PlayerData.ToString. This method does not flush; Save calls
    /// ObscuredPrefs.Save afterwards.
    /// </summary>
    public override void SavePlayers()
    {
        for (int i = 0; i < 3; i++)
        {
            PlayerData player = players[i];
            if (player != null)
            {
                CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("MPplayer" + i, player.ToString());
            }
        }
    }

    /// <summary>
    /// Also overwrites the questionId field with the stored value. The value -1, which is the
    /// default when the key is absent, means no saved game.
    /// </summary>
    public override bool IsHaveSavedGame() {
        questionId = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("MPquestionId", -1);
        if (questionId > -1)
        {
            return true;
        }
        else {
            return false;
        }
    }

    public override void Load()
    {
        questionId = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("MPquestionId", -1);

        bool isLoaded = questionId > -1;

        // InitQuestion runs in both branches, before anything else is restored, with questionId
        // already read from storage.
        InitQuestion();

        if (isLoaded)  //если игра уже была сохранена то 
        {
            gameRound = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("MPgameRound", 0);
            series = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("MPseries", 0);

            state = (UserDataManager.State)CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("MPstate", 0);

            barabanCurrentRotation = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat("MPbarabanCurrentRotation", 0f);
            barabanRotation = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetFloat("MPbarabanRotation", 0f);

            // LoadPlayers also restores activePlayer, which Save stores under its own key.
            LoadPlayers();
            LoadCrossedSymbols();
            LoadOpenedSymbols();

        }
        else
        {
            // With no saved question, the current in-memory values are stored at once through
            // Save.
            Save();
        }
    }
    public override void LoadOpenedSymbols()
    {
        for (int i = 0; i < openedSymbols.Length; i++) {
            openedSymbols[i] = false;
        }
        string saved = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("MPopened", string.Empty);
        if (saved.Length > 0)
        {
            // The stored list is indices joined with ';' plus a trailing ';', for example
            // "0;3;7;". Splitting gives "0", "3", "7" and "". The empty last piece fails TryParse
            // and is skipped, so only indices 0, 3 and 7 end up true after the loop above cleared
            // every entry.
            var s = saved.Split(';');
            foreach (string ss in s)
            {
                int sInt;
                if (int.TryParse(ss, out sInt))
                {
                    openedSymbols[sInt] = true;
                }
            }
        }
    }

    public override void LoadCrossedSymbols()
    {
        for (int i = 0; i < crossedSymbols.Length; i++)
        {
            crossedSymbols[i] = false;
        }
        // Uses the same format and parsing as the opened list, stored under "MPcrossed".
        string saved = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("MPcrossed", string.Empty);
        if (saved.Length > 0)
        {
            var s = saved.Split(';');
            foreach (string ss in s)
            {
                int sInt;
                if (int.TryParse(ss, out sInt))
                {
                    crossedSymbols[sInt] = true;
                }
            }
        }
    }

    public override void Save()//тут данные сохраняются
    {
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("MPgameRound", (int)gameRound);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("MPquestionId", questionId);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("MPactivePlayer", activePlayer);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("MPseries", series);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat("MPbarabanRotation", barabanRotation);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetFloat("MPbarabanCurrentRotation", barabanCurrentRotation);

        // Passing NULL keeps the current state and only writes it out.
        SaveState(UserDataManager.State.NULL);

        SavePlayers();

        // Only this call flushes the values written above to storage.
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
    }
    public override void SaveOpenedSymbols()
    {
        string result = string.Empty;
        // A null array, as Reset leaves it, is stored as an empty string. LoadOpenedSymbols reads
        // that as nothing opened.
        if (openedSymbols != null)
        {
            // For {true, false, true} the loop builds "0;2;".
            for (int i = 0; i < openedSymbols.Length; i++)
            {
                if (openedSymbols[i])
                {
                    result += i + ";";
                }
            }
        }
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("MPopened", result);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
    }
    public override void SaveCrossedSymbols()
    {
        string result = string.Empty;
        for (int i = 0; i < crossedSymbols.Length; i++)
        {
            if (crossedSymbols[i])
            {
                result += i + ";";
            }
        }
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("MPcrossed", result);
        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
    }

    public override void SetPointsToActivePlayer(int points, string action)
    {
        PlayerData player = GetActivePlayer();
        // Replaces the active player's total instead of adding to it, and does not save.
        player.points = points;
    }

    public override void Reset(bool resetRound = false)
    {
        // Once Save below writes it, a questionId of -1 makes IsHaveSavedGame return false.
        questionId = -1;
        openedSymbols = null;
        // Crossed symbols get a fresh 32-slot array, while opened symbols become null.
        crossedSymbols = new bool[32];
        series = 0;
        activePlayer = 0;
        barabanCurrentRotation = 0;
        barabanRotation = 0;
        state = UserDataManager.State.NoActions;
        for (int i = 0; i < 3; i++)
        {
            players[i].points = 0;
            players[i].outFromGame = false;
        }
        // Save stores the cleared scalars, state and players. The two symbol saves then each write
        // and flush their own list.
        Save();
        SaveCrossedSymbols();
        SaveOpenedSymbols();
    }


    public override void SaveState(UserDataManager.State pState = UserDataManager.State.NULL)
    {
        // NULL works as "no change": the current state is kept and written again.
        if (!pState.Equals(UserDataManager.State.NULL))
        {
            state = pState;
        }        

        CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetInt("MPstate", (int)state);
        // Only the Prize state carries extra data: five values joined by ';' under "MPstateValue".
        // For example, 2;5;100;500;3 means step 2 of 5, amount 100 of 500 and item 3. Nothing here
        // flushes; Save flushes after calling this method.
        if (state.Equals(UserDataManager.State.Prize))
        {
            CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString("MPstateValue", string.Format("{0};{1};{2};{3};{4}", prizeStep, prizeStepMax, prizeMoneyAmount, prizeMoneyAmountMax, prizeItemId));
        }
    }

}
