/*
 * Holds one button and lets a caller attach a click handler to it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MailBoxItem : MonoBehaviour
{
    public Button buttonCreate;

    void Start()
    {
        
    }

    public void InitListener(UnityAction onCreate)
    {
        // Earlier handlers are kept, so each call adds another action fired per click.
        buttonCreate.onClick.AddListener(onCreate);
    }
}
