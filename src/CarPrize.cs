/*
 * Pairs a car's door animation with the prize data granted on a win.
 */
using DG.Tweening;
using UnityEngine;

public class CarPrize : MonoBehaviour
{
    public DOTweenAnimation carDoor;
    public PrizeData carPrizeData;
}
