/*
 * Describes one prize as a ScriptableObject asset. CompareTo orders prizes by ascending
 * pointsPrice, so sorting puts the cheapest first.
 */
using System;
using UnityEngine;

public class PrizeData : ScriptableObject, IComparable
{
    public int id;
    public string itemName;
    public Sprite image;
    public int pointsPrice;
    public int roomId;
    public int sellPrice;
    public string description;


    public int CompareTo(object obj)
    {
        PrizeData a = obj as PrizeData;
        return this.pointsPrice - a.pointsPrice;

    }
}
