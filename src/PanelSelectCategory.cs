/*
 * Category picker. Each of the first three buttons under group stores its index (0, 1 or 2) as the
 * current category, saves it, re-initializes both online data managers and slides the panel out.
 * After that, the menu's onHideCallback refreshes the shown category.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

public class PanelSelectCategory : BaseMenuPanel
{
	public VerticalLayoutGroup group;

	protected override void Start()
	{
		base.Start();
		Init();
	}

	void Init()
	{
		// Only active buttons are returned, in hierarchy order, and their indices are used as
		// category numbers into PanelMainMenu's CATEGORIES.
		var buttons = group.GetComponentsInChildren<Button>();

        //Вопросы для детей
		buttons[0].onClick.AddListener(() =>
		{
            UserDataManager.get().category = 0;
            UserDataManager.get().SaveCategory();
            OnlineManager.get().BaseInit();
            FirebaseOnlineDataManager.get().BaseInit();
            Hide();
		});

		//Вопросы для школьников
		buttons[1].onClick.AddListener(() =>
		{
            UserDataManager.get().category = 1;
            UserDataManager.get().SaveCategory();
            OnlineManager.get().BaseInit();
            FirebaseOnlineDataManager.get().BaseInit();
            Hide();
		});

		//Вопросы для эрудитов
		buttons[2].onClick.AddListener(() =>
        {
            UserDataManager.get().category = 2;
            UserDataManager.get().SaveCategory();
            OnlineManager.get().BaseInit();
            FirebaseOnlineDataManager.get().BaseInit();
            Hide();
		});
	}
}
