/*
 * Pages through a single question list read from Questions/questions.xml and lets each question be
 * given a level through FirebaseManager. LoadQuestions fills a dictionary keyed by id with every
 * level set to -1. ShowQuestions builds panels for a PAGE_SIZE slice of sorted ids starting at
 * startIndex, and asks FirebaseManager to load each question's level into its panel. Each panel's
 * edit callback stores the edit and passes the new level to SaveLevel. Next and Prev save the page
 * position in PlayerPrefs so it is restored at the next start, and Escape calls an Android helper.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml;
using System;
using System.IO;
using System.Text;

public class FirebaseEditing : MonoBehaviour {

    private Dictionary<int, QuestionData> questions;
    public GameObject questionPanelPrefab;
    public GameObject content;
    public Text logText;
    public Button buttonNext;
    public Button buttonPrev;
    public Button buttonStart;
    public Button buttonEnd;
    public Button buttonAdd;

    public AddQuestionScript addQuestionScript;

    private int PAGE_SIZE = 4;

    /// <summary>
    /// Holds only the panels of the current page, because ClearScrollContent empties it before each
    /// redraw.
    /// </summary>
    private Dictionary<int, QuestionPanelScript> mapPanels;

    //порядковый номер вопроса, с которого начинаем отображать панели вопросов.
    private int startIndex;

    void Start()
    {
        FirebaseManager.get().SignInToFirebase(success =>
        {
               ShowQuestions();
        });

       mapPanels = new Dictionary<int, QuestionPanelScript>();



        addQuestionScript.Hide();
        // Restores the page position that Next and Prev saved under the key "startIndex". Start
        // and End change the position without saving it.
        startIndex = PlayerPrefs.GetInt("startIndex", 0);
        LoadQuestions();

        buttonAdd.onClick.RemoveAllListeners();
        buttonAdd.onClick.AddListener(() =>
        {
        });

        buttonNext.onClick.RemoveAllListeners();
        buttonNext.onClick.AddListener(() =>
        {
            
            // Advances only if another item exists. With 10 questions and startIndex 8, the
            // position stays at 8.
            if (startIndex + PAGE_SIZE < questions.Count)
            {
                startIndex += PAGE_SIZE;
            }
            ShowQuestions();

            PlayerPrefs.SetInt("startIndex", startIndex);
            PlayerPrefs.Save();
        });

        buttonPrev.onClick.RemoveAllListeners();
        buttonPrev.onClick.AddListener(() =>
        {

            startIndex -= PAGE_SIZE;
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            ShowQuestions();

            PlayerPrefs.SetInt("startIndex", startIndex);
            PlayerPrefs.Save();
        });

        buttonStart.onClick.RemoveAllListeners();
        buttonStart.onClick.AddListener(() =>
        {
            startIndex = 0;
            ShowQuestions();
        });

        buttonEnd.onClick.RemoveAllListeners();
        buttonEnd.onClick.AddListener(() =>
        {
            int count = questions.Keys.Count;
            // With 10 questions this gives 6, so positions 6 to 9 are shown.
            startIndex = Math.Max(0, count - PAGE_SIZE);
            ShowQuestions();
        });
    }

    private void SaveAll()
    {
        // Goes through the current page's panels and saves only those marked dirty.
        var values = mapPanels.Values;
        foreach (QuestionPanelScript panel in values)
        {
            if (panel.isDirty)
            {
                QuestionData editedQuestion = panel.getEditedQuestionData();
                int id = editedQuestion.id;
                questions[id] = editedQuestion;
                print("editedQuestion=" + editedQuestion.questionText);
                // Status 2 is shown while the save runs, then 0 when it completes without fault
                // and 1 otherwise.
                panel.SetStatusSaving(2);
                FirebaseManager.get().SaveLevel(id, editedQuestion.level,(task) =>
                {
                    if (task.IsFaulted)
                    {
                        panel.SetStatusSaving(1);
                    }
                    else if (task.IsCompleted)
                    {
                        panel.SetStatusSaving(0);
                    }
                    else
                    {
                        panel.SetStatusSaving(1);
                    }

                });
                // The flag is cleared as soon as the save has been started, not when it finishes.
                panel.isDirty = false;
            }
        }
    }

    private void LoadQuestions()
    {
        questions = new Dictionary<int, QuestionData>();

        StreamReader reader;

        try
        {
            // The path is relative to the process working directory, not the persistent data
            // folder. A missing file leaves the dictionary empty.
            reader = new StreamReader("Questions/questions.xml",Encoding.GetEncoding("Windows-1251"));
        }
        catch (FileNotFoundException ex)
        {
            return;
        }
        string text = reader.ReadToEnd();
        reader.Close();
        if (text == null)
        {
            return;
        }

        XmlDocument xmlQuestionDoc = new XmlDocument();
        xmlQuestionDoc.LoadXml(text);

        XmlNodeList nodeList = xmlQuestionDoc.GetElementsByTagName("question");

        foreach (XmlNode node in nodeList)
        {
            int id = int.Parse(node.Attributes["id"].Value);
            string questionText = node.Attributes["text"].Value;
            // Answers are upper-cased, and the level starts at -1 until LoadLevel fills the panel.
            string answer = node.Attributes["answer"].Value.ToUpper();
            QuestionData questionData = new QuestionData();
            questionData.id = id;
            questionData.questionText = questionText;
            questionData.answer = answer;
            questionData.level = -1;

            questions.Add(id, questionData);
        }
    }

    public void ShowQuestions()
    {
        print("showQuestions!");
        ClearScrollContent();
        int count = questions.Keys.Count;
        if (count == 0)
        {
            return;
        }
        int[] ids = new int[count];
        questions.Keys.CopyTo(ids, 0);
        Array.Sort(ids);

        // Shows positions startIndex up to min(startIndex + PAGE_SIZE, count) of the sorted ids.
        int endIndex = startIndex + PAGE_SIZE;
        if (endIndex > count)
        {
            endIndex = count;
        }
        print(string.Format("startIndex={0} endIndex={1}",startIndex, endIndex));
        for (int i = startIndex; i < endIndex; i++)
        {
            int id = ids[i];
            GameObject panel = Instantiate(questionPanelPrefab);
            panel.transform.SetParent(content.transform, false);
            QuestionData question = questions[id];

            QuestionPanelScript panelScript = panel.GetComponent<QuestionPanelScript>();
            if (!mapPanels.ContainsKey(question.id))
            {
                mapPanels.Add(question.id, panelScript);
            }

            panelScript.init(question, ()=> {
                QuestionData editedQuestion = panelScript.getEditedQuestionData();
                questions[id] = editedQuestion;
                print("editedQuestion=" + editedQuestion.questionText);
                // The null callback means an edit made through this path updates no saving status
                // on the panel.
                FirebaseManager.get().SaveLevel(editedQuestion.id, editedQuestion.level, null);
            });
            panelScript.ChangeMode(true);

            FirebaseManager.get().LoadLevel(question.id, panelScript);

        }

        logText.text = startIndex + "/" + count;
    }

    

    

    private void ClearScrollContent()
    {
        int childCount = content.transform.childCount;
        for (int i = childCount - 1; i >= 0; i--)
        {
            Destroy(content.transform.GetChild(i).gameObject);
        }
        // Clean is called on every panel from the previous page before the map is emptied, after
        // their GameObjects have been queued for destruction.
        var values = mapPanels.Values;
        foreach (QuestionPanelScript panel in values)
        {
            panel.Clean();
        }
        mapPanels.Clear();
    }

    public void exit()
    {
        // This calls a static method of an Android Java class, so it only works in an Android
        // build.
        AndroidJavaClass ajc = new AndroidJavaClass("fun.arts.studio.utils.AndroidUtils");
        ajc.CallStatic("destroy");
    }

    // Возможность выйти из приложения по нажатию на ESC
    void Update()
    {
        // Pressing Escape calls exit, which goes through the Android helper above.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            exit();
        }
    }
}
