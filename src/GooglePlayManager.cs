/*
 * Wraps Google Play Games sign-in, achievements, leaderboards, saved games and real-time rooms,
 * plus a Firebase account and database, behind one lazily created singleton. Sign-in runs as a
 * chain. Play Games authentication leads to a Firebase email sign-in, which creates the user on a
 * "no user" error. That leads to InitFirebase, then LoadSettings, then LoadFromFirebase, and only
 * then is the callback stored by SignIn invoked. Real-time traffic is UTF-8 text of the form
 * action#param or action#param#token; tokened messages are acknowledged, deduplicated by the
 * receiver, and kept for resending until acknowledged. Incoming actions run one at a time: each
 * locks the manager, later ones queue, and Unlock runs the next. Every Send method routes to
 * FirebaseOnlineManager when IsFOnlineMode() is true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Unity.Editor;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.Multiplayer;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;
using Object = System.Object;


/// <summary>
/// Implements RealTimeMultiplayerListener so the room callbacks below land on this singleton, which
/// is passed as the listener to CreateQuickGame, CreateWithInvitationScreen and AcceptInvitation.
/// </summary>
public class GooglePlayManager : RealTimeMultiplayerListener
{
	/// <summary>
	/// Result callback for sign-in and cloud loads. The Firebase stage of sign-in passes true even
	/// when the database could not be reached, so true means "Play Games authentication succeeded",
	/// not "data loaded".
	/// </summary>
	public delegate void OnActionSuccess(bool success);

	/// <summary>
	/// Compared with the server's "version" setting in IsNewVersionExist, and used as that
	/// setting's default when the key is missing.
	/// </summary>
	public long versionBuild = 29;
	
	/// <summary>
	/// One incoming real-time action held in the queue while the manager is locked; senderId is the
	/// participant id, or "self" for locally injected actions.
	/// </summary>
	private struct Action
	{
		public string action, param, senderId;
		
		public Action(string action, string param, string senderId)
		{
			this.action = action;
			this.param = param;
			this.senderId = senderId;
		}
	}
	
	/// <summary>
	/// Only instance; created on first get(), since the constructor is private and this class is
	/// not a Unity component.
	/// </summary>
	private static GooglePlayManager _instance;
	/// <summary>
	/// Guards Init so the Play Games configuration and activation happen once per process.
	/// </summary>
	private bool inited;
	
	/// <summary>
	/// Count of consecutive failed Play Games authentications, restored from and written to
	/// PlayerPrefs so it survives restarts; a success resets it to 0.
	/// </summary>
	public int autoSignInAttempts;
	/// <summary>
	/// Single pending sign-in callback. A second SignIn before the first completes replaces it, so
	/// only the latest caller is notified.
	/// </summary>
	private OnActionSuccess onSignInActionSuccess;

	/// <summary>
	/// Return codes of GetConnectionType: 0 none, 1 mobile data, 2 local network.
	/// </summary>
	public static int CONNECTION_CARRIER = 1;
	public static int CONNECTION_WIFI = 2;
	public static int CONNECTION_NONE = 0;

	
	private GooglePlayManager()
	{
	}
	
	/// <summary>
	/// Lazily creates the singleton on first call; every later call returns the same object, so all
	/// fields below are process-wide state.
	/// </summary>
	public static GooglePlayManager get()
	{
		if ( _instance == null )
		{
			_instance = new GooglePlayManager();
		}
		return _instance;
	}
	public static GooglePlayManager Instance() { return get(); }
	
	/// <summary>
	/// Must run before any PlayGamesPlatform.Instance use in this class; later calls return
	/// immediately because of the inited flag.
	/// </summary>
	public void Init()
	{
		if ( inited )
		{
			return;
		}
		inited = true;
		
		// Restores the failure counter before any SignIn can increment it.
		autoSignInAttempts = PlayerPrefs.GetInt("autoSignInAttempts", 0);
		
		// Saved games must be enabled here for loadFromCloud and saveToCloud to work. The
		// invitation delegate routes incoming room invitations to OnInvitationReceived.
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
			.EnableSavedGames()
			.WithInvitationDelegate(OnInvitationReceived)
			.Build();
		
		// The configuration has to be installed before Activate makes Play Games the Social
		// platform used by ReportScore and the UI calls below.
		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.Activate();
	}

	/// <summary>
	/// Maps Unity's reachability to the constants above, for example ReachableViaLocalAreaNetwork
	/// gives 2 and NotReachable gives 0.
	/// </summary>
	public int GetConnectionType()
	{
		switch ( Application.internetReachability )
		{
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				return CONNECTION_WIFI;
			
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				return CONNECTION_CARRIER;
			
			default:
				return CONNECTION_NONE;
		}
	}

	/// <summary>
	/// True for either carrier or local network; this only reflects reachability, not a working
	/// connection.
	/// </summary>
	public bool IsInternetConnectionPossible()
	{
		return Application.internetReachability != NetworkReachability.NotReachable;
	}
		
	/// <summary>
	/// Starts Play Games authentication. On success the stored callback is passed down the Firebase
	/// chain and fired later from SignInToFirebase or LoadFromFirebase. On failure it fires here
	/// with false and is cleared.
	/// </summary>
	public void SignIn(OnActionSuccess onActionSucces = null)
	{
		onSignInActionSuccess = onActionSucces;
		
		PlayGamesPlatform.Instance.Authenticate(( success ) =>
		{
			if ( success )
			{
				autoSignInAttempts = 0;
				// The callback is deliberately not invoked here; the Firebase stages invoke it
				// once settings and player data have been loaded or skipped.
				SignInToFirebase();
			}
			else
			{
				// For example, three failed attempts in a row leave the persisted value at 3 until
				// the next success.
				autoSignInAttempts++;

				if ( onSignInActionSuccess != null )
				{
					onSignInActionSuccess( success );
					// Cleared so a later failure does not notify the same caller twice.
					onSignInActionSuccess = null;
				}
			}

			// Written on both paths so the reset to 0 after a success is persisted too.
			PlayerPrefs.SetInt( "autoSignInAttempts", autoSignInAttempts );
			PlayerPrefs.Save();
		});
	}

	/// <summary>
	/// Only signs out of Play Games; the Firebase session and database references set in
	/// InitFirebase stay as they are.
	/// </summary>
	public void SignOut()
	{
		if ( IsSignedIn() )
		{
			PlayGamesPlatform.Instance.SignOut();
		}
	}
	
	public bool IsSignedIn()
	{
		bool b = PlayGamesPlatform.Instance.IsAuthenticated();
		return  b;
	}
	
	/// <summary>
	/// Returns an empty string rather than calling GetUserId when not authenticated.
	/// </summary>
	public String getGoogleId()
	{
		if ( !IsSignedIn() )
		{
			return String.Empty;
		}
		return PlayGamesPlatform.Instance.GetUserId();
	}
	
	/// <summary>
	/// When signed out, optionally signs in and retries once. The retry passes false so a second
	/// failure cannot start another sign-in loop; a failed sign-in shows nothing.
	/// </summary>
	public void showAchievements(bool needSignIn = true)
	{
		if ( !IsSignedIn() )
		{
			if ( needSignIn )
			{
				SignIn( ( success ) =>
				{
					if ( success )
					{
						showAchievements( false );
					}
				});
			}
			return;
		}
		
		Social.ShowAchievementsUI();
	}
	
	/// <summary>
	/// Same sign-in-then-retry pattern as showAchievements, for the leaderboard list.
	/// </summary>
	public void showLeaderboards(bool needSignIn = true)
	{
		if ( !IsSignedIn() )
		{
			if ( needSignIn )
			{
				SignIn( ( success ) =>
				{
					if ( success )
					{
						showLeaderboards( false );
					}
				});
			}
			return;
		}
		
		Social.ShowLeaderboardUI();
	}
	
	/// <summary>
	/// Reports a score to one of three leaderboards chosen by the offline category. Nothing is sent
	/// when signed out, and the report result is ignored.
	/// </summary>
	public void SentPointsToHighscore(int points)
	{
		if ( !IsSignedIn() )
		{
			return;
		}

		// Category 1 and 2 pick their own board; 0 and any other value fall through to the first
		// id.
		int category = (int) UserDataManager.get().category;
		string id = "CgkIh5u95r8WEAIQBg";

		if ( category == 1 )
		{
			id = "CgkIh5u95r8WEAIQCA";
		}
		else if ( category == 2 )
		{
			id = "CgkIh5u95r8WEAIQCQ";
		}
		
		Social.ReportScore(points, id, ( success ) =>
		                                        {}
		);
	}
	
	/// <summary>
	/// Same as SentPointsToHighscore, but the category comes from OnlineManager and the three
	/// boards are separate ones.
	/// </summary>
	public void SentPointsToHighscoreOnline(int points)
	{
		if ( !IsSignedIn() )
		{
			return;
		}

		int category = (int) OnlineManager.get().category;
		string id = "CgkIh5u95r8WEAIQFA";

		if ( category == 1 )
		{
			id = "CgkIh5u95r8WEAIQFQ";
		}
		else if ( category == 2 )
		{
			id = "CgkIh5u95r8WEAIQFg";
		}

		Social.ReportScore(points, id, (success) =>
		                                        {}
		);
	}
	
	public void updateWinHighscore()
	{
	}
	
	public void sentMoneysWinToHighscore()
	{
	}
	
	/// <summary>
	/// Each Achiev method below unlocks one achievement by reporting 100 percent progress, does
	/// nothing when signed out, and ignores the result.
	/// </summary>
	public void AchievStart()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQAQ", 100.0d, ( success ) => {});
	}
	
	public void AchievStartOnline()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQFw", 100.0d, ( success ) => {});
	}
	
	/// <summary>
	/// The online-mode check picks a different achievement id for the same event; any other mode
	/// uses the first id.
	/// </summary>
	public void AchievFinalist()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		
		string id = "CgkIh5u95r8WEAIQBw";
		if ( UserDataManager.get().IsOnlineMode() )
		{
			id = "CgkIh5u95r8WEAIQGA";
		}
		
		PlayGamesPlatform.Instance.ReportProgress(id, 100.0d, ( success ) => {});
	}
	
	public void AchievWinner()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		
		string id = "CgkIh5u95r8WEAIQAg";
		if ( UserDataManager.get().IsOnlineMode() )
		{
			id = "CgkIh5u95r8WEAIQGQ";
		}
		
		PlayGamesPlatform.Instance.ReportProgress(id, 100.0d, ( success ) => {});
	}
	
	public void AchievTwoBoxes()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQAw", 100.0d, ( success ) => {});
	}
	
	public void AchievSectorPrize()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQBA", 100.0d, ( success ) => {});
	}
	
	public void AchievSectorBankrot()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQDw", 100.0d, ( success ) => {});
	}
	
	public void AchievSectorKey()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQEA", 100.0d, ( success ) => {});
	}
	
	public void AchievAutomobile()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQBQ", 100.0d, ( success ) => {});
	}
	
	public void AchievAutomobileOnline()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQGg", 100.0d, ( success ) => {});
	}
	
	/// <summary>
	/// A round win unlocks one achievement and advances four incremental ones by 1, using separate
	/// id sets for single and online mode. Any other mode reports nothing.
	/// </summary>
	public void AchievRoundWin()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		
		if ( UserDataManager.get().IsSingleMode() )
		{
			PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQCg", 100.0d, ( success ) => {});
			// The four increments share the same step, so they advance together on every win and
			// differ only in the totals defined in Play Games.
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQCw", 1, ( success ) => {});
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQDA", 1, ( success ) => {});
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQDQ", 1, ( success ) => {});
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQDg", 1, ( success ) => {});
		}
		else
		if ( UserDataManager.get().IsOnlineMode() )
		{
			PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQGw", 100.0d, ( success ) => {});
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQHA", 1, ( success ) => {});
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQHQ", 1, ( success ) => {});
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQHg", 1, ( success ) => {});
			PlayGamesPlatform.Instance.IncrementAchievement("CgkIh5u95r8WEAIQHw", 1, ( success ) => {});
		}
		
	}
	
	public void AchievBuyFurniture()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQEw", 100.0d, ( success ) => {});
	}
	
	/// <summary>
	/// Every installed prize unlocks the first achievement; the listed prize ids additionally
	/// unlock one of two more. Any other id unlocks only the first.
	/// </summary>
	public void InstallPrize( int prizeId )
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQEg", 100.0d, ( success ) => {});
		
		if ( prizeId == 2005 || prizeId == 504 ||  prizeId == 503 || prizeId == 502 )
		{
			PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQIA", 100.0d, ( success ) => {});
		}
		else if ( prizeId == 2006 )
		{
			PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQIQ", 100.0d, ( success ) => {});
		}
	}
	
	public void SellPrize()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQEQ", 100.0d, ( success ) => {});
	}
	
	public void AchievSleep()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQIg", 100.0d, ( success ) => {});
	}
	
	public void AchievPostScreenVK()
	{
		if ( !IsSignedIn() )
		{
			return;
		}
		PlayGamesPlatform.Instance.ReportProgress("CgkIh5u95r8WEAIQIw", 100.0d, ( success ) => {});
	}
	
	/// <summary>
	/// Name of the single saved-game slot shared by loadFromCloud and saveToCloud.
	/// </summary>
	private const string CLOUD_FILENAME = "LEEHWLLOR7102";
	private bool saving;
	/// <summary>
	/// Single pending cloud-load callback, cleared after it fires once.
	/// </summary>
	private OnActionSuccess onCloudActionSuccess;
	
	/// <summary>
	/// Opens the saved game and reads its bytes into OnSavedGameDataRead, which reports through
	/// onActionSuccess. When signed out it returns without calling onActionSuccess at all.
	/// </summary>
	public void loadFromCloud(OnActionSuccess onActionSuccess = null)
	{
		if ( !IsSignedIn() )
		{
			return;
		}

		saving = false;
		// Reset so the first conflict of this open is resolved by choosing metadata; see
		// OnConflictCallback.
		conflictTryResolveCount = 0;
		onCloudActionSuccess = onActionSuccess;
		
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
		// Manual resolution routes any server/local mismatch to OnConflictCallback; the true
		// argument asks the client to prefetch both versions' data for that callback.
		savedGame.OpenWithManualConflictResolution(CLOUD_FILENAME, 
		                                           DataSource.ReadCacheOrNetwork, 
		                                           true, 
		                                           OnConflictCallback, 
		                                           (status, gameMetadata) =>
		                                           {
			                                           if (status == SavedGameRequestStatus.Success)
			                                           {
				                                           PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(gameMetadata,
				                                                                                               OnSavedGameDataRead);
			                                           }
			                                           else
			                                           {
				                                           // An open failure only logs; onCloudActionSuccess is
				                                           // left pending and is not invoked.
				                                           Debug.LogError("OnSavedGameLoaded ERROR = " + status);
			                                           }
		                                           });
	}
	
	/// <summary>
	/// Completion for every ReadBinaryData in this class, both after a normal open and after the
	/// second stage of conflict handling.
	/// </summary>
	private void OnSavedGameDataRead( SavedGameRequestStatus status, byte[] data )
	{
		if (status == SavedGameRequestStatus.Success)
		{
			if (data == null)
			{
				// Returning here skips the callback below, so a successful read with null data
				// leaves onCloudActionSuccess set.
				return;
			}
			
			string s = Encoding.Default.GetString(data);
			if (!s.Equals(String.Empty))
			{
				try
				{
				}
				catch (Exception ex)
				{
					Debug.LogError("Can't loadFromSave! ex="+ex.Message);
				}
			}
			
		}
		else
		{
			Debug.LogError("OnSavedGameDataRead ERROR = " + status);
		}

		// Fires once with the read status and is cleared, so a later read has no callback unless
		// loadFromCloud sets a new one.
		if ( onCloudActionSuccess != null )
		{
			onCloudActionSuccess( status == SavedGameRequestStatus.Success );
			onCloudActionSuccess = null;
		}
	}
	
	/// <summary>
	/// Counts conflict callbacks since the last loadFromCloud or saveToCloud; 0 means the next
	/// conflict is resolved by choosing metadata.
	/// </summary>
	private int conflictTryResolveCount;
	
	/// <summary>
	/// Resolves a saved-game conflict by TotalTimePlayed. The first conflict after an open chooses
	/// the version with more played time. Any further conflict stops resolving and reads that
	/// version's data directly into OnSavedGameDataRead.
	/// </summary>
	private void OnConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData,
	                                ISavedGameMetadata unmerged, byte[] unmergedData)
	{
		TimeSpan originalPlayed = original.TotalTimePlayed;
		TimeSpan unmergedPlayed = unmerged.TotalTimePlayed;
		
		if ( conflictTryResolveCount < 1 )
		{
			conflictTryResolveCount++;
			
			// Equal times pick unmerged, because only a strictly greater original wins.
			if ( originalPlayed > unmergedPlayed )
			{
				resolver.ChooseMetadata(original);
			}
			else
			{
				resolver.ChooseMetadata(unmerged);
			}
		}
		else
		{
			// read best data
			if ( originalPlayed > unmergedPlayed )
			{
				// This read completes through OnSavedGameDataRead even when saveToCloud started
				// the open, so a pending load callback can fire from a save.
				PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(original,
				                                                    OnSavedGameDataRead);
			}
			else
			{
				PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(unmerged,
				                                                    OnSavedGameDataRead);
			}
		}
	}
	
	/// <summary>
	/// Opens the slot, then commits new data with a played time derived from progress counters.
	/// OnConflictCallback can then prefer the more advanced save. Requires a signed-in user; an
	/// open failure is silently dropped.
	/// </summary>
	public void saveToCloud()
	{
		if ( !IsSignedIn() )
		{
			return;
		}

		saving = true;
		conflictTryResolveCount = 0;
		
		ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
		savedGame.OpenWithManualConflictResolution(CLOUD_FILENAME, 
		                                           DataSource.ReadCacheOrNetwork, 
		                                           true, 
		                                           OnConflictCallback, 
		                                           (status, gameMetadata) =>
		                                           {
			                                           if ( status != SavedGameRequestStatus.Success )
			                                           {
				                                           return;
			                                           }
			                                           UserStatistics userStatistics = UserDataManager.get().userStatistics;
			                                           // Progress score: for example, 10 games plus 500
			                                           // money won plus 3 inventory items gives 513.
			                                           int moneys = (int) userStatistics.gamesPlayed + (int) userStatistics.moneyWon + InventoryStorage.Instance.GetInventoryCount();
			                                           // The score is stored as ticks, so 513 becomes a
			                                           // TimeSpan of 513 ticks. Higher progress then means
			                                           // more "time played" when conflicts are compared.
			                                           TimeSpan played = new TimeSpan(moneys);
			                                           
			                                           SavedGameMetadataUpdate metaData = new SavedGameMetadataUpdate.Builder()
				                                                                              .WithUpdatedPlayedTime(played)
				                                                                              .Build();
			                                           
			                                           string s = string.Empty;
			                                           byte[] data = Encoding.UTF8.GetBytes(s);

			                                           // The metadata passed in must be the one just
			                                           // returned by the open; the result goes to
			                                           // OnSavedGameWritten.
			                                           savedGame.CommitUpdate(gameMetadata, metaData, data, OnSavedGameWritten);
		                                           });

	}

	private void OnSavedGameLoaded( SavedGameRequestStatus status, ISavedGameMetadata game )
	{
		if ( status == SavedGameRequestStatus.Success )
		{
			PlayGamesPlatform.Instance.SavedGame.ReadBinaryData(game, OnSavedGameDataRead);
		}
		else
		{
			Debug.LogError("OnSavedGameLoaded ERROR = " + status);
		}
	}

	/// <summary>
	/// Only failures are visible, as a log line; success has no effect.
	/// </summary>
	private void OnSavedGameWritten( SavedGameRequestStatus status, ISavedGameMetadata game )
	{
		if ( status == SavedGameRequestStatus.Success )
		{
		}
		else
		{
			Debug.LogError("OnSavedGameWritten ERROR = " + status);
		}
	}
	
	/////////////////// FIREBASE ////////////////////
	
	private string firebaseUserId = String.Empty;

	/// <summary>
	/// Second sign-in stage: signs into Firebase with credentials derived from the Play Games user
	/// id, or from id when given. Canceled or non-"no user" failures still report true, so the game
	/// proceeds without database data.
	/// </summary>
	public void SignInToFirebase(string id = null)
	{
		// With no network the Firebase stage is skipped and the SignIn caller gets true; the
		// callback is not cleared on this path.
		if ( !IsInternetConnectionPossible() )
		{
			if ( onSignInActionSuccess != null )
			{
				onSignInActionSuccess( true );
			}
			return;
		}
		
		if ( id == null )
		{
			// The Play Games local user id is the default account key; passing id lets a caller
			// sign into a specific account.
			id = PlayGamesPlatform.Instance.localUser.id;
		}
		
		// The email and password are both deterministic functions of the id, so the same Play
		// Games user always maps to the same Firebase account.
		string email = id + "@gmail.com";
		string password = string.Empty;

		// The password is the id reversed character by character, for example "123" gives "321".
		for ( int i = id.Length - 1; i >= 0; i-- )
		{
			password += id[ i ];
		}
		
		FirebaseAuth auth = FirebaseAuth.DefaultInstance;
		auth.SignInWithEmailAndPasswordAsync( email, password ).ContinueWithOnMainThread(task =>
		{
			// the service sign-in stands without the database, as with no network above
			if ( task.IsCanceled )
			{
				if ( onSignInActionSuccess != null )
				{
					onSignInActionSuccess( true );
				}
				return;
			}
			if ( task.IsFaulted )
			{
				// Only an error whose text contains "no user" creates the account; the created
				// account then goes through InitFirebase like a normal sign-in.
				bool noUser = task.Exception.ToString().IndexOf( "no user" ) > -1;
				if ( noUser )
				{
					CreateFirebaseUser( email, password );
				}
				else if ( onSignInActionSuccess != null )
				{
					onSignInActionSuccess( true );
				}
				return;
			}

			FirebaseUser newUser = task.Result; // User sucessfully logged

			// Continues the chain with the Firebase uid, which becomes the database key under
			// users and cheaters.
			InitFirebase( newUser.UserId );
		});
	}
	
	/// <summary>
	/// Creates the Firebase account and, on success, continues to InitFirebase. On cancel or error
	/// it only logs, so the SignIn callback is never invoked on those paths.
	/// </summary>
	private void CreateFirebaseUser( String email, String password )
	{
		FirebaseAuth auth = FirebaseAuth.DefaultInstance;
		auth.CreateUserWithEmailAndPasswordAsync( email, password ).ContinueWithOnMainThread(task =>
		{
			if ( task.IsCanceled )
			{
				Debug.LogError(
					"CreateFirebaseUser was canceled.");
				return;
			}
			if ( task.IsFaulted )
			{
				Debug.LogError(
					"CreateFirebaseUser encountered an error: " + task.Exception);
				return;
			}

			FirebaseUser newUser = task.Result; // User sucessfully created

			InitFirebase( newUser.UserId );
		});
	}
	
	/// <summary>
	/// Binds all database references for this uid and rebuilds FirebaseOnlineManager on the live
	/// root. It then starts LoadSettings, which in turn runs LoadFromFirebase. The db and
	/// myPlayerRef fields are non-null only after this runs, which the Save methods check.
	/// </summary>
	public void InitFirebase( String firebaseUserId )
	{
		this.firebaseUserId = firebaseUserId;
		// The editor database address has to be set before RootReference is read on the next line.
		FirebaseApp.DefaultInstance.SetEditorDatabaseUrl("https://game-project.example/");

		db = FirebaseDatabase.DefaultInstance.RootReference;
		// Per-user data lives at users/uid; the Save and Load methods below read and write its
		// children.
		myPlayerRef = db.Child( "users" ).Child( firebaseUserId );
		settingsRef = db.Child( "settings" );
		cheatersRef = db.Child("cheaters").Child( firebaseUserId );
		roomsRef = db.Child("rooms");

		// FOM() may hand back a placeholder manager with no database; its playersInit is carried
		// over so data set before sign-in survives the replacement.
		FOPlayersInit playersInit = FOM().playersInit;
		firebaseOnlineManager = new FirebaseOnlineManager(db);
		firebaseOnlineManager.playersInit = playersInit;
		
		UserDataManager.get();
		
		LoadSettings();
	}
	
	private Firebase.Database.DatabaseReference db;
	private Firebase.Database.DatabaseReference myPlayerRef;
	private Firebase.Database.DatabaseReference settingsRef;
	private Firebase.Database.DatabaseReference cheatersRef;
	private Firebase.Database.DatabaseReference roomsRef;
	private FirebaseOnlineManager firebaseOnlineManager;

	/// <summary>
	/// With simpleCrypt the uid gets a fixed three-letter prefix; otherwise the raw uid is
	/// returned, which is empty before InitFirebase.
	/// </summary>
	public String GetFirebaseUserId(bool simpleCrypt = false)
	{
		if ( simpleCrypt )
		{
			string crypted = "IkP" + firebaseUserId;
			return crypted;
		}
		return firebaseUserId;
	}

	/// <summary>
	/// True when the server version stored by LoadSettings is above versionBuild, for example 30
	/// against 29.
	/// </summary>
	public bool IsNewVersionExist()
	{
		int versionCurrent = (int) AppodealManager.Instance.versionServer;
		return versionCurrent > versionBuild;
	}

	public void LogEvent( string eventName, string status )
	{
	}
	
	/// <summary>
	/// Reads the settings node and copies each known key into AppodealManager.Instance. Every key
	/// defaults to the current local value, so a missing key changes nothing. SaveSettings runs
	/// once, only if some value differed.
	/// </summary>
	private void LoadSettings()
	{
		if ( settingsRef == null )
		{
			return;
		}
		
		settingsRef.GetValueAsync().ContinueWithOnMainThread(task => 
		{
	        // A faulted read skips the settings but still falls through to LoadFromFirebase below.
	        if (task.IsFaulted) 
			{}
			else if (task.IsCompleted) 
			{
				try
				{
					bool needSave = false;
					DataSnapshot snapshot = task.Result;

					int versionCurrent = (int) AppodealManager.Instance.versionServer;
					// Defaults to versionBuild, so a missing key sets the stored server version to
					// the build's own number.
					long versionServer = GetLong( snapshot, "version", versionBuild );
					if ( versionCurrent != versionServer )
					{
						AppodealManager.Instance.versionServer = (int) versionServer;
						needSave = true;	
					}
			        
					bool showAdCurrent = AppodealManager.Instance.showAd;
					bool showAdServer = GetBool(snapshot, "showAd", showAdCurrent);
					if ( showAdCurrent != showAdServer )
					{
						AppodealManager.Instance.showAd = showAdServer;
						needSave = true;
					}
			        
					int rewardMoneyCurrent = AppodealManager.Instance.rewardVideoMoneyAmount;
					int rewardMoneyServer = (int) GetLong(snapshot, "rewardVideoMoneyAmount", rewardMoneyCurrent);
					if ( rewardMoneyCurrent != rewardMoneyServer )
					{
						AppodealManager.Instance.rewardVideoMoneyAmount = rewardMoneyServer;
						needSave = true;
					}
					
					bool adbuddizShowCurrent = AppodealManager.Instance.showAdbuddiz;
					bool adbuddizShowServer = GetBool(snapshot, "showAdbuddiz", adbuddizShowCurrent);
					if ( adbuddizShowCurrent != adbuddizShowServer )
					{
						AppodealManager.Instance.showAdbuddiz = adbuddizShowServer;
						needSave = true;
					}
					
					bool adbuddizInterCurrent = AppodealManager.Instance.showAdbuddizInterstitial;
					bool adbuddizInterServer = GetBool(snapshot, "showAdbuddizInterstitial", adbuddizInterCurrent);
					if ( adbuddizInterCurrent != adbuddizInterServer )
					{
						AppodealManager.Instance.showAdbuddizInterstitial = adbuddizInterServer;
						needSave = true;
					}
					
					bool adbuddizVideoCurrent = AppodealManager.Instance.showAdbuddizRewardVideoOnPause;
					bool adbuddizVideoServer = GetBool(snapshot, "showAdbuddizRewardVideoOnPause", adbuddizVideoCurrent);
					if ( adbuddizVideoCurrent != adbuddizVideoServer )
					{
						AppodealManager.Instance.showAdbuddizRewardVideoOnPause = adbuddizVideoServer;
						needSave = true;
					}
					
					bool techCurrent = AppodealManager.Instance.techWorks;
					bool techServer = GetBool(snapshot, "techWorks", techCurrent);
					if ( techCurrent != techServer )
					{
						AppodealManager.Instance.techWorks = techServer;
						needSave = true;
					}
					
					bool techFOCurrent = AppodealManager.Instance.techWorksFO;
					bool techFOServer = GetBool(snapshot, "techWorksFO", techFOCurrent);
					if ( techFOCurrent != techFOServer )
					{
						AppodealManager.Instance.techWorksFO = techFOServer;
						needSave = true;
					}
					
					int secondsWaitForBotsCurrent = AppodealManager.Instance.secondsWaitForBots;
					long secondsWaitForBotsServer = GetLong(snapshot, "secondsWaitForBots", secondsWaitForBotsCurrent);
					if ( secondsWaitForBotsCurrent != secondsWaitForBotsServer )
					{
						AppodealManager.Instance.secondsWaitForBots = (int) secondsWaitForBotsServer;
						needSave = true;
					}
			        
					bool halloweenCurrent = (bool) AppodealManager.Instance.helloween;
					// The server key is "helloween2018" while the local field is helloween; both
					// names must stay as they are for the mapping to hold.
					bool halloweenServer = GetBool(snapshot, "helloween2018", halloweenCurrent);
					if ( halloweenCurrent != halloweenServer )
					{
						AppodealManager.Instance.helloween = halloweenServer;
						needSave = true;
					}
			        
					int helloweenPrizeBoxCountCurrent = (int) AppodealManager.Instance.helloweenPrizeBoxCount;
					int helloweenPrizeBoxCountServer = (int) GetLong(snapshot, "helloweenPrizeBoxCount", helloweenPrizeBoxCountCurrent);
					if ( helloweenPrizeBoxCountCurrent != helloweenPrizeBoxCountServer )
					{
						AppodealManager.Instance.helloweenPrizeBoxCount = helloweenPrizeBoxCountServer;
						needSave = true;
					}

					bool newYearCurrent = (bool) AppodealManager.Instance.newYear;
					bool newYearServer = GetBool( snapshot, "newYear", newYearCurrent );
					if ( newYearCurrent != newYearServer )
					{
						AppodealManager.Instance.newYear = newYearServer;
						needSave = true;
					}
					
					bool newYearMusicCurrent = (bool) AppodealManager.Instance.newYearMusic;
					bool newYearMusicServer = GetBool( snapshot, "newYearMusic", newYearMusicCurrent );
					if ( newYearMusicCurrent != newYearMusicServer )
					{
						AppodealManager.Instance.newYearMusic = newYearMusicServer;
						needSave = true;
					}
					
					bool newYearSnowCurrent = (bool) AppodealManager.Instance.newYearSnow;
					bool newYearSnowServer = GetBool( snapshot, "newYearSnow", newYearSnowCurrent );
					if ( newYearSnowCurrent != newYearSnowServer )
					{
						AppodealManager.Instance.newYearSnow = newYearSnowServer;
						needSave = true;
					}
					
					bool february23Current = (bool) AppodealManager.Instance.february23;
					bool february23Server = GetBool( snapshot, "february23", february23Current );
					if ( february23Current != february23Server )
					{
						AppodealManager.Instance.february23 = february23Server;
						needSave = true;
					}
					
					int adsRewardWaitMinutesCurr = AppodealManager.Instance.adsRewardWaitMinutes;
					int adsRewardWaitMinutesServ = (int) GetLong(snapshot, "adsRewardWaitMinutes", adsRewardWaitMinutesCurr);
					if ( adsRewardWaitMinutesCurr != adsRewardWaitMinutesServ )
					{
						AppodealManager.Instance.adsRewardWaitMinutes = adsRewardWaitMinutesServ;
						needSave = true;
					}
					
					int adsRewardAmountCurr = AppodealManager.Instance.adsRewardAmount;
					int adsRewardAmountServ = (int) GetLong(snapshot, "adsRewardAmount", adsRewardAmountCurr);
					if ( adsRewardAmountCurr != adsRewardAmountServ )
					{
						AppodealManager.Instance.adsRewardAmount = adsRewardAmountServ;
						needSave = true;
					}
					
					// One save for all changed fields rather than one per field.
					if ( needSave )
					{
						AppodealManager.Instance.SaveSettings();
					}
				}
				catch ( System.Exception )
				{
				}
			}
			else {}

			// Runs after settings whatever the outcome, so the sign-in chain always reaches
			// LoadFromFirebase once settingsRef exists.
			LoadFromFirebase();
		});
	}

	/// <summary>
	/// Returns the child only when it is stored as a boolean; strings such as "true" or numbers
	/// fall back to defaultValue.
	/// </summary>
	private bool GetBool( DataSnapshot snapshot, string key, bool defaultValue = false )
	{
		bool result = defaultValue;
		if ( snapshot.HasChild( key ) )
		{
			object o = snapshot.Child( key ).Value;
			if ( o is Boolean )
			{
				result = (bool) snapshot.Child( key ).Value;
			}
			else
			{
			}
		}
		return result;
	}
	
	/// <summary>
	/// Returns the child only when it is a string, otherwise defaultValue; the Load code passes
	/// null so callers can test for absence.
	/// </summary>
	private string GetString( DataSnapshot snapshot, string key, string defaultValue = null )
	{
		string result = defaultValue;
		if ( snapshot.HasChild( key ) )
		{
			object o = snapshot.Child( key ).Value;
			if ( o is string )
			{
				result = snapshot.Child( key ).Value as string;
			}
			else
			{
			}
		}
		return result;
	}
	
	/// <summary>
	/// Accepts integers, which the database returns as long, and numeric strings. Doubles and other
	/// types give defaultValue.
	/// </summary>
	private long GetLong( DataSnapshot snapshot, string key, long defaultValue = 0 )
	{
		long result = defaultValue;
		if ( snapshot.HasChild( key ) )
		{
			object o = snapshot.Child( key ).Value;
			if ( o is long )
			{
				result = (long) o;
			}
			else if ( o is string )
			{
				string s = o as string;
				// On a string that does not parse, TryParse writes 0 into result, so for example
				// "abc" yields 0 rather than defaultValue.
				if ( !Int64.TryParse( s, out result ) )
				{
				}
			}
			else
			{
			}
		}
		return result;
	}

	/// <summary>
	/// Merges the cloud copy of the player's profile, money, inventory, answered questions and
	/// avatar elements into local storage. Each block compares a stored timestamp so the newer side
	/// wins. It ends the sign-in chain by invoking the SignIn callback with true, even after a
	/// fault or exception.
	/// </summary>
	private void LoadFromFirebase()
	{
		if ( myPlayerRef == null )
		{
			return;
		}

		myPlayerRef.GetValueAsync().ContinueWithOnMainThread(task => 
		                                         {
			                                         try
				                                         {
			        if (task.IsFaulted) 
					{}
					else if (task.IsCompleted) 
					{
						DataSnapshot snapshot = task.Result;

						string name = GetString(snapshot, "name", null);
						string avatar = GetString(snapshot, "avatar", null);
						// Name and avatar are applied only together; if either is missing both
						// local values stay.
						if ( name != null && avatar != null )
						{
							UserDataManager.get().myPlayer.name = name;
							UserDataManager.get().myPlayer.avatar = avatar;
							UserDataManager.get().SaveMyPlayer( false );
						}

						if ( snapshot.HasChild( "money_balance" ) && snapshot.HasChild( "money_balance_time" ) )
						{
							long moneyBalanceCloud = GetLong( snapshot, "money_balance", 0 );
							long timeCloud = GetLong( snapshot, "money_balance_time", 0 );
							long timeLocal = UserDataManager.get().moneyBalanceTime;
							// Cloud wins only with a strictly newer timestamp; equal times keep
							// the local balance.
							if ( timeCloud > timeLocal )
							{
								UserDataManager.get().moneyBalance = (int) moneyBalanceCloud;
								UserDataManager.get().SaveMoneyBalance();
							}
							else if ( moneyBalanceCloud != UserDataManager.get().moneyBalance )
							{
								// When the local copy is as new or newer but the values differ,
								// the local balance is saved again instead of taking the cloud
								// value.
								UserDataManager.get().SaveMoneyBalance();
							}
						}
						
						// Inventory and both prize lists share inventory_time, so they are merged
						// together or not at all.
						if ( snapshot.HasChild( "inventory_time" ) )
						{
							long timeCloud = GetLong( snapshot, "inventory_time", 0 );
							long timeLocal = InventoryStorage.Instance.inventoryTime;
							if ( timeCloud > timeLocal )
							{
								string inventoryCloud = GetString( snapshot, "inventory", null );
								string prizesNotInstalledCloud = GetString( snapshot, "prizes_not_installed", null );
								string prizesInstalledCloud = GetString( snapshot, "prizes_installed", null );
								
								// Prize lists are merged only when the inventory itself is present
								// in the cloud.
								if ( inventoryCloud != null )
								{
									InventoryStorage.Instance.MergeInventory( inventoryCloud );
									
									if ( prizesNotInstalledCloud != null )
									{
										InventoryStorage.Instance.MergePrizesNotInstalled( prizesNotInstalledCloud );
									}
									if ( prizesInstalledCloud != null )
									{
										InventoryStorage.Instance.MergePrizesInstalled( prizesInstalledCloud );
									}
								}
							}
						}
						
						long timeLocalQ = QuestionsStorage.Instance.questionsWasUpdateTime;
						long timeCloudQ = GetLong( snapshot, "questions_was_time", 0 );
						// A missing questions_was_time reads as 0, so cloud question data is taken
						// only if the local time is below a stored cloud time.
						if ( timeCloudQ > timeLocalQ )
						{
							// One key per category, questions_was0 to questions_was2, matching the
							// suffix written by SaveFirebaseQuestionsWas.
							for ( int category = 0; category < 3; category++ )
							{
								string questionsWasCloud = GetString( snapshot, "questions_was" + category, null );
								if ( questionsWasCloud != null )
								{
									QuestionsStorage.Instance.MergeQuestionsWas( questionsWasCloud, category );
								}
							}
						}
						
						// Avatar elements carry no timestamp and are merged whenever present.
						string avatarElementsCloud = GetString( snapshot, "avatar_elements", null );
						if ( avatarElementsCloud != null )
						{
							InventoryStorage.Instance.MergeAvatarElements( avatarElementsCloud );
						}
					}
					else {}
				}
				catch ( System.Exception )
				{
				}
				
				// Fires with true after every outcome, and is not cleared here.
				if ( onSignInActionSuccess != null )
				{
					onSignInActionSuccess( true );
				}
			});
	}
	
	/// <summary>
	/// Writes only the non-null fields; null skips a field rather than deleting it. Like the other
	/// Save methods, it does nothing before InitFirebase has set db and myPlayerRef.
	/// </summary>
	public void SaveFirebaseUserData( string name, string avatar )
	{
		if ( db == null )
		{
			return;
		}
		if ( name != null )
		{
			myPlayerRef.Child( "name" ).SetValueAsync( name );
		}
		if ( avatar != null )
		{
			myPlayerRef.Child( "avatar" ).SetValueAsync( avatar );
		}
	}
	
	/// <summary>
	/// Writes the balance together with its timestamp, which LoadFromFirebase compares to decide
	/// whether the cloud value wins on another device.
	/// </summary>
	public void SaveFirebaseMoneyBalance()
	{
		if ( db == null )
		{
			return;
		}
		int balance = UserDataManager.get().moneyBalance;
		myPlayerRef.Child( "money_balance" ).SetValueAsync( balance );

		long time = UserDataManager.get().moneyBalanceTime;
		myPlayerRef.Child( "money_balance_time" ).SetValueAsync( time );
	}
	
	/// <summary>
	/// The inventory is written with inventory_time so the merge logic in LoadFromFirebase sees it
	/// as newer.
	/// </summary>
	public void SaveFirebaseInventory()
	{
		if ( db == null )
		{
			return;
		}
		string inventory = InventoryStorage.Instance.inventory;
		myPlayerRef.Child( "inventory" ).SetValueAsync( inventory );
		
		long time = InventoryStorage.Instance.inventoryTime;
		myPlayerRef.Child( "inventory_time" ).SetValueAsync( time );
	}
	
	public void SaveFirebasePrizesInstalled()
	{
		if ( db == null )
		{
			return;
		}
		string prizesInstalled = InventoryStorage.Instance.prizesInstalled;
		myPlayerRef.Child( "prizes_installed" ).SetValueAsync( prizesInstalled );
		
		// Prize writes also bump the shared inventory_time, so a later load treats the whole
		// inventory group as updated.
		long time = InventoryStorage.Instance.inventoryTime;
		myPlayerRef.Child( "inventory_time" ).SetValueAsync( time );
	}
	
	public void SaveFirebasePrizesNotInstalled()
	{
		if ( db == null )
		{
			return;
		}
		string prizesNotInstalled = InventoryStorage.Instance.notInstalledPrizes;
		myPlayerRef.Child( "prizes_not_installed" ).SetValueAsync( prizesNotInstalled );
		
		long time = InventoryStorage.Instance.inventoryTime;
		myPlayerRef.Child( "inventory_time" ).SetValueAsync( time );
	}
	
	/// <summary>
	/// Writes only the current category's list, keyed questions_was plus the category number, for
	/// example questions_was1. The shared time covers all three lists.
	/// </summary>
	public void SaveFirebaseQuestionsWas()
	{
		if ( db == null )
		{
			return;
		}
		int category = (int) UserDataManager.get().category;
		string questionsWas = QuestionsStorage.Instance.questionsWas;
		myPlayerRef.Child( "questions_was" + category ).SetValueAsync( questionsWas );
		
		long time = QuestionsStorage.Instance.questionsWasUpdateTime;
		myPlayerRef.Child( "questions_was_time" ).SetValueAsync( time );
	}
	
	/// <summary>
	/// No timestamp is written for avatar elements; LoadFromFirebase merges them on every load.
	/// </summary>
	public void SaveFirebaseAvatarElements()
	{
		if ( db == null )
		{
			return;
		}
		string avatarElements = InventoryStorage.Instance.avatarElements;
		myPlayerRef.Child("avatar_elements").SetValueAsync( avatarElements );
	}
	
	
	/// <summary>
	/// Stores points and history under cheaters/uid with keys suffixed by the Cheat() value, for
	/// example points3 and history3. A value above 5 writes nothing.
	/// </summary>
	public void SaveFirebaseCheaterPoints( int points )
	{
		if ( db == null )
		{
			return;
		}
		int cheat = UserDataManager.get().userStatistics.Cheat();
		if ( cheat > 5 )
		{
			return;
		}

		cheatersRef.Child("points"+cheat).SetValueAsync(points);
		cheatersRef.Child("history"+cheat).SetValueAsync(UserDataManager.get().GetHistoryPoints());
	}
	
	
	////////////////// REAL TIME ONLINE /////////////////
	
	
	public void CreateOnlineGame(uint gameCategory, bool needSignIn = true, TweenCallback onCreateOnlineGameFailed = null)
	{
		// A non-null failure callback replaces any stored one; null leaves the previous one in
		// place, so the sign-in retry below keeps it.
		if ( onCreateOnlineGameFailed != null )
		{
			this.onCreateOnlineGameFailed = onCreateOnlineGameFailed;
		}

		// Used as the match variant, so players are only auto-matched with others who chose the
		// same category.
		onlineGameCategory = gameCategory;
		// auto-match criteria: two random automatch opponents.
		uint minOpponents = 2;
		// Exactly two opponents, so a quick game always starts with three players.
		uint maxOpponents = 2;

		// Rooms are only requested on Android; elsewhere the call returns without notifying
		// anyone.
		if ( Application.platform == RuntimePlatform.Android )
		{

			if ( !IsSignedIn() )
			{
				if ( needSignIn )
				{
					SignIn( (success) =>
					                          {
						                          if ( success )
						                          {
							                          // The retry passes false so a second failure cannot
							                          // trigger another sign-in.
							                          CreateOnlineGame( gameCategory, false );
						                          }
						                          else
						                          {
							                          if ( this.onCreateOnlineGameFailed != null )
							                          {
								                          this.onCreateOnlineGameFailed();
								                          this.onCreateOnlineGameFailed = null;
							                          }
						                          }
					                          });
				}
			}
			else
			{
				PlayGamesPlatform.Instance.RealTime.CreateQuickGame(minOpponents, maxOpponents, gameCategory, this);
			}
			
		}
	}
	
	/// <summary>
	/// Opens the Play Games invitation screen for a two-player room. Unlike CreateOnlineGame it has
	/// no platform check and no failure callback, and a failed sign-in does nothing.
	/// </summary>
	public void CreateOnlineGameWithFriend(uint gameCategory, bool needSignIn = true)
	{
		onlineGameCategory = gameCategory;
		// auto-match criteria to invite one random automatch opponent.
		uint minOpponents = 1;
		uint maxOpponents = 1;
		
		if ( !IsSignedIn() )
		{
			if ( needSignIn )
			{
				SignIn( (success) =>
				        {
					        if ( success )
					        {
						        CreateOnlineGameWithFriend( gameCategory, false );
					        }
				        });
			}
		}
		else
		{
			PlayGamesPlatform.Instance.RealTime.CreateWithInvitationScreen(minOpponents, maxOpponents, gameCategory, this);
		}
	}
	
	
	////////////////// REAL TIME INVITATIONS /////////////////
	
	public void CheckInvitations()
	{
		if ( !IsSignedIn() )
		{
			return;
		}

		PlayGamesPlatform.Instance.RealTime.GetAllInvitations(( invitations ) => {
			foreach ( Invitation ss in invitations )
			{}
		});
	}
	
	
	/// <summary>
	/// Invitation delegate registered in Init. Inside the online scene, and whenever
	/// UserDataManager.get() returns an object, it goes to AskForInvitation. Only when that call
	/// returns null is the invitation kept in inboxInvitation.
	/// </summary>
	public void OnInvitationReceived(Invitation invitation, bool shouldAutoAccept)
	{
		if ( SceneManager.GetActiveScene().name.Equals( "OnlineMode" ) )
		{
			AskForInvitation(invitation);
			return;
		}
		
		if ( UserDataManager.get() == null )
		{
			inboxInvitation = invitation;
		}
		else
		{
			AskForInvitation(invitation);
		}
	}

	public void AskForInvitation(Invitation invitation)
	{
		// The suffix is empty when the inviter or its display name is missing.
		string inviterName = invitation.Inviter != null && invitation.Inviter.DisplayName != null ? " от " + invitation.Inviter.DisplayName : String.Empty;

		string title = String.Empty;
		int category = invitation.Variant;
		
		if ( SceneManager.GetActiveScene().name.Equals( "GameScene" ) )
		{
		}
		else
			if ( SceneManager.GetActiveScene().name.Equals( "OnlineMode" ) )
		{
		}
		
	}

	
	/// <summary>
	/// Outside the online scene this only stores the invitation and loads that scene without
	/// accepting. Inside it, the room is joined with this object as listener and the stored
	/// invitation is cleared.
	/// </summary>
	public void AcceptInvitation(Invitation invitation)
	{
		if ( AudioManager.get != null )
		{
			AudioManager.get.StopMusic();
		}

		int category = invitation.Variant;
		// The invitation's variant is the category the inviter chose in CreateOnlineGameWithFriend
		// or CreateOnlineGame.
		onlineGameCategory = (uint) category;
		
		if ( !SceneManager.GetActiveScene().name.Equals( "OnlineMode" ) )
		{
			inboxInvitation = invitation;
			SceneManager.LoadScene("OnlineMode");
			return;
		}

		PlayGamesPlatform.Instance.RealTime.AcceptInvitation(invitation.InvitationId, this);
		inboxInvitation = null;
	}

	/// <summary>
	/// Declining also clears inboxInvitation, even if it held a different invitation.
	/// </summary>
	public void DeclineInvitation(Invitation invitation)
	{
		PlayGamesPlatform.Instance.RealTime.DeclineInvitation(invitation.InvitationId);
		inboxInvitation = null;
	}

	/// <summary>
	/// Shows the waiting room on every progress update; exceptions from showing it repeatedly are
	/// swallowed.
	/// </summary>
	public void OnRoomSetupProgress(float percent)
	{
		try
		{
			PlayGamesPlatform.Instance.RealTime.ShowWaitingRoomUI();
		}
		catch ( System.Exception )
		{
		}
	}

	/// <summary>
	/// Ignored in the menu. In a game it shows a toast and the disconnect window only when
	/// OnlineManager is in its disconnect state.
	/// </summary>
	public void OnLeftRoom()
	{
		if ( SceneManager.GetActiveScene().name.Equals( "MenuScene" ) )
		{
			return;
		}
		
		if ( UserDataManager.get().IsOnlineMode(true) )
		{
			if (OnlineManager.get().IsStateDisconnect())
			{
				UserDataManager.get().ShowToast("Вы покинули онлайн игру.", true);
				GameController.Instance.ShowDisconnectInfoWindow(false);
			}
		}
	}

	/// <summary>
	/// Always shows a toast. In the menu, while a room is still forming, it reports failure to the
	/// CreateOnlineGame caller once and leaves the room.
	/// </summary>
	public void OnParticipantLeft(Participant participant)
	{
		UserDataManager.get().ShowToast(String.Format("{0} покинул игру.", participant.DisplayName), true);
		
		if ( SceneManager.GetActiveScene().name.Equals( "MenuScene" ) )
		{
			if ( onCreateOnlineGameFailed != null )
			{
				onCreateOnlineGameFailed();
				onCreateOnlineGameFailed = null;
			}
			LeaveRoom();
			return;
		}
	}

	public void OnPeersConnected(string[] participantIds)
	{
	}

	/// <summary>
	/// Rechecks every player still in the game against the currently connected participants, not
	/// just the ids passed in. Each player whose participantId is absent is reported to
	/// GameController by index. The players array must hold non-null entries.
	/// </summary>
	public void OnPeersDisconnected(string[] participantIds)
	{
		List<Participant> participants = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
		
		PlayerData[] players = OnlineManager.get().players;
		for ( int i = 0; i < players.Length; i++ )
		{
			PlayerData playerData = players[ i ];
			if ( playerData.outFromGame )
			{
				continue;
			}
			
			bool connected = false;
			foreach ( Participant participant in participants )
			{
				if ( participant.ParticipantId.Equals( playerData.participantId ) )
				{
					connected = true;
					break;
				}
			}
			
			if ( !connected )
			{
				GameController.Instance.OnPlayerDisconnected( i );
			}
		}
	}
	
	/// <summary>
	/// Android only, matching CreateOnlineGame; elsewhere there is no room to leave.
	/// </summary>
	public void LeaveRoom()
	{
		if ( Application.platform != RuntimePlatform.Android )
		{
			return;
		}
		
		if ( PlayGamesPlatform.Instance.RealTime != null )
		{
			PlayGamesPlatform.Instance.RealTime.LeaveRoom();
		}
	}
	
	/// <summary>
	/// False off Android or when signed out, before RealTime is queried.
	/// </summary>
	public bool IsRoomConnected()
	{
		if ( Application.platform != RuntimePlatform.Android )
		{
			return false;
		}
		
		if ( !IsSignedIn() )
		{
			return false;
		}

		return PlayGamesPlatform.Instance.RealTime.IsRoomConnected();
	}

	/// <summary>
	/// Resends every message still waiting for an acknowledgement and returns whether any were
	/// pending. Callers can repeat it until it returns false.
	/// </summary>
	public bool CheckTokens()
	{
		foreach ( TweenCallback callback in tokens.Values )
		{
			callback();
		}

		return tokens.Count > 0;
	}
	
	public void ClearAllTokens()
	{
		tokens.Clear();
	}

	/// <summary>
	/// Entry point once Play Games forms the room. It clears all per-room messaging state and
	/// resets OnlineManager, then either reports failure or fills OnlineManager.players from the
	/// connected participants. It then picks the host and loads the game scene.
	/// </summary>
	public void OnRoomConnected( bool success )
	{
		// Resetting the lock, counter, queue and tokens first keeps messages from a previous room
		// from leaking into this one.
		locked = false;
		actionNumber = 0;
		actions.Clear();
		tokens.Clear();
		
		OnlineManager.get().Reset( false );
		
		if ( !success )
		{
			// Failure is reported to the creator only in the menu; the room is left in every
			// failure case.
			if ( SceneManager.GetActiveScene().name.Equals( "MenuScene" ) )
			{
				if ( onCreateOnlineGameFailed != null )
				{
					onCreateOnlineGameFailed();
					onCreateOnlineGameFailed = null;
				}
			}
			
			PlayGamesPlatform.Instance.RealTime.LeaveRoom();
			return;
		}
		
		UserDataManager.get().gameMode = UserDataManager.GameMode.ONLINE;
		
		// Locks immediately unless a saved game exists, so early messages are queued until the
		// game code calls Unlock.
		if ( !OnlineManager.get().IsHaveSavedGame() )
		{
			Lock();
		}

		actionNumber = 0;
		OnlineManager.get().playersInited = 0;
		
		Participant self = PlayGamesPlatform.Instance.RealTime.GetSelf();

		int minHash = Int32.MinValue;
		string hostId = null;

		int i = 0;
		List<Participant> connectedParticipants = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
		foreach ( Participant participant in connectedParticipants )
		{
			bool me = participant.ParticipantId.Equals( self.ParticipantId );

			int hash = participant.ParticipantId.GetHashCode();
				
			// The host is the participant whose id sorts last by ordinal comparison. For example,
			// among "p_1" and "p_2" it is "p_2". Every device computes the same host from the same
			// id list.
			if ( hostId == null || string.CompareOrdinal( participant.ParticipantId, hostId ) > 0 )
			{
				minHash = hash;
				hostId = participant.ParticipantId;
			}

			// Players are indexed in the order GetConnectedParticipants returns; the players array
			// must have at least as many slots as participants.
			OnlineManager.get().players[ i ] = new PlayerData(participant.DisplayName, 0, me);
			OnlineManager.get().players[ i ].participantId = participant.ParticipantId;
			
			if ( me )
			{
				// The local player keeps the Play Games display name when IsNameBad rejects the
				// stored name.
				if ( !OnlineManager.get().IsNameBad( UserDataManager.get().myPlayer.name ) )
				{
					OnlineManager.get().players[ i ].name = UserDataManager.get().myPlayer.name;
				}
				
				OnlineManager.get().players[ i ].avatar = UserDataManager.get().myPlayer.avatar;
				OnlineManager.get().players[ i ].points = OnlineManager.get().myPlayerPoints;
			}
			
			i++;
		}

		// Only one device sees its own id equal to hostId, so exactly one becomes host.
		OnlineManager.get().isHost = hostId.Equals( PlayGamesPlatform.Instance.RealTime.GetSelf().ParticipantId );
		
		SceneManager.LoadScene("GameScene");
		
		return;
	}
	
	/// <summary>
	/// Broadcasts name@avatar@uid@points with a token. The parser in DoAction splits on '@' and the
	/// transport splits on '#', so these fields must not contain either character.
	/// </summary>
	public void SendPlayerInfo(bool test = false)
	{
		if ( !UserDataManager.get().IsOnlineMode( true ) )
		{
			return;
		}
		
		randomNumber = test ? 43 : UnityEngine.Random.Range( 0, 10000 );
		
		string playerInfo = UserDataManager.get().myPlayer.name;
		playerInfo = playerInfo + "@" + UserDataManager.get().myPlayer.avatar;
		playerInfo = playerInfo + "@" + get().GetFirebaseUserId();
		playerInfo = playerInfo + "@" + OnlineManager.get().myPlayerPoints;
		
		SendMessageToAll( ACTION_PLAYER_INFO, playerInfo );
	}
	
	/// <summary>
	/// Sends an untokened "ping#i" to player i's participant; the receiver answers with "ping#-1",
	/// which is not answered again.
	/// </summary>
	public void SendPing(int i)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendPing( i );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode( true ) )
		{
			return;
		}
		
		SendMessage( "ping#" + i, OnlineManager.get().players[ i ].participantId );
	}
	
	/// <summary>
	/// Each Send method from here on follows one pattern: route to FirebaseOnlineManager when
	/// IsFOnlineMode() is true, do nothing outside online mode, otherwise broadcast a tokened
	/// action whose parameter DoAction parses on the other side.
	/// </summary>
	public void SendQuestion()
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			firebaseOnlineManager.SendQuestion();
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Empty + OnlineManager.get().questionId;
		SendMessageToAll( ACTION_SEND_QUESTION, param );
	}
	
	public void SendRotateBaraban(float currentRotation, float newRotation)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			// In Firebase online mode the rotation is sent only while the data manager's state
			// value is below 12.
			if ( (int) FirebaseOnlineDataManager.get().state < 12 )
			{
				FOM().SendRotateBaraban( currentRotation, newRotation );
			}
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Format( CultureInfo.InvariantCulture, "{0}@{1}", currentRotation, newRotation );
		SendMessageToAll( ACTION_ROTATE_BARABAN, param );
	}
	
	public void SendSymbol(int bloknotCellIndex)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendSymbol( bloknotCellIndex );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Format( "{0}", bloknotCellIndex );
		SendMessageToAll( ACTION_SAY_SYMBOL, param );
	}
	
	public void SendCellIndex(int answerCellIndex)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendCellIndex( answerCellIndex );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Format( "{0}", answerCellIndex );
		SendMessageToAll( ACTION_SAY_CELL_INDEX, param );
	}
	
	public void SendSelectKeyOrSymbol(bool key)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendSelectKeyOrSymbol( key );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		// Booleans travel as "1" or "0", and the receiver treats anything other than "1" as false.
		string param = String.Format( "{0}", key ? "1" : "0" );
		SendMessageToAll( ACTION_SELECT_KEY_OR_SYMBOL, param );
	}
	
	public void SendSelectKey(int keyIndex, bool win)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendSelectKey( keyIndex, win );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Format( "{0}@{1}", keyIndex, win ? "1" : "0" );
		SendMessageToAll( ACTION_SELECT_KEY, param );
	}
	
	public void SendSectorPrizeInit(int prizeItemId, int prizeStepMax, int prizeMoneyAmountMax)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendSectorPrizeInit( prizeItemId, prizeStepMax, prizeMoneyAmountMax );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Format( "{0}@{1}@{2}", prizeItemId, prizeStepMax, prizeMoneyAmountMax );
		SendMessageToAll( ACTION_SECTOR_PRIZE_INIT, param );
	}
	
	public void SendSectorPrizeSelect(bool prize)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendSectorPrizeSelect( prize );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Format( "{0}", prize ? "1" : "0" );
		SendMessageToAll( ACTION_SECTOR_PRIZE_SELECT, param );
	}
	
	public void SendEnteredAnswer(string enteredAnswer)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendEnteredAnswer( enteredAnswer );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		SendMessageToAll( ACTION_SAY_ANSWER, enteredAnswer );
	}
	
	public void SendNextTurnByTimeout()
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendNextTurnByTimeout();
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		// Carries the literal "empty" because every message needs a parameter after '#' for the
		// receiver to index parts[1].
		SendMessageToAll( ACTION_NEXT_TURN_BY_TIMEOUT, "empty" );
	}
	
	public void SendResultForTwoBoxes(bool won)
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().SendResultForTwoBoxes( won );
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode() )
		{
			return;
		}
		
		string param = String.Format( "{0}", won ? "1" : "0" );
		SendMessageToAll( ACTION_2BOX_RESULT, param );
	}
	
	/// <summary>
	/// Wire format is action#param, plus #token for tokened broadcasts; the trailing comments show
	/// each action's parameter layout.
	/// </summary>
	public const string ACTION_MESSAGE_RECIEVED = "m_r"; // m_r#${token}
	public const string ACTION_PLAYER_INFO = "p_i"; // p_i#${myPlayerInfo}
	public const string ACTION_SEND_QUESTION = "s_q"; // s_q#${questionId}
	public const string ACTION_ROTATE_BARABAN = "r_b"; // r_b#${currentRotation}@${newRotation}
	public const string ACTION_SAY_SYMBOL = "s_s";  //  s_s#${bloknotCellIndex}
	public const string ACTION_SAY_ANSWER = "s_a";  //  s_a#${enteredAnswer}
	
	public const string ACTION_SAY_CELL_INDEX = "s_ci"; // s_ci#${answerCellIndex}
	
	public const string ACTION_SELECT_KEY_OR_SYMBOL = "s_k_o_s"; // s_k_o_s#1 (key) | s_k_o_s#0 (symbol)
	public const string ACTION_SELECT_KEY = "s_k"; // s_k#${keyIndex}@${win}
	/// <summary>
	/// Handled by DoAction; no method here sends it.
	/// </summary>
	public const string ACTION_LEAVE_GAME = "l_g"; // l_g#${0-3} // playerIndex
	
	public const string ACTION_SECTOR_PRIZE_INIT = "s_p_i"; // s_p_i#
	public const string ACTION_SECTOR_PRIZE_SELECT = "s_p_s"; // s_p_s#
	
	public const string ACTION_NEXT_TURN_BY_TIMEOUT = "n_t_t"; // n_t_t#empty
	
	public const string ACTION_2BOX_RESULT = "b_r";
	
	/// <summary>
	/// Ping messages skip the lock and queue and are answered at once in OnRealTimeMessageReceived.
	/// </summary>
	public const string ACTION_PING = "ping";
	
	private int randomNumber;
	/// <summary>
	/// Per-room counter that makes broadcast tokens unique; reset in OnRoomConnected.
	/// </summary>
	private int actionNumber;
	
	/// <summary>
	/// Resend callbacks keyed by token plus recipient id; removed on acknowledgement and replayed
	/// by CheckTokens.
	/// </summary>
	private Dictionary<string, TweenCallback> tokens = new Dictionary<string, TweenCallback>();
	private Dictionary<string, TweenCallback> messageCallbacks = new Dictionary<string, TweenCallback>();
	/// <summary>
	/// Any received message kills this tween, so a pending ping-timeout action is cancelled by
	/// traffic from any participant.
	/// </summary>
	public Tween onPingFail;
	
	/// <summary>
	/// FIFO of actions received while locked or while earlier ones are still waiting; Unlock takes
	/// them from the front.
	/// </summary>
	private List<Action> actions = new List<Action>();
	
	/// <summary>
	/// Tokens already processed, keyed token$sender, so resent copies are acknowledged again but
	/// not executed twice. Entries are never removed here.
	/// </summary>
	private List<string> tokensRecieved = new List<string>();

	/// <summary>
	/// Decodes one incoming message. It acknowledges and deduplicates tokened messages, handles
	/// pings and acknowledgements directly, and passes everything else to the ordered action queue.
	/// </summary>
	public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data)
	{
		string s = Encoding.UTF8.GetString(data);
		string[] parts = s.Split('#');
		string action = parts[ 0 ];
		// Every message must contain at least one '#', since parts[1] is read unconditionally.
		string param = parts[ 1 ];
		if ( parts.Length == 3 )
		{
			// message with token
			string token = parts[ 2 ];
			// The acknowledgement is sent before the duplicate check, so a duplicate caused by a
			// lost acknowledgement still stops the sender resending.
			SendMessageToParticipant(ACTION_MESSAGE_RECIEVED, token, senderId);
			string localTokenName = token + "$" + senderId;
			if ( tokensRecieved.Contains( localTokenName ) )
			{
				return;
			}
			else
			{
				tokensRecieved.Add( localTokenName );
			}
		}
		
		onPingFail?.Kill();
		onPingFail = null;
		
		if ( action.Equals( ACTION_PING ) )
		{
			if ( !param.Equals( "-1" ) )
			{
				// Only a request is answered; the "-1" reply ends the exchange so two devices do
				// not ping each other forever.
				SendMessage( "ping#-1", senderId );
			}
			return;
		}
		
		if ( action.Equals( ACTION_MESSAGE_RECIEVED ) )
		{
			string token = param;

			// The key is token plus sender id, matching the key SendMessageToAll built with the
			// recipient's id, for example "s_q3" plus the sender id.
			string localTokenName = token + senderId;
			tokens.Remove( localTokenName );
			return;
		}
		
		OnMessageRecieved( action, param, senderId );
	}
	
	/// <summary>
	/// Keeps actions in arrival order: a new action is queued not only while locked but also while
	/// earlier ones wait, so it cannot overtake them.
	/// </summary>
	public void OnMessageRecieved( string action, string param, string senderId = "self" )
	{
		if ( locked || actions.Count > 0 )
		{
			actions.Add(new Action(action, param, senderId));
			return;
		}
		
		DoAction( action, param, senderId );
	}
	
	/// <summary>
	/// Runs one action by its code and locks first for each recognised action, so following
	/// messages queue until Unlock. Malformed numeric parameters throw from int.Parse. Unknown
	/// codes do nothing and leave the manager unlocked.
	/// </summary>
	private void DoAction( string action, string param, string senderId )
	{
		if ( action.Equals( ACTION_PLAYER_INFO ) )
		{
			string[] playerData = param.Split('@');
			string name = playerData[ 0 ];
			string avatar = playerData[ 1 ];
			string firebaseId = playerData[ 2 ];
			string points = playerData[ 3 ];
			
			Lock();
			
			// When InitPlayer reports the player set is ready, GameController initialises players
			// while still locked. Otherwise the lock is released at once so the next queued action
			// can run.
			if ( OnlineManager.get().InitPlayer( senderId, avatar, name, points ) )
			{
				GameController.Instance.PlayersInit();
			}
			else
			{
				Unlock();
			}
			
			return;
		}
		
		if ( action.Equals( ACTION_SEND_QUESTION ) )
		{
			Lock();
			
			int questionId = int.Parse( param );
			
			OnlineManager.get().SetQuestion( questionId );
			GameController.Instance.ShowQuestion();
			
			return;
		}
		
		if ( action.Equals( ACTION_ROTATE_BARABAN ) )
		{
			Lock();
			
			string[] rotationData = param.Split('@');
			// Parsed with the invariant culture to match the sender's formatting.
			float currentRotation = float.Parse(rotationData[ 0 ], CultureInfo.InvariantCulture);
			float newRotation = float.Parse(rotationData[ 1 ], CultureInfo.InvariantCulture);

			GameController.Instance.ResetStepTime();
			GameController.Instance.GetBaraban().RotateBarabanOnline(currentRotation, newRotation);
			
			return;
		}
		
		if ( action.Equals( ACTION_SAY_SYMBOL ) )
		{
			Lock();
			
			int bloknotCellIndex = int.Parse( param );
			
			GameController.Instance.bloknot.OnlineSelectSymbol(bloknotCellIndex);
			return;
		}
		
		if ( action.Equals( ACTION_SAY_CELL_INDEX ) )
		{
			Lock();
			
			int answerCellIndex = int.Parse( param );
			
			GameController.Instance.PlayerSayCellNumber(answerCellIndex);
			return;
		}
		
		if ( action.Equals( ACTION_SELECT_KEY_OR_SYMBOL ) )
		{
			Lock();
			
			bool key = param.Equals("1");
			
			if ( key )
			{
				GameController.Instance.StepCarKeySelectKey();
			}
			else
			{
				GameController.Instance.StepCarKeySelectSymbol();
			}
			
			return;
		}
		
		if ( action.Equals( ACTION_SELECT_KEY ) )
		{
			Lock();
			
			string[] keyData = param.Split('@');
			int keyIndex = int.Parse(keyData[ 0 ]);
			bool win = keyData[ 1 ].Equals("1");
			
			GameController.Instance.GetPodnos().carKeys.OnlineChooseKey(keyIndex, win);
			
			return;
		}
		
		if ( action.Equals( ACTION_LEAVE_GAME ) )
		{
			Lock();
			
			int playerIndex = int.Parse( param );
			GameController.Instance.DisconnectPlayer(playerIndex);
			
			return;
		}
		
		if ( action.Equals( ACTION_SECTOR_PRIZE_INIT ) )
		{
			Lock();
			
			string[] prizeData = param.Split('@');
			int prizeItemId = int.Parse(prizeData[ 0 ]);
			int prizeStepMax = int.Parse(prizeData[ 1 ]);
			int prizeMoneyAmountMax = int.Parse(prizeData[ 2 ]);
			
			GameController.Instance.StepPrizeOnlineInit(prizeItemId, prizeStepMax, prizeMoneyAmountMax);
			
			return;
		}
		
		if ( action.Equals( ACTION_SECTOR_PRIZE_SELECT ) )
		{
			Lock();
			
			bool prize = param.Equals("1");
			
			if ( prize )
			{
				GameController.Instance.StepPrizePlayerChoosePrize();
			}
			else
			{
				GameController.Instance.StepPrizePlayerChooseMoney();
			}
			
			return;
		}
		
		if ( action.Equals( ACTION_SAY_ANSWER ) )
		{
			Lock();
			
			string enteredAnswer = param;

			GameController.Instance.CheckEnteredAnswer(enteredAnswer);
			
			return;
		}
		
		if ( action.Equals( ACTION_NEXT_TURN_BY_TIMEOUT ) )
		{
			Lock();

			GameController.Instance.ChangeActivePlayereByTimeout();
			
			return;
		}

		if ( action.Equals( ACTION_2BOX_RESULT ) )
		{
			Lock();

			bool won = param.Equals("1");
			GameController.Instance.GetPodnos().OpenBoxOnline(won);
			return;
		}
	}

	
	
	/// <summary>
	/// While true, incoming actions are queued instead of run; set by Lock, cleared by Unlock and
	/// OnRoomConnected.
	/// </summary>
	private bool locked;
	
	/// <summary>
	/// Has no effect outside online mode, so offline play never queues actions.
	/// </summary>
	public void Lock()
	{
		if ( !UserDataManager.get().IsOnlineMode( true ) )
		{
			return;
		}
		locked = true;
	}

	/// <summary>
	/// Releases the lock and runs at most one queued action. That action normally locks again, so
	/// the queue drains one step per Unlock. In Firebase online mode the call goes to
	/// FirebaseOnlineManager instead.
	/// </summary>
	public void Unlock()
	{
		if ( UserDataManager.get().IsFOnlineMode() )
		{
			FOM().Unlock();
			return;
		}
		
		if ( !UserDataManager.get().IsOnlineMode( true ) )
		{
			return;
		}
		locked = false;
		
		if ( actions.Count == 0 )
		{
			return;
		}
		
		Action action = actions[ 0 ];
		actions.RemoveAt(0);
		
		DoAction(action.action, action.param, action.senderId);
	}
	
	/// <summary>
	/// Untokened send to one participant, used for acknowledgements.
	/// </summary>
	public void SendMessageToParticipant( string action, String param, String participantId )
	{
		string message = action + "#" + param;
		
		SendMessage(message, participantId);
	}
	
	/// <summary>
	/// Sends action#param to every connected participant except self, reliably. With a token, each
	/// recipient also gets a resend entry in tokens until its acknowledgement arrives. The callback
	/// parameter is not used by the shown body.
	/// </summary>
	public void SendMessageToAll(string action, String param = "no_params", bool withToken = true, TweenCallback callback = null)
	{
		string message = action + "#" + param;

		string token = String.Empty;
		if ( withToken )
		{
			actionNumber++;
			// For example, the third tokened send of "s_q" with question 17 yields token "s_q3"
			// and the message "s_q#17#s_q3".
			token = action + actionNumber;
			message = message + "#" + token;
		}
		
		Participant self = PlayGamesPlatform.Instance.RealTime.GetSelf();
		
		List<Participant> connectedParticipants = PlayGamesPlatform.Instance.RealTime.GetConnectedParticipants();
		foreach ( Participant p in connectedParticipants )
		{
			// Self is skipped because the sending device applies its own action locally.
			if ( p.ParticipantId.Equals( self.ParticipantId ) )
			{
				continue;
			}
			
			// The closure captures this recipient and the final message text, so a later resend
			// repeats exactly the same bytes to the same participant.
			TweenCallback sendTask = () =>
			{
				SendMessage(message, p.ParticipantId);
			};
			
			if ( withToken )
			{
				string localTokenName = token + p.ParticipantId;
				// A stale entry with the same key is replaced rather than causing Add to throw.
				if ( tokens.ContainsKey( localTokenName ) )
				{
					tokens.Remove( localTokenName );
				}
				tokens.Add( localTokenName, sendTask );
			}
			
			// The first send happens at once; CheckTokens can replay it until acknowledged.
			sendTask();
		}
	}

	/// <summary>
	/// Every message goes out on the reliable channel.
	/// </summary>
	private void SendMessage(string message, string participantId )
	{
		byte[] data = Encoding.UTF8.GetBytes(message);
		PlayGamesPlatform.Instance.RealTime.SendMessage(true, participantId, data);
	}

	/// <summary>
	/// Waits for the Firebase database before loading rooms. If db is not ready it starts a sign-in
	/// and calls itself again after 4 seconds, ignoring time scale, until InitFirebase has run.
	/// </summary>
	public void InitFirebaseOnlinePlayers( UnityAction onRoomUpdate )
	{
		if ( db == null )
		{
			SignIn( (success) =>
			{
			});
			
			DOVirtual.DelayedCall( 4f, () =>
			{
				InitFirebaseOnlinePlayers( onRoomUpdate );
			},
			true);
			return;
		}
		
		firebaseOnlineManager.LoadRooms( onRoomUpdate );
	}

	/// <summary>
	/// Lazily creates a manager without a database when none exists yet, so callers never get null;
	/// InitFirebase later replaces it with one bound to the live root.
	/// </summary>
	public FirebaseOnlineManager FOM()
	{
		if ( firebaseOnlineManager == null )
		{
			firebaseOnlineManager = new FirebaseOnlineManager(null);
		}
		return firebaseOnlineManager;
	}
	
	/// <summary>
	/// Category of the last room request or accepted invitation.
	/// </summary>
	private uint onlineGameCategory;
	
	/// <summary>
	/// Failure callback for CreateOnlineGame, invoked at most once and then cleared by
	/// OnRoomConnected, OnParticipantLeft or the sign-in failure path.
	/// </summary>
	private TweenCallback onCreateOnlineGameFailed;
	
	/// <summary>
	/// Invitation waiting to be handled after the online scene loads; set by OnInvitationReceived
	/// or AcceptInvitation, and cleared on accept or decline.
	/// </summary>
	public Invitation inboxInvitation;
}
