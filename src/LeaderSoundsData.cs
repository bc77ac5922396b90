/*
 * Holds a fixed set of voice clips as a Unity ScriptableObject asset. The clips are assigned once
 * in the editor and shared by reference wherever the asset is used. There are no methods: every
 * member is a public field serialized with the asset. The Header attributes only group fields in
 * the Inspector and do not change how they are stored or read.
 */
using UnityEngine;

public class LeaderSoundsData : ScriptableObject
{
    public AudioClip welcome;
    public AudioClip welcome2;
    public AudioClip continueGame;
    public AudioClip vnimanieVopros;
    public AudioClip threeToStudio;
    public AudioClip threeToStudio2;
    public AudioClip rollWheelSay;
    public AudioClip rollWheelSay2;
    public AudioClip rollWheelSay3;
    public AudioClip saySymbol;
    public AudioClip saySymbol2;
    public AudioClip openCells;
    public AudioClip openCells2;
    public AudioClip noSymbol;
    public AudioClip noSymbol2;
    public AudioClip hasSymbol;

    public AudioClip twoBoxes;
    public AudioClip chooseBox;
    public AudioClip boxWithMoneySpeech;
    public AudioClip boxNoMoney;
     
    public AudioClip sectorZeroSpeech;
    public AudioClip sectorPlusSpeech;
    public AudioClip sectorBankrotSpeech;
    public AudioClip sectorBankrotSpeech2;
    public AudioClip nextTurn;
    public AudioClip netNeVerno;
    public AudioClip open;
    public AudioClip adPause;

    /// <summary>
    /// Header attributes from here on split the Inspector into named sections. Moving a field
    /// between sections changes only where it appears on screen. Renaming a field drops the clip
    /// already assigned to it in existing assets, because Unity serializes fields by name.
    /// </summary>
    [Header("Sector Key")]
    public AudioClip sectorKeyOrSymbol;
    public AudioClip sectorKeySpeech;
    public AudioClip sectorKeyChoose;
    public AudioClip secondKey;
    public AudioClip sectorKeyChoose2;
    public AudioClip sectorKeyWin;
    public AudioClip sectorKeyLose;
    public AudioClip sectorKeyLose2;
    public AudioClip leaveGame;

    [Header("Win")]
    public AudioClip win;
    public AudioClip finalWin;
    public AudioClip choosePrizes;
    public AudioClip prizesInStudio;
    public AudioClip superGameOrPrizes;
    public AudioClip voprosForSuperGame;
    public AudioClip twoMinutes;
    public AudioClip showAnswer;
    public AudioClip byeBye;
    public AudioClip lose;
    public AudioClip lostPrizes;

    [Header("Sector X2")]
    public AudioClip sectorX2NoMoney;
    public AudioClip sectorX2WithMoney;

    [Header("Sector Prize")]
    public AudioClip sectorPrizeSpeech;
    public AudioClip prizeYours;
    /// <summary>
    /// Array fields here and below have no fixed length in code; their size and order come from the
    /// asset. Any index used to pick a clip must stay below the length set there, and an empty
    /// array holds no clip at all.
    /// </summary>
    public AudioClip[] sectorPrizeTorg;

    [Header("Points")]
    public AudioClip points;
    public AudioClip[] pointsValues;

    [Header("Bukva")]
    public AudioClip openBukva;
    public AudioClip[] bukva;

    [Header("Emotions")]
    public AudioClip eeeh;
    public AudioClip ehihi;
    public AudioClip nuinu;
    public AudioClip oy1;
    public AudioClip oy2;
    public AudioClip zamechatelno;
    public AudioClip potrasauche;

    [Header("Online")] 
    public AudioClip[] timeIsOut;

    [Header("Bankrot")]
    public AudioClip bankrotSave;
    public AudioClip bankrotSaveOk;
}
