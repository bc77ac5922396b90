using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class AddQuestionScript : MonoBehaviour   {    // класо для добавления вопросов в редакторе

   public InputField textQuestion;        // текст вопроса
   public InputField textAnswer;
   public InputField textTheme;
   public Button buttonSave;            // кнопка сохранения вопроса
   public Button buttonClose;           // кнопка закрытия окна
   public Text textID;

    QuestionData q;        // Ссылка на класс вопроса
    int level;              // Для какого уровня создаём вопрос (неиспользуется)
    int newId;              // ID нового вопроса
    UnityAction actionAfterSave;     // Действие после сохранения вопроса

    void Start () {
		// Clearing first means a click runs only Save here, never handlers set elsewhere.
		buttonSave.onClick.RemoveAllListeners();        // Очищаем события в кнопках и добавляем нужные
		buttonSave.onClick.AddListener(() => { Save(); });
  		
        buttonClose.onClick.RemoveAllListeners();
		buttonClose.onClick.AddListener(() => { Hide(); });


        // если в строке вопроса есть символ # то по окончании ввода разделяет строку на вопрос и ответ
		textQuestion.onEndEdit.AddListener((text) => {
			// Only the first two parts are kept, so "a#b#c" gives question "a" and answer "b";
			// text without '#' is left as typed.
			string[] line = text.Split('#');
			if(line.Length > 1) {
				textQuestion.text = line[0];
				textAnswer.text = line[1];
			}
		});
	}

	private void Save() {       // запускает действие, заданное для сохранения, и закрывает окно добавления вопросов
		// With no callback the window just closes.
		if(actionAfterSave != null) {
			actionAfterSave();
		}
		Hide();
	}

    public QuestionData GetQuestion() {     // возвращает вопросы с параметрами из строк ввода
        return new QuestionData() {     theme = textTheme.text, answer = textAnswer.text, questionText = textQuestion.text, id = newId };
	}

    public void Show(int level, int lastId, UnityAction actionAfterSave)        // открывает окно добавления вопросов, устанавливает id для следующего вопроса
    {
        gameObject.SetActive(true);
        this.level = level;
        // For example, lastId 41 gives the new question ID 42.
        this.newId = lastId + 1;
        this.actionAfterSave = actionAfterSave;
        textID.text = "ID: " + newId;

        // Fields are cleared on opening, not on Hide, so the callback can still read them through
        // GetQuestion.
        textAnswer.text = string.Empty;
        textQuestion.text = string.Empty;
        textTheme.text = string.Empty;
    }

    public void Hide()                  // закрывает окно добавления вопросов
    {
        gameObject.SetActive(false);
    }
}
