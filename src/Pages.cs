/*
 * Shows a page counter such as 2/5. Init stores the total, and SetSelectedIndex writes the
 * zero-based index plus one over that total.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Pages : MonoBehaviour
{
    Image[] pages;
    Text pageText;

    private int selected = 0;
    private int count = 0;

    // Start is called before the first frame update
    void Start()
    {
        pageText = GetComponentInChildren<Text>(true);
    }

    public void Init(int pagesCount)
    {
        count = pagesCount;
    }

    public void SetSelectedIndex(int index)
    {
        if (pageText != null)
        {
            // The Text is found in Start, including inactive children; before that, the call does
            // nothing.
            pageText.text = string.Format("{0}/{1}", index + 1, count);
        }
    }
}
