// The two question editor screens (EditorQuestions, FirebaseEditing) and the question panel prefab they share.
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The ModuleInitializer attribute makes this run once when the assembly loads, so both editor
	/// scenes are in the builders table before any scene is built by name.
	/// </summary>
	[ModuleInitializer]
	internal static void RegisterEditors()
	{
		builders["EditorQuestions"] = BuildEditorQuestions;
		builders["FirebaseEditing"] = BuildFirebaseEditing;
	}

	/// <summary>
	/// Only EditorQuestions gets the level dropdown, the import-mode toggle and the open-folder
	/// button. In every other part it is built the same way as BuildFirebaseEditing.
	/// </summary>
	static void BuildEditorQuestions()
	{
		// the import list is read and written as Windows-1251, which .NET has only through this provider
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		// Everything in the scene hangs under this canvas, including the add-question window,
		// which is a sibling of the editor and not its child.
		Transform canvas = Make.Obj<Canvas>("Canvas").transform;
		EditorQuestions editor = Make.Obj<EditorQuestions>("Editor", canvas);
		// Each build makes a fresh prefab, so the two editor scenes never share one panel asset.
		editor.questionPanelPrefab = QuestionPanelPrefab();
		editor.content = Make.Obj("Content", canvas);
		Dropdown levels = Make.Obj<Dropdown>("LevelSelect", canvas);
		// This adds the options "Level 1" to "Level 3", and the caption starts on the first of
		// them.
		for (int i = 1; i <= 3; i++)
			levels.options.Add(new Dropdown.OptionData("Level " + i));
		levels.captionText = Make.Text("Level", levels.transform, "Level 1");
		editor.questionLevelSelect = levels;
		editor.toggleImportMode = Make.Obj<Toggle>("ImportMode", canvas);
		editor.buttonOpenFolder = Make.Button("ButtonOpenFolder", canvas);
		editor.buttonPrev = Make.Button("ButtonPrev", canvas);
		editor.buttonNext = Make.Button("ButtonNext", canvas);
		editor.buttonEnd = Make.Button("ButtonEnd", canvas);
		editor.buttonAdd = Make.Button("ButtonAdd", canvas);
		editor.logText = Make.Text("Log", canvas);
		editor.addQuestionScript = AddQuestionWindow(canvas);
	}

	static void BuildFirebaseEditing()
	{
		// The provider is registered here as well, because either editor scene can be built
		// without the other.
		Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
		Transform canvas = Make.Obj<Canvas>("Canvas").transform;
		FirebaseEditing editor = Make.Obj<FirebaseEditing>("Editor", canvas);
		editor.questionPanelPrefab = QuestionPanelPrefab();
		editor.content = Make.Obj("Content", canvas);
		editor.buttonStart = Make.Button("ButtonStart", canvas);
		editor.buttonPrev = Make.Button("ButtonPrev", canvas);
		editor.buttonNext = Make.Button("ButtonNext", canvas);
		editor.buttonEnd = Make.Button("ButtonEnd", canvas);
		editor.buttonAdd = Make.Button("ButtonAdd", canvas);
		editor.logText = Make.Text("Log", canvas);
		editor.addQuestionScript = AddQuestionWindow(canvas);
	}

	// one question: its id, three fields, a save button and three level toggles; the panel's Image shows the save status
	static GameObject QuestionPanelPrefab()
	{
		// The prefab is made as an asset that the editor scripts clone, and it is never placed in
		// the scene.
		GameObject prefab = Make.Prefab("QuestionPanel");
		prefab.AddComponent<Image>();
		QuestionPanelScript panel = prefab.AddComponent<QuestionPanelScript>();
		panel.textID = Make.Text("Id", prefab.transform);
		panel.textQuestion = Field("Question", prefab.transform);
		panel.textAnswer = Field("Answer", prefab.transform);
		panel.textTheme = Field("Theme", prefab.transform);
		panel.buttonSave = Make.Button("Save", prefab.transform);
		// The three toggles Level1 to Level3 are kept in no field, so code reaches them only
		// through panelImportButtons.
		panel.panelImportButtons = Make.Obj("Levels", prefab.transform);
		for (int i = 1; i <= 3; i++)
			Make.Obj<Toggle>("Level" + i, panel.panelImportButtons.transform);
		return prefab;
	}

	static AddQuestionScript AddQuestionWindow(Transform canvas)
	{
		AddQuestionScript add = Make.Obj<AddQuestionScript>("AddQuestion", canvas);
		// The fields sit under the window's own transform, and the "New" prefix keeps their names
		// apart from a panel's.
		add.textID = Make.Text("NewId", add.transform);
		add.textQuestion = Field("NewQuestion", add.transform);
		add.textAnswer = Field("NewAnswer", add.transform);
		add.textTheme = Field("NewTheme", add.transform);
		add.buttonSave = Make.Button("ButtonSave", add.transform);
		add.buttonClose = Make.Button("ButtonClose", add.transform);
		return add;
	}

	// an input field whose shown text prints as "<name>Text: ..."
	static InputField Field(string name, Transform parent)
	{
		InputField field = Make.Input(name, parent);
		// Make.Input calls every caption "Text", so this gives each one a distinct name, for
		// example "AnswerText".
		field.textComponent.gameObject.name = name + "Text";
		return field;
	}
}
