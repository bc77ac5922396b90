/*
 * A single letter cell: its CanvasGroup alpha shows the selection mark, and its Image sprite
 * switches between the cross and select sprites. The crossed flag makes clicks and Unmark do
 * nothing, so a crossed cell stays fully shown. Bloknot calls InitClickListener once per cell with
 * its click handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

public class BloknotCell : MonoBehaviour
{
    private CanvasGroup cross;
    private bool crossed = false;
    [HideInInspector]
    public int index;
    public Sprite crossSprite;
    public Sprite selectSprite;
    private Image image;

    private void Awake()
    {
        cross = GetComponent<CanvasGroup>();
        image = GetComponent<Image>();
        this.crossed = false;
    }

    /// <summary>
    /// Replaces every EventTrigger entry with a single PointerClick entry, so the prefab needs an
    /// EventTrigger component. A click on an uncrossed cell reports its index and then fades the
    /// mark in over 0.5 s.
    /// </summary>
    public void InitClickListener(Bloknot.OnClickHandler onClick)
    {
        EventTrigger et = gameObject.GetComponent<EventTrigger>();

        EventTrigger.Entry entryClick = new EventTrigger.Entry();
        entryClick.eventID = EventTriggerType.PointerClick;

        entryClick.callback.AddListener((eventData) => {
            if (crossed)
            {
                return;
            }
            onClick(index);
            cross.DOFade(1, 0.5f).OnComplete(() => {
            });
        });

        et.triggers.Clear();
        et.triggers.Add(entryClick);
    }

    public void Unmark(bool animate = true)
    {
        if (crossed)
        {
            return;
        }

        if (animate)
        {
            cross.DOFade(0, 0.5f);
        }
        else
        {
            cross.alpha = 0;
        }
    }

    /// <summary>
    /// Sets full alpha so the cross sprite is visible even if the cell was unmarked.
    /// </summary>
    public void Cross()
    {
        image.sprite = crossSprite;
        this.crossed = true;
        cross.alpha = 1;
    }

    public void Uncross()
    {
        // Alpha is left as it is; the mark fades only on a later Unmark.
        this.crossed = false;
        image.sprite = selectSprite;
    }
}
