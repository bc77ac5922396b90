/*
 * Shows a count of seconds in a child Text, padded to at least two digits.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerTimer : MonoBehaviour
{

	private Text timer;   

    // Use this for initialization
    void Awake ()
	{
        timer = GetComponentInChildren<Text>(true);
	}
	
	
	public void SetTime (int seconds)
	{
        // Looks the Text up here if SetTime runs before Awake has done it.
        if (timer == null){
            timer = GetComponentInChildren<Text>(true);            
        }
		// Adds a leading zero to values below 10. For example, 7 shows "07" and 12 shows "12".
		string zero = seconds > 9 ? string.Empty : "0";
		string time = zero + seconds;
		timer.text = time;
    }
	
}
