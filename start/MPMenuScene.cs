// The hot-seat setup scene (MPMenuScene): three player areas with their avatars and names, the shared avatar editor, back and start.
using System.Runtime.CompilerServices;
using DG.Tweening;
using DG.Tweening.Core;
using SVGImporter;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	[ModuleInitializer]
	internal static void RegisterMPMenu()
	{
		builders["MPMenuScene"] = BuildMPMenu;
	}

	static void BuildMPMenu()
	{
		Transform canvas = Make.Obj<Canvas>("Canvas").transform;
		MPlayerEdit setup = Make.Obj<MPlayerEdit>("MPlayerEdit", canvas);
		setup.bkgImage = Make.Obj<SVGImage>("Background", setup.transform);
		setup.playerArea = new RectTransform[3];
		for (int i = 0; i < 3; i++)
		{
			// the area's own button comes before the rig, whose part buttons would otherwise be found first
			RectTransform area = (RectTransform)Make.Obj("Player" + (i + 1), setup.transform).transform;
			area.localPosition = new Vector3(-450f + 450f * i, 0f, 0f);
			Make.Button("ButtonEdit", area, "Изменить");
			GameObject rig = Object.Instantiate(Avatar.Rig());
			rig.name = "Avatar";
			rig.transform.SetParent(area, false);
			InputField name = Make.Input("InputName", area);
			name.textComponent.name = "PlayerName" + (i + 1);
			name.gameObject.AddComponent<Image>().color = new Color(0.89f, 0.87f, 0.77f, 0f);
			name.interactable = false;
			// the first two slide to the third's place, beside the editor, and back
			if (i < 2)
			{
				DOTweenAnimation slide = area.gameObject.AddComponent<DOTweenAnimation>();
				slide.animationType = DOTweenAnimationType.LocalMove;
				slide.endValueV3 = new Vector3(450f, 0f, 0f);
				slide.duration = 0.5f;
				slide.autoPlay = false;
				slide.autoKill = false;
			}
			setup.playerArea[i] = area;
		}
		setup.panelButtons = Make.Obj("PanelButtons", setup.transform);
		Make.Button("ButtonBack", setup.panelButtons.transform, "Назад");
		Make.Button("ButtonStart", setup.panelButtons.transform, "Начать игру");
		BuildPlayerEdit(canvas, null, null, null, null, null);
		setup.playerEditController = canvas.GetComponentInChildren<PlayerEditController>();
	}
}
