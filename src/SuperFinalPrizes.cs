/*
 * ScriptableObject asset that holds only an array of prizes.
 */
using UnityEngine;

public class SuperFinalPrizes : ScriptableObject
{
    public PrizeData[] prizes;
}
