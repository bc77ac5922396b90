/*
 * Drives an avatar-editing panel: tabs pick a body part, the arrow buttons step through that
 * part's variants on the PlayerController, and each step refreshes the preview image, page
 * indicator, hair color panel, price tags and the Ok/Buy buttons. Start points the tabs, color
 * panel and in-app manager back at this controller, hooks every button, then deactivates the
 * panel. ShowEditPanel and HideEditPanel slide it in and out, guarded by the editing flag.
 * historyDX counts net arrow steps so ResetPart can step back when a locked variant is still on
 * screen as the tab or sex changes. SaveAndExit writes the avatar string to the single-player
 * profile or to the selected multiplayer player.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerEditController : MonoBehaviour
{
	private void Start()
	{
		this.inAppManager = base.GetComponent<InAppManager>();
		this.inAppManager.playerEditController = this;
		// The children are looked up with includeInactive true because the panel object is
		// switched off at the end of Start.
		this.colorPanel = base.GetComponentInChildren<ColorPanel>(true);
		this.colorPanel.editController = this;
		this.tabs = base.GetComponentsInChildren<PlayerEditTab>(true);
		foreach (PlayerEditTab playerEditTab in this.tabs)
		{
			playerEditTab.controller = this;
		}
		// Passing false sizes the page indicator without moving it to the current part, because
		// the character may not be loaded yet.
		this.SelectTab(this.tabs[0], false);
		this.closeButton.onClick.AddListener(delegate()
		{
			this.HideEditPanel();
		});
		this.arrowRight.onClick.AddListener(delegate()
		{
			// ChangePart moves the selected tab's part one step forward and returns the new index,
			// which the page indicator, preview and color panel all follow; historyDX records the
			// net step for ResetPart.
			int partIndex = this.playerController.ChangePart(this.selectedTab.index, 1);
			this.pages.SetSelectedIndex(partIndex);
			this.UpdatePreviewImageColor(-1, true);
			this.UpdateColorPanel(partIndex);
			this.historyDX++;
		});
		this.arrowLeft.onClick.AddListener(delegate()
		{
			// Same as the right arrow but one step back, so historyDX goes down by one.
			int partIndex = this.playerController.ChangePart(this.selectedTab.index, -1);
			this.pages.SetSelectedIndex(partIndex);
			this.UpdatePreviewImageColor(-1, true);
			this.UpdateColorPanel(partIndex);
			this.historyDX--;
		});
		this.man.onClick.AddListener(delegate()
		{
			this.ChangeSex(true);
		});
		this.woman.onClick.AddListener(delegate()
		{
			this.ChangeSex(false);
		});
		if (UserDataManager.get().IsSingleMode() && this.inputFieldName != null)
		{
			// Only attached in single-player mode; end-edit events that arrive while the panel is
			// inactive are ignored and nothing is saved.
			this.inputFieldName.onEndEdit.AddListener(delegate(string name)
			{
				if (base.gameObject.activeInHierarchy)
				{
					UserDataManager.get().myPlayer.name = name;
					UserDataManager.get().SaveMyPlayer(true);
				}
			});
			this.inputFieldName.text = UserDataManager.get().myPlayer.name;
		}
		if (this.editAvatar != null)
		{
			this.editAvatar.onClick.AddListener(new UnityAction(this.ShowEditPanel));
		}
		this.buttonOk.onClick.AddListener(new UnityAction(this.SaveAndExit));
		this.buttonBuy.onClick.AddListener(new UnityAction(this.Buy));
		if (this.playerController != null)
		{
			// The preview character stays hidden until InitPreviewImage has loaded it.
			this.playerController.SetVisible(false);
		}
		// The third argument makes the 0.01 second delay ignore time scale, so InitPreviewImage
		// runs shortly after Start instead of inside it.
		DOVirtual.DelayedCall(0.01f, new TweenCallback(this.InitPreviewImage), true);
		// The resting local Y is read before any slide; HideEditPanel tweens back to it.
		this.editPanelBaseY = base.gameObject.GetComponent<RectTransform>().localPosition.y;
		base.gameObject.SetActive(false);
		this.locker.gameObject.SetActive(false);
	}

	private void ChangeSex(bool isMan)
	{
		// ResetPart runs before the switch, so a locked variant left on the current tab is rolled
		// back using the current sex's element count.
		this.ResetPart();
		this.man.GetComponent<Image>().sprite = ((!isMan) ? this.buttonSexInactive : this.buttonSexActive);
		this.woman.GetComponent<Image>().sprite = ((!isMan) ? this.buttonSexActive : this.buttonSexInactive);
		// The page count, part index, colors and preview are rebuilt only when PlayerController
		// reports that the sex changed; ChangePart with a step of 0 just reads the current index.
		if (this.playerController.ChangeSex(isMan))
		{
			this.playerController.HideHat();
			this.pages.Init(this.playerController.GetCountElementsForTab(this.selectedTab.index));
			int pIndex = this.playerController.ChangePart(this.selectedTab.index, 0);
			this.pages.SetSelectedIndex(pIndex);
			this.UpdateColorPanel(pIndex);
			this.UpdatePreviewImageColor(-1, true);
		}
	}

	/// <summary>
	/// The color panel is shown only on tab 0, where its colors are refilled from the character's
	/// hair colors; every other tab hides it.
	/// </summary>
	private void UpdateColorPanel(int newIndex)
	{
		bool showPanel = true;
		if (this.selectedTab.index != 0)
		{
			showPanel = false;
		}
		if (showPanel)
		{
			this.colorPanel.Show();
			if (this.selectedTab.index == 0)
			{
				this.colorPanel.ChangeColors(this.playerController.GetHairColors());
			}
		}
		else
		{
			this.colorPanel.Hide();
		}
	}

	/// <summary>
	/// Only in single-player mode: an empty avatar string gets a random look, which is written to
	/// the profile and saved at once, so later calls take the Init path.
	/// </summary>
	private void InitPreviewImage()
	{
		if (UserDataManager.get().IsSingleMode() && this.playerController != null)
		{
			this.playerController.SetVisible(true);
			PlayerData myPlayer = UserDataManager.get().myPlayer;
			if (myPlayer.avatar.Length == 0)
			{
				this.playerController.InitRandom(null, false);
				UserDataManager.get().myPlayer.avatar = this.playerController.GetAvatarString();
				UserDataManager.get().SaveMyPlayer(true);
			}
			else
			{
				this.playerController.Init(UserDataManager.get().myPlayer, true);
			}
			this.UpdatePreviewImage(true);
			this.man.GetComponent<Image>().sprite = ((!this.playerController.isMan) ? this.buttonSexInactive : this.buttonSexActive);
			this.woman.GetComponent<Image>().sprite = ((!this.playerController.isMan) ? this.buttonSexActive : this.buttonSexInactive);
			// Selecting with true moves the page indicator to the part that was just loaded.
			this.SelectTab(this.tabs[0], true);
		}
	}

	/// <summary>
	/// Refreshes the preview, sex buttons and first tab without reloading the character.
	/// </summary>
	public void UpdatePreview()
	{
		this.UpdatePreviewImage(true);
		this.man.GetComponent<Image>().sprite = ((!this.playerController.isMan) ? this.buttonSexInactive : this.buttonSexActive);
		this.woman.GetComponent<Image>().sprite = ((!this.playerController.isMan) ? this.buttonSexActive : this.buttonSexInactive);
		this.SelectTab(this.tabs[0], true);
	}

	public void ShowEditPanel()
	{
		// Repeat calls do nothing until HideEditPanel clears the flag.
		if (this.editing)
		{
			return;
		}
		this.editing = true;
		if (this.panelMainMenu != null)
		{
			this.panelMainMenu.SetAlpha(false);
			this.editAvatar.gameObject.SetActive(false);
		}
		if (this.controllerTV != null)
		{
			this.controllerTV.gameObject.SetActive(false);
		}
		// The target is 10 units below the current world Y but is applied as a local Y; when Is4X3
		// is true, a fixed local Y of -130 is used.
		float targetY = base.gameObject.transform.position.y - 10f;
		if (UserDataManager.get().Is4X3())
		{
			targetY = -130f;
		}
		base.gameObject.transform.DOLocalMoveY(targetY, 0.5f, false);
		base.gameObject.SetActive(true);
		// The name text color is kept so HideEditPanel can restore it, because it is forced to
		// black while editing.
		this.colorNameFont = this.inputFieldName.GetComponentInChildren<Text>().color;
		this.inputFieldName.interactable = true;
		this.inputFieldName.GetComponent<Image>().color = this.colorIFN1;
		this.inputFieldName.GetComponentInChildren<Text>().color = Color.black;
		// The category value indexes colorsBackground, so the array needs an entry for every
		// category used.
		this.background.color = this.colorsBackground[(int)UserDataManager.get().category];
		int pIndex = this.playerController.ChangePart(this.selectedTab.index, 0);
		this.pages.SetSelectedIndex(pIndex);
		// Both price tags start hidden and only UpdatePreviewImage shows them again.
		this.price.gameObject.SetActive(false);
		this.priceGameMoney.gameObject.SetActive(false);
		this.panelMoney.GetComponentInChildren<PanelMoney>().UpdateMoneyCount();
	}

	public void HideEditPanel()
	{
		if (!this.editing)
		{
			return;
		}
		this.editing = false;
		// The restore work runs after the 0.5 second slide back to editPanelBaseY, and the object
		// is deactivated last so the slide stays visible.
		base.gameObject.transform.DOLocalMoveY(this.editPanelBaseY, 0.5f, false).OnComplete(delegate()
		{
			if (this.panelMainMenu != null)
			{
				this.editAvatar.gameObject.SetActive(true);
				this.panelMainMenu.SetAlpha(true);
				// Reloading from the saved profile replaces any unsaved look in the preview.
				this.InitPreviewImage();
			}
			if (this.controllerTV != null)
			{
				this.controllerTV.CheckAndInit();
			}
			if (UserDataManager.get().IsMPMode())
			{
				// In multiplayer the preview is reloaded from the selected player's stored data.
				this.playerController.Init(MPManager.get().players[this.selectedPlayerIndex], true);
			}
			base.gameObject.SetActive(false);
		});
		// The name field and onHide are handled at once, before the slide finishes.
		this.inputFieldName.interactable = false;
		this.inputFieldName.GetComponent<Image>().color = this.colorIFN2;
		this.inputFieldName.GetComponentInChildren<Text>().color = this.colorNameFont;
		if (this.onHide != null)
		{
			this.onHide();
		}
	}

	private void SaveAndExit()
	{
		// When the mode is neither single-player nor multiplayer, nothing is saved, but the panel
		// still closes.
		if (UserDataManager.get().IsSingleMode())
		{
			UserDataManager.get().myPlayer.avatar = this.playerController.GetAvatarString();
			UserDataManager.get().SaveMyPlayer(true);
		}
		else if (UserDataManager.get().IsMPMode())
		{
			MPManager.get().players[this.selectedPlayerIndex].avatar = this.playerController.GetAvatarString();
			MPManager.get().SavePlayers();
		}
		this.HideEditPanel();
	}

	/// <summary>
	/// Removes the shown part's element from the inventory, then refreshes the preview lock state
	/// and the money count.
	/// </summary>
	private void Delete()
	{
		AvatarElement element = this.playerController.GetAEForPart(this.selectedTab.index);
		InventoryStorage.Instance.RemoveAvatarElement(element.id);
		this.UpdatePreviewImage(true);
		this.panelMoney.GetComponentInChildren<PanelMoney>().UpdateMoneyCount();
	}

	private void Buy()
	{
		AvatarElement element = this.playerController.GetAEForPart(this.selectedTab.index);
		// In-app elements first check for an internet connection; a store success refreshes the
		// preview so the lock goes away, and a failure shows the SomethingWrong notice.
		if (element.IsInapp())
		{
			if (!GooglePlayManager.get().IsInternetConnectionPossible())
			{
				if (this.panelConfirmation != null)
				{
					this.panelConfirmation.SetText("Проверьте наличие подключения к интернету.");
					this.panelConfirmation.InitButtonsText("Хорошо", string.Empty);
					this.panelConfirmation.InitListeners(null, null);
					this.panelConfirmation.HideSecondButton();
					this.panelConfirmation.Show();
				}
			}
			else
			{
				this.inAppManager.BuyProductID(element.inappBundle, delegate()
				{
					this.UpdatePreviewImage(true);
				}, delegate()
				{
					this.SomethingWrong();
				});
			}
		}
		else
		{
			// The balance is an ObscuredInt converted to int for the check; for example, a balance
			// of 500 and a price of 300 leaves 200, which is saved before the element is added to
			// the inventory.
			int price = element.price;
			if ((int)UserDataManager.get().moneyBalance >= price)
			{
				UserDataManager userDataManager = UserDataManager.get();
				userDataManager.moneyBalance = (ObscuredInt)((int)userDataManager.moneyBalance - price);
				UserDataManager.get().SaveMoneyBalance();
				InventoryStorage.Instance.AddNewAvatarElement(element.id);
				this.UpdatePreviewImage(true);
				this.panelMoney.GetComponentInChildren<PanelMoney>().UpdateMoneyCount();
			}
			else if (this.panelConfirmation != null)
			{
				this.panelConfirmation.SetText("У Вас недостаточно игровых денег для покупки!");
				this.panelConfirmation.InitButtonsText("Понятно", string.Empty);
				this.panelConfirmation.InitListeners(null, null);
				this.panelConfirmation.HideSecondButton();
				this.panelConfirmation.Show();
			}
		}
	}

	private void SomethingWrong()
	{
		if (this.panelConfirmation != null)
		{
			this.panelConfirmation.SetText("Что-то пошло не так. Попробуйте, пожалуйста, перезапустить игру.");
			this.panelConfirmation.InitButtonsText("Хорошо", string.Empty);
			this.panelConfirmation.InitListeners(null, null);
			this.panelConfirmation.HideSecondButton();
			this.panelConfirmation.Show();
		}
	}

	public void UnselectAll()
	{
		foreach (PlayerEditTab playerEditTab in this.tabs)
		{
			playerEditTab.Unselect();
		}
	}

	/// <summary>
	/// ResetPart runs before selectedTab changes, so any rollback applies to the tab being left.
	/// </summary>
	public void SelectTab(PlayerEditTab tab, bool setPageText = true)
	{
		this.ResetPart();
		this.UnselectAll();
		tab.Select();
		this.selectedTab = tab;
		this.UpdatePreviewImage(true);
		if (this.playerController != null)
		{
			// The page indicator is sized to the new tab's element count; setPageText false leaves
			// its selection where it was.
			this.pages.Init(this.playerController.GetCountElementsForTab(tab.index));
			if (setPageText)
			{
				int pIndex = this.playerController.ChangePart(this.selectedTab.index, 0);
				this.pages.SetSelectedIndex(pIndex);
			}
			if (tab.index == 0)
			{
				this.colorPanel.Init(this.playerController.GetHairColors());
				this.colorPanel.SetColor(this.playerController.hairColorIndex);
			}
			Sprite spriteForPart = this.playerController.GetSpriteForPart(this.selectedTab.index);
			// The color panel stays visible only on tab 0 with a sprite; otherwise the preview
			// tint goes back to white so a hair color does not carry over.
			if (tab.index == 0 && spriteForPart != null)
			{
				this.colorPanel.Show();
			}
			else
			{
				this.colorPanel.Hide();
				this.imagePreview.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Sets the preview sprite, then decides whether the shown element is locked, and switches the
	/// price tags, locker and Ok/Buy buttons to match.
	/// </summary>
	private void UpdatePreviewImage(bool pShowMoneyPanel = true)
	{
		if (this.playerController != null)
		{
			Sprite spriteForPart = this.playerController.GetSpriteForPart(this.selectedTab.index);
			if (spriteForPart != null)
			{
				this.imagePreview.sprite = spriteForPart;
				this.imagePreview.SetNativeSize();
				RectTransform rectTransform = this.imagePreview.rectTransform;
				float width = rectTransform.rect.width;
				// After SetNativeSize, a sprite wider than 280 on tab 4 of a male character is
				// shifted to x 40; every other sprite sits at x 0.
				if (width > 280f && this.selectedTab.index == 4 && this.playerController.isMan)
				{
					rectTransform.anchoredPosition = new Vector2(40f, rectTransform.anchoredPosition.y);
				}
				else
				{
					rectTransform.anchoredPosition = new Vector2(0f, rectTransform.anchoredPosition.y);
				}
			}
			else
			{
				// A part with no sprite shows hatOffIcon.
				this.imagePreview.sprite = this.hatOffIcon;
				this.imagePreview.SetNativeSize();
			}
			AvatarElement element = this.playerController.GetAEForPart(this.selectedTab.index);
			bool locked = false;
			bool forGameMoney = false;
			string priceText = null;
			// An element is locked only when it exists, costs more than 0 and is not in the
			// inventory; in-app elements take their price text from the store, and other elements
			// show their numeric game-money price.
			if (element != null && element.price > 0 && !InventoryStorage.Instance.IsAvatarElementExist(element.id))
			{
				if (element.IsInapp())
				{
					priceText = this.inAppManager.GetPrice(element.inappBundle);
					locked = true;
				}
				else
				{
					string gameMoneyText = string.Format("{0}", element.price);
					priceText = gameMoneyText;
					locked = true;
					forGameMoney = true;
				}
			}
			if (locked)
			{
				if (forGameMoney)
				{
					this.priceGameMoney.gameObject.SetActive(true);
					this.price.gameObject.SetActive(false);
					if (this.priceGameMoney != null)
					{
						this.priceGameMoney.GetComponentInChildren<Text>(true).text = priceText;
					}
					else
					{
						this.priceGameMoney.GetComponentInChildren<Text>(true).text = string.Format("{0}", element.price);
					}
				}
				else
				{
					this.priceGameMoney.gameObject.SetActive(false);
					this.price.gameObject.SetActive(true);
					// When the store returns no price text, the numeric price is formatted with a
					// currency suffix.
					if (priceText != null)
					{
						this.price.GetComponentInChildren<Text>(true).text = priceText;
					}
					else
					{
						this.price.GetComponentInChildren<Text>(true).text = string.Format("{0} руб.", element.price);
					}
				}
				this.locker.gameObject.SetActive(true);
				this.buttonOk.gameObject.SetActive(false);
				this.buttonBuy.gameObject.SetActive(true);
			}
			else
			{
				this.price.gameObject.SetActive(false);
				this.priceGameMoney.gameObject.SetActive(false);
				this.locker.gameObject.SetActive(false);
				this.buttonOk.gameObject.SetActive(true);
				this.buttonBuy.gameObject.SetActive(false);
			}
			// The money panel shows only for a locked game-money element and when the caller asks
			// for it; every other case plays it backwards.
			if (pShowMoneyPanel && forGameMoney)
			{
				this.ShowMoneyPanel();
			}
			else
			{
				this.HideMoneyPanel();
			}
		}
	}

	private void ShowMoneyPanel()
	{
		// After a 0.01 second delay that ignores time scale, the panel is activated and its
		// DOTweenAnimation is restarted from the beginning.
		DOVirtual.DelayedCall(0.01f, delegate()
		{
			this.panelMoney.gameObject.SetActive(true);
			DOTweenAnimation component = this.panelMoney.GetComponent<DOTweenAnimation>();
			component.DORestart(false);
			component.DOPlay();
		}, true);
	}

	private void HideMoneyPanel()
	{
		this.panelMoney.GetComponent<DOTweenAnimation>().DOPlayBackwards();
	}

	/// <summary>
	/// Non-hair tabs just refresh and reset the tint. On tab 0, a newColorIndex above -1 stores
	/// that index and rebuilds the hair through ChangeHair, while -1 keeps the current color; the
	/// preview takes the panel's selected color unless the hair color is the default.
	/// </summary>
	public void UpdatePreviewImageColor(int newColorIndex = -1, bool showMoneyPanel = true)
	{
		if (this.selectedTab.index != 0)
		{
			this.UpdatePreviewImage(showMoneyPanel);
			this.imagePreview.color = Color.white;
			return;
		}
		if (this.selectedTab.index == 0)
		{
			this.colorPanel.ChangeColors(this.playerController.GetHairColors());
		}
		if (newColorIndex > -1)
		{
			this.playerController.hairColorIndex = newColorIndex;
			this.playerController.ChangeHair(0, true);
		}
		this.UpdatePreviewImage(true);
		bool isDefaultColor = this.playerController.IsHairColorDefault(-1);
		if (!isDefaultColor)
		{
			this.imagePreview.color = this.colorPanel.GetSelectedColor();
		}
		else
		{
			this.imagePreview.color = Color.white;
		}
	}

	private void ResetPart()
	{
		// Only rolls back when arrow steps are pending and the locker is showing. With 5 elements
		// and a historyDX of 7, pSteps is 2, so ChangePart gets -2. historyDX is zeroed in every
		// case.
		if (this.historyDX != 0 && this.locker.gameObject.activeSelf)
		{
			int countElementsForTab = this.playerController.GetCountElementsForTab(this.selectedTab.index);
			int pSteps = this.historyDX % countElementsForTab;
			int pIndex = this.playerController.ChangePart(this.selectedTab.index, -pSteps);
			this.pages.SetSelectedIndex(pIndex);
			// Asks for no money panel during the rollback.
			this.UpdatePreviewImageColor(-1, false);
			this.UpdateColorPanel(pIndex);
		}
		this.historyDX = 0;
	}

	private PlayerEditTab[] tabs;

	private InAppManager inAppManager;

	public PanelConfirmation panelConfirmation;

	public ControllerTV controllerTV;

	[Header("UI")]
	public Image background;

	public Button closeButton;

	public Button arrowRight;

	public Button arrowLeft;

	public Button buttonOk;

	public Button buttonBuy;

	public Button buttonDelete;

	public Image imagePreview;

	public Button man;

	public Button woman;

	public Button editAvatar;

	public PanelMainMenu panelMainMenu;

	public InputField inputFieldName;

	public Pages pages;

	public Image price;

	public Image priceGameMoney;

	public Image locker;

	public RectTransform panelMoney;

	[Header("Player")]
	public PlayerController playerController;

	private ColorPanel colorPanel;

	[Header("Sprites")]
	public Sprite buttonSexInactive;

	public Sprite buttonSexActive;

	public Sprite hatOffIcon;

	[Header("Colors")]
	public Color[] colorsBackground;

	[HideInInspector]
	public TweenCallback onHide;

	/// <summary>
	/// The name field background while editing; colorIFN2 is the same color fully transparent, used
	/// when not editing.
	/// </summary>
	private Color colorIFN1 = new Color(0.8901961f, 0.87058824f, 0.77254903f, 0.75f);

	private Color colorIFN2 = new Color(0.8901961f, 0.87058824f, 0.77254903f, 0f);

	private Color colorNameFont = Color.white;

	private PlayerEditTab selectedTab;

	[HideInInspector]
	public int selectedPlayerIndex;

	/// <summary>
	/// Net arrow steps since the last ResetPart; positive means forward.
	/// </summary>
	private int historyDX;

	[HideInInspector]
	public bool editing;

	/// <summary>
	/// The panel's local Y at Start and the target of the slide back.
	/// </summary>
	private float editPanelBaseY;
}
