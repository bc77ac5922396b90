// Engine stand-in: what the device and the engine's player would give the scripts.
// The start (start/) sets these from its command line before the first scene loads.
using System;
using System.IO;

namespace UnityEngine
{
	public static class HostSettings
	{
		// prefs and files of this player (--data)
		public static string DataPath = Path.GetFullPath("data");
		// folder shared by every program on this machine, for the online stand-ins (--net)
		public static string NetPath = Path.GetFullPath("net");
		// folder that Resources.Load reads
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool Offline;
		public static int Seed;
		// what the device shows the player (toasts, opened addresses, service dialogs)
		public static Action<string> Print = Console.WriteLine;
	}
}
