/*
 * Loops the sparks one at a time without end. Each one grows to full size while turning 30
 * degrees, then shrinks to nothing while turning back, and then the next one starts, going back to
 * the first after the last.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class Sparks : MonoBehaviour
{
    public Image[] sparks;
    Sequence s;

    void Start()
    {
        foreach(var spark in sparks)
        {
            // Every spark is shrunk almost at once so that only the current one is visible.
            spark.transform.DOScale(0.01f, 0.001f);
        }

        ShowSpark(0);
    }

    void ShowSpark(int index)
    {
        s = DOTween.Sequence();
        s.Append(sparks[index].transform.DOScale(1, 1));
        s.Join(sparks[index].transform.DORotate(new Vector3(0, 0, 30), 1, RotateMode.LocalAxisAdd));
        s.Append(sparks[index].transform.DOScale(0, 1));
        s.Join(sparks[index].transform.DORotate(new Vector3(0, 0, -30), 1, RotateMode.LocalAxisAdd));
        s.Play().OnComplete(delegate()
        {
            int next = index + 1;

            // Wraps around; with three sparks, index 2 leads to 3, which becomes 0.
            if(next >= sparks.Length)
            {
                next = 0;
            }

            ShowSpark(next);
        });
    }

    private void OnDisable()
    {
        if(s != null)
        {
            // Killing the current sequence stops its completion callback, so no further spark is
            // scheduled.
            s.Kill();
        }
    }
}
