/*
 * Edits the quiz questions for three levels, showing them a page of panels at a time. Each level
 * is a Hashtable keyed by question id. loadAllQuestions fills these tables from the
 * SignInToFirebase callback, reading either encrypted Resources XML or plain XML files under the
 * persistent data folder. showQuestions then builds panels for the sorted-id slice that starts at
 * startIndex, and each panel's edit callback writes the edited data back into its table.
 * saveQuestions writes a level to both a plain and an encrypted file. An import mode pages through
 * a separate questionsForImport table, copies any question given a level into that level, and
 * saves the import list back to questions.xml, using the same startIndex as the paging buttons.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using UnityEngine.UI;

public class EditorQuestions : MonoBehaviour
{
    /// <summary>
    /// Instantiated once for each question on the current page; each copy is parented under
    /// content, whose children clearScrollContent destroys before every redraw.
    /// </summary>
    public GameObject questionPanelPrefab;
    public GameObject content;
    public Button buttonOpenFolder;
    public Dropdown questionLevelSelect;
    public Text logText;
    private string PlayFabId;

    // The app's own folder, writable on a device too; asked for only once the scene runs.
    private static string BASE_PATH { get { return Application.persistentDataPath; } }

    /// <summary>
    /// Folder for the plain XML files: questions0.xml to questions2.xml for the levels, and
    /// questions.xml for the import list.
    /// </summary>
    private static string BASE_PATH_QUESTIONS { get { return BASE_PATH + "/Questions"; } }

    //Путь для зашифрованного файла.
    private static string BASE_PATH_QUESTIONS_CRYPT { get { return BASE_PATH + "/Assets/Resources/xml"; } }

    /// <summary>
    /// Maps a question id to a panel built for it. The ContainsKey checks stop an id that is
    /// already present from being added twice, which Dictionary.Add would reject with an exception.
    /// </summary>
    private Dictionary<int, QuestionPanelScript> mapPanels;

    //порядковый номер вопроса, с которого начинаем отображать панели вопросов.
    private int startIndex;

    /// <summary>
    /// Paging position read from the startIndex element of questions.xml. ChangeMode copies it into
    /// startIndex when import mode is switched on, so an import session resumes where
    /// SaveQuestionsForImport last left it.
    /// </summary>
    private int startIndexForImport;

    public Button buttonNext;
    public Button buttonPrev;
    public Button buttonEnd;
    public Button buttonAdd;

    public AddQuestionScript addQuestionScript;

    private bool onDevice;

    void Start()
    {
        // With onDevice set, questions come from the encrypted Resources assets (or the copy an Add
        // saved) and the import toggle is hidden. The folder button does nothing, and panel edits
        // are not written to disk. Add still calls saveQuestions.
        onDevice = true;

        // Must exist before the first showQuestions or ShowQuestionsForImport, since both write
        // panels into it.
        mapPanels = new Dictionary<int, QuestionPanelScript>();

        

        addQuestionScript.Hide();

        buttonAdd.onClick.RemoveAllListeners();
        buttonAdd.onClick.AddListener(() =>
        {
            int level = questionLevelSelect.value;

            // Taken before the new question is added, so the page position below is worked out
            // from the old count.
            int count = questions[level].Keys.Count;

            int lastId = GetLastId(level);

            addQuestionScript.Show(level, lastId,()=> {
                print("SAVE level=" + level);
                QuestionData question = addQuestionScript.GetQuestion();

                questions[level].Add(question.id, question);
                saveQuestions(level);

                // The level now holds count + 1 questions, so this start shows the last PAGE_SIZE
                // of them. For example, 10 questions before the add gives startIndex 7, which
                // shows sorted positions 7 to 10.
                startIndex = Math.Max(0, count - PAGE_SIZE + 1);

                showQuestions(level);
            });
        });

        buttonOpenFolder.onClick.RemoveAllListeners();
        buttonOpenFolder.onClick.AddListener(() =>
        {
            if(!onDevice)
            {
                ImportThemesFromFirebase();
            }
        });

        buttonNext.onClick.RemoveAllListeners();
        buttonNext.onClick.AddListener(() =>
         {
             // Next uses the size of whichever table the toggle selects, and advances only if
             // another item exists past the current page. With 10 items and startIndex 8, 12 < 10
             // fails, so startIndex stays at 8.
             int count = toggleImportMode.isOn ? questionsForImport.Count : questions[questionLevelSelect.value].Count;
             if (startIndex + PAGE_SIZE < count)
             {
                 startIndex += PAGE_SIZE;
             }
             if (toggleImportMode.isOn)
             {
                 ShowQuestionsForImport();
             }
             else
             {
                 showQuestions(questionLevelSelect.value);
             }
         });

        buttonPrev.onClick.RemoveAllListeners();
        buttonPrev.onClick.AddListener(() =>
        {
            // Prev steps back one page and clamps at 0. From startIndex 2 it returns to 0, not -2.
            startIndex -= PAGE_SIZE;
            if (startIndex < 0)
            {
                startIndex = 0;
            }
            if (toggleImportMode.isOn)
            {
                ShowQuestionsForImport();
            }
            else
            {
                showQuestions(questionLevelSelect.value);
            }
        });

        buttonEnd.onClick.RemoveAllListeners();
        buttonEnd.onClick.AddListener(() =>
        {
            int level = questionLevelSelect.value;

            int count = questions[level].Keys.Count;

            // Jumps to the last full page. With 10 questions, startIndex becomes 6, which shows
            // positions 6 to 9. With fewer than PAGE_SIZE questions it becomes 0.
            startIndex = Math.Max(0, count - PAGE_SIZE);
            showQuestions(level);
        });

        questionLevelSelect.onValueChanged.AddListener((level) =>
        {
            // The dropdown index is 0-based, while FirebaseManager is given level + 1.
            FirebaseManager.get().ChangeQuestionsRef(level + 1);
            int count = questions[level].Keys.Count;
            // Keeps the current page if it still lies inside the newly chosen level. Otherwise it
            // moves to the last page: startIndex 8 with a level of 5 questions becomes 1.
            if (startIndex >= count)
            {
                startIndex = Math.Max(0, count - PAGE_SIZE);
            }
            showQuestions(level);
        });

        toggleImportMode.onValueChanged.AddListener(
            (isOn)=>
        {
            // Any change of the toggle, on or off, starts ImportQuestions.
            ImportQuestions();
        });

        if(onDevice)
        {
            toggleImportMode.gameObject.SetActive(false);
        }


        // The callback ignores success, so the questions are loaded whether or not sign-in
        // succeeded.
        FirebaseManager.get().SignInToFirebase((success) =>
        {
            loadAllQuestions();
        });
    }

    //вопрос с наибольшим порядковым номером
    private int GetLastId(int level)
    {
        // Returns the largest id in the level, or 0 when the level is empty. For ids {3, 12, 7},
        // the sorted array is {3, 7, 12} and 12 is returned. The Add handler and the import
        // callback use this to pick new ids.
        int count = questions[level].Keys.Count;
        int lastId = 0;
        if (count > 0)
        {
            int[] ids = new int[count];
            questions[level].Keys.CopyTo(ids, 0);
            Array.Sort(ids);

            lastId = ids[count - 1];
        }
        return lastId;
    }

    public void loadAllQuestions()
    {
        // Rebuilds all three tables from scratch, so anything held in memory is replaced by what
        // is on disk or in Resources.
        questions = new Hashtable[3];

        for (int level = 0; level < 3; level++)
        {
            questions[level] = new Hashtable();

            if (onDevice)
            {
                loadQuestionsOnDevice(level);
            }
            else
            {
                loadQuestions(level);
            }
        }
        // Shows level 0 at the current startIndex, whatever level the dropdown shows.
        showQuestions(0);

        if (!onDevice)
        {
            // The import table is created only off device; on device questionsForImport is never
            // assigned here.
            questionsForImport = new Hashtable();
            loadQuestionsForImport();
        }
    }

    public Hashtable[] getQuestions()
    {
        return questions;
    }

    //Загрузка вопросов с xml файла, зашифрованных.
    private void loadQuestionsOnDevice(int level)
    {
        // Resources paths have no extension. Once saveQuestions has written its encrypted copy under
        // BASE_PATH_QUESTIONS_CRYPT, that copy is read in place of the asset "xml/questionsN". A
        // missing asset leaves the level empty.
        string pathCrypt = string.Format(BASE_PATH_QUESTIONS_CRYPT + Path.DirectorySeparatorChar + "questions{0}.xml", level);
        // The Resources asset must exist even when the saved encrypted copy is the one read,
        // because a null asset returns before the file check.
        TextAsset textQuestions = Resources.Load<TextAsset>("xml/questions" + level);
        if (textQuestions == null)
        {
            return;
        }

        XmlDocument xmlQuestionDoc = new XmlDocument();
        // Whichever source is chosen, its text is decrypted as a whole before being parsed as XML.
        xmlQuestionDoc.LoadXml(StringUtils.decrypt(File.Exists(pathCrypt) ? File.ReadAllText(pathCrypt) : textQuestions.text));

        XmlNodeList nodeList = xmlQuestionDoc.GetElementsByTagName("question");

        foreach (XmlNode node in nodeList)
        {
            // The id, text and answer attributes are required; a missing one throws here. A
            // missing theme becomes an empty string. A duplicate id makes Hashtable.Add throw,
            // which ends the load for this level.
            int id = int.Parse(node.Attributes["id"].Value);
            string questionText = node.Attributes["text"].Value;
            // Answers are upper-cased on this path only; loadQuestions keeps them as written.
            string answer = node.Attributes["answer"].Value.ToUpper();
            string theme = string.Empty;
            XmlAttribute themeNode = node.Attributes["theme"];
            if (themeNode != null)
            {
                theme = themeNode.Value;
            }

            QuestionData questionData = new QuestionData();
            questionData.id = id;
            questionData.questionText = questionText;
            questionData.answer = answer;
            questionData.theme = theme;
            questions[level].Add(id, questionData);
        }

    }

    //Загрузка вопросов с xml файла, не зашифрованных. Используется только когда приложение запущено на ПК.
    private void loadQuestions(int level)
    {

        XmlDocument xmlQuestionDoc = new XmlDocument();
        print("loadQuestions level=" + level);
        // Clearing here means a missing file leaves the level empty rather than holding stale
        // entries.
        questions[level].Clear();
        StreamReader reader;

        try
        {
            // Only FileNotFoundException is caught, so any other I/O failure while opening
            // propagates to loadAllQuestions.
            reader = new StreamReader(string.Format(BASE_PATH_QUESTIONS + "/questions{0}.xml", level));
        }
        catch (FileNotFoundException ex)
        {
            return;
        }
        string text = reader.ReadToEnd();
        if (text == null)
        {
            return;
        }
        xmlQuestionDoc.LoadXml(text);

        XmlNodeList nodeList = xmlQuestionDoc.GetElementsByTagName("question");

        foreach (XmlNode node in nodeList)
        {
            int id = int.Parse(node.Attributes["id"].Value);
            string questionText = node.Attributes["text"].Value;
            string answer = node.Attributes["answer"].Value ;
            string theme = string.Empty;
            XmlAttribute themeNode = node.Attributes["theme"];
            if (themeNode != null)
            {
                theme = themeNode.Value;
            }
            QuestionData questionData = new QuestionData();
            questionData.id = id;
            questionData.questionText = questionText;
            questionData.answer = answer;
            questionData.theme = theme;
            questions[level].Add(id, questionData);
        }
        // The reader is closed only after parsing, so an exception inside the loop leaves it open.
        reader.Close();
    }

    //Убрать все панели вопросов
    private void clearScrollContent()
    {
        int childCount = content.transform.childCount;
        // Iterates from the last child down so indexes stay valid. Unity's Destroy only takes
        // effect at the end of the frame, so the old panels still count as children until then.
        for (int i = childCount-1; i >= 0; i--)
        {
            Destroy(content.transform.GetChild(i).gameObject);
        }
        
    }

    //Отображает вопросы, которые находятся в запрашиваемом диапазоне. [startIndex, PAGE_SIZE]
    public void showQuestions(int level)
    {
        print("showQuestions");
        clearScrollContent();
        // Sorts the ids and shows positions startIndex up to min(startIndex + PAGE_SIZE, count).
        // For example, 10 ids with startIndex 8 shows positions 8 and 9.
        int count = questions[level].Keys.Count;
        if (count == 0)
        {
            return;
        }
        int[] ids = new int[count];
        questions[level].Keys.CopyTo(ids, 0);
        Array.Sort(ids);

        int endIndex = startIndex + PAGE_SIZE;
        if (endIndex > count)
        {
            endIndex = count;
        }
        print(string.Format("startIndex={0} endIndex={1}", startIndex, endIndex));
        for (int i = startIndex; i < endIndex; i++)
        {
            int id = ids[i];
            GameObject panel = Instantiate(questionPanelPrefab);
            panel.transform.SetParent(content.transform, false);
            QuestionData question = questions[level][id] as QuestionData;

            QuestionPanelScript panelScript = panel.GetComponent<QuestionPanelScript>();
            if (!mapPanels.ContainsKey(question.id))
            {
                mapPanels.Add(question.id, panelScript);
            }

            // The callback captures this iteration's level, id and panel, so each panel's edits
            // update only its own entry.
            panelScript.init(question, () =>
            {

                Boolean isThemeChanged = false;
    
                string oldTheme = question.theme;

                QuestionData editedQuestion = panelScript.getEditedQuestionData();
                string newTheme = editedQuestion.theme;
                // A theme counts as changed only when the new value is non-empty and differs from
                // the old one. Clearing a theme is stored locally but not sent through SaveTheme.
                if (newTheme != null && newTheme.Length > 0 && !newTheme.Equals(oldTheme))
                {
                    isThemeChanged = true;
                }


                // Replaces the stored object with the panel's edited copy. oldTheme was read
                // before this, which is why it still holds the previous value.
                questions[level][id] = editedQuestion;
                print("editedQuestion=" + editedQuestion.questionText);

                // Off device, every edit rewrites both files for the whole level.
                if (!onDevice)
                {
                    saveQuestions(level);
                }

                if (isThemeChanged)
                {
                    // Status 2 is set before the save starts. Status 0 is set when the task
                    // completes without fault, and 1 in every other case.
                    panelScript.SetStatusSaving(2);
                    FirebaseManager.get().SaveTheme(id, newTheme, (Task task)=> {
                        if (task.IsFaulted)
                        {
                            panelScript.SetStatusSaving(1);
                        }
                        else if (task.IsCompleted)
                        {
                            panelScript.SetStatusSaving(0);
                        }
                        else
                        {
                            panelScript.SetStatusSaving(1);
                        }

                    });
                }
            });
            FirebaseManager.get().LoadTheme(question.id, panelScript);
        }
        // Shows the start position and the total, for example "8/10", not a page number.
        logText.text = startIndex + "/" + count;
    }

    //Сохраняет вопросы на ПК. В обычный файл и в зашифрованый.
    public void saveQuestions(int level)
    {

        XmlDocument xmlDocument = new XmlDocument();
        XmlElement root = (XmlElement)xmlDocument.AppendChild(xmlDocument.CreateElement("root"));

        // Questions are written in ascending id order. An empty level produces a bare root
        // element.
        int count = questions[level].Keys.Count;
        int[] ids = new int[count];
        questions[level].Keys.CopyTo(ids, 0);
        Array.Sort(ids);

        for (int i = 0; i < count; i++)
        {
            int id = ids[i];
            QuestionData questData = questions[level][id] as QuestionData;

            XmlElement questionNode = (XmlElement)root.AppendChild(xmlDocument.CreateElement("question"));
            questionNode.SetAttribute("id", string.Empty + questData.id);
            questionNode.SetAttribute("text", questData.questionText);
            questionNode.SetAttribute("answer", questData.answer);
            // The theme is written even when empty, so either loader reads it back as an empty
            // string.
            questionNode.SetAttribute("theme", questData.theme);

        }

        string xmlDocStr = TooString(xmlDocument);


        // The same XML goes to the plain file that loadQuestions reads and, encrypted, to the
        // copy that loadQuestionsOnDevice reads.
        string path = string.Format(BASE_PATH_QUESTIONS + Path.DirectorySeparatorChar + "questions{0}.xml", level);
        print(path);
        // Creates the target folder if needed; StreamWriter does not create missing directories.
        new FileInfo(path).Directory.Create();
        var streamWriter = new StreamWriter(path);
        streamWriter.Write(xmlDocStr);
        streamWriter.Close();



        string pathCrypt = string.Format(BASE_PATH_QUESTIONS_CRYPT + Path.DirectorySeparatorChar + "questions{0}.xml", level);
        print(pathCrypt);
        new FileInfo(pathCrypt).Directory.Create();
        var streamWriterEncrypt = new StreamWriter(pathCrypt);
        // The same XML text, encrypted, which loadQuestionsOnDevice later prefers over the bundled
        // asset.
        streamWriterEncrypt.Write(StringUtils.encrypt(xmlDocStr));
        streamWriterEncrypt.Close();
    }


    //Кнопка Открыть каталог. Сейчас отваряется папка Questions
    public void openFolder()
    {
        try
        {
            bool openInsidesOfFolder = true;

            // explorer.exe expects backslashes, while BASE_PATH uses forward slashes.
            string winPath = BASE_PATH_QUESTIONS.Replace("/", "\\");

            System.Diagnostics.Process.Start("explorer.exe", (openInsidesOfFolder ? "/root," : "/select,") + winPath);
        }
        catch (System.ComponentModel.Win32Exception e)
        {
            //Tried to open win explorer in Mac
            // just silently skip error 
            // we cannot open it in mac anyway
            print(e.Message);
        }
    }


    public string TooString(XmlDocument doc)
    {
        // Serializes the document with indentation into a string, which both save methods then
        // write to disk.
        StringWriter sw = new StringWriter(new StringBuilder());
        XmlTextWriter xtw = new XmlTextWriter(sw);
        xtw.Formatting = Formatting.Indented;
        doc.Save(xtw);
        return sw.ToString();
    }

    //Импорт вопросов.

    private delegate void OnLoginSucces();

    private Hashtable[] questions;

    //Вопросы, которые хранятся на доп. ресурсе. Для Импорта.
    private Hashtable questionsForImport;
    
    //Editing(Редактирование) - смотрим и редактируем существующие вопросы.
    //ImportQuestion - смотрим и удаляем добавляем вопросы с дополнительного ресурса.
    public Toggle toggleImportMode;
    
    //кол-во вопросов на 1 экране.
    private int PAGE_SIZE = 4;

    private const int QUESTIONS_LEVELS = 3;

    //Изменить режим. 
    private void ChangeMode()
    {
        // End and Add act only on the level tables, so they are hidden while import mode is on.
        buttonEnd.gameObject.SetActive(!toggleImportMode.isOn);
        buttonAdd.gameObject.SetActive(!toggleImportMode.isOn);

        if (toggleImportMode.isOn)
        {
            // Import mode resumes at the position stored in questions.xml. Editing mode restarts
            // at the first page of level 0.
            startIndex = startIndexForImport;
            ShowQuestionsForImport();
        }
        else
        {
            startIndex = 0;
            showQuestions(0);
        }
    }

    private void loadQuestionsForImport()
    {
        XmlDocument xmlQuestionDoc = new XmlDocument();
        print("loadQuestionsForImport");
        questionsForImport.Clear();
        StreamReader reader;

        try
        {
            // The import list is read with the Windows-1251 code page, the same encoding
            // SaveQuestionsForImport writes with.
            reader = new StreamReader(string.Format(BASE_PATH_QUESTIONS + "/questions.xml"), Encoding.GetEncoding("Windows-1251"));
        }
        catch (FileNotFoundException ex)
        {
            return;
        }
        string text = reader.ReadToEnd();
        if (text == null)
        {
            return;
        }
        xmlQuestionDoc.LoadXml(text);

        XmlNodeList node1List = xmlQuestionDoc.GetElementsByTagName("startIndex");

        // The startIndex element is optional; without it, startIndexForImport keeps its previous
        // value.
        if (node1List.Count > 0)
        {
            startIndexForImport = int.Parse(node1List[0].Attributes["value"].Value);
        }
        XmlNodeList nodeList = xmlQuestionDoc.GetElementsByTagName("question");

        foreach (XmlNode node in nodeList)
        {
            int id = int.Parse(node.Attributes["id"].Value);
            string questionText = node.Attributes["text"].Value;
            string answer = node.Attributes["answer"].Value;
            QuestionData questionData = new QuestionData();
            questionData.id = id;
            questionData.questionText = questionText;
            questionData.answer = answer;
            // -1 marks a question with no level yet. Only a level above -1 makes the edit callback
            // copy the question into a level table.
            if (node.Attributes["level"] != null)
            {
                questionData.level = int.Parse(node.Attributes["level"].Value);
            }
            else
            {
                questionData.level = -1;
            }

            questionsForImport.Add(id, questionData);

        }
        reader.Close();
    }

    public void ShowQuestionsForImport()
    {
        print("ShowQuestionsForImport");
        clearScrollContent();
        int count = questionsForImport.Keys.Count;
        if (count == 0)
        {
            return;
        }
        int[] ids = new int[count];
        questionsForImport.Keys.CopyTo(ids, 0);
        Array.Sort(ids);

        // Same slicing as showQuestions, but over questionsForImport.
        int endIndex = startIndex + PAGE_SIZE;
        if (endIndex > count)
        {
            endIndex = count;
        }
        print(string.Format("startIndex={0} endIndex={1}", startIndex, endIndex));
        for (int i = startIndex; i < endIndex; i++)
        {
            int id = ids[i];
            GameObject panel = Instantiate(questionPanelPrefab);
            panel.transform.SetParent(content.transform, false);
            QuestionData question = questionsForImport[id] as QuestionData;

            QuestionPanelScript panelScript = panel.GetComponent<QuestionPanelScript>();
            if (!mapPanels.ContainsKey(question.id))
            {
                mapPanels.Add(question.id, panelScript);
            }

            panelScript.init(question, () =>
            {
                QuestionData editedQuestion = panelScript.getEditedQuestionData();

                // The edit is stored in the import table first, so the level it was given is saved
                // with it.
                questionsForImport[id] = editedQuestion;

                QuestionData newQuestion = new QuestionData(editedQuestion);

                int level = editedQuestion.level;
                if (level > -1)
                {
                    int lastId = GetLastId(level);
                    // The copy gets the next id after the level's largest. If the level's ids end
                    // at 42, the copy is stored as 43, using the indexer so that no exception is
                    // thrown on an existing key.
                    int newId = lastId + 1;

                    newQuestion.id = newId;
                    questions[level][newId] = newQuestion;

                    saveQuestions(level);
                }

                // The whole import list is rewritten after every edit, including the current
                // startIndex.
                SaveQuestionsForImport();
            });
            panelScript.ChangeMode(true);
        }

        logText.text = startIndex + "/" + count;
    }

    public void SaveQuestionsForImport()
    {
        XmlDocument xmlDocument = new XmlDocument();
        XmlElement root = (XmlElement)xmlDocument.AppendChild(xmlDocument.CreateElement("root"));

        XmlElement startIndexNode = (XmlElement)root.AppendChild(xmlDocument.CreateElement("startIndex"));
        // Stores the current page position, which loadQuestionsForImport reads back into
        // startIndexForImport.
        startIndexNode.SetAttribute("value", string.Empty + startIndex);


        int count = questionsForImport.Keys.Count;
        int[] ids = new int[count];
        questionsForImport.Keys.CopyTo(ids, 0);
        Array.Sort(ids);

        for (int i = 0; i < count; i++)
        {
            int id = ids[i];
            QuestionData questData = questionsForImport[id] as QuestionData;

            XmlElement questionNode = (XmlElement)root.AppendChild(xmlDocument.CreateElement("question"));
            questionNode.SetAttribute("id", string.Empty + questData.id);
            questionNode.SetAttribute("text", questData.questionText);
            questionNode.SetAttribute("answer", questData.answer);
            // The level is always written, with -1 for unassigned questions, so a reload keeps
            // that state.
            questionNode.SetAttribute("level", string.Empty + questData.level);
            questionNode.SetAttribute("theme", string.Empty + questData.theme);

        }

        string xmlDocStr = TooString(xmlDocument);
        string path = string.Format(BASE_PATH_QUESTIONS + Path.DirectorySeparatorChar + "questions.xml");
        print(path);
        new FileInfo(path).Directory.Create();
        // The false argument overwrites the file instead of appending to it, and the Windows-1251
        // encoding matches the reader.
        var streamWriter = new StreamWriter(path, false, Encoding.GetEncoding("Windows-1251"));
        streamWriter.Write(xmlDocStr);
        streamWriter.Close();
    }
    
    private void ImportThemesFromFirebase()
    {
        int level = questionLevelSelect.value;

        // Iterates the selected level's questions in id order.
        int count = questions[level].Keys.Count;
        int[] ids = new int[count];
        questions[level].Keys.CopyTo(ids, 0);
        Array.Sort(ids);

        for (int i = 0; i < count; i++)
        {
            int id = ids[i];
            QuestionData question = questions[level][id] as QuestionData;
            if (question.theme != null && question.theme.Length == 0)
            {
            }
        }
    }

    private void ImportQuestions()
    {

        FirebaseManager.get().SignInToFirebase(success =>
        {
            FirebaseManager.get().LoadAllQuestionsFromFirebase(questions, questionsForImport, this);
        });
    }

}
