// Online through the real-time multiplayer service: three programs in one room, then the rules it rests on.
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class RealtimeTests
{
	static RealtimeTests()
	{
		HostSettings.DataPath = Player.Fresh();
		HostSettings.ResourcesPath = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources");
	}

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
		Assert.False(online.InitPlayer("p_1", "1;2;", "Злой Гость", "500"));
		Assert.Equal("Игрок1", online.players[1].name);
		Assert.Equal("1;2;", online.players[1].avatar);
		Assert.Equal(0, (int)online.players[1].points);

		online.gameRound = 3;
		Assert.True(online.InitPlayer("p_2", "0;", "Анна", "500"));
		Assert.Equal("Анна", online.players[2].name);
		Assert.Equal(500, (int)online.players[2].points);
		online.gameRound = 0;
	}

	[Fact]
	public void RestoreIsOfferedOnlyForAnUnfinishedLossAfterAWonRoundAndRoundsAreKeptPerCategory()
	{
		OnlineManager online = OnlineManager.get();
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
		Assert.Equal("om_gameRound_2", online.Key("om_gameRound"));
		Assert.Equal(3, ObscuredPrefs.GetInt(online.Key("om_gameRound", 1), 0));
		Assert.Equal(1, ObscuredPrefs.GetInt(online.Key("om_gameRound", 2), 0));
		Assert.True(ObscuredPrefs.GetBool("om_canRestore", false));
		online.SetCanRestore(false);
		online.gameRound = 0;
	}

	[Fact]
	public void MessagesWaitWhileLockedAndARepeatedTokenIsDroppedOnce()
	{
		UserDataManager.get().gameMode = UserDataManager.GameMode.ONLINE;
		OnlineManager online = Seats();
		online.gameRound = 0;
		GooglePlayManager service = GooglePlayManager.get();
		byte[] info = Encoding.UTF8.GetBytes("p_i#Анна@1;@fb@0#p_i1");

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
