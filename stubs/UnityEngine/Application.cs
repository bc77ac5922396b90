// Stand-in for the engine's platform services (UnityEngine), written for this project: Application, Screen, Input, Debug as the Android player gives them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		Android = 11
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		public static bool runInBackground;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>
		/// Fixed here; the engine takes the version from the player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }
		public static string persistentDataPath { get { return HostSettings.DataPath; } }

		public static NetworkReachability internetReachability
		{
			get { return HostSettings.Offline ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static void OpenURL(string url)
		{
			HostSettings.Print("Open URL: " + url);
		}

		public static void Quit()
		{
			Console.Out.Flush();
			Console.Error.Flush();
			Environment.Exit(0);
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// Plain writable fields here; the engine's width and height are read-only and follow the
		/// real screen.
		/// </summary>
		public static int width = 1920;
		public static int height = 1080;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static bool hooked;

		// the start's typed key: down during the next frame only
		public static void PressKey(KeyCode key)
		{
			lock (down)
			{
				if (!hooked)
				{
					hooked = true;
					EngineLoop.FrameUpdate += () => { lock (down) down.Clear(); };
				}
				down.Add(key);
			}
		}

		public static bool GetKeyDown(KeyCode key)
		{
			lock (down) return down.Contains(key);
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Console.Error.WriteLine(e); }
	}
}
