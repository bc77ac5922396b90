/*
 * Drives a zoomed prize wheel. Start hides it and gathers its WheelPrize children once.
 * InitSuperFinalPrizes shows and labels each child, and Rotate spins the wheel.
 */
using UnityEngine;
using DG.Tweening;

public class ZoomBaraban : MonoBehaviour
{
    public RectTransform zoomBaraban;
    private WheelPrize[] wheelPrizes;

    void Start()
    {
        SetVisible(false);
        InitWheelPrizes();
    }

    public void InitSuperFinalPrizes(PrizeData[] SUPER_FINAL_SECTORS)
    {
        // This fills the array if Start has not run yet. The null check keeps it to one search.
        InitWheelPrizes();
        int i = 0;
        foreach (WheelPrize wheelPrize in wheelPrizes)
        {
            wheelPrize.gameObject.SetActive(true);
            // Sectors are matched by child order, so there must be at least one sector per
            // WheelPrize child.
            string prizeName = SUPER_FINAL_SECTORS[i].itemName;
            // Spaces become line breaks, so "Big Car" shows on two lines.
            prizeName = prizeName.Replace(" ", "\n");
            wheelPrize.SetPrizeName(prizeName);
            i++;
        }
    }

    private void InitWheelPrizes()
    {
        if (wheelPrizes == null)
        {
            wheelPrizes = zoomBaraban.GetComponentsInChildren<WheelPrize>(true);
            foreach (WheelPrize wheelPrize in wheelPrizes)
            {
                wheelPrize.gameObject.SetActive(false);
            }
        }
    }

    public void Rotate(float rotation, float duration)
    {
        zoomBaraban.DOLocalRotate(new Vector3(0, 0, rotation), duration, RotateMode.LocalAxisAdd);
    }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
