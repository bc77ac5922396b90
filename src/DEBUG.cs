using UnityEngine;

/// <summary>
/// Лог онлайн-кода.
/// </summary>
public static class DEBUG
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
