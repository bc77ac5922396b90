/*
 * Shows a purchasable prize in a room and handles tapping it. Start records each child renderer's
 * materials and colours, and Refresh then sets the object active or inactive from inventory
 * ownership. In buy mode the object stays visible and is drawn as a black silhouette, an outline
 * when selected, or its recorded materials once owned. A tap passes gesture and UI checks, then
 * moves the camera, fills the room controller's price tag and marks this object selected, with
 * Unselect reversing the selection.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using TouchScript.Gestures.TransformGestures;
public class RoomPrizeObject : MonoBehaviour
{
    [HideInInspector] public RoomController roomController;

    [Header("Properties")]
    public PrizeData prizeData;
    public RoomObject needObject;
    /// <summary>
    /// Copied from the inventory's installed state on every Refresh, and read by other objects
    /// through needObject.has.
    /// </summary>
    [HideInInspector] public bool has;
    bool installed;
    /// <summary>
    /// When set, Refresh keeps the object active even if unowned so it can be shown as a
    /// silhouette.
    /// </summary>
    [HideInInspector] public bool buyMode;

    MeshRenderer[] meshes;
    List<Material>[] baseMaterials;
    List<Color>[] baseColors;

    ScreenTransformGesture[] gestures;
    bool selected;
    public bool ignoreUI = false;

    public float zoomFOV = 0.8f;

    void Start()
    {
        // Runs before meshes is filled, so this first Refresh only sets active state and skips
        // recolouring.
        Refresh();

        meshes = GetComponentsInChildren<MeshRenderer>(true);

        baseColors = new List<Color>[meshes.Length];
        baseMaterials = new List<Material>[meshes.Length];
        for (int i = 0; i < baseColors.Length; i++)
        {
            baseColors[i] = new List<Color>();
            baseMaterials[i] = new List<Material>();
            // Renderer.materials returns per-renderer instances, so the colours captured here are
            // this object's own, taken before any swap.
            var materialsCount = meshes[i].materials.Length;
            for (int m = 0; m < materialsCount; m++)
            {
                if (meshes[i].materials[m].HasProperty("_Color"))
                {
                    baseColors[i].Add(meshes[i].materials[m].color);
                }
                else
                {
                    // A white placeholder keeps each colour list aligned slot for slot with its
                    // material list.
                    baseColors[i].Add(Color.white);
                }
                baseMaterials[i].Add(meshes[i].materials[m]);
            }
        }
    }

    public void RefreshOLD()
    {
        installed = has = InventoryStorage.Instance.IsPrizeInstalled(prizeData.id);

        gameObject.SetActive(installed);
    }

    public void Refresh()
    {
        installed = has = InventoryStorage.Instance.IsPrizeInstalled(prizeData.id);

        if(!buyMode)
        {
            gameObject.SetActive(installed);
        }
        else
        {
            gameObject.SetActive(true);

            if (meshes != null)
            {
                for (int i = 0; i < meshes.Length; i++)
                {
                    // Owned objects end on their recorded materials and colours; unowned ones get
                    // the outline when selected and plain black otherwise.
                    if (has)
                    {
                        ChangeMeshColorToBlack(i);
                        ChangeMeshColorToBase(i);
                    }
                    else
                    {
                        if(selected)
                            ChangeMeshColorToBlackOutline(i);
                        else
                            ChangeMeshColorToBlack(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when there is no prerequisite object or the prerequisite is already owned.
    /// </summary>
    public bool IsCanInstall()
    {
        if (needObject == null) return true;
        if (needObject.has) return true;
        return false;
    }

    public void MoveCameraToNeedObject(TweenCallback onComplete = null)
    {
        roomController.ChangeMode(true);

        // An unowned prerequisite is focused through its own tap handler, with ignoreUI set and
        // the gesture check bypassed so the call is not rejected.
        if (needObject != null && !needObject.has)
        {
            needObject.ignoreUI = true;
            needObject.OnMouseUp(true, onComplete);
        }
        else
        {
            float zoom = 0.8f;
            // Otherwise the camera targets this object, using the prerequisite's zoom when one
            // exists and 0.8 when none does.
            if(needObject != null) zoom = needObject.zoomFOV;
            roomController.cameraController.MoveToGameObject(transform, zoom, onComplete, true);
        }
    }

    void ChangeMeshColorToBase(int index)
    {
        var mesh = meshes[index];
        var colors = baseColors[index];
        var materials = baseMaterials[index];

        var materialsCount = meshes[index].sharedMaterials.Length;
        var meshMaterialsCount = mesh.sharedMaterials.Length;

        var base_materials = new Material[meshMaterialsCount];
        for (int m = 0; m < meshMaterialsCount; m++)
        {
            // Slot m gets the material recorded at Start, so the recorded list must be at least as
            // long as the renderer's current slot count.
            base_materials[m] = materials[m];
        }
        mesh.materials = base_materials;
        
        for (int m = 0; m < materialsCount; m++)
        {
            var color = colors[m];
            // Colours are reapplied after the array assignment so any tint changed since Start is
            // restored.
            if(meshes[index].materials[m].HasProperty("_Color"))  meshes[index].materials[m].color = color;
        }
    }

    void ChangeMeshColorToBlack(int index)
    {
        var mesh = meshes[index];
        var meshMaterialsCount = mesh.sharedMaterials.Length;
        var base_materials = new Material[meshMaterialsCount];
        for (int m = 0; m < meshMaterialsCount; m++)
        {
            // Every slot receives the same black material from the room controller.
            base_materials[m] = roomController.materialBlack;
        }
        mesh.materials = base_materials;
    }

    void ChangeMeshColorToBlackOutline(int index)
    {
        var mesh = meshes[index];
        var meshMaterialsCount = mesh.sharedMaterials.Length;
        var base_materials = new Material[meshMaterialsCount];
        for (int m = 0; m < meshMaterialsCount; m++)
        {
            base_materials[m] = roomController.materialOutline;
        }
        mesh.materials = base_materials;
    }

    bool IsGestureChanged()
    {
        if (gestures == null)
        {
            // Fetched once from the camera controller and cached for later taps.
            gestures = roomController.cameraController.GetComponents<ScreenTransformGesture>();
        }

        if (gestures != null)
        {
            // A drag or pinch still in the Changed state means this release ends a camera gesture
            // rather than a tap.
            if (gestures[0].State == ScreenTransformGesture.GestureState.Changed)
            {
                return true;
            }

            if (gestures[1].State == ScreenTransformGesture.GestureState.Changed)
            {
                return true;
            }
        }
        return false;
    }

/// <summary>
/// Parameterless form for Unity's mouse-release message; it applies both the gesture and UI checks.
/// </summary>
public void OnMouseUp(){
    OnMouseUp(false,null);
}

    public void OnMouseUp(bool ignoreGestureChanged,TweenCallback onComplete = null)
    {
        if (selected) { 
            return; 
        }
        if(!ignoreGestureChanged)
        if (IsGestureChanged())
        {
            return;
        }
        
        if (!ignoreUI)
        {
            if (roomController.cameraController.IsPointerOverUIObject())
            {
                return;
            }
        }
        else
        {
            // ignoreUI is one-shot: it skips a single UI check and then resets.
            ignoreUI = false;
        }

        roomController.priceTag.Hide();

        roomController.ClearSelection();

        roomController.priceTag.inited = false;
        roomController.priceTag.onBuy = null;

        // Owned objects stop after the shared tag and selection are cleared, so the camera does
        // not move and onComplete is not called.
        if (has) return;

        roomController.cameraController.MoveToGameObject(transform, zoomFOV, onComplete, false);

        bool v = !selected;

        if (v)
        {
            if (roomController != null)
            {
                roomController.HideAllPriceTags();
            }
            roomController.priceTag.Init(prizeData.description, prizeData.itemName);

            roomController.priceTag.inited = true;
        }
        selected = v;

        if (selected)
        {
            roomController.ChangeSelectedRoomPrizeObject(this);
        }

        Refresh();
    }

    public void Unselect()
    {
        // Redrawing after clearing the flag returns an unowned buy-mode object from outline to
        // plain black.
        selected = false;
        Refresh();
    }
}
