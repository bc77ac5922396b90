// The eight room scenes (Room1_kitchen ... Room8_Zal): one builder fed by each room's furniture list.
using System.Linq;
using System.Runtime.CompilerServices;
using com.playGenesis.VkUnityPlugin;
using TouchScript.Gestures.TransformGestures;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	// a piece of furniture: object name, shown name, price, "L" light / "P" particles, the prizes that stand on it
	class Piece
	{
		/// <summary>
		/// extras is searched with Contains, so "LP" gives a piece both a light and particles.
		/// </summary>
		public string obj, name, extras;
		public int price;
		public int[] prizes;
	}

	/// <summary>
	/// With no prizes given, params yields an empty array, so later lookups over prizes need no
	/// null check.
	/// </summary>
	static Piece P(string obj, string name, int price, string extras, params int[] prizes)
	{
		return new Piece { obj = obj, name = name, price = price, extras = extras, prizes = prizes };
	}

	// indexed by roomId, the order of PanelSelectRoom's buttons and of PrizeData.roomId
	static readonly string[] roomScenes = { "Room2_garage", "Room1_kitchen", "Room3_Bedroom", "Room4_Bathroom", "Room5_Gym", "Room6_Childroom", "Room7_Livingroom", "Room8_Zal" };

	/// <summary>
	/// One row per roomId, in roomScenes order, so scene numbers differ from rows: row 0 is
	/// Room2_garage. A prize id listed on a piece makes that piece its holder.
	/// </summary>
	static readonly Piece[][] roomFurniture =
	{
		new[] { P("Workbench", "Верстак", 1500, "", 101, 201), P("Shelving", "Стеллаж", 600, ""), P("Lamp", "Лампа", 300, "L") },
		new[] { P("Table", "Стол", 800, "", 112, 211), P("Counter", "Столешница", 1200, "", 111, 403), P("Stove", "Плита", 1500, "") },
		new[] { P("Bed", "Кровать", 2500, "", 122), P("Nightstand", "Тумбочка", 500, "", 221), P("Carpet", "Ковёр", 700, "") },
		new[] { P("Sink", "Раковина", 700, "", 231), P("Shelf", "Полка", 400, "", 131, 132), P("Mirror", "Зеркало", 600, "L") },
		new[] { P("Mat", "Мат", 300, "", 241), P("Rack", "Стойка", 1200, "", 141), P("Mirror", "Зеркало", 800, "") },
		new[] { P("Crib", "Кроватка", 1500, "", 151), P("Desk", "Парта", 900, "", 152, 251), P("NightLight", "Ночник", 200, "L") },
		new[] { P("TvStand", "Тумба под ТВ", 900, "", 162, 262, 301), P("Sofa", "Диван", 3000, ""), P("Fireplace", "Камин", 2500, "LP"), P("CoffeeTable", "Журнальный столик", 600, "", 161, 261) },
		new[] { P("Stage", "Подиум", 4000, "", 272), P("Pedestal", "Постамент", 800, "", 271), P("Spotlight", "Прожектор", 1000, "L") },
	};

	[ModuleInitializer]
	internal static void RegisterRooms()
	{
		for (int i = 0; i < roomScenes.Length; i++)
		{
			// The copy gives each builder its own room number; the for loop's variable is a single
			// variable, and lambdas capturing it would all see 8 after the loop.
			int roomId = i;
			builders[roomScenes[i]] = () => BuildRoom(roomId);
		}
	}

	static void BuildRoom(int roomId)
	{
		// Handed to the RoomController below, not put on any renderer here.
		Material black = new Material { name = "Black", color = Color.black };
		Material outline = new Material { name = "Outline", color = new Color(1f, 0.9f, 0f) };

		Avatar.Audio();
		if (VKManager.get == null)
		{
			GameObject vk = Make.Obj("VKManager");
			vk.AddComponent<VkApi>();
			vk.AddComponent<VKManager>();
		}

		GameObject cameraObj = Make.Obj("Main Camera");
		cameraObj.transform.position = new Vector3(0, 4, -10);
		cameraObj.AddComponent<Camera>();
		CameraController cameraController = cameraObj.AddComponent<CameraController>();
		cameraObj.AddComponent<ScreenTransformGesture>();
		cameraObj.AddComponent<ScreenTransformGesture>();

		// the prize lists RoomController asks about, as the game scene holds them; inactive here
		GameController game = Make.Obj<GameController>("GameController", null, false);
		// All prizes sorted by id, then split by hundreds and by price: 1xx ids with a points
		// price go to prizes and those without to prizesForSectorPrize, 2xx likewise to the online
		// lists; ids such as 301 or 403 land in none of the four.
		PrizeData[] all = PrizeDataStorage.Instance.GetPrizes().Values.OrderBy(p => p.id).ToArray();
		game.prizes = all.Where(p => p.id / 100 == 1 && p.pointsPrice > 0).ToArray();
		game.prizesForSectorPrize = all.Where(p => p.id / 100 == 1 && p.pointsPrice == 0).ToArray();
		game.prizesOnline = all.Where(p => p.id / 100 == 2 && p.pointsPrice > 0).ToArray();
		game.prizesForSectorPrizeOnline = all.Where(p => p.id / 100 == 2 && p.pointsPrice == 0).ToArray();

		// the controller's object holds the furniture; its prizes sit in their own container
		GameObject roomObj = Make.Obj("Room");
		Piece[] pieces = roomFurniture[roomId];
		RoomObject[] furniture = new RoomObject[pieces.Length];
		for (int i = 0; i < pieces.Length; i++)
		{
			Piece piece = pieces[i];
			GameObject go = Make.Obj(piece.obj, roomObj.transform);
			// Pieces stand in a row three units apart from x = -3, so a room of four has them at
			// -3, 0, 3 and 6.
			go.transform.localPosition = new Vector3(i * 3 - 3, 0, 4);
			RoomObject item = go.AddComponent<RoomObject>();
			// For example the coffee table, piece 3 of room 6, gets 1000 + 60 + 4 = 1064; ids stay
			// distinct between rooms while a room has at most nine pieces.
			item.id = 1000 + roomId * 10 + i + 1;
			item.name = piece.name;
			item.price = piece.price;
			go.AddComponent<BoxCollider>();
			Mesh(go, piece.obj, 2);
			if (piece.extras.Contains("P"))
				Make.Obj<ParticleSystem>("Particles", go.transform);
			if (piece.extras.Contains("L"))
				Make.Obj<Light>("Light", go.transform);
			furniture[i] = item;
		}
		GameObject prizesContainer = Make.Obj("Prizes", roomObj.transform);
		// Every prize whose roomId is this room gets an object, even if no piece lists it.
		foreach (PrizeData prize in all.Where(p => p.roomId == roomId))
		{
			GameObject go = Make.Obj("Prize" + prize.id, prizesContainer.transform);
			RoomPrizeObject item = go.AddComponent<RoomPrizeObject>();
			item.prizeData = prize;
			// The first piece listing the prize is its holder; with none, the prize has no
			// needObject and keeps the position it was made at.
			int holder = System.Array.FindIndex(pieces, p => p.prizes.Contains(prize.id));
			if (holder >= 0)
			{
				item.needObject = furniture[holder];
				// One unit above its holder.
				go.transform.position = furniture[holder].transform.position + new Vector3(0, 1, 0);
			}
			go.AddComponent<BoxCollider>();
			Mesh(go, "Prize" + prize.id, 1);
		}
		// Added after the furniture and prize objects exist, and every reference is set below
		// before its Start runs.
		RoomController room = roomObj.AddComponent<RoomController>();
		room.roomId = roomId;
		room.gameController = game;
		room.cameraController = cameraController;
		room.prizesContainer = prizesContainer;
		room.materialBlack = black;
		room.materialOutline = outline;

		Transform canvas = Make.Obj<Canvas>("Canvas").transform;
		GameObject panel = Make.Obj("Panel", canvas);
		room.panel = panel;
		room.buttonExit = Make.Button("ButtonExit", panel.transform);
		room.buttonChangeRoom = Make.Button("ButtonChangeRoom", panel.transform);
		room.buttonChangeMode = Make.Button("ButtonShop", panel.transform);
		room.buttonPrizes = Make.Button("ButtonPrizes", panel.transform);
		room.buttonScreenPost = Make.Button("ButtonScreenPost", panel.transform);
		// the balance: one Text a digit, the ones first
		room.panelMoney = Make.Obj<PanelMoney>("PanelMoney", panel.transform);
		// Each digit starts as "0", so a fresh room prints a zero balance.
		for (int i = 1; i <= 7; i++)
			Make.Text("Digit" + i, room.panelMoney.transform, "0");
		room.prizesPanel = Make.Obj("PrizesPanel", panel.transform);
		// The fitter sizes the content to its rows.
		Make.Obj<VerticalLayoutGroup>("Content", room.prizesPanel.transform).gameObject.AddComponent<ContentSizeFitter>();
		room.prizeItemListPrefab = PrizeRowPrefab();
		room.prizesPanel.AddComponent<PrizeRowNames>();

		PriceTagUI tag = Make.Obj<PriceTagUI>("PriceTag", canvas);
		tag.gameObject.AddComponent<Image>();
		tag.gameObject.AddComponent<Button>();
		tag.nameText = Make.Text("Name", tag.transform);
		tag.priceText = Make.Text("Price", tag.transform);
		tag.needToBuyMessage = Make.Image("NeedToBuy", tag.transform);
		Make.Text("NeedToBuyText", tag.needToBuyMessage.transform, "Сначала купите мебель для этого приза");
		tag.needToBuyMessage.gameObject.SetActive(false);
		room.priceTag = tag;
		// The camera controller and the room share this one price tag.
		cameraController.priceTag = tag;

		// the same room choice panel as the menu's
		BuildSelectRoom(canvas);
		// BuildSelectRoom returns nothing, so the panel is found on the canvas; the true flag is
		// needed because the panel is built inactive.
		room.panelSelectRoom = canvas.GetComponentInChildren<PanelSelectRoom>(true);

		ConfirmWindow confirm = Make.Obj<ConfirmWindow>("ConfirmWindow", canvas, false);
		confirm.title = Make.Text("ConfirmTitle", confirm.transform);
		confirm.message = Make.Text("ConfirmMessage", confirm.transform);
		confirm.button1 = Make.Button("ButtonYes", confirm.transform);
		Make.Text("Yes", confirm.button1.transform);
		confirm.button2 = Make.Button("ButtonNo", confirm.transform);
		Make.Text("No", confirm.button2.transform);
		// and its own blocker
		Make.Fill(confirm);
		room.confirmWindow = confirm;

		room.panelLoading = Make.Obj("PanelLoading", canvas, false);
		Make.Text("Loading", room.panelLoading.transform, "Загрузка...");
	}

	/// <summary>
	/// Gives the object a renderer with the given number of materials, named after it with the
	/// index, for example "Lamp0" and "Lamp1"; the red channel rises 0.2 per material, 0.5 then
	/// 0.7.
	/// </summary>
	static void Mesh(GameObject go, string name, int materials)
	{
		MeshRenderer mesh = go.AddComponent<MeshRenderer>();
		Material[] list = new Material[materials];
		for (int i = 0; i < materials; i++)
			list[i] = new Material { name = name + i, color = new Color(0.5f + i * 0.2f, 0.4f, 0.3f) };
		mesh.materials = list;
	}

	/// <summary>
	/// Builds the prefab for one row of the prizes list: a count text, a place button with an empty
	/// caption and a sell button; each room build makes a new one.
	/// </summary>
	static RoomPrizeItemList PrizeRowPrefab()
	{
		GameObject row = Make.Prefab("PrizeRow");
		row.AddComponent<Image>();
		row.AddComponent<Button>();
		RoomPrizeItemList list = row.AddComponent<RoomPrizeItemList>();
		list.countText = Make.Text("Count", row.transform);
		list.install = Labelled("ButtonPlace", row.transform, "");
		list.sell = Labelled("ButtonSell", row.transform, "ПРОДАТЬ");
		return list;
	}

	// Names each row of the prizes list after its prize's picture, as the player sees the row.
	class PrizeRowNames : MonoBehaviour
	{
		/// <summary>
		/// Runs after every Update in each frame, so rows added during the frame are renamed before
		/// Program prints; only images that also carry a RoomPrizeItemList and have a sprite are
		/// renamed, so a row showing sprite "Cup" becomes "Row-Cup".
		/// </summary>
		void LateUpdate()
		{
			foreach (Image icon in GetComponentsInChildren<Image>())
				if (icon.GetComponent<RoomPrizeItemList>() != null && icon.sprite != null)
					icon.name = "Row-" + icon.sprite.name;
		}
	}
}
