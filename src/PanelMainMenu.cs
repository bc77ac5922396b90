/*
 * Runs the main menu: Start sets up global state, finds the sibling panels under the parent
 * Canvas, shows the menu and wires its buttons. Navigation goes through onHideCallback: a menu
 * button stores a callback that opens the chosen panel and then slides the menu out, and each
 * chosen panel's own callback refreshes the category and slides the menu back in. Each Show also
 * refreshes the prize badge and the update button, and may offer, through the shared confirmation
 * dialog, to restore lost online progress for a rewarded video. Escape closes the topmost open
 * layer or quits.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Firebase.Database;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PanelMainMenu : BaseMenuPanel
{
	public VerticalLayoutGroup group;
	public Text categoryText;
	public Button updateGame;
	public Button buttonAchievs;
	public Button buttonHighscores;
	public Button buttonVote;
	public Button buttonVKGroup;
	public GameObject badge;
    /// <summary>
    /// Text inside badge, found in Init and written by Show.
    /// </summary>
    Text badgeText;
	public GameObject loadingPanel;

	public SVGImporter.SVGImage bkgImage;
	public SVGImporter.SVGAsset[] bkgImages;
	
	/// <summary>
	/// Sibling panels, found by Init under the parent Canvas.
	/// </summary>
	PanelSelectMode panelSelectMode;
	PlayerEditController playerEditController;
	PanelSelectRoom panelSelectRoom;
	PanelSelectCategory panelSelectCategory;
	PanelSettings panelSettings;

    CanvasGroup canvasGroup;
    /// <summary>
    /// Looping pulse on updateGame, kept so the next Show can kill it.
    /// </summary>
    Sequence updatePulse;

    /// <summary>
    /// Indexed by UserDataManager.category, which PanelSelectCategory sets to 0, 1 or 2; bkgImages
    /// is indexed the same way.
    /// </summary>
    string[] CATEGORIES = { "Вопросы для детей", "Вопросы для школьников", "Вопросы для эрудитов" };
    Color[] CATEGORIES_COLOR = { new Color(169 / 255f, 253 / 255f, 173 / 255f), new Color(255, 255, 255), new Color(240 / 255f, 153 / 255f, 251 / 255f) };

	protected override void Start()
	{
		base.Start();

        // DOTween tweens run on scaled time by default, so the slide-in started by Show depends on
        // a time scale of 1 here.
        Time.timeScale = 1;
		UserDataManager.get().gameMode = UserDataManager.GameMode.SINGLE;

		// The menu stays active after sliding out, so its Update keeps handling Escape for the
		// panels opened over it.
		disactiveOnHide = false;

        Application.runInBackground = true;

        canvasGroup = GetComponent<CanvasGroup>();

        // Init must come before Show, because Show writes badgeText and may use panelSelectMode's
        // confirmation dialog, both set up in Init.
        Init();

		Show();

		GooglePlayManager.get().Init();
		NamesStorage.Instance.Init();

		InitTopPanel();
        UpdateCategory();

        if (AppodealManager.Instance.newYear && AppodealManager.Instance.newYearMusic)
        {
			AudioManager.get.PlayMusic(AudioManager.get.roomMusicNewYear, 0.5f);
        }
        else
        {
			AudioManager.get.PlayMusic(AudioManager.get.menuBkg, 0.5f);
        }

		// The vote and community buttons appear only once the stored won_round count is above
		// zero.
		int won_round = PlayerPrefs.GetInt("won_round", 0);
        if (won_round > 0)
		{
            // The sequence is created even when it is never played, so the click handler can
            // always kill it.
            Sequence s = DOTween.Sequence();

            buttonVote.gameObject.SetActive(true);
            buttonVote.onClick.AddListener(() => {
                PlayerPrefs.SetInt("vote_clicked", 1);
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.quizwheel");
                s.Kill();
			});
            // Until the vote button has been clicked once, it pulses from 1 to 1.1 and back over
            // 0.4 s, looping forever. The click stores vote_clicked and stops the pulse.
            if (PlayerPrefs.GetInt("vote_clicked", 0) != 1)
            {
                s.Append(buttonVote.GetComponent<RectTransform>().DOScale(1.1f, 0.2f));
                s.Append(buttonVote.GetComponent<RectTransform>().DOScale(1f, 0.2f));
                s.SetLoops(-1);
                s.Play();
            }

            buttonVKGroup.gameObject.SetActive(true);
            buttonVKGroup.onClick.AddListener(() => {
				// The button hides itself after one click, until Show or SetAlpha turns it back
				// on.
				buttonVKGroup.gameObject.SetActive(false);
                Application.OpenURL("https://vk.com/club100000000");
            });
        }
		else
		{
			buttonVote.gameObject.SetActive(false);
			buttonVKGroup.gameObject.SetActive(false);
		}

        if (UserDataManager.get().Is2X1())
		{
			// When Is2X1 is true, the background is stretched to 1.11 on X with a near-instant
			// tween.
			bkgImage.rectTransform.DOScaleX(1.11f, 0.01f); 
        }
	}

    public override void Show()
    {
        // The steps below run on every call, even when base.Show returned early because the menu
        // was already visible.
        base.Show();

        int notInstalled = InventoryStorage.Instance.GetCountNotInstalledPrizes();

        // For example, 3 uninstalled prizes show the badge with "3", and 0 hides it.
        if (notInstalled > 0)
		{
			badgeText.text = "" + notInstalled;
            badge.SetActive(true);
		}
		else
		{
			badge.SetActive(false);
		}

		if (GooglePlayManager.get().IsNewVersionExist())
		{
			updateGame.gameObject.SetActive(true);

			// The pulse of an earlier Show is killed first, so only one drives the scale.
			updatePulse.Kill();
			// The scale is reset so a pulse killed halfway cannot leave the button enlarged. The
			// new pulse goes from 1 to 2 and back to 1 over 0.6 s.
			updateGame.transform.localScale = Vector3.one;
			Sequence s = updatePulse = DOTween.Sequence();
			s.Append(updateGame.GetComponent<RectTransform>().DOScale(2, 0.3f));
			s.Append(updateGame.GetComponent<RectTransform>().DOScale(1, 0.3f));
			s.SetLoops(-1);
			s.Play();
		}
		else
		{
			updateGame.gameObject.SetActive(false);
		}

        // The second check runs only when the first opened no dialog, so the two offers never
        // compete for the one confirmation panel and its listeners.
        if (!CheckOnlineGameRestore())
		{
			CheckFirebaseOnlineGameRestore();
		}

		int won_round = PlayerPrefs.GetInt("won_round", 0);
		if (won_round > 0)
		{
            buttonVKGroup.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Same flow as CheckOnlineGameRestore, but for FirebaseOnlineDataManager, passing firebase =
    /// true to the handlers. It returns nothing, since no check follows it.
    /// </summary>
    void CheckFirebaseOnlineGameRestore()
    {
        if (FirebaseOnlineDataManager.get().IsCanRestoreLoseProgress())
        {
            int backupRound = (int)FirebaseOnlineDataManager.get().backupGameRound;
            int backupPoints = (int)FirebaseOnlineDataManager.get().backupPoints;

            if (backupRound > 0)
            {
                //окно с предложением восстановить данные за просмотр рекламы
                if (AppodealManager.Instance.IsRewardedVideoReady())
                {
                    string str = string.Format("Вам засчитан проигрыш в онлайн игре. Желаете восстановить({0} {1} очков) за просмотр видео-рекламы?", UserDataManager.get().GetRoundName(backupRound), backupPoints);
                    var pc = panelSelectMode.panelConfirmation;
                    pc.SetText(str);
                    pc.InitButtonsText("Да", "Нет");
                    pc.InitListeners(() =>
                    {
                        OnlineRestoreAccept(true);
                    }, () =>
                    {
                        OnlineRestoreNo(true, true);
                    });
                    pc.Show();

                    AppodealManager.Instance.SendVideoOfferEvent("OnlineGameRestore", true);
                }
                else
                {
                    OnlineRestoreNo(false, true);
                    AppodealManager.Instance.SendVideoOfferEvent("OnlineGameRestore", false);
                }
            }
            else
            {
                FirebaseOnlineDataManager.get().SetCanRestore(false);
            }
        }
    }

    /// <summary>
    /// Returns true only when the restore dialog was opened. With a backup round of 0 or less, the
    /// restore flag is just cleared. With no rewarded video ready, the lost progress is dropped at
    /// once without asking, and false is returned.
    /// </summary>
    bool CheckOnlineGameRestore()
    {
        if (OnlineManager.get().IsCanRestoreLoseProgress())
        {
            int backupRound = (int)OnlineManager.get().backupGameRound;
            int backupPoints = (int)OnlineManager.get().backupPoints;

            if (backupRound > 0)
            {
                //окно с предложением восстановить данные за просмотр рекламы
                if (AppodealManager.Instance.IsRewardedVideoReady())
                {
                    string str = string.Format("Вам засчитан проигрыш в онлайн игре. Желаете восстановить({0} {1} очков) за просмотр видео-рекламы?", UserDataManager.get().GetRoundName(backupRound), backupPoints);
                    var pc = panelSelectMode.panelConfirmation;
                    pc.SetText(str);
                    pc.InitButtonsText("Да", "Нет");
                    // The first button leads to the video and the restore, the second to dropping
                    // the progress. The dialog slides out before either runs.
                    pc.InitListeners(() =>
                    {
                        OnlineRestoreAccept(false);
                    }, () =>
                    {
                        OnlineRestoreNo(true, false);
                    });
                    pc.Show();

                    AppodealManager.Instance.SendVideoOfferEvent("OnlineGameRestore", true);

                    return true;
                }
                else
                {
                    // sendEvent is false here because no offer was shown that could be declined.
                    OnlineRestoreNo(false, false);
                    AppodealManager.Instance.SendVideoOfferEvent("OnlineGameRestore", false);
                }
            }
            else
            {
                OnlineManager.get().SetCanRestore(false);
            }
        }

        return false;
    }

    /// <summary>
    /// Whichever of the two callbacks ShowRewardVideo invokes, the backup is restored; they differ
    /// only in the flag sent with the success event.
    /// </summary>
    void OnlineRestoreAccept(bool firebase = false)
    {
        AppodealManager.Instance.SendVideoAcceptEvent("OnlineGameRestore", true);
        AppodealManager.Instance.ShowRewardVideo(() =>
        {
            AppodealManager.Instance.SendVideoSuccessEvent("OnlineGameRestore", true);
            RestoreOnlineBackupData(firebase);
        }, () =>
        {
            AppodealManager.Instance.SendVideoSuccessEvent("OnlineGameRestore", false);
            RestoreOnlineBackupData(firebase);
        });
	}

	/// <summary>
	/// Copies the backup round and points into the current fields before RestorePoints and Save, so
	/// the saved state holds the restored values. Clearing the restore flag keeps the offer from
	/// coming back on the next Show.
	/// </summary>
	void RestoreOnlineBackupData(bool firebase = false)
	{
        if (firebase)
        {
            FirebaseOnlineDataManager.get().gameRound = FirebaseOnlineDataManager.get().backupGameRound;
            FirebaseOnlineDataManager.get().myPlayerPoints = FirebaseOnlineDataManager.get().backupPoints;

            FirebaseOnlineDataManager.get().RestorePoints();

            FirebaseOnlineDataManager.get().Save();
            FirebaseOnlineDataManager.get().SetCanRestore(false);

            UserDataManager.get().ShowToast("Раунд и очки восстановлены!", true);

            AppodealManager.Instance.CacheRewardedVideo();  //загружаем рекламу заново для следующего показа
        }
        else
        {
            OnlineManager.get().gameRound = OnlineManager.get().backupGameRound;
            OnlineManager.get().myPlayerPoints = OnlineManager.get().backupPoints;

            OnlineManager.get().RestorePoints();

            OnlineManager.get().Save();
            OnlineManager.get().SetCanRestore(false);

            UserDataManager.get().ShowToast("Раунд и очки восстановлены!", true);

            AppodealManager.Instance.CacheRewardedVideo();  //загружаем рекламу заново для следующего показа
        }
	}

	/// <summary>
	/// Clears the restore flag, zeroes the current round and points, then saves both the backup and
	/// the main data. sendEvent controls only the decline analytics event.
	/// </summary>
	void OnlineRestoreNo(bool sendEvent, bool firebase = false)
    {
		if(sendEvent)
		{
            AppodealManager.Instance.SendVideoAcceptEvent("OnlineGameRestore", false);
        }

        if (firebase)
        {
            FirebaseOnlineDataManager.get().SetCanRestore(false);

            FirebaseOnlineDataManager.get().gameRound = 0;
            FirebaseOnlineDataManager.get().myPlayerPoints = 0;

            FirebaseOnlineDataManager.get().SaveBackupData();
            FirebaseOnlineDataManager.get().Save();
        }
        else
        {
            OnlineManager.get().SetCanRestore(false);

            OnlineManager.get().gameRound = 0;
            OnlineManager.get().myPlayerPoints = 0;

            OnlineManager.get().SaveBackupData();
            OnlineManager.get().Save();
        }
	}

    /// <summary>
    /// Hides or shows the menu without deactivating it. Alpha and raycast blocking change together,
    /// so a hidden menu cannot be clicked.
    /// </summary>
    public void SetAlpha(bool visible)
    {
        canvasGroup.alpha = visible ? 1 : 0;
        canvasGroup.blocksRaycasts = visible;
		
		// The community button follows visibility, but stays off until won_round is above zero.
		buttonVKGroup.gameObject.SetActive(visible && PlayerPrefs.GetInt("won_round", 0) > 0);
    }

    void OnDestroy()
	{
        AudioManager.get.StopMusic();
        // Kills every running tween in the app, not only this panel's, without completing them.
        DOTween.KillAll(false);
    }

	void Init()
	{
        InitQualitySettings();

        // Panels are looked up under the parent Canvas with inactive ones included, because they
        // are inactive while hidden.
        var canvas = gameObject.GetComponentInParent<Canvas>();

		panelSelectMode = canvas.GetComponentInChildren<PanelSelectMode>(true);
		playerEditController = canvas.GetComponentInChildren<PlayerEditController>(true);
		panelSelectRoom = canvas.GetComponentInChildren<PanelSelectRoom>(true);
		panelSelectCategory = canvas.GetComponentInChildren<PanelSelectCategory>(true);
		panelSettings = canvas.GetComponentInChildren<PanelSettings>(true);

        // Gives PanelSelectMode a reference back to this menu.
        panelSelectMode.panelMainMenu = this;

		//перед загрузкой - кликабельный экран с закрывающей шторкой, не покажет загрузку но чтобы не нажали опять
		panelSelectRoom.showLoading = () => {
			loadingPanel.SetActive(true);
        };

		badgeText = badge.GetComponentInChildren<Text>(true);

		InitPanels();

		// Only active buttons are returned, in hierarchy order: 0 play, 1 categories, 2 room, 3
		// settings, as the handlers below expect.
		var buttons = group.GetComponentsInChildren<Button>();

		//нажина кнопка играть
		buttons[0].onClick.AddListener(() =>
		{
			// Each button replaces onHideCallback, so only the last choice runs, and only after
			// the slide-out finishes. Hide does nothing while the menu is not visible.
			onHideCallback = () =>
			{
				panelSelectMode.Show();
                playerEditController.editAvatar.gameObject.SetActive(false);
                buttonVKGroup.gameObject.SetActive(false);
            };
			Hide();
		});

		//категории
		buttons[1].onClick.AddListener(() => {
			onHideCallback = () =>
			{
				panelSelectCategory.Show();
                playerEditController.editAvatar.gameObject.SetActive(false);
                buttonVKGroup.gameObject.SetActive(false);
            };
			Hide();
		});

		//выбор комнаты
		buttons[2].onClick.AddListener(() =>
		{
			onHideCallback = () =>
			{
				panelSelectRoom.Show();
                playerEditController.editAvatar.gameObject.SetActive(false);
                buttonVKGroup.gameObject.SetActive(false);
            };
			Hide();
		});

        //настройки
        buttons[3].onClick.AddListener(()=>
		{

			onHideCallback = () =>
			{
				panelSettings.Show();
                playerEditController.editAvatar.gameObject.SetActive(false);
                buttonVKGroup.gameObject.SetActive(false);
            };
			Hide();
		});
	}

	void InitPanels()
	{
		// Switching each panel on and straight off lets Unity run its Awake and OnEnable now,
		// while leaving it hidden.
		panelSelectMode.gameObject.SetActive(true);
		panelSelectMode.gameObject.SetActive(false);
		// Each panel returns to the menu through this callback: refresh the category text and
		// background, re-enable the avatar editor, then slide the menu in.
		panelSelectMode.onHideCallback = () =>
		{
            UpdateCategory();
            playerEditController.editAvatar.gameObject.SetActive(true);
			Show();
		};

		panelSelectRoom.gameObject.SetActive(true);
		panelSelectRoom.gameObject.SetActive(false);
		panelSelectRoom.onHideCallback = () =>
		{
            UpdateCategory();
            playerEditController.editAvatar.gameObject.SetActive(true);
			Show();
		};

		panelSelectCategory.gameObject.SetActive(true);
		panelSelectCategory.gameObject.SetActive(false);
		panelSelectCategory.onHideCallback = () =>
		{
            UpdateCategory();
            playerEditController.editAvatar.gameObject.SetActive(true);
			Show();
		};

		panelSettings.gameObject.SetActive(true);
		panelSettings.gameObject.SetActive(false);
		// Settings returns without refreshing the category.
		panelSettings.onHideCallback = () =>
		{
            playerEditController.editAvatar.gameObject.SetActive(true);
			Show();
		};
	}

	void InitTopPanel()
	{
		buttonAchievs.onClick.AddListener(() =>
		{
            // Ignored while the player editor is open.
            if (playerEditController.gameObject.activeInHierarchy)
			{
				return;
			}

			GooglePlayManager.get().showAchievements(true);
			playerEditController.playerController.Init(UserDataManager.get().myPlayer, true);
        });

		buttonHighscores.onClick.AddListener(() =>
        {
            if (playerEditController.gameObject.activeInHierarchy)
            {
                return;
            }

            GooglePlayManager.get().showLeaderboards(true);
            playerEditController.playerController.Init(UserDataManager.get().myPlayer, true);
        });

		updateGame.onClick.AddListener(() => {

			// Only the first action does anything; the second is empty.
			panelSelectMode.ShowConfirmation("Доступна новая версия игры. Желаете обновить?", "Да", "Нет", () => {
				Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.quizwheel");
			}, () => {

			});
		});

	}

    public void UpdateCategory()
    {
        // category must be 0 to 2, the range of CATEGORIES. For example, 2 selects the third name
        // and bkgImages[2].
        int newCategory = UserDataManager.get().category;
        categoryText.text = CATEGORIES[newCategory];

        bkgImage.vectorGraphics = bkgImages[newCategory];
    }

	public void InitQualitySettings()
	{
        // Keeps the screen from dimming or locking while the game runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    //exit button
    public void exit()
    {
        Application.Quit();
    }

	void Update()
	{
        // One press closes one layer, checked in this fixed order: loading panel, mode, room,
        // settings, avatar editing, category. With none of them open, the app quits.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
			if (loadingPanel.activeInHierarchy)
			{
				loadingPanel.SetActive(false);
				return;
			}
			if (panelSelectMode.gameObject.activeInHierarchy)
			{
				panelSelectMode.Hide();
				return;
			}
			if (panelSelectRoom.gameObject.activeInHierarchy)
			{
				panelSelectRoom.Hide();
				return;
			}
			if (panelSettings.gameObject.activeInHierarchy)
			{
				panelSettings.Hide();
				return;
			}
			if (playerEditController.editing)
			{
				playerEditController.HideEditPanel();
				return;
			}
			if (panelSelectCategory.gameObject.activeInHierarchy)
			{
				panelSelectCategory.Hide();
				return;
			}
            exit();

        }
	}
}
