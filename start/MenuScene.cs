// The main menu scene (MenuScene): audio, sharing, the menu canvas with its panels, the avatar editor and the player's avatar.
using System.Runtime.CompilerServices;
using com.playGenesis.VkUnityPlugin;
using DG.Tweening;
using DG.Tweening.Core;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Three background tints handed as one shared array to both the settings panel and the avatar
	/// editor, so editing an entry here changes both.
	/// </summary>
	static readonly Color[] categoryColors = { new Color(0.66f, 0.99f, 0.68f), new Color(1f, 1f, 1f), new Color(0.94f, 0.6f, 0.98f) };

	/// <summary>
	/// Runs as the assembly loads, before Main, so the "MenuScene" builder is in place by the time
	/// Program loads its first scene; RegisterRooms fills other keys, so the order between the two
	/// initializers does not matter.
	/// </summary>
	[ModuleInitializer]
	internal static void RegisterMenu()
	{
		builders["MenuScene"] = BuildMenu;
	}

	/// <summary>
	/// Builds the whole menu in one pass: sound and the VK objects, then the player's avatar, then
	/// the canvas with the main menu and every other panel, and last the avatar editor, which needs
	/// references to objects made earlier. Only PanelMainMenu starts active; the other panels are
	/// built inactive.
	/// </summary>
	static void BuildMenu()
	{
		Avatar.Audio();
		// The room builders run the same check, so going from a room back to the menu adds no
		// second VK manager while VKManager.get still finds one.
		if (VKManager.get == null)
		{
			GameObject vk = Make.Obj("VKManager");
			vk.AddComponent<VkApi>();
			vk.AddComponent<VKManager>();
		}
		// A copy of the rig, not the rig itself; the name "Avatar" is what command paths use to
		// reach it.
		GameObject avatar = Object.Instantiate(Avatar.Rig());
		avatar.name = "Avatar";
		PlayerController player = avatar.GetComponent<PlayerController>();

		Transform canvas = Make.Obj<Canvas>("Canvas").transform;
		SVGImage background = Make.Obj<SVGImage>("Background", canvas);

		PanelMainMenu menu = Panel<PanelMainMenu>("PanelMainMenu", canvas, true);
		// Program refuses taps on anything under a CanvasGroup whose blocksRaycasts is off, so
		// this group can switch the whole menu off for taps at once.
		menu.gameObject.AddComponent<CanvasGroup>();
		menu.group = Make.Obj<VerticalLayoutGroup>("Group", menu.transform);
		// These four buttons go into no field; they are reached by name, and Labelled puts their
		// captions on children Play, Categories, Rooms and Settings.
		Labelled("ButtonPlay", menu.group.transform, "Играть");
		Labelled("ButtonCategories", menu.group.transform, "Категории");
		Labelled("ButtonRooms", menu.group.transform, "Комнаты");
		Labelled("ButtonSettings", menu.group.transform, "Настройки");
		menu.categoryText = Make.Text("Category", menu.transform);
		menu.updateGame = Labelled("ButtonUpdate", menu.transform, "Обновить");
		menu.buttonAchievs = Make.Button("ButtonAchievements", menu.transform);
		menu.buttonHighscores = Make.Button("ButtonHighscores", menu.transform);
		menu.buttonVote = Labelled("ButtonVote", menu.transform, "Оценить");
		menu.buttonVKGroup = Labelled("ButtonGroup", menu.transform, "Группа");
		// shown by the menu when there is an update or a won round
		foreach (Button b in new[] { menu.updateGame, menu.buttonVote, menu.buttonVKGroup })
			b.gameObject.SetActive(false);
		menu.badge = Make.Obj("Badge", menu.transform);
		Make.Text("BadgeCount", menu.badge.transform);
		menu.bkgImage = background;
		// Each asset is created empty and carries only its name, in the same order as the Kids,
		// Pupils and Erudites buttons of the category panel.
		menu.bkgImages = new SVGAsset[3];
		string[] backgrounds = { "BackgroundKids", "BackgroundPupils", "BackgroundErudites" };
		for (int i = 0; i < 3; i++)
		{
			menu.bkgImages[i] = ScriptableObject.CreateInstance<SVGAsset>();
			menu.bkgImages[i].name = backgrounds[i];
		}

		Button editAvatar = Make.Button("ButtonEditAvatar", canvas);
		InputField nameField = Make.Obj<InputField>("PlayerName", canvas);
		// Alpha 0 keeps the field's backing image invisible.
		nameField.gameObject.AddComponent<Image>().color = new Color(0.89f, 0.87f, 0.77f, 0f);
		nameField.textComponent = Make.Text("PlayerNameText", nameField.transform);
		nameField.interactable = false;

		PanelSelectMode mode = Panel<PanelSelectMode>("PanelSelectMode", canvas, false);
		mode.group = Make.Obj<VerticalLayoutGroup>("Group", mode.transform);
		string[][] modes = { new[] { "ButtonSingle", "Один игрок" }, new[] { "ButtonHotSeat", "Игра втроём" }, new[] { "ButtonOnline", "Онлайн" }, new[] { "ButtonOnlineRooms", "Онлайн-комнаты" } };
		foreach (string[] m in modes)
			Make.Text("Info", Labelled(m[0], mode.group.transform, m[1]).transform);
		mode.buttonClose = Make.Button("ButtonClose", mode.transform);
		mode.panelMainMenu = menu;

		PanelSelectCategory category = Panel<PanelSelectCategory>("PanelSelectCategory", canvas, false);
		category.group = Make.Obj<VerticalLayoutGroup>("Group", category.transform);
		Labelled("ButtonKids", category.group.transform, "Вопросы для детей");
		Labelled("ButtonPupils", category.group.transform, "Вопросы для школьников");
		Labelled("ButtonErudites", category.group.transform, "Вопросы для эрудитов");
		category.buttonClose = Make.Button("ButtonClose", category.transform);

		BuildSelectRoom(canvas);

		PanelSettings settings = Panel<PanelSettings>("PanelSettings", canvas, false);
		settings.background = Make.Image("Background", settings.transform);
		settings.colorsBackground = categoryColors;
		string[] sliders = { "Music", "Effects", "Speech", "SpeechSpeed" };
		settings.sliders = new Slider[4];
		for (int i = 0; i < 4; i++)
			settings.sliders[i] = Make.Obj<Slider>(sliders[i], settings.transform);
		// Only the speech speed slider gets a range, 0.5 to 1.5; the other three keep the slider's
		// default of 0 to 1.
		settings.sliders[3].minValue = 0.5f;
		settings.sliders[3].maxValue = 1.5f;
		settings.fieldId = Make.Obj<InputField>("UserId", settings.transform);
		settings.fieldId.textComponent = Make.Text("UserIdText", settings.fieldId.transform);
		settings.versionLabel = Make.Text("Version", settings.transform);
		settings.btPolicy = Labelled("ButtonPolicy", settings.transform, "Политика конфиденциальности");
		settings.buttonClose = Make.Button("ButtonClose", settings.transform);

		PanelConfirmation confirmation = Panel<PanelConfirmation>("PanelConfirmation", canvas, false);
		// Built inactive, so it blocks nothing until the confirmation turns it on.
		confirmation.blockUI = Make.Obj<CanvasGroup>("BlockUI", confirmation.transform, false);
		confirmation.message = Make.Text("Message", confirmation.transform);
		confirmation.buttonsGroup = Make.Obj<HorizontalLayoutGroup>("Buttons", confirmation.transform);
		// The captions start empty, and PrintTexts skips empty texts, so Yes and No print only
		// once the panel sets their words.
		Labelled("ButtonYes", confirmation.buttonsGroup.transform, "");
		Labelled("ButtonNo", confirmation.buttonsGroup.transform, "");
		// Set only here because the confirmation panel is built after the mode panel.
		mode.panelConfirmation = confirmation;

		// Must come after the confirmation panel and the name field exist, since the editor keeps
		// references to them.
		BuildPlayerEdit(canvas, menu, player, editAvatar, nameField, confirmation);

		// Made last, so it is the canvas's last child and is drawn over every panel when shown; it
		// starts hidden.
		menu.loadingPanel = Make.Obj("Loading", canvas, false);
		Make.Text("LoadingText", menu.loadingPanel.transform, "Загрузка...");
	}

	// a button with its caption on a child named after it ("ButtonPlay" -> "Play")
	static Button Labelled(string name, Transform parent, string label)
	{
		Button button = Make.Button(name, parent);
		// Replace drops every "Button" in the name, not only a leading one, and the child is made
		// even for an empty label.
		Make.Text(name.Replace("Button", ""), button.transform, label);
		return button;
	}

	// a menu panel that slides up from below the screen
	static T Panel<T>(string name, Transform canvas, bool active) where T : BaseMenuPanel
	{
		T panel = Make.Obj<T>(name, canvas, active);
		((RectTransform)panel.transform).sizeDelta = new Vector2(1280, 720);
		return panel;
	}

	/// <summary>
	/// Shared by the menu and by each room scene, which calls it on its own canvas; the panel
	/// itself is made inactive.
	/// </summary>
	static void BuildSelectRoom(Transform canvas)
	{
		PanelSelectRoom room = Panel<PanelSelectRoom>("PanelSelectRoom", canvas, false);
		room.buttonFloorActive = Make.Sprite("FloorActive");
		room.buttonFloorInactive = Make.Sprite("FloorInactive");
		room.buttonFloors = new[] { Labelled("ButtonFloor1", room.transform, "1 этаж"), Labelled("ButtonFloor2", room.transform, "2 этаж") };
		room.panelFloors = new[] { Make.Image("Floor1", room.transform), Make.Image("Floor2", room.transform) };
		// Only the first floor shows at first.
		room.panelFloors[1].gameObject.SetActive(false);
		// in the order PanelSelectRoom loads them: garage, kitchen, bedroom, bathroom, gym, children's room, living room, hall
		string[][] rooms = { new[] { "ButtonGarage", "Гараж" }, new[] { "ButtonKitchen", "Кухня" }, new[] { "ButtonBedroom", "Спальня" }, new[] { "ButtonBathroom", "Ванная" },
			new[] { "ButtonGym", "Спортзал" }, new[] { "ButtonChildroom", "Детская" }, new[] { "ButtonLivingroom", "Гостиная" }, new[] { "ButtonHall", "Зал" } };
		room.buttonRooms = new Button[8];
		room.badges = new GameObject[8];
		for (int i = 0; i < 8; i++)
		{
			// i / 4 puts the first four rooms on Floor1 and the last four on Floor2; for example i
			// = 5 (ButtonChildroom) gives 1, the second floor.
			room.buttonRooms[i] = Labelled(rooms[i][0], room.panelFloors[i / 4].transform, rooms[i][1]);
			// Each room button carries its own badge with an empty count text, as the main menu's
			// badge does.
			room.badges[i] = Make.Obj("Badge", room.buttonRooms[i].transform);
			Make.Text("BadgeCount", room.badges[i].transform);
		}
		room.buttonClose = Make.Button("ButtonClose", room.transform);
	}

	/// <summary>
	/// Builds the avatar editor on the canvas and ties it to the menu, the player's avatar, the
	/// edit button, the name field and the confirmation panel made by BuildMenu.
	/// </summary>
	static void BuildPlayerEdit(Transform canvas, PanelMainMenu menu, PlayerController player, Button editAvatar, InputField nameField, PanelConfirmation confirmation)
	{
		PlayerEditController edit = Make.Obj<PlayerEditController>("PlayerEdit", canvas);
		edit.gameObject.AddComponent<InAppManager>();
		edit.panelMainMenu = menu;
		edit.playerController = player;
		edit.editAvatar = editAvatar;
		edit.inputFieldName = nameField;
		edit.panelConfirmation = confirmation;
		edit.colorsBackground = categoryColors;
		edit.background = Make.Image("Background", edit.transform);

		Transform tabs = Make.Obj("Tabs", edit.transform).transform;
		string[] tabNames = { "TabHair", "TabEyes", "TabNose", "TabHat", "TabClothes", "TabGlasses" };
		for (int i = 0; i < tabNames.Length; i++)
		{
			// Each tab is a button with a PlayerEditTab whose index is its place in tabNames, so
			// TabHair is 0 and TabGlasses is 5.
			PlayerEditTab tab = Make.Button(tabNames[i], tabs).gameObject.AddComponent<PlayerEditTab>();
			tab.GetComponent<Image>().sprite = Make.Sprite(tabNames[i]);
			// The active sprite is looked up by the tab's name plus "Active", for example
			// "TabHatActive".
			tab.active = Make.Sprite(tabNames[i] + "Active");
			tab.index = i;
		}
		edit.imagePreview = Make.Image("Preview", edit.transform);
		edit.arrowLeft = Make.Button("ArrowLeft", edit.transform);
		edit.arrowRight = Make.Button("ArrowRight", edit.transform);
		edit.pages = Make.Obj<Pages>("Pages", edit.transform);
		Make.Text("Page", edit.pages.transform);

		ColorPanel colors = Make.Obj<ColorPanel>("Colors", edit.transform);
		colors.gameObject.AddComponent<HorizontalLayoutGroup>();
		// The arrows sit under the editor rather than under Colors, so the horizontal layout
		// arranges only the color rects.
		colors.arrows = new[] { Make.Button("ColorLeft", edit.transform), Make.Button("ColorRight", edit.transform) };
		// One shared prefab, made on the first call.
		colors.prefab = ColorRectPrefab();

		edit.man = Labelled("ButtonMan", edit.transform, "М");
		edit.woman = Labelled("ButtonWoman", edit.transform, "Ж");
		edit.price = Make.Image("Price", edit.transform);
		Make.Text("PriceText", edit.price.transform);
		edit.priceGameMoney = Make.Image("PriceGameMoney", edit.transform);
		Make.Text("PriceGameMoneyText", edit.priceGameMoney.transform);
		edit.locker = Make.Image("Locker", edit.transform);
		edit.buttonOk = Labelled("ButtonOk", edit.transform, "OK");
		edit.buttonBuy = Labelled("ButtonBuy", edit.transform, "Купить");
		edit.buttonBuy.gameObject.SetActive(false);
		// nothing wires the delete button: it stays hidden
		edit.buttonDelete = Labelled("ButtonDelete", edit.transform, "Удалить");
		edit.buttonDelete.gameObject.SetActive(false);
		edit.closeButton = Make.Button("ButtonClose", edit.transform);

		// the balance slides in beside the editor while a part for game money is shown
		edit.panelMoney = (RectTransform)Make.Obj<PanelMoney>("Balance", edit.transform).transform;
		// Seven digit texts with no initial text, so nothing prints for the balance until it is
		// filled.
		for (int i = 1; i <= 7; i++)
			Make.Text("Digit" + i, edit.panelMoney);
		DOTweenAnimation slide = edit.panelMoney.gameObject.AddComponent<DOTweenAnimation>();
		slide.animationType = DOTweenAnimationType.LocalMove;
		// Moves the balance 200 units up in local space over 0.3 seconds.
		slide.endValueV3 = new Vector3(0f, 200f, 0f);
		slide.duration = 0.3f;
		// It plays only when started, and since it is not killed on completion the same tween can
		// be played again.
		slide.autoPlay = false;
		slide.autoKill = false;

		edit.buttonSexActive = Make.Sprite("SexActive");
		edit.buttonSexInactive = Make.Sprite("SexInactive");
		edit.hatOffIcon = Make.Sprite("HatOff");
	}

	static ColorRect colorRectPrefab;

	/// <summary>
	/// The prefab is made on the first call, and the same one is returned for every later menu
	/// build in the process.
	/// </summary>
	static ColorRect ColorRectPrefab()
	{
		if (colorRectPrefab != null)
			return colorRectPrefab;
		GameObject go = Make.Prefab("ColorRect");
		colorRectPrefab = go.AddComponent<ColorRect>();
		colorRectPrefab.border = Make.Image("Border", go.transform);
		colorRectPrefab.rect = Make.Image("Rect", go.transform);
		return colorRectPrefab;
	}
}
