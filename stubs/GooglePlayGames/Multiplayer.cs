// Stand-in for the Google Play Games real-time multiplayer service (GooglePlayGames.BasicApi.Multiplayer), written for this project: programs on this machine meet and talk through files under HostSettings.NetPath/rtmp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public interface RealTimeMultiplayerListener
	{
		void OnRoomSetupProgress(float percent);
		void OnRoomConnected(bool success);
		void OnLeftRoom();
		void OnParticipantLeft(Participant participant);
		void OnPeersConnected(string[] participantIds);
		void OnPeersDisconnected(string[] participantIds);
		void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data);
	}

	public class Participant
	{
		public string ParticipantId { get; private set; }
		public string DisplayName { get; private set; }
		internal string Key;

		internal Participant(string participantId, string displayName, string key)
		{
			ParticipantId = participantId;
			DisplayName = displayName;
			Key = key;
		}
	}

	// never made: no invitations arrive in the stand-in
	public class Invitation
	{
		public string InvitationId { get; private set; }
		public int Variant { get; private set; }
		public Participant Inviter { get; private set; }
	}

	// Files under rtmp/: "lock" (held for every read and write), "wait_<variant>_<min>_<max>"
	// (waiting programs in join order), "hb_<key>" (heartbeat), "assign_<key>" (the room a
	// waiting program was put in), room folders with "members", "inbox_<id>" and "left_<id>".
	public class RealTimeMultiplayerClient
	{
		enum State { Idle, Waiting, Connected }

		const double StaleSeconds = 5;
		State state;
		RealTimeMultiplayerListener listener;
		string key, waitFile, room;
		int minPlayers, maxPlayers, lastCount;
		bool waitingRoomShown;
		Participant self;
		List<Participant> members = new List<Participant>();
		HashSet<string> gone = new HashSet<string>();
		long inboxRead;
		Timer heartbeat;

		internal RealTimeMultiplayerClient()
		{
			EngineLoop.FrameUpdate += Poll;
			EngineLoop.ApplicationPause += Paused;
		}

		static string Dir
		{
			get { return Path.Combine(HostSettings.NetPath, "rtmp"); }
		}

		static FileStream Lock()
		{
			Directory.CreateDirectory(Dir);
			while (true)
			{
				try
				{
					return new FileStream(Path.Combine(Dir, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException)
				{
					Thread.Sleep(1);
				}
			}
		}

		static bool Alive(string key)
		{
			return (DateTime.UtcNow - File.GetLastWriteTimeUtc(Path.Combine(Dir, "hb_" + key))).TotalSeconds < StaleSeconds;
		}

		static List<string> Lines(string file)
		{
			return File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
		}

		string RoomFile(string name)
		{
			return Path.Combine(room, name);
		}

		public void CreateQuickGame(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
		{
			LeaveRoom();
			this.listener = listener;
			if (HostSettings.Offline)
			{
				EngineLoop.RunOnMainThread(() => listener.OnRoomConnected(false));
				return;
			}
			key = Guid.NewGuid().ToString("N");
			minPlayers = (int)minOpponents + 1;
			maxPlayers = (int)maxOpponents + 1;
			lastCount = 0;
			waitingRoomShown = false;
			waitFile = Path.Combine(Dir, "wait_" + variant + "_" + minOpponents + "_" + maxOpponents);
			using (Lock())
			{
				string hb = Path.Combine(Dir, "hb_" + key);
				File.WriteAllText(hb, "");
				heartbeat = new Timer(s => File.WriteAllText((string)s, ""), hb, 1000, 1000);
				File.AppendAllText(waitFile, key + "\t" + PlayGamesPlatform.Instance.DisplayName + "\n");
			}
			state = State.Waiting;
		}

		public void CreateWithInvitationScreen(uint minOpponents, uint maxOpponents, uint variant, RealTimeMultiplayerListener listener)
		{
			// Prints and then always reports failure, whereas the service opens a screen to invite
			// players and may go on to connect a room.
			HostSettings.Print("Invitation screen opened");
			EngineLoop.RunOnMainThread(() => listener.OnRoomConnected(false));
		}

		public void GetAllInvitations(Action<Invitation[]> callback)
		{
			callback(new Invitation[0]);
		}

		public void AcceptInvitation(string invitationId, RealTimeMultiplayerListener listener)
		{
			EngineLoop.RunOnMainThread(() => listener.OnRoomConnected(false));
		}

		public void DeclineInvitation(string invitationId)
		{
		}

		public void ShowWaitingRoomUI()
		{
			if (state == State.Waiting && !waitingRoomShown)
			{
				waitingRoomShown = true;
				// Nothing is shown; the service displays a waiting room screen from which the
				// player can also cancel.
				HostSettings.Print("Waiting room opened");
			}
		}

		// as the service does, a device in the background shows no heartbeat, and one that comes back
		// after the others have dropped it has left its room
		void Paused(bool paused)
		{
			if (state == State.Idle)
			{
				return;
			}
			if (paused)
			{
				heartbeat.Change(Timeout.Infinite, Timeout.Infinite);
			}
			else if (Alive(key))
			{
				heartbeat.Change(0, 1000);
			}
			else
			{
				LeaveRoom();
			}
		}

		void Poll()
		{
			if (state == State.Waiting)
			{
				PollWaiting();
			}
			else if (state == State.Connected)
			{
				PollRoom();
			}
		}

		void PollWaiting()
		{
			string mine = Path.Combine(Dir, "assign_" + key);
			string assigned = null;
			int count = 0;
			using (Lock())
			{
				if (!File.Exists(mine))
				{
					List<string> waiting = Lines(waitFile).FindAll(l => Alive(l.Split('\t')[0]));
					if (waiting.Count >= minPlayers)
					{
						// first come, first placed: ids p_0_<room>, p_1_<room>, ... in join order (unique to the room, as the service's are)
						int n = Math.Min(waiting.Count, maxPlayers);
						string name = "room_" + waiting[0].Split('\t')[0];
						Directory.CreateDirectory(Path.Combine(Dir, name));
						List<string> roomMembers = new List<string>();
						for (int i = 0; i < n; i++)
						{
							string[] p = waiting[i].Split('\t');
							roomMembers.Add("p_" + i + "_" + name.Substring(5, 6) + "\t" + p[1] + "\t" + p[0]);
							File.WriteAllText(Path.Combine(Dir, "assign_" + p[0]), name);
						}
						File.WriteAllLines(Path.Combine(Dir, name, "members"), roomMembers);
						waiting.RemoveRange(0, n);
					}
					File.WriteAllLines(waitFile, waiting);
					count = waiting.Count;
				}
				if (File.Exists(mine))
				{
					count = maxPlayers;
					assigned = File.ReadAllText(mine);
					File.Delete(mine);
				}
			}
			if (count != lastCount)
			{
				lastCount = count;
				listener.OnRoomSetupProgress(100f * count / maxPlayers);
			}
			if (assigned != null && state == State.Waiting)
			{
				Join(assigned);
			}
		}

		void Join(string name)
		{
			room = Path.Combine(Dir, name);
			members.Clear();
			gone.Clear();
			inboxRead = 0;
			List<string> others = new List<string>();
			foreach (string line in Lines(RoomFile("members")))
			{
				string[] p = line.Split('\t');
				Participant participant = new Participant(p[0], p[1], p[2]);
				members.Add(participant);
				if (p[2] == key)
				{
					self = participant;
				}
				else
				{
					others.Add(p[0]);
				}
			}
			members.Sort((a, b) => string.CompareOrdinal(a.ParticipantId, b.ParticipantId));
			state = State.Connected;
			listener.OnPeersConnected(others.ToArray());
			listener.OnRoomConnected(true);
		}

		void PollRoom()
		{
			// messages first, in the order they were sent, then who has gone
			FileInfo inbox = new FileInfo(RoomFile("inbox_" + self.ParticipantId));
			if (inbox.Exists && inbox.Length > inboxRead)
			{
				string text;
				using (Lock())
				using (FileStream f = new FileStream(inbox.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					f.Position = inboxRead;
					byte[] bytes = new byte[f.Length - inboxRead];
					f.ReadExactly(bytes);
					inboxRead = f.Length;
					text = Encoding.ASCII.GetString(bytes);
				}
				foreach (string line in text.Split('\n', StringSplitOptions.RemoveEmptyEntries))
				{
					if (state != State.Connected)
					{
						return;
					}
					string[] p = line.Split('\t');
					listener.OnRealTimeMessageReceived(p[0] == "1", p[1], Convert.FromBase64String(p[2]));
				}
			}
			if (state != State.Connected)
			{
				return;
			}
			List<Participant> left = new List<Participant>();
			List<string> lost = new List<string>();
			foreach (Participant p in members)
			{
				if (p == self || gone.Contains(p.ParticipantId))
				{
					continue;
				}
				bool hasLeft = File.Exists(RoomFile("left_" + p.ParticipantId));
				if (hasLeft || !Alive(p.Key))
				{
					gone.Add(p.ParticipantId);
					lost.Add(p.ParticipantId);
					if (hasLeft)
					{
						left.Add(p);
					}
				}
			}
			if (lost.Count > 0)
			{
				listener.OnPeersDisconnected(lost.ToArray());
			}
			foreach (Participant p in left)
			{
				// The service raises OnParticipantLeft during room setup, for a player who
				// declines or leaves; here it follows OnPeersDisconnected for a peer who left a
				// connected room.
				listener.OnParticipantLeft(p);
			}
		}

		public void SendMessage(bool reliable, string participantId, byte[] data)
		{
			if (state != State.Connected || gone.Contains(participantId))
			{
				return;
			}
			using (Lock())
			{
				// Every message, reliable or not, is appended and later read in sending order,
				// with no size limit, whereas the service may lose or reorder unreliable messages
				// and caps message length.
				File.AppendAllText(RoomFile("inbox_" + participantId), (reliable ? "1" : "0") + "\t" + self.ParticipantId + "\t" + Convert.ToBase64String(data) + "\n");
			}
		}

		public Participant GetSelf()
		{
			return self;
		}

		public List<Participant> GetConnectedParticipants()
		{
			if (state != State.Connected)
			{
				return new List<Participant>();
			}
			return members.FindAll(p => !gone.Contains(p.ParticipantId));
		}

		public bool IsRoomConnected()
		{
			return state == State.Connected;
		}

		public void LeaveRoom()
		{
			if (state == State.Idle)
			{
				return;
			}
			using (Lock())
			{
				if (state == State.Waiting)
				{
					File.WriteAllLines(waitFile, Lines(waitFile).FindAll(l => !l.StartsWith(key + "\t")));
					string mine = Path.Combine(Dir, "assign_" + key);
					if (File.Exists(mine))
					{
						// placed in a room but not yet joined it: leave that room
						room = Path.Combine(Dir, File.ReadAllText(mine));
						File.Delete(mine);
						foreach (string line in Lines(RoomFile("members")))
						{
							string[] p = line.Split('\t');
							if (p[2] == key)
							{
								File.WriteAllText(RoomFile("left_" + p[0]), "");
							}
						}
					}
				}
				else
				{
					File.WriteAllText(RoomFile("left_" + self.ParticipantId), "");
				}
			}
			heartbeat.Dispose();
			state = State.Idle;
			RealTimeMultiplayerListener l = listener;
			EngineLoop.RunOnMainThread(() => l.OnLeftRoom());
		}
	}
}
