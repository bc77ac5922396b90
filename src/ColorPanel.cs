/*
 * Manages a row of color swatches with left and right arrows. The first Init builds ColorRect
 * children from a color list; later calls only recolor them. The arrows step the selection and
 * wrap around at either end. Selections made through SetColor or the arrows are passed by index to
 * editController, which must be assigned first. rects stays null until Init, so until then
 * SetColor and ChangeColor do nothing and ChangeColors hides the panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ColorPanel : MonoBehaviour
{
    public Button[] arrows;
    public ColorRect prefab;

    HorizontalLayoutGroup panel;
    ColorRect[] rects;
    /// <summary>
    /// Index into rects of the highlighted swatch.
    /// </summary>
    int selectedColorIndex = 0;

    [HideInInspector]
    public PlayerEditController editController;

    // Start is called before the first frame update
    void Start()
    {
        panel = GetComponent<HorizontalLayoutGroup>();
        arrows[0].onClick.AddListener(() => {
            ChangeColor(-1);
        });
        arrows[1].onClick.AddListener(() => {
            ChangeColor(1);
        });
    }

    public void SetColor(int index)
    {
        if(rects == null)
        {
            return;
        }
        selectedColorIndex = index;
        rects[selectedColorIndex].Select();

        editController.UpdatePreviewImageColor(selectedColorIndex);
    }

    /// <summary>
    /// dx is -1 or +1 from the arrows, and stepping past either end wraps. With 5 swatches, -1 from
    /// 0 gives 4, and +1 from 4 gives 0.
    /// </summary>
    void ChangeColor(int dx)
    {
        if (rects == null)
        {
            return;
        }

        int rectsCount = rects.Length;
        if (rectsCount == 0)
        {
            return;
        }

        selectedColorIndex += dx;
        if (selectedColorIndex < 0)
        {
            selectedColorIndex = rectsCount - 1;
        }
        else if(selectedColorIndex >= rectsCount)
        {
            selectedColorIndex = 0;
        }

        rects[selectedColorIndex].Select();

        editController.UpdatePreviewImageColor(selectedColorIndex);
    }

    public void Show()
    {
        gameObject.SetActive(true);
        arrows[0].gameObject.SetActive(true);
        arrows[1].gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
        arrows[0].gameObject.SetActive(false);
        arrows[1].gameObject.SetActive(false);
    }

    /// <summary>
    /// Deletes children from the last to the first, reading childCount once up front, since Destroy
    /// only takes effect at the end of the frame.
    /// </summary>
    public void Clear()
    {
        int i = transform.childCount;
        while (i > 0)
        {
            Destroy(transform.GetChild(i - 1).gameObject);
            i = i - 1;
        }
    }

    /// <summary>
    /// Recolors the existing swatches by position without rebuilding them; null colors or no
    /// swatches hides the panel.
    /// </summary>
    public void ChangeColors(params Color[] colors)
    {
        if (colors == null || rects == null)
        {
            Hide();
            return;
        }

        var colorsCount = colors.Length;
        for (int i = 0; i < colorsCount; i++)
        {
            rects[i].SetColor(colors[i]);
        }
    }

    public void Init(params Color[] colors)
    {
        if (colors == null)
        {
            Hide();
            return;
        }

        var colorsCount = colors.Length;

        // Swatches are built only on the first call, so the first color list fixes how many exist.
        if(rects == null)
        {
            Clear();
            rects = new ColorRect[colorsCount];
            for (int i = 0; i < colorsCount; i++)
            {
                ColorRect r = Instantiate(prefab);
                r.transform.SetParent(transform, false);
                r.SetColor(colors[i]);
                rects[i] = r;
            }
            // Every swatch gets the same shared array so Select can unhighlight the others.
            for (int i = 0; i < colorsCount; i++)
            {
                rects[i].SetRects(rects);
            }
        }

        for (int i = 0; i < colorsCount; i++)
        {
            rects[i].SetColor(colors[i]);
        }
        // Highlights and selects the first swatch; the preview is left unchanged.
        selectedColorIndex = 0;
        rects[0].Select();
    }

    /// <summary>
    /// Reads the color back from the selected swatch's Image.
    /// </summary>
    public Color GetSelectedColor()
    {
        return rects[selectedColorIndex].GetColor();
    }
}
