// Stand-in for the Google Play Games sign-in, achievements and leaderboards service (GooglePlayGames), written for this project: a local user kept in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		public string id { get; internal set; }
		public string userName { get; internal set; }
	}

	public class PlayGamesPlatform : ISocialPlatform
	{
		static PlayGamesPlatform instance;
		PlayGamesLocalUser user;
		bool signedIn;
		ISavedGameClient savedGame;
		RealTimeMultiplayerClient realTime;

		/// <summary>
		/// Ignores the configuration and replaces any earlier instance, dropping its signed-in
		/// state; the library's method builds its client from that configuration.
		/// </summary>
		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new PlayGamesPlatform();
				}
				return instance;
			}
		}

		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		// one stable id per data folder, made on first use
		public ILocalUser localUser
		{
			get
			{
				if (user == null)
				{
					string file = Path.Combine(HostSettings.DataPath, "gpgs_user.txt");
					string id = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
					if (string.IsNullOrEmpty(id))
					{
						int seed = HostSettings.Seed;
						foreach (char c in Path.GetFullPath(HostSettings.DataPath))
						{
							seed = seed * 31 + c;
						}
						System.Random random = new System.Random(seed);
						id = "g";
						for (int i = 0; i < 20; i++)
						{
							id += random.Next(10);
						}
						Directory.CreateDirectory(HostSettings.DataPath);
						File.WriteAllText(file, id);
					}
					user = new PlayGamesLocalUser { id = id, userName = "Player" + id.Substring(id.Length - 4) };
				}
				return user;
			}
		}

		internal string DisplayName
		{
			get { return ((PlayGamesLocalUser)localUser).userName; }
		}

		/// <summary>
		/// Calls back at once on the caller's thread with no sign-in dialog, and fails only in
		/// offline mode; the library signs in asynchronously.
		/// </summary>
		public void Authenticate(Action<bool> callback)
		{
			if (HostSettings.Offline)
			{
				callback(false);
				return;
			}
			if (!signedIn)
			{
				signedIn = true;
				HostSettings.Print("Signed in to Google Play Games as " + DisplayName);
			}
			callback(true);
		}

		public bool IsAuthenticated()
		{
			return signedIn;
		}

		public void SignOut()
		{
			signedIn = false;
		}

		public string GetUserId()
		{
			return localUser.id;
		}

		public ISavedGameClient SavedGame
		{
			get { return savedGame ?? (savedGame = new SavedGameClient()); }
		}

		public RealTimeMultiplayerClient RealTime
		{
			get { return realTime ?? (realTime = new RealTimeMultiplayerClient()); }
		}

		// achievement state: steps of incremental ones, -1 once unlocked
		Dictionary<string, int> LoadAchievements(out string file)
		{
			file = Path.Combine(HostSettings.DataPath, "gpgs_achievements.txt");
			Dictionary<string, int> d = new Dictionary<string, int>();
			if (File.Exists(file))
			{
				foreach (string line in File.ReadAllLines(file))
				{
					string[] p = line.Split('\t');
					d[p[0]] = int.Parse(p[1]);
				}
			}
			return d;
		}

		void SaveAchievements(string file, Dictionary<string, int> d)
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> kv in d)
			{
				lines.Add(kv.Key + "\t" + kv.Value);
			}
			Directory.CreateDirectory(HostSettings.DataPath);
			File.WriteAllLines(file, lines);
		}

		/// <summary>
		/// Only progress of 100 or more has an effect here, and it unlocks; the library also
		/// reveals an achievement at 0 and turns values in between into steps of incremental
		/// achievements.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!signedIn)
			{
				callback?.Invoke(false);
				return;
			}
			string file;
			Dictionary<string, int> d = LoadAchievements(out file);
			int state;
			if (progress >= 100 && (!d.TryGetValue(achievementID, out state) || state >= 0))
			{
				d[achievementID] = -1;
				SaveAchievements(file, d);
				HostSettings.Print("Achievement unlocked: " + achievementID);
			}
			callback?.Invoke(true);
		}

		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback)
		{
			if (!signedIn)
			{
				callback?.Invoke(false);
				return;
			}
			string file;
			Dictionary<string, int> d = LoadAchievements(out file);
			int state;
			d.TryGetValue(achievementID, out state);
			if (state >= 0)
			{
				d[achievementID] = state + steps;
				SaveAchievements(file, d);
				HostSettings.Print("Achievement " + achievementID + ": " + (state + steps) + " steps");
			}
			callback?.Invoke(true);
		}

		public void ReportScore(long score, string board, Action<bool> callback)
		{
			if (!signedIn)
			{
				callback?.Invoke(false);
				return;
			}
			HostSettings.Print("Score " + score + " posted to " + board);
			callback?.Invoke(true);
		}

		public void ShowAchievementsUI()
		{
			HostSettings.Print("Achievements opened");
		}

		public void ShowLeaderboardUI()
		{
			HostSettings.Print("Leaderboards opened");
		}
	}
}
