/*
 * One color swatch. Its Image shows the color, and its border marks selection by color and a scale
 * tween. Selecting one swatch unselects every swatch in the array shared through SetRects.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ColorRect : MonoBehaviour
{
    public Image border;
    public Image rect;

    public Color borderNormalColor = Color.black;
    public Color borderSelectedColor = new Color(0.5882352941176471f, 0.3686274509803922f, 0f);

    ColorRect[] allRects;


    public void SetColor(Color color)
    {
        rect.color = color;
    }

    public Color GetColor()
    {
        return rect.color;
    }

    /// <summary>
    /// Needs SetRects first. It unselects all swatches, itself included, then highlights itself and
    /// scales up to 1.1 over half a second.
    /// </summary>
    public void Select()
    {
        foreach(ColorRect r in allRects)
        {
            r.Unselect();
        }
        border.color = borderSelectedColor;
        border.GetComponent<RectTransform>().DOScale(1.1f, 0.5f);
    }

    public void Unselect()
    {
        border.color = borderNormalColor;
        border.GetComponent<RectTransform>().DOScale(1f, 0.5f);
    }

    public void SetRects(ColorRect[] rects)
    {
        allRects = rects;
    }
}
