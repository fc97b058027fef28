/*
 * Drives a measuring tool that builds polylines (VSLine) from picked 3D points in desktop and VR
 * modes. Each frame, Update lets DesktopUpdate pick a position: a mouse raycast in Telemeter mode,
 * or a point a fixed distance along the mouse ray in TapeMeasure mode. VR picks arrive through
 * ReceiveMeasure. Update then redraws a ghost point at that position, bent by the axis constraints
 * in m_constraints, and a click goes through ActionAfterAClick to add, modify or delete points
 * according to m_interactionMode. Clicking an existing point or line opens a submenu, and
 * FinishMeasurement closes the current line and hands it to the 3D manager for saving. The fields
 * m_pickedResult, m_ghostpoint, m_line and m_selectedPointBh are shared by all these paths.
 * ModifyPoint puts the ghost in a point's slot, and only ModificationModeAction or
 * FinishMeasurement puts the point back.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Script;
using Script.Tools.Measures;
using Script._RV;
using Script.General.Managers;
using Script.Interaction;
using Script.Interaction.Tools;
using Script.IHM;
using Script.IHM.Desktop.Toolbar;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using Script.Serialization.Objects;
using Script.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VS;
using VS.Interaction;
using VS.Util;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;

/// <summary>
/// Start reads and writes m_measureDropdown and m_lineStyleDropdown without a null check, so both
/// must be assigned on every instance of this component.
/// </summary>
public class MeasureCreationBehaviour : MonoBehaviour
{
    #region SERIALIZABLE ATTRIBUTES

    /// Used to set default value into the next MeasureTool created when in desktop_mode

    [SerializeField]
    private TMP_Dropdown m_measureDropdown;

    /// <summary>
    /// Read by ToggleLineStyle, where index 0 gives Simple and index 1 gives Multiple.
    /// </summary>
    [SerializeField]
    private TMP_Dropdown m_lineStyleDropdown;

    /// <summary>
    /// Picks the picking method in DesktopUpdate and the readout in both display methods;
    /// AngleMeasure has no branch in either.
    /// </summary>
    public MeasureMode m_measureMode;

    /// <summary>
    /// With Simple, CreateOrUpdatePoint finishes the line as soon as it holds two points; with
    /// Multiple, points keep being added until FinishMeasurement is called.
    /// </summary>
    public LineStyle m_lineStyle;

    /// <summary>
    /// In TapeMeasure mode the picked point lies this far along the normalized mouse ray; with a
    /// camera at (0,1.6,0) looking along +z and the default 0.25, the point is (0,1.6,0.25).
    /// </summary>
    public float m_distanceFromHead = 0.25f;
    
    /// the actual last raycast hovered collider

    private Collider m_lastDesktopHoveredCollider;

    /// Used to set heng the actual tape measure is hovering a measurePoint in desktop mode (the PickingSphere repreentation)

    [SerializeField]
    private PickingSphereBehaviour m_desktopTapePickSphereBehaviour;

    /// Used to access the desktop toolbar to allow the button reset case and open case

    [SerializeField]
    public DesktopToolBar m_desktopToolbar;

    ///used to get components of td input manager and avoid static calls

    [SerializeField]
    private InputManager m_inputManager;

    /// script that manges the buttons and the display of the measure interaction options

    [SerializeField]
    private InteractionOptionsMeter m_interactionOptions;

    /// the script which define the tool region if the measure tool isn't in the MeasureList


    [SerializeField]
    private SerializableObjectBehaviour m_serializable;

    /// used to display the captured measure value.

    [SerializeField]
    private ScreenPickingDisplay m_screenDisplayer;

    /// used to display the captured measure value in desktop mode because we need to use localization text and not TextMesh

    [SerializeField]
    private TextMeshProUGUI m_desktopScreenDisplayer;

    /// if desktop mode the two "default" toggles name to let us modify constraints

    [SerializeField]
    private Toggle m_toggleX;

    [SerializeField]
    private Toggle m_toggleY;

    [SerializeField]
    private Toggle m_toggleZ;

    #endregion

    #region PARAMETERS

    /// used to get reference of some serialize attributes
    private GlobalManager m_globalParameters;

    /// the script which define the tool region if the measure tool is in the MeasureList
    private ToolBehaviour m_toolBehaviour;

    /// the instance of the menu
    [SerializeField]
    private GameObject m_selectedLineMenuInstance;

    /// the ref of component that set activated or deactivated this measureBehaviour
    [SerializeField]
    [CanBeNull]
    private ActivateOnLook m_activateOnLookMenu;

    /// the collider of the line when hovering or clicking
    private LineCollider m_selectedLineCollider;

    /// before opening the line menu we pick a point to check or modify it
    [SerializeField]
    private VSPointBehaviour m_selectedPointBeforeDrawingGhost;

    /// the selection menu prefab to instance and populate
    [SerializeField]
    private GameObject m_selectedLineMenuPrefab;

    /// the anchor of the menu
    [SerializeField]
    private Transform m_anchorForSelectionMenu;

    /// Instance of the menu in desktop mode
    public GameObject m_selectedMenuDesktopInstance;

    /// Action implemented to Handle when contraints are added or removed.
    public Action<AXIS> OnConstraintsChange;

    #endregion

    #region INTERACTION MODE ENUM

    /// <summary>
    /// Decides what ActionAfterAClick does with a click; ModifyPoint sets it to Modification, and
    /// DeletePoint, IsMine(VSPoint), ModificationModeAction and FinishMeasurement set it back to
    /// Standard.
    /// </summary>
    [SerializeField]
    private InteractionMode m_interactionMode = InteractionMode.Standard;

    /// (m_line as VSLine?) the actual line drawed
    private VSLine m_line;

    /// the result of the picking (which define where the line is drawed)
    private (Vector3?, Vector3?, Collider) m_pickedResult;

    /// take the value of the next point as the origin point of our next point from "m_line.m_nextIndex"
    private VSPoint m_ghostpoint;

    /// is the movement of my hand have to be read
    private bool isDrawing = false;

    #endregion

    #region CONSTRAINTS

    /// <summary>
    /// Bit flags, so several axes combine with |; X|Y is 3.
    /// </summary>
    [Flags]
    public enum AXIS
    {
        /// <summary>
        /// Default has no bits, so SetConstraints(false, AXIS.Default) computes m_constraints &amp;
        /// ~0 and leaves every bit as it was; only the per-axis calls clear X, Y or Z.
        /// </summary>
        Default = 0,
        X = 1,
        Y = 2,
        Z = 4
    }

    /// <summary>
    /// Axes applied by CalculatePointCoordinates; checkConstraintsAuthorization refuses to add a
    /// third axis when two are already set, so at most two bits end up set through SetConstraints.
    /// </summary>
    [SerializeField]
    private AXIS m_constraints;

    /// variable that enable the X constraint if true


    private bool _XConstraintDebug = false;

    /// variable that enable the Y constraint if true
    private bool _YConstraintDebug = false;

    /// variable that enable the Z constraint if true
    private bool _ZConstraintDebug = false;

    /// used to save the last XconstraintValue
    private bool m_xConstraintDebugOLD = false;

    /// used to save the last YconstraintValue
    private bool m_yConstraintDebugOLD = false;

    /// used to save the last ZconstraintValue
    private bool m_zConstraintDebugOLD = false;


    #endregion

    #region DESKTOP_INTERACTIONS

    #region Dropdowns

    /// this variable is read when creation a measureTool of desktop mode
    private static MeasureMode s_lastMeasureModeSelected = MeasureMode.Telemeter;

    /// this variable is read when creation a measureTool of desktop mode
    private static LineStyle s_lastLineStyleSelected = LineStyle.Simple;

    /// Called when the measure mode is changed in the dropdown (XR only)
    public void ToggleMeasureMode()
    {
        // Without the dropdown there is no index to map, so the current mode is kept and only an
        // error is logged.
        if (!m_measureDropdown)
        {
            Debug.LogError("Reference Error");
            return;
        }

        // Dropdown index 0 maps to TapeMeasure, 1 to Telemeter and 2 to AngleMeasure, the same
        // numbers as the MeasureMode values, which is what lets Start cast the stored mode
        // straight to an index; any other index leaves m_measureMode unchanged.
        switch (m_measureDropdown.value)
        {
            case 1:
                m_measureMode = MeasureMode.Telemeter;
                break;
            case 0:
                m_measureMode = MeasureMode.TapeMeasure;
                break;
            case 2:
                m_measureMode = MeasureMode.AngleMeasure;
                break;
        }

        // Stores the choice in the static field so that the next instance starts with it in Start.
        SetLastMeasureModeSelected();
    }

    /// Called when the line style is changed in the dropdown (XR only)
    public void ToggleLineStyle()
    {
        if (!m_lineStyleDropdown)
        {
            Debug.LogError("Reference Error");
            return;
        }

        // Index 0 gives Simple and 1 gives Multiple, matching the LineStyle values; other indices
        // keep the current style.
        switch (m_lineStyleDropdown.value)
        {
            case 0:
                m_lineStyle = LineStyle.Simple;
                break;
            case 1:
                m_lineStyle = LineStyle.Multiple;
                break;
        }

        SetLastLineStyleSelected();
    }

    /// <summary>
    /// The static field is shared by every instance of this class, so the last instance to call
    /// this decides the starting mode of the next one.
    /// </summary>
    public void SetLastMeasureModeSelected()
    {
        s_lastMeasureModeSelected = m_measureMode;
    }

    /// Used to sqve the linestyle selected for the next time you creat a MeasureTool
    public void SetLastLineStyleSelected()
    {
        s_lastLineStyleSelected = m_lineStyle;
    }

    #endregion

    #region City Hall

    /// <summary>
    /// Lets outside code switch between Standard, Modification and Delation click handling.
    /// </summary>
    public void SetInteractionMode(InteractionMode interactionMode)
    {
        m_interactionMode = interactionMode;
    }

    #endregion

    #region Constraints

    /// Called whent the user select an axis of measurement (UI, XR, any input device)
    public static void SetConstraints(bool isActive, AXIS axis, Hand hand)
    {
        // Only the object currently held by the hand is affected; a hand holding nothing, or
        // holding an object without this component, changes no constraint.
        GameObject attachedObject = hand.currentAttachedObject;
        if (!attachedObject) return;
        MeasureCreationBehaviour measureTool = attachedObject.GetComponent<MeasureCreationBehaviour>();
        measureTool?.SetConstraints(isActive, axis);
    }

    /// <summary>
    /// Forwards to the instance method with no null check on measureTool.
    /// </summary>
    public static void SetConstraints(bool isActive, AXIS axis, MeasureCreationBehaviour measureTool)
    {
        measureTool.SetConstraints(isActive, axis);
    }

    /// <summary>
    /// Shared entry point for every constraint change: the per-axis toggles, the debug properties,
    /// Reset and FinishMeasurement all end up here.
    /// </summary>
    public void SetConstraints(bool isActive, AXIS axis)
    {
        // A refused axis is also switched off on its desktop toggle, so the UI does not show an
        // axis that was not applied.
        if (!checkConstraintsAuthorization(isActive, axis))
        {
            ManageTogglesDesktop(axis, false);
            return;
        }

        // With X|Y set and isActive true for Z the check above has already refused it; turning on
        // X again is an OR with a bit already set and changes nothing.
        if (isActive)
        {
            m_constraints |= axis;
            ManageTogglesDesktop(axis, true);
        }
        else
        {
            // Clearing uses AND with the complement, so clearing X from X|Z leaves Z.
            m_constraints &= ~axis;
            ManageTogglesDesktop(axis, false);
        }

        // Called after every accepted change so that the third axis button is locked or unlocked
        // to match the new combination.
        LockedConstraintsManaging();
        // Subscribers get the whole flag set after the change, not just the axis that was toggled.
        OnConstraintsChange?.Invoke(m_constraints);
    }

    /// <summary>
    /// Only a single-axis value matches one of the tests below; Default or a combined value touches
    /// no toggle.
    /// </summary>
    private void ManageTogglesDesktop(AXIS axis, bool value)
    {
        // In VR the axis toggles are not used, and they may not be assigned there.
        if (InputManager.IsVRMode())
        {
            return;
        }

        // SetIsOnWithoutNotify changes the toggle without raising its onValueChanged event, so
        // updating the UI here cannot call SetConstraintX again.
        if (axis == AXIS.X)
        {
            m_toggleX.SetIsOnWithoutNotify(value);
        }

        if (axis == AXIS.Y)
        {
            m_toggleY.SetIsOnWithoutNotify(value);
        }

        if (axis == AXIS.Z)
        {
            m_toggleZ.SetIsOnWithoutNotify(value);
        }
    }

    public void SetInactive()
    {
    }

    public void OnEnable()
    {
    }

    /// <summary>
    /// Cleanup runs only for a desktop tool that has no ToolBehaviour and that is either not
    /// networked or owned by the local user; for a remote user's networked tool the line, menu and
    /// ghost are left alone.
    /// </summary>
    public void OnDisable()
    {
        // The toolbar cell below is reset in every mode, including VR and tools with a
        // ToolBehaviour.
        if (!InputManager.IsVRMode() && (!m_toolBehaviour))
        {
            // FinishMeasurement is called without validation here, so the constraints and their
            // toggles keep their state.
            if (!m_serializable || m_serializable.IsControlledByUser)
            {
                FinishMeasurement();
                if (m_selectedMenuDesktopInstance)
                {
                    // The desktop submenu is closed through its own ClickDestroy and the reference
                    // is dropped, so a later OnDisable does not try to close it again.
                    m_selectedMenuDesktopInstance.GetComponent<SelectionSubMenuBehaviour>().ClickDestroy();
                    m_selectedMenuDesktopInstance = null;
                }

                m_ghostpoint?.Destroy();
                m_ghostpoint = null;
            }
        }

        // Disabling the tool also resets the toolbar cell named "Mesureur", but only while the
        // toolbar object itself is active.
        DesktopToolBar tb = VSPlayer.Instance.GetDesktopToolbar();
        if (!tb)
        {
            Debug.LogError("Couldn't find toolbar behavior");
            return;
        }

        if (tb.gameObject.activeSelf) tb.SetDesktopCellInactive("Mesureur");
    }

    /// <summary>
    /// Flips the X axis: if X is set it is cleared, otherwise it is requested, and the request can
    /// still be refused by checkConstraintsAuthorization.
    /// </summary>
    public void SetConstraintX()
    {
        // Masks out X before comparing, so other set axes do not affect the test.
        bool hasThisConstraint = (m_constraints & AXIS.X) == AXIS.X;
        SetConstraints(!hasThisConstraint, AXIS.X);
    }

    public void SetConstraintY()
    {
        bool hasThisConstraint = (m_constraints & AXIS.Y) == AXIS.Y;
        SetConstraints(!hasThisConstraint, AXIS.Y);
    }

    public void SetConstraintZ()
    {
        bool hasThisConstraint = (m_constraints & AXIS.Z) == AXIS.Z;
        SetConstraints(!hasThisConstraint, AXIS.Z);
    }

    /// disable the possibility to use two contraints at the same time, force you to use 0 or 1 constraint
    public void LockedConstraintsManaging()
    {
        // Works out which axis buttons stay usable: when two axes are on, the button of the third
        // is locked, and with zero or one axis all three stay unlocked.
        bool contX = InteractionOptionsMeter.HasConstraint(AXIS.X, m_constraints);
        bool contY = InteractionOptionsMeter.HasConstraint(AXIS.Y, m_constraints);
        bool contZ = InteractionOptionsMeter.HasConstraint(AXIS.Z, m_constraints);

        bool activateX = true;
        bool activateY = true;
        bool activateZ = true;

        // Only one of these branches can match, because SetConstraints never lets all three bits
        // be set together.
        if (contX && contY)
        {
            activateZ = false;
        }
        else if (contX && contZ)
        {
            activateY = false;
        }
        else if (contY && contZ)
        {
            activateX = false;
        }

        // Without an options panel the lock state is computed but shown nowhere.
        if (m_interactionOptions != null)
        {
            m_interactionOptions.unLockedButton(AXIS.X, activateX);
            m_interactionOptions.unLockedButton(AXIS.Y, activateY);
            m_interactionOptions.unLockedButton(AXIS.Z, activateZ);
        }
    }

    /// used for the radio button constraint of the desktop mode) to prevent the activation of two constraints at the same time for the same tool
    public bool checkConstraintsAuthorization(bool value, AXIS axis)
    {
        // Refuses only the third axis when the other two are already set; with X and Y on, asking
        // for Z returns false, while asking for X (on or off) returns true.
        bool contX = ((m_constraints & AXIS.X) == AXIS.X);
        bool contY = ((m_constraints & AXIS.Y) == AXIS.Y);
        bool contZ = ((m_constraints & AXIS.Z) == AXIS.Z);

        // A refusal depends only on the axis and the current flags, not on value, so turning the
        // third axis off is also refused; the notification below is only shown when turning it on.
        bool authorize =
            !(contX && contY && axis == AXIS.Z || contX && contZ && axis == AXIS.Y || contY && contZ && axis == AXIS.X);

        // The notification text names the axis through the enum's ToString, for example "X".
        if (!authorize && value)
        {
            NotificationManager.Get()
                .CreateNotification("La contrainte " + axis + " ne peut pas être activée.");
        }

        return authorize;
    }

    /// debug function to toggle Xconstraint with boolean (used in editor UI)
    private bool XConstraintDebug
    {
        // The backing bool only mirrors the last value written through this property; it is not
        // read back from m_constraints, so it can disagree with a change made through
        // SetConstraintX.
        get => _XConstraintDebug;
        set
        {
            // The field is stored before SetConstraints runs, so a refused request still leaves
            // the debug bool true.
            _XConstraintDebug = value;
            // Each assignment goes through SetConstraints, so setting the property to false is
            // what actually clears the X bit in Reset and FinishMeasurement.
            SetConstraints(_XConstraintDebug, AXIS.X);
        }
    }

    /// debug function to toggle Yconstraint with boolean (used in editor UI)
    private bool YConstraintDebug
    {
        get => _YConstraintDebug;
        set
        {
            _YConstraintDebug = value;
            SetConstraints(_YConstraintDebug, AXIS.Y);
        }
    }

    /// debug function to toggle Zconstraint with boolean (used in editor UI)
    private bool ZConstraintDebug
    {
        get => _ZConstraintDebug;
        set
        {
            _ZConstraintDebug = value;
            SetConstraints(_ZConstraintDebug, AXIS.Z);
        }
    }

    #endregion

    #endregion

    #region INITIALISATIONS

    /// <summary>
    /// Caches singletons in Awake so that later methods can test m_globalParameters and the toolbar
    /// with a plain bool check.
    /// </summary>
    void Awake()
    {
        // UpdateSavedLine and RemoveLineFromSavings return early when this is null, so lines are
        // not saved without a GlobalManager.
        m_globalParameters = GlobalManager.Instance;

        if (!m_inputManager)
        {
            m_inputManager = InputManager.Instance;
        }

        if (!m_desktopToolbar)
        {
            m_desktopToolbar = VSPlayer.Instance.GetDesktopToolbar();
        }

        // A ToolBehaviour on the same object switches off the desktop picking in DesktopUpdate and
        // the cleanup in OnDisable.
        if (!m_toolBehaviour)
        {
            m_toolBehaviour = GetComponent<ToolBehaviour>();
        }

        if (!m_inputManager)
        {
            Debug.LogError("No inputManager has been found");
        }
    }

    /// <summary>
    /// Called when a SteamVR hand picks up the tool; the listeners are bound to that hand's type,
    /// so only its buttons cancel or place points.
    /// </summary>
    public void OnAttachedToHand(Hand hand)
    {
        // Cancel ends the line in progress, and Action1 places a point through
        // CreatePointListener.
        m_inputManager.Cancel.AddOnStateDownListener(CancelMeasurementListener, hand.handType);
        m_inputManager.Action1.AddOnStateDownListener(CreatePointListener, hand.handType);
        // Update runs its picking and ghost drawing whenever this is true, whatever the mode and
        // ownership.
        m_isAttached = true;
    }

    /// <summary>
    /// Removes exactly the listeners added in OnAttachedToHand, using the same hand type.
    /// </summary>
    public void OnDetachedFromHand(Hand hand)
    {
        m_inputManager.Cancel.RemoveOnStateDownListener(CancelMeasurementListener, hand.handType);
        m_inputManager.Action1.RemoveOnStateDownListener(CreatePointListener, hand.handType);
        m_isAttached = false;

        // If a selection submenu is open the line in progress is kept, so the menu actions can
        // still use it after the tool is released.
        if (!m_selectedLineMenuInstance)
        {
            FinishMeasurement();
        }
    }

    #endregion

    #region UPDATE

    /// <summary>
    /// Declared async void and called from Update without await, so Update goes on as soon as this
    /// method reaches a picking call that has not finished yet; Update may then read a pick from an
    /// earlier frame.
    /// </summary>
    private async void DesktopUpdate()
    {
        // Skips all picking for a networked tool that belongs to another user.
        if (!m_desktopToolbar || (m_serializable && !m_serializable.IsControlledByUser))
        {
            return;
        }

        // Desktop picking is only for tools without a ToolBehaviour; in VR the pick comes from
        // ReceiveMeasure instead.
        if (!VSPlayer.Instance.IsVRMode() && !m_toolBehaviour)
        {
            // The mouse is over a UI element or the toolbar, so clicks and key presses are not
            // taken as measuring input.
            if (EventSystem.current.IsPointerOverGameObject()) return;

            if (m_desktopToolbar && m_desktopToolbar.IsHovering) return;

            Vector3? result = null;

            Ray averageRay;

            // Builds a ray from the desktop camera through the mouse position; its origin is taken
            // as the start point and its direction drives both picking modes.
            averageRay = VSPlayer.Instance.GetCurrentDesktopCamera().ScreenPointToRay(InputManager.Instance.MousePosition);

            Vector3 startPos = averageRay.GetPoint(0);
            Vector3 dir = averageRay.direction;

            (Vector3, Vector3?, Collider) pointMeasured;
            // The chosen mode fixes how a world point is found from the mouse ray.
            switch (m_measureMode)
            {
                case MeasureMode.Telemeter:
                    // Telemeter casts the ray with no distance limit, so the point is wherever the
                    // scene is hit.
                    var measuredPoint = await GetRayPickedPoint(startPos, dir);
                    pointMeasured = (measuredPoint.Item1, measuredPoint.Item2, measuredPoint.Item3);
                    break;
                case MeasureMode.TapeMeasure:
                    // TapeMeasure places a floating point at m_distanceFromHead along the ray,
                    // with no collider, so no hit is needed.
                    Vector3 fromCamVec = dir.normalized * (m_distanceFromHead);
                    pointMeasured = await GetLocalPickedPoint(startPos, fromCamVec);
                    break;
                default:
                    // AngleMeasure, the other value the dropdown can set, picks nothing here.
                    return;
            }

            // An invalid pick does not clear m_pickedResult, so the ghost stays at the last valid
            // position while the mouse points at nothing.
            if (ExtendingVector3.IsValid(pointMeasured.Item1))
            {
                m_pickedResult = (pointMeasured.Item1, pointMeasured.Item2, pointMeasured.Item3);
            }

            // Even when nothing valid was picked this frame, an older pick still allows the
            // display update and click below.
            result = m_pickedResult.Item1;
            if (result != null)
            {
                UpdateDesktopScreenDisplay();

                // Desktop clicks pass false, so in Standard mode they always add a point instead
                // of opening the menus of existing points and lines, and in Delation mode they do
                // nothing.
                if (InputManager.Instance.GetMouseButtonUp(0))
                {
                    ActionAfterAClick(false);
                }
            }

            // Return finishes the line with validation, which also clears the constraints; Escape
            // finishes it without validation.
            bool canFinish = Input.GetKeyUp(KeyCode.Return);
            if (Input.GetKeyUp(KeyCode.Escape) || (canFinish))
            {
                FinishMeasurement(canFinish);
            }
        }
    }

    /// <summary>
    /// Tracks which collider the desktop cursor is over and sends the hover begin and end messages
    /// only when it changes, so one collider gets one begin message however many frames it stays
    /// hovered.
    /// </summary>
    private void DesktopHoveringCollider(Collider col)
    {
        if (col)
        {
            // Moving from collider A to B first ends the hover on A, then begins the hover on B.
            if (m_lastDesktopHoveredCollider != col)
            {
                if (m_lastDesktopHoveredCollider)
                {
                    m_lastDesktopHoveredCollider.gameObject.SendMessage("HoveredEndByPickingSensor",
                        SendMessageOptions.DontRequireReceiver);
                }

                // DontRequireReceiver means objects without a matching method are skipped without
                // an error.
                col.gameObject.SendMessage("HoveredBeginByPickingSensor", SendMessageOptions.DontRequireReceiver);
                m_lastDesktopHoveredCollider = col;
            }
        }
        else if (m_lastDesktopHoveredCollider)
        {
            // A null collider ends the current hover and forgets it, so the next collider gets a
            // fresh begin message.
            m_lastDesktopHoveredCollider.gameObject.SendMessage("HoveredEndByPickingSensor", SendMessageOptions.DontRequireReceiver);
            m_lastDesktopHoveredCollider = null;
        }
    }

    /// <summary>
    /// Picks against every layer the PickingMask allows in All mode, with an infinite distance, and
    /// returns the picking result as it stands.
    /// </summary>
    private static async Task<(Vector3, Vector3, Collider)> GetRayPickedPoint(Vector3 camPos, Vector3 dir)
    {
        PickingMask mask = new PickingMask(PickingMask.PickingMode.All);
        return await Picking.GetPickedPoint(camPos, dir, mask, Mathf.Infinity);
    }

    /// <summary>
    /// Does no raycast: the result is the start position plus the given offset, with no second
    /// position and no collider.
    /// </summary>
    private static async Task<(Vector3, Vector3?, Collider)> GetLocalPickedPoint(Vector3 camPos, 
        Vector3 direction)
    {
        // For example, start (0,1.6,0) plus offset (0,0,0.25) gives (0,1.6,0.25).
        var measuringPoint = camPos + direction;

        return (measuringPoint, null, null);
    }

    #endregion

    #region LISTENER ON DESTROY

    /// is called when the laser tool is deactivated (because of the "MeasureMode not laser" or on creation of another menu)
    private void OnDestroy()
    {
        // Clearing the pick lets nothing else act on a stale position while the object is torn
        // down.
        m_pickedResult.Item1 = null;

        // The ghost has its own representation, which is not a child of this object, so it has to
        // be destroyed explicitly.
        m_ghostpoint?.Destroy();
        m_ghostpoint = null;

        // Also re-enables the ActivateOnLook component and destroys any open submenu.
        CloseLineDestructionMenu();
    }

    #endregion

    #region Start

    /// the first method called
    private void Start()
    {
        // Restores the last mode and style chosen by any instance; the casts work because the enum
        // values equal the dropdown indices.
        m_measureDropdown.value = (int)s_lastMeasureModeSelected;
        m_lineStyleDropdown.value = (int)s_lastLineStyleSelected;
        // Called directly so that m_measureMode and m_lineStyle are read from the dropdowns,
        // whatever events the value assignments above fire.
        ToggleMeasureMode();
        ToggleLineStyle();
    }

    #endregion

    #region UPDATE

    /// 2 picking raycast are in desktop mode (raycast and sphereCast according to the measure mode)
    private async void Update()
    {
        // Runs when the tool is held in VR, or in desktop mode when the tool is not networked or
        // belongs to the local user.
        if (m_isAttached || (!VSPlayer.Instance.IsVRMode() && (!m_serializable || m_serializable.IsControlledByUser)))
        {
            // This takes care of common functionality between every MeasureTool
            DesktopUpdate();


            // With a valid pick the ghost follows it; otherwise, in the else branch, any ghost is
            // removed.
            if (ExtendingVector3.IsValid(m_pickedResult.Item1))
            {
                // The existing ghost is passed as the target, so it is moved instead of recreated
                // each frame; isGhost keeps a new ghost out of m_line.
                m_ghostpoint = CalculatePointCoordinates(m_pickedResult.Item1.Value, m_ghostpoint, true);
                // Draws the ghost point, passing true, each frame it is recomputed.
                m_ghostpoint?.Draw(true);

                if (m_line != null)
                {
                    // The line in progress receives the ghost, presumably so its drawer can show
                    // the preview segment.
                    m_line.CurrentGhost = m_ghostpoint;

                    if (m_ghostpoint != null)
                    {
                        var axisRendererBehaviour = m_line.LineDrawer.m_axisRenderer;
                        if (axisRendererBehaviour)
                        {
                            // The axis helper starts at the last point of the line; when that
                            // point was placed under a constraint, its projected position is used.
                            var previousPoint = m_line.GetLastPoint();

                            // The same choice of position is made in CalculatePointCoordinates, so
                            // the helper and the constraint projection share one origin.
                            Vector3 startPos = previousPoint.ProjectedPosition ?? previousPoint.GetPosition();
                            axisRendererBehaviour.gameObject.transform.position = startPos;

                            axisRendererBehaviour.SetAxeRendererParams(startPos, m_ghostpoint.Position,
                                m_ghostpoint.ProjectedPosition, m_constraints);
                        }
                    }
                }

                // A point under modification is shown as a dotted line from its old position to
                // the ghost.
                var selectedPoint = m_selectedPointBh?.Point;
                if (selectedPoint != null)
                {
                    selectedPoint.GetUsedRepresentation()?.GetComponent<VSDottedLine>()
                        ?.DrawDottedLine(selectedPoint.GetUsedPoint(),
                            m_ghostpoint.GetUsedPoint());
                    // Taken from the point's own parent line, which can differ from m_line, the
                    // line being drawn.
                    var list = selectedPoint.m_parentLine?.GetPoints().ToList();

                    // ModifyPoint has put the ghost in the selected point's slot, so the point
                    // before it is the one the edited segment starts from.
                    var coordPreviousPoint = list.IndexOf(m_ghostpoint) - 1;
                    // Ghost at index 0 gives -1 and a ghost not in the list gives -2, so both
                    // cases are skipped; for example, a ghost at index 3 uses point 2.
                    if (coordPreviousPoint >= 0 && coordPreviousPoint <= list.Count - 1)
                    {
                        var previousPoint = list[coordPreviousPoint];
                        if (previousPoint != null)
                        {
                            var axisRendererBehaviour =
                                m_selectedPointBh.Point.m_parentLine.LineDrawer.m_axisRenderer;
                            axisRendererBehaviour.SetAxeRendererParams(previousPoint.Position,
                                m_ghostpoint.Position,
                                m_ghostpoint.ProjectedPosition, m_constraints);
                            // Shows the axis helpers for the edited segment;
                            // ModificationModeAction and FinishMeasurement hide them again.
                            axisRendererBehaviour.DisplayAxisHelpers();
                        }
                    }
                }
            }
            else if (m_ghostpoint != null)
            {
                // The ghost is destroyed once there is no valid pick, so no stale preview is left
                // behind.
                m_ghostpoint.Destroy();
                m_ghostpoint = null;
            }
        }
    }

    #endregion

    #region INPUTS ACTIONS

    /// called with the callback action type to avoid improper line creation when using grip button (quixk gripping) 
    private void CreatePointListener(SteamVR_Action_Boolean action, SteamVR_Input_Sources source)
    {
        // VR trigger handler: a click only acts once a valid position has been received, so a
        // press before any pick does nothing.
        if (m_pickedResult.Item1 != null && ExtendingVector3.IsValid(m_pickedResult.Item1))
        {
            ActionAfterAClick();
        }
    }

    #endregion

    #region MODE INTERACTIONS

    /// <summary>
    /// VR calls use the default true; desktop clicks pass false.
    /// </summary>
    private void ActionAfterAClick(bool allowModification = true)
    {
        // The mode set by the menus or SetInteractionMode decides what the click does.
        switch (m_interactionMode)
        {
            case InteractionMode.Standard:
                StandardModeAction(allowModification);
                break;
            case InteractionMode.Modification:
                ModificationModeAction();
                break;
            // Deleting by a direct click is only allowed from the VR path; desktop deletion goes
            // through the point menu.
            case InteractionMode.Delation:
                if (allowModification)
                {
                    DelationModeAction();
                }

                break;
            default:
                // Any value outside the three modes is a programming error and throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    /// test if we won't creat a point onto an existing point or line or back on the line we are already created in static mode
    private void StandardModeAction(bool allowInteractionWithExisting = true)
    {
        // The collider picked with the position; it is null in TapeMeasure mode and when the
        // raycast hit nothing.
        Collider col = m_pickedResult.Item3;

        // In Telemeter mode a click that hit nothing places no point, because the position is not
        // on a surface.
        if (!col && m_measureMode == MeasureMode.Telemeter)
        {
            return;
        }

        // Any open submenu is closed before the click is handled, so at most one menu is open.
        CloseLineDestructionMenu();

        // With interaction disabled (desktop) or nothing hit (tape measure), the click simply adds
        // a point at the picked position.
        if (!allowInteractionWithExisting || (!col))
        {
            if (m_pickedResult.Item1 != null)
            {
                CreateOrUpdatePoint(m_pickedResult.Item1.Value, null);
            }

            return;
        }

        VSPointBehaviour vsPointBehaviour = col.gameObject.GetComponent<VSPointBehaviour>();
        if (vsPointBehaviour)
        {
            InteractWithHoveredPoint(vsPointBehaviour, col);
        }
        else
        {
            LineCollider lineCollider = col.gameObject.GetComponent<LineCollider>();
            // A line's menu only opens when no line is being drawn; while drawing, a click on an
            // existing line adds a point on it instead.
            if (lineCollider && m_line == null)
            {
                // Stores the hit position for the menu actions (start a new measure, subdivide); a
                // null pick becomes negativeInfinity, which those actions refuse.
                m_pickedValueWhenLinePicked = m_pickedResult.Item1 ?? Vector3.negativeInfinity;

                InteractWithHoveredLine(lineCollider, col);
            }
            else
            {
                if (m_pickedResult.Item1 != null)
                {
                    CreateOrUpdatePoint(m_pickedResult.Item1.Value, null);
                }
            }
        }
    }

    /// <summary>
    /// Selects a clicked line and opens its menu, after the ownership check.
    /// </summary>
    private void InteractWithHoveredLine(LineCollider lineCollider, Collider pickedCollider)
    {
        // For a networked line owned by another user the refusal is notified and nothing is
        // selected.
        if (!IsMine(lineCollider))
        {
            return;
        }

        // Only one line is selected at a time: the old one gets OnUnselected before the new one
        // gets OnSelected.
        if (m_selectedLineCollider)
        {
            m_selectedLineCollider.gameObject.SendMessage("OnUnselected", SendMessageOptions.DontRequireReceiver);
            m_selectedLineCollider = null;
        }

        m_selectedLineCollider = lineCollider;
        m_selectedLineCollider.gameObject.SendMessage("OnSelected", SendMessageOptions.DontRequireReceiver);
        // The menu's actions work on m_selectedLineCollider and m_pickedValueWhenLinePicked, both
        // set before this call.
        InstantiateLineSubMenu();
    }

    /// <summary>
    /// The point is stored before the ownership check; ModifyPoint() and DeletePoint() later read
    /// it from there.
    /// </summary>
    private void InteractWithHoveredPoint(VSPointBehaviour vsPointBehaviour, Collider collider)
    {
        // This reference is what the point menu's buttons act on, and CloseLineDestructionMenu
        // sends it OnUnselected.
        m_selectedPointBeforeDrawingGhost = vsPointBehaviour;
        VSPoint selectedPoint = m_selectedPointBeforeDrawingGhost?.Point;

        if (!IsMine(selectedPoint))
        {
            return;
        }

        collider.gameObject.SendMessage("OnSelected", SendMessageOptions.DontRequireReceiver);

        // Without a menu prefab the point is only highlighted, and no menu opens.
        if (m_selectedLineMenuPrefab)
        {
            InstantiatePointSubMenu();
        }
    }

    /// position the actual point in place the last modified
    private void ModificationModeAction()
    {
        // Finishes a modification: the picked position becomes the new place of the point whose
        // slot the ghost took in ModifyPoint.
        var selectedPoint = m_selectedPointBh?.Point;

        var list = selectedPoint.m_parentLine?.GetPoints().ToList();

        // The ghost's index is the slot being edited; if the ghost is not in the line, the
        // selected point's own index is used instead.
        int indexGhost = list.IndexOf(m_ghostpoint);

        // IndexOf returns -1 when the item is not in the list.
        if (indexGhost == -1)
        {
            indexGhost = list.IndexOf(selectedPoint);
        }

        // The line's representation is told which index moved and where to, before the points are
        // swapped back.
        if (indexGhost >= 0 && indexGhost < list.Count)
        {
            selectedPoint.m_parentLine?.Representation.SendMessage("OnPointChange",
                new LineDrawer.PointModificationStruct()
                {
                    newPointPosition = m_pickedResult.Item1.Value,
                    oldPointIndex = indexGhost
                }, SendMessageOptions.DontRequireReceiver);
        }            

        // Puts the original point back in the slot the ghost held, the reverse of the swap in
        // ModifyPoint.
        selectedPoint.m_parentLine?.ReplacePoint(m_ghostpoint, selectedPoint, false);

        // Removes only the point's projected representation, since its position is recomputed
        // below.
        selectedPoint.Destroy(VSPoint.PointType.ProjectedPoint);
        // Passing the point as target updates it in place with the new position and any constraint
        // projection; that path also runs Reset, which removes the ghost and clears the
        // constraints.
        CreateOrUpdatePoint(m_pickedResult.Item1.Value, selectedPoint);

        // Saves the edited line again, now with the moved point.
        UpdateSavedLine(selectedPoint.m_parentLine);
        SetCollisionStateOfNeighborLinesForThisPoint(selectedPoint, true);

        // Leaves modification: the point is unselected, collisions with its neighbor lines come
        // back, and Standard mode is restored.
        m_selectedPointBh.gameObject.SendMessage("OnUnselected", SendMessageOptions.DontRequireReceiver);
        // After this, the next click is handled as a normal point creation again.
        m_interactionMode = InteractionMode.Standard;
        m_selectedPointBh.Point.m_parentLine.LineDrawer.m_axisRenderer.HideAxisHelpers();
        m_selectedPointBh = null;
    }

    /// <summary>
    /// Deletes the clicked point when the pick hit a point's collider; any other collider, or no
    /// collider, is ignored.
    /// </summary>
    private void DelationModeAction()
    {
        // A null collider short-circuits through ?. and gives no behaviour.
        VSPointBehaviour vsPointBehaviour = m_pickedResult.Item3?.gameObject.GetComponent<VSPointBehaviour>();
        if (vsPointBehaviour)
        {
            m_selectedPointBh = vsPointBehaviour;
            VSPoint selectedPoint = m_selectedPointBh.Point;
            // IsMine has already cleared the selection and reset the mode when it refuses.
            if (!IsMine(selectedPoint))
            {
                return;
            }

            DeletePoint(m_selectedPointBh?.Point);
        }
    }

    #endregion

    #region IS_MINE CHECKS

    /// <summary>
    /// Ownership check for points: only a networked line that the local user does not control is
    /// refused; a point with no parent line, or a line with no SerializableObjectBehaviour, counts
    /// as the user's own.
    /// </summary>
    private bool IsMine(VSPoint selectedPoint)
    {
        // Ownership belongs to the line's representation object, not to the point.
        var sbo = selectedPoint.m_parentLine?.Representation.GetComponent<SerializableObjectBehaviour>();
        // A refusal also resets the delete button, goes back to Standard mode and drops the
        // selected point, so a refused delete or modify leaves nothing pending.
        if (sbo && sbo.IsControlledByUser == false)
        {
            NotificationManager.Get()
                ?.CreateNotification(
                    "Vous n'avez pas créé cette mesure, vous n'avez donc pas le droit de la modifier");
            m_interactionOptions?.ResetDeleteButton();
            m_interactionMode = InteractionMode.Standard;
            m_selectedPointBh = null;
            return false;
        }
        // Non-networked lines always pass.
        return true;
    }

    /// <summary>
    /// Same ownership rule for a line collider, but a refusal here neither resets the delete button
    /// nor changes the interaction mode.
    /// </summary>
    private bool IsMine(LineCollider line)
    {
        // The line is reached through the collider's parent drawer.
        var sbo = line.ParentLineDrawer.m_line?.Representation.GetComponent<SerializableObjectBehaviour>();
        if (sbo && sbo.IsControlledByUser == false)
        {
            NotificationManager.Get()
                ?.CreateNotification(
                    "Vous n'avez pas créé cette mesure, vous n'avez donc pas le droit de la modifier");
            m_selectedPointBh = null;
            return false;
        }
        return true;
    }

    #endregion
    
    #region PICKING_VALUE_MANAGING

    /// method to show you in the editor the point location in the world, to double-check if the raycast are working correctly
    public void ReceiveMeasure((Vector3?, Vector3?, Collider) pointMeasured)
    {
        // Entry point for picks computed outside this class, such as VR sensors; invalid positions
        // are dropped and the previous pick is kept.
        if (!ExtendingVector3.IsValid(pointMeasured.Item1))
        {
            return;
        }

        // The whole tuple is stored, collider included, so StandardModeAction can tell points and
        // lines apart on the next click.
        m_pickedResult = pointMeasured;


        UpdateScreenDisplay();
    }

    /// update the objet texture3D of the toolscreen to update with the actual measure distance during measure
    private void UpdateScreenDisplay()
    {
        // Refreshes the 3D screen of the VR tool; without a displayer nothing is shown.
        if (!m_screenDisplayer)
        {
            return;
        }

        switch (m_measureMode)
        {
            case MeasureMode.Telemeter:
                // While a line is in progress, the screen shows the length of the pending segment,
                // from the last placed point to the ghost, using the positions actually used
                // (projected when constrained).
                if (m_line != null && m_ghostpoint != null)
                {
                    Vector3 nextPoint = m_ghostpoint.GetUsedPoint();
                    Vector3 lastPoint = m_line.GetLastPoint().GetUsedPoint();

                    float dist = Vector3.Distance(nextPoint, lastPoint);
                    m_screenDisplayer.OnDistanceCapture(dist);
                }
                else
                {
                    // Without a line in progress the picking result itself is passed to the
                    // displayer.
                    m_screenDisplayer.OnMeasureCaptured(m_pickedResult);
                }

                break;
            // TapeMeasure shows nothing until a first point exists, since it has no surface hit to
            // report.
            case MeasureMode.TapeMeasure:
                if (m_line != null && m_ghostpoint != null)
                {
                    Vector3 nextPoint = m_ghostpoint.GetUsedPoint();
                    Vector3 lastPoint = m_line.GetLastPoint().GetUsedPoint();

                    float dist = Vector3.Distance(nextPoint, lastPoint);
                    m_screenDisplayer.OnDistanceCapture(dist);
                }

                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Desktop counterpart of UpdateScreenDisplay that writes text instead of calling the 3D
    /// displayer.
    /// </summary>
    private void UpdateDesktopScreenDisplay()
    {
        if (!m_desktopScreenDisplayer)
        {
            return;
        }

        switch (m_measureMode)
        {
            case MeasureMode.Telemeter:
                if (m_line != null && m_ghostpoint != null)
                {
                    Vector3 nextPoint = m_ghostpoint.GetUsedPoint();
                    Vector3 lastPoint = m_line.GetLastPoint().GetUsedPoint();

                    // The segment length is rounded to 3 decimals with the invariant culture, so
                    // 1.23456 shows as "1.235" in every locale.
                    string dist = (Math.Round(Vector3.Distance(nextPoint, lastPoint), 3))
                        .ToString(CultureInfo.InvariantCulture);
                    m_desktopScreenDisplayer.SetText(dist);
                }
                else
                {
                    // Without a line, the distance from the head transform to the picked point is
                    // rounded to 2 decimals in the current culture, so 2.3456 shows as "2.35", or
                    // "2,35" under a French culture.
                    string panelText = (Math.Round(
                            Vector3.Distance(VSPlayer.Instance.hmdTransform.position, m_pickedResult.Item1.Value),
                            2))
                        .ToString(CultureInfo.CurrentCulture);
                    m_desktopScreenDisplayer.SetText(panelText);
                }

                break;
            case MeasureMode.TapeMeasure:
                if (m_line != null && m_ghostpoint != null)
                {
                    Vector3 nextPoint = m_ghostpoint.GetUsedPoint();
                    Vector3 lastPoint = m_line.GetLastPoint().GetUsedPoint();

                    string dist = (Math.Round(Vector3.Distance(nextPoint, lastPoint), 3))
                        .ToString(CultureInfo.InvariantCulture);
                    m_desktopScreenDisplayer.SetText(dist);
                }

                break;
            default:
                break;
        }
    }

    #endregion

    #region LINE_CREATION

    /// <summary>
    /// Adds a new point to the line in progress when selectedPoint is null, or moves selectedPoint
    /// in place when it is given; a new line is created on demand.
    /// </summary>
    private void CreateOrUpdatePoint(Vector3 position, VSPoint selectedPoint)
    {
        // Stays true unless a new line is created below; it decides whether Reset runs after the
        // point is drawn.
        bool isThereLineCreation = true;
        if (selectedPoint == null)
        {
            // A line whose representation has been destroyed is replaced by a new one instead of
            // being extended.
            if (m_line == null || m_line.Representation == null)
            {
                m_line = CreateLine();
                isThereLineCreation = false;
            }
        }

        // The point's position is projected along the active axes, from the last point of m_line.
        var newPoint = CalculatePointCoordinates(position, selectedPoint);
        if (selectedPoint == null)
        {
            // With exactly one point already in the line, this point is the second one, so the
            // current constraints are recorded on the line at that moment.
            if (m_line.GetNbPoints() == 1)
            {
                m_line.SetConstraintsOnMeasureCreation(m_constraints);
            }

            m_line?.AddPoint(newPoint);
        }

        newPoint.Draw();
        // Reset runs for every point except the first of a newly created line; it removes the
        // ghost and clears the constraints, so each constraint applies to a single segment.
        if (isThereLineCreation)
        {
            Reset();
        }

        // A Simple line ends as soon as it has two points: the first click creates the line and
        // the second one finishes and saves it.
        if (m_lineStyle == LineStyle.Simple)
        {
            if (m_line != null)
            {
                if (m_line.GetNbPoints() >= 2)
                {
                    FinishMeasurement(true);
                }
            }
        }
    }

    /// allow the next first created point to have for precursor a point instead of a ghost
    private VSLine CreateLine()
    {
        // The line prefab comes from the global resources; without them no line is created and
        // null is returned.
        GlobalResources res = GlobalManager.Instance?.GetResources();
        if (!res)
        {
            Debug.LogError("[Critical ERROR] No line prefab has been set.");
            return null;
        }

        // Creates the scene object that the new VSLine wraps as its representation.
        GameObject lineInst = Instantiate(res.linePrefab);

        // Counts one use of the telemeter in the license metrics for every line created, whatever
        // the measure mode.
        LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.TelemeterTool);


        // The line starts with no points; the caller adds them.
        return new VSLine(null, lineInst);
    }

    /// used to destroy the selected point with the alt interaction
    private void DeletePoint(VSPoint selectedPoint)
    {
        // Deletes one point; a line left with fewer than two points is deleted as a whole.
        if (selectedPoint == null) return;
        
        if (selectedPoint.m_parentLine != null)
        {
            // With fewer than 3 points, removing one would leave no segment, so the whole line is
            // removed from the saves and destroyed; with 3 or more, only the point goes and the
            // line is saved again.
            if (selectedPoint.m_parentLine.GetNbPoints() < 3)
            {
                RemoveLineFromSavings(selectedPoint.m_parentLine);
                selectedPoint.m_parentLine.Destroy();
            }
            else
            {
                // Removes the point from the line first, then saves the shorter line.
                selectedPoint.m_parentLine?.RemovePoint(selectedPoint);
                UpdateSavedLine(selectedPoint.m_parentLine);
            }
        }

        selectedPoint?.Destroy();
        // Clears the ghost, the pick and the constraints, so the next click starts clean.
        Reset();
        
        if (m_interactionOptions)
        {
            m_interactionOptions.ResetDeleteButton();
        }

        m_interactionMode = InteractionMode.Standard;
        m_selectedPointBh = null;
    }

    /// <summary>
    /// Removes a line from the 3D manager's saved lines; without a GlobalManager or Manager3D
    /// nothing happens.
    /// </summary>
    private void RemoveLineFromSavings(VSLine line)
    {
        if (!m_globalParameters || !m_globalParameters.Manager3D)
        {
            return;
        }        
        
        m_globalParameters.Manager3D.RemoveLine(line);
    }

    #endregion


    #region TOOL_LOGIC

    /// reset all the needed components for the next measure point drawing
    private void Reset()
    {
        // Clears everything tied to the segment just placed: the line's own ghost, this tool's
        // ghost, the picked position and the axis constraints.
        m_line?.DestroyGhostPoint();
        m_ghostpoint?.Destroy();
        m_ghostpoint = null;
        m_pickedResult.Item1 = null;
        // This call clears no bit, because ~Default keeps every bit; it still refreshes the lock
        // states and notifies OnConstraintsChange.
        SetConstraints(false, AXIS.Default);
        if (m_interactionOptions)
        {
            m_interactionOptions.ResetButton();
        }

        // These assignments go through SetConstraints once per axis, and they are what actually
        // clears X, Y and Z.
        XConstraintDebug = false;
        YConstraintDebug = false;
        ZConstraintDebug = false;

        // In desktop mode the axis toggles are turned off without raising their events.
        if (!InputManager.IsVRMode())
            ResetConstraints();
    }

    /// calculate the position of the point created according to the raycasted position and the constraints applied
    private VSPoint CalculatePointCoordinates(Vector3 position, VSPoint into, bool isGhost = false)
    {
        // Projects the raw position onto the active axes from the last point of the line; without
        // a previous point or without constraints, the projected position stays null.
        VSPoint newPoint = null;
        Vector3? projectedPosition = null;

        var previousPoint = m_line?.GetLastPoint();
        // The first point of a line is never projected, since there is nothing to measure from.
        if ((previousPoint != null) && (m_constraints != AXIS.Default))
        {
            // A previous point that was itself projected serves as origin through its projected
            // position, so constrained segments chain together.
            Vector3 lastPoint = previousPoint.ProjectedPosition ?? previousPoint.GetPosition();
            projectedPosition = Vector3.zero;


            Vector3 vectorFromPointToCursor = position - lastPoint;
            Vector3 projectedVector = Vector3.zero;
            // Each active flag keeps one component of the offset: X keeps the x part
            // (Vector3.right).
            if ((m_constraints & AXIS.X) != 0)
            {
                projectedVector += Vector3.Scale(vectorFromPointToCursor, Vector3.right);
            }

            if ((m_constraints & AXIS.Y) != 0)
            {
                // The Y flag keeps the z component of the offset (Vector3.forward), not the y one.
                projectedVector += Vector3.Scale(vectorFromPointToCursor, Vector3.forward);
            }

            if ((m_constraints & AXIS.Z) != 0)
            {
                // The Z flag keeps the y component (Vector3.up); with the last point at (1,0,1)
                // and the cursor at (3,2,5), the offset is (2,2,4), so X alone gives (3,0,1) and X
                // with Y gives (3,0,5).
                projectedVector += Vector3.Scale(vectorFromPointToCursor, Vector3.up);
            }

            // The raw position is still stored on the point; the projected one is added next to
            // it.
            projectedPosition = lastPoint + projectedVector;
        }

        // An existing point (the ghost or a point being modified) is updated instead of being
        // recreated.
        if (into != null)
        {
            newPoint = into;
            newPoint.UpdatePoint(position, projectedPosition);
        }
        else
        {
            // The default colour is passed through GetCorrectColor, which can replace it with the
            // line's or the user's colour.
            var correctColor = GetCorrectColor(new Color(0.04f, 1f, 0.21f));
            newPoint = new VSPoint(position, projectedPosition,
                correctColor, (isGhost ? null : m_line));
        }

        return newPoint;
    }

    /// is called where the color of the future line or the point is needed
    private Color GetCorrectColor(Color color)
    {
        // Colour priority: the drawer of the line in progress, then the tool's serializable
        // object, then the user's colour while in a Photon room, and otherwise the colour passed
        // in.
        if (m_line != null)
        {
            color = m_line.LineDrawer.GetCorrectColor(color);
        }
        else if (m_serializable)
        {
            // Used when no line is being drawn but the tool itself is networked.
            color = m_serializable.GetCorrectColor(color);
        }
        else
        {
            // Outside a room, the given colour is returned unchanged.
            color = PhotonNetworkManager.IsConnectedToRoom ? VSPlayer.Instance.UserColor : color;
        }

        return color;
    }

    #endregion

    #region END_OF_DRAWING

    /// is called when the laser tool is deactivated (because of the m_desactivateLaserToolOnTool mode)
    public void CancelMeasurementListener(SteamVR_Action_Boolean action, SteamVR_Input_Sources source)
    {
        // Only the device currently driving the Cancel action ends the measurement; a press from
        // another source is ignored.
        if (source == action.GetActiveDevice(SteamVR_Input_Sources.Any))
        {
            FinishMeasurement();
        }
    }

    /// free line draft ressource and reset it
    public void FinishMeasurement(bool validated = false)
    {
        // Ends the line in progress; without validation the constraints stay on, and with it the
        // constraints and their UI are cleared.
        if (m_ghostpoint != null)
        {
            // A modification in progress is abandoned: the point goes back to its slot at its old
            // position.
            if (m_interactionMode == InteractionMode.Modification)
            {
                if (m_selectedPointBh != null)
                {
                    var selectedPoint = m_selectedPointBh.Point;
                    
                    if (selectedPoint != null)
                    {
                        // Undoes the swap made in ModifyPoint, then removes the ghost and leaves
                        // Modification mode.
                        selectedPoint.m_parentLine?.ReplacePoint(m_ghostpoint, selectedPoint, false);
                        
                        m_ghostpoint.Destroy();
                        m_selectedPointBh.gameObject.SendMessage("OnUnselected",
                            SendMessageOptions.DontRequireReceiver);

                        m_interactionMode = InteractionMode.Standard;
                        m_selectedPointBh.Point.m_parentLine.LineDrawer.m_axisRenderer.HideAxisHelpers();
                        m_selectedPointBh = null;

                        SetCollisionStateOfNeighborLinesForThisPoint(selectedPoint, true);
                    }
                }
            }
            else
            {
                // Outside Modification mode the ghost is just a preview and is simply removed.
                m_ghostpoint.Destroy();
            }

            // The line's ghost reference is cleared too, so its drawer stops showing the preview.
            m_ghostpoint = null;
            if (m_line != null)
            {
                m_line.CurrentGhost = null;
            }
        }

        // A line with fewer than two points is closed but not saved, because UpdateSavedLine only
        // saves lines with at least two points.
        if (m_line != null)
        {
            // EndOfMeasure runs before saving, so the saved line is in its finished state.
            m_line.EndOfMeasure();
            UpdateSavedLine(m_line);
            m_line = null;
        }

        // Only a validated finish (Return key, or a Simple line reaching two points) clears the
        // constraints and the toggle UI.
        if (validated)
        {
            SetConstraints(false, AXIS.Default);
            XConstraintDebug = false;
            YConstraintDebug = false;
            ZConstraintDebug = false;

            if (!InputManager.IsVRMode())
                ResetConstraints();

            if (m_interactionOptions)
            {
                m_interactionOptions.ResetButton();
            }
        }
    }

    /// reset temporary the constraints boolean variables (for the desktop mode, desactivate the toggle constraint)
    private void ResetConstraints()
    {
        // Uses SetIsOnWithoutNotify so that switching the toggles off does not call SetConstraints
        // again through their events.
        m_toggleX.SetIsOnWithoutNotify(false);
        m_toggleY.SetIsOnWithoutNotify(false);
        m_toggleZ.SetIsOnWithoutNotify(false);
    }

    /// manager call to update the list of drawed and saved line
    private void UpdateSavedLine(VSLine line)
    {
        // Hands a line to the 3D manager for saving, if there is a manager.
        if (!m_globalParameters || !m_globalParameters.Manager3D)
            return;

        // A single point is not a measurement, so lines with fewer than two points are not saved.
        if (line.GetNbPoints() >= 2)
        {
            m_globalParameters.Manager3D.AddLine(line);
        }
    }

    #endregion

    #region SELECTED_MENU_MANAGING

    /// is called from anchor menu like videoViewer and is used to description of methods for the old desktop mode
    public void DeleteTheCompleteLine(LineCollider lineCollider)
    {
        //Remove from save system
        RemoveLineFromSavings(lineCollider.ParentLineDrawer.m_line);

        //destroy entire line
        GameObjectUtil.Destroy(lineCollider.transform.parent.gameObject);
    }

    /// is called in the line selection menu in xr mode and destroy the entire line
    public void DeleteTheCompleteLine()
    {
        // Only acts while the line menu is open.
        if (!m_selectedLineMenuInstance)
        {
            return;
        }

        // An open menu with no selected line is just closed.
        if (!m_selectedLineCollider)
        {
            CloseLineDestructionMenu();
            return;
        }

        //Remove from save system
        RemoveLineFromSavings(m_selectedLineCollider.ParentLineDrawer.m_line);

        //destroy entire line
        GameObjectUtil.Destroy(m_selectedLineCollider.transform.parent.gameObject);
        CloseLineDestructionMenu();
    }

    /// is called when closing the line selection menu in xr mode
    public void CloseLineDestructionMenu()
    {
        // The ActivateOnLook component is re-enabled on every call, even when no menu is open; the
        // submenu methods disable it while a menu is shown.
        if (m_activateOnLookMenu)
        {
            m_activateOnLookMenu.enabled = true;
        }

        // The selections below are only cleared when a menu instance exists.
        if (!m_selectedLineMenuInstance)
        {
            return;
        }

        if (m_selectedLineCollider)
        {
            m_selectedLineCollider.gameObject.SendMessage("OnUnselected", SendMessageOptions.DontRequireReceiver);
            m_selectedLineCollider = null;
        }

        if (m_selectedPointBeforeDrawingGhost)
        {
            m_selectedPointBeforeDrawingGhost.gameObject.SendMessage("OnUnselected", SendMessageOptions.DontRequireReceiver);
            m_selectedPointBeforeDrawingGhost = null;
        }

        // Destroying the menu is the last step, after the line and the point have been unselected.
        GameObjectUtil.Destroy(m_selectedLineMenuInstance);
    }

    /// Force the creation of the next point
    public void ForceCreatePoint()
    {
        // Starts a new measurement from the position stored when the line was picked; without a
        // valid stored position nothing happens.
        if (!ExtendingVector3.IsValid(m_pickedValueWhenLinePicked))
        {
            return;
        }

        // m_line is null here, since the line menu only opens when no line is in progress, so this
        // creates a new line whose first point lies on the picked line.
        CreateOrUpdatePoint(m_pickedValueWhenLinePicked, null);

        // The stored position is used only once.
        m_pickedValueWhenLinePicked = Vector3.negativeInfinity;
        CloseLineDestructionMenu();
    }

    /// when XR mode
    public void ForceCreatePoint(LineCollider lineCollider)
    {
        // Same as ForceCreatePoint() but without closing a menu; it unselects
        // m_selectedLineCollider, not the collider given as argument.
        if (!ExtendingVector3.IsValid(m_pickedValueWhenLinePicked))
        {
            return;
        }

        // This dereference needs a selected line, as set by OnClicked or InteractWithHoveredLine.
        m_selectedLineCollider.gameObject.SendMessage("OnUnselected", SendMessageOptions.DontRequireReceiver);
        m_selectedLineCollider = null;

        CreateOrUpdatePoint(m_pickedValueWhenLinePicked, null);
        m_pickedValueWhenLinePicked = Vector3.negativeInfinity;
    }

    /// <summary>
    /// Inserts a point on the picked segment between its two end points, then closes the menu.
    /// </summary>
    public void SubdivideSegmentByAddingPointToPickedLine()
    {
        if (!ExtendingVector3.IsValid(m_pickedValueWhenLinePicked) || !m_selectedLineCollider)
        {
            return;
        }

        // The picked line is used as m_line for the duration of this call so that the new point is
        // created in it; m_line is set back to null at the end.
        m_line = m_selectedLineCollider.ParentLineDrawer.m_line;

        // The new point goes right after the first end point of the segment; if that point has id
        // 2, the new one is inserted at index 3.
        int lastPointIndex = m_line.GetPointId(m_selectedLineCollider.FirstPoint);
        // The stored pick is projected onto the segment, so the new point lies exactly on the
        // line.
        var newPoint = GetPointOnExistingSegment(m_pickedValueWhenLinePicked, m_selectedLineCollider);

        // Inserting by index keeps the order of the points, so the segment is split in two.
        m_line.AddPointToIndex(lastPointIndex + 1, newPoint);

        newPoint.Draw();
        UpdateSavedLine(m_line);

        // Reset clears the pick, ghost and constraints before m_line is dropped, so the inserted
        // point does not start a new line.
        Reset();
        m_line = null;
        CloseLineDestructionMenu();
    }

    /// <summary>
    /// Same as the version without arguments but for the given collider and without closing a menu;
    /// the guard still requires m_selectedLineCollider.
    /// </summary>
    public void SubdivideSegmentByAddingPointToPickedLine(LineCollider lineCollider)
    {
        if (!ExtendingVector3.IsValid(m_pickedValueWhenLinePicked) || !m_selectedLineCollider)
        {
            return;
        }

        // The picked line is used as m_line here too and is cleared at the end.
        m_line = lineCollider.ParentLineDrawer.m_line;

        int lastPointIndex = m_line.GetPointId(lineCollider.FirstPoint);
        var newPoint = GetPointOnExistingSegment(m_pickedValueWhenLinePicked, lineCollider);

        m_line.AddPointToIndex(lastPointIndex + 1, newPoint);

        newPoint.Draw();
        UpdateSavedLine(m_line);

        Reset();
        m_line = null;
    }


    /// <summary>
    /// Orthogonal projection of the position onto the straight line through the segment;
    /// Vector3.Project does not clamp to the segment.
    /// </summary>
    private VSPoint GetPointOnExistingSegment(Vector3 position, LineCollider lineCollider)
    {
        Vector3 firstPoint = lineCollider.FirstPointPosition;
        Vector3 secondPoint = lineCollider.SecondPointPosition;

        Vector3 precVect = position - firstPoint;
        Vector3 actualVector = secondPoint - firstPoint;

        // From (0,0,0) to (4,0,0) with a pick at (1,2,0), the offset (1,2,0) projects to (1,0,0),
        // so the point lands at (1,0,0).
        var projetVector = Vector3.Project(precVect, actualVector);
        var projetPosition = firstPoint + projetVector;

        var correctColor = GetCorrectColor(new Color(0.04f, 1f, 0.21f));

        // Raw and projected positions are both set to the projected point, and the point belongs
        // to m_line, set by the caller.
        return new VSPoint(projetPosition,
            projetPosition, correctColor, m_line);
    }

    /// <summary>
    /// Hands extrusion of the selected polyline to its drawer, then closes the menu.
    /// </summary>
    public void ExtrudeTesting()
    {
        if (!m_selectedLineCollider)
        {
            return;
        }

        m_selectedLineCollider.ParentLineDrawer.ExtrudeTesting();
        CloseLineDestructionMenu();
    }

    /// <summary>
    /// Extrudes the given collider's line, but only when some line is selected.
    /// </summary>
    public void ExtrudeTesting(LineCollider lineCollider)
    {
        if (!m_selectedLineCollider)
        {
            return;
        }

        lineCollider.ParentLineDrawer.ExtrudeTesting();
    }

    #endregion


    #region SELECTION_SUBMENU

    /// instanciate the menu with the three option about the line
    private void InstantiateLineSubMenu()
    {
        // The ActivateOnLook component is disabled while a menu is open and re-enabled by
        // CloseLineDestructionMenu.
        if (m_activateOnLookMenu)
        {
            m_activateOnLookMenu.enabled = false;
        }

        // Any previous menu is replaced, so there is never more than one.
        if (m_selectedLineMenuInstance)
        {
            GameObjectUtil.Destroy(m_selectedLineMenuInstance);
        }

        // The menu is a child of the anchor, at its origin.
        m_selectedLineMenuInstance = Instantiate(m_selectedLineMenuPrefab, m_anchorForSelectionMenu);
        m_selectedLineMenuInstance.transform.localPosition = Vector3.zero;
        SelectionSubMenuBehaviour subMenu = m_selectedLineMenuInstance.GetComponent<SelectionSubMenuBehaviour>();

        if (!subMenu)
        {
            Debug.LogError("[MeasureCreation] OnLineSubMenuInstantiation :: No SubMenu Behaviour found on the prefab");
            GameObjectUtil.Destroy(m_selectedLineMenuInstance);
            return;
        }

        // The text strings are shown to the user as written.
        subMenu.SetHeaderText("Sélection d'une polyligne");
        subMenu.ClearList();
        subMenu.AddButtonToList(ForceCreatePoint, "Commencer une mesure");
        subMenu.AddButtonToList(SubdivideSegmentByAddingPointToPickedLine,
            "Subdiviser le segment (BETA)");

        subMenu.AddButtonToList(ExtrudeTesting,
            "Extrusion de la polyligne (BETA)");
        // The delete entry is the only one added with true, and SetConfirmationText below sets the
        // text asking to confirm deleting the whole polyline.
        subMenu.AddButtonToList(DeleteTheCompleteLine, "Supprimer la polyligne", true);
        subMenu.AddButtonToList(CloseLineDestructionMenu, "Fermer le menu");
        subMenu.SetCloseAction(CloseLineDestructionMenu);
        subMenu.SetConfirmationText("Êtes-vous sûr de vouloir supprimer la polyligne entière ?");
    }

    /// instantiate the menu with the three option about a point
    private void InstantiatePointSubMenu()
    {
        // Same setup as the line menu, with the point actions instead.
        if (m_activateOnLookMenu)
        {
            m_activateOnLookMenu.enabled = false;
        }

        if (m_selectedLineMenuInstance)
        {
            GameObjectUtil.Destroy(m_selectedLineMenuInstance);
        }

        m_selectedLineMenuInstance = Instantiate(m_selectedLineMenuPrefab, m_anchorForSelectionMenu);
        m_selectedLineMenuInstance.transform.localPosition = Vector3.zero;
        SelectionSubMenuBehaviour subMenu = m_selectedLineMenuInstance.GetComponent<SelectionSubMenuBehaviour>();

        if (!subMenu)
        {
            Debug.LogError("[MeasureCreation] OnLineSubMenuInstantiation :: No SubMenu Behaviour found on the prefab");
            GameObjectUtil.Destroy(m_selectedLineMenuInstance);
            return;
        }

        // The point menu offers only modify, delete and close.
        subMenu.SetHeaderText("Sélection d'un point");
        subMenu.ClearList();
        subMenu.AddButtonToList(ModifyPoint, "Modification du point");
        subMenu.AddButtonToList(DeletePoint, "Supprimer le point", true);
        subMenu.AddButtonToList(CloseLineDestructionMenu, "Fermer le menu");
        subMenu.SetCloseAction(CloseLineDestructionMenu);
        subMenu.SetConfirmationText("Êtes-vous sûr de vouloir supprimer le point sélectionné ?");
    }

    /// public access to set it on a button action
    public void ModifyPoint()
    {
        // Menu action: starts moving the point selected by its menu.
        if ((m_selectedPointBeforeDrawingGhost == null))
        {
            return;
        }

        // From here on m_selectedPointBh is the point being modified; Update draws its dotted
        // line, and ModificationModeAction or FinishMeasurement ends the edit.
        m_selectedPointBh = m_selectedPointBeforeDrawingGhost;
        var selectedPoint = m_selectedPointBh.Point;

        // The next click places the point at the new position.
        m_interactionMode = InteractionMode.Modification;
        // The colliders of the lines next to the point are turned off while it moves, and turned
        // back on when the edit ends.
        SetCollisionStateOfNeighborLinesForThisPoint(selectedPoint, false);
        // The ghost takes the point's slot in the line, so the line follows the cursor;
        // m_ghostpoint may still be null here if no valid pick has come in yet.
        selectedPoint.m_parentLine?.ReplacePoint(selectedPoint, m_ghostpoint, true);

        // The dotted line is only drawn right away when a ghost exists; Update keeps drawing it
        // afterwards.
        var vsDottedLine = selectedPoint.GetUsedRepresentation()?.GetComponent<VSDottedLine>();
        if (vsDottedLine && m_ghostpoint != null)
        {
            vsDottedLine.DrawDottedLine(selectedPoint.GetUsedPoint(), m_ghostpoint.GetUsedPoint());
        }
        
        CloseLineDestructionMenu();
    }

    /// called by the alternative tool gesture called when pulling the trigger to launch modification sequency
    public void ModifyPoint(VSPointBehaviour point)
    {
        // Same edit start as ModifyPoint() for a point passed directly, with no menu to close and
        // no null check on point.
        var selectedPoint = point.Point;

        m_selectedPointBh = point;
        m_interactionMode = InteractionMode.Modification;
        SetCollisionStateOfNeighborLinesForThisPoint(selectedPoint, false);
        selectedPoint.m_parentLine?.ReplacePoint(selectedPoint, m_ghostpoint, true);

        var vsDottedLine = selectedPoint.GetUsedRepresentation()?.GetComponent<VSDottedLine>();
        if (vsDottedLine && m_ghostpoint != null)
        {
            vsDottedLine.DrawDottedLine(selectedPoint.GetUsedPoint(), m_ghostpoint.GetUsedPoint());
        }
    }

    /// disable the neighbor line colliders while modify a point
    private void SetCollisionStateOfNeighborLinesForThisPoint(VSPoint selectedPoint, bool state)
    {
        // Reaches the parent line without a null check; the drawer itself is tested before use.
        var lineDrawer = selectedPoint.m_parentLine.LineDrawer;

        if (lineDrawer)
        {
            lineDrawer.SetCollisionStateOfNeighborLinesForThisPoint(selectedPoint, state);
        }
    }

    /// public method to let us acces this function on an inspector Button
    public void DeletePoint()
    {
        // Menu action: deletes the point selected by its menu, then closes the menu.
        if ((m_selectedPointBeforeDrawingGhost == null))
        {
            return;
        }

        // Copying the selection into m_selectedPointBh lets DeletePoint clear it once the point is
        // gone.
        m_selectedPointBh = m_selectedPointBeforeDrawingGhost;
        DeletePoint(m_selectedPointBh.Point);
        CloseLineDestructionMenu();
    }

    /// is called when the button associed to the XR Menu point found in the point selection menu
    public void DeletePoint(VSPointBehaviour point)
    {
        // Deletes the given point and closes any open menu; the ownership check is not made here.
        m_selectedPointBh = point;
        DeletePoint(m_selectedPointBh.Point);
        CloseLineDestructionMenu();
    }

    /// called when a line or a point is clicked. test the type of the Monobehaviour and open the corresponding menu in XR mode
    public async void OnClicked(MonoBehaviour mono)
    {
        // Called when a line or point is clicked: it selects the item after the ownership check,
        // and for a line it also stores the picked position for the menu actions.
        if (mono is LineCollider lineCollider)
        {
            Ray averageRay;

            // This uses GetCurrentCamera, not the desktop camera used in DesktopUpdate.
            averageRay = VSPlayer.Instance.GetCurrentCamera().ScreenPointToRay(InputManager.Instance.MousePosition);

            Vector3 startPos = averageRay.GetPoint(0);
            Vector3 dir = averageRay.direction;

            PickingMask mask = new PickingMask(PickingMask.PickingMode.All);
            var pointMeasured = await Picking.GetPickedPoint(startPos, dir, mask, Mathf.Infinity);
            // Only a valid hit replaces m_pickedResult, so a miss keeps the last pick as the
            // stored position.
            if (ExtendingVector3.IsValid(pointMeasured.Item1))
            {
                m_pickedResult = (pointMeasured.Item1, pointMeasured.Item2, pointMeasured.Item3);
            }

            // The position is stored before the ownership check, so it is set even when the line
            // is refused.
            m_pickedValueWhenLinePicked = m_pickedResult.Item1 ?? Vector3.negativeInfinity;
            // A refused line is not selected, and the previous selection stays as it was.
            if (!IsMine(lineCollider))
            {
                return;
            }

            if (m_selectedLineCollider)
            {
                m_selectedLineCollider.gameObject.SendMessage("OnUnselected",
                    SendMessageOptions.DontRequireReceiver);
                m_selectedLineCollider = null;
            }

            m_selectedLineCollider = lineCollider;
            m_selectedLineCollider.gameObject.SendMessage("OnSelected", SendMessageOptions.DontRequireReceiver);
        }
        else if (mono is VSPointBehaviour point)
        {
            // The previously selected point is always unselected, even if the new one is then
            // refused.
            if (m_selectedPointBeforeDrawingGhost)
            {
                m_selectedPointBeforeDrawingGhost.gameObject.SendMessage("OnUnselected", SendMessageOptions.DontRequireReceiver);
                m_selectedPointBeforeDrawingGhost = null;
            }

            m_selectedPointBeforeDrawingGhost = point;
            
            VSPoint selectedPoint = m_selectedPointBeforeDrawingGhost.Point;
            // A refused point stays in m_selectedPointBeforeDrawingGhost but gets no OnSelected.
            if (!IsMine(selectedPoint))
            {
                return;
            }

            point.gameObject.SendMessage("OnSelected", SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            // Only LineCollider and VSPointBehaviour are handled.
            Debug.LogError("Invalid Type");
        }
    }

    #endregion

    #region CONSTRAINTS

    /// call SetConstraints on Input controller instruction
    //Used in Editor UI
    private void ChangeXConstraint()
    {
        // Ignored while the tool's object is inactive in the hierarchy.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Flips the debug bool, and the property setter passes the new value to SetConstraints.
        XConstraintDebug = !XConstraintDebug;
    }

    /// call SetConstraints on Input controller instruction
    //Used in Editor UI
    private void ChangeYConstraint()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        YConstraintDebug = !YConstraintDebug;
    }

    /// call SetConstraints on Input controller instruction
    //Used in Editor UI
    private void ChangeZConstraint()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        ZConstraintDebug = !ZConstraintDebug;
    }

    #endregion

    #region ENUM TYPE

    /// to manage the tool with "simple ghost movement" (dynamic) or "static click interaction"
    public enum InteractionMode
    {
        /// <summary>
        /// Standard adds points or opens menus, Modification places a moved point, and Delation
        /// deletes the clicked point.
        /// </summary>
        Standard,
        Modification,
        Delation
    }

    /// <summary>
    /// The order matters: the values 0, 1 and 2 are used directly as dropdown indices in Start and
    /// ToggleMeasureMode.
    /// </summary>
    public enum MeasureMode
    {
        TapeMeasure,
        Telemeter,
        AngleMeasure
    }

    /// <summary>
    /// Simple gives two-point lines; Multiple keeps adding points until the measurement is
    /// finished.
    /// </summary>
    public enum LineStyle
    {
        Simple,
        Multiple
    }

    #endregion

    /// Last mouse position (picked) in order to replace the point during the line modification
    private Vector3 m_pickedValueWhenLinePicked = Vector3.negativeInfinity;

    #region Miscellaneous

    /// call when the manip off button is enabled
    private bool m_isAttached;

    /// to detect the hard key flip for the quick measure
    private bool keyLPressed;

    /// hovered point which the measuring tool can modify while pointing at this one
    private VSPointBehaviour m_selectedPointBh;
    #endregion
}
