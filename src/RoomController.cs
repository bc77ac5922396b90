/*
 * Drives a room scene. On Start it links every RoomObject and RoomPrizeObject child back to
 * itself, writes the prize descriptions, and wires the exit, screenshot-post, mode, room-change
 * and prize-list buttons. It keeps a mode (None or Shopping) that it pushes to every object as
 * buyMode. It tracks the current selection in selected and selectedPrize, and clears both before
 * storing a new one. The owned-prize list panel is rebuilt from inventory whenever it is toggled
 * or changes, and its rows call back here to find prize objects, hide buttons and refresh.
 */
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class RoomController : MonoBehaviour {

	private enum State {
		None, Shopping, OpenedBuySticker
	}

	private RoomObject[] objects;
	private RoomPrizeObject[] prizes;

	//GAME CONTROLLER -----------------------------------------------------------
	[Header("GameController")]
	public GameController gameController;

	//PANELS -------------------------------------------------------------------
	[Header("Panels")]
	public GameObject panel;

	public PanelSelectRoom panelSelectRoom;
	public GameObject panelLoading;

	//BUTTONS -------------------------------------------------------------------
	[Header("Buttons")]
	public Button buttonChangeRoom;
	public Button buttonScreenPost;

	public Button buttonExit;
	public Button buttonChangeMode;

	public PanelMoney panelMoney;

	private Color colorBase;

	public Material materialBlack;
	public Material materialOutline;

	public PriceTagUI priceTag;

	//PRIZE OBJECT
	[Header("Prizes Objects")]
	public GameObject prizesContainer;

	//PRIZE PANEL
	[Header("Prizes Panel")]
	public int roomId;
	public Button buttonPrizes;
	public GameObject prizesPanel;

	public RoomPrizeItemList prizeItemListPrefab;

	[HideInInspector] public PrizeData[] prizesInRoom;

	public ConfirmWindow confirmWindow;

	private ContentSizeFitter prizesPanelContent;

	private RoomPrizeItemList[] rows;

	/// <summary>
	/// PostScreenshot indexes this array by roomId, so roomId must lie within its eight entries.
	/// </summary>
	private string[] POST_LINKS = new string[] {
		"https://share.example/room1",  "https://share.example/room2", "https://share.example/room3", "https://share.example/room4", "https://share.example/room5", "https://share.example/room6", "https://share.example/room7", "https://share.example/room8"
	};

	//CAMERA OBJECT -------------------------------------------------------------------
	[Header("CameraContoller")]
	public CameraController cameraController;

	public CheatPanel cheatPanel;

	//STATE
	private State state;
	[HideInInspector] public RoomObject selected;
	[HideInInspector] public RoomPrizeObject selectedPrize;

	private Color shoppingColorDisable = new Color(100f/255f, 70f/255f, 70f/255f);

	private void Start() {
		if (!AppodealManager.Instance.newYearMusic) {
			AudioManager.get.PlayMusic(AudioManager.get.roomMusic, 0.25f);
		}

		prizesInRoom = PrizeDataStorage.Instance.GetPrizesForRoom(roomId);

		// hasOne becomes true if any furniture or prize object is already owned, and it decides
		// whether the screenshot-post button starts visible.
		bool hasOne = false;

		//OBJECT
		objects = GetComponentsInChildren<RoomObject>(true);

		foreach (RoomObject obj in objects) {
			obj.roomController = this;
			if (obj.has) hasOne = true;
		}

		//PRIZE OBJECT
		prizes = prizesContainer.GetComponentsInChildren<RoomPrizeObject>(true);

		foreach (RoomPrizeObject obj in prizes) {
			obj.roomController = this;
			if (obj.has) hasOne = true;

			// The checks run in order and the first match sets the description. A prize that
			// matches none keeps its existing description.
			if (gameController.IsSingleModePrize(obj.prizeData.id)) {
				obj.prizeData.description = string.Format("Одиночный режим({0} очков)", obj.prizeData.pointsPrice);
			} else if (gameController.IsOnlineModePrize(obj.prizeData.id)) {
				obj.prizeData.description = string.Format("Онлайн режим({0} очков)", obj.prizeData.pointsPrice);
			} else if (gameController.IsSingleModeSectorPrize(obj.prizeData.id)) {
				obj.prizeData.description = string.Format("Одиночный режим(Сектор 'Приз')");
			} else if (gameController.IsOnlineModeSectorPrize(obj.prizeData.id)) {
				obj.prizeData.description = string.Format("Онлайн режим(Сектор 'Приз')");
			}
		}


		buttonExit.onClick.AddListener (delegate {
			// Clears every DOTween tween first, so no tween callback from this room runs after the
			// scene switch.
			DOTween.Clear();
			panelLoading.SetActive(true);
			SceneManager.LoadScene("MenuScene");
		});


		buttonScreenPost.onClick.AddListener(delegate {
			if (VKManager.get.vkapi.IsUserLoggedIn) {
				PostScreenshot();
			} else {
				//login to VK
				VKManager.get.vkapi.onLoggedIn = PostScreenshot;
				VKManager.get.vkapi.Login();
			}
		});
		buttonScreenPost.gameObject.SetActive(hasOne);

		//CHANGE MODE
		colorBase = buttonChangeMode.GetComponent<Image>().color;
		buttonChangeMode.onClick.AddListener(delegate {
			ChangeMode();
		});
		// The mode button starts dimmed because state starts as None. ChangeMode then switches it
		// between colorBase (Shopping) and this dim color.
		buttonChangeMode.GetComponent<Image>().color = shoppingColorDisable;

		//CHANGE ROOM
		buttonChangeRoom.onClick.AddListener(delegate {
			panelSelectRoom.Show();
		});


		//PRIZES PANEL
		prizesPanelContent = prizesPanel.GetComponentInChildren<ContentSizeFitter>(true);

		buttonPrizes.onClick.AddListener(delegate {
			// Each press toggles the panel and rebuilds the list, including when the panel is
			// being closed.
			prizesPanel.SetActive(!prizesPanel.activeSelf);
			UpdatePrizesListPanel();
		});
		prizesPanel.SetActive(false);




		priceTag.Hide();

		panelSelectRoom.showLoading = delegate {
			panelSelectRoom.gameObject.SetActive(false);
			panelLoading.SetActive(true);
		};
	}

	private void PostScreenshot() {
		buttonScreenPost.enabled = false;

		// Shopping mode draws unowned items in black, so the room goes back to normal mode first.
		// The panel is hidden so the UI stays out of the shot.
		if (state == State.Shopping) {
			ChangeMode();
		}

		panel.gameObject.SetActive(false);


		//post screenshot
		string link = POST_LINKS[roomId];
		VKManager.get.PostScreenShot("Моя комната с призами в игре \"Вращайте барабан\".", link, delegate {

			buttonScreenPost.enabled = true;
			panel.gameObject.SetActive(true);

			GooglePlayManager.get().AchievPostScreenVK();

		});

		// The panel reappears after 5 seconds even if the post callback has not run.
		DOVirtual.DelayedCall(5f, delegate {
			panel.gameObject.SetActive(true);
		});
	}

	private void OnDisable() {
		AudioManager.get.StopMusic();
	}

	public void ClearSelection() {
		if (selected != null) {
			selected.Unselect();

			selected = null;
		}

		if (selectedPrize != null) {
			selectedPrize.Unselect();

			selectedPrize = null;
		}
	}

	public void ChangeMode(bool changeToShop = false) {
		// ClearSelection always runs. So with changeToShop true and state already Shopping, the
		// call only drops the selection.
		ClearSelection();

		if (changeToShop) {
			if (state == State.Shopping) return;
		}


		if (state != State.Shopping) {
			state = State.Shopping;
			buttonChangeMode.GetComponent<Image>().color = colorBase;
		} else {
			state = State.None;
			buttonChangeMode.GetComponent<Image>().color = shoppingColorDisable;
		}

		foreach (RoomObject obj in objects) {
			// Each object gets the new buyMode and has its selection flag cleared before Refresh
			// redraws it.
			obj.buyMode = state.Equals(State.Shopping);
			obj.HidePriceTag();
			obj.Refresh();
		}

		foreach (RoomPrizeObject obj in prizes) {
			obj.buyMode = state.Equals(State.Shopping);
			obj.Refresh();
		}
	}

	public void UpdatePrizesListPanel() {
		DeleteAllPrizes();

		int length = prizesInRoom.Length;

		// rows has one slot per prize in the room, but only owned prizes get a row. The slots for
		// unowned prizes stay null, which is why HideAllButtonsOnPrizes checks for null.
		rows = new RoomPrizeItemList[length];

		for (int i = 0; i < length; i++) {
			PrizeData prizeData = prizesInRoom[i];

			if (InventoryStorage.Instance.IsInventoryContainsItem(prizeData.id)) {
				//create list item

				var row = Instantiate(prizeItemListPrefab);
				row.transform.SetParent(prizesPanelContent.transform, false);
				row.Init(this, prizeData);

				rows[i] = row;
			}
		}
	}

	public void HideAllButtonsOnPrizes() {
		foreach (RoomPrizeItemList row in rows) {
			if (row != null) {
				row.HideButtons();
			}
		}
	}

	/// <summary>
	/// Returns the first prize object whose data id matches, or null when none does.
	/// </summary>
	public RoomPrizeObject GetRoomPrizeObjectByID(int prizeID) {
		foreach (RoomPrizeObject obj in prizes) {
			if (obj.prizeData.id == prizeID) {
				return obj;
			}
		}

		return null;
	}

	private void DeleteAllPrizes() {
		Transform parent = prizesPanelContent.transform;
		int count = parent.childCount;

		for (int i = 0; i < count; i++) {
			// Destroy takes effect at the end of the frame, so childCount and the GetChild indexes
			// stay stable through this loop.
			Destroy(parent.GetChild(i).gameObject);
		}
	}

	public void HideAllPriceTags() {
		//container of other price tags
		foreach (RoomObject obj in objects) {
			obj.HidePriceTag();
		}

		priceTag.Hide();
	}

	public void RefreshAllObjects() {
		foreach (RoomObject obj in objects) {
			obj.Refresh();
		}
	}

	public void RefreshPrizes() {
		bool hasOne = false;
		foreach (RoomPrizeObject obj in prizes) {
			obj.Refresh();
			if (obj.has) hasOne = true;
		}

		// This can only turn the screenshot button on. It stays visible after the last owned prize
		// is gone.
		if (hasOne) {
			buttonScreenPost.gameObject.SetActive(true);
		}
	}

	public void ChangeSelectedRoomObject(RoomObject selected) {
		// Clearing first unselects whatever furniture or prize was selected, so only the new one
		// remains.
		ClearSelection();

		this.selected = selected;
	}

	public void ChangeSelectedRoomPrizeObject(RoomPrizeObject selected){
		ClearSelection();

		this.selectedPrize = selected;
	}
}
