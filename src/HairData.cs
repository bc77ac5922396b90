/*
 * Asset for one hairstyle: front, back and coloured sprites, a colour set and ears flag.
 */
using UnityEngine;

public class HairData : ScriptableObject
{
    public Sprite hair;
    public Sprite hairBack;
    public Sprite hairColored;
    public HairColorsData hairColors;
    public bool showEars;


}
