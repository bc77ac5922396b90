/*
 * Menu panel that lets the player pick a game mode and sends each choice to its scene. Start wires
 * the mode buttons once through Init, while every Show refreshes the progress labels, resets or
 * backs up the online and Firebase online state and leaves any connected room. Buttons are found
 * by position under group: 0 single, 1 MP, 2 online and an optional 3 for Firebase online. A mode
 * with a saved game asks through panelConfirmation whether to continue or restart, and online
 * modes first pass CheckUpdate and a maintenance flag before setting UserDataManager.gameMode,
 * showing the loading panel and loading a scene.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PanelSelectMode : BaseMenuPanel
{
    public VerticalLayoutGroup group;
    public PanelConfirmation panelConfirmation;
    public PanelMainMenu panelMainMenu;

    protected override void Start()
    {
        base.Start();

        Init();
    }

    public override void Show()
    {
        base.Show();

        // Passing true includes inactive buttons, unlike Init, so indexes here also count inactive
        // children.
        Button[] buttons = group.GetComponentsInChildren<Button>(true);

        // The second Text under a mode button (index 1) is its progress label; the Text at index 0
        // is left untouched.
        Text gameInfoText = buttons[0].GetComponentsInChildren<Text>()[1];
        UpdateSingleModeInfo(gameInfoText);

        gameInfoText = buttons[2].GetComponentsInChildren<Text>()[1];
        UpdateOnlineModeInfo(gameInfoText);

        // As in Init, the Firebase online button is optional.
        if (buttons.Length > 3)
        {
            gameInfoText = buttons[3].GetComponentsInChildren<Text>()[1];
            UpdateFirebaseOnlineModeInfo(gameInfoText);
        }

        //bots
        FirebaseOnlineDataManager.Instance().gameWithBots = false;

        // Online state is reset only when there is no saved game, so a resumable match keeps its
        // data; Firebase online follows the same rule.
        if (!OnlineManager.Instance().IsHaveSavedGame())
        {
            OnlineManager.Instance().Reset(false);
        }
        if (!FirebaseOnlineDataManager.Instance().IsHaveSavedGame())
        {
            FirebaseOnlineDataManager.Instance().Reset(false);
        }

        // Each online manager gets restore disabled and then its backup data saved, in that order.
        OnlineManager.Instance().SetCanRestore(false);
        OnlineManager.Instance().SaveBackupData();

        FirebaseOnlineDataManager.Instance().SetCanRestore(false);
        FirebaseOnlineDataManager.Instance().SaveBackupData();

        // Returning to mode selection leaves any connected room.
        if (GooglePlayManager.Instance().IsRoomConnected())
        {
            GooglePlayManager.Instance().LeaveRoom();
        }
    }

    private void Init()
    {
        // Without an argument only active buttons are returned, so index 3 exists only when a
        // fourth button is active.
        Button[] buttons = group.GetComponentsInChildren<Button>();

        Text gameInfoText = buttons[0].GetComponentsInChildren<Text>()[1];
        UpdateSingleModeInfo(gameInfoText);

        gameInfoText = buttons[2].GetComponentsInChildren<Text>()[1];
        UpdateOnlineModeInfo(gameInfoText);


        // Single mode counts as resumable when there is a saved game or the round is above 0; then
        // the player chooses between ContinueSingleGame and RestartSingleGame, otherwise the game
        // continues straight away.
        buttons[0].onClick.AddListener(() =>
        {
            if (UserDataManager.Instance().IsHaveSavedGame() || (int)UserDataManager.Instance().gameRound > 0)
            {
                panelConfirmation.SetText("Хотите продолжить игру или начать новую?");
                panelConfirmation.InitButtonsText("Продолжить", "Новая игра");
                panelConfirmation.InitListeners(ContinueSingleGame, RestartSingleGame);
                panelConfirmation.Show();
            }
            else
            {
                ContinueSingleGame();
            }
        });

        // MP asks only when MPManager has a saved game; with none it goes straight to
        // RestartMPGame, which resets MP data and opens the MP menu scene.
        buttons[1].onClick.AddListener(() =>
        {
            if (MPManager.Instance().IsHaveSavedGame())
            {
                panelConfirmation.SetText("Хотите продолжить игру или начать новую?");
                panelConfirmation.InitButtonsText("Продолжить", "Новая игра");
                panelConfirmation.InitListeners(ContinueMPGame, RestartMPGame);
                panelConfirmation.Show();
            }
            else
            {
                RestartMPGame();
            }
        });

        // CheckUpdate returns true when it has shown a blocking dialog, and then no game is
        // started.
        buttons[2].onClick.AddListener(() =>
        {
            if (CheckUpdate())
            {
                return;
            }
            StartOnlineGame();
        });

        // The Firebase online button is wired only when present; its progress label is filled only
        // in Show, not here.
        if (buttons.Length > 3)
        {
            buttons[3].onClick.AddListener(() =>
            {
                if (CheckUpdate())
                {
                    return;
                }
                StartFirebaseOnlineGame();
            });
        }
    }

    /// <summary>
    /// Returns true when online play must be blocked, checking first for no internet connection and
    /// then for a newer version; false lets the caller start. Each blocking case fills and shows
    /// panelConfirmation itself.
    /// </summary>
    private bool CheckUpdate()
    {
        if (!GooglePlayManager.Instance().IsInternetConnectionPossible())
        {
            panelConfirmation.SetText("Проверьте наличие подключения к интернету.");
            // Empty second text, null listeners and HideSecondButton turn the dialog into a
            // single-button notice.
            panelConfirmation.InitButtonsText("Хорошо", string.Empty);
            panelConfirmation.InitListeners(null, null);
            panelConfirmation.HideSecondButton();
            panelConfirmation.Show();
            return true;
        }

        if (GooglePlayManager.Instance().IsNewVersionExist())
        {
            panelConfirmation.SetText("Доступна новая версия игры. Для игры в режиме 'Онлайн' необходимо обновить игру. Желаете обновить?");
            panelConfirmation.InitButtonsText("Да", "Позже");
            // The first button opens the store listing in the browser; the second has an empty
            // body, so choosing it starts nothing.
            panelConfirmation.InitListeners(() =>  //скачать обновления
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.rotate.baraban");
            }, () =>     //игнорировать
            {
            });
            panelConfirmation.Show();
            return true;
        }

        return false;
    }

    private void StartOnlineGame()
    {
        // A server maintenance flag blocks the start with a single-button notice, and no start
        // event is sent then.
        if (AppodealManager.Instance.techWorks)
        {
            panelConfirmation.SetText("Ведутся технические работы на сервере. Попробуйте, пожалуйста, позже.");
            panelConfirmation.InitButtonsText("Хорошо", string.Empty);
            panelConfirmation.InitListeners(null, null);
            panelConfirmation.HideSecondButton();
            panelConfirmation.Show();
            return;
        }
        
        // Sent before the saved-game check, so the event is reported for both the resume and the
        // new-game path.
        AppodealManager.Instance.SendGameStartEvent("Online", (int)UserDataManager.Instance().category);

        // A saved online game resumes directly in GameScene; otherwise a new game is requested for
        // the current category.
        if (OnlineManager.Instance().IsHaveSavedGame())
        {
            UserDataManager.Instance().gameMode = UserDataManager.GameMode.ONLINE;
            panelMainMenu.loadingPanel.SetActive(true);
            SceneManager.LoadScene("GameScene");
        }
        else
        {
            panelMainMenu.loadingPanel.SetActive(true);

            // Category is cast to an unsigned 32-bit value for CreateOnlineGame, and the loading
            // panel stays visible while the request runs.
            UInt32 category = (UInt32)UserDataManager.Instance().category;
            // The callback hides the loading panel, shows a toast and reports the online start
            // with false.
            GooglePlayManager.Instance().CreateOnlineGame(category, true, () =>
            {
                panelMainMenu.loadingPanel.SetActive(false);
                UserDataManager.Instance().ShowToast("Что-то пошло не так. Попробуйте, пожалуйста, еще раз.", true);
                AppodealManager.Instance.SendOnlineGameSuccessEvent((int)UserDataManager.Instance().category, false);
            });
        }
    }

    private void StartFirebaseOnlineGame()
    {
        // Same maintenance gate as StartOnlineGame, but driven by its own flag techWorksFO.
        if (AppodealManager.Instance.techWorksFO)
        {
            panelConfirmation.SetText("Ведутся технические работы на сервере. Попробуйте, пожалуйста, позже.");
            panelConfirmation.InitButtonsText("Хорошо", string.Empty);
            panelConfirmation.InitListeners(null, null);
            panelConfirmation.HideSecondButton();
            panelConfirmation.Show();
            return;
        }

        AppodealManager.Instance.SendGameStartEvent("FirebaseOnline", (int)UserDataManager.Instance().category);

        // Resume sets FONLINE and opens GameScene; a new Firebase game opens FOnlineStartScene
        // instead and does not set gameMode here.
        if (FirebaseOnlineDataManager.Instance().IsHaveSavedGame())
        {
            UserDataManager.Instance().gameMode = UserDataManager.GameMode.FONLINE;
            panelMainMenu.loadingPanel.SetActive(true);
            SceneManager.LoadScene("GameScene");
        }
        else
        {
            panelMainMenu.loadingPanel.SetActive(true);
            SceneManager.LoadScene("FOnlineStartScene");
        }
    }

    /// <summary>
    /// Public helper that fills and shows panelConfirmation with a message, two button labels and
    /// their actions.
    /// </summary>
    public void ShowConfirmation(string message, string buttonText1, string buttonText2, UnityEngine.Events.UnityAction action1, UnityEngine.Events.UnityAction action2)
    {
        panelConfirmation.SetText(message);
        panelConfirmation.InitButtonsText(buttonText1, buttonText2);
        panelConfirmation.InitListeners(action1, action2);
        panelConfirmation.Show();
    }

    /// <summary>
    /// Keeps existing single-player data; used both for resuming and when there is nothing to
    /// resume.
    /// </summary>
    private void ContinueSingleGame()
    {
        AppodealManager.Instance.SendGameStartEvent("Single", (int)UserDataManager.Instance().category);

        UserDataManager.Instance().gameMode = UserDataManager.GameMode.SINGLE;
        panelMainMenu.loadingPanel.SetActive(true);
        SceneManager.LoadScene("GameScene");
    }

    /// <summary>
    /// Same as ContinueSingleGame, but calls UserDataManager.Reset(true) after setting the mode and
    /// before loading, so GameScene starts from reset data.
    /// </summary>
    private void RestartSingleGame()
    {
        AppodealManager.Instance.SendGameStartEvent("Single", (int)UserDataManager.Instance().category);

        UserDataManager.Instance().gameMode = UserDataManager.GameMode.SINGLE;
        panelMainMenu.loadingPanel.SetActive(true);
        UserDataManager.Instance().Reset(true);
        SceneManager.LoadScene("GameScene");
    }

    /// <summary>
    /// Resumes MP in GameScene with the current MPManager data.
    /// </summary>
    private void ContinueMPGame()
    {
        AppodealManager.Instance.SendGameStartEvent("MP", (int)UserDataManager.Instance().category);

        UserDataManager.Instance().gameMode = UserDataManager.GameMode.MULTY_PLAYER;
        panelMainMenu.loadingPanel.SetActive(true);
        SceneManager.LoadScene("GameScene");
    }

    /// <summary>
    /// A new MP game calls MPManager.Reset(true) and goes to MPMenuScene rather than GameScene.
    /// </summary>
    private void RestartMPGame()
    {
        AppodealManager.Instance.SendGameStartEvent("MP", (int)UserDataManager.Instance().category);

        UserDataManager.Instance().gameMode = UserDataManager.GameMode.MULTY_PLAYER;
        panelMainMenu.loadingPanel.SetActive(true);
        MPManager.Instance().Reset(true);
        SceneManager.LoadScene("MPMenuScene");
    }

    /// <summary>
    /// LoadPlayers runs first so GetMe().points reads loaded player data. Rounds 4 and above show
    /// only the round name; lower rounds add the points, e.g. round 2 with 150 points gives the
    /// round name followed by 150 and the points word. With no progress the label is empty.
    /// </summary>
    private void UpdateSingleModeInfo(Text gameInfoText)
    {
        if (UserDataManager.Instance().IsHaveSavedGame() || (int)UserDataManager.Instance().gameRound > 0)
        {
            UserDataManager.Instance().LoadPlayers();
            int round = (int)UserDataManager.Instance().gameRound;

            if (round >= 4)
            {
                gameInfoText.text = string.Format("({0})", UserDataManager.Instance().GetRoundName(round));
            }
            else
            {
                gameInfoText.text = string.Format("({0}, {1} очков)", UserDataManager.Instance().GetRoundName(round), UserDataManager.Instance().GetMe().points);
            }
        }
        else
        {
            gameInfoText.text = string.Empty;
        }
    }

    /// <summary>
    /// Same layout as the single label, but from OnlineManager's round and myPlayerPoints; round
    /// names still come from UserDataManager. Round 0 shows a fixed first-round label instead of an
    /// empty one.
    /// </summary>
    private void UpdateOnlineModeInfo(Text gameInfoText)
    {
        if ((int)OnlineManager.Instance().gameRound > 0)
        {
            int round = (int)OnlineManager.Instance().gameRound;

            if (round >= 4)
            {
                gameInfoText.text = string.Format("({0})", UserDataManager.Instance().GetRoundName(round));
            }
            else
            {
                gameInfoText.text = string.Format("({0}, {1} очков)", UserDataManager.Instance().GetRoundName(round), OnlineManager.Instance().myPlayerPoints);
            }
        }
        else
        {
            gameInfoText.text = "(1 РАУНД)";
        }
    }

    /// <summary>
    /// Firebase online counterpart of UpdateOnlineModeInfo, reading FirebaseOnlineDataManager.
    /// </summary>
    private void UpdateFirebaseOnlineModeInfo(Text gameInfoText)
    {
        if ((int)FirebaseOnlineDataManager.Instance().gameRound > 0)
        {
            int round = (int)FirebaseOnlineDataManager.Instance().gameRound;

            if (round >= 4)
            {
                gameInfoText.text = string.Format("({0})", UserDataManager.Instance().GetRoundName(round));
            }
            else
            {
                gameInfoText.text = string.Format("({0}, {1} очков)", UserDataManager.Instance().GetRoundName(round), FirebaseOnlineDataManager.Instance().myPlayerPoints);
            }
        }
        else
        {
            gameInfoText.text = "(1 РАУНД)";
        }
    }

}
