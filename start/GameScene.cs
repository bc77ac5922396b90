// The game scene: the studio of a round (host, board, wheel, three players with their score panels, tray,
// car, notebook and the game windows), built as the engine loads it, with the prize lists from Resources.
using System.Reflection;
using System.Runtime.CompilerServices;
using DG.Tweening;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	const string NotebookLetters = "АБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯ";

	[ModuleInitializer]
	internal static void RegisterGame()
	{
		builders["GameScene"] = BuildGame;
	}

	static void BuildGame()
	{
		AudioManager audio = Avatar.Audio();
		GameController game = Make.Obj<GameController>("Game");
		game.mainCamera = Make.Obj<Camera>("MainCamera");
		Transform root = game.transform;

		Tablo tablo = Make.Obj<Tablo>("Tablo", root);
		tablo.gameObject.AddComponent<HorizontalLayoutGroup>();
		tablo.tabloCellPrefab = TabloCellPrefab();

		game.canvasFurniture = Make.Obj<Canvas>("CanvasFurniture", root);
		Transform furniture = game.canvasFurniture.transform;
		GameObject rig = Avatar.Rig();
		for (int i = 1; i <= 3; i++)
			BuildPointsPanel(furniture, i, rig);
		BuildWheel(furniture, audio);
		BuildPodnos(furniture, root);
		BuildLeader(root);

		PrizesArea prizesArea = Make.Obj<PrizesArea>("PrizesArea", root, false);
		prizesArea.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 300);
		prizesArea.transform.localPosition = new Vector3(12.5f, 0, 0);
		prizesArea.prizeItemPrefab = Make.Prefab("PrizeItem").AddComponent<Image>();
		prizesArea.prizeItemPrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);

		game.canvasUI = Make.Obj<Canvas>("CanvasUI", root);
		Transform ui = game.canvasUI.transform;
		game.backgroundImage = Make.Image("Background", ui).GetComponent<RectTransform>();
		game.backgroundImage.sizeDelta = new Vector2(1920, 1080);
		game.panelUI = Make.Obj("PanelUI", ui);
		PlayedTween(game.panelUI, "", new Vector3(0, 400, 0), 0.5f);
		Transform panel = game.panelUI.transform;
		game.questionText = Make.Text("Question", panel);
		game.buttonSayAnswer = Make.Button("ButtonAnswer", panel);
		game.buttonExit = Make.Button("ButtonExit", panel);
		Transform money = Make.Obj<PanelMoney>("PanelMoney", panel).transform;
		// the balance's digits from the ones up, each named by its place
		for (int place = 1; place <= 1000000; place *= 10)
			Make.Text("Money" + place, money, "0");
		Make.Obj<RoundInfo>("Round", panel).gameObject.AddComponent<Text>();
		game.bloknot = BuildBloknot(ui);
		BuildGameWindows(ui);
		game.blocker = Make.Image("Blocker", ui).gameObject;

		game.prizes = PrizeList(102, 113, 122, 132, 133, 142, 152, 162, 172);
		game.prizesForSectorPrize = PrizeList(101, 111, 112, 121, 131, 141, 151, 161, 171);
		game.prizesOnline = PrizeList(202, 212, 222, 232, 242, 252, 262, 272);
		game.prizesForSectorPrizeOnline = PrizeList(201, 211, 221, 231, 241, 251, 261, 271);
		game.prizesHelloween = new PrizeData[0];

		GameScreenNames names = game.gameObject.AddComponent<GameScreenNames>();
		names.board = tablo.transform;
		names.notebook = game.bloknot.panelGrid;
		names.prizeRows = game.canvasUI.GetComponentInChildren<SelectPrizesWindow>(true).content;

		// the super game's prizes in the studio come in faded out; the wheel's prize labels and the prizes are read out
		prizesArea.prizeItemPrefab.color = new Color(1, 1, 1, 0);
		Make.Text("StudioPrize", prizesArea.prizeItemPrefab.transform);
		FinalScreenTexts finalTexts = game.gameObject.AddComponent<FinalScreenTexts>();
		finalTexts.wheel = game.GetComponentInChildren<Baraban>(true).barabanTransform;
		foreach (WheelPrize label in finalTexts.wheel.GetComponentsInChildren<WheelPrize>(true))
			label.gameObject.AddComponent<Text>();
		finalTexts.studio = prizesArea.transform;
	}

	static PrizeData[] PrizeList(params int[] ids)
	{
		PrizeData[] prizes = new PrizeData[ids.Length];
		for (int i = 0; i < ids.Length; i++)
			prizes[i] = Resources.Load<PrizeData>("prizes/" + ids[i]);
		return prizes;
	}

	// a tween set in the inspector, played by the scripts (back and forth, so never killed)
	static DOTweenAnimation PlayedTween(GameObject go, string id, Vector3 to, float duration)
	{
		DOTweenAnimation tween = go.AddComponent<DOTweenAnimation>();
		tween.id = id;
		tween.animationType = DOTweenAnimationType.LocalMove;
		tween.endValueV3 = to;
		tween.duration = duration;
		tween.autoPlay = false;
		tween.autoKill = false;
		return tween;
	}

	// a button whose caption the scripts set; the caption's name says what it is
	static Button CaptionedButton(string name, Transform parent, string caption)
	{
		Button button = Make.Button(name, parent);
		Make.Text(caption, button.transform);
		return button;
	}

	static void BuildLeader(Transform root)
	{
		LeaderController leader = Make.Obj<LeaderController>("LeaderStand", root);
		leader.bubble = Make.Obj<CanvasGroup>("Bubble", leader.transform);
		leader.bubble.gameObject.AddComponent<Button>();
		Make.Text("Leader", leader.bubble.transform);
		leader.leaderButton = Make.Button("ButtonVoice", leader.transform);
		string[] outfits = { "Host", "HostNewYear", "HostHoliday", "HostHalloween" };
		leader.leaderPrefabs = new GameObject[outfits.Length];
		for (int i = 0; i < outfits.Length; i++)
		{
			GameObject host = leader.leaderPrefabs[i] = Make.Prefab(outfits[i]);
			host.AddComponent<Animator>().stateName = "idle";
			// the outfit the host wears (the seasonal settings choose it), named on the screen
			Make.Text("Outfit", host.transform, outfits[i]);
			if (i == 0)
			{
				GameObject hat = Make.Obj("Hat", host.transform, false);
				hat.AddComponent<LeaderHat>();
				hat.tag = "LeaderHat";
			}
		}
	}

	static GameObject TabloCellPrefab()
	{
		GameObject cell = Make.Prefab("Cell");
		cell.AddComponent<Image>();
		cell.AddComponent<EventTrigger>();
		TabloCell script = cell.AddComponent<TabloCell>();
		script.bukva = Make.Text("Letter", cell.transform);
		script.bukvaEntering = Make.Text("Typed", cell.transform);
		script.cursor = Make.Obj("Cursor", cell.transform, false);
		return cell;
	}

	// score panel i: its points come first among its texts, its two choice buttons first among its
	// buttons, and the player stands in its group
	static void BuildPointsPanel(Transform parent, int i, GameObject rig)
	{
		PointsPanel panel = Make.Obj<PointsPanel>("Seat" + i, parent);
		panel.gameObject.AddComponent<Image>();
		panel.activeSprite = Make.Sprite("SeatActive");
		panel.normalSprite = Make.Sprite("SeatNormal");
		Make.Text("Points" + i, panel.transform, "00000000");
		Text name = Make.Text("Name" + i, panel.transform);
		panel.bubble = Make.Obj("Bubble", panel.transform);
		Make.Obj<CanvasGroup>("Says" + i, panel.bubble.transform).gameObject.AddComponent<Text>();
		Button left = CaptionedButton("ButtonLeft", panel.transform, "Left");
		Make.Text("LeftSum", left.transform);
		Button right = CaptionedButton("ButtonRight", panel.transform, "Right");
		Make.Text("RightSum", right.transform);
		PlayerTimer timer = Make.Obj<PlayerTimer>("Timer", panel.transform);
		Make.Text("Seconds" + i, timer.transform);
		panel.playerCanvasGroup = Make.Obj<CanvasGroup>("PlayerGroup", panel.transform);
		// the name plate stands on the podium: the game shows it while the player is still hidden
		PlayerController player = Object.Instantiate(rig).GetComponent<PlayerController>();
		player.transform.SetParent(panel.playerCanvasGroup.transform, false);
		player.textName = name;
	}

	static void BuildWheel(Transform parent, AudioManager audio)
	{
		Baraban baraban = Make.Obj<Baraban>("Wheel", parent);
		baraban.gameObject.AddComponent<EventTrigger>();
		baraban.barabanTransform = Make.Obj("Disk", baraban.transform).GetComponent<RectTransform>();
		WheelPrizeLabels(baraban.barabanTransform);
		baraban.zoomBaraban = Make.Obj<ZoomBaraban>("ZoomWheel", baraban.transform);
		baraban.zoomBaraban.zoomBaraban = Make.Obj("ZoomDisk", baraban.zoomBaraban.transform).GetComponent<RectTransform>();
		WheelPrizeLabels(baraban.zoomBaraban.zoomBaraban);
		baraban.dropdownCheat = Make.Obj<Dropdown>("CheatDropdown", baraban.transform);
		baraban.leaderSpeechDropdown = Make.Obj<Dropdown>("VoiceDropdown", baraban.transform);
		baraban.leaderSpeechDropdown.captionText = Make.Text("Voice", baraban.leaderSpeechDropdown.transform, "Голос 1");
		// one choice per voice the audio manager holds
		LeaderSoundsData[] voices = (LeaderSoundsData[])typeof(AudioManager).GetField("leaders", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(audio);
		for (int i = 1; i <= voices.Length; i++)
			baraban.leaderSpeechDropdown.options.Add(new Dropdown.OptionData("Голос " + i));
		baraban.hand = Make.Obj<DOTweenPath>("Hand", baraban.transform, false);
		baraban.hand.gameObject.AddComponent<CanvasGroup>().alpha = 0;
		baraban.hand.isLocal = true;
		baraban.hand.autoPlay = false;
		baraban.hand.autoKill = false;
		baraban.hand.duration = 1.5f;
		baraban.hand.waypoints.Add(new Vector3(0, -150, 0));
		baraban.hand.waypoints.Add(new Vector3(150, -150, 0));
	}

	// the eight super game prize labels on a wheel
	static void WheelPrizeLabels(Transform disk)
	{
		for (int i = 1; i <= 8; i++)
		{
			WheelPrize label = Make.Obj<WheelPrize>("PrizeLabel" + i, disk);
			Make.Obj<TextMeshProUGUI>("Name", label.transform);
			label.transform.localRotation = Quaternion.Euler(0, 0, i * 45);
		}
	}

	// the tray with the two boxes, the prize box and the car keys; the car stands to the right of the studio
	static void BuildPodnos(Transform parent, Transform root)
	{
		Podnos podnos = Make.Obj<Podnos>("Podnos", parent);
		podnos.gameObject.AddComponent<CanvasGroup>();
		podnos.gameObject.AddComponent<Effects>();
		foreach (string side in new[] { "BoxLeft", "BoxRight" })
		{
			Box box = Make.Obj<Box>(side, podnos.transform);
			box.gameObject.AddComponent<EventTrigger>();
			box.boxTop = FadingPart("Lid", box.transform, 100);
			box.money = FadingPart("Money", box.transform, 80);
		}

		PrizeBox prizeBox = Make.Obj<PrizeBox>("PrizeBox", podnos.transform);
		prizeBox.boxTop = FadingPart("Lid", prizeBox.transform, 60);
		prizeBox.boxFront = FadingPart("Front", prizeBox.transform, 200);
		// the money-or-prize choice is made on the player's score panel, which takes over these buttons
		prizeBox.panelMoneyAmount = Make.Obj("MoneyAmount", prizeBox.transform, false).GetComponent<RectTransform>();
		prizeBox.buttonMoney = Make.Button("ButtonMoney", prizeBox.panelMoneyAmount);
		prizeBox.buttonPrize = Make.Button("ButtonPrize", prizeBox.panelMoneyAmount);
		prizeBox.prizeImage = Make.Image("PrizeImage", prizeBox.transform);
		prizeBox.prizeImage.gameObject.AddComponent<CanvasGroup>();
		prizeBox.prizeImage.rectTransform.sizeDelta = new Vector2(300, 300);

		// every image under the keys is a key
		CarKeys keys = Make.Obj<CarKeys>("CarKeys", podnos.transform);
		for (int i = 1; i <= 5; i++)
			Make.Image("Key" + i, keys.transform).gameObject.AddComponent<CanvasGroup>();

		GameObject stand = Make.Obj("CarStand", root);
		stand.transform.localPosition = new Vector3(12.5f, 0, 0);
		keys.car = Make.Image("Car", stand.transform).gameObject;
		keys.car3D = Make.Obj("Car3D", stand.transform);
		keys.keyOnCar = Make.Image("KeyOnCar", keys.car.transform);
		keys.keyOnCar.gameObject.AddComponent<CanvasGroup>().alpha = 0;
		keys.particles = new[] { Make.Obj<ParticleSystem>("Fireworks1", stand.transform), Make.Obj<ParticleSystem>("Fireworks2", stand.transform) };
		keys.carPrize = BuildCar("CarPrize", keys.car3D.transform, 501);
		keys.carPrizeOnline = BuildCar("CarPrizeOnline", keys.car3D.transform, 502);
	}

	static RectTransform FadingPart(string name, Transform parent, float height)
	{
		RectTransform rt = Make.Obj<CanvasGroup>(name, parent).GetComponent<RectTransform>();
		rt.sizeDelta = new Vector2(height, height);
		return rt;
	}

	static CarPrize BuildCar(string name, Transform parent, int prizeId)
	{
		CarPrize car = Make.Obj<CarPrize>(name, parent);
		car.carPrizeData = Resources.Load<PrizeData>("prizes/" + prizeId);
		GameObject door = Make.Obj("Door", car.transform);
		car.carDoor = door.AddComponent<DOTweenAnimation>();
		foreach (DOTweenAnimation tween in new[] { car.carDoor, door.AddComponent<DOTweenAnimation>() })
		{
			bool open = tween == car.carDoor;
			tween.id = open ? "open" : "close";
			tween.animationType = DOTweenAnimationType.LocalRotate;
			tween.endValueV3 = new Vector3(0, open ? -70 : 0, 0);
			tween.duration = 1f;
			tween.autoPlay = false;
			tween.autoKill = false;
		}
		return car;
	}

	// the notebook: 32 letter cells, OK/Del/Cancel, the super game timer; its first tweens hide it and
	// show it for a letter (show1) or for a word (show2)
	static Bloknot BuildBloknot(Transform parent)
	{
		Bloknot bloknot = Make.Obj<Bloknot>("Bloknot", parent, false);
		bloknot.gameObject.AddComponent<CanvasGroup>();
		PlayedTween(bloknot.gameObject, "hide", new Vector3(0, -900, 0), 0.1f);
		PlayedTween(bloknot.gameObject, "show1", new Vector3(0, -250, 0), 0.3f);
		PlayedTween(bloknot.gameObject, "show2", new Vector3(0, -350, 0), 0.3f);
		GameObject cell = Make.Prefab("LetterCell");
		cell.AddComponent<Image>();
		cell.AddComponent<CanvasGroup>();
		cell.AddComponent<EventTrigger>();
		BloknotCell script = cell.AddComponent<BloknotCell>();
		script.crossSprite = Make.Sprite("LetterCrossed");
		script.selectSprite = Make.Sprite("LetterSelected");
		bloknot.bloknotCellPrefab = script;
		bloknot.panelGrid = Make.Obj("Grid", bloknot.transform).transform;
		bloknot.buttonOk = Make.Button("ButtonOk", bloknot.transform);
		bloknot.buttonOk.gameObject.AddComponent<CanvasGroup>();
		bloknot.buttonOk.gameObject.AddComponent<Effects>();
		bloknot.buttonDel = Make.Button("ButtonDel", bloknot.transform);
		bloknot.buttonCancel = Make.Button("ButtonCancel", bloknot.transform);
		BloknotTimer timer = Make.Obj<BloknotTimer>("Timer", bloknot.transform, false);
		timer.timerCells = new Text[4];
		for (int i = 0; i < 4; i++)
			timer.timerCells[i] = Make.Text("TimerDigit" + (i + 1), timer.transform);
		return bloknot;
	}

	// the confirm window comes before the win window, which is one too
	static void BuildGameWindows(Transform ui)
	{
		ConfirmWindow confirm = Make.Obj<ConfirmWindow>("ConfirmWindow", ui, false);
		confirm.title = Make.Text("ConfirmTitle", confirm.transform);
		confirm.message = Make.Text("ConfirmMessage", confirm.transform);
		confirm.button1 = CaptionedButton("ButtonYes", confirm.transform, "Yes");
		confirm.button2 = CaptionedButton("ButtonNo", confirm.transform, "No");

		WinWindow win = Make.Obj<WinWindow>("WinWindow", ui, false);
		win.title = Make.Text("WinTitle", win.transform);
		win.message = Make.Text("WinMessage", win.transform);
		win.roundText = Make.Text("WinRound", win.transform);
		win.button1 = CaptionedButton("ButtonMenu", win.transform, "Menu");
		win.button2 = CaptionedButton("ButtonNext", win.transform, "Next");
		win.buttonVideo = CaptionedButton("ButtonVideo", win.transform, "Video");

		SelectPrizesWindow select = Make.Obj<SelectPrizesWindow>("SelectPrizesWindow", ui, false);
		select.pointsText = Make.Text("PointsLeft", select.transform);
		select.content = Make.Obj("PrizeList", select.transform).transform;
		select.buttonOk = Make.Button("ButtonConfirm", select.transform);
		GameObject row = Make.Prefab("PrizeRow");
		PrizeListItem item = row.AddComponent<PrizeListItem>();
		item.itemNameText = Make.Text("PrizeName", row.transform);
		item.itemPriceText = Make.Text("PrizePrice", row.transform);
		item.itemCountExistText = Make.Text("PrizeOwned", row.transform);
		item.checkBox = Make.Obj<Toggle>("Check", row.transform);
		select.prizeListItemPrefab = item;

		PrizesWinWindow prizesWin = Make.Obj<PrizesWinWindow>("PrizesWinWindow", ui, false);
		prizesWin.message = Make.Text("PrizesWon", prizesWin.transform);
		prizesWin.buttonOk = Make.Button("ButtonTake", prizesWin.transform);

		ResultWindow result = Make.Obj<ResultWindow>("ResultWindow", ui, false);
		result.prizeImage = Make.Image("ResultImage", result.transform);
		result.prizeName = Make.Text("ResultPrize", result.transform);
		result.buttonOk = Make.Button("ButtonClose", result.transform);
	}

	// Names what the player taps as the screen shows it: the notebook's cells by their letters, the board's
	// cells by their place, the prize list's rows by their prize.
	class GameScreenNames : MonoBehaviour
	{
		public Transform board, notebook, prizeRows;

		void LateUpdate()
		{
			foreach (TabloCell cell in board.GetComponentsInChildren<TabloCell>(true))
				cell.name = "Cell" + (cell.indexInAnswer + 1);
			for (int i = 0; i < notebook.childCount && i < NotebookLetters.Length; i++)
				notebook.GetChild(i).name = NotebookLetters[i].ToString();
			foreach (PrizeListItem row in prizeRows.GetComponentsInChildren<PrizeListItem>(true))
				row.name = "Prize" + row.id;
		}
	}

	// The screen as text for what the super game shows in pictures: the wheel's prize labels (in the
	// rich-text component, copied into a text beside it) and the prizes brought into the studio, named
	// once they have faded in.
	class FinalScreenTexts : MonoBehaviour
	{
		public Transform wheel, studio;

		void LateUpdate()
		{
			foreach (WheelPrize label in wheel.GetComponentsInChildren<WheelPrize>())
				label.GetComponent<Text>().text = label.GetComponentInChildren<TextMeshProUGUI>(true).text;
			foreach (Image prize in studio.GetComponentsInChildren<Image>())
			{
				string shown = "";
				foreach (PrizeData data in PrizeDataStorage.Instance.prizesMap.Values)
					if (data.image == prize.sprite && prize.color.a > 0.5f)
						shown = data.itemName;
				prize.GetComponentInChildren<Text>().text = shown;
			}
		}
	}
}
