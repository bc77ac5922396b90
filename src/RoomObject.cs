/*
 * A piece of furniture the player can buy in a room. Start records each mesh's original materials
 * and colors and reads ownership from inventory. Refresh then draws the object from has, buyMode
 * and selected. Outside shop mode only owned objects are active. In shop mode unowned ones render
 * black (or outlined when selected), and owned ones get their original look back. A click
 * (OnMouseUp) selects the object, moves the camera to it and primes the shared price tag, whose
 * buy action charges the balance and adds the item to inventory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TouchScript.Gestures;
using TouchScript.Gestures.TransformGestures;

public class RoomObject : MonoBehaviour {

	/**
	 * RoomController where RoomObject placed
	 */
	[HideInInspector]
	public RoomController roomController;

	/**
	 * Object in room has unique id
	 */
 
	[Header("Properties")]
	//ID
	public int id;

	public new string name;
	public int price;

	//HIDEABLE MESHES
	private MeshRenderer[] meshes;

	/// <summary>
	/// For each mesh, the materials and colors captured at Start, in material-slot order.
	/// ChangeMeshColorToBase restores the look from these.
	/// </summary>
	private List<Material>[] baseMaterials;
	private List<Color>[] baseColors;
	//IN SHOP STATE
	private bool selected;//the thing is selected

	[HideInInspector]
	public bool has;//the thing is in the inventory
	[HideInInspector]
	public bool buyMode;//if room state is shop

	//GESTURES FOR DETECT MOVING
	private TouchScript.Gestures.TransformGestures.ScreenTransformGesture[] gestures;

	//PARTICLES
	private ParticleSystem particles;

	//LIGHTING
	private Light lighting;

	//BOX COLLIDER
	private BoxCollider boxCollider;

	public bool ignoreUI;

	/// <summary>
	/// Passed to the camera controller when it zooms onto this object.
	/// </summary>
	public float zoomFOV = 0.5f;

	void Start () {
		//INIT
		boxCollider = GetComponent<BoxCollider>();
		has = InventoryStorage.Instance.IsInventoryContainsItem(id);

		meshes = GetComponentsInChildren<MeshRenderer>(true);
		particles = GetComponentInChildren<ParticleSystem> (true);
		if (particles != null) {
			particles.gameObject.SetActive (false);
		}
		lighting = GetComponentInChildren<Light>(true);
		if (lighting != null) {
			lighting.gameObject.SetActive(false);
		}

		baseColors = new List<Color>[meshes.Length];
		baseMaterials = new List<Material>[meshes.Length];

		for (int i = 0; i < baseColors.Length; i++) {
			baseColors[i] = new List<Color>();
			baseMaterials[i] = new List<Material>();
			int length = meshes[i].materials.Length;

			for (int j = 0; j < length; j++) {
				// Materials without a _Color property record white, so each list keeps exactly one
				// entry per material slot.
				if (meshes[i].materials[j].HasProperty("_Color")) {
					baseColors[i].Add(meshes[i].materials[j].color);
				} else {
					baseColors[i].Add(Color.white);
				}
				baseMaterials[i].Add(meshes[i].materials[j]);
			}
		}

		Refresh();
	}
		
	private void OnBuyClicked() {
		// With too little money the balance text flashes and nothing is charged. For example, a
		// balance of 90 against a price of 100 stops here.
		if (UserDataManager.get().moneyBalance < price) {
			roomController.panelMoney.FlashBalanceText();
			return;
		}

		UserDataManager.get().moneyBalance = UserDataManager.get().moneyBalance - price;
		UserDataManager.get().SaveMoneyBalance();
		InventoryStorage.Instance.AddNewInventoryItem(id, false, true);
		has = true;

        roomController.panelMoney.UpdateMoneyCount();
		Refresh();

		if (roomController != null) {
			roomController.HideAllPriceTags();
		}

        GooglePlayManager.get().AchievBuyFurniture();
	}

	private bool IsGestureChanged() {
		if (gestures == null) {
			gestures = roomController.cameraController.GetComponents<ScreenTransformGesture>();
		}

		if (gestures != null) {
			// Expects the camera controller to carry at least two ScreenTransformGesture
			// components. A click while either one is mid-change counts as part of a pan or zoom
			// and is ignored.
			if (gestures [0].State == Gesture.GestureState.Changed) {
				return true;
			}

			if (gestures [1].State == Gesture.GestureState.Changed) {
				return true;
			}
		}

		return false;
	}

	public void OnMouseUp() {
		OnMouseUp(false, null);
	}

	//IN SHOP STATE
	public void OnMouseUp(bool ignoreGestureChanged, TweenCallback onComplete = null) {
		if (selected) return;

		if (!ignoreGestureChanged) {
			if (IsGestureChanged()) return;
		}


		if (!ignoreUI && roomController.cameraController.IsPointerOverUIObject()) {
			return;
		}
		// ignoreUI is one-shot: it skips the UI check for this click only.
		ignoreUI = false;


		roomController.priceTag.Hide();
		roomController.ClearSelection();

		// The tag is reset and bound to this object's purchase before the ownership check. For an
		// owned object it therefore stays uninitialised, and Show will not display it.
		roomController.priceTag.inited = false;
		roomController.priceTag.onBuy = delegate { OnBuyClicked(); };

		if (has) return;

		roomController.cameraController.MoveToGameObject(transform, zoomFOV, onComplete, false);

		//CHANGE SELECT
		var select = !selected;
		if (select) {
			if (roomController != null) {
				roomController.HideAllPriceTags();
			}
			roomController.priceTag.Init(price, name);
			roomController.priceTag.inited = true;
		}

		selected = select;

		// With the collider off, the object cannot be clicked again until Unselect turns the
		// collider back on.
		if (selected) { //turn off box collider when it is selected
			if (boxCollider != null) {
				boxCollider.enabled = false;
			}
			
			//remember selected object
			roomController.ChangeSelectedRoomObject(this);
		}

		Refresh();
	}

	public void Unselect() {
		if (boxCollider != null) {
			boxCollider.enabled = true;
		}

		selected = false;
		Refresh();
	}



	//UPDATE ITEM STATE
	public void Refresh() {
		if (!buyMode) {
			gameObject.SetActive(has);

			if (particles != null) {
				particles.gameObject.SetActive(has);
			}
			if (lighting != null) {
				lighting.gameObject.SetActive(has);
			}

			// Owned objects outside shop mode keep their collider off, so clicks do not select
			// them.
			if (has && boxCollider != null) {
				boxCollider.enabled = false;
			}

		} else {
			gameObject.SetActive(true);

			if (meshes != null) {
				for (int i = 0; i < meshes.Length; i++) {
					if (has) {
						// The black pass replaces the material array first, then the base
						// materials and colors are put back.
						ChangeMeshColorToBlack(i);
						ChangeMeshColorToBase(i);
					} else if (selected) {
						ChangeMeshColorToBlackOutline(i);
					} else {
						ChangeMeshColorToBlack(i);
					}
				}
			}
		}
	}

	private void ChangeMeshColorToBase(int index) {

		var mesh = meshes[index];
		var clrs = baseColors[index];
		var mts = baseMaterials[index];

		int len = meshes[index].sharedMaterials.Length;

		int n = mesh.sharedMaterials.Length;
		var newMaterials = new Material[n];
		for (int i = 0; i < n; i++) {
			newMaterials [i] = mts[i];
		}
		mesh.materials = newMaterials;


		for (int i = 0; i < len; i++) {
			var color = clrs[i];
			if (meshes[index].materials[i].HasProperty("_Color")) {
				meshes[index].materials[i].color = color;
			}
		}

		if (particles != null) {
			particles.gameObject.SetActive(true);
		}
		if (lighting != null) {
			lighting.gameObject.SetActive(true);
		}
	}

	private void ChangeMeshColorToBlack(int index) {
		var mesh = meshes[index];

		int len = mesh.sharedMaterials.Length;
		var newMaterials = new Material[len];
		for (int i = 0; i < len; i++) {
			newMaterials [i] = roomController.materialBlack;
		}
		mesh.materials = newMaterials;
	}

	private void ChangeMeshColorToBlackOutline(int index) {
		var mesh = meshes[index];

		int len = mesh.sharedMaterials.Length;
		var newMaterials = new Material[len];
		for (int i = 0; i < len; i++) {
			newMaterials [i] = roomController.materialOutline;
		}
		mesh.materials = newMaterials;
	}

	public void HidePriceTag() {
		// Only clears the flag. The materials change on the next Refresh.
		selected = false;
	}
}
