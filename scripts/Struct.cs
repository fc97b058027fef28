/*
 * Shared interfaces, enums and small data structs in the global namespace, used across the VR app.
 * Several interfaces declare a gameObject property, so a MonoBehaviour implementing them satisfies
 * it with its inherited member and callers can reach the scene object through the interface.
 * Structs here only carry data and have no behaviour of their own. IExportToDEItem and its ToItem
 * are marked obsolete.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Valve.VR;
using VS;
using VS.Interaction;


public interface IContextualMenu
{
    GameObject GetContextualMenu();
}

[System.Obsolete]
public interface IExportToDEItem
{
    [System.Obsolete]
    Script._3DModelDisplay.RvDEItem ToItem();
    void RemoveFromSessionManager(bool saveSession = true);
}

/// <summary>
/// Declares only gameObject, which any MonoBehaviour already provides.
/// </summary>
public interface IMenu
{
    GameObject gameObject { get; }
}

public interface IModelDataBaseSaveable
{
    string Name { get; set; }
    Script._3DModelDisplay.VsImportItem.VsResourcesFile GetResFile();
    void SetResFile(Script._3DModelDisplay.VsImportItem.VsResourcesFile res);
}

public interface ISlotable
{
    GameObject gameObject { get; }

    bool IsSloted();
    /// <summary>
    /// Takes the object to attach and returns a GameObject, as Detach does.
    /// </summary>
    GameObject Hook(GameObject hookedObject);
    GameObject Detach();

}
public interface IProgressBarBehaviour
{
    GameObject gameObject { get; }
    ContextualMenuBehaviour Menu { get; set; }
    Color TextColor { get; set; }
    float SpeedMultiplier { get; set; }
    float TimeOfDisplay { get; set; }
    bool UseTimeInsteadOfSpeed { get; set; }
}

/// <summary>
/// Elements and groups form a tree: each element names its Parent group and Depth, and each group
/// lists Children that may themselves be groups.
/// </summary>
public interface IVSBrowsingElement
{
    string Name { get; }
    int Depth { get; }
    IVSBrowsingGroup Parent { get; }
}

public interface IVSBrowsingGroup : IVSBrowsingElement
{
    List<IVSBrowsingElement> Children { get;}
}

/// <summary>
/// Serializable so Unity stores the action label together with the UnityEvent wired to it.
/// </summary>
[System.Serializable]
public struct ContextMenuButton

{
    [SerializeField]
    public string actionName;
    [SerializeField]
    public UnityEngine.UI.Button.ButtonClickedEvent actionEvent;
}
public enum MeshType
{
    Cube,
    Plane,
    Quad
}

/// <summary>
/// Holds raw bytes next to a Texture2D; nothing in this struct keeps the two in step.
/// </summary>
public struct PovTexture
{
    public byte[] data;
    public Texture2D texture;
}

public interface IJediable
{

    public GameObject gameObject { get; }

    /// <summary>
    /// Hover begin, update and end each receive the VSHand involved.
    /// </summary>
    public void OnForceHoverBegin(VSHand hand);

    public void ForceHoverUpdate(VSHand hand);

    /// <summary>
    /// Self hover end force exterminate
    /// </summary>
    public void OnForceHoverEnd(VSHand hand);

    public bool IsJediable();
    public bool IsDestroyed();
}
/// <summary>
/// None is zero and so the default.
/// </summary>
public enum ParticuleType
{
    None, Alpha, Beta, Gamma
}

/// <summary>
/// None is last, value 3, so default(CrossSectionMode) is Translation, not None.
/// </summary>
public enum CrossSectionMode
{
    Translation,
    Rotation,
    Free,
    None
}



/// <summary>
/// Pointer hit data: input source, flags, distance, target Transform, world hit point and texture
/// coordinate.
/// </summary>
public struct PointerEventArgs
{
    public SteamVR_Input_Sources fromInputSource;
    public uint flags;
    public float distance;
    public Transform target;
    public Vector3 hitPoint;
    public Vector2 hitTexCoord;
}

public delegate void PointerEventHandler(object sender, PointerEventArgs e);

/// <summary>
/// No access modifier, so this enum is internal to the assembly.
/// </summary>
enum OverlayPrefab
{
    Notification,
    AudioHudSingle,
    AudioHudMenu,
    AudioHudSingleOverlay,
    NotificationOverlay,
    TutorialCommand
}

/// <summary>
/// Hovered, selected and dragged objects are read separately, and OnDrag receives a Vector3.
/// </summary>
internal interface IPilotable
{
    void OnSelection();

    GameObject GetHoveredGameObject();
    GameObject GetSelectedGameObject();

    GameObject GetDraggedGameObject();

    void SetPilotageHandManager(MonoBehaviour instance);

    void OnDrag(Vector3 dragInfo);
}

/// <summary>
/// Interface used to select all the type of Object that can be raycasted with raycastingSelectorController
/// </summary>

public interface IRaycastable
{
    void OnRaycastHoverBegin(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
    void OnRaycastHoverClick(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);
    void OnRaycastHoverUpdate(Script.Interaction.SelectionSystem.Raycast.HandRaycastForUI.RaycastStruct rayStr);

    /// <summary>
    /// Unlike the other three callbacks, hover end gets no RaycastStruct.
    /// </summary>
    void OnRaycastHoverEnd();
}

public interface ISelectionnable
{
    GameObject gameObject { get; }

    /// <summary>
    /// Receives the input source and the old and new SelectionInfo states, and returns a bool.
    /// </summary>
    bool ChangeState(SteamVR_Input_Sources source, VS.Interaction.SelectionSystem.SelectionInfo.State oldState, VS.Interaction.SelectionSystem.SelectionInfo.State newState);
}

public enum LayoutGroup
{
    None,
    Vertical,
    Horizontal,
    Grid
}

/// <summary>
/// Each input callback is told which VSHand triggered it.
/// </summary>
public interface ITool
{
    void OnActivate(VSHand hand);
    void OnGrip(VSHand hand);
}

public enum GroupVariableTypes
{
    Bool, Float, Identify
}

public enum QuestionGroupVariableTypes
{
    Opened, Closed
}

/// <summary>
/// Textured is zero and so the default.
/// </summary>
public enum POVRepresentationType { Textured, Close, Far, Hidden, Sphere }
