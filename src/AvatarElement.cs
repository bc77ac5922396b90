/*
 * Asset for one avatar item: front and back sprites, optional glasses, price, in-app bundle and a
 * holiday tag.
 */
using UnityEngine;

public class AvatarElement : ScriptableObject
{
    public int id;
    public Sprite sprite;
    public Sprite spriteBack;
    public GlassesData glassesData;
    public int price;
    public string inappBundle;

    /// <summary>
    /// Tag read by the holiday checks: 1 matches IsNewYear, 2 IsHelloween, 3 Is23February; any
    /// other value matches none.
    /// </summary>
    [HideInInspector]
    public int holliday;

    public bool IsInapp()
    {
        return inappBundle != null && inappBundle.Length > 0;
    }

    public bool Is23February()
    {
        return holliday == 3;
    }

    public bool IsHelloween()
    {
        return holliday == 2;
    }

    public bool IsNewYear()
    {
        return holliday == 1;
    }
}
