/*
 * Seats the local player in a three-seat room stored in the Firebase Realtime Database, then
 * relays game actions between the seated players as short text messages. LoadRooms subscribes to
 * the day's room list for the chosen category. The first change event claims a seat through a
 * transaction; later events copy the seats into the shared players array and call back the waiting
 * screen. Timers fall back to bots when too few people join. During a game, ListenActions reads
 * this player's incoming Actions and ActionsPrime entries, dedupes and deletes them, runs prime
 * ones at once and runs regular ones one at a time, each released by Unlock.
 */
using Firebase.Database;
using Firebase.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class FirebaseOnlineManager
{
    private DatabaseReference db;
    private DatabaseReference roomsRef;
    /// <summary>
    /// Date segment of room paths: year, month and day joined by underscores without zero padding,
    /// so rooms are grouped per calendar day.
    /// </summary>
    private string roomsDate;
    /// <summary>
    /// The local player's id, avatar, name and points in the form written into a room seat; it is
    /// rebuilt on every transaction run.
    /// </summary>
    private Dictionary<string, object> myPlayerData;
    private UnityAction onRoomUpdate;
    /// <summary>
    /// Set by the transaction when the local player takes seat player1, which then makes this
    /// client the host.
    /// </summary>
    private bool firstPlayer;

    private UnityAction onFirebaseValueUpdate;

    private bool test;

    /// <summary>
    /// Pending timers, kept so that RemoveRoomListener and CheckMyPlayer can kill them before they
    /// fire.
    /// </summary>
    private Tween tweenCheckPlayers;
    private Tween tweenCheckMyPlayer;

    public FOPlayersInit playersInit;
    /// <summary>
    /// Received regular actions as "pushKey$action" strings in arrival order; actionIndex is the
    /// next one to run. Entries stay in the list until LoadRooms clears it, so the list is also the
    /// record used to skip redelivered actions.
    /// </summary>
    private List<string> actionsList = new List<string>();
    private int actionIndex;
    /// <summary>
    /// Same scheme for prime actions, which run as soon as they arrive instead of waiting for the
    /// lock.
    /// </summary>
    private List<string> actionsPrimeList = new List<string>();
    private int actionPrimeIndex;
    /// <summary>
    /// While this is true, regular actions queue up without running; only Unlock clears it, and
    /// DoNextAction sets it again before each action.
    /// </summary>
    private bool locked = true;
    /// <summary>
    /// The local player's seat (0–2) in the room; it stays -1 until a room snapshot containing this
    /// user's id is read.
    /// </summary>
    private int myPlayerIndex = -1;
    private DatabaseReference myPlayerInRoomRef;


    public FirebaseOnlineManager(DatabaseReference db)
    {
        this.db = db;
        InitRoomsDate();
    }

    /// <summary>
    /// Builds roomsDate from the local clock right away, then corrects it asynchronously with the
    /// server clock offset, so the date follows the server's clock rather than the device's.
    /// </summary>
    private void InitRoomsDate()
    {
        roomsDate = string.Format("{0}_{1}_{2}", System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);
        if(test)
        {
            roomsDate = string.Format("atest_{0}_{1}_{2}", System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);

        }

        if (db == null)
            return;

        // The offset is read from Firebase's special .info node. This continuation may run off the
        // Unity main thread, and any failure leaves the local-clock date in place.
        db.Child(".info/serverTimeOffset").GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                DEBUG.Log("db.Child(" + string.Format("{0}_{1}_{2}", System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day) + ".info/serverTimeOffset\").GetValueAsync() Faulted");
            }
            else if (task.IsCompleted)
            {
                DEBUG.Log("InitRoomsDate updated from server");

                try
                {
                    DataSnapshot snapshot = task.Result;

                    long temp = (long)snapshot.Value;

                    System.DateTime dateTime = System.DateTime.Now;
                    // The offset is in milliseconds and is added to local time; e.g. an offset of
                    // 90000 turns 23:59 local time into 00:00:30, so the date becomes the next
                    // day's.
                    dateTime = dateTime.AddMilliseconds(temp);

                    roomsDate = string.Format("{0}_{1}_{2}", dateTime.Year, dateTime.Month, dateTime.Day);
                    if(test)
                    {
                        roomsDate = string.Format("atest_{0}_{1}_{2}", System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day);

                    }
                }
                catch (Exception e)
                {
                    DEBUG.Log("InitRoomsDate error: " + e.Message);
                }
            }
            else
            {
                DEBUG.Log("db.Child(" + string.Format("{0}_{1}_{2}", System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day) + ".info/serverTimeOffset').GetValueAsync() StranngeError");
            }
        });
    }

    /// <summary>
    /// Stops reacting to room changes and cancels the pending own-player and bot-count timers. Each
    /// step checks for null first, so it can be called before LoadRooms has set anything.
    /// </summary>
    public void RemoveRoomListener()
    {
        if (roomsRef != null)
        {
            roomsRef.ValueChanged -= OnRoomsChangedListener;
        }

        if (tweenCheckPlayers != null)
        {
            tweenCheckPlayers.Kill();
        }
        if (tweenCheckMyPlayer != null)
        {
            tweenCheckMyPlayer.Kill();
        }
    }

    /// <summary>
    /// Deletes this client's seat node; the other clients' room listeners then see that seat as
    /// empty. Does nothing when no room path is stored.
    /// </summary>
    public void RemoveFromRoom()
    {
        if(!FirebaseOnlineDataManager.@get().pathToMyRoom.Equals(string.Empty))
            db.Child(FirebaseOnlineDataManager.@get().pathToMyRoom).RemoveValueAsync();
    }

    /// <summary>
    /// Starts matchmaking: resets local room state, subscribes to rooms/{date}/{category} and arms
    /// the fallback timers. onRoomUpdate is called after each room snapshot processed once a seat
    /// is held.
    /// </summary>
    public void LoadRooms(UnityAction onRoomUpdate)
    {
        if (db == null)
        {
            DEBUG.Log("FirebaseOnlineManager db==null");
            return;
        }

        // Any saved room path is discarded here together with the shared game data, so every
        // search starts without a seat.
        if (FirebaseOnlineDataManager.@get().pathToMyRoom != null && FirebaseOnlineDataManager.@get().pathToMyRoom.Length > 0)
        {
            string[] splittedPath = FirebaseOnlineDataManager.@get().pathToMyRoom.Split('/');
            if( splittedPath.Length > 0)
            {
                string onlineRoomDate = splittedPath[1];
                bool updateRoom = true; 
                updateRoom = !roomsDate.Equals(onlineRoomDate);
                updateRoom = true;

                if(updateRoom)
                {
                    FirebaseOnlineDataManager.@get().Reset(false);
                    FirebaseOnlineDataManager.@get().pathToMyRoom = string.Empty;
                    FirebaseOnlineDataManager.@get().SavePathToRoom();
                }
            }
        }

        FirebaseOnlineDataManager.@get().DeletePlayers();

        // Action queues from a previous match are emptied, and locked is set so that no regular
        // action runs until the game calls Unlock.
        actionsList.Clear();
        actionIndex = 0;
        actionsPrimeList.Clear();
        actionPrimeIndex = 0;
        locked = true;

        firstPlayer = false;
        myPlayerData = GetMyPlayerData();
        this.onRoomUpdate = onRoomUpdate;

        int category = (int)UserDataManager.@get().category;
        roomsRef = db.Child("rooms/" + roomsDate + "/" + category);
        DEBUG.Log("UserDataManager.@get().category = " + category.ToString() +" roomsDate = "+ roomsDate);

        // Firebase raises ValueChanged once with the current data right after subscribing and
        // again on every change, so that first event is what triggers AddToRoom.
        roomsRef.ValueChanged += OnRoomsChangedListener;

        // If no slot has been filled after 3 seconds, meaning no room data came back,
        // CheckMyPlayer seats the local player alone and hands over to bots.
        tweenCheckMyPlayer = DOVirtual.DelayedCall(3, CheckMyPlayer, true);

        int secondsWaitForBots = (int)AppodealManager.Instance.secondsWaitForBots;
        // When secondsWaitForBots is 0 or less, no bot timer is set here, and bots can only come
        // through CheckMyPlayer.
        if (secondsWaitForBots > 0)
        {
            tweenCheckPlayers = DOVirtual.DelayedCall(secondsWaitForBots, CheckPlayersCount, true);
        }
    }

    /// <summary>
    /// Fallback for when the room listener never filled any slot. It stops the room subscription
    /// and the bot timer, puts the local player in slot 0 through the waiting screen, and runs
    /// CheckPlayersCount 1–3 seconds later. With one player present, CheckPlayersCount fills the
    /// two remaining slots with bots.
    /// </summary>
    public void CheckMyPlayer()
    {
        int count = 0;
        for (int i = 0; i < 3; i++)
        {
            if (FirebaseOnlineDataManager.@get().players[i] != null)
            {
                count++;
            }
        }

        if(count == 0)
        {
            if (tweenCheckPlayers != null)
            {
                tweenCheckPlayers.Kill();
            }
            if (roomsRef != null)
            {
                roomsRef.ValueChanged -= OnRoomsChangedListener;
            }

            playersInit.AddMyPlayer();
            DOVirtual.DelayedCall(UnityEngine.Random.Range(1f, 3f), CheckPlayersCount);
            GooglePlayManager.@get().LogEvent("OnlineFindOppents", "AddMyPlayer");
        }
    }

    /// <summary>
    /// Chooses between waiting and bots by counting filled slots. With 0 slots (own seat not read
    /// yet) or 2 (one more human may come) it re-checks every 5 seconds; with 1 it switches to
    /// bots; with 3 it does nothing, because the waiting screen starts the game itself. With 1 slot
    /// and no playersInit, no check is rescheduled.
    /// </summary>
    private void CheckPlayersCount()
    {
        int count = 0;
        for (int i = 0; i < 3; i++)
        {
            if (FirebaseOnlineDataManager.@get().players[i] != null)
            {
                count++;
            }
        }
        DEBUG.Log("CheckPlayersCount playersCount = " + count);
        if (count == 0)
        {
            tweenCheckPlayers = DOVirtual.DelayedCall(5, CheckPlayersCount, true);
            return;
        }

        if (count == 2)
        {
            // wait 
            tweenCheckPlayers = DOVirtual.DelayedCall(5, CheckPlayersCount, true);
            return;
        }

        if (count < 2 && playersInit != null)
        { // play with bots

            GooglePlayManager.@get().LogEvent("OnlineFindOppents", "PlayWithBots");

            // The client unsubscribes and deletes its own seat first, so other clients no longer
            // see it in the room while it plays against bots.
            roomsRef.ValueChanged -= OnRoomsChangedListener;
            DEBUG.Log("CheckPlayersCount RemoveFromRoom");
            GooglePlayManager.@get().FOM().RemoveFromRoom();
            bool firstBot = false;
            // With one human, the loop finds two empty slots: the first gets a bot at once and the
            // second 1–3 seconds later with last set, which starts the game. The index is copied
            // into botIndex so that the delayed lambda keeps its own slot rather than the shared
            // loop variable's final value.
            for (int i = 0; i < 3; i++)
            {
                if (FirebaseOnlineDataManager.@get().players[i] == null)
                {
                    if(!firstBot)
                    {
                        // add first bot immediatly
                        DEBUG.Log("CheckPlayersCount playersInit.AddBotPlayer i= "+i);
                        playersInit.AddBotPlayer(i);
                        firstBot = true;
                    }
                    else
                    {
                        int botIndex = i;
                        float randomSecond = UnityEngine.Random.Range(1f, 3f);
                        DOVirtual.DelayedCall(randomSecond, () => 
                            {
                                if(playersInit != null)
                                {
                                    playersInit.AddBotPlayer(botIndex, true);
                                }
                            });
                    }
                }
            }
        }
    }

    /// <summary>
    /// Room list change handler. Until this client has a seat it only tries to take one; afterwards
    /// it reads just its own room and copies seats player1–player3 into slots 0–2 of the shared
    /// players array.
    /// </summary>
    private void OnRoomsChangedListener(object sender2, ValueChangedEventArgs value)
    {
        DEBUG.Log("OnRoomsChangedListener");
        if (value.DatabaseError != null)
        {
            Debug.LogError(value.DatabaseError.Message);
            return;
        }

        // if my path is empty - add to room
        if (FirebaseOnlineDataManager.@get().pathToMyRoom.Equals(string.Empty))
        {
            AddToRoom();
        }
        else // if not - get players data
        {
            string[] splittedPath = FirebaseOnlineDataManager.@get().pathToMyRoom.Split('/');
            // pathToMyRoom has the form rooms/{date}/{category}/room{N}/player{K}, so element 3 is
            // the room key, e.g. room4.
            string myRoomKey = splittedPath[3];
            DataSnapshot snapshot = value.Snapshot;

            DataSnapshot snapshotRoom = snapshot.Child(myRoomKey);
            string myPlayerId = GooglePlayManager.@get().GetFirebaseUserId();
            for (int playerIndex = 0; playerIndex < 3; playerIndex++)
            {
                int firebasePlayerIndex = playerIndex + 1;
                DataSnapshot playerDataSnapshot = snapshotRoom.Child("player" + firebasePlayerIndex);
                // if player is not already set
                if (FirebaseOnlineDataManager.@get().players[playerIndex] == null)
                {

                    if (playerDataSnapshot.Exists)
                    {
                        string playerId = playerDataSnapshot.Child("id").Value.ToString();
                        string playerName = playerDataSnapshot.Child("name").Value.ToString();
                        string playerAvatar = playerDataSnapshot.Child("avatar").Value.ToString();
                        int playerPoints = 0;
                        // TryParse leaves 0 when the stored points are not numeric.
                        int.TryParse(playerDataSnapshot.Child("points").Value.ToString(), out playerPoints);

                        // A seat is recognised as the local player's by comparing its stored id
                        // with this client's Firebase user id.
                        bool isMe = myPlayerId.Equals(playerId);
                        // The local player always shows its own current points. Other players show
                        // their stored points only when gameRound is above 0; in round 0 every
                        // opponent shows 0.
                        int points = 0;
                        if (isMe)
                        {
                            points = (int)FirebaseOnlineDataManager.@get().myPlayerPoints;
                        }
                        else
                        {
                            if ((int)FirebaseOnlineDataManager.@get().gameRound > 0)
                            {
                                points = (int)playerPoints;
                            }
                        }

                        FirebaseOnlineDataManager.@get().players[playerIndex] = new PlayerData(playerName, points, isMe);
                        FirebaseOnlineDataManager.@get().players[playerIndex].avatar = playerAvatar;
                        FirebaseOnlineDataManager.@get().players[playerIndex].playerIndex = playerIndex;

                        if (isMe)
                        {
                            myPlayerIndex = playerIndex;
                        }
                    }
                    else
                    {
                        DEBUG.Log("player " + playerIndex + " not found");
                    }

                }
                else // if was already set - verify that player still exist
                {
                    // if player was removed
                    if (!playerDataSnapshot.Exists)
                    {
                        // Clearing the slot lets the waiting screen hide that area and lets
                        // CheckPlayersCount count the seat as free again.
                        FirebaseOnlineDataManager.@get().players[playerIndex] = null;
                    }
                }
            }

            // The callback runs after every processed snapshot, even when nothing changed, so the
            // waiting screen redraws all slots each time.
            if (onRoomUpdate != null)
            {
                onRoomUpdate();
            }
        }
    }

    /// <summary>
    /// Claims a seat with a transaction on the whole category node, so two clients joining at the
    /// same moment cannot take the same seat. The continuation runs on the Unity main thread; on
    /// success, the owner of player1 becomes host.
    /// </summary>
    public void AddToRoom()
    {
        DEBUG.Log("AddToRoom");
        roomsRef.RunTransaction(AddToRoom).ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                DEBUG.Log("FirebaseOnlineManager.AddToRoom Faulted");
            }
            else if (task.IsCompleted)
            {
                FirebaseOnlineDataManager.@get().SavePathToRoom();
                if (firstPlayer)
                {
                    FirebaseOnlineDataManager.@get().isHost = true;
                }
            }
            else
            {
                DEBUG.Log("StranngeError");
            }
        });
    }

    // function for adding our info to new room
    TransactionResult AddToRoom(MutableData mutableData)
    {
        try
        {
            firstPlayer = false;
            Dictionary<string, object> rooms = null;
            rooms = mutableData.Value as Dictionary<string, object>;
            myPlayerData = GetMyPlayerData();

            if (rooms == null)
            {
                // if firebase has no rooms yet
                rooms = new Dictionary<string, object>();
                Dictionary<string, object> newRoom = new Dictionary<string, object>();
                newRoom["player1"] = myPlayerData;
                rooms["room1"] = newRoom;
                mutableData.Value = rooms;
                FirebaseOnlineDataManager.@get().pathToMyRoom = string.Format("rooms/{0}/{1}/room{2}/player{3}", roomsDate, UserDataManager.@get().category, 1, 1);
                firstPlayer = true;
                return TransactionResult.Success(mutableData);
            }
            // Starts with the room count and raises it to the highest number found in the keys.
            // Example: keys room1 and room3 give a count of 2 but a highest number of 3, so room3
            // is the last room. Keys whose suffix after "room" is not a number are ignored.
            int index = rooms.Count;
            // an emptied room is deleted, so the last room is the one with the highest number
            foreach (string roomKey in rooms.Keys)
            {
                int roomNumber;
                if (int.TryParse(roomKey.Substring(4), out roomNumber) && roomNumber > index)
                {
                    index = roomNumber;
                }
            }
            int lastIndex = index;
            Dictionary<string, object> room = null;

            room = rooms["room" + lastIndex] as Dictionary<string, object>;
            int playersInRoom = room.Count;
            DEBUG.Log("playersInRoom=" + playersInRoom);
            // A room is full at three seats; e.g. if room3 is full, the local player opens room4
            // as player1.
            if (playersInRoom >= 3)
            {
                // no free space in the last room
                lastIndex += 1;
                room = new Dictionary<string, object>();
                room["player1"] = myPlayerData;
                rooms["room" + lastIndex] = room;
                FirebaseOnlineDataManager.@get().pathToMyRoom = string.Format("rooms/{0}/{1}/room{2}/player{3}", roomsDate, UserDataManager.@get().category, lastIndex, 1);
                firstPlayer = true;
            }
            else
            {
                // we still have free space in the last room
                for (int roomIndex = 0; roomIndex < 3; roomIndex++)
                {
                    // Seats are filled lowest first: if room3 holds only player2 and player3, the
                    // newcomer takes player1 and becomes host.
                    int roomIndexPlus = roomIndex + 1;
                    if (!room.ContainsKey("player" + roomIndexPlus))
                    {
                        room["player" + roomIndexPlus] = myPlayerData;
                        FirebaseOnlineDataManager.@get().pathToMyRoom = string.Format("rooms/{0}/{1}/room{2}/player{3}", roomsDate, UserDataManager.@get().category, lastIndex, roomIndexPlus);
                        if (roomIndexPlus == 1)
                        {
                            firstPlayer = true;
                        }
                        break;
                    }
                }
            }

            mutableData.Value = rooms;
            return TransactionResult.Success(mutableData);
        }
        catch (Exception e)
        {
            // An exception aborts the transaction, so the rooms data is left unchanged.
            DEBUG.Log(e.Message);
            Debug.LogException(e);
        }
        return TransactionResult.Abort();
    }

    // function returns our player in dictionary<string,object> format 
    private Dictionary<string, object> GetMyPlayerData()
    {
        Dictionary<string, object> player = new Dictionary<string, object>();
        player["id"] = GooglePlayManager.@get().GetFirebaseUserId();
        player["avatar"] = UserDataManager.@get().myPlayer.avatar;

        string name = "Гость";
        if (!OnlineManager.@get().IsNameBad(UserDataManager.@get().myPlayer.name))
        {
            name = UserDataManager.@get().myPlayer.name;
        }
        player["name"] = name;

        int points = (int)FirebaseOnlineDataManager.@get().myPlayerPoints;
        player["points"] = points;

        return player;
    }

    /// <summary>
    /// Ping handshake: sends ping@myIndex to player i's prime list. That client answers ping@-1
    /// back to this seat (see DoAction), and receiving -1 reports success to GameController.
    /// </summary>
    public void SendPing(int i)
    {
        string action = string.Format("{0}@{1}", "ping", myPlayerIndex);
        SendActionToPlayer(action, i, true);
    }

    /// <summary>
    /// Each send method encodes one game event as a type code followed by '@'-separated arguments,
    /// which DoAction splits and dispatches on the receiving side.
    /// </summary>
    public void SendQuestion()
    {
        int questionId = (int)FirebaseOnlineDataManager.@get().questionId;
        string action = string.Format("{0}@{1}", "s_q", questionId);
        SendActionToAll(action);
    }

    public void SendRotateBaraban(float currentRotation, float newRotation)
    {
        // Invariant culture keeps '.' as the decimal separator, matching the InvariantCulture
        // float.Parse in DoAction whatever the device locale; otherwise 12.5 could be written as
        // 12,5.
        string action = string.Format(CultureInfo.InvariantCulture, "{0}@{1}@{2}", "r_b", currentRotation, newRotation);
        SendActionToAll(action);
    }

    public void SendSymbol(int bloknotCellIndex)
    {
        string action = string.Format("{0}@{1}", "s_s", bloknotCellIndex);
        SendActionToAll(action);
    }

    public void SendCellIndex(int answerCellIndex)
    {
        string action = string.Format("{0}@{1}", "s_ci", answerCellIndex);
        SendActionToAll(action);
    }

    public void SendSelectKeyOrSymbol(bool key)
    {
        // Booleans are sent as "1" or "0" and are read back by comparing with "1".
        string keyString = key ? "1" : "0";
        string action = string.Format("{0}@{1}", "s_k_o_s", keyString);
        SendActionToAll(action);
    }

    public void SendSelectKey(int keyIndex, bool win)
    {
        string winString = win ? "1" : "0";
        string action = string.Format("{0}@{1}@{2}", "s_k", keyIndex, winString);
        SendActionToAll(action);
    }

    public void SendSectorPrizeInit(int prizeItemId, int prizeStepMax, int prizeMoneyAmountMax)
    {
        string action = string.Format("{0}@{1}@{2}@{3}", "s_p_i", prizeItemId, prizeStepMax, prizeMoneyAmountMax);
        SendActionToAll(action);
    }

    public void SendSectorPrizeSelect(bool prize)
    {
        string prizeString = prize ? "1" : "0";
        string action = string.Format("{0}@{1}", "s_p_s", prizeString);
        SendActionToAll(action);
    }

    public void SendEnteredAnswer(string enteredAnswer)
    {
        string action = string.Format("{0}@{1}", "s_a", enteredAnswer);
        SendActionToAll(action);
    }

    public void SendNextTurnByTimeout()
    {
        // A placeholder argument keeps the message in the type@argument form, even though the
        // receiver ignores it.
        string action = string.Format("{0}@{1}", "n_t_t", "empty");
        SendActionToAll(action);
    }

    public void SendResultForTwoBoxes(bool won)
    {
        string s_won = won ? "1" : "0";
        string action = string.Format("{0}@{1}", "b_r", s_won);
        SendActionToAll(action);
    }

    public void SendLeaveGame()
    {
        // The sender's own seat index tells receivers which player to disconnect.
        string action = string.Format("{0}@{1}", "l_g", myPlayerIndex);
        SendActionToAll(action);
    }

    /// <summary>
    /// Writes the action to every other seated player's Actions list. Nothing is sent in bot games,
    /// in the super game, or before a room path exists; players marked outFromGame are skipped.
    /// </summary>
    private void SendActionToAll(string action)
    {
        if(FirebaseOnlineDataManager.@get().gameWithBots)
        {
            return;
        }

        if (FirebaseOnlineDataManager.@get().IsSuperGame())
            return;

        if (FirebaseOnlineDataManager.@get().pathToMyRoom == null)
            return;
        if (FirebaseOnlineDataManager.@get().pathToMyRoom.Length == 0)
            return;

        for (int toIndex = 0; toIndex < 3; toIndex++)
        {
            if(toIndex != myPlayerIndex && !FirebaseOnlineDataManager.@get().players[toIndex].outFromGame)
            {
                // Push adds a child under a generated key that sorts by creation time, so repeated
                // actions with the same text stay separate entries.
                db.Child(FirebaseOnlineDataManager.@get().GetServerPathToGame()).Child("player" + (toIndex + 1)).Child("Actions").Push().SetValueAsync(action);
            }
        }
    }

    /// <summary>
    /// Sends to one seat only. With prime set, the message goes to ActionsPrime, which the receiver
    /// runs at once without waiting for the lock. Sending to one's own seat is ignored.
    /// </summary>
    private void SendActionToPlayer(string action, int playerIndex, bool prime)
    {
        if(FirebaseOnlineDataManager.@get().gameWithBots)
        {
            return;
        }

        if (FirebaseOnlineDataManager.@get().IsSuperGame())
            return;

        if (FirebaseOnlineDataManager.@get().pathToMyRoom == null)
            return;
        if (FirebaseOnlineDataManager.@get().pathToMyRoom.Length == 0)
            return;


        if (playerIndex == myPlayerIndex)
        {
            return;
        }

        db.Child(FirebaseOnlineDataManager.@get().GetServerPathToGame()).Child("player" + (playerIndex + 1)).Child("Actions" + (prime ? "Prime" : "")).Push().SetValueAsync(action);
    }

    /// <summary>
    /// Subscribes to the local player's own seat node, whose Actions and ActionsPrime children hold
    /// messages pushed by other clients. StopListenActions removes this subscription.
    /// </summary>
    public void ListenActions()
    {
        if (db == null)
        {
            DEBUG.Log("FirebaseOnlineManager db==null");
            return;
        }

        DEBUG.Log("FirebaseOnlineManager pathToMyRoom"+ FirebaseOnlineDataManager.@get().pathToMyRoom);
 
        myPlayerInRoomRef = db.Child(FirebaseOnlineDataManager.@get().pathToMyRoom);
        myPlayerInRoomRef.ValueChanged += OnActionsChangedListener;
    }

    public void StopListenActions()
    {
        if (myPlayerInRoomRef == null)
        {
            return;
        }

        myPlayerInRoomRef.ValueChanged -= OnActionsChangedListener;
    }

    /// <summary>
    /// Drains incoming actions: each entry is recorded once as "key$action" and then deleted from
    /// the database so it is not delivered again. The deletion raises another change event; the
    /// already-recorded check keeps an entry that still appears in that snapshot from being queued
    /// twice.
    /// </summary>
    private void OnActionsChangedListener(object sender2, ValueChangedEventArgs value)
    {
        if (value.DatabaseError != null)
        {
            Debug.LogError(value.DatabaseError.Message);
            DEBUG.Log("OnActionsChangedListener error: "+ value.DatabaseError.Message);
            return;
        }

        if (!value.Snapshot.Exists)
            return;

        Dictionary<string, object> actionsDictionary = (Dictionary<string, object>)value.Snapshot.Child("Actions").Value;
        if (actionsDictionary != null)
        {
            int actionsCount = actionsDictionary.Keys.Count;
            if (actionsCount > 0)
            {
                string[] keys = new string[actionsCount];
                actionsDictionary.Keys.CopyTo(keys, 0);

                for (int keyIndex = 0; keyIndex < actionsCount; keyIndex++)
                {
                    string key = keys[keyIndex];
                    string tempAction = actionsDictionary[key] as string;
                    string actionId = key + "$" + tempAction;

                    if (!actionsList.Contains(actionId))
                    {
                        actionsList.Add(actionId);
                    }
                    myPlayerInRoomRef.Child("Actions").Child(key).RemoveValueAsync();
                }
            }
        }


        Dictionary<string, object> actionsDictionaryPrime = (Dictionary<string, object>)value.Snapshot.Child("ActionsPrime").Value;
        if (actionsDictionaryPrime != null)
        {
            int actionsCount = actionsDictionaryPrime.Keys.Count;
            if (actionsCount > 0)
            {
                string[] keys = new string[actionsCount];
                actionsDictionaryPrime.Keys.CopyTo(keys, 0);

                for (int keyIndex = 0; keyIndex < actionsCount; keyIndex++)
                {
                    string key = keys[keyIndex];
                    string tempAction = actionsDictionaryPrime[key] as string;

                    string actionId = key + "$" + tempAction;

                    if (!actionsPrimeList.Contains(actionId))
                    {
                        actionsPrimeList.Add(actionId);
                    }
                    myPlayerInRoomRef.Child("ActionsPrime").Child(key).RemoveValueAsync();
                }

                // Prime actions run right away, whatever the lock, and only when this event
                // brought at least one.
                DoPrimeActions();
            }
        }

        // Tries to start the next regular action; nothing happens while the previous one still
        // holds the lock.
        DoNextAction();
    }

    /// <summary>
    /// Called when the game has finished handling an action; it lets exactly one more queued action
    /// run.
    /// </summary>
    public void Unlock()
    {
        locked = false;
        DoNextAction();
    }

    /// <summary>
    /// Runs every prime action from actionPrimeIndex to the end, then moves the index past them;
    /// e.g. with 2 already run and 5 recorded, entries 2–4 run and the index becomes 5.
    /// </summary>
    private void DoPrimeActions()
    {
        int actionsPrimeSize = actionsPrimeList.Count;

        for (int i = actionPrimeIndex; i < actionsPrimeSize; i++)
        {
            string action = null;
            string actionId = null;

            string actionString = actionsPrimeList[i];

            if (actionString.Contains("$"))
            {
                string[] splittedAction = actionString.Split('$');
                actionId = splittedAction[0];
                action = splittedAction[1];
            }
            else
            {
                action = actionString;
            }

            DoAction(action);
        }

        actionPrimeIndex = actionsPrimeSize;
    }

    /// <summary>
    /// Runs at most one regular action per call and relocks before running it, so actions are
    /// handled in arrival order, one per Unlock. Example: three actions arrive while unlocked; the
    /// first runs and locks, and the other two wait for two more Unlock calls.
    /// </summary>
    private void DoNextAction()
    {
        if (locked)
        {
            return;
        }


        if (actionIndex >= actionsList.Count)
        {
            return;
        }

        locked = true;

        string action = null;
        string actionId = null;

        string actionString = actionsList[actionIndex];
        // The text before '$' is the Firebase push key and the rest is the message; entries
        // without '$' are taken whole.
        if (actionString.Contains("$"))
        {
            string[] splittedAction = actionString.Split('$');
            actionId = splittedAction[0];
            action = splittedAction[1];
        }
        else
        {
            action = actionString;
        }


        actionIndex++;

        if (action != null)
        {
            DoAction(action);
        }

    }



    /// <summary>
    /// Checks seat indexes read from messages so that they stay within the players array.
    /// </summary>
    private bool IsPlayerIndex(int index)
    {
        return index >= 0 && index < FirebaseOnlineDataManager.@get().players.Length;
    }

    /// <summary>
    /// Decodes one message by the type code before the first '@' and calls the matching game
    /// handler; unknown type codes are ignored. Numbers are read with int.Parse, which throws on a
    /// non-numeric argument.
    /// </summary>
    private void DoAction(string pAction)
    {
        string[] splitted = pAction.Split('@');
        string actionTypeString = splitted[0];

        if (actionTypeString.Equals("ping"))
        {
            int actionPingIndex = int.Parse(splitted[1]);
            // -1 marks a reply to this client's own ping; any valid seat index is a request,
            // answered with -1 to that seat.
            if (actionPingIndex == -1)
            {
                GameController.Instance.OnPingSuccess();
            }
            else if (IsPlayerIndex(actionPingIndex))
            {
                string answer = string.Format("{0}@{1}", "ping", -1);
                SendActionToPlayer(answer, actionPingIndex, true);
            }

            return;
        }

        if (actionTypeString.Equals("s_q"))
        {
            int qId = int.Parse(splitted[1]);
            FirebaseOnlineDataManager.@get().SetQuestion(qId);
            GameController.Instance.ShowQuestion();
            return;
        }

        if (actionTypeString.Equals("r_b"))
        {
            float currentRotation = float.Parse(splitted[1], CultureInfo.InvariantCulture);
            float newRotation = float.Parse(splitted[2], CultureInfo.InvariantCulture);

            GameController.Instance.ResetStepTime();
            GameController.Instance.GetBaraban().RotateBarabanOnline(currentRotation, newRotation);
            return;
        }

        if (actionTypeString.Equals("s_s"))
        {
            int bloknotCellIndex = int.Parse(splitted[1]);
            GameController.Instance.bloknot.OnlineSelectSymbol(bloknotCellIndex);
            return;
        }

        if (actionTypeString.Equals("s_ci"))
        {
            int answerCellIndex = int.Parse(splitted[1]);
            GameController.Instance.PlayerSayCellNumber(answerCellIndex);
            return;
        }

        if (actionTypeString.Equals("s_k_o_s"))
        {
            bool key = splitted[1].Equals("1");
            if (key)
            {
                GameController.Instance.StepCarKeySelectKey();
            }
            else
            {
                GameController.Instance.StepCarKeySelectSymbol();
            }
            return;
        }

        if (actionTypeString.Equals("s_k"))
        {
            int keyIndex = int.Parse(splitted[1]);
            bool win = splitted[2].Equals("1");
            GameController.Instance.GetPodnos().carKeys.OnlineChooseKey(keyIndex, win);
            return;
        }

        if (actionTypeString.Equals("l_g"))
        {
            // The message carries the leaving player's seat, and only a valid index disconnects
            // anyone.
            int playerIndex = int.Parse(splitted[1]);
            if (IsPlayerIndex(playerIndex))
            {
                GameController.Instance.DisconnectPlayer(playerIndex);
            }
            return;
        }

        if (actionTypeString.Equals("s_p_i"))
        {
            int prizeItemId = int.Parse(splitted[1]);
            int prizeStepMax = int.Parse(splitted[2]);
            int prizeMoneyAmountMax = int.Parse(splitted[3]);

            GameController.Instance.StepPrizeOnlineInit(prizeItemId, prizeStepMax, prizeMoneyAmountMax);
            return;
        }

        if (actionTypeString.Equals("s_p_s"))
        {
            bool prizeItem = splitted[1].Equals("1");

            if (prizeItem)
            {
                GameController.Instance.StepPrizePlayerChoosePrize();
            }
            else
            {
                GameController.Instance.StepPrizePlayerChooseMoney();
            }
            return;
        }
        if (actionTypeString.Equals("s_a"))
        {
            string enteredAnswer = splitted[1];
            GameController.Instance.CheckEnteredAnswer(enteredAnswer);
            return;
        }

        if (actionTypeString.Equals("n_t_t"))
        { 
            GameController.Instance.ChangeActivePlayereByTimeout();
            return;
        }


        if (actionTypeString.Equals("b_r"))
        {
            bool boxResult = splitted[1].Equals("1");
            GameController.Instance.GetPodnos().OpenBoxOnline(boxResult);
            return;
        }
    }
}
