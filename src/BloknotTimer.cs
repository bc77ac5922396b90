/*
 * Shows a number of seconds as four characters, MMSS, one per Text cell.
 */
using UnityEngine;
using UnityEngine.UI;

public class BloknotTimer : MonoBehaviour
{
    public Text[] timerCells;

    public void SetTime(int pSeconds)
    {
        int min = pSeconds / 60;
        int sec = pSeconds % 60;
        // Example: 125 s gives min 2 and sec 5, so the text is "02" + "0" + "5" = "0205".
        string time = (min > 0) ? "0" + min : "00";
        time += (sec > 9) ? string.Empty : "0";
        time += sec;
        for (var i = 0; i < 4; i++ )
        {
            timerCells[i].text = string.Empty + time[i];
        }
    }
}
