// Stand-in for the Google Play Games helper object (GooglePlayGames.OurUtils), written for this project: hands work to the frame loop's thread.
using System;
using UnityEngine;

namespace GooglePlayGames.OurUtils
{
	public static class PlayGamesHelperObject
	{
		public static void RunOnGameThread(Action action)
		{
			EngineLoop.RunOnMainThread(action);
		}
	}
}
