/*
 * Lifetime player counters, loaded from ObscuredPrefs when an instance is built. Each method
 * changes one counter, writes it back under the same key and saves at once. The keys have no
 * category suffix, so the counters are shared across all categories.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class UserStatistics {

    public ObscuredInt gamesPlayed;
    public ObscuredInt finalsWon;
    public ObscuredInt superFinalsWon;
    public ObscuredInt moneyWon;
    public ObscuredInt cheatsCount = 0;

    public UserStatistics(){
        gamesPlayed = ObscuredPrefs.GetInt("gamesPlayed", 0);
        finalsWon = ObscuredPrefs.GetInt("finalsWon", 0);
        superFinalsWon = ObscuredPrefs.GetInt("superFinalsWon", 0);
        moneyWon = ObscuredPrefs.GetInt("moneyWon", 0);
        cheatsCount = ObscuredPrefs.GetInt("cheatsCount", 0);
    }

    public void GamePlayed(){
        gamesPlayed++;
        ObscuredPrefs.SetInt("gamesPlayed", gamesPlayed);
        ObscuredPrefs.Save();
    }

    public void FinalWon(){
        finalsWon++;
        ObscuredPrefs.SetInt("finalsWon", finalsWon);
        ObscuredPrefs.Save();

    }

    public void SuperFinalWon(){
        superFinalsWon++;
        ObscuredPrefs.SetInt("superFinalsWon", superFinalsWon);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Adds the amount to the stored total.
    /// </summary>
    public void MoneyWon(int moneyCount){
        moneyWon += moneyCount;
        ObscuredPrefs.SetInt("moneyWon", moneyWon);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Returns the new count, so the caller can react to how many cheats have been recorded.
    /// </summary>
    public int Cheat() {
        cheatsCount++;
        ObscuredPrefs.SetInt("cheatsCount", cheatsCount);
        ObscuredPrefs.Save();
        return cheatsCount;
    }

}
