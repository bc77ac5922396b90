/*
 * Marks one editing tab. On Start it keeps its image's current sprite as the inactive look and
 * asks the controller to select it when clicked; Select and Unselect swap between the two sprites.
 * index picks the part slot the controller edits.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerEditTab : MonoBehaviour
{
	private void Start()
	{
		this.tabImage = base.GetComponent<Image>();
		this.inactive = this.tabImage.sprite;
		base.GetComponent<Button>().onClick.AddListener(delegate()
		{
			this.controller.SelectTab(this, true);
		});
	}

	public void Select()
	{
		if (this.tabImage != null)
		{
			this.tabImage.sprite = this.active;
		}
	}

	public void Unselect()
	{
		if (this.tabImage != null)
		{
			this.tabImage.sprite = this.inactive;
		}
	}

	public Sprite active;

	[HideInInspector]
	public PlayerEditController controller;

	private Sprite inactive;

	public int index;

	private Image tabImage;
}
