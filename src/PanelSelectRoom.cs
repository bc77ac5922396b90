/*
 * Menu panel for choosing a room. Each room button runs the loading callback, clears all tweens
 * and loads that room's scene, while floor buttons switch which floor panel is visible. Show puts
 * a count badge on each room that has uninstalled prizes according to InventoryStorage and pulses
 * it. Init may run from Start or from Show, whichever comes first, and its badgesText null check
 * keeps listeners from being added twice.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PanelSelectRoom : BaseMenuPanel
{
    public Button[] buttonRooms;
    public GameObject[] badges;
    private Text[] badgesText;

    [Header("Sprites")]
    public Sprite buttonFloorInactive;
    public Sprite buttonFloorActive;

    [Header("Floors")]
    public Button[] buttonFloors;
    public Image[] panelFloors;

    [HideInInspector]
    public TweenCallback showLoading;

    private bool animationAdded;

    protected override void Start()
    {
        base.Start();

        Init();
    }

    public override void Show()
    {
        base.Show();

        // Show can run before Start, so Init is called here when the badge texts are not built
        // yet.
        if(badgesText == null)
        {
            Init();
        }

        // The count array is read by room index and must hold at least buttonRooms.Length entries;
        // badges and badgesText line up with buttonRooms.
        int[] countNotInstalledPrizes = InventoryStorage.Instance.GetCountNotInstalledPrizesOfRooms();
        int countRooms = buttonRooms.Length;
        for(int i = 0; i < countRooms; i++)
        {
            int count = countNotInstalledPrizes[i];
            if(count > 0)
            {
                badgesText[i].text = "" + count;
                badges[i].SetActive(true);
                AddAnimation(i);
            }
            else
            {
                badges[i].SetActive(false);
            }
        }

        // Set after the first Show, so pulse sequences are created only for badges that had prizes
        // on that first Show.
        animationAdded = true;
    }

    /// <summary>
    /// Builds an endless pulse: scale up to 1.25 over 0.5 s, then back to 1 over 0.5 s, giving a 1
    /// s cycle that -1 loops forever.
    /// </summary>
    private void AddAnimation(int badgeIndex)
    {
        if (animationAdded)
        {
            return;
        }

        Sequence sequence = DOTween.Sequence();

        sequence.Append(badges[badgeIndex].GetComponent<RectTransform>().DOScale(1.25f, 0.5f));
        sequence.Append(badges[badgeIndex].GetComponent<RectTransform>().DOScale(1f, 0.5f));

        sequence.SetLoops(-1);

        sequence.Play();
    }

    private void Init()
    {
        if(badgesText != null)
        {
            return;
        }

        InitFloorButtons();
        // Floor 0 starts with the active sprite; only its sprite is set here.
        buttonFloors[0].image.sprite = buttonFloorActive;

        int count = badges.Length;
        badgesText = new Text[count];
        for(int i = 0; i < count; i++)
        {
            badgesText[i] = badges[i].GetComponentInChildren<Text>(true);
        }

        // Button order does not follow the scene numbering: button 0 loads Room2_garage and button
        // 1 loads Room1_kitchen.
        buttonRooms[0].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room2_garage");
        });

        buttonRooms[1].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room1_kitchen");
        });

        buttonRooms[2].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room3_Bedroom");
        });

        buttonRooms[3].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room4_Bathroom");
        });

        buttonRooms[4].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room5_Gym");
        });

        buttonRooms[5].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room6_Childroom");
        });

        buttonRooms[6].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room7_Livingroom");
        });

        buttonRooms[7].onClick.AddListener(() =>
        {
            ShowLoading();
            SceneManager.LoadScene("Room8_Zal");
        });
    }

    /// <summary>
    /// Runs the optional showLoading callback, then kills every running tween, including the
    /// looping badge pulses, before the scene changes.
    /// </summary>
    private void ShowLoading()
    {
        if (showLoading != null)
        {
            showLoading();
        }
        DOTween.Clear();
    }

    private void InitFloorButtons()
    {
        int count = buttonFloors.Length;
        for(int i = 0; i < count; i++)
        {
            // Copied per iteration so each listener keeps its own floor index.
            int index = i;
            buttonFloors[i].onClick.AddListener(() =>
            {
                // Every floor gets the inactive sprite and is hidden, then the chosen one is
                // highlighted and shown; panelFloors lines up with buttonFloors.
                ResetFloors();
                buttonFloors[index].image.sprite = buttonFloorActive;
                panelFloors[index].gameObject.SetActive(true);
            });
        }
    }

    private void ResetFloors()
    {
        int count = buttonFloors.Length;
        for(int i = 0; i < count; i++)
        {
            buttonFloors[i].image.sprite = buttonFloorInactive;
            panelFloors[i].gameObject.SetActive(false);
        }
    }

}
