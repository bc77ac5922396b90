using UnityEngine;

/// <summary>
/// Панель читов комнаты (в сборке ничего не делает).
/// </summary>
public class CheatPanel : MonoBehaviour
{
}
