/*
 * ScriptableObject asset describing a room object: id, name and money price.
 */
using UnityEngine;

public class RoomObjectData : ScriptableObject
{
    public int id;
    public string itemName;
    public int moneyPrice;
}
