// The program's start: plays the engine's part on a console. It builds the named scene's objects
// (start/Scenes*.cs), runs the frame loop at a fixed step, prints what appears on the screen and
// takes the player's typed commands (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	/// <summary>
	/// The last text printed for each Text on screen; a text is printed again only when its content
	/// differs from this.
	/// </summary>
	static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();
	static string lastScene;
	static bool paused;

	/// <summary>
	/// Reads options, sets up the host, loads the scene, then serves one console command per line
	/// until "quit" or end of input, returning 0; an unknown option returns 2 at once.
	/// </summary>
	public static int Main(string[] args)
	{
		string scene = "MenuScene";
		for (int i = 0; i < args.Length; i++)
		{
			// An option given last with no value gets an empty string: --scene then loads a scene
			// named "", and --seed fails in int.Parse and ends the program with an exception.
			string value = i + 1 < args.Length ? args[i + 1] : "";
			switch (args[i])
			{
				case "--scene": scene = value; i++; break;
				case "--data": HostSettings.DataPath = Path.GetFullPath(value); i++; break;
				case "--net": HostSettings.NetPath = Path.GetFullPath(value); i++; break;
				case "--seed": HostSettings.Seed = int.Parse(value); i++; break;
				case "--offline": HostSettings.Offline = true; break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		// The folders exist before any script reads or writes them.
		Directory.CreateDirectory(HostSettings.DataPath);
		Directory.CreateDirectory(HostSettings.NetPath);
		// A fixed seed makes random draws repeat from run to run.
		UnityEngine.Random.InitState(HostSettings.Seed);
		SceneManager.SceneBuilder = Scenes.Build;
		// they read what the scripts below them set in their Start
		EngineLoop.StartLast.Add(typeof(RoomController));
		EngineLoop.StartLast.Add(typeof(PlayerEditController));
		// Both run inside the first frame, so the ad setup comes before the scene's objects exist.
		EngineLoop.RunOnMainThread(() =>
		{
			AppodealManager.Instance.Init();
			SceneManager.LoadScene(scene);
		});
		// the scene loads in the first frame and its scripts start in the second
		Frames(2);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			// Blank and comment lines are skipped without a ">> done" line.
			if (line.Length == 0 || line.StartsWith("//"))
				continue;
			if (line == "quit")
				break;
			try
			{
				// A failing command prints "! " and its message, and ">> done" still follows, so
				// the session goes on.
				Run(line);
			}
			catch (Exception e)
			{
				Console.WriteLine("! " + e.Message);
			}
			Console.WriteLine(">> done: " + line);
		}
		return 0;
	}

	static void Run(string line)
	{
		// At most three parts, so the third keeps its spaces: "type UserId 12 34" gives arg
		// "UserId" and rest "12 34".
		string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		string arg = words.Length > 1 ? words[1] : "";
		string rest = words.Length > 2 ? words[2] : "";
		Action act;
		// While paused, only resume and show are taken; even wait is refused.
		if (paused && words[0] != "resume" && words[0] != "show")
			throw new Exception("the game is in the background; resume first");
		switch (words[0])
		{
			// Seconds become frames by dividing by the fixed step and rounding; with a step of
			// 0.02 s, "wait 0.5" runs 25 frames.
			case "wait": Frames(Mathf.RoundToInt(float.Parse(arg, CultureInfo.InvariantCulture) / EngineLoop.FixedStep)); return;
			case "show": Show(); return;
			// The key press is recorded right away; the empty action only leads into the one frame
			// in which scripts see it.
			case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg)); act = () => { }; break;
			// a device in the background runs no frames until it is back
			case "pause":
				paused = true;
				EngineLoop.SendApplicationPause(true);
				return;
			case "resume":
				paused = false;
				act = () => EngineLoop.SendApplicationPause(false);
				break;
			case "click": act = Click(Find(arg)); break;
			case "press": act = Trigger(Find(arg), EventTriggerType.PointerDown); break;
			case "type":
				InputField field = Find(arg).GetComponent<InputField>();
				act = () =>
				{
					field.text = rest;
					field.onEndEdit.Invoke(rest);
				};
				break;
			case "slide":
				Slider slider = Find(arg).GetComponent<Slider>();
				act = () => slider.value = float.Parse(rest, CultureInfo.InvariantCulture);
				break;
			case "select":
				Dropdown dropdown = Find(arg).GetComponent<Dropdown>();
				act = () => dropdown.value = int.Parse(rest);
				break;
			default: throw new Exception("unknown command " + words[0]);
		}
		// the player's touch reaches the scripts on the engine's main thread
		EngineLoop.RunOnMainThread(act);
		// Every input command is followed by exactly one frame, so its effects and any new texts
		// print before ">> done".
		Frames(1);
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineLoop.RunFrame();
			PrintTexts();
		}
	}

	/// <summary>
	/// Tries, in order, a Button, a Toggle, an EventTrigger and an enabled Collider; the first that
	/// the object has decides the click, and a disabled button or toggle throws instead of
	/// clicking.
	/// </summary>
	static Action Click(GameObject go)
	{
		Blocked(go);
		Button button = go.GetComponent<Button>();
		Toggle toggle = go.GetComponent<Toggle>();
		if (button != null)
		{
			if (!button.interactable)
				throw new Exception(go.name + " is not interactable");
			return () => button.onClick.Invoke();
		}
		if (toggle != null)
		{
			if (!toggle.interactable)
				throw new Exception(go.name + " is not interactable");
			return () => toggle.isOn = !toggle.isOn;
		}
		if (go.GetComponent<EventTrigger>() != null)
			return Trigger(go, EventTriggerType.PointerClick);
		// A 3D object is clicked by sending OnMouseDown and then OnMouseUp to its scripts.
		Collider collider = go.GetComponent<Collider>();
		if (collider != null && collider.enabled)
			return () =>
			{
				go.SendMessage("OnMouseDown");
				go.SendMessage("OnMouseUp");
			};
		throw new Exception(go.name + " takes no click");
	}

	// a canvas group that blocks raycasts keeps taps from everything under it
	static void Blocked(GameObject go)
	{
		// Checks the object itself and every ancestor up to its root.
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			CanvasGroup group = t.GetComponent<CanvasGroup>();
			if (group != null && !group.blocksRaycasts)
				throw new Exception(go.name + " does not take taps now");
		}
	}

	static Action Trigger(GameObject go, EventTriggerType type)
	{
		Blocked(go);
		// The entries are picked when the command is read; an object with no EventTrigger fails
		// here with a null reference, which Main prints as an error.
		List<EventTrigger.Entry> entries = go.GetComponent<EventTrigger>().triggers.Where(e => e.eventID == type).ToList();
		return () => entries.ForEach(entry => entry.callback.Invoke(new PointerEventData()));
	}

	// "A/B#2": the second visible object named B under an object named A
	static GameObject Find(string path)
	{
		// The path names the end of a chain, not its root: "Group/ButtonSingle" matches a
		// ButtonSingle whose parent is Group wherever that sits; a name that begins with # is not
		// split, since only a # after the first character counts.
		string[] parts = path.Split('/');
		string last = parts[parts.Length - 1];
		int index = 1;
		int hash = last.LastIndexOf('#');
		if (hash > 0)
		{
			index = int.Parse(last.Substring(hash + 1));
			parts[parts.Length - 1] = last.Substring(0, hash);
		}
		// Matches come in the order Visible yields them, root by root and in hierarchy order
		// within a root.
		List<GameObject> found = Visible().Where(go => Matches(go.transform, parts)).ToList();
		if (found.Count < index)
			throw new Exception("nothing visible at " + path);
		return found[index - 1];
	}

	static bool Matches(Transform t, string[] parts)
	{
		// Walks up from the object, comparing the last part first; running out of parents before
		// the parts end fails the match.
		for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
			if (t == null || t.name != parts[i])
				return false;
		return true;
	}

	static IEnumerable<GameObject> Visible()
	{
		// A copy of the root list, so scripts adding or removing roots during the walk do not
		// break it; only objects active in the hierarchy count.
		foreach (GameObject root in EngineLoop.RootObjects.ToList())
			foreach (Transform t in root.GetComponentsInChildren<Transform>())
				if (t.gameObject.activeInHierarchy)
					yield return t.gameObject;
	}

	static string PathOf(Transform t)
	{
		return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
	}

	// a text is printed when it appears or changes; not in the frame a scene was loaded, whose
	// scripts have not started yet
	static void PrintTexts()
	{
		// A new scene resets the record and prints nothing in that frame.
		string scene = SceneManager.GetActiveScene().name;
		if (scene != lastScene)
		{
			lastScene = scene;
			shown.Clear();
			return;
		}
		HashSet<Text> visible = new HashSet<Text>();
		foreach (GameObject go in Visible())
			foreach (Text text in go.GetComponents<Text>())
			{
				if (!text.enabled || string.IsNullOrEmpty(text.text))
					continue;
				visible.Add(text);
				string before;
				if (shown.TryGetValue(text, out before) && before == text.text)
					continue;
				shown[text] = text.text;
				Console.WriteLine(go.name + ": " + text.text.Replace("\n", " "));
			}
		// Texts that went out of sight are forgotten, so they print again when they reappear.
		foreach (Text text in shown.Keys.Where(t => !visible.Contains(t)).ToList())
			shown.Remove(text);
	}

	static void Show()
	{
		// One line per visible object: a slider's value, else its text, else an [on] or [off] mark
		// for anything that takes taps; objects with none of these are left out.
		foreach (GameObject go in Visible())
		{
			Text text = go.GetComponent<Text>();
			Selectable selectable = go.GetComponent<Selectable>();
			Slider slider = go.GetComponent<Slider>();
			if (slider != null)
				Console.WriteLine("  " + PathOf(go.transform) + " = " + slider.value.ToString(CultureInfo.InvariantCulture));
			else if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
				Console.WriteLine("  " + PathOf(go.transform) + ": \"" + text.text.Replace("\n", " ") + "\"");
			else if (selectable != null || go.GetComponent<EventTrigger>() != null || go.GetComponent<Collider>() != null)
				Console.WriteLine("  " + PathOf(go.transform) + (selectable != null && !selectable.interactable ? " [off]" : " [on]"));
		}
	}
}
