/*
 * Asset holding an array of colours, referenced from HairData.
 */
using UnityEngine;

public class HairColorsData : ScriptableObject
{
    public Color[] colors;
}
