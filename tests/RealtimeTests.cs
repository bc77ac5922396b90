// Online through the real-time multiplayer service: three programs in one room, then the rules it rests on.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

/// <summary>
/// Shares a collection with RulesTests, so xUnit runs these tests one after another, never
/// alongside tests that use the same game singletons and prefs.
/// </summary>
[Collection("game state in this process")]
public class RealtimeTests
{
	/// <summary>
	/// Runs before any test here touches a game class: saved prefs go to a new temporary folder, so
	/// values from earlier runs can't leak in, and resources are read from the build output.
	/// </summary>
	static RealtimeTests()
	{
		HostSettings.DataPath = Player.Fresh();
		HostSettings.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
	}

	// each line goes to every program ("-" skips one), and all answer it before the next
	static void Step(Player[] programs, params string[] lines)
	{
		// A line without "|" goes to every program; otherwise field i goes to program i, so "click
		// ButtonOnline|-|-" reaches only the first. Awaiting every program after each line keeps
		// their turns on the shared network folder in step.
		foreach (string line in lines)
		{
			string[] each = line.Split('|');
			for (int i = 0; i < programs.Length; i++)
				if (each[each.Length == 1 ? 0 : i] != "-")
					programs[i].Send(each[each.Length == 1 ? 0 : i]);
			foreach (Player p in programs)
				p.Await();
		}
	}

	/// <summary>
	/// Eleven separate "wait 1" lines, not one long wait, so all programs are awaited after every
	/// second of game time.
	/// </summary>
	static string[] Waits(int seconds)
	{
		return Enumerable.Repeat("wait 1", seconds).ToArray();
	}

	[Fact]
	public void ThreeProgramsAreMatchedPlayOneRoomAndTheOthersGoOnWhenOneLeaves()
	{
		// One network folder for all three, while each Player gets its own new data folder.
		string net = Player.Fresh();
		// the second device writes decimals with a comma
		Player[] all = { new Player(net).Start(), new Player(net) { Culture = "de_DE.UTF-8" }.Start(), new Player(net).Start() };
		string dropped;
		try
		{
			// Each program presses ButtonOnline on its own line, so the first has joined before
			// the second starts, and so on.
			Step(all, "wait 1", "click ButtonEditAvatar|click ButtonEditAvatar|-", "wait 0.5",
				"type PlayerName Анна|type PlayerName Гость Борис|-", "click ButtonOk|click ButtonOk|-", "wait 0.5",
				"click ButtonPlay", "wait 1", "click ButtonOnline|-|-", "-|click ButtonOnline|-", "-|-|click ButtonOnline");
			Step(all, Waits(11));
			Step(all, "press Wheel|-|-");
			Step(all, Waits(8));
			Step(all, "click ButtonExit|-|-", "click ButtonYes|-|-");
			Step(all, Waits(4));
			// in the background past the service's timeout: the last one drops him and plays on, and back he has lost the room
			Step(all, "-|pause|-");
			// Real time passes while the second program is paused and no commands go to the
			// others.
			Thread.Sleep(6000);
			// Drops what the third program printed so far, so the later Read holds only what came
			// after the pause.
			all[2].Read();
			Step(all, "-|-|wait 1", "-|resume|-", "wait 1", "wait 1", "wait 1");
			dropped = all[2].Read();
		}
		finally
		{
			foreach (Player p in all)
				p.Dispose();
		}
		// Output is still readable after Dispose, because the lines were collected while the
		// programs ran.
		foreach (Player p in all)
		{
			string output = p.Output;
			Assert.Contains("Name1: Анна", output);
			// the second player's name holds a filtered word: the service's name stands instead
			Assert.Matches("Name2: Player\\d{4}", output);
			Assert.Contains("Question: Крупнейшая по площади страна Южной Америки", output);
			Assert.Contains("Leader: 750 очков! Анна, называйте букву!", output);
		}
		Assert.Contains("ConfirmMessage: Хотите покинуть игру? Вам будет засчитано поражение.", all[0].Output);
		// Searches only the text after exit was confirmed, so the menu seen at the start doesn't
		// count.
		Assert.Contains("Play: Играть", all[0].Output.Substring(all[0].Output.IndexOf(">> done: click ButtonYes")));
		for (int i = 1; i < 3; i++)
			Assert.Matches(new Regex("Toast: Анна покинул игру\\..*Leader: Player\\d{4}, [^\\n]*вращайте", RegexOptions.Singleline), all[i].Output);
		Assert.Contains("ConfirmMessage: Вы покинули онлайн игру. Вам засчитано поражение.", all[1].Output);
		Assert.Matches(new Regex("Toast: Player\\d{4} покинул игру\\..*Leader: Player\\d{4}, [^\\n]*вращайте", RegexOptions.Singleline), dropped);
	}

	/// <summary>
	/// Fills three seats with placeholder names Игрок0 to Игрок2 and ids p_0 to p_2; only seat 0
	/// gets true. playersInited is reset because the OnlineManager singleton is shared across
	/// tests.
	/// </summary>
	static OnlineManager Seats()
	{
		OnlineManager online = OnlineManager.get();
		for (int i = 0; i < 3; i++)
		{
			online.players[i] = new PlayerData("Игрок" + i, 0, i == 0);
			online.players[i].participantId = "p_" + i;
		}
		online.playersInited = 0;
		return online;
	}

	[Fact]
	public void PlayerInfoTakesAvatarAlwaysNamesPassingTheFilterAndPointsAfterRoundOne()
	{
		OnlineManager online = Seats();
		Assert.True(online.IsNameBad("ГОСТЬ 7"));
		Assert.False(online.IsNameBad("Анна"));

		online.gameRound = 0;
		// In round 0 the avatar is taken but the filtered name and the points are not, and
		// InitPlayer returns false; in round 3 the name and the 500 points are kept.
		Assert.False(online.InitPlayer("p_1", "1;2;", "Злой Гость", "500"));
		Assert.Equal("Игрок1", online.players[1].name);
		Assert.Equal("1;2;", online.players[1].avatar);
		Assert.Equal(0, (int)online.players[1].points);

		online.gameRound = 3;
		Assert.True(online.InitPlayer("p_2", "0;", "Анна", "500"));
		Assert.Equal("Анна", online.players[2].name);
		Assert.Equal(500, (int)online.players[2].points);
		// Put back so later tests start from round 0.
		online.gameRound = 0;
	}

	[Fact]
	public void RestoreIsOfferedOnlyForAnUnfinishedLossAfterAWonRoundAndRoundsAreKeptPerCategory()
	{
		OnlineManager online = OnlineManager.get();
		// Restore is offered here only with the flag set, the game unfinished and a backup round
		// of 3; 0, 4 or a finished game turn it off.
		online.gameRound = 0;
		online.SetGameFinished(false);
		online.backupGameRound = 3;
		online.SetCanRestore(false);
		Assert.False(online.IsCanRestoreLoseProgress());
		online.SetCanRestore(true);
		Assert.True(online.IsCanRestoreLoseProgress());
		online.backupGameRound = 0;
		Assert.False(online.IsCanRestoreLoseProgress());
		online.backupGameRound = 4;
		Assert.False(online.IsCanRestoreLoseProgress());
		online.backupGameRound = 3;
		online.gameRound = 1;
		online.SetGameFinished(true);
		Assert.False(online.IsCanRestoreLoseProgress());

		// round and points go under the category's own keys; the restore flags are shared
		online.category = 1;
		online.gameRound = 3;
		online.Save();
		online.category = 2;
		online.gameRound = 1;
		online.Save();
		// With no category given, Key uses the current category, 2 here.
		Assert.Equal("om_gameRound_2", online.Key("om_gameRound"));
		Assert.Equal(3, ObscuredPrefs.GetInt(online.Key("om_gameRound", 1), 0));
		Assert.Equal(1, ObscuredPrefs.GetInt(online.Key("om_gameRound", 2), 0));
		Assert.True(ObscuredPrefs.GetBool("om_canRestore", false));
		// Resets the shared flag and round for the other tests.
		online.SetCanRestore(false);
		online.gameRound = 0;
	}

	[Fact]
	public void MessagesWaitWhileLockedAndARepeatedTokenIsDroppedOnce()
	{
		// Online mode is set so received messages are handled, and it is set back to single at the
		// end.
		UserDataManager.get().gameMode = UserDataManager.GameMode.ONLINE;
		OnlineManager online = Seats();
		online.gameRound = 0;
		GooglePlayManager service = GooglePlayManager.get();
		byte[] info = Encoding.UTF8.GetBytes("p_i#Анна@1;@fb@0#p_i1");

		// While locked, both calls leave the seat as it was: nothing counted and the placeholder
		// name kept.
		service.Lock();
		service.OnRealTimeMessageReceived(true, "p_1", info);
		service.OnRealTimeMessageReceived(true, "p_1", info);
		Assert.Equal(0, online.playersInited);
		Assert.Equal("Игрок1", online.players[1].name);

		// unlocking runs the queued message; the resent copy never reached the queue
		service.Unlock();
		Assert.Equal(1, online.playersInited);
		Assert.Equal("Анна", online.players[1].name);
		UserDataManager.get().gameMode = UserDataManager.GameMode.SINGLE;
	}
}
