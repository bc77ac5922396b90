using UnityEngine;

/// <summary>
/// Телевизор в меню: прячется на время редактирования аватара и снова показывается после.
/// </summary>
public class ControllerTV : MonoBehaviour
{
	public void CheckAndInit()
	{
		gameObject.SetActive(true);
	}
}
