/*
 * Asset holding an accessory sprite and the position to place it.
 */
using UnityEngine;

public class AccesoriesData : ScriptableObject
{
    public Vector3 position;
    public Sprite image;

}
