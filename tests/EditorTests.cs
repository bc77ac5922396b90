// The two question editors (jobs 15 and 16), run from the start as a player runs them.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

public class EditorTests
{
	// EditorQuestions writes under the app's data folder
	static string Written(string data, string folder)
	{
		return File.ReadAllText(Directory.GetFiles(data, "questions0.xml", SearchOption.AllDirectories).Single(f => f.Replace('\\', '/').EndsWith(folder + "/questions0.xml")));
	}

	static JsonElement Database(Player player)
	{
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(player.Net, "database.json"))).RootElement;
	}

	// the import list sits in Questions/ of the working folder, as FirebaseEditing reads it; the build copies the project's list next to the program
	static Player WithImportList()
	{
		Player player = new Player();
		Directory.CreateDirectory(Path.Combine(player.Data, "Questions"));
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Questions", "questions.xml"), Path.Combine(player.Data, "Questions", "questions.xml"));
		return player;
	}

	[Fact]
	public void QuestionEditorPagesAddsAQuestionAndSavesATheme()
	{
		Player player = new Player();
		string output = player.Play(@"
wait 0.1
click ButtonNext
click ButtonAdd
type NewQuestion Кто живёт в улье#пчела
type NewTheme Насекомые
click ButtonSave
type Theme#1 Новая тема
click Save#1
quit", "--scene", "EditorQuestions");

		Assert.Contains("Log: 0/", output);
		Assert.Contains("Log: 4/", output);
		string id = Regex.Match(output, @"NewId: ID: (\d+)").Groups[1].Value;
		Assert.Contains("Id: ID:" + id + "\nQuestionText: Кто живёт в улье\nAnswerText: пчела\nThemeText: Насекомые", output.Replace("\r", ""));

		string plain = Written(player.Data, "/Questions");
		Assert.Contains("<question id=\"" + id + "\" text=\"Кто живёт в улье\" answer=\"пчела\" theme=\"Насекомые\" />", plain);
		Assert.Equal(StringUtils.encrypt(plain), Written(player.Data, "/Assets/Resources/xml"));

		// the edited theme went to the database, under the first panel's question
		JsonProperty saved = Database(player).GetProperty("questions").EnumerateObject().Single();
		Assert.Equal("Новая тема", saved.Value.GetProperty("theme").GetString());
		Assert.Contains("type NewTheme Насекомые\nId: ID:" + saved.Name + "\n", output.Replace("\r", ""));

		// opened again, the added question is still on the last page
		Assert.Contains("Id: ID:" + id + "\nQuestionText: Кто живёт в улье", player.Play("wait 0.1\nclick ButtonEnd\nquit", "--scene", "EditorQuestions").Replace("\r", ""));
	}

	[Fact]
	public void ThemeGoesToTheSelectedLevelsNodeAndAnEmptiedThemeIsNotSent()
	{
		Player player = new Player();
		player.Play(@"
wait 0.1
select LevelSelect 1
type Theme#1 Тема второго уровня
click Save#1
type Theme#2
click Save#2
quit", "--scene", "EditorQuestions");

		// level 2 of the dropdown is the node "questions2"; only the first panel's theme was sent
		JsonProperty node = Database(player).EnumerateObject().Single();
		Assert.Equal("questions2", node.Name);
		Assert.Equal("Тема второго уровня", node.Value.EnumerateObject().Single().Value.GetProperty("theme").GetString());
		// opened again, the panel shows the theme from the database
		Assert.Contains("ThemeText: Тема второго уровня", player.Play("wait 0.1\nselect LevelSelect 1\nwait 0.1\nquit", "--scene", "EditorQuestions"));
	}

	[Fact]
	public void LevelEditorPagesTheImportListAndSavesALevel()
	{
		Player player = WithImportList();
		string output = player.Play(@"
wait 0.1
click ButtonNext
click Level2#1
click Save#1
quit", "--scene", "FirebaseEditing");

		Assert.Contains("QuestionText: Столица Франции", output);
		Assert.Contains("Log: 0/12", output);
		Assert.Contains("QuestionText: Жилище медведя зимой\nAnswerText: БЕРЛОГА", output.Replace("\r", ""));
		Assert.Contains("Log: 4/12", output);
		Assert.Equal(1, Database(player).GetProperty("questions").GetProperty("5").GetProperty("level").GetInt32());
	}

	[Fact]
	public void LevelEditorReopensAtThePageThatNextAndPrevLeft()
	{
		Player player = WithImportList();
		player.Play("wait 0.1\nclick ButtonNext\nclick ButtonNext\nclick ButtonPrev\nclick ButtonEnd\nquit", "--scene", "FirebaseEditing");
		string output = player.Play("wait 0.1\nquit", "--scene", "FirebaseEditing");

		Assert.Contains("Log: 4/12", output);
		Assert.DoesNotContain("Log: 0/12", output);
	}
}
