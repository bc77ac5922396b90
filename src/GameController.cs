/*
 * Runs one game scene of a turn-based word-guessing show as a MonoBehaviour singleton. Start
 * gathers the scene components, then the game moves through a chain of Step methods, and most of
 * them set Storage.state, have the leader speak and carry on in the speech callback. Storage is
 * picked in Awake for the single, MP, OnlineManager or Firebase mode, and it holds the players,
 * the active seat, the series, the question and the prize data that every step shares. A local
 * turn waits for a UI component (bloknot, tablo, baraban, podnos, a points panel) to call a public
 * method here, a bot turn goes to ControllerAI or a random pick, and a remote online turn only
 * calls Unlock and waits. Update drives the online turn timers, the ping checks and the back key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameController : MonoBehaviour
{
	// Singleton instance.
	public static GameController Instance { get; private set; }

	/// <summary>
	/// Единое хранилище данных для онлайн и оффлайн режимов
	/// </summary>
	public BaseUserDataManager Storage;

	private LeaderController leaderController;
	private Tablo tablo;
	/// <summary>
	/// The seat index runs 0 to 2 and matches the players array. Start links
	/// pointsPanel[i].playerController to players[i], and later code indexes both with
	/// Storage.activePlayer.
	/// </summary>
	private PointsPanel[] pointsPanel;
	private Baraban baraban;
	private Podnos podnos;
	private PanelMoney panelMoney;
	private ConfirmWindow confirmWindow;
	private WinWindow winWindow;
	private SelectPrizesWindow selectPrizesWindow;
	private PrizesWinWindow prizesWinWindow;
	private ResultWindow resultWindow;
	private RoundInfo roundInfo;

	public Camera mainCamera;
	public Canvas canvasUI;
	public Canvas canvasFurniture;
	public GameObject panelUI;
	public Text questionText;
	public Bloknot bloknot;
	public Button buttonSayAnswer;
	public Button buttonExit;
	public GameObject blocker;
	public RectTransform backgroundImage;

	public PrizeData[] prizes; // призы для супер-игры, баннера
	public PrizeData[] prizesForSectorPrize;
	public PrizeData[] prizesOnline;
	public PrizeData[] prizesForSectorPrizeOnline;
	public PrizeData[] prizesHelloween;

	private PrizesArea prizesArea;
	[HideInInspector]
	public Dictionary<int, PrizeData> mapPrizes;
	/// <summary>
	/// Built in Start from baraban.GetPrizesForSuperFinal, keyed by id, and a duplicate id throws
	/// in the same way.
	/// </summary>
	public Dictionary<int, PrizeData> mapSuperPrizes;
	/// <summary>
	/// Holds the prize-sector candidates that the player neither has in inventory nor has
	/// installed. Start falls back to the whole array when every entry is filtered out, so
	/// StepPrize always has at least one entry to index.
	/// </summary>
	private List<PrizeData> mapPrizesForSectorPrize;

	/// <summary>
	/// StepSelectSymbol remembers the wheel result here because the symbol is scored later, in
	/// CheckSymbol, after the pad or a bot supplies it.
	/// </summary>
	private int barabanPoints;
	/// <summary>
	/// When true, CheckSymbol doubles the active player's total instead of adding barabanPoints per
	/// cell. StepOpenSymbol clears it so sector plus never doubles.
	/// </summary>
	private bool x2;

	[HideInInspector]
	public int prizeWonId = -1;

	private ControllerAI controllerAI;
	private PlayerController[] players;
	/// <summary>
	/// Set when a rewarded video grants a second car-key attempt, so a second miss in
	/// StepMoveCameraToPlayers no longer offers one. The carKeysReset action clears it.
	/// </summary>
	private bool keyCarSecondChanceWas;

	/// <summary>
	/// OnApplicationPause sets this only in Firebase mode when the app pauses on the local turn.
	/// FirebaseOnlineTimerUpdate clears it on any frame where seconds is still 0 or more, so it
	/// reaches the timeout branch only when no frame ran between the pause and the deadline.
	/// </summary>
	private bool gamePausedOnMyTurn;
	/// <summary>
	/// Counts consecutive successful CheckTokens calls made from Update. Once the count passes 10
	/// no further checks run, and a failed check resets it to 0.
	/// </summary>
	private int messagesSended;
	[HideInInspector]
	public long stepStartTime = -1;
	/// <summary>
	/// Tick stamp of the last timeout speech, -1 before the first. It spaces repeats at least 20
	/// seconds apart.
	/// </summary>
	private long timeOutSayTime = -1;
	/// <summary>
	/// Tick stamp of the last ping to an idle remote player, -1 before the first. A new ping needs
	/// more than 2 seconds since the previous one.
	/// </summary>
	private long timeOutPingTime = -1;

	/// <summary>
	/// Время в секундах, в теч. которого игрок должен сделать ход
	/// </summary>
	private static int SECONDS_FOR_STEP = 25;

	/// <summary>
	/// Кол-во символов в серии, после которой появляются коробки (призы)
	/// </summary>
	private static int SERIES_FOR_BOX = 3;

	/// <summary>
	/// Protected so that other code cannot construct it. Unity creates the component itself.
	/// </summary>
	protected GameController() {}

	void Awake() {

		// The first instance claims the singleton and picks Storage. Single, MP and OnlineManager
		// modes are tested in that order, and any other mode falls through to
		// FirebaseOnlineDataManager.
		if (Instance == null)
        {
            Instance = this;
			if (UserDataManager.get().IsSingleMode())
            {
                Storage = UserDataManager.get();
            }
			else if (UserDataManager.get().IsMPMode())
            {
                Storage = MPManager.get();
            }
            else if (UserDataManager.get().IsOnlineMode(true))
            {
                Storage = OnlineManager.get();
            }
            else 
            {
                Storage = FirebaseOnlineDataManager.get();
            }
        }
        else if (Instance != this)
        {
            Destroy(gameObject); // Удаляем дубликат.
        }
    }

    /// <summary>
    /// Stops audio and calls DOTween.Clear, which kills every tween, including pending
    /// DOVirtual.DelayedCall callbacks and leader speech chains, so none of them run after the
    /// scene goes.
    /// </summary>
    void OnDisable()
    {
        AudioManager.get.Stop(0);
		AudioManager.get.StopMusic();
        DOTween.Clear();
    }

    /// <summary>
    /// Seconds accumulated in Update toward the ten-second token check interval in OnlineManager
    /// mode.
    /// </summary>
    private float time;

    // Use this for initialization
    void Start()
    {
		// Counted before any setup runs, so a resumed game also counts as played.
		UserDataManager.get().userStatistics.GamePlayed();

		// 4:3 and 2:1 screens get their own camera size and X offset. MoveCameraToBase and
		// StepMoveCameraToPlayers use the same base X values (-0.6, 0.5, else 0), so all of them
		// must change together.
		if (UserDataManager.get().Is4X3())
        {
            mainCamera.orthographicSize = 5.9f;
            backgroundImage.sizeDelta = new Vector2(backgroundImage.rect.width, 1180);
            mainCamera.transform.DOMoveX(-0.6f, 0.2f);
        }
		else if (UserDataManager.get().Is2X1())
        {
            mainCamera.orthographicSize = 5;
            mainCamera.transform.DOMoveX(0.5f, 0.2f);
            mainCamera.transform.DOMoveY(0.2f, 0.2f);
        }

		AudioManager.get.PlayMusic(AudioManager.get.gameMusic);

		QuestionsStorage.Instance.loadAllQuestions();

		// Ad caching is attempted only when a connection looks possible. Later ad calls check
		// readiness before showing.
		if (GooglePlayManager.get().IsInternetConnectionPossible())
		{
			AppodealManager.Instance.CacheInterstitial();
			AppodealManager.Instance.CacheSkippableVideo();
			AppodealManager.Instance.CacheRewardedVideo();
		}

		// Every lookup passes includeInactive true because several of these objects start hidden.
		leaderController = GetComponentInChildren<LeaderController>(true);
		tablo = GetComponentInChildren<Tablo>(true);
		pointsPanel = canvasFurniture.GetComponentsInChildren<PointsPanel>(true);
		baraban = canvasFurniture.GetComponentInChildren<Baraban>(true);
		podnos = canvasFurniture.GetComponentInChildren<Podnos>(true);
		prizesArea = GetComponentInChildren<PrizesArea>(true);
		panelMoney = canvasUI.GetComponentInChildren<PanelMoney>(true);
		confirmWindow = canvasUI.GetComponentInChildren<ConfirmWindow>(true);
		winWindow = canvasUI.GetComponentInChildren<WinWindow>(true);
		roundInfo = canvasUI.GetComponentInChildren<RoundInfo>(true);

		selectPrizesWindow = canvasUI.GetComponentInChildren<SelectPrizesWindow>(true);
		prizesWinWindow = canvasUI.GetComponentInChildren<PrizesWinWindow>(true);
		resultWindow = canvasUI.GetComponentInChildren<ResultWindow>(true);

		players = GetComponentsInChildren<PlayerController>(true);
		foreach(var p in players)
        {
			// Activating and then deactivating gives each player object one activation while it
			// stays hidden, so its Awake and OnEnable have run before Init is first called.
			p.gameObject.SetActive(true);
			p.gameObject.SetActive(false);

            p.SetNameTextVisible(false);
        }

		// Gives podnos the same one-time activation so it is set up before ControllerAI and later
		// steps call into it.
		podnos.gameObject.SetActive(true);
		podnos.gameObject.SetActive(false);

        // The loop assumes at least three points panels and three players. Seats pair by child
        // order.
        for (var i=0; i<3; i++)
        {
			pointsPanel[i].playerController = players[i];
        }

		// ControllerAI takes the prize box from podnos, so this line must come after podnos is
		// found.
		controllerAI = new ControllerAI(podnos.GetPrizeBox());

		winWindow.Hide();
		confirmWindow.Hide();

		// StepAnswer acts only in RollWheel on the local turn. The button stays disabled until
		// StepRotateWheel enables it, and SetStateRollingWheel disables it again.
		buttonSayAnswer.onClick.AddListener(() =>
		{
			StepAnswer();
		});

		buttonSayAnswer.interactable = false;

		buttonExit.onClick.AddListener(() =>
		{
			// Exit is ignored while the wheel spins, which matches the RollingWheel case in
			// OnBackKeyPressed.
			switch (Storage.state)
			{
				case UserDataManager.State.RollingWheel:
					//do nothing
					break;
				default:
					ConfirmExit();
					break;
			}
		});

        // This local variable hides the prizes field, so this.prizes has to be written out to
        // reach the offline list.
        PrizeData[] prizes;
		if (UserDataManager.get().IsOnlineMode())
        {
            prizes = prizesOnline;
        }
        else 
        {
            prizes = this.prizes;
        }

        // The dictionary is rebuilt on every Start. A repeated id in the chosen array throws here
        // and stops the rest of Start.
        mapPrizes = new Dictionary<int, PrizeData>();
        foreach (var prize in prizes)
        {
            mapPrizes.Add(prize.id, prize);
        }

        mapSuperPrizes = new Dictionary<int, PrizeData>();
        foreach (var prize in baraban.GetPrizesForSuperFinal())
        {
            mapSuperPrizes.Add(prize.id, prize);
        }

        mapPrizesForSectorPrize = new List<PrizeData>();
		if (UserDataManager.get().IsOnlineMode())
		{
			prizes = prizesForSectorPrizeOnline;
		}
		else
		{
			prizes = prizesForSectorPrize;
		}

		// Filters out prizes the player already owns, so that the prize sector offers something
		// new when it can.
		foreach (var prize in prizes)
        {
            if (InventoryStorage.Instance.IsInventoryContainsItem(prize.id) 
                || InventoryStorage.Instance.IsPrizeInstalled(prize.id))
            {
                continue;
            }
            
            mapPrizesForSectorPrize.Add(prize);
        }

        // When every sector prize is already owned, all of them are added back, so the
        // Random.Range index in StepPrize never hits an empty list.
        if (mapPrizesForSectorPrize.Count == 0)
        {
            foreach (var prize in prizes)
            {
                mapPrizesForSectorPrize.Add(prize);
            }                
        }

        foreach(var item in pointsPanel)
        {
            item.gameObject.SetActive(true);
		}

        // The first step is queued with its delayed speech before the blocker is removed.
        StartGame();
        Unblock();
    }

    public void StartGame()
    {
        // Shared by the first load and by the win window's new-game button. It resets the board,
        // money and round display and hides the active highlight, then resumes a saved game or
        // starts a new one.
        tablo.CloseCells();
		panelMoney.UpdateMoneyCount();
		roundInfo.UpdateRoundImage();

		UnactivePlayers();

		// The same one-time activation as for the players, so the pad is set up but hidden.
		bloknot.gameObject.SetActive(true);
        bloknot.gameObject.SetActive(false);
        questionText.text = string.Empty;

        // Clears any prize from an earlier game in this scene, so the menu switch does not show a
        // stale result window.
        prizeWonId = -1;

        if (Storage.IsHaveSavedGame())
            ContinueGame();
        else 
            StartNewGame();
    }

    /// <summary>
    /// запуск новой игры
    /// </summary>
    private void StartNewGame()
    {
		// Проверка, Игра Онлайн, Соперник найден
		if (UserDataManager.get().IsFOnlineMode())
		{
			// Marks the online session as running and restorable before the first turn. LeaveRoom
			// turns restore off again for a win or for the move to prize selection.
			FirebaseOnlineDataManager.get().SetGameFinished(false);
			FirebaseOnlineDataManager.get().SetCanRestore(true);
		}
		else if (UserDataManager.get().IsOnlineMode(true))
		{
			OnlineManager.get().SetGameFinished(false);
			OnlineManager.get().SetCanRestore(true);
			AppodealManager.Instance.SendOnlineGameSuccessEvent((int)UserDataManager.get().category, true);
		}

		// Every panel starts hidden with zero points, and PlayersInit later reveals the panels one
		// at a time.
		foreach(var item in pointsPanel)
        {
            item.SetVisiblePlayer(false);
            item.SetPoints(0);
        }

        for (int i=0; i<3; i++)
        {
            players[i].SetNameTextVisible(false);
        }

		GooglePlayManager.get().SendPlayerInfo();

        // After a one-second delay the leader gives the welcome. When IsOnlineMode(true) holds,
        // the speech ends with Unlock only; in every other mode it continues into PlayersInit.
        DOVirtual.DelayedCall(1f, () =>
        {
			var welcomeSound = AudioManager.get.GetRandomClip(AudioManager.get.leader.welcome, AudioManager.get.leader.welcome);
			if (UserDataManager.get().IsOnlineMode(true))
            {
				leaderController.Say(Lang.Welcome(), welcomeSound, () =>
				{
					GooglePlayManager.get().Unlock();
				});
			}
			else
			{
				leaderController.Say(Lang.Welcome(), welcomeSound, PlayersInit);
			}
        });        

		// The start achievement is reported separately for single and online games, and MP reports
		// none here.
		if (UserDataManager.get().IsSingleMode())
			GooglePlayManager.get().AchievStart();
		else if (UserDataManager.get().IsOnlineMode())
			GooglePlayManager.get().AchievStartOnline();
    }

    /// <summary>
    /// Проверка, можно ли продолжить игру, и запуск, если можно
    /// </summary>
    public void ContinueGame()
    {
		// questionId -1 means there is no main-round question to resume, so the game is rebuilt
		// from a prize-selection or super-final state, depending on the saved state.
		int qId = Storage.questionId;

		if (qId == -1)
		{
			//if problem with question - then restore from another point

			if (UserDataManager.get().IsSingleMode())
			{
				// Single mode reads seat data from UserDataManager and online mode reads it from
				// Storage. In both cases only the local player's panel is shown.
				Storage.LoadPlayers();
				InitPoints();
				for (int i = 0; i < 3; i++)
				{
					var playerData = UserDataManager.get().players[i];
					players[i].Init(playerData, playerData.me);
					if (playerData.me)
					{
						pointsPanel[i].SetVisiblePlayer(true);
					}
				}
			} else if (UserDataManager.get().IsOnlineMode())
			{
				Storage.LoadPlayers();
				InitPoints();
				for (int i = 0; i < 3; i++)
				{
					var playerData = Storage.players[i];
					players[i].Init(playerData, playerData.me);
					if (playerData.me)
					{
						pointsPanel[i].SetVisiblePlayer(true);
					}
				}
			}

			// Each saved state reloads only what its stage needs. SuperFinalSelect replays the
			// prize reveal with animation, the wheel states restore the wheel, and the symbol
			// states reload the opened, crossed and pending symbols and the answer timer.
			if (Storage.state.Equals(UserDataManager.State.SelectingPrizes))
			{
				StepSelectPrizes();
			} else if (Storage.state.Equals(UserDataManager.State.SuperFinalSelect))
			{
				Storage.LoadSelectedPrizes();
				StepSuperFinalShowSelectedPrizes(true);
			} else if (Storage.state.Equals(UserDataManager.State.SuperFinalWheel))
			{
				Storage.LoadSelectedPrizes();
				ShowOnlyMe();
				StepSuperFinalShowSelectedPrizes();
				StepSuperFinal();
			} else if (Storage.state.Equals(UserDataManager.State.RollingWheel))
			{
				// после фразы
				Storage.LoadSelectedPrizes();
				ShowOnlyMe();
				StepSuperFinalShowSelectedPrizes();
				// The super-final prizes go onto the wheel and its saved rotation is restored
				// before RestoreState runs, because RestoreState's RollingWheel case resumes the
				// spin with RotateBaraban(true).
				baraban.InitSuperFinalPrizes();
				baraban.RestoreRotation();
				
				var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.continueGame);
				leaderController.Say("Продолжаем Супер-игру!", soundClip, RestoreState);
			} else if (Storage.state.Equals(UserDataManager.State.SuperFinalCharSay) 
				|| Storage.state.Equals(UserDataManager.State.SuperFinalCharSaying) 
				|| Storage.state.Equals(UserDataManager.State.SuperFinalAnswerSay))
			{
				Storage.LoadSelectedPrizes();
				ShowOnlyMe();
				StepSuperFinalShowSelectedPrizes();
				Storage.LoadSuperFinalPrize();
				Storage.InitQuestionForSuperFinal();
				Storage.LoadOpenedSymbols();
				Storage.LoadSuperFinalCharsToSay();
				Storage.LoadSuperFinalAnswerTimerStart();
				Storage.LoadCrossedSymbols();
				
				// The pad is rebuilt after LoadCrossedSymbols so that symbols already tried show
				// as crossed.
				bloknot.Init();

				var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.continueGame);
				leaderController.Say("Продолжаем Супер-игру!", soundClip, () => {
					SuperFinalShowQuestion();
					StepSuperFinalCharsSay();
				});
            }
            // Any other state with questionId -1 stops after restoring the players and continues
            // no further.
            return;
        }

		// Storage.Load runs inside the speech callback, so the question and state are read only
		// after the leader finishes, and LoadQuestion(true) then resumes from them.
		var soundClip2 = AudioManager.get.GetRandomClip(AudioManager.get.leader.continueGame);
		leaderController.Say("Продолжаем игру!", soundClip2, () => {
			Storage.Load();
			LoadQuestion(true);
			leaderController.MoveHatIfNeed(Storage.question);
		});
	}

    public void PlayersInit()
    {
		// Loads the round from storage first, because MoveHatIfNeed and the seat setup below read
		// Storage.question and the player data.
		Storage.Load();
		leaderController.MoveHatIfNeed(Storage.question);

		if (UserDataManager.get().IsSingleMode())
        {
			// Seat 0 is first set up with the local player so that seat 1's random avatar can be
			// generated from that avatar data. The bots' avatars and names are then written back
			// to UserDataManager.players.
			players[0].Init(UserDataManager.get().myPlayer, false);
            players[1].InitRandom(players[0].GetAvatarData());
            players[2].InitRandom();
            
            UserDataManager.get().players[0].avatar = players[0].GetAvatarString();
            UserDataManager.get().players[1].avatar = players[1].GetAvatarString();
            UserDataManager.get().players[2].avatar = players[2].GetAvatarString();
            
            UserDataManager.get().players[1].name = NamesStorage.Instance.GetRandomName(players[1].isMan);
            UserDataManager.get().players[2].name = NamesStorage.Instance.GetRandomName(players[2].isMan);
            
            UserDataManager.get().players[0].points = UserDataManager.get().myPlayerPoints;
			// Bot starting points grow with the round as round × 2..5 × 300. In round 2, for
			// example, a bot starts with between 1200 and 3000 points.
			UserDataManager.get().players[1].points = UserDataManager.get().gameRound * Random.Range(2, 6) * 300;
			UserDataManager.get().players[2].points = UserDataManager.get().gameRound * Random.Range(2, 6) * 300;
            
            // Random.Range(0, 3) picks index 0, 1 or 2, and that entry is swapped with index 0. A
            // pick of 0 leaves the order unchanged.
            var startId = Random.Range(0, 3);
            if (startId > 0)
            {
                var player = UserDataManager.get().players[startId];
                UserDataManager.get().players[startId] = UserDataManager.get().players[0];
                UserDataManager.get().players[0] = player;
            }

            // The seats are set up again after the swap so that the visuals match the new order,
            // and SavePlayers persists it.
            players[0].Init(UserDataManager.get().players[0], false);
            players[1].Init(UserDataManager.get().players[1], false);
            players[2].Init(UserDataManager.get().players[2], false);
            
            UserDataManager.get().SavePlayers();
        }
		else if (UserDataManager.get().IsMPMode())
        {
            players[0].Init(MPManager.get().players[0], false);
            players[1].Init(MPManager.get().players[1], false);
            players[2].Init(MPManager.get().players[2], false);
        }
		else if (UserDataManager.get().IsOnlineMode(true))
        {
			players[0].Init(OnlineManager.get().players[0], false);
			players[1].Init(OnlineManager.get().players[1], false);
			players[2].Init(OnlineManager.get().players[2], false);
        }
        else
        {
			
			players[0].Init(FirebaseOnlineDataManager.get().players[0], false);
			players[1].Init(FirebaseOnlineDataManager.get().players[1], false);
			players[2].Init(FirebaseOnlineDataManager.get().players[2], false);

			// Remote action listening starts only for games against real opponents. Bot games run
			// locally.
			if (!FirebaseOnlineDataManager.get().gameWithBots)
			{
				GooglePlayManager.get().FOM().ListenActions();
			}
        }

        var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.threeToStudio, AudioManager.get.leader.threeToStudio2);
        leaderController.Say(Lang.ThreeToStudio(), soundClip, () => {
			// The nested callbacks reveal seats 0, 1 and 2 in sequence, each with its name and
			// stored points after the previous panel's animation. The question loads only after
			// the third.
			pointsPanel[0].SetVisiblePlayer(true, () => { 
				players[0].SetNameTextVisible(true);
                pointsPanel[0].SetPoints(Storage.players[0].points);

                pointsPanel[1].SetVisiblePlayer(true, () => { 
					players[1].SetNameTextVisible(true);
                    pointsPanel[1].SetPoints(Storage.players[1].points);

                    pointsPanel[2].SetVisiblePlayer(true, () => { 
						players[2].SetNameTextVisible(true);
                        pointsPanel[2].SetPoints(Storage.players[2].points);
                        LoadQuestion(false);
                    });
                });
            });
        });
    }

    private void InitPoints()
    {
        // Copies each seat's stored points onto its panel and assumes Storage.players has three
        // entries.
        for (int i = 0; i < 3; i++)
        {
            int points = Storage.players[i].points;
            pointsPanel[i].SetPoints(points);
        }
    }

    /// <summary>
    /// Загрузка вопроса
    /// </summary>
    /// <param name="restore">Флаг:  true - повторная загрузка при продолжении последней игры
    ///                              false - первая загрузка при запуске новой игры</param>
    public void LoadQuestion(bool restore = false)
    {
        // Every caller gets a fresh pad, the restored wheel angle and the stored points, including
        // non-host clients that return just below.
        bloknot.Init();
        baraban.RestoreRotation();

        InitPoints();

        // Non-host clients in either online mode only Unlock and return, so neither the restore
        // path nor ShowQuestion runs on them.
        if (UserDataManager.get().IsFOnlineMode() && !FirebaseOnlineDataManager.get().isHost) {
            GooglePlayManager.get().Unlock();
            return;
        }
        if (UserDataManager.get().IsOnlineMode(true) && !OnlineManager.get().isHost) {
            GooglePlayManager.get().Unlock();
            return;
        }
        // The restore path sets the seats up with the restore flag, fills the question and answer
        // cells at once without the leader's task speech, and after one second lets RestoreState
        // resume the saved step.
        if (restore)
        {
            var question = Storage.question;

			players[0].Init(Storage.players[0], true);
			players[1].Init(Storage.players[1], true);
			players[2].Init(Storage.players[2], true);
			
            // Firebase mode shows only the prefixed theme, not the question text. ShowQuestion
            // follows the same rule.
            if (UserDataManager.get().IsFOnlineMode())
            {
				questionText.text = "Тема: " + question.theme;
            }
            else 
            {
                questionText.text = question.questionText;
            }

			tablo.InitAnswer(question.answer);

			DOVirtual.DelayedCall(1f, () => {
				RestoreState();
            });
        }
		else
        {
			ShowQuestion();
        }    
    }

	public void ShowQuestion()
	{
		// After the task speech the question and answer cells are filled, and one second later the
		// first turn starts with StepRotateWheel.
		var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.vnimanieVopros);
		leaderController.Say(Lang.Task(), soundClip, () =>
		{
			var question = Storage.question;
			if (UserDataManager.get().IsFOnlineMode())
			{
				questionText.text = "Тема: " + question.theme;
			}
			else
			{
				questionText.text = question.questionText;
			}

			tablo.InitAnswer(question.answer);

			DOVirtual.DelayedCall(1f, () =>
			{
				StepRotateWheel();
			});
		});
	}

	/// <summary>
	/// Восстановление по шагам в случае выхода из игры
	/// </summary>
	private void RestoreState()
    {
        // Resumes the step saved in Storage.state and highlights the active seat's panel first.
        // States not listed in the switch do nothing here.
        var activePlayer = (int)Storage.activePlayer;
        var state = Storage.state;
        pointsPanel[activePlayer].SetActive(true);

		switch (state)
        {
            case UserDataManager.State.TwoBoxesChoose:
				Show2Boxes();
                break;

            case UserDataManager.State.RollingWheel:
                // A board that is already fully open at restore counts as a win rather than
                // another spin.
                if (tablo.IsWin())
                    StepWin();
                else
                    baraban.RotateBaraban(true);
                break;

            case UserDataManager.State.NoActions:
            case UserDataManager.State.RollWheel:
                if (tablo.IsWin())
                    StepWin();
				else
					StepRotateWheel();
                break;

			case UserDataManager.State.Prize:
				// StepPrize sets prizeStepMax to 2 to 4 or to 3, so 0 here means no offer was set
				// up, and the turn restarts at the wheel instead of re-entering the prize sector.
				if ((int)Storage.prizeStepMax == 0)
				{
					StepRotateWheel();
				}
                else
				{
					StepPrize(true);
				}
                break;
		}
    }

    /// <summary>
    /// визуально показать деактивность всех панелей записи очков
    /// </summary>
    private void UnactivePlayers()
    {
        foreach(var item in pointsPanel)
        {
            item.SetActive(false);
        }
    }

    /// <summary>
    /// Скинуть таймер шага до 0.
    /// </summary>
    public void ResetStepTime()
    {
        // Does nothing outside online modes or once IsOnlineGameEnd reports the state range that
        // stops the timer. Otherwise it hides the panel countdown and restarts the 25-second turn
        // from now.
        if (!UserDataManager.get().IsOnlineMode())
            return;

        if (IsOnlineGameEnd())
            return;

        GetActivePointsPanel().ShowTimer(false, -1);
        // Stored as raw ticks, and the timer methods turn the difference into whole seconds with
        // TimeSpan.
        stepStartTime = System.DateTime.Now.Ticks;
    }

    /// <summary>
    /// Игрок вращает Барабан
    /// </summary>
    public void StepRotateWheel()
    {
        // Every turn passes through here. The timer restarts, all highlights clear and the camera
        // returns to base before the active seat is highlighted.
        ResetStepTime();
        UnactivePlayers();
        MoveCameraToBase();

        var activePlayer = (int)Storage.activePlayer;
        pointsPanel[activePlayer].SetActive(true);

        // Saved as RollWheel before the leader speaks, so a resume lands in RestoreState's
        // RollWheel case and repeats this step.
        Storage.state = UserDataManager.State.RollWheel;
        Storage.Save();
        buttonSayAnswer.interactable = true;

        players[(int)Storage.activePlayer].SetEmotion(PlayerController.NORMAL);
        string sayingText;
        // The clips and texts are paired by index, so both arrays must keep the same length and
        // order.
        AudioClip[] clips = new AudioClip[] { AudioManager.get.leader.rollWheelSay, AudioManager.get.leader.rollWheelSay2, AudioManager.get.leader.rollWheelSay3 };
        string[] texts = new string[] {
                    "{0}, вращайте, пожалуйста, барабан!",
                    "{0}, вращайте, пожалуйста, барабан! ",
                    "{0}, прошу Вас, вращайте барабан. "};
        int clipId = Random.Range(0, clips.Length);
        var soundClip = clips[clipId];
        sayingText = string.Format(texts[clipId], Storage.GetActivePlayer().name);

        leaderController.Say(sayingText, soundClip, () =>
        {
            // The local player gets the hand hint and Unlock only if the pad is closed and the
            // state is still RollWheel, because the answer button may have changed it during the
            // speech. A remote human waits through Unlock, and a bot spins at once.
            if (IsMyTurn())
            {
                if (!bloknot.gameObject.activeInHierarchy)
                {
                    if (Storage.state == UserDataManager.State.RollWheel)
                    {
                        baraban.ShowHandHint();
                        GooglePlayManager.get().Unlock();
                    }
                }
            }
            else
            {
                if (UserDataManager.get().IsOnlineMode() || UserDataManager.get().IsFOnlineMode())
                {
                    if (!FirebaseOnlineDataManager.get().gameWithBots)
                    {
                        GooglePlayManager.get().Unlock();
                    }
                    else
                    {
                        baraban.RotateBaraban(false);
                    }
                }
                else 
                {
                    baraban.RotateBaraban(false);
                }
            }
        });
    }

    /// <summary>
    /// Игрок вращает Барабан
    /// </summary>
    public void StepSelectSymbol(int points, bool x2 = false, int wonCar = -1)
    {
        // Entered once the wheel lands on points, and from the prize and car-key paths with 500
        // points. It stores the points and the x2 flag for CheckSymbol, announces the sector and
        // then opens the pad for the local player or lets a bot choose.
        ResetStepTime();
        Storage.state = UserDataManager.State.SaySymbol;
        barabanPoints = points;
        this.x2 = x2;

        var player = Storage.GetActivePlayer();

        // Runs after the announcement. The zoomed wheel is hidden first, then the active player,
        // not the local one, decides who supplies the symbol.
        var callback = new TweenCallback(() =>
        {
            baraban.zoomBaraban.gameObject.SetActive(false);
            if (player.me)
            {
                bloknot.Show();
            }
            else
            {
                if (UserDataManager.get().IsOnlineMode())
                {
                    if (!FirebaseOnlineDataManager.get().gameWithBots)
                    {
                        GooglePlayManager.get().Unlock();
                    }
                    else
                    {
                        // In online games with bots the bot picks after a random 1 to 3 seconds.
                        // Offline it picks at once.
                        DOVirtual.DelayedCall(Random.Range(1f, 3f), controllerAI.SaySymbol);
                    }
                }
                else 
                {
                    controllerAI.SaySymbol();
                }
            }
        });

        string sayingText;
        AudioClip soundClip = null;
        if (x2)
        {
			// The doubling sector picks its sound by whether the player has any points to double.
			if (player.points == 0)
			{
				soundClip = AudioManager.get.leader.sectorX2NoMoney;
			}
			else
			{
				soundClip = AudioManager.get.leader.sectorX2WithMoney;
			}
            
            sayingText = Lang.SelectSymbol(player.name, (int)player.points, x2);
            leaderController.Say(sayingText, soundClip, callback);
        }
        else
        {
            // A wonCar of -1 is a normal sector. The car-key paths pass 1 after a declined second
            // chance and 0 after a plain miss, and 2 selects the car-win line with the key-win
            // sound.
            if (wonCar > -1)
            {
                if (wonCar == 2)
                {
                    sayingText = string.Format("И Вы выиграли Автомобиль! {0} очков! Называйте букву!", points);
                    leaderController.SayPoints(sayingText, points, callback, AudioManager.get.leader.sectorKeyWin);
                }
				else if (wonCar == 1)
				{
					soundClip = AudioManager.get.leader.saySymbol2;
					sayingText = string.Format("{0} очков! Называйте букву!", points);
					leaderController.SayPoints(sayingText, points, callback);
				}
				else
                {
                    sayingText = string.Format("Увы! Повезет в следующий раз! {0} очков! Называйте букву!", points);
					leaderController.SayPoints(sayingText, points, callback, AudioManager.get.leader.sectorKeyLose);
                }
            }
            else 
            {
                sayingText = Lang.SelectSymbol(player.name, points, x2);
                leaderController.SayPoints(sayingText, points, callback);
            }
        }
    }

    /// <summary>
    /// Диктует символ игроком-ИИ
    /// </summary>
    /// <param name="symbolIndex"></param>
    public void AISaySymbol(int symbolIndex)
    {
        // Turns a pad index into its symbol and continues through the char overload.
        var letter = bloknot.GetSymbolByIndex(symbolIndex);
        AISaySymbol(letter);
    }

    /// <summary>
    /// Диктует символ игроком-ИИ
    /// </summary>
    /// <param name="symbol"></param>
    public void AISaySymbol(char symbol)
    {
        // A bot's symbol is crossed on the pad here, because no pad tap crossed it.
        bloknot.CrossCellBySymbol(symbol);

        PlayerSaySymbol(symbol);
    }

    public void PlayerSaySymbol(char symbol)
    {
        ResetStepTime();

		baraban.zoomBaraban.gameObject.SetActive(false);

		PointsPanel pp;
		// During super-final symbol saying the local player's panel speaks. Otherwise the active
		// seat's panel does.
		if (Storage.state.Equals(UserDataManager.State.SuperFinalCharSaying)) {
			pp = GetMyPlayerPointsPanel();
		}
		else
		{
			var activePlayer = (int)Storage.activePlayer;
			pp = pointsPanel[activePlayer];
		}

        // The index is looked up on the pad so the player model can show which symbol it chose.
        var symbolIndex = bloknot.GetIndexOfSymbol(symbol);

        pp.playerController.SaySymbol(symbolIndex);
        pp.Say(Lang.Bukva(symbol), () =>
		{
			CheckSymbol(symbol, false);
		});
    }

    public void PlayerSayCellNumber(int cellIndex)
    {
        ResetStepTime();

        // The sector-plus choice leaves the OpenSymbol state at once, so IsCanOpenAnyCell refuses
        // a second tap.
        Storage.state = UserDataManager.State.OpeningSymbol;
        tablo.StopHintSectorPlus();

		baraban.zoomBaraban.gameObject.SetActive(false);

		var pp = GetActivePointsPanel();
        pp.playerController.SayCellIndex(cellIndex);
        GetActivePointsPanel().Say(Lang.OpenCellIndex(cellIndex+1), () =>
         {
            // cellIndex is 0-based and announced as cellIndex + 1. The symbol at that answer
            // position goes to CheckSymbol with sectorPlus true, which opens every occurrence
            // without adding points.
            var symbol = Storage.question.answer[cellIndex];
            bloknot.CrossCellBySymbol(symbol);
            CheckSymbol(symbol, true);
        });
    }

    public void CheckSymbol(char symbol, bool sectorPlus)
    {
        ResetStepTime();

		// The super final is detected from the state alone. In that case the answer comes from
		// superFinalQuestion and a miss never passes the turn.
		bool isSuperFinal = false;
		if (Storage.state.Equals(UserDataManager.State.SuperFinalCharSaying))
		{
			isSuperFinal = true;
		}

		// Collects every occurrence of the symbol by searching on from the previous hit. In ABBA,
		// A gives 0 and then 3, and the next search returns -1 and ends the loop. The Length bound
		// only caps the iteration count.
		int start = -1;
        var positions = new List<int>();
		var answer = isSuperFinal ? Storage.superFinalQuestion.answer : Storage.question.answer;
		for(int i = 0; i < answer.Length; i++)
        {
            start = answer.IndexOf(symbol, start + 1);
            if (start == -1)
            {
                break;
            }
            positions.Add(start);
        }

        // No occurrence means a miss. The super final moves on to its next symbol, and the main
        // round passes the turn.
        if (positions.Count == 0)
        {
			if (isSuperFinal)
            {
				var soundClip2 = AudioManager.get.GetRandomClip(AudioManager.get.leader.noSymbol, AudioManager.get.leader.noSymbol2);
				leaderController.Say(Lang.WrongSymbol(symbol), soundClip2, () =>
				{
					// переход к следующему символу
					StepSuperFinalNextCharSay();
				});
			}
			else
			{
				// The sad face goes to the current player before ChangeActivePlayer. From that
				// line on, IsMyTurn refers to the next player.
				players[(int)Storage.activePlayer].SetEmotion(PlayerController.SAD);

                // Series is not reset here; StepNextPlayer resets it after the speech.
                Storage.ChangeActivePlayer();

                var saySymbol = Lang.WrongSymbol(symbol);

                AudioClip[] clips;
				string[] texts;
				// The interjection set depends on whether the next player is remote or a bot. Clip
				// and text share the random index.
				if (!IsMyTurn()) {
					clips = new AudioClip[] { AudioManager.get.leader.eeeh, AudioManager.get.leader.oy1, AudioManager.get.leader.ehihi, AudioManager.get.leader.oy2 };
					texts = new string[] { "Эх! ", "Ой! ", "Ихихи. ", "Ой! " };
				}
                else
                {
					clips = new AudioClip[] { AudioManager.get.leader.eeeh, AudioManager.get.leader.oy1, AudioManager.get.leader.oy2 };
					texts = new string[] { "Эх! ", "Ой! ", "Ой! " };
                }

                AudioClip soundClip;
                int clipId = Random.Range(0, clips.Length);
                soundClip = clips[clipId];
				saySymbol = texts[clipId] + saySymbol;

                var soundClip2 = AudioManager.get.GetRandomClip(AudioManager.get.leader.noSymbol, AudioManager.get.leader.noSymbol2);
                // Say2 plays the interjection clip and then the no-symbol clip, and StepNextPlayer
                // runs once both finish.
                leaderController.Say2(saySymbol, () =>
				{
					StepNextPlayer();
				}, new AudioClip[] { soundClip, soundClip2 });
            }
        }
        else
        {
			if (isSuperFinal)
			{
				// Открываем символ
				tablo.OpenCells(positions, () =>
				{
					// Opened symbols are saved right after the cells open, so a resume can reload
					// them through LoadOpenedSymbols.
					Storage.SaveOpenedSymbols();

					var soundClip2 = AudioManager.get.GetRandomClip(AudioManager.get.leader.hasSymbol, AudioManager.get.leader.open);
					leaderController.Say(Lang.CorrectSymbol(symbol), soundClip2, () => {
						// переход к следующему символу
						StepSuperFinalNextCharSay();
					});
				});
			}
			else
			{
				players[(int)Storage.activePlayer].SetEmotion(PlayerController.SMILE);
				var action = string.Empty;
				var points = Storage.GetActivePlayer().points;
				// With x2, a total of 700 becomes 1400. A normal sector adds barabanPoints per
				// matched cell, so 300 with two matches adds 600. Sector plus leaves the total
				// unchanged. The action string labels the change, and an empty action means
				// nothing is written.
				if (x2)
				{
					action = "x2";
					points *= 2;
				}
				else if (!sectorPlus)
				{
					action = string.Format("S+{0}*{1}", barabanPoints, positions.Count);
					points += barabanPoints * positions.Count;
                }
				

				// Sector plus announces the number of opened cells, and a plain symbol announces
				// the symbol.
				string say = sectorPlus ? Lang.OpenCellBySectorPlus(positions.Count) : Lang.CorrectSymbol(symbol);

                // The cells open only after the speech, and the new points are written in the
                // open-cells callback, before the opened symbols are saved and the win check runs.
                var callback = new TweenCallback(() => {
                    tablo.OpenCells(positions, () =>
                    {
                        if (action.Length > 0)
                        {
                            Storage.SetPointsToActivePlayer(points, action);
                            GetActivePointsPanel().SetPoints(points);
                        }
                        Storage.SaveOpenedSymbols();
                        StepCheckWin();
                    });
				});

				AudioClip soundClip2 = null;
				if (sectorPlus)
                {
					soundClip2 = AudioManager.get.GetRandomClip(AudioManager.get.leader.openCells, AudioManager.get.leader.openCells2);
					leaderController.Say(say, soundClip2, callback);
				}
                else
                {
					AudioClip[] clips = new AudioClip[] { AudioManager.get.leader.potrasauche, AudioManager.get.leader.nuinu, AudioManager.get.leader.zamechatelno };
					string[] texts = new string[] { "Потрясающе! ", "Ну и ну! ", "Замечательно! " };
					int clipId = Random.Range(0, clips.Length);
					AudioClip soundClip;
					soundClip = clips[clipId];
					say = texts[clipId] + say;
					soundClip2 = AudioManager.get.leader.openBukva;

					// The spoken-letter clip is indexed by the symbol's pad index, so leader.bukva
					// must follow the pad's symbol order.
					var symbolIndex = bloknot.GetIndexOfSymbol(symbol);
					var bukva = AudioManager.get.leader.bukva[symbolIndex];
					
					leaderController.Say2(say, callback, new AudioClip[] { soundClip, soundClip2, bukva });
				}
			}			
		}
    }

    public void StepCheckWin()
    {
        ResetStepTime();
		// Each correct symbol raises the series before the win check, so StepWin also sees the
		// updated count.
		Storage.series++;
		if (tablo.IsWin())
			StepWin();
        else
            StepCheckSeries3CorrectSymbol(false);		
    }

    private void StepCheckSeries3CorrectSymbol(bool win)
    {
        ResetStepTime();
        // The boxes come before the win flag. Its only caller passes false, so a streak short of
        // three always goes back to the wheel.
        if ((int)Storage.series == SERIES_FOR_BOX)
		{
			Show2Boxes();
		}
        else if (win)
        {
            StepWin();
        }
        else
        {
			StepRotateWheel();
        }
    }

    private void StepNextPlayer()
    {
        ResetStepTime();
        // Called after the active player has already changed. It resets the streak and hides the
        // zoomed wheel before the next spin.
        Storage.series = 0;
		baraban.zoomBaraban.SetVisible(false);
        StepRotateWheel();
    }

    public void StepZero()
    {
        ResetStepTime();
		players[(int)Storage.activePlayer].SetEmotion(PlayerController.SAD2);
        Storage.series = 0;
		// Zero loses the turn but keeps the points, unlike StepBankrot.
		Storage.ChangeActivePlayer();

        leaderController.Say(Lang.Zero(), AudioManager.get.leader.sectorZeroSpeech, StepNextPlayer);
    }

    public void StepBankrot()
    {
        ResetStepTime();
		players[(int)Storage.activePlayer].SetEmotion(PlayerController.SAD2);
		Storage.series = 0;

		// The local single-mode player with points above 0 and a ready rewarded video is offered
		// to keep the points. That path returns before the reset and lets StepBankrotSaveConfirm
		// decide.
		if (IsMyTurn())
		{
			GooglePlayManager.get().AchievSectorBankrot();

			// A zero balance has nothing to save, so no video is offered and only the offer event
			// is skipped.
			if (UserDataManager.get().IsSingleMode() && Storage.GetMyPlayerPoints() > 0)
			{
				if (AppodealManager.Instance.IsRewardedVideoReady())
				{
					AppodealManager.Instance.SendVideoOfferEvent("BankrotSave", true);

					leaderController.Say2(Lang.BankrotWithSave(), StepBankrotSaveConfirm, new AudioClip[] {
						AudioManager.get.leader.sectorBankrotSpeech,
						AudioManager.get.leader.bankrotSave });
					return;
				}
				else
				{
					AppodealManager.Instance.SendVideoOfferEvent("BankrotSave", false);
				}
			}
		}

		// The points drop to 0 under the label B, then the turn passes.
		Storage.SetPointsToActivePlayer(0, "B");
		GetActivePointsPanel().SetPoints(0);
		// The turn passes before the speech, so StepNextPlayer starts the new player's turn.
		Storage.ChangeActivePlayer();

		leaderController.Say2(Lang.Bankrot(), StepNextPlayer, new AudioClip[] {
			AudioManager.get.leader.sectorBankrotSpeech,
			AudioManager.get.leader.nextTurn });
	}

	private void StepBankrotSaveConfirm()
	{
		baraban.zoomBaraban.SetVisible(false);

		// On accept, either callback of ShowRewardVideo keeps the points and passes the turn, and
		// the two differ only in the reported success flag. On decline the points go to 0, as in
		// StepBankrot.
		GetActivePointsPanel().AskShowVideo(() =>
		{
			AppodealManager.Instance.SendVideoAcceptEvent("BankrotSave", true);

			UnityAction savePoints = () =>
			{
				Storage.ChangeActivePlayer();

				leaderController.Say2(Lang.BankrotSaveOk(), StepNextPlayer, new AudioClip[] { AudioManager.get.leader.bankrotSaveOk, AudioManager.get.leader.nextTurn });

				AppodealManager.Instance.CacheRewardedVideo();
			};

			// The ad cache is refilled inside savePoints, after the video closes.
			AppodealManager.Instance.ShowRewardVideo(() => {
				savePoints();

				AppodealManager.Instance.SendVideoSuccessEvent("BankrotSave", true);
			}, () =>
			{
				savePoints();

				AppodealManager.Instance.SendVideoSuccessEvent("BankrotSave", false);
			});
		}, () =>
        {
			AppodealManager.Instance.SendVideoAcceptEvent("BankrotSave", false);

			Storage.SetPointsToActivePlayer(0, "B");
			GetActivePointsPanel().SetPoints(0);
			Storage.ChangeActivePlayer();

			leaderController.Say(Lang.ChangePlayerTurn(), AudioManager.get.leader.nextTurn, StepNextPlayer);
        });
	}

    public void StepOpenSymbol()
    {
        ResetStepTime();
        // Cleared so that CheckSymbol adds nothing and does not double during sector plus.
        x2 = false;
        var soundClip = AudioManager.get.leader.sectorPlusSpeech;

		leaderController.Say(Lang.OpenAnySymbol(), soundClip, () =>
		{
			// The local player enters OpenSymbol and taps a cell, which PlayerSayCellNumber
			// receives. A bot opens a random cell, and a remote human waits through Unlock.
			if (IsMyTurn())
			{
				Storage.state = UserDataManager.State.OpenSymbol;
				tablo.StartHintSectorPlus();
			}
            else
            {
                if (UserDataManager.get().IsOnlineMode())
                {
                    if (!FirebaseOnlineDataManager.get().gameWithBots)
                    {
                        GooglePlayManager.get().Unlock();
                    }
                    else
                    {
                        controllerAI.OpenRandomCell();
                    }
                }
                else 
                {
                    controllerAI.OpenRandomCell();
                }
            }
        });
    }

    /// <summary>
    /// игрок выиграл раунд, угадав слово полностью
    /// </summary>
    public void StepWin(bool sayedWord = false)
    {
        ResetStepTime();
		// When another player completes the word the leader announces their win and StepLose
		// follows, with a timing argument of 3 passed to Say.
		if (!IsMyTurn())
		{
			var soundClip = AudioManager.get.leader.win;
			leaderController.Say(Lang.Win(Storage.GetActivePlayer().name), soundClip, StepLose, 3);
		}
        else
        {
			if (sayedWord)
            {
				// After a typed word, reversing the panel animation closes the answer-entry UI.
				panelUI.GetComponent<DOTweenAnimation>().DOPlayBackwards();
			}

			AudioClip soundClip;
			string text;
			if (sayedWord)
            {
				soundClip = AudioManager.get.leader.win;
				text = "Да! И это правильный ответ! Вы отгадали слово!";
			}
            else
            {
				soundClip = AudioManager.get.leader.finalWin;
				text = "И у нас есть победитель!";
            }

			leaderController.Say(text, soundClip, () => {
				players[(int)Storage.activePlayer].SetEmotion(PlayerController.SMILE2);
				// The boxes still come if the finishing symbol was the third in a row, since
				// StepCheckWin raised the series first. StepSeries3Finished then sees the full
				// board and goes to StepWinGoAhead.
				if (Storage.series == SERIES_FOR_BOX)
				{
					Show2Boxes();
				}
				else 
				{
				    StepWinGoAhead();
				}
			});
        }
    }

    /// <summary>
    /// Модуль выбора между призом и деньгами (коробка)
    /// </summary>
    public void Show2Boxes()
    {
        // Online, the timer restarts and the lock is taken before the boxes appear.
        if (UserDataManager.get().IsOnlineMode())
        {
            ResetStepTime();
            GooglePlayManager.get().Lock();
        }

		// Saved as TwoBoxesChoose so that RestoreState can reopen the boxes. Series resets so the
		// boxes come once per streak.
		Storage.SaveState(UserDataManager.State.TwoBoxesChoose);
        Storage.series = 0;
		leaderController.Say(Lang.Series3box(), AudioManager.get.leader.twoBoxes, () => 
        {
			podnos.SetForTwoBoxes();
			podnos.Show(Ease.Flash, StepSeries3ChooseBox);
        });
    }
    public void StepSeries3ChooseBox()
    {
        ResetStepTime();
        var soundClip = AudioManager.get.leader.chooseBox;
        leaderController.Say(Lang.Series3boxChoose(), soundClip, () =>
        {
            // canOpenBox is set in every branch. The local player chooses, a bot opens a random
            // box, and a remote human's choice arrives after Unlock.
            if (IsMyTurn())
            {
                GooglePlayManager.get().AchievTwoBoxes();
                podnos.canOpenBox = true;
            }
            else
            {
                if (UserDataManager.get().IsOnlineMode())
                {
                    podnos.canOpenBox = true;
                    if (!FirebaseOnlineDataManager.get().gameWithBots)
                    {
                        GooglePlayManager.get().Unlock();
                    }
                    else
                    {
                        podnos.OpenRandomBox();
                    }
                }
                else 
                {
                    podnos.canOpenBox = true;
                    podnos.OpenRandomBox();
                }
            }
        });
    }
    public void StepSeries3Finished(bool win)
    {
        ResetStepTime();
        AudioClip soundClip = null;
        // Saved as NoActions, so a resume from here goes to the wheel or to the win step.
        Storage.SaveState(UserDataManager.State.NoActions);
        if (win)
        {
            soundClip = AudioManager.get.leader.boxWithMoneySpeech;
            // In MP the money box adds 1000 to the active seat's game points under the label MP.
            if (UserDataManager.get().IsMPMode())
            {
                var pointsNewInt = (int)Storage.GetActivePlayer().points + 1000;
                Storage.SetPointsToActivePlayer(pointsNewInt, "MP");
                GetActivePointsPanel().SetPoints(pointsNewInt);
                Storage.Save();
            }
            else if (IsMyTurn())
            {
                // Elsewhere only the local player's real money balance grows by 1000, and a bot's
                // money box changes nothing.
                UserDataManager.get().moneyBalance += 1000;
                UserDataManager.get().SaveMoneyBalance();
                Storage.Save();
                panelMoney.UpdateMoneyCount();
            }
        }
        else
        {
            soundClip = AudioManager.get.leader.boxNoMoney;
        }
        leaderController.Say(win ? Lang.Series3boxWin() : Lang.Series3boxLose(), soundClip, () => 
        {
            podnos.Hide(() =>
            {
			    // A board completed by the streak that earned the boxes continues to the round
			    // win, otherwise play returns to the wheel.
			    if (tablo.IsWin())
			    {
				    StepWinGoAhead();
                }
                else
                {
                    StepRotateWheel();
                }
            });
        });
    }

    /// <summary>
    /// по кнопке Ответить произошел анонс ответа и поддерживается только один из механизмов выигрыша, иначе - меняется игрок
    /// </summary>
    public void StepAnswer()
    {
        // Answering is possible only while waiting for a spin.
        if (!Storage.state.Equals(UserDataManager.State.RollWheel))
			return;

        // The local player moves to SayWord and types the word on the tablo. Presses during
        // another player's turn are ignored.
        if (IsMyTurn())
        {
            Storage.state = UserDataManager.State.SayWord;
            bloknot.Show(false);
            bloknot.ShowCancelButton();
            tablo.StartEnteringAnswer();
            panelUI.GetComponent<DOTweenAnimation>().DOPlayForward();
            baraban.StopHandHint();
        }
    }

    public void CheckEnteredAnswer(string enteredAnswer)
    {
        ResetStepTime();
        GetActivePointsPanel().Say(enteredAnswer, () =>
        {
            // The stored answer is upper-cased and compared exactly, so the entry must arrive in
            // upper case. A match wins with sayedWord true and opens all cells, and a mismatch
            // puts the active player out.
            if (Storage.question.answer.ToUpper().Equals(enteredAnswer))
            {
                StepWin(true);
                GetTablo().OpenCells();
            }
            else
            {
                ActivePlayerGetOut();
            }
        });
    }

    public void StepCancelAnswer()
    {
        bloknot.gameObject.SetActive(false);
        tablo.CancelEnteringAnswer();
        // Undoes StepAnswer. The state returns to RollWheel, so the wheel and the answer button
        // work again.
        Storage.state = UserDataManager.State.RollWheel;
        panelUI.GetComponent<DOTweenAnimation>().DOPlayBackwards();
		baraban.ShowHandHint();
	}

    public void StepLose()
    {
        // Cleared so that the menu switch shows no result window after a loss.
        prizeWonId = -1;

        ResetStepTime();

        AudioClip soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.lose);
        // IsMyTurn decides whose loss is handled. When the local player is active, single mode
        // reveals the answer and ends, and online leaves with LEAVE_BY_WRONG_ANSWER.
        if (IsMyTurn())
        {
            if (UserDataManager.get().IsSingleMode())
            {
                leaderController.Say(Lang.LoseWrongWord(), soundClip, StepShowAnswer);
            }
			else if (UserDataManager.get().IsMPMode())
            {
				leaderController.Say(Lang.LoseWrongWord(), soundClip, () =>
				{
					// MP reveals the answer only when two players are out. Otherwise the entry UI
					// closes and the local player is put out while play goes on.
					if (GetPlayersOutCount() == 2)
					{
						StepShowAnswer();
					}
					else
					{
						bloknot.gameObject.SetActive(false);
						tablo.CancelEnteringAnswer();
						panelUI.GetComponent<DOTweenAnimation>().DOPlayBackwards();
						ActivePlayerGetOut();
					}
				});
            }
            else 
            {
				leaderController.Say(Lang.LoseWrongWord(), soundClip, () =>
				{
					bloknot.gameObject.SetActive(false);
					tablo.CancelEnteringAnswer();
					panelUI.GetComponent<DOTweenAnimation>().DOPlayBackwards();
					
					LeaveRoom(UserDataManager.State.LEAVE_BY_WRONG_ANSWER);
				});
            }
        }
        else
        {
            // When someone else is active, their name and the local player's name fill the line.
            // Online then leaves the room, and offline resets the saved game and returns to the
            // menu with an ad.
            leaderController.Say(Lang.Lose(Storage.GetActivePlayer().name, UserDataManager.get().myPlayer.name), soundClip, () => {
                if (UserDataManager.get().IsOnlineMode())
                {
                    LeaveRoom(UserDataManager.State.LEAVE_BY_WRONG_ANSWER);
                }
                else 
                {
                    Storage.Reset(true);
				    LoadMenuScene(true);
                }
			});
        }
    }

	public void LoadMenuScene(bool showAd = false)
	{
		// Offline, a game ended by a car or prize win is reset before leaving, so it is not
		// offered for continuing.
		if (!UserDataManager.get().IsOnlineMode())
        {
			if (Storage.state.Equals(UserDataManager.State.WON_CAR_AND_LEAVE) || Storage.state.Equals(UserDataManager.State.WON_PRIZE_AND_LEAVE))
			{
				Storage.Reset(true);
			}
        }

        // All the scene-switch work sits in this callback so that it can run either at once or
        // after the result window closes.
        TweenCallback result = () => {
            // Restores the time scale, because the confirm and disconnect windows set it to 0.
            Time.timeScale = 1f;

            if (UserDataManager.get().IsOnlineMode(true))
            {
                OnlineManager.get().SetGameFinished(true);
                // A won online game is flagged finished but not reset. Any other ending resets the
                // online manager.
                if (!Storage.state.Equals(UserDataManager.State.LEAVE_BY_WON_GAME))
                {
                    OnlineManager.get().Reset(true);
                }
            }
            else if (UserDataManager.get().IsFOnlineMode())
            {
                FirebaseOnlineDataManager.get().SetGameFinished(true);
                if (!Storage.state.Equals(UserDataManager.State.LEAVE_BY_WON_GAME))
                {
                    FirebaseOnlineDataManager.get().Reset(true);
                }
            }

            // The interstitial shows only when the caller asked for it and one is ready.
            if (showAd && AppodealManager.Instance.IsInterstitialReady())
			    AppodealManager.Instance.ShowInterstitial();

			SceneManager.LoadScene("MenuScene");
		};

        // With a prize won, resultWindow shows it first and runs the callback when it closes.
        if (prizeWonId > -1)
        {
            resultWindow.Show(prizeWonId, result);
        }
        else 
        {
			result();
        }
	}

	public void ActivePlayerGetOut()
	{
		ResetStepTime();
		// A player already out is skipped, so repeated calls cannot pass the turn twice.
		if (!Storage.GetActivePlayer().outFromGame)
		{
			var playerIndex = (int)Storage.activePlayer;
			players[playerIndex].Out();
			pointsPanel[playerIndex].ShowTimer(false, -1);
			Storage.GetActivePlayer().outFromGame = true;
			Storage.SavePlayers();

			Storage.ChangeActivePlayer();
			StepNextPlayer();
		}
	}
    public int GetPlayersOutCount()
    {
        var playersOutFromGameCount = 0;
		// Returns 0 when the array or its first entry is missing. Callers compare the count with 2
		// to detect a single remaining player.
		if (Storage.players == null || Storage.players[0] == null) return 0;
		var length = Storage.players.Length;
		for (int i = 0; i < length; i++)
		{
			if (Storage.players[i] != null && Storage.players[i].outFromGame)
                playersOutFromGameCount++;
        }

        return playersOutFromGameCount;
	}

	private void StepShowAnswer()
	{
		var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.showAnswer);
		leaderController.Say(Lang.ShowAnswer(), soundClip, () =>
		{
			GetTablo().OpenCells();

			// The saved game is reset once the answer is shown, so it cannot be continued. Two
			// seconds later StepByeBye returns to the menu.
			Storage.Reset(true);

			DOVirtual.DelayedCall(2f, StepByeBye);
		});
	}

	public void StepByeBye()
    {
		var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.byeBye);
		leaderController.Say(Lang.ByeBye(), soundClip, () =>
		{
			LoadMenuScene();
		}, 2);
	}

	protected void StepWinGoAhead()
	{
		// An MP win ends the match at once, with an optional ad break before the goodbye.
		if (UserDataManager.get().IsMPMode())
        {
			Storage.Reset();

			if (AppodealManager.Instance.IsInterstitialReady())
			{
				var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.adPause);
				leaderController.Say("Рекламная пауза!", soundClip, () => {
					AppodealManager.Instance.ShowInterstitial();
					StepByeBye();
				});
			}
			else 
			{
				StepByeBye();
			}
		}
		else 
		{
			// The round counter goes up. Online from round 1 it goes to 2 and then straight to 3,
			// so online play has two main rounds.
			Storage.gameRound++;

			if (UserDataManager.get().IsOnlineMode())
			{
				if (Storage.gameRound == 2)
				{
					Storage.gameRound++;
				}
			}

			Storage.Reset();

			bloknot.UncrossCells();

			// After round 3 the winner moves to prize selection. Otherwise the win window offers
			// the menu or the next game.
			if (Storage.gameRound > 3)
            {
				if (UserDataManager.get().IsOnlineMode())
				{
					// LeaveRoom with SelectingPrizes disables restore and returns without loading
					// the menu, so the prize flow continues in this scene.
					LeaveRoom(UserDataManager.State.SelectingPrizes);
				}

				AudioManager.get.PlaySound(AudioManager.get.roundWin);

				// The final bonus adds 1000 points to the local player under the label F.
				Storage.AddPointsToMyPlayer(1000, "F");

				StepSelectPrizes();
			}
			else
			{
				if (UserDataManager.get().IsOnlineMode())
				{
					// LEAVE_BY_WON_GAME also returns early from LeaveRoom, so the win window below
					// still appears.
					LeaveRoom(UserDataManager.State.LEAVE_BY_WON_GAME);
				}

				AudioManager.get.PlaySound(AudioManager.get.roundWin);

				winWindow.Show();

				if (UserDataManager.get().IsOnlineMode())
				{
					winWindow.SetMessage(string.Format("Очки: {0}", Storage.GetMyPlayerPoints()));
					winWindow.SetVisibleSecondButton(false);
					winWindow.button1.GetComponentInChildren<Text>().text = "Хорошо";
				}
				else 
				{
					winWindow.SetMessage(string.Format("Очки: {0}", UserDataManager.get().GetMyPlayerPoints()));
				}
				

				winWindow.UpdateRoundInfo((int)Storage.gameRound);

				winWindow.InitVideoReward();
				winWindow.SetListeners(() => // continue button pressed
				{
					// A true value here means the interstitial is skipped: either a rewarded video
					// was already watched from the win window or no interstitial is ready.
					bool participateInAds = winWindow.wasVideoAd;
					if (!participateInAds && !AppodealManager.Instance.IsInterstitialReady())
					{
						participateInAds = true;
					}

					if (participateInAds)
					{
						LoadMenuScene();
					}
					else
					{
						var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.adPause);
						leaderController.Say("Рекламная пауза!", soundClip, () => {
							AppodealManager.Instance.ShowInterstitial();
							LoadMenuScene();
						});
					}
				}, () => // start new game pressed
				{
					bool participateInAds = winWindow.wasVideoAd;
					if (!participateInAds && !AppodealManager.Instance.IsInterstitialReady())
					{
						participateInAds = true;
					}

					if (participateInAds)
					{
						StartGame();
					}
					else 
					{
						var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.adPause);
						leaderController.Say("Прервемся на рекламную паузу!", soundClip, () => {
							AppodealManager.Instance.ShowInterstitial();
							StartGame();
						});
					}
				});
			}
		}
	}

	protected void StepSelectPrizes()
    {
        // Saved before the speech so that ContinueGame can reopen the selection.
        Storage.state = UserDataManager.State.SelectingPrizes;
		Storage.Save();

        var name = Storage.GetMe().name;
		var points = Storage.GetMyPlayerPoints();

		var text = Lang.WinFinal(name, points);
		leaderController.Say(text, AudioManager.get.leader.choosePrizes, () => {
		    ShowOnlyMe();
            selectPrizesWindow.Show();
		}, 2f);
    }

	public void StepPrize(bool restore)
    {
        ResetStepTime();
        // The sector achievement is reported only for the local player.
        if (IsMyTurn()) {
            GooglePlayManager.get().AchievSectorPrize();
        }

		// A restore reuses the saved prize values and goes straight to showing the box.
		if (!restore)
		{
			bool initPrize = true;

			// On an online remote turn this side does not roll the prize. StepPrizeOnlineInit
			// receives it from the player whose turn it is.
			if (UserDataManager.get().IsOnlineMode() && !IsMyTurn())
            {
                initPrize = false;
            }

			if (initPrize)
			{
                Storage.state = UserDataManager.State.Prize;

                // The wheel's last rotation is added into its current rotation and saved before
                // the prize flow starts.
                UserDataManager.get().barabanCurrentRotation += UserDataManager.get().barabanRotation;
                UserDataManager.get().barabanRotation = 0f;
                UserDataManager.get().Save();

                // The prize is drawn uniformly from the candidates built in Start.
                int totalPrizes = mapPrizesForSectorPrize.Count;
                int prizeId = Random.Range(0, totalPrizes);
				Storage.prizeItemId = mapPrizesForSectorPrize[prizeId].id;

				// When the seasonal flag is on, online, each prize-sector hit counts up
				// helloweenPrizeBoxOpen. Once the count reaches helloweenPrizeBoxCount and the
				// avatar element is not owned, prizeItemId becomes the negated element id. Any
				// exception is swallowed and the random prize stays.
				if (AppodealManager.Instance.helloween && UserDataManager.get().IsOnlineMode())
				{
					try
					{
						// -1 means the user already won this prize
						if ((int)UserDataManager.get().helloweenPrizeBoxOpen != -1)
						{
							UserDataManager.get().helloweenPrizeBoxOpen++;
							UserDataManager.get().SaveHelloweenPrizeBoxOpen();

							if ((int)UserDataManager.get().helloweenPrizeBoxOpen >= (int)AppodealManager.Instance.helloweenPrizeBoxCount)
							{
								var prizeId2 = UserDataManager.get().IsMale() ? 302 : 1300;
								if (!InventoryStorage.Instance.IsAvatarElementExist(prizeId2))
								{
									Storage.prizeItemId = -prizeId2; // negative prize id means special prize
																	// we should just show this prize without putting it to inventory
								}
							}
						}
					}
					catch (System.Exception)
					{
						// do nothing
					}
				}

				Storage.prizeMoneyAmount = 0;
                Storage.prizeStep = 0;
				// The local player gets 2 to 4 offer steps, and a bot always gets 3.
				if (IsMyTurn()) {
					Storage.prizeStepMax = Random.Range(2, 5);
				}
				else {
					// сразу 3 шага для выдачи приза у ботов 
					Storage.prizeStepMax = 3;
				}

				// val is 500 to 1900 in steps of 100. The maximum is steps × val, so 3 steps with
				// val 800 gives 2400.
				int val = 100 * Random.Range(5, 20);
                Storage.prizeMoneyAmountMax = Storage.prizeStepMax * val;

				// The rolled values are broadcast so that other clients can run the same offers
				// through StepPrizeOnlineInit.
				GooglePlayManager.get().SendSectorPrizeInit(Storage.prizeItemId, Storage.prizeStepMax, Storage.prizeMoneyAmountMax);
			}
		}

        // The box's buttons are taken from the active seat's panel, so the right player answers
        // the offers.
        podnos.InitButtonsForPrizeBox(GetActivePointsPanel().GetButtons());

        leaderController.Say(Lang.SectorPrize(), AudioManager.get.leader.sectorPrizeSpeech, () => {
			baraban.zoomBaraban.gameObject.SetActive(false);

            podnos.SetForPrizeBox();

            // The offer loop runs on the side that owns the turn, or on any side offline or in a
            // Firebase bot game. A remote human's side only shows the box and Unlocks.
            bool authorized = false;
            if (UserDataManager.get().IsOnlineMode())
            {
                if (IsMyTurn())
                {
                    authorized = true;
                }
            }
            else 
            {
                authorized = true;
            }

			if (UserDataManager.get().IsFOnlineMode())
            {
				if (FirebaseOnlineDataManager.get().gameWithBots)
				{
					authorized = true;
				}
			}

            if (authorized) 
            {
                podnos.Show(Ease.Flash, StepPrizeOrMoney);
            }
            else 
            {
                podnos.Show(Ease.Flash, () => {
                    GooglePlayManager.get().Unlock();
                });
            }
		});
    }

    public void StepPrizeOnlineInit(int prizeItemId, int prizeStepMax, int prizeMoneyAmountMax)
    {
        // Receives the rolled prize of a remote turn and starts the same offer loop from step 0.
        Storage.state = UserDataManager.State.Prize;
        Storage.prizeItemId = prizeItemId;
        Storage.prizeMoneyAmount = 0;
        Storage.prizeStep = 0;
        Storage.prizeStepMax = prizeStepMax;
        Storage.prizeMoneyAmountMax = prizeMoneyAmountMax;

        StepPrizeOrMoney();
    }

	public void StepPrizeOrMoney()
    {
        // Saves before the step is raised, so the stored step lags by one until the next save.
        Storage.Save();
        Storage.prizeStep++;
        // Each call raises the offer by max / steps. With max 2400 and 3 steps the offers are 800,
        // 1600 and 2400.
        Storage.prizeMoneyAmount += Storage.prizeMoneyAmountMax / Storage.prizeStepMax;

        // prizeStep is at least 1 here, so the clip index is step − 1, and sectorPrizeTorg needs
        // at least prizeStepMax entries, up to 4.
        var soundClip = AudioManager.get.leader.sectorPrizeTorg[(int)Storage.prizeStep - 1];
        leaderController.Say(Lang.GiveMoneyAndNoPrize(Storage.prizeMoneyAmount, Storage.prizeStep), soundClip, () =>
        {
            Instance.MoveCameraToLeft(() =>
            {
                GetActivePointsPanel().AskPrizeOrMoney(Storage.prizeMoneyAmount);
            });
        });
    }

    public void StepPrizeOrMoneyChoose()
    {
        ResetStepTime();

        // PrizeOrMoneySelect is the state that IsCanSelectPrizeOrMoney checks for the local
        // choice.
        Storage.state = UserDataManager.State.PrizeOrMoneySelect;

		// Only a non-local turn is driven here. A bot chooses, and a remote human's choice arrives
		// after Unlock.
		if (!IsMyTurn())
		{
            if (UserDataManager.get().IsOnlineMode())
            {
                if (!FirebaseOnlineDataManager.get().gameWithBots)
                {
                    GooglePlayManager.get().Unlock();
                }
                else
                {
                    controllerAI.SelectPrizeOrMoney();
                }
            }
            else
            {
                controllerAI.SelectPrizeOrMoney();
            }

        }
    }

    public void StepPrizePlayerChoosePrize()
    {
        ResetStepTime();
        
		// Taking the prize ends the bargaining only at the last step. Before that the leader makes
		// the next, higher offer.
		if (Storage.prizeStep >= Storage.prizeStepMax)
        {
            Storage.state = UserDataManager.State.RollWheel;
        }
        else 
        {
		    Storage.state = UserDataManager.State.Prize;
        }
        var pointPanel = GetActivePointsPanel();
        pointPanel.playerController.SayPrize();
        pointPanel.Say("Приз!", () =>
        {
            MoveCameraToBase(() =>
            {
                if (Storage.prizeStep >= Storage.prizeStepMax)
                {
                    var prizeId = (int)Storage.prizeItemId;
                    Storage.state = UserDataManager.State.RollWheel;
                    // The prize is looked up by prizeItemId in PrizeDataStorage and handed over by
                    // podnos.
                    podnos.GivePrize(PrizeDataStorage.Instance.prizesMap[prizeId]);
                }
                else
                {
                    StepPrizeOrMoney();
                }
			});
        });
    }

    public void StepPrizePlayerChooseMoney()
    {
        ResetStepTime();

		// Taking the money ends the sector. Say is called without a callback, and the flow
		// continues from the box-hide callback.
		Storage.state = UserDataManager.State.Prize;

		var pointPanel = GetActivePointsPanel();
		pointPanel.playerController.SayMoney();
		pointPanel.Say("Деньги!");
		players[(int)Storage.activePlayer].SetEmotion(PlayerController.NORMAL);

        podnos.Hide(() => { 
			// Only the local player's real balance grows, by the current offer.
			if (IsMyTurn())
			{
                int moneyToGive = (int)Storage.prizeMoneyAmount;
				UserDataManager.get().moneyBalance += moneyToGive;
				UserDataManager.get().SaveMoneyBalance();
				panelMoney.UpdateMoneyCount();
			}

			MoveCameraToBase(() => {
				DOVirtual.DelayedCall(0.5f, () =>
				{
					// After the money the turn continues as a 500-point symbol choice.
					StepSelectSymbol(500, false);
				});
			});
		});
	}

    public void StepCarKey()
    {
        ResetStepTime();

		players[(int)Storage.activePlayer].SetEmotion(PlayerController.SMILE);

		if (IsMyTurn())
        {
			GooglePlayManager.get().AchievSectorKey();
		}

		// Two speeches in sequence, then on 4:3 the camera moves left before the key-or-symbol
		// question appears on the active panel.
		leaderController.Say(Lang.SectorAutoKey(), AudioManager.get.leader.sectorKeySpeech, () =>
		{
			ResetStepTime();
			baraban.zoomBaraban.gameObject.SetActive(false);

			leaderController.Say(Lang.SectorAutoKeyAgree(), AudioManager.get.leader.sectorKeyOrSymbol, () =>
			{
				ResetStepTime();
				MoveCameraToLeft(() =>
				{
					GetActivePointsPanel().AskKeyOrSymbol();
				});
			});
		});
	}

    public void StepCarKeyOrSymbol()
    {
		// The local choice is gated by KeyOrSymbolSelect, which IsOnlineGameEnd exempts so the
		// online timer keeps running.
		if (IsMyTurn()) 
		{
			Storage.state = UserDataManager.State.KeyOrSymbolSelect;
        }
		else
        {
            if (UserDataManager.get().IsOnlineMode())
            {
                if (!FirebaseOnlineDataManager.get().gameWithBots)
                {
                    GooglePlayManager.get().Unlock();
                }
                else
                {
                    controllerAI.SelectKeyOrSymbol();
                }
            }
            else
            {
                controllerAI.SelectKeyOrSymbol();
            }
        }
    }

    public void StepCarKeySelectKey()
    {
        ResetStepTime();

		// Key chosen: after the answer bubble the camera returns and the keys appear, then
		// StepChooseCarKey runs.
		var pointPanel = GetActivePointsPanel();
		pointPanel.playerController.SayKey();
		pointPanel.Say("Ключ!", () =>
		{
			MoveCameraToBase(() =>
			{
				podnos.SetForKeys();
				podnos.Show(Ease.Flash, StepChooseCarKey);
			});
		});
	}

    public void StepCarKeySelectSymbol()
    {
        ResetStepTime();

		// Symbol chosen: the car-key sector then plays as 500 points.
		var pointPanel = GetActivePointsPanel();
		pointPanel.playerController.SaySymbol();
		pointPanel.Say("Букву!", () =>
		{
			MoveCameraToBase(() =>
			{
				StepSelectSymbol(500, false);
			});
		});
	}

    public void StepChooseCarKey()
    {
        ResetStepTime();
		leaderController.Say(Lang.SectorAutoKeyChoose(), AudioManager.get.leader.sectorKeyChoose, () =>
		{
			// The local player may pick a key, a bot picks one at random, and a remote human waits
			// through Unlock.
			if (IsMyTurn()) 
			{
				podnos.carKeys.SetCanChoose();
			}
			else
			{
				if (UserDataManager.get().IsOnlineMode())
                {
                    if (!FirebaseOnlineDataManager.get().gameWithBots)
                    {
                        GooglePlayManager.get().Unlock();
                    }
                    else
                    {
                        podnos.carKeys.AIChooseRandomKey();
                    }
                }
                else
                {
                    podnos.carKeys.AIChooseRandomKey();
                }
            }
		});
	}

    public void StepShowCarAndTryOpen(bool winCar)
    {
        ResetStepTime();
        podnos.carKeys.ShowCar();

        DOVirtual.DelayedCall(1f, () => {
			// The camera X for the car is 14 on 4:3, 12.3 on 2:1 and 12.5 otherwise, the same
			// values as StepMoveCameraToPrizes.
			float val = 12.5f;
			if (UserDataManager.get().Is4X3()) {
				val = 14;
			}
			else if (UserDataManager.get().Is2X1()) {
                val = 12.3f;
            }

			mainCamera.transform.DOMoveX(val, 1f).OnComplete(() =>
			{
				podnos.carKeys.TryOpenCar(winCar);
			});
		});
    }

    public void MoveCameraToLeft(TweenCallback callback)
    {
        // Only 4:3 screens move left. On others the callback runs at once, in the same call.
        if (UserDataManager.get().Is4X3())
        {
            mainCamera.transform.DOMoveX(-1.6f, 1f).OnComplete(callback);
        }
        else 
        {
            callback();
        }
    }

	public void MoveCameraToBase(TweenCallback callback = null)
	{
		// Base X is -0.6 on 4:3, 0.5 on 2:1 and 0 otherwise.
		float val = UserDataManager.get().Is4X3() ? -0.6f : 0f;
		if (UserDataManager.get().Is2X1()) {
			val = 0.5f;
		}

		// At base 0 no tween runs and the callback fires at once. Otherwise the move takes 1
		// second with a callback and 0.5 seconds without.
		if (val != 0f)
		{
			if (callback != null)
			{
				mainCamera.transform.DOMoveX(val, 1f).OnComplete(callback);
			}
			else
			{
				mainCamera.transform.DOMoveX(val, 0.5f);
			}
		}
		else
		{
			if (callback != null)
			{
				callback();
			}
		}
	}

    public void StepMoveCameraToPlayers(bool winCar)
    {
        ResetStepTime();

        // Offered only in single mode, to the local player, after a miss with no earlier second
        // chance and a ready rewarded video.
        bool canTryAnother = false;
        // Order of the checks matters: IsRewardedVideoReady and the offer event run only when all
        // earlier conditions hold.
        if (UserDataManager.get().IsSingleMode() && !winCar && !keyCarSecondChanceWas && IsMyTurn()) {
            canTryAnother = AppodealManager.Instance.IsRewardedVideoReady();

            if (canTryAnother) {
                AppodealManager.Instance.SendVideoOfferEvent("CarKeySecond", true);
            } else {
                AppodealManager.Instance.SendVideoOfferEvent("CarKeySecond", false);
            }
        }

        var posx = UserDataManager.get().Is4X3() ? -0.6f : 0f;
		if (UserDataManager.get().Is2X1()) {
            posx = 0.5f;
        }

		mainCamera.transform.DOMoveX(posx, 1f).OnComplete(() =>
        {
            // Clears the second-chance flag and puts the keys and the car away. It runs before
            // every outcome except the second attempt itself.
            UnityAction carKeysReset = () =>
            {
        		keyCarSecondChanceWas = false;

				podnos.Hide();
				podnos.carKeys.Reset();
				podnos.carKeys.HideCar(winCar);
            };

            if (canTryAnother)
            {
				var soundClip = AudioManager.get.leader.secondKey;
				leaderController.Say("Вы можете попробовать еще один ключ за просмотр видео-рекламы. Согласны?", soundClip, () =>
				{
					GetMyPlayerPointsPanel().AskShowVideo(() =>
					{
						AppodealManager.Instance.SendVideoAcceptEvent("CarKeySecond", true);

                        UnityAction secondChance = () =>
                        {
							// Set before the speech so that a second miss comes back here with no
							// offer.
							keyCarSecondChanceWas = true;

							var soundClip2 = AudioManager.get.leader.sectorKeyChoose2;
							leaderController.Say(Lang.SectorAutoKeyChooseSecondChance(), soundClip2, () =>
							{
								podnos.carKeys.SetCanChoose();
							});

							AppodealManager.Instance.CacheRewardedVideo();
						};

						AppodealManager.Instance.ShowRewardVideo(() => {
							secondChance();

							AppodealManager.Instance.SendVideoSuccessEvent("CarKeySecond", true);
						}, () =>
                        {
                            secondChance();

							AppodealManager.Instance.SendVideoSuccessEvent("CarKeySecond", false);
                        });
					},
					() =>
					{
						AppodealManager.Instance.SendVideoAcceptEvent("CarKeySecond", false);

						carKeysReset();

						// Declining continues with 500 points, and wonCar 1 picks its own line.
						StepSelectSymbol(500, false, 1);
					});
				}, 1);
            }
            else 
            {
                // Without an offer, a win ends with leaving the game and a miss continues with 500
                // points.
                carKeysReset();

                if (winCar)
                {
					var soundClip = AudioManager.get.leader.sectorKeyWin;
					leaderController.Say(Lang.SectorAutoKeyWin(), soundClip, () =>
					{
						var soundClip2 = AudioManager.get.leader.leaveGame;
						leaderController.Say(Lang.SectorAutoKeyWinBye(), soundClip2, () =>
						{
							// The local winner leaves the game: online through LeaveRoom and
							// offline by saving WON_CAR_AND_LEAVE, which LoadMenuScene resets. A
							// bot winner is put out and play goes on.
							if (IsMyTurn())
							{
								if (UserDataManager.get().IsOnlineMode())
								{
									LeaveRoom(UserDataManager.State.WON_CAR_AND_LEAVE);
								}
								else 
								{
									Storage.state = UserDataManager.State.WON_CAR_AND_LEAVE;
									LoadMenuScene(true);
                                }
							}
							else
							{
								ActivePlayerGetOut();
							}
                        }, 1);
					});
				}
                else
                {
					StepSelectSymbol(500, false, winCar ? 2 : 0);
				}
            }
        });
    }

    /// <summary>
    /// Called when 'exit' button is clicked in online game.
    /// Player leaves the game and looses.
    /// </summary>
    public void LeaveRoom(UserDataManager.State state)
    {
        // The leave reason is saved first, so later checks such as LoadMenuScene's see it.
        Storage.SaveState(state);

        GooglePlayManager.get().LeaveRoom();

		if (UserDataManager.get().IsFOnlineMode())
		{
			GooglePlayManager.get().FOM().StopListenActions();
		}

        // A win-type exit or the move to prize selection disables restoring the online game.
        if (state.Equals(UserDataManager.State.LEAVE_BY_WON_GAME) 
            || state.Equals(UserDataManager.State.WON_CAR_AND_LEAVE)
            || state.Equals(UserDataManager.State.WON_PRIZE_AND_LEAVE)
            || state.Equals(UserDataManager.State.SelectingPrizes))
        {
			if (UserDataManager.get().IsOnlineMode(true))
			{
				OnlineManager.get().SetCanRestore(false);
			}
			else if (UserDataManager.get().IsFOnlineMode())
            {
				FirebaseOnlineDataManager.get().SetCanRestore(false);
            }
        }

		// LEAVE_BY_WON_GAME and SelectingPrizes return without loading the menu, because the win
		// window or prize selection follows in this scene.
		if (state.Equals(UserDataManager.State.LEAVE_BY_WON_GAME))
        {
            return;
        }
        if (state.Equals(UserDataManager.State.SelectingPrizes)) {
            return;
        }

        // An ad follows only a car or prize win. The menu loads for every other reason.
        bool showAd = false;
        if (state.Equals(UserDataManager.State.WON_CAR_AND_LEAVE) || state.Equals(UserDataManager.State.WON_PRIZE_AND_LEAVE)) {
            showAd = true;
        }

		LoadMenuScene(showAd);
    }

    /// <summary>
    /// Вызвается, когда 'exit' кнопка нажата в онл. игре.
    /// Плейер покидает игру и проигрывает.
    /// </summary>
    public void OnPlayerDisconnected(int playerIndex)
    {
        // Passes the disconnect to OnMessageRecieved with the seat index as a string.
        GooglePlayManager.get().OnMessageRecieved("l_g", ""+playerIndex, "self");
    }

    public void DisconnectPlayer(int i)
    {
        // A seat already out only releases the lock.
        if (Storage.players[i].outFromGame)
        {
			GooglePlayManager.get().Unlock();
			return;
        }

		var controller = players[i];
		// The name comes from the seat's text, and the format's second argument is filled from
		// isMan.
		UserDataManager.get().ShowToast(string.Format("{0} покинул{1} игру.", controller.textName.text, controller.isMan ? "" : "а"), true);

		controller.Out();
        pointsPanel[i].ShowTimer(false, -1);
        pointsPanel[i].HideButtons();
        Storage.players[i].outFromGame = true;

        // If the leaving seat is active, its box and message are cleared and the turn passes.
        // Otherwise only the lock is released.
        if ((int)Storage.activePlayer == i)
        {
            if (podnos.gameObject.activeSelf)
            {
                podnos.Hide();
            }
            GetActivePointsPanel().HideMessage();

			Storage.ChangeActivePlayer();	
			StepNextPlayer();
        }
        else
        {
            GooglePlayManager.get().Unlock();
        }
    }
    
    public void OnApplicationPause(bool paused)
	{
        // Firebase mode ignores the pause once the game is won or the state falls in the numeric
        // range 10 to 20, which overlaps the range IsOnlineGameEnd uses.
        if (UserDataManager.get().IsFOnlineMode())
        {
			if (Storage.state.Equals(UserDataManager.State.LEAVE_BY_WON_GAME))
                return;

			if ((int)Storage.state >= 10 && (int)Storage.state <= 20)
			{
				return;
            }

            // Marks a pause on the local turn, so FirebaseOnlineTimerUpdate makes the player leave
            // if the deadline passes while away.
            if (paused && IsMyTurn())
            {
                gamePausedOnMyTurn = true;
            }
		}
        else if (UserDataManager.get().IsOnlineMode(true))
        {
            // OnlineManager mode shows the loss window when the room is gone and the manager
            // reports a disconnect, outside the same state range.
            if (!GooglePlayManager.get().IsRoomConnected() && OnlineManager.get().IsStateDisconnect())
            {
                if ((int)Storage.state >= 10 && (int)Storage.state <= 20)
                {
                    return;
                }
                ShowDisconnectInfoWindow();
            }
        }
	}

    public void ShowDisconnectInfoWindow(bool noInternet = false)
    {
        // Nothing is shown while an end-of-game window is already open.
        if (winWindow.gameObject.activeSelf) return;
        if (selectPrizesWindow.gameObject.activeSelf) return;
        if (prizesWinWindow.gameObject.activeSelf) return;
        if (resultWindow.gameObject.activeSelf) return;

        // Time is frozen and input blocked. The single button restores time and leaves with
        // LEAVE_BY_EXIT, and the second button is hidden.
        Time.timeScale = 0f;
        Block();
        confirmWindow.Show();
        confirmWindow.Init("Внимание", noInternet ? "Пропало интернет-соединение. Вам засчитано поражение." : "Вы покинули онлайн игру. Вам засчитано поражение.", "Закрыть", "Нет");
        confirmWindow.SetListeners(() => {
            Time.timeScale = 1f;

            LeaveRoom(UserDataManager.State.LEAVE_BY_EXIT);
        }, null);
        confirmWindow.SetVisibleSecondButton(false);
    }

    public bool IsCanRotateWheel()
    {
        // The super-final spin is allowed without the turn check. Otherwise a spin needs RollWheel
        // on the local turn.
        if (Storage.state.Equals(UserDataManager.State.SuperFinalWheel))
			return true;

		if (!Storage.state.Equals(UserDataManager.State.RollWheel))
            return false;

        if (!IsMyTurn())
            return false;

        return true;
    }

    public bool IsCanOpenAnyCell()
    {
        return Storage.state.Equals(UserDataManager.State.OpenSymbol);
    }

    public bool IsCanSelectPrizeOrMoney()
    {
		// On another player's turn this returns false online and true offline. On the local turn
		// it needs PrizeOrMoneySelect.
		if (!Instance.IsMyTurn())
		{
            if (UserDataManager.get().IsOnlineMode())
            {
                return false;
            }
            return true;
		}
        return Storage.state.Equals(UserDataManager.State.PrizeOrMoneySelect);
    }

    public bool IsMyTurn()
    {
        // The active seat's me flag decides the turn, so it relies on Storage.activePlayer
        // indexing a valid seat.
        if (Storage.GetActivePlayer().me)
        {
			return true;
        }
        return false;
    }

    public void SetStateRollingWheel()
    {
        ResetStepTime();
        // Marks the spin as running: exit and the back key ignore RollingWheel, and the answer
        // button turns off.
        Storage.state = UserDataManager.State.RollingWheel;
        buttonSayAnswer.interactable = false;
    }

    public PointsPanel GetActivePointsPanel()
    {
        var index = (int)Storage.activePlayer;
        return pointsPanel[index];
    }

    public PointsPanel GetMyPlayerPointsPanel()
    {
        // Returns the first seat flagged me, or null when no seat is.
        for (var i=0; i<3; i++)
        {
            if (Storage.players[i].me)
            {
                return pointsPanel[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Показывает игроку только его самого
    /// </summary>
    private void ShowOnlyMe()
    {
        // Every countdown is hidden and only the local seat's panel and name stay visible, as the
        // super final and prize selection use.
        for(var i = 0; i < 3; i++)
        {
            pointsPanel[i].ShowTimer(false, -1);
            if (!Storage.players[i].me)
            {
                pointsPanel[i].SetVisiblePlayer(false);
                players[i].SetNameTextVisible(false);
            }
            else 
            {
                pointsPanel[i].SetVisiblePlayer(true);
                players[i].SetNameTextVisible(true);
            }
        }
    }

    public LeaderController GetLeaderController()
    {
        return leaderController;
    }

    public Tablo GetTablo()
    {
        return tablo;
    }

    public Baraban GetBaraban()
    {
        return baraban;
    }

    public Podnos GetPodnos()
    {
        return podnos;
    }



    public void StepSuperFinalShowSelectedPrizes(bool withAnimation = false)
    {
        ShowOnlyMe();
        podnos.carKeys.HideCar();

        prizesArea.gameObject.SetActive(true);
        prizesArea.Clear();
        
		// selectedPrizes is a comma-separated id list. Each part goes through int.Parse and a
		// prizesMap lookup, so an empty part or an unknown id throws.
		var ids = (string)Storage.selectedPrizes;
		var splited = ids.Split(new char[] { ',' });
		foreach (var id in splited)
        {
			var prizeId = int.Parse(id);
            prizesArea.AddPrize(PrizeDataStorage.Instance.prizesMap[prizeId]);
        }

		// With animation the leader calls for the prizes and the camera tour follows. Without it
		// the prizes are only placed.
		if (withAnimation)
		{
			var soundClip = AudioManager.get.leader.prizesInStudio;
			leaderController.Say("Призы в студию!", soundClip, () =>
			{
				prizesArea.HidePrizes();
				StepMoveCameraToPrizes();
			});
        }
	}

    public void StepMoveCameraToPrizes()
    {
		// The current X is kept so that the camera returns to where it started after the reveal.
		float baseX = mainCamera.transform.position.x;
		float x = UserDataManager.get().Is4X3() ? 14 : 12.5f;
		if (UserDataManager.get().Is2X1()) {
            x = 12.3f;
        }

		mainCamera.transform.DOMoveX(x, 1f).OnComplete(() =>
        {
			prizesArea.ShowWithAnimation(() =>
			{
				// The prizes stay in view for 4 seconds before the camera returns and the choice
				// is asked.
				DOVirtual.DelayedCall(4f, () =>
				{
					mainCamera.transform.DOMoveX(baseX, 1f).OnComplete(() =>
					{
						Instance.StepSuperFinalOrGetPrizes();
					});
				});
			});
		});
    }

    public void StepSuperFinalOrGetPrizes()
    {
        // The local player chooses between the super game and taking the prizes on their own
        // panel.
        ShowOnlyMe();
		var soundClip = AudioManager.get.leader.superGameOrPrizes;
        leaderController.Say(Lang.SuperGameOrPrizes(), soundClip, () => {
            MoveCameraToLeft(() =>
            {
                GetMyPlayerPointsPanel().AskSuperGameOrPrizes();
            });
        });
    }

    public void StepTakePrizes()
    {
        var pointPanel = GetMyPlayerPointsPanel();
		pointPanel.playerController.SayPrizes();
		pointPanel.Say("Призы!", () =>
		{
			MoveCameraToBase(() =>
			{
				// The prizes fly toward the local panel's position, then input is blocked while
				// the win window shows.
				RectTransform rectTransform = GetMyPlayerPointsPanel().GetComponent<RectTransform>();
            	prizesArea.MovePrizesToPlayer(rectTransform.position);
                Block();
            	prizesWinWindow.Show(false);
			});
		});
	}

    public void StepSuperFinal()
    {
        // The super-final prizes go onto the wheel after the camera returns.
        MoveCameraToBase(() => {
            baraban.InitSuperFinalPrizes();
			var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.rollWheelSay2, AudioManager.get.leader.rollWheelSay3);
			leaderController.Say(Lang.RollWheel(Storage.GetMe().name), soundClip, () =>
            {
                // The state becomes SuperFinalWheel only after the prompt, so IsCanRotateWheel
                // allows the spin only then.
                Storage.state = UserDataManager.State.SuperFinalWheel;
                Storage.SaveState(UserDataManager.State.NULL);
			});
        });
    }

    public void StepSuperFinalPrize(PrizeData prize)
    {
        leaderController.Say(Lang.SuperFinalPrize(prize.itemName), () => {
            StepSuperFinalShowQuestion();
        });
    }

    public void StepSuperFinalShowQuestion()
    {
        // The question is set up before the count below reads its answer length.
        Storage.InitQuestionForSuperFinal();
        baraban.zoomBaraban.SetVisible(false);
        // Half the answer length plus one, by integer division: 7 letters give 4 symbols to name
        // and 8 give 5.
        Storage.SaveSuperFinalCharsToSay(Storage.superFinalQuestion.answer.Length / 2 + 1);
		var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.voprosForSuperGame);
		leaderController.Say(Lang.SuperFinalQuestion(), soundClip, () => {
            Storage.SaveState(UserDataManager.State.SuperFinalCharSay);
			SuperFinalShowQuestion();
			DOVirtual.DelayedCall(1.5f, () =>
			{
			    StepSuperFinalCharsSay();
			});
        });
    }

    void SuperFinalShowQuestion()
    {
		QuestionData question = Storage.superFinalQuestion;

        questionText.text = question.questionText;
        tablo.InitAnswer(question.answer);
	}

    /// <summary>
    /// Step for super final: open chars
    /// required chars amount: Storage.superFinalCharsToSay
    /// </summary>
    public void StepSuperFinalCharsSay()
    {
		// Entry and resume point of symbol naming. The state is saved so that ContinueGame returns
		// here.
		Storage.SaveState(UserDataManager.State.SuperFinalCharSaying);

		// While symbols remain, the leader asks for them and the pad opens, and each one comes
		// back through CheckSymbol and StepSuperFinalNextCharSay.
		if (Storage.superFinalCharsToSay > 0)
		{
			var soundClip2 = AudioManager.get.GetRandomClip(AudioManager.get.leader.saySymbol2);
			leaderController.Say(Lang.SuperFinalSaySymbol(Storage.superFinalCharsToSay), soundClip2, () =>
			{
				bloknot.Show();
			});
		}
        else
        {
            // With no symbols left, the stored timer end is compared with now in milliseconds
            // (ticks / 10000). Time left goes to answer entry, and none left goes to the time-out
            // step.
            var currentMillis = System.DateTime.Now.Ticks / 10000;
            var endMillis = Storage.GetSuperFinalAnswerTimerEnd();
            // Milliseconds divided by 1000 give whole seconds, so less than one second left counts
            // as timed out.
            var diffSeconds = (int)(endMillis - currentMillis) / 1000;
            if (diffSeconds > 0)
            {
                // уже открыли все символы, можно пытаться назвать ответ
				var soundClip2 = AudioManager.get.GetRandomClip(AudioManager.get.leader.twoMinutes);
				leaderController.Say("Время пошло!", soundClip2, () =>
				{
					Storage.state = UserDataManager.State.SuperFinalAnswerSay;
					bloknot.Show();
					tablo.StartEnteringAnswer();
				});
			}
            else 
            {
                // время вышло!
                StepSuperFinalTimeIsOut();
            }
        }
    }

    private void StepSuperFinalNextCharSay()
    {
        // A full board after any symbol wins at once, before the count goes down.
        if (tablo.IsWin())
        {
            StepSuperFinalWin();
            return;
        }

        // Decrements and saves the remaining count, so a resume asks only for the rest.
        Storage.SaveSuperFinalCharsToSay(Storage.superFinalCharsToSay - 1);

        if (Storage.superFinalCharsToSay > 0)
        {
            bloknot.Show();
        }
        else
        {
            // Время пошло!
			Storage.SaveState(UserDataManager.State.SuperFinalAnswerSay);
			var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.twoMinutes);
			leaderController.Say(Lang.SuperFinalMinuteForAnswer(), soundClip, () => {
				// The answer timer starts from now, after the prompt, in milliseconds.
				var currentMillis = System.DateTime.Now.Ticks / 10000;
				Storage.SaveSuperFinalAnswerTimerStart(currentMillis);

				bloknot.Show();
				tablo.StartEnteringAnswer();
			});
        }
    }

    public void StepSuperFinalTimeIsOut()
    {
        leaderController.Say("Время вышло!", () =>
        {
            // A board already complete when time runs out still counts as a win.
            if (tablo.IsWin())
            {
                StepSuperFinalWin();
                return;
            }

            StepSuperFinalLose(true);
        });
    }

    public void StepSuperFinalWin()
    {
        AudioManager.get.PlaySound(AudioManager.get.roundWin);
		var soundClip = AudioManager.get.GetRandomClip(AudioManager.get.leader.finalWin);
		leaderController.Say("И у нас есть победитель! Поздравляю!", soundClip, () => {
            Block();
            prizesWinWindow.Show(true);
            // The saved game is reset after the win window appears, so this super final cannot be
            // continued.
            Storage.Reset(true);
        });
    }

    public void StepSuperFinalLose(bool timeOut = false)
    {
        string text;
        // Both texts lead to StepShowAnswer, and only the reason given differs.
        if (timeOut)
        {
            text = "К сожалению Вы проиграли. Ваши призы сгорают.";
        }
        else 
        {
            text = "К сожалению это не правильный ответ. Ваши призы сгорают.";
        }

        leaderController.Say2(text, StepShowAnswer, new AudioClip[] { AudioManager.get.leader.lose, AudioManager.get.leader.lostPrizes });
    }

    public void Block()
    {
        // The blocker object covers the scene and stops input until Unblock.
        blocker.SetActive(true);
    }

    public void Unblock()
    {
        blocker.SetActive(false);
    }

    private void ConfirmExit()
    {
        if (winWindow.gameObject.activeSelf) return;

        // Only offline play is paused while the dialog is open. Online the time scale stays at 1.
        if (!UserDataManager.get().IsOnlineMode())
        {
            Time.timeScale = 0f;
        }

        Block();
        confirmWindow.Show();
        if (UserDataManager.get().IsOnlineMode())
        {
            confirmWindow.Init("Внимание", "Хотите покинуть игру? Вам будет засчитано поражение.", "Да", "Нет");
        }
        else 
        {
            confirmWindow.Init("Внимание", "Хотите покинуть текущую игру? Вы сможете продолжить ее позже.", "Да", "Нет");
        }
        confirmWindow.SetListeners(() => {
            // An online exit sends the Firebase leave message first. LeaveRoom then records the
            // exit and loads the menu.
            if (UserDataManager.get().IsOnlineMode())
            {
				if (UserDataManager.get().IsFOnlineMode())
				{
					GooglePlayManager.get().FOM().SendLeaveGame();
				}
                // LeaveRoom loads the menu itself.
                LeaveRoom(UserDataManager.State.LEAVE_BY_EXIT);
                Time.timeScale = 1f;
                return;
            }

			Time.timeScale = 1f;
			LoadMenuScene();
        }, () => {
            Time.timeScale = 1f;
        });
    }

    private bool IsOnlineGameEnd()
    {
        // KeyOrSymbolSelect is exempt so that the timer runs during the car-key choice.
        if (Storage.state.Equals(UserDataManager.State.KeyOrSymbolSelect))
            return false;

        // Any state with a numeric value of 10 or more stops the turn timer.
        if ((int)Storage.state >= 10)
            return true;
        
        return false;
    }

    private void UpdateOnlineTimer()
    {
        // Runs each frame in OnlineManager mode. It shows a countdown during the last 10 of 25
        // seconds, and after 0 the local player skips their own turn while a remote one is pinged.
        if (!UserDataManager.get().IsOnlineMode())
            return;
        
        if (stepStartTime < 0)
            return;

		// With two players out the timer stops for good.
		if (GetPlayersOutCount() == 2)
		{
			stepStartTime = -1;
			GetActivePointsPanel().ShowTimer(false, -1);
			return;
		}

        if (IsOnlineGameEnd())
        {
            stepStartTime = -1;
            GetActivePointsPanel().ShowTimer(false, -1);
            return;
        }

        // Despite the name this holds ticks, the same unit as stepStartTime.
        var currentMillis = System.DateTime.Now.Ticks;

        // Eighteen seconds after the start, seconds is 7 and the panel shows 7. At 26 seconds it
        // is -1 and the timeout branch runs.
        int diffSeconds = (int)new System.TimeSpan(currentMillis - stepStartTime).TotalSeconds;
        var seconds = SECONDS_FOR_STEP - diffSeconds;

        // Next 'Say time is out!' should start after 20 seconds after last say
        var sayTimeOutDiffSeconds = 20;
        // With no earlier timeout line the gap starts at 20, so the first warning can play at
        // once.
        if (timeOutSayTime > -1)
        {
            sayTimeOutDiffSeconds = (int)new System.TimeSpan(currentMillis - timeOutSayTime).TotalSeconds;
        }

        // Next timeout ping starts more than 2 seconds after last ping
        var pingTimeOutDiffSeconds = 10;
        if (timeOutPingTime > -1)
        {
            pingTimeOutDiffSeconds = (int)new System.TimeSpan(currentMillis - timeOutPingTime).TotalSeconds;
        }

        // From 10 seconds left the countdown shows. At more than 10 nothing is displayed.
        var timeIsShow = seconds <= 10;
        if (timeIsShow)
        {
            
            if (seconds >= 0)
            {
                // The warning needs 20 seconds since the last one and a silent leader. A random
                // index of 0 to 3 picks both the line and its clip.
                if (sayTimeOutDiffSeconds >= 20)
                {
                    if (!leaderController.IsSaying())
                    {
                        // say label
                        timeOutSayTime = currentMillis;
                        var randomMessage = Random.Range(0, 4);
                        leaderController.Say(Lang.TimeIsOut(randomMessage), AudioManager.get.leader.timeIsOut[randomMessage]);
                    }
                }

                // Первые N секунд - опрашиваем только
                GetActivePointsPanel().ShowTimer(true, seconds);
            }
            else
            {
                // Without a connection the loss window shows, and the turn is not skipped.
                if (!GooglePlayManager.get().IsInternetConnectionPossible()) {
                    // still have possibilitty to finish game, just tell user about problems
                    ShowDisconnectInfoWindow(true);
                    return;
                }

                // Вторые N секунд - предупреждаем отсутствие игрока и пропускаем ход
                if (IsMyTurn())
                {
                    
                    // Скипаем ход, отправляем всем уведомление о смене игрока
                    ChangeActivePlayereByTimeout();
                    // The local player's own timeout passes the turn locally, then tells the
                    // others.
                    GooglePlayManager.get().SendNextTurnByTimeout();
                    
                    GooglePlayManager.get().AchievSleep();
                }
				else if (GooglePlayManager.get().onPingFail == null)
				{
					// One ping is pending at a time, and a new one also needs more than 2 seconds
					// since the last.
					if (pingTimeOutDiffSeconds > 2)
					{
						// make ping 
						timeOutPingTime = currentMillis;

						// The seat is captured now, so the delayed disconnect targets the pinged
						// seat even if the turn changes.
						var activePlayer = (int)OnlineManager.get().activePlayer;
						GooglePlayManager.get().SendPing(activePlayer);
						// If OnPingSuccess does not kill this call within 3 seconds, the seat is
						// disconnected and the slot is cleared for the next ping.
						GooglePlayManager.get().onPingFail = DOVirtual.DelayedCall(3, () =>
						{
							// Вызываем дисконнект активного игрока, если за 3 сек. не получили понг.
							Instance.DisconnectPlayer(activePlayer);
							GooglePlayManager.get().onPingFail = null;
						});
					}
				}
			}
        }
    }

    public void OnPingSuccess()
    {
        // Kills the pending disconnect and clears the slot, so the next timeout can ping again.
        if (GooglePlayManager.get().onPingFail != null)
        {
			GooglePlayManager.get().onPingFail.Kill();
			GooglePlayManager.get().onPingFail = null;
		}
    }

    /// <summary>
    /// Заставить сделать ход следующего игрока тогда, когда таймаут уже в процессе.
    /// </summary>
    public void ChangeActivePlayereByTimeout()
    {
		//Скинуть объекты активного игрока.
		if (bloknot.gameObject.activeSelf)
		{
			// An open pad may mean answer entry is in progress, so the entry is cancelled and the
			// answer panel animation reversed, as in StepCancelAnswer.
			bloknot.gameObject.SetActive(false);	
			tablo.CancelEnteringAnswer();
			panelUI.GetComponent<DOTweenAnimation>().DOPlayBackwards();
		}

		if (podnos.gameObject.activeSelf)
		{
			podnos.Hide();
		}
        
        // Hints for sector plus and the wheel are stopped so that they do not carry over to the
        // next player.
        tablo.StopHintSectorPlus();
		baraban.StopHandHint();

		GetActivePointsPanel().ShowTimer(false, -1);

        //Поменять активного игрока и переключить
        Storage.ChangeActivePlayer();
        // The turn passes before StepNextPlayer, which resets the series and prompts the new
        // player to spin.
        StepNextPlayer();
    }

    // Update is called once per frame
    void Update()
    {
        // Firebase mode and OnlineManager mode each run their own timer. The back key is checked
        // in every mode.
        if (UserDataManager.get().IsFOnlineMode())
        {
            FirebaseOnlineTimerUpdate();
        }
        if (UserDataManager.get().IsOnlineMode(true))
        {
            // Time accumulates every frame but resets only when a check runs with the room
            // connected, so a check follows at once after a reconnection.
            time += Time.deltaTime;
            if (time > 10)
            {
                if (GooglePlayManager.get().IsRoomConnected())
                {
                    time = 0;
                    // Token checks stop after more than 10 successes in a row, and a failure
                    // resets the count.
                    if (messagesSended <= 10)
                    {
                        if (GooglePlayManager.get().CheckTokens())
                        {
                            messagesSended++;
                        }
                        else
                        {
                            messagesSended = 0;
                        }
                    }
                }
            }
            UpdateOnlineTimer();
        }

        OnBackKeyPressed();
    }
    
    /// <summary>
    /// The same countdown as UpdateOnlineTimer, but a local timeout after a pause makes the player
    /// leave, and the active seat is read from FirebaseOnlineDataManager.
    /// </summary>
    private void FirebaseOnlineTimerUpdate()
    {
        if (stepStartTime < 0)
            return;

		if (GetPlayersOutCount() == 2)
		{
			stepStartTime = -1;
			GetActivePointsPanel().ShowTimer(false, -1);
			return;
		}

        if (IsOnlineGameEnd())
        {
            stepStartTime = -1;
            GetActivePointsPanel().ShowTimer(false, -1);
            return;
        }

        var currentMillis = System.DateTime.Now.Ticks;

        int diffSeconds = (int)new System.TimeSpan(currentMillis - stepStartTime).TotalSeconds;
        var seconds = SECONDS_FOR_STEP - diffSeconds;

        // Next 'Say time is out!' should start after 20 seconds after last say
        var sayTimeOutDiffSeconds = 20;
        if (timeOutSayTime > -1)
        {
            sayTimeOutDiffSeconds = (int)new System.TimeSpan(currentMillis - timeOutSayTime).TotalSeconds;
        }

        // Next timeout ping starts more than 2 seconds after last ping
        var pingTimeOutDiffSeconds = 10;
        if (timeOutPingTime > -1)
        {
            pingTimeOutDiffSeconds = (int)new System.TimeSpan(currentMillis - timeOutPingTime).TotalSeconds;
        }

        var timeIsShow = seconds <= 10;
        if (timeIsShow)
        {
            
            if (seconds >= 0)
            {
                // Any frame inside the countdown clears the pause flag, so only a pause that lasts
                // past the deadline counts.
                gamePausedOnMyTurn = false;
                if (sayTimeOutDiffSeconds >= 20)
                {
                    if (!leaderController.IsSaying())
                    {
                        // say label
                        timeOutSayTime = currentMillis;
                        var randomMessage = Random.Range(0, 4);
                        leaderController.Say(Lang.TimeIsOut(randomMessage), AudioManager.get.leader.timeIsOut[randomMessage]);
                    }
                }

                // Первые N секунд - опрашиваем только
                GetActivePointsPanel().ShowTimer(true, seconds);
            }
            else
            {
                if (!GooglePlayManager.get().IsInternetConnectionPossible()) {
                    // still have possibilitty to finish game, just tell user about problems
                    ShowDisconnectInfoWindow(true);
                    return;
                }

                // Вторые N секунд - предупреждаем отсутствие игрока и пропускаем ход
                if (IsMyTurn())
                {
                    // The app was away through the whole countdown: the leave is sent, listening
                    // stops, LEAVE_BY_EXIT is saved and the loss window shows.
                    if (gamePausedOnMyTurn)
                    {
                        GooglePlayManager.get().FOM().SendLeaveGame();
						GooglePlayManager.get().FOM().StopListenActions();
						
						Storage.SaveState(UserDataManager.State.LEAVE_BY_EXIT);

                        ShowDisconnectInfoWindow();
                    }
					else
					{
						// Скипаем ход, отправляем всем уведомление о смене игрока
						ChangeActivePlayereByTimeout();
						GooglePlayManager.get().SendNextTurnByTimeout();
                    
						GooglePlayManager.get().AchievSleep();
					}
                }
				else if (GooglePlayManager.get().onPingFail == null)
				{
					if (pingTimeOutDiffSeconds > 2)
					{
						// make ping 
						timeOutPingTime = currentMillis;

						var activePlayer = (int)FirebaseOnlineDataManager.get().activePlayer;
						GooglePlayManager.get().SendPing(activePlayer);
						GooglePlayManager.get().onPingFail = DOVirtual.DelayedCall(3, () =>
						{
							// Вызываем дисконнект активного игрока, если за 3 сек. не получили понг.
							Instance.DisconnectPlayer(activePlayer);
							GooglePlayManager.get().onPingFail = null;
						});
					}
				}
			}
        }
        else
        {
            // More than 10 seconds left also clears the pause flag.
            gamePausedOnMyTurn = false;
        }
    }

    private void OnBackKeyPressed()
    {
        // Escape is ignored while any modal window is active.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (resultWindow.gameObject.activeInHierarchy) return;
            if (confirmWindow.gameObject.activeInHierarchy) return;
            if (winWindow.gameObject.activeInHierarchy) return;
            if (selectPrizesWindow.gameObject.activeInHierarchy) return;
            if (prizesWinWindow.gameObject.activeInHierarchy) return;

            switch (Storage.state)
            {
                // During answer entry Escape cancels the entry, during a spin it does nothing, and
                // in any other state it asks to exit.
                case UserDataManager.State.SayWord:
                    StepCancelAnswer();
                    break;
                
                case UserDataManager.State.RollingWheel:
                    //do nothing
                    break;

                default:
                    ConfirmExit();
                    break;
            }
        }
    }

    /// <summary>
    /// Linear search by id in the offline super-game list, returning false when no entry matches.
    /// </summary>
    public bool IsSingleModePrize(int prizeId)
    {
        foreach (var prize in prizes)
        {
            if (prize.id == prizeId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The same search over the offline sector-prize list.
    /// </summary>
    public bool IsSingleModeSectorPrize(int prizeId)
    {
        foreach (var prize in prizesForSectorPrize)
        {
            if (prize.id == prizeId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The same search over the online super-game list.
    /// </summary>
    public bool IsOnlineModePrize(int prizeId)
    {
        foreach (var prize in prizesOnline)
        {
            if (prize.id == prizeId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The same search over the online sector-prize list.
    /// </summary>
    public bool IsOnlineModeSectorPrize(int prizeId)
    {
        foreach (var prize in prizesForSectorPrizeOnline)
        {
            if (prize.id == prizeId)
            {
                return true;
            }
        }
        return false;
    }
}
