/*
 * Stores a player's voice clips as a Unity ScriptableObject asset, mostly as arrays sized in the
 * editor. Header attributes only group these fields in the Inspector.
 */
using UnityEngine;

public class PlayerSoundsData : ScriptableObject 
{
    public AudioClip[] cellIndex;

    [Header("Bukva")]
    public AudioClip openBukva;
    public AudioClip[] bukva;

    [Header("Sector Prize")]
    public AudioClip[] prize;
    public AudioClip[] money;

    [Header("Sector Key")]
    public AudioClip[] key;
    public AudioClip[] symbol;

    [Header("Super Game Ask")]
    public AudioClip[] superGame;
    public AudioClip[] prizes;

    [Header("YesNo")]
    public AudioClip[] yes;
    public AudioClip[] no;

    [Header("Open Box")]
    public AudioClip[] left;
    public AudioClip[] right;

}
