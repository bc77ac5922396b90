/*
 * Runs the car-key pick. Key images under this object become buttons. One pick, whether by the
 * player, the AI or a remote choice, fades a key out and hands a win flag to
 * StepShowCarAndTryOpen. TryOpenCar animates the key on the car, then either opens the prize car
 * or returns the camera to the players. canChoose gates player clicks: SetCanChoose sets it, and
 * Reset or a pick clears it. The single-mode and online prize objects are toggled by mode, and the
 * door of the matching one is animated.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class CarKeys : MonoBehaviour
{
    public GameObject car;
    public Image keyOnCar;
    public ParticleSystem[] particles;

    /// <summary>
    /// Filled in Start from every child Image, so a key's index is its order in the hierarchy. That
    /// index is what SendSelectKey sends and OnlineChooseKey receives.
    /// </summary>
    Image[] keys;
    bool canChoose = false;

    public GameObject car3D;

    public CarPrize carPrize;
    public CarPrize carPrizeOnline;


    // Start is called before the first frame update
    void Start()
    {
        car.SetActive(true);
        car3D.SetActive(true);

        foreach (ParticleSystem p in particles)
        {
            p.gameObject.SetActive(false);
        }
        keys = GetComponentsInChildren<Image>();
        for (int i = 0; i < keys.Length; i++)
        {
            Image key = keys[i];
            var b = key.gameObject.AddComponent<Button>();
            // Copies the loop counter so each listener keeps its own index instead of sharing the
            // for-loop variable.
            int id = i;
            b.onClick.AddListener(() => {
                if (canChoose)
                {
                    OnKeyClick(key, id);
                }
            });

        }
        Reset();

        // If neither mode applies, both prize objects keep their scene state.
        if(UserDataManager.get().IsSingleMode())
        {
            carPrize.gameObject.SetActive(true);
            carPrizeOnline.gameObject.SetActive(false);
        }
        else if(UserDataManager.get().IsOnlineMode())
        {
            carPrize.gameObject.SetActive(false);
            carPrizeOnline.gameObject.SetActive(true);
        }
    }

    void OnKeyClick(Image key, int index)
    {
        if (canChoose == false)
        {
            return;
        }
        // Cleared before the fade so a second click during the one-second fade is ignored.
        canChoose = false;

        key.GetComponent<CanvasGroup>().DOFade(0, 1).OnComplete(() => {
            key.gameObject.SetActive(false);

            // The result is computed only after the key has vanished, then passed to the game flow
            // and sent out along with the key index.
            var win = CalculateWinCarResult();
            GameController.Instance.StepShowCarAndTryOpen(win);

            GooglePlayManager.get().SendSelectKey(index, win);
        });
    }

    /// <summary>
    /// Each roll wins 1 time in 6, because Range(0, 6) gives 0 to 5 and only 3 wins. Losses are
    /// counted in the saved carKeyFail, and the 18th loss in a row becomes a win. With 17 stored, a
    /// losing roll raises it to 18, which forces a win and resets it to 0. Any win also resets the
    /// counter, and it is saved on every call.
    /// </summary>
    bool CalculateWinCarResult()
    {
        bool win = false;
        var percent = Random.Range(0, 6);
        if (percent == 3)
        {
            win = true;
        }

        if (!win)
        {
            UserDataManager.get().carKeyFail += 1;
            if (UserDataManager.get().carKeyFail >= 18)
            {
                win = true;
                UserDataManager.get().carKeyFail = 0;
            }
        }
        else
        {
            UserDataManager.get().carKeyFail = 0;
        }
        UserDataManager.get().SaveCarKeyFail();
        return win;
    }

    public void SetCanChoose()
    {
        canChoose = true;
    }

    public void AIChooseRandomKey()
    {
        // The AI's pick always passes false, so the AI never wins the car.
        var keyIndex = Random.Range(0, keys.Length);
        keys[keyIndex].GetComponent<CanvasGroup>().DOFade(0, 1).OnComplete(()=> {
            keys[keyIndex].gameObject.SetActive(false);
            GameController.Instance.StepShowCarAndTryOpen(false);
        });
    }

    /// <summary>
    /// The key index and win flag are supplied by the caller; the key fades and the given result is
    /// used without a new roll.
    /// </summary>
    public void OnlineChooseKey(int keyIndex, bool win)
    {
        keys[keyIndex].GetComponent<CanvasGroup>().DOFade(0, 1).OnComplete(() => {
            keys[keyIndex].gameObject.SetActive(false);
            GameController.Instance.StepShowCarAndTryOpen(win);
        });
    }

    public void TryOpenCar(bool win)
    {
        var keyOnCarCanvas = keyOnCar.GetComponent<CanvasGroup>();
        var keyTrans = keyOnCar.transform;

        var tempRot1 = new Vector3(keyTrans.rotation.x + 70, keyTrans.rotation.y, keyTrans.rotation.z);
        var tempRot2 = new Vector3(keyTrans.rotation.x, keyTrans.rotation.y, keyTrans.rotation.z);
        
        // The four steps run one after another, four seconds in all: fade the car key in, tilt it,
        // turn it back, fade it out. Only then is the result acted on.
        var sequence = DOTween.Sequence();
        sequence.Append(keyOnCarCanvas.DOFade(1, 1));
        sequence.Append(keyTrans.DOLocalRotate(tempRot1, 1, RotateMode.Fast));
        sequence.Append(keyTrans.DOLocalRotate(tempRot2, 1, RotateMode.Fast));
        sequence.Append(keyOnCarCanvas.DOFade(0, 1)).Play().OnComplete(() => {

            // On a win, the car is added to the inventory and prizeWonId is set only in single
            // mode or on the local player's turn online. The other online player sees only the
            // animation.
            if (win)
            {
                if (UserDataManager.get().IsSingleMode())
                {
                    var wonCarData = carPrize.carPrizeData;
                    InventoryStorage.Instance.AddNewInventoryItem(wonCarData.id, true);
                    GameController.Instance.prizeWonId = wonCarData.id;
                    CarWinAnimation();
                }
                else if (GameController.Instance.IsMyTurn())
                {
                    var wonCarData = carPrizeOnline.carPrizeData;
                    InventoryStorage.Instance.AddNewInventoryItem(wonCarData.id, true);
                    GameController.Instance.prizeWonId = wonCarData.id;
                    CarWinAnimation();
                }
                else
                {
                    CarWinAnimation();
                }
            }
            else
            {
                GameController.Instance.StepMoveCameraToPlayers(false);
            }
        });
    }

    void CarWinAnimation()
    {
        DOTweenAnimation door;
        if (UserDataManager.get().IsSingleMode())
        {
            door = carPrize.carDoor;
        }
        else
        {
            door = carPrizeOnline.carDoor;
        }
        // The open animation is rewound before playing. Listeners are replaced each time so a
        // callback from an earlier win does not run again.
        door.DORestartById("open");
        door.onComplete.RemoveAllListeners();
        door.onComplete.AddListener(()=> {
            foreach (ParticleSystem p in particles)
            {
                p.gameObject.SetActive(true);
            }

            AudioManager.get.PlaySound(AudioManager.get.carWin);

            // Three seconds after the door opens, the camera returns to the players with a win.
            DOVirtual.DelayedCall(3.0f, () =>
            {
                GameController.Instance.StepMoveCameraToPlayers(true);
            });
        });
        door.DOPlayById("open");
    }

    /// <summary>
    /// Leaves the car key invisible, brings every key back at full alpha and hides the particles.
    /// Player picks stay blocked until SetCanChoose.
    /// </summary>
    public void Reset()
    {
        keyOnCar.GetComponent<CanvasGroup>().DOFade(0, 0.1f);

        canChoose = false;
        foreach (Image k in keys)
        {
            k.GetComponent<CanvasGroup>().DOFade(1, 0.01f);
            k.gameObject.SetActive(true);
        }

        foreach (ParticleSystem p in particles)
        {
            p.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The door is closed again only after a win; the car objects are hidden either way.
    /// </summary>
    public void HideCar(bool wonCar = false)
    {
        if (wonCar)
        {
            DOTweenAnimation door;
            if (UserDataManager.get().IsSingleMode())
            {
                door = carPrize.carDoor;
            }
            else
            {
                door = carPrizeOnline.carDoor;
            }
            door.DORestartById("close");
            door.DOPlayById("close");
        }


        car3D.gameObject.SetActive(false);
        car.SetActive(false);
    }

    public void ShowCar()
    {
        car3D.gameObject.SetActive(true);
        car.SetActive(true);
    }
}
