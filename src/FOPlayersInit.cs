/*
 * Runs the screen that waits for three players before an online match. Start registers this
 * component with the online manager and starts the search. It passes UpdatePlayers as the callback
 * that copies the shared three-slot players array into the three on-screen areas. The manager can
 * also fill slots directly through AddMyPlayer and AddBotPlayer. Once all three slots are filled,
 * either from the room or by the last bot, the exit button is disabled and GameScene loads after a
 * short delay. Pressing exit or pausing the app leaves the room and returns to the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.Events;

public class FOPlayersInit : MonoBehaviour 
{
    /// <summary>
    /// Three slot areas that match indexes 0–2 of the shared players array; Start reads entries
    /// 0–2, so it expects at least three.
    /// </summary>
    public RectTransform[] playerArea;
    private PlayerController[] playerControllers;
    private InputField[] inputFieldsName;
    private Button[] buttons;
    public GameObject panelButtons;   
    public Text info;
    public Image loading;

    public SVGImporter.SVGImage bkgImage; 
   
    private void Start()
    {
        UserDataManager.@get().gameMode = UserDataManager.GameMode.FONLINE;
        FirebaseOnlineDataManager.@get().gameWithBots = false;

        playerControllers = new PlayerController[3];
        inputFieldsName = new InputField[3];
        for (int i = 0; i < 3; i++)
        {
            RectTransform area = playerArea[i];
            playerControllers[i] = area.GetComponentInChildren<PlayerController>();
            inputFieldsName[i] = area.GetComponentInChildren<InputField>();
            inputFieldsName[i].interactable = false;
        }
        // Only the first button under the panel is used: it is the exit button, and it is disabled
        // once the game is about to start.
        buttons = panelButtons.GetComponentsInChildren<Button>();
        buttons[0].onClick.AddListener(() => { ExitToMainMenu(); });


        SetVisibleAllPlayers(false);

        // Registration happens before the search starts so that the manager's fallbacks can
        // already reach AddMyPlayer and AddBotPlayer on this screen.
        GooglePlayManager.@get().FOM().playersInit = this;
        GooglePlayManager.@get().InitFirebaseOnlinePlayers(UpdatePlayers);

        info.text = "Формирование тройки игроков...";

        if (UserDataManager.@get().Is2X1())
        {
            // On wide screens the background is stretched horizontally by 11%, through a
            // near-instant tween.
            bkgImage.rectTransform.DOScaleX(1.11f, 0.01f);
        }
    }

    private void OnDestroy()
    {
        // KillAll stops every running DOTween tween, not only those started here, including the
        // manager's pending checks and delayed bot additions.
        DOTween.KillAll();
    }

    private void ExitToMainMenu()
    {
        UserDataManager.@get().gameMode = UserDataManager.GameMode.SINGLE;
        GooglePlayManager.@get().FOM().RemoveRoomListener();
        GooglePlayManager.@get().FOM().RemoveFromRoom();
        FirebaseOnlineDataManager.@get().Reset(false);
        SceneManager.LoadScene("MenuScene");
    }

    private void SetVisibleAllPlayers(bool visible)
    {
        for (int i = 0; i < 3; i++)
        {
            playerArea[i].gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// A filled slot is shown with its data and an empty slot is hidden; the match starts only when
    /// all three slots are filled.
    /// </summary>
    public void UpdatePlayers()
    {
        bool find = true;
        for (int i = 0; i < 3; i++)
        {
            PlayerData data = FirebaseOnlineDataManager.@get().players[i];

            if (data != null)
            {
                playerControllers[i].Init(data, true);
                inputFieldsName[i].text = data.name;
                playerArea[i].gameObject.SetActive(true);
            }
            else
            {
                playerArea[i].gameObject.SetActive(false);
                find = false;
            }
        }

        if (find)
        {
            // Stopping the room listener first keeps later room changes from altering the slots
            // during the 3-second wait before GameScene loads.
            GooglePlayManager.@get().FOM().RemoveRoomListener();
            buttons[0].interactable = false;
            info.text = "Тройка игроков сформирована! Скоро начнется игра.";
            DOVirtual.DelayedCall(3, () => 
            {
                loading.gameObject.SetActive(true);
                SceneManager.LoadScene("GameScene");
            });
        }
    }

    /// <summary>
    /// Puts the local player alone into slot 0 with the current online points; the manager uses
    /// this when no room data has arrived.
    /// </summary>
    public void AddMyPlayer()
    {
        FirebaseOnlineDataManager.@get().players[0] = UserDataManager.@get().myPlayer;
        FirebaseOnlineDataManager.@get().players[0].points = FirebaseOnlineDataManager.@get().myPlayerPoints;
        UpdatePlayers();
    }

    public void AddBotPlayer(int index, bool last = false)
    {
        DEBUG.Log("FOPlayersInit AddBotPlayer");

        int playerWithAvatarIndex = -1;
        for (int i = 0; i < 3; i++)
        {
            PlayerData data = FirebaseOnlineDataManager.@get().players[i];

            if (data != null && data.me)
            {
                playerWithAvatarIndex = i;
                break;
            }
        }

        int botIndex = index;
        // Range(0, 2) returns 0 or 1, so when the local player's slot is found, the bot copies
        // that player's avatar data half the time; otherwise it gets a random avatar.
        if (playerWithAvatarIndex != -1 && UnityEngine.Random.Range(0, 2) == 1)
        {
            playerControllers[botIndex].InitRandom(playerControllers[playerWithAvatarIndex].GetAvatarData(), true);
        }
        else
        {
            playerControllers[botIndex].InitRandom(null, true);
        }
        string botName = NamesStorage.Instance.GetRandomName(playerControllers[botIndex].isMan);
        // Bot points are gameRound × 2–5 × 300, since the upper bound 6 is exclusive; e.g. round 2
        // with a roll of 4 gives 2400, and round 0 always gives 0.
        int botPoints = (int)FirebaseOnlineDataManager.@get().gameRound * UnityEngine.Random.Range(2, 6) * 300;
        FirebaseOnlineDataManager.@get().players[botIndex] = new PlayerData(botName, botPoints, false);
        FirebaseOnlineDataManager.@get().players[botIndex].avatar = playerControllers[botIndex].GetAvatarString();
        playerControllers[botIndex].name = botName;
        playerControllers[botIndex].Init(FirebaseOnlineDataManager.@get().players[botIndex], true);
        inputFieldsName[botIndex].text = playerControllers[botIndex].name;
        playerArea[botIndex].gameObject.SetActive(true);


        // The last bot marks the match as a bot game, which makes the manager's send methods
        // return without sending. It also makes this client host before GameScene loads 2 seconds
        // later.
        if (last)
        {
            buttons[0].interactable = false;
            info.text = "Тройка игроков сформирована! Скоро начнется игра.";
            FirebaseOnlineDataManager.@get().gameWithBots = true;
            FirebaseOnlineDataManager.@get().isHost = true;

            DOVirtual.DelayedCall(2, () => 
            {
                loading.gameObject.SetActive(true);
                SceneManager.LoadScene("GameScene");
            });
        }
    }

    /// <summary>
    /// Pausing the app counts as leaving: the seat is removed and the menu scene is loaded.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (paused == true)
            ExitToMainMenu();
    }
}
