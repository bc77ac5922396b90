/*
 * Builds the answer board, one cell per letter laid out horizontally, and opens cells from the
 * stored opened flags or with a timed animation. In typing mode the cursor moves through the
 * closed cells in order. A stack of filled cell indices lets RevertEnteredChar step back.
 * IsCorrect accepts the answer when every closed cell reports a correct entry.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Tablo : MonoBehaviour
{
    public GameObject tabloCellPrefab;

    /// <summary>
    /// Index i holds the letter at position i of the answer.
    /// </summary>
    TabloCell[] cells;
    HorizontalLayoutGroup layout;

    void Start()
    {
        DeleteAllCells();
    }

    public void InitAnswer(string answer)
    {
        if(layout == null)
        {
            layout = GetComponent<HorizontalLayoutGroup>();
        }
        DeleteAllCells();

        int answerLength = answer.Length;
        cells = new TabloCell[answerLength];

        // Integer division centres the cells against a 13-cell width at 50 px per cell. A length
        // of 7 gives (13-7)/2*50 = 150, and a length of 8 gives 5/2*50 = 100.
        layout.padding.left = (13 - answerLength) / 2 * 50;

        for (int i = 0; i < answerLength; i++)
        {
            var cell = Instantiate(tabloCellPrefab);
            cell.transform.SetParent(transform, false);
            cells[i] = cell.GetComponent<TabloCell>();
            cells[i].SetBukva(answer[i]);
            cells[i].indexInAnswer = i;

            // openedSymbols is read by position, so it must have at least as many entries as the
            // answer.
            if (GameController.Instance.Storage.openedSymbols[i])
            {
                cells[i].Open();
            }
        }
    }

    void DeleteAllCells()
    {
        // Destroy takes effect at the end of the frame, so childCount and GetChild(i) stay valid
        // for the whole loop.
        int c = transform.childCount;
        for (int i = 0; i < c; i++)
        {
            Destroy(transform.GetChild(i).gameObject);
        }
    }

    public void OpenCells(List<int> positions, TweenCallback callback)
    {
        var s = DOTween.Sequence();
        foreach(var pos in positions)
        {
            // Each position waits 0.1 s and then plays the sound and opens; three positions take
            // about 0.3 s before the callback.
            s.Append(DOVirtual.DelayedCall(0.1f, () =>
            {
                AudioManager.get.PlaySound(AudioManager.get.open);
                cells[pos].Open();
            }));
        }

        s.AppendCallback(callback);
        s.Play();
    }

    private void OpenCell(int pos)
    {
        var s = DOTween.Sequence();
        s.Append(DOVirtual.DelayedCall(0.1f, () =>
        {
            AudioManager.get.PlaySound(AudioManager.get.open);
            cells[pos].Open();
        }));
    }

    public bool IsWin()
    {
        // Returns false before any answer has been set up.
        if(cells == null)
        {
            return false;
        }

        foreach(var cell in cells)
        {
            if(!cell.IsOpen())
            {
                return false;
            }
        }

        return true;
    }

    //ENTERING ANSWER

    int currentEnteringCell = -1;
    /// <summary>
    /// currentEnteringCell is the cell under the cursor. The stack holds the indices of filled
    /// cells, newest on top. The finished flag is set once the last closed cell has a letter.
    /// </summary>
    bool enteringAnswerFinished = false;
    Stack<int> enteredSymbols = new Stack<int>();

    public void StartEnteringAnswer()
    {
        enteringAnswerFinished = false;
        enteredSymbols.Clear();

        // The cursor starts at the first closed cell. When every cell is open, nothing changes and
        // currentEnteringCell keeps its previous value.
        var newCurrententEnteringCell = GetNextClosedCellIndex(-1);

        if(newCurrententEnteringCell == -1)
        {
            return;
        }

        cells[newCurrententEnteringCell].SetVisibleCursor(true);
        currentEnteringCell = newCurrententEnteringCell;
    }

    public bool CharEntered(string ch)
    {
        // Once finished, a further letter replaces the one in the last cell: the same index is
        // popped and pushed again.
        if(enteringAnswerFinished)
        {
            enteredSymbols.Pop();
            cells[currentEnteringCell].SetEnteringBukva(ch);
            enteredSymbols.Push(currentEnteringCell);

            return false;
        }

        cells[currentEnteringCell].SetEnteringBukva(ch);
        enteredSymbols.Push(currentEnteringCell);
        cells[currentEnteringCell].SetVisibleCursor(false);

        // With closed cells 1 and 3, the first letter fills 1 and moves the cursor to 3. The
        // second fills 3 and returns true.
        var newCurrententEnteringCell = GetNextClosedCellIndex(currentEnteringCell);

        if(newCurrententEnteringCell == -1)
        {
            enteringAnswerFinished = true;
            return true;
        }

        cells[newCurrententEnteringCell].SetVisibleCursor();
        currentEnteringCell = newCurrententEnteringCell;

        return false;
    }

    public bool RevertEnteredChar()
    {
        if (enteredSymbols.Count == 0)
        {
            return false;
        }        
        
        // The current cell is cleared, which matters when it was the last filled one. The cursor
        // then moves back to the most recently filled cell, which is cleared as well.
        cells[currentEnteringCell].RevertEnteredBukva();
        cells[currentEnteringCell].SetVisibleCursor(false);

        int lastCell = enteredSymbols.Pop();
        currentEnteringCell = lastCell;
        cells[currentEnteringCell].SetVisibleCursor();

        cells[currentEnteringCell].RevertEnteredBukva();
        enteringAnswerFinished = false;

        // After filling cells 1 and 3, the first revert clears 3 and returns false. The second
        // revert clears 1, leaves the stack empty and returns true.
        return enteredSymbols.Count == 0;
    }

    public bool IsCorrect()
    {
        // In online mode the full answer is built from open letters plus typed letters and sent
        // before it is checked.
        if(UserDataManager.get().IsOnlineMode())
        {
            string answer = string.Empty;
            foreach (var cell in cells)
            {
                if(cell.IsOpen())
                {
                    answer += cell.bukva.text;
                }
                else
                {
                    answer += cell.bukvaEntering.text;
                }
            }

            GooglePlayManager.get().SendEnteredAnswer(answer);
        }

        foreach(var cell in cells)
        {
            // Open cells count as correct. Any closed cell without a correct entry fails the
            // answer.
            if(!cell.IsOpen() && !cell.IsCorrected())
            {
                return false;
            }
        }

        return true;
    }

    public void OpenCells()
    {
        foreach(var cell in cells)
        {
            cell.Open();
        }
    }

    public void CloseCells()
    {
        if(cells == null)
        {
            return;
        }

        foreach(var cell in cells)
        {
            cell.Close();
        }
    }

    /// <summary>
    /// Получить индекс след. закрытой ячейки
    /// </summary>
    public int GetNextClosedCellIndex(int startCell)
    {
        // The search starts after startCell, and -1 means there is no closed cell to the right. It
        // needs cells to be set.
        int closedIndex = -1;
        for (int i = startCell + 1; i < cells.Length; i++)
        {
            if (!cells[i].IsOpen())
            {
                closedIndex = i;
                break;
            }
        }
        return closedIndex;
    }

    public void CancelEnteringAnswer()
    {
        // Does nothing if typing mode has never found a cell.
        if(currentEnteringCell == -1)
        {
            return;
        }
        // Every cell's typed letter is cleared. currentEnteringCell and the finished flag are
        // reset only by the next StartEnteringAnswer.
        enteredSymbols.Clear();

        cells[currentEnteringCell].SetVisibleCursor(false);
        foreach(var cell in cells)
        {
            cell.RevertEnteredBukva();
        }
    }

    public void StartHintSectorPlus()
    {
        bool changeDirection = true;
        foreach(var cell in cells)
        {
            if(!cell.IsOpen())
            {
                cell.StartRotating(changeDirection);
            }

            // The direction flips for every position, open cells included, so cells 0 and 2 turn
            // one way and cells 1 and 3 the other.
            changeDirection = !changeDirection;
        }
    }

    public void StopHintSectorPlus()
    {
        if(cells == null)
        {
            return;
        }

        foreach(var cell in cells)
        {
            if(!cell.IsOpen())
            {
                cell.StopRotating();
            }
        }
    }

    public bool IsOpen(int cellIndex)
    {
        return cells[cellIndex].IsOpen();
    }
}
