/*
 * Chooses what a computer player says or picks and passes it to GameController. Letters are
 * indexes 0 to 31 into crossedSymbols, and a pick is valid only if not yet crossed. SaySymbol
 * tries narrower choices first, then falls back to random and finally sequential picks. The
 * remaining methods pick a prize or money, a letter, or a board cell.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ControllerAI
{
    const string SYMBOLS = "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ";
    const string GLASNIE_SYMBOLS = "АЕИОУЫЭЮЯ";

    /// <summary>
    /// Index lists tried by SayPopular. The second list is always tried, while the first is tried
    /// only on the difficulty-1 or bot path.
    /// </summary>
    static int[] POPULAR1 = new int[] { 0, 2, 5, 8, 14, 17, 10, 12 };
    static int[] POPULAR2 = new int[] { 1, 3, 4, 7, 11, 13, 15, 16, 18 };

    static int[][] POPULAR = new int[][] { POPULAR1,
                                            POPULAR2 };

    static int[] GLASNIE = new int[] { 0, 5, 8, 14, 19, 27, 29, 30, 31 };
    static int[] SOGLASNIE = new int[] { 1, 2, 3, 4, 6, 7, 10, 11, 12, 13, 15, 16, 17, 18, 20, 21, 22, 23, 24, 25 };

    private int difficulty;

    PrizeBox prizeBox;

    public BaseUserDataManager Storage { get { return GameController.Instance.Storage; } }

    public ControllerAI(PrizeBox prizeBox)
    {
        this.prizeBox = prizeBox;
    }

    public void SaySymbol()
    {
        // On this path the unopened answer letters are counted, and if exactly one is left it is
        // said directly. If every unopened letter is in GLASNIE_SYMBOLS the GLASNIE list is tried,
        // and if none is the SOGLASNIE list is tried. With zero unopened letters both flags stay
        // true.
        if (difficulty == 1 || FirebaseOnlineDataManager.get().gameWithBots)
        {
            int charsCount = Storage.openedSymbols.Length;
            int charsNotOpenedCount = 0;

            bool hasOnlyGlasnieSymbols = true;
            bool hasOnlySoglasnieSymbols = true;

            int notOpenedIndex = -1;

            for (int i = 0; i < charsCount; i++)
            {
                if (!Storage.openedSymbols[i])
                {
                    charsNotOpenedCount += 1;

                    string ch = Storage.question.answer[i] + string.Empty;

                    if (!GLASNIE_SYMBOLS.Contains(ch))
                    {
                        hasOnlyGlasnieSymbols = false;
                    }
                    else
                    {
                        hasOnlySoglasnieSymbols = false;
                    }
                    notOpenedIndex = i;
                }
            }

            if (charsNotOpenedCount == 1)
            {
                GameController.Instance.AISaySymbol(Storage.question.answer[notOpenedIndex]);
                return;
            }
            if (hasOnlyGlasnieSymbols && SayFrom(GLASNIE))
            {
                return;
            }
            if (hasOnlySoglasnieSymbols && SayFrom(SOGLASNIE))
            {
                return;
            }
        }

        if (difficulty == 1 || FirebaseOnlineDataManager.get().gameWithBots)
        {
            if (SayPopular(0))
            {
                return;
            }
        }

        if (SayPopular(1))
        {
            return;
        }


        // Falls back to 1000 random draws over all 32 indexes, then scans for the first uncrossed
        // one. If every index is crossed, nothing is said.
        for (int i = 0; i < 1000; i++)
        {
            int rand = UnityEngine.Random.Range(0, 32);
            if (!Storage.crossedSymbols[rand])
            {
                GameController.Instance.AISaySymbol(rand);
                return;
            }
        }
        for (int i = 0; i < Storage.crossedSymbols.Length; i++)
        {
            if (!Storage.crossedSymbols[i])
            {
                GameController.Instance.AISaySymbol(i);
                return;
            }
        }
    }

    private bool SayPopular(int popularIndex)
    {
        int[] symbols = POPULAR[popularIndex];
        return SayFrom(symbols);
    }

    private bool SayFrom(int[] symbols)
    {
        // Draws may repeat, so after 1000 misses it returns false and the caller moves on to its
        // next source.
        for (int i = 0; i < 1000; i++)
        {
            int rand = UnityEngine.Random.Range(0, symbols.Length);
            int symbolIndex = symbols[rand];
            if (!Storage.crossedSymbols[symbolIndex])
            {
                GameController.Instance.AISaySymbol(symbolIndex);
                return true;
            }
        }
        return false;
    }

    public void SelectPrizeOrMoney()
    {
        // Range(0, 2) returns 0 or 1, an even split between prize and money.
        int rand = UnityEngine.Random.Range(0, 2);
        if (rand == 0)
        {
            prizeBox.Prize();
        }
        else
        {
            prizeBox.Money();
        }
    }

    public void SelectKeyOrSymbol()
    {
        PointsPanel pp = GameController.Instance.GetActivePointsPanel();
        // Always takes a letter. The speech bubble shows, then the camera moves back and symbol
        // selection starts with 500 points.
        pp.playerController.SaySymbol();
        pp.Say("Букву!", () => { GameController.Instance.MoveCameraToBase(() => { GameController.Instance.StepSelectSymbol(500); }); });
    }

    public void OpenRandomCell()
    {
        var tablo1 = GameController.Instance.GetTablo();
        // Passing -1 asks the board for the next closed cell index after -1, and that index is
        // said as the player's cell number.
        int index = tablo1.GetNextClosedCellIndex(-1);
        GameController.Instance.PlayerSayCellNumber(index);
    }
}
