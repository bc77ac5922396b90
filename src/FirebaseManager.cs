/*
 * Wraps Firebase Authentication and Realtime Database for a question editor, as a lazily created
 * singleton. SignInToFirebase signs in, and if sign-in fails with "no user" it creates the
 * account; both paths end in InitFirebase. InitFirebase sets the root and questionsRef and fires
 * the stored callback once. Every later call goes through questionsRef, which ChangeQuestionsRef
 * repoints per category, so InitFirebase must run first. Records are keyed by numeric question id
 * and hold level and theme children. Bulk loaders merge them into local Hashtable levels and save
 * all three through EditorQuestions.
 */
using Firebase;
using Firebase.Auth;
using Firebase.Unity.Editor;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Firebase.Database;
using Firebase.Extensions;

public class FirebaseManager
{
    private static FirebaseManager _instance;
    private DatabaseReference db;
    private DatabaseReference questionsRef;
    /// <summary>
    /// Set by SignInToFirebase and cleared after InitFirebase calls it, so it fires at most once
    /// per sign-in.
    /// </summary>
    private OnActionSuccess onSignInActionSuccess;
    public Dictionary<int, int> questionsLevels;

    private FirebaseManager()
    {
    }

    public delegate void OnActionSuccess(bool success);

    public static FirebaseManager get()
    {
        if (_instance == null)
        {
            _instance = new FirebaseManager();
        }
        return _instance;
    }

    /// <summary>
    /// A cancelled sign-in, or a failure other than "no user", returns without calling the
    /// callback.
    /// </summary>
    public void SignInToFirebase(OnActionSuccess onActionSucces = null)
    {
        onSignInActionSuccess = onActionSucces;
        string prefix = "admin";
        string email = prefix + "@mail.example";
        string password = "FIREBASE_PASSWORD_PLACEHOLDER";

        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        auth.SignInWithEmailAndPasswordAsync(email, password).ContinueWithOnMainThread(task => {
            if (task.IsCanceled)
            {
                return;
            }
            if (task.IsFaulted)
            {
                // Matches on the exception's text to decide whether the account is missing.
                bool isNoUser = task.Exception.ToString().IndexOf("no user") > -1;
                if (isNoUser)
                {
                    CreateFirebaseUser(email, password);
                }
                return;
            }

            FirebaseUser newUser = task.Result;
            InitFirebase(newUser.UserId);
        });
    }

    private void CreateFirebaseUser(string email, string password)
    {
        FirebaseAuth auth = FirebaseAuth.DefaultInstance;
        auth.CreateUserWithEmailAndPasswordAsync(email, password).ContinueWithOnMainThread(task => {
            if (task.IsCanceled)
            {
                UnityEngine.Debug.LogError("CreateFirebaseUser was canceled.");
                return;
            }
            if (task.IsFaulted)
            {
                UnityEngine.Debug.LogError("CreateFirebaseUser encountered an error: " + task.Exception);
                return;
            }

            // Firebase user has been created.
            FirebaseUser newUser = task.Result;
            InitFirebase(newUser.UserId);
        });
    }

    public void InitFirebase(string firebaseUserId)
    {
        // The editor database URL is set on the default app before RootReference is read.
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://quiz-editor-db.example/");
        db = FirebaseDatabase.DefaultInstance.RootReference;
        questionsRef = db.Child("questions");
        if (onSignInActionSuccess != null)
        {
            onSignInActionSuccess(true);
            onSignInActionSuccess = null;
        }
    }

    /// <summary>
    /// Category 1 maps to "questions"; any other value is appended, so 2 gives "questions2". db
    /// must already be set by InitFirebase.
    /// </summary>
    public void ChangeQuestionsRef(int category)
    {
        switch (category)
        {
            case 1:
                questionsRef = db.Child("questions");
                break;
            default:
                questionsRef = db.Child("questions" + category);
                break;
        }
    }

    /// <summary>
    /// Writes questionsRef/&lt;id&gt;/level. The callback gets the finished task, faulted ones
    /// included, on the main thread.
    /// </summary>
    public void SaveLevel(int questionId, int level, System.Action<Task> callback = null)
    {
        questionsRef.Child(string.Empty + questionId).Child("level").SetValueAsync(level).ContinueWithOnMainThread(task => {
            if (callback != null)
            {
                callback(task);
            }
        });
    }

    public void SaveTheme(int questionId, string theme, System.Action<Task> callback = null)
    {
        questionsRef.Child(string.Empty + questionId).Child("theme").SetValueAsync(theme).ContinueWithOnMainThread(task => {
            if (callback != null)
            {
                callback(task);
            }
        });
    }

    public void LoadLevel(int questionId, QuestionPanelScript panel)
    {
        // Toggles stay hidden until the load arrives; SetLevel shows them again through
        // CleanToggles. Faulted loads leave them hidden.
        panel.HideToggles();
        questionsRef.Child(string.Empty + questionId).GetValueAsync().ContinueWithOnMainThread(task => {
            if (task.IsFaulted)
            {
            }
            else if (task.IsCompleted)
            {
                try
                {
                    DataSnapshot snapshot = task.Result;
                    long level = GetLong(snapshot, "level", defaultValue: -1);
                    // Any exception from touching the panel is swallowed by the catch.
                    panel.SetLevel((int)level);
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
            }
        });
    }

    public void LoadTheme(int questionId, QuestionPanelScript panel)
    {
        // A missing or non-string theme becomes an empty string, which SetTheme ignores, so the
        // panel keeps its local theme.
        panel.HideToggles();
        questionsRef.Child(string.Empty + questionId).GetValueAsync().ContinueWithOnMainThread(task => {
            if (task.IsFaulted)
            {
            }
            else if (task.IsCompleted)
            {
                try
                {
                    DataSnapshot snapshot = task.Result;
                    string theme = GetString(snapshot, "theme", string.Empty);
                    panel.SetTheme(theme);
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
            }
        });
    }

    /// <summary>
    /// For each child with an integer key, the matching import question is copied into
    /// questions[level] under a new id, unless an identical question already exists. Any exception
    /// is swallowed, and nothing is saved unless a question was added.
    /// </summary>
    public void LoadAllQuestionsFromFirebase(Hashtable[] questions, Hashtable questionsForImport, EditorQuestions editorQuestions)
    {
        questionsRef.GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted)
            {
            }
            else if (task.IsCompleted)
            {
                try
                {
                    DataSnapshot snapshot = task.Result;
                    long count = snapshot.ChildrenCount;
                    bool dbEdited = false;
                    foreach (var child in snapshot.Children)
                    {
                        int inputQdId;
                        if (int.TryParse(child.Key, out inputQdId))
                        {
                            // The record also holds a theme string, so only its level child is
                            // read; a record without a level, or a level unset (-1), is skipped.
                            int level = (int)GetLong(child, "level", -1);
                            // Ids missing from questionsForImport are skipped as well.
                            QuestionData inputQd = questionsForImport[inputQdId] as QuestionData;
                            if (level > -1 && inputQd != null && !IsQuestionExist(inputQd, questions))
                            {
                                // The new id is the largest existing key in that level plus one:
                                // keys {3, 7, 12} give 13, and an empty level gives 1.
                                int lastId = GetLastId(questions, level) + 1;
                                QuestionData newQd = new QuestionData(inputQd);
                                newQd.id = lastId;
                                questions[level][lastId] = newQd;
                                dbEdited = true;
                            }
                        }
                    }
                    if (dbEdited)
                    {
                        // All three levels are saved together whenever anything changed.
                        editorQuestions.saveQuestions(0);
                        editorQuestions.saveQuestions(1);
                        editorQuestions.saveQuestions(2);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
            }
        });
    }

    /// <summary>
    /// Updates themes only for questions already present in questions[level] under the same id. A
    /// missing theme reads as an empty string, which overwrites a non-empty local theme.
    /// </summary>
    public void LoadAllThemesFromFirebase(int level, Hashtable[] questions, EditorQuestions editorQuestions)
    {
        questionsRef.GetValueAsync().ContinueWith(task => {
            if (task.IsFaulted)
            {
            }
            else if (task.IsCompleted)
            {
                try
                {
                    DataSnapshot snapshot = task.Result;
                    long count = snapshot.ChildrenCount;
                    bool dbEdited = false;
                    foreach (var child in snapshot.Children)
                    {
                        int id;
                        if (int.TryParse(child.Key, out id))
                        {
                            QuestionData questionData = questions[level][id] as QuestionData;
                            if (questionData == null) {
                                continue;
                            }
                            string theme = GetString(child, "theme", string.Empty);
                            string currentTheme = questionData.theme;
                            if (!currentTheme.Equals(theme))
                            {
                                questionData.theme = theme;
                                dbEdited = true;
                            }
                        }
                    }
                    if (dbEdited)
                    {
                        editorQuestions.saveQuestions(0);
                        editorQuestions.saveQuestions(1);
                        editorQuestions.saveQuestions(2);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            else
            {
            }
        });
    }

    /// <summary>
    /// A question counts as a duplicate when both its answer and its question text match in any of
    /// the first three levels, whatever its id.
    /// </summary>
    private bool IsQuestionExist(QuestionData qd, Hashtable[] questions) {
        bool result = false;
        for (int i = 0; i < 3; i++)
        {
            foreach (QuestionData q in questions[i].Values)
            {
                if (q.answer.Equals(qd.answer) && q.questionText.Equals(qd.questionText)) {
                    return true;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// The keys are copied into an int array, so every key must be an int; an empty level returns
    /// 0.
    /// </summary>
    private int GetLastId(Hashtable[] questions, int level) {
        int count = questions[level].Keys.Count;
        int lastId = 0;
        if (count > 0) {
            int[] ids = new int[count];
            questions[level].Keys.CopyTo(ids, 0);
            System.Array.Sort(ids);
            lastId = ids[count - 1];
        }
        return lastId;
    }

    /// <summary>
    /// Returns the default when the child is missing or is not a bool.
    /// </summary>
    private bool GetBool(DataSnapshot snapshot, string key, bool defaultValue = false)
    {
        bool result = defaultValue;
        if (snapshot.HasChild(key))
        {
            if (snapshot.Child(key).Value is bool)
            {
                result = (bool)snapshot.Child(key).Value;
            }
            else
            {
            }
        }
        return result;
    }

    private string GetString(DataSnapshot snapshot, string key, string defaultValue = null)
    {
        string result = defaultValue;
        if (snapshot.HasChild(key))
        {
            if (snapshot.Child(key).Value is string)
            {
                result = (string)snapshot.Child(key).Value;
            }
            else
            {
            }
        }
        return result;
    }

    /// <summary>
    /// Integers arrive as long, and numeric strings are parsed. A string that fails to parse yields
    /// 0, not the default, because TryParse overwrites result. Other types, such as double, give
    /// the default.
    /// </summary>
    private long GetLong(DataSnapshot snapshot, string key, long defaultValue = 0)
    {
        long result = defaultValue;
        if (snapshot.HasChild(key))
        {
            object obj = snapshot.Child(key).Value;
            if (obj is long)
            {
                result = (long)obj;
            }
            else if (obj is string)
            {
                string s = (string)obj;
                if (!long.TryParse(s, out result))
                {
                }
            }
            else
            {
            }
        }
        return result;
    }

    /// <summary>
    /// Reads the snapshot's own value; for a dictionary, the result is the last entry the loop
    /// visits.
    /// </summary>
    private long GetLong(DataSnapshot snapshot, long defaultValue = 0)
    {
        long result = defaultValue;
            object obj = snapshot.Value;
            if (obj is long)
            {
                result = (long)obj;
            }
            else if (obj is string)
            {
                string s = (string)obj;
                if (!long.TryParse(s, out result))
                {
                }
            }
            else if (obj is Dictionary<string, object>)
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)obj;
                int count = dict.Values.Count;
            foreach (var item in dict)
            {
                result = (long)item.Value;
            }
            }
            else
            {
            }
        return result;
    }
}
