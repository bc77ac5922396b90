/*
 * Asset with a glasses sprite and two placement positions, position and positionMan.
 */
using UnityEngine;

public class GlassesData : ScriptableObject
{
    public Sprite image;
    public Vector3 position;
    public Vector3 positionMan;
}
