/*
 * Loads two name lists from text resources on first use and returns a random name from the men's
 * or women's list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Имена соперников. Списки лежат в Resources/names/men и Resources/names/women, по имени в строке.
/// </summary>
public class NamesStorage
{
	private static NamesStorage _instance;
	private List<string> menNames;
	private List<string> womenNames;

	private NamesStorage()
	{
	}

	public static NamesStorage Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new NamesStorage();
			}
			return _instance;
		}
	}

	public void Init()
	{
		if (menNames != null)
		{
			return;
		}
		menNames = LoadNames("names/men");
		womenNames = LoadNames("names/women");
	}

	private List<string> LoadNames(string path)
	{
		var list = new List<string>();
		var asset = Resources.Load<TextAsset>(path);
		if (asset == null)
		{
			return list;
		}
		// Splitting on both '\n' and '\r' handles either line ending, and blank or whitespace-only
		// lines are dropped.
		foreach (var line in asset.text.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
		{
			var name = line.Trim();
			if (name.Length > 0)
			{
				list.Add(name);
			}
		}
		return list;
	}

	public string GetRandomName(bool isMan)
	{
		Init();
		var names = isMan ? menNames : womenNames;
		// Random.Range with int bounds excludes the upper bound, so every index can be picked. A
		// missing resource leaves an empty list, and indexing it then throws.
		return names[Random.Range(0, names.Count)];
	}
}
