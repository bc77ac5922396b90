/*
 * Holds quiz questions for three levels, loaded from decrypted XML text resources, and tracks
 * which question ids the player has already seen. loadAllQuestions fills one id-keyed dictionary
 * per level, once. GetNewQuestionId picks a random unseen id from a level and records it through
 * AddQuestion. The seen ids live both as the list questionsWasArray and as a compact string such
 * as "1-3,7," persisted in ObscuredPrefs under a key built by key(). BaseInit must run before
 * selection, because it creates that list. MergeQuestionsWas joins a server string into the stored
 * string for a category.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Random = UnityEngine.Random;

public class QuestionData
{
    public int id = 0;
    public string questionText = null;
    public string answer = null;
    public string theme = String.Empty;
    public int level = 0;

    public QuestionData()
    {
    }

    /// <summary>
    /// Copies all five fields, so the copy shares the source's string instances.
    /// </summary>
    public QuestionData(QuestionData source)
    {
        id = source.id;
        questionText = source.questionText;
        answer = source.answer;
        level = source.level;
        theme = source.theme;
    }
}

public class QuestionsStorage
{
    private static QuestionsStorage _instance;
    /// <summary>
    /// Also fixes the resource names read, "xml/questions0" through "xml/questions2".
    /// </summary>
    private const int QUESTIONS_LEVELS = 3;
    /// <summary>
    /// Indexed by level, each keyed by question id. It stays null until loadAllQuestions runs.
    /// </summary>
    private Dictionary<int, QuestionData>[] questions;
    public ObscuredString questionsWas;
    private List<int> questionsWasArray;
    /// <summary>
    /// Holds DateTime.Now ticks from the last AddQuestion.
    /// </summary>
    public ObscuredLong questionsWasUpdateTime = 0;

    private QuestionsStorage()
    {
    }

    public static QuestionsStorage Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new QuestionsStorage();
            }
            return _instance;
        }
    }

    public void loadAllQuestions()
    {
        if (questions != null)
        {
            return;
        }
        // All dictionaries exist before any file loads, so a missing resource leaves its level
        // empty rather than null.
        questions = new Dictionary<int, QuestionData>[QUESTIONS_LEVELS];
        for (int i = 0; i < QUESTIONS_LEVELS; ++i)
        {
            questions[i] = new Dictionary<int, QuestionData>();
        }

        for (int i = 0; i < QUESTIONS_LEVELS; ++i)
        {
            loadQuestions(i);
        }
    }

    private void loadQuestions(int level)
    {
        var xmlAsset = Resources.Load<TextAsset>("xml/questions" + level);
        if (xmlAsset == null)
        {
            return;
        }

        var doc = new XmlDocument();
        // The asset text goes through StringUtils.decrypt before XML parsing.
        doc.LoadXml(StringUtils.decrypt(xmlAsset.text));
        var list = doc.GetElementsByTagName("question");
        foreach (XmlNode node in list)
        {
            // Each question element needs id, text, answer and theme attributes. A missing one
            // throws NullReferenceException, and a non-numeric id throws from Parse.
            var id = Int32.Parse(node.Attributes["id"].Value);
            var question = node.Attributes["text"].Value;
            // Answers are stored upper-cased.
            var answer = node.Attributes["answer"].Value.ToUpper();
            var theme = node.Attributes["theme"].Value;
            var questionData = new QuestionData
            {
                id = id,
                questionText = question,
                answer = answer,
                theme = theme
            };
            // A repeated id within one level makes Add throw.
            questions[level].Add(id, questionData);
        }
    }

    public Dictionary<int, QuestionData>[] getQuestions()
    {
        if (questions == null)
        {
            loadAllQuestions();
        }
        return questions;
    }

    private string key(string keyId, int pCategory = -1)
    { 
        return UserDataManager.get().Key(keyId, pCategory);
    }

    /// <summary>
    /// The update time is reread only when init is true. The seen string and the list are rebuilt
    /// on every call.
    /// </summary>
    public void BaseInit(bool init)
    {
        if (init)
        {
        // Read under a fixed key, not one built by key().
        questionsWasUpdateTime = ObscuredPrefs.GetLong("questionsWasUpdateTime", 0L);
        }
        questionsWas = ObscuredPrefs.GetString(key("questionsWas"), String.Empty);
        questionsWasArray = new List<int>();
        InitQuestionsWasArray();
    }

    /// <summary>
    /// Example: "1-3,7," splits into "1-3", "7" and "". The empty part is skipped, the range adds
    /// 1, 2 and 3, and then 7 is added, giving [1,2,3,7]. Ids already present are not added again,
    /// and malformed numbers throw from Parse.
    /// </summary>
    private List<int> QuestionsStringToArray(string questions)
    {
        List<int> array = new List<int>();
        string[] str = questions.ToString().Split(new char[] { ',' });
        for (int index = 0; index < str.Length; ++index)
        {
            if (!str[index].Equals(String.Empty))
            {
                if (str[index].Contains("-"))
                {
                    // Parse range
                    string[] range = str[index].Split(new[]{'-'});
                    int start = Int32.Parse(range[0]);
                    int end = Int32.Parse(range[1]);
                    for (int i = start; i <= end; i++)
                    {
                        if (!array.Contains(i))
                        {
                            array.Add(i);
                        }
                    }
                }
                else 
                {
                    int id = Int32.Parse(str[index]);
                    if (!array.Contains(id))
                    {
                        array.Add(id);
                    }
                }
            }
        }
        return array;
    }

    private void InitQuestionsWasArray()
    {
        // The list is replaced by the parsed one, so Clear only empties the previous instance.
        questionsWasArray.Clear();
        questionsWasArray = QuestionsStringToArray(questionsWas);
    }

    /// <summary>
    /// Zero marks startBlock or endBlock as unset. Example: [1,2,3,5,7,8] makes 1 the start, and 2
    /// and 3 extend the end to 3. Then 5 breaks the run, giving "1-3," with start 5. Next, 7 breaks
    /// it, giving "5," with start 7. Finally 8 extends the end, and the tail adds "7-8,". The
    /// result is "1-3,5,7-8,".
    /// </summary>
    private string MakeQuestionsWasString(List<int> pQuestionsWasArray)
    {
        int startBlock = 0;
        int endBlock = 0;

        string result = String.Empty;

        // Sorts the caller's list in place, so questionsWasArray ends up ordered too.
        pQuestionsWasArray.Sort();
        foreach (int id in pQuestionsWasArray)
        {
            if (startBlock == 0)
            {
                startBlock = id;
            }
            else if (endBlock == 0)
            {
                if ((id - startBlock) == 1) // next ID
                {
                    endBlock = id;
                }
                else
                {
                    // end block
                    result += startBlock + ",";
                    startBlock = id;
                }
            }
            else 
            {
                if ((id - endBlock) == 1) // next ID
                {
                    endBlock = id;
                }
                else
                {
                    result += string.Format("{0}-{1},", startBlock, endBlock);
                    startBlock = id;
                    endBlock = 0;
                }
            }            
        }

        // Flushes the last open block, which the loop never writes.
        if (startBlock > 0)
        {
            if (endBlock == 0)
            {
                result += startBlock + ",";
            }
            else
            {
                result += string.Format("{0}-{1},", startBlock, endBlock);
            }
        }

        return result;
    }

    /// <summary>
    /// Prefs are saved before the GooglePlayManager save call.
    /// </summary>
    public void AddQuestion(int id)
    {
        questionsWasArray.Add(id);
        questionsWas = MakeQuestionsWasString(questionsWasArray);
        ObscuredPrefs.SetString(key("questionsWas"), questionsWas);
        questionsWasUpdateTime = DateTime.Now.Ticks;
        ObscuredPrefs.SetLong("questionsWasUpdateTime", questionsWasUpdateTime);
        ObscuredPrefs.Save();
        
        GooglePlayManager.get().SaveFirebaseQuestionsWas();
    }

    /// <summary>
    /// Leaves questionsWasUpdateTime unchanged.
    /// </summary>
    private void ClearQuestionsWasList()
    {
        questionsWasArray.Clear();
        questionsWas = String.Empty;
        ObscuredPrefs.SetString(key("questionsWas"), questionsWas);
        ObscuredPrefs.Save();

        GooglePlayManager.get().SaveFirebaseQuestionsWas();
    }

    /// <summary>
    /// Only the stored string for that category changes. questionsWas and questionsWasArray keep
    /// their old values until BaseInit reloads them.
    /// </summary>
    public void MergeQuestionsWas(string serverQuestionsWas, int pCategory)
    {
        string localQuestionswas = ObscuredPrefs.GetString(key("questionsWas", pCategory), String.Empty);
        List<int> localQuestionswasArray = QuestionsStringToArray(localQuestionswas);
        List<int> serverQuestionsArray = QuestionsStringToArray(serverQuestionsWas);
        foreach (int id in serverQuestionsArray)
        {
            if (!localQuestionswasArray.Contains(id))
            {
                localQuestionswasArray.Add(id);
            }
        }
        localQuestionswas = MakeQuestionsWasString(localQuestionswasArray);
        ObscuredPrefs.SetString(key("questionsWas", pCategory), localQuestionswas);
        ObscuredPrefs.Save();
    }

    public int GetNewQuestionId(int category)
    {
        QuestionsStorage questionsStorage = QuestionsStorage.Instance;
        Dictionary<int, QuestionData>[] questions = questionsStorage.getQuestions();
        
        int newId;
        // category indexes the level array and must be 0 to 2.
        Dictionary<int, QuestionData> questionsMap = questions[category];
        int length = questionsMap.Count;
        int[] keys = new int[length];
        questionsMap.Keys.CopyTo(keys, 0);

        // Once every question of this level has been seen, the history is wiped so that selection
        // starts over; seen ids that are not in this level do not count.
        if (Array.TrueForAll(keys, questionsWasArray.Contains))
        {
            ClearQuestionsWasList();
        }

        // Holds question ids despite the name: the keys of this level not yet seen.
        List<int> availableIndexes = new List<int>();
        foreach (int key in keys)
        {
            if (!questionsWasArray.Contains(key))
            {
                availableIndexes.Add(key);
            }
        }
        length = availableIndexes.Count;

        // Random.Range with ints excludes the upper bound. With 4 unseen ids, idx is 0 to 3.
        int idx = Random.Range(0, length);
        newId = availableIndexes[idx];
        // Recording the pick right away keeps it out of later selections until the level's history
        // is wiped.
        AddQuestion(newId);
        return newId;
    }
}
