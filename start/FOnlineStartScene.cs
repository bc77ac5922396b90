// The online start screen (FOnlineStartScene): three player places that fill as players join the
// database room or bots are added, the exit button, the info line, the loading image and the background.
using System.Runtime.CompilerServices;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	[ModuleInitializer]
	internal static void RegisterFOnlineStart()
	{
		builders["FOnlineStartScene"] = BuildFOnlineStart;
	}

	static void BuildFOnlineStart()
	{
		Transform canvas = Make.Obj<Canvas>("Canvas").transform;
		FOPlayersInit init = Make.Obj<FOPlayersInit>("PlayersInit", canvas);
		init.bkgImage = Make.Obj<SVGImage>("Background", init.transform);
		GameObject rig = Avatar.Rig();
		init.playerArea = new RectTransform[3];
		for (int i = 1; i <= 3; i++)
		{
			RectTransform area = Make.Obj("Place" + i, init.transform).GetComponent<RectTransform>();
			GameObject avatar = Object.Instantiate(rig);
			avatar.transform.SetParent(area, false);
			avatar.name = "Avatar";
			avatar.GetComponent<PlayerController>().textName.gameObject.name = "Avatar" + i;
			InputField field = Make.Input("Name" + i, area);
			field.textComponent.gameObject.name = "Player" + i;
			init.playerArea[i - 1] = area;
		}
		init.panelButtons = Make.Obj("PanelButtons", init.transform);
		Make.Button("ButtonExit", init.panelButtons.transform, "Выход");
		init.info = Make.Text("Info", init.transform);
		init.loading = Make.Image("Loading", init.transform);
		init.loading.gameObject.SetActive(false);
	}
}
