// The scenes the scripts load, built as objects the way the engine would load them from scene files.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

	public static void Build(string name)
	{
		Action build;
		if (builders.TryGetValue(name, out build))
			build();
		else
			HostSettings.Print("Scene " + name + " is not in this build");
	}
}
