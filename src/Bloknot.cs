/*
 * Builds a grid of 32 letter cells and ties cell clicks to the game's current stage. In ordinary
 * rounds a click selects a letter, and OK crosses it out, saves it in Storage.crossedSymbols and
 * reports it to GameController and GooglePlayManager. In the word-saying and super-final answer
 * states, clicks instead feed letters into the tablo, and OK checks the whole entered answer.
 * Crossed letters persist through Storage and are restored by LoadCrossing from Init. Update runs
 * a countdown from the stored super-final timer start and ends that stage at zero.
 * selectedCellIndex is shared between CellOnClick and the OK handler.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using UnityEngine.Events;

public class Bloknot : MonoBehaviour
{
    /// <summary>
    /// Receives the index of the clicked cell; BloknotCell.InitClickListener takes a handler of
    /// this type and passes its own index.
    /// </summary>
    public delegate void OnClickHandler(int cellIndex);
    public BloknotCell bloknotCellPrefab;
    public Transform panelGrid;
    public Button buttonOk;
    public Button buttonDel;
    public Button buttonCancel;

    /// <summary>
    /// Cell i stands for SYMBOLS[i], and Storage.crossedSymbols uses the same index, so N must
    /// equal the 32 letters in SYMBOLS.
    /// </summary>
    private const int N = 32;
    private const string SYMBOLS = "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ";
    private BloknotCell[] cells = new BloknotCell[N];
    private BloknotTimer timer;
    private DOTweenAnimation[] tweens;
    /// <summary>
    /// -1 means no cell is selected; CellOnClick and OnlineSelectSymbol set it, and
    /// OnButtonOkClicked reads it.
    /// </summary>
    private int selectedCellIndex = -1;
    private long end = -1;

    public BaseUserDataManager Storage
    {
        get { return GameController.Instance.Storage; }
    }

    void Awake()
    {
        // The true argument includes inactive children, so the timer is found even while it is
        // hidden.
        timer = GetComponentInChildren<BloknotTimer>(true);
        // Cells are created once, with index equal to position, so the order of panelGrid's
        // children follows SYMBOLS.
        for (var i = 0; i < N; i++)
        {
            var cell = Instantiate(bloknotCellPrefab);
            cell.transform.SetParent(panelGrid, false);
            cells[i] = cell;
            cell.index = i;
            cell.InitClickListener(CellOnClick);
        }
        UnmarkAll();
        buttonOk.gameObject.SetActive(false);
        buttonDel.gameObject.SetActive(false);
        buttonCancel.gameObject.SetActive(false);

        // The OK listener is not attached here; CellOnClick attaches it each time it first shows
        // the OK button.
        buttonDel.onClick.AddListener(OnButtonDelClicked);
        buttonCancel.onClick.AddListener(OnButtonCancelClicked);
    }

    void Start()
    {
        // The true argument includes inactive objects; Show repeats this lookup because it can run
        // before Start.
        if (tweens == null)
        {
            tweens = GetComponentsInChildren<DOTweenAnimation>(true);
        }
    }

    public void Init()
    {
        // Activating once lets Unity run Awake, which builds the cells that LoadCrossing needs,
        // and then leaves the panel hidden.
        gameObject.SetActive(true);
        gameObject.SetActive(false);
        LoadCrossing();
    }

    public void UnmarkAll()
    {
        for (int i = 0; i < N; i++)
        {
            cells[i].Unmark(false);
        }
    }

    public void Show(bool saySymbol = true)
    {
        if (tweens == null)
        {
            tweens = GetComponentsInChildren<DOTweenAnimation>(true);
        }
        UnmarkAll();
        buttonOk.gameObject.SetActive(false);
        buttonDel.gameObject.SetActive(false);
        buttonCancel.gameObject.SetActive(false);
        // Both delays ignore time scale, so the panel still opens while the game is paused. The
        // first delay restarts the "hide" tween and shows the object at alpha 0. A second delay
        // then plays "hide", and when it completes, alpha returns to 1 and the chosen show tween
        // runs.
        DOVirtual.DelayedCall(0.01f, () =>
        {
            tweens[0].DORestartById("hide");
            gameObject.SetActive(true);
            gameObject.GetComponent<CanvasGroup>().alpha = 0;
            // Clearing listeners first stops callbacks from earlier Show calls from piling up on
            // the same tween.
            tweens[0].onComplete.RemoveAllListeners();
            tweens[0].onComplete.AddListener(() =>
            {
                gameObject.GetComponent<CanvasGroup>().alpha = 1;
                tweens[0].DORestartById(saySymbol ? "show1" : "show2");
                if (saySymbol)
                {
                    tweens[1].DOPlayById("show1");
                }
                else
                {
                    tweens[1].DOPlayById("show2");
                }
            });
            DOVirtual.DelayedCall(0.01f, () => tweens[0].DOPlayById("hide"), ignoreTimeScale: true);
        }, ignoreTimeScale: true);
    }

    private void LoadCrossing()
    {
        // For each crossed letter that occurs in the current answer at a position not yet opened,
        // the cross is cleared. Example: answer "КОТ" with К crossed and openedSymbols[0] false,
        // so crossedSymbols for К becomes false. IndexOf finds only the first occurrence, so only
        // that position's opened flag is checked.
        bool[] crossedSymbols = Storage.crossedSymbols;

        // The comparison relies on enum order: any state from SuperFinalCharSay through
        // SuperFinalAnswerSay uses the super-final question.
        QuestionData question = Storage.state >= UserDataManager.State.SuperFinalCharSay && Storage.state <= UserDataManager.State.SuperFinalAnswerSay ? Storage.superFinalQuestion : Storage.question;
        if (question != null)
        {
            bool edited = false;
            string answer = question.answer;
            for (int i = 0; i < crossedSymbols.Length; i++)
            {
                if (crossedSymbols[i])
                {
                    int symbolIndex = answer.IndexOf(SYMBOLS[i]);
                    if (symbolIndex > -1 && !Storage.openedSymbols[symbolIndex])
                    {
                        crossedSymbols[i] = false;
                        edited = true;
                    }
                }
            }

            // Storage is written only when at least one cross was cleared.
            if (edited)
            {
                Storage.crossedSymbols = crossedSymbols;
                Storage.SaveCrossedSymbols();
            }
        }

        // This loop only adds crosses; removing them is left to UncrossCells.
        for (int i = 0; i < N; i++)
        {
            if (crossedSymbols[i])
            {
                cells[i].Cross();
            }
        }
    }

    public void UncrossCells()
    {
        for (int i = 0; i < N; i++)
        {
            cells[i].Uncross();
        }
    }

    private void OnButtonOkClicked()
    {
        // In both answer states the panel closes and the tablo's entered letters decide win or
        // lose; OpenCells runs only after a win.
        if (Storage.state.Equals(UserDataManager.State.SuperFinalAnswerSay))
        {
            gameObject.SetActive(false);
            if (GameController.Instance.GetTablo().IsCorrect())
            {
                GameController.Instance.StepSuperFinalWin();
                GameController.Instance.GetTablo().OpenCells();
            } else
            {
                GameController.Instance.StepSuperFinalLose();
            }
            return;
        }
        if (Storage.state.Equals(UserDataManager.State.SayWord))
        {
            gameObject.SetActive(false);
            if (GameController.Instance.GetTablo().IsCorrect())
            {
                GameController.Instance.StepWin(true);
                GameController.Instance.GetTablo().OpenCells();
            }
            else
            {
                GameController.Instance.StepLose();
            }
            return;
        }
        // Letter branch: the cross is stored and saved before PlayerSaySymbol runs, and then the
        // index is sent on through GooglePlayManager.
        cells[selectedCellIndex].Cross();
        buttonOk.gameObject.SetActive(false);
        gameObject.SetActive(false);
        Storage.crossedSymbols[selectedCellIndex] = true;
        Storage.SaveCrossedSymbols();
        GameController.Instance.PlayerSaySymbol(SYMBOLS[selectedCellIndex]);
        GooglePlayManager.get().SendSymbol(selectedCellIndex);
    }
    public void OnlineSelectSymbol(int pSelectedCellIndex)
    {
        // Does the same as the letter branch of OK for a letter chosen elsewhere, but it does not
        // close the panel or call GooglePlayManager.
        selectedCellIndex = pSelectedCellIndex;
        cells[selectedCellIndex].Cross();
        Storage.crossedSymbols[selectedCellIndex] = true;
        Storage.SaveCrossedSymbols();
        GameController.Instance.PlayerSaySymbol(SYMBOLS[selectedCellIndex]);
    }

    public void ShowDelButton()
    {
        buttonDel.gameObject.SetActive(true);
    }

    private void OnButtonDelClicked()
    {
        // Del is hidden only when RevertEnteredChar returns true. OK is hidden in every case, so
        // only a later CharEntered that returns true in CellOnClick shows it again.
        if (GameController.Instance.GetTablo().RevertEnteredChar())
        {
            buttonDel.gameObject.SetActive(false);
        }
        buttonOk.gameObject.SetActive(false);
    }

    public void ShowCancelButton()
    {
        buttonCancel.gameObject.SetActive(true);
    }

    private void OnButtonCancelClicked()
    {
        GameController.Instance.StepCancelAnswer();
    }

    public void CrossCellBySymbol(char symbol)
    {
        // The index comes from the letter's position in SYMBOLS, so it addresses both the cell and
        // the crossedSymbols entry.
        var index = SYMBOLS.IndexOf(symbol);
        cells[index].Cross();
        Storage.crossedSymbols[index] = true;
        Storage.SaveCrossedSymbols();
    }

    public char GetSymbolByIndex(int symbolIndex)
    {
        return SYMBOLS[symbolIndex];
    }

    public int GetIndexOfSymbol(char symbol) {
        // Returns -1 for a character that is not in SYMBOLS.
        return SYMBOLS.IndexOf(symbol);
    }

    public void UpdateTimer(int seconds)
    {
        if (timer != null)
        {
            timer.gameObject.SetActive(true);
            timer.SetTime(seconds);
        }
    }

    public void Update() {
        // A stored start greater than 0 means the super-final answer countdown is running; it is
        // checked every frame.
        long startTimeSaved = Storage.superFinalAnswerTimerStart;
        if (startTimeSaved > 0)
        {
            // Local clock time in milliseconds, computed as ticks divided by ticks per
            // millisecond, for comparison with the stored end.
            long currentTimeForCounting = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
            long timerEnd = Storage.GetSuperFinalAnswerTimerEnd();
            long timeLeft = timerEnd - currentTimeForCounting;
            // The cast happens before the division, and the division truncates. For example,
            // 59,999 ms left gives 59 s, and 999 ms gives 0, which already counts as time out.
            int seconds = (int)(timeLeft) / 1000;
            if (seconds > 0)
            {
                UpdateTimer(seconds);
            }
            else {
                UpdateTimer(0);
                // Resetting the stored start to 0 stops the countdown from firing time-out again
                // on the next frame.
                Storage.SaveSuperFinalAnswerTimerStart(0);
                gameObject.SetActive(false);
                GameController.Instance.StepSuperFinalTimeIsOut();
            }
        }
        else
        {
            timer.gameObject.SetActive(false);
        }
    }

    private void CellOnClick(int cellIndex)
    {
        // The previous selection fades out; Unmark leaves crossed cells unchanged.
        if (selectedCellIndex > -1)
        {
            cells[selectedCellIndex].Unmark(animate: true);
        }
        selectedCellIndex = cellIndex;
        // In the answer states, each click enters a letter into the tablo. OK appears only when
        // CharEntered returns true and OK is not already shown.
        if (Storage.state.Equals(UserDataManager.State.SayWord) || Storage.state.Equals(UserDataManager.State.SuperFinalAnswerSay))
        {
            ShowDelButton();
            // Adding string.Empty turns the char into a one-character string for the tablo.
            var symbol = SYMBOLS[cellIndex] + string.Empty;
            if (GameController.Instance.GetTablo().CharEntered(symbol)
                && !buttonOk.gameObject.activeInHierarchy)
            {
                buttonOk.GetComponent<Effects>().Show(true);
                buttonOk.onClick.RemoveAllListeners();
                buttonOk.onClick.AddListener(OnButtonOkClicked);
            }
        }
        else
        {
            // In other states, any click on an uncrossed cell shows OK, with a single handler
            // reattached.
            if (!buttonOk.gameObject.activeInHierarchy)
            {
                buttonOk.GetComponent<Effects>().Show(true);
                buttonOk.onClick.RemoveAllListeners();
                buttonOk.onClick.AddListener(OnButtonOkClicked);
            }
        }
    }
}
