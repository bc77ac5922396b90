// Stand-in for the engine's social API (UnityEngine.Social, UnityEngine.SocialPlatforms), written for this project: the active platform is settable; the default one only prints what opened.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ReportScore(long score, string board, Action<bool> callback);
		void ShowAchievementsUI();
		void ShowLeaderboardUI();
	}
}

namespace UnityEngine
{
	public static class Social
	{
		class LocalPlatform : ISocialPlatform, ILocalUser
		{
			public string id { get { return "0"; } }
			public ILocalUser localUser { get { return this; } }
			public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
			public void ReportScore(long score, string board, Action<bool> callback) { callback?.Invoke(false); }
			public void ShowAchievementsUI() { HostSettings.Print("Achievements opened"); }
			public void ShowLeaderboardUI() { HostSettings.Print("Leaderboards opened"); }
		}

		public static ISocialPlatform Active = new LocalPlatform();

		public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
		public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
	}
}
