/*
 * Sets a text label to the current round's name, picked by game mode, or to a fixed label in the
 * three-player mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoundInfo : MonoBehaviour
{
    Text rountText;

    void Start()
    {
        rountText = GetComponent<Text>();
    }

    public void UpdateRoundImage()
    {
        // Callers may reach this before Start has cached the Text.
        if(rountText == null)
        {
            rountText = GetComponent<Text>();
        }
        // The first matching mode wins. If no mode matches, the text stays empty.
        rountText.text = string.Empty;

        if (UserDataManager.get().IsSingleMode())
        {
            rountText.text = UserDataManager.get().GetRoundName((int)UserDataManager.get().gameRound);
        }
        else if (UserDataManager.get().IsMPMode())
        {
            rountText.text = "3 игрока";
        }
        else if (UserDataManager.get().IsOnlineMode(true))
        {
            rountText.text = UserDataManager.get().GetRoundName((int)OnlineManager.get().gameRound);
        }
        else if (UserDataManager.get().IsFOnlineMode())
        {
            rountText.text = UserDataManager.get().GetRoundName((int)FirebaseOnlineDataManager.get().gameRound);
        }
    }
}
