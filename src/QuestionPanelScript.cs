/*
 * Edits one QuestionData in a panel. init fills the fields and wires Save to the caller's action,
 * and getEditedQuestionData writes the text back into the same object. Three toggles in
 * panelImportButtons choose level 0–2 in import mode, updating q.level and isDirty.
 * FirebaseManager drives HideToggles, SetLevel and SetTheme. SetStatusSaving colours the panel to
 * show save progress, and Clean stops any blinking.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestionPanelScript : MonoBehaviour
{
    public InputField textQuestion;
    public InputField textAnswer;
    public InputField textTheme;
    public Button buttonSave;
    public Text textID;

    public GameObject panelImportButtons;
    private Toggle[] importButtons;

    private QuestionData q;
    public bool isDirty = false;
    private Image panelImage;
    private Sequence seq;

    void Start()
    {
        panelImage = GetComponent<Image>();
    }

    /// <summary>
    /// Must run before ChangeMode, SetLevel or HideToggles, because importButtons is filled here.
    /// The true argument finds toggles inside the panel it has just hidden.
    /// </summary>
    public void init(QuestionData questionData, UnityAction action, UnityAction markAction = null)
    {
        this.q = questionData;

        textQuestion.text = questionData.questionText;
        textID.text = "ID:" + questionData.id;
        textAnswer.text = questionData.answer;
        textTheme.text = questionData.theme;

        buttonSave.onClick.RemoveAllListeners();
        buttonSave.onClick.AddListener(() => {
            print("save action=" + action);
            if (action != null) {
                action();
            }
        });

        panelImportButtons.SetActive(false);
        importButtons = panelImportButtons.GetComponentsInChildren<Toggle>(true);
    }

    private void OnToggle(bool isOn, int i)
    {
        // Switching any toggle off clears the level to -1; switching toggle 2 on sets level 2.
        q.level = isOn ? i : -1;
        isDirty = true;
    }

    /// <summary>
    /// Shows the first three toggles and switches them off; at least three toggles must exist.
    /// </summary>
    private void CleanToggles()
    {
        for (int i = 0; i < 3; i++)
        {
            importButtons[i].gameObject.SetActive(true);
            importButtons[i].isOn = false;
        }
    }

    public void HideToggles()
    {
        for (int i = 0; i < 3; i++)
        {
            importButtons[i].gameObject.SetActive(false);
        }
    }

    public QuestionData getEditedQuestionData()
    {
        q.questionText = textQuestion.text;
        q.answer = textAnswer.text;
        q.theme = textTheme.text;
        return q;
    }

    public void ChangeMode(bool importMode)
    {
        panelImportButtons.SetActive(importMode);
        if (importMode)
        {
            // An earlier call's listeners go first, so CleanToggles cannot clear the level.
            importButtons[0].onValueChanged.RemoveAllListeners();
            importButtons[1].onValueChanged.RemoveAllListeners();
            importButtons[2].onValueChanged.RemoveAllListeners();
            CleanToggles();
            // A level of -1 leaves all toggles off.
            int index = q.level;
            if (index > -1)
            {
                importButtons[index].isOn = true;
            }
            importButtons[0].onValueChanged.AddListener((bool isOn) => OnToggle(isOn, 0));
            importButtons[1].onValueChanged.AddListener((bool isOn) => OnToggle(isOn, 1));
            importButtons[2].onValueChanged.AddListener((bool isOn) => OnToggle(isOn, 2));
        }
    }

    public void SetLevel(int level)
    {
        // Switching toggles fires any listeners attached by ChangeMode, which set isDirty.
        // Resetting it afterwards marks a level loaded from the database as unchanged.
        CleanToggles();
        if (level > -1)
        {
            importButtons[level].isOn = true;
        }
        isDirty = false;
    }

    public void SetTheme(string theme)
    {
        // Empty or unchanged themes leave both q and the field as they are.
        if (theme == null || theme.Length == 0)
        {
            return;
        }
        if (theme.Equals(q.theme))
        {
            return;
        }
        q.theme = theme;
        textTheme.text = theme;
    }

    public void SetStatusSaving(int status)
    {
        // Any running blink is killed before the colour changes.
        if (seq != null) {
            seq.Kill(true);
        }
        // 0 shows green and 1 shows red; any other value blinks between blue and the current
        // colour every second until the next call or Clean.
        if (status == 0)
        {
            panelImage.color = Color.green;
        }
        else if (status == 1)
        {
            panelImage.color = Color.red;
        }
        else
        {
            Color oldColor = panelImage.color;
            seq = DOTween.Sequence();
            seq.Append(panelImage.DOColor(Color.blue, 0.5f));
            seq.Append(panelImage.DOColor(oldColor, 0.5f));
            seq.SetLoops(-1);
            seq.Play().OnComplete(() => {
                panelImage.color = oldColor;
            });
        }
    }

    public void Clean()
    {
        if (seq != null) {
            seq.Kill(true);
        }
    }
}
