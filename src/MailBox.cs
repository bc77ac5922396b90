/*
 * Fills a scroll list with message rows. Start clears any existing rows, then adds one row whose
 * listener swaps the messages panel for the text input panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class MailBox : MonoBehaviour
{
    public Transform scrollContent;
    public MailBoxItem itemPrefab;

    public GameObject messagesPanel;
    public GameObject inputTextPanel;


    // Start is called before the first frame update
    void Start()
    {
        InitMessages();
    }

    private void DeleteAllRows()
    {
        // Removes children from last to first by index, reading the count once.
        int i = scrollContent.childCount;
        while (i > 0)
        {
            Destroy(scrollContent.GetChild(i - 1).gameObject);
            i = i - 1;
        }
    }

    private void InitMessages()
    {
        DeleteAllRows();

        //add new messages
        var row = Instantiate(itemPrefab);
        row.transform.SetParent(scrollContent, false);

        row.InitListener(() => {
            messagesPanel.SetActive(false);
            inputTextPanel.SetActive(true);
        });
    }
}
