/*
 * Sets the text of the first TextMeshPro child. The lookup repeats lazily in case SetPrizeName
 * runs before Start.
 */
using UnityEngine;
using TMPro;

public class WheelPrize : MonoBehaviour {

	private TextMeshProUGUI prizeNameText;

	void Start () {
		prizeNameText = GetComponentInChildren<TextMeshProUGUI>(true);
	}

	public void SetPrizeName(string prizeName) {
		if (prizeNameText == null) {
			prizeNameText = GetComponentInChildren<TextMeshProUGUI>(true);
		}
		prizeNameText.text = prizeName;
	}

}
