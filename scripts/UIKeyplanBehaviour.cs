/*
 * Turns pointer input on a key plan screen (a mesh showing what a top-down plan camera renders)
 * into hover tooltips, click menus and teleports in the real scene. A point on the screen is
 * mapped through the mesh UV range and m_screenSize to a viewport point of the plan camera. A ray
 * cast from that camera then finds POIs on layer Pano_Keyplan or 3D models on layer
 * 3D_Models_Keyplan. Hover state lives in m_hoveredObjectType, m_selectedCollider and m_hit. VR
 * hands and desktop world pointers update it through OnRaycastHoverUpdate, and overlay mice are
 * polled in Update. A press released within 0.25 s calls OnClickAction, which snapshots that state
 * and builds a menu whose buttons teleport the player or delete a user POI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nova.TMP;
using Script;
using static Script.General.AppState;
using Script.General.Managers;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interaction.UI;
using Script.IHM;
using Script.IHM.Plan;
using Script.Licensing.Cryptlex;
using Script.POI;
using Script.Util.VsMathematics;
using Script._3DModelDisplay;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using VS.Util;

/// <summary>
///     This class manages the interactions through the UI keyPlanBehaviour: hovering tooltips, selection menus and
///     teleportation via the plan
/// </summary>
public class UIKeyplanBehaviour : MonoBehaviour, IMenuable, IRaycastable
{
    /// <summary>
    /// Size of the screen in the local units of the hit target:
    /// CalculateRayBasedOnPositionAndTarget divides local hit coordinates by it, and
    /// GetPositionOnKeyPlanBasedOnRealPosition multiplies plan offsets back by it.
    /// </summary>
    [FormerlySerializedAs("screenSize")] [SerializeField] private Vector2 m_screenSize = new Vector2(1, 1);

    /// <summary>
    /// Margin handed to the model manager when it computes a teleport spot outside a model's
    /// collider bounds.
    /// </summary>
    [SerializeField] private float m_minDistanceToBounds = 0.5f;

    /// <summary>
    /// Offset in this object's local space, turned into world space with TransformVector, that
    /// lifts the hovering tooltip above the hit point; RescaleAndRepositionCurrentHoveringTooltip
    /// also multiplies it by the distance factor.
    /// </summary>
    [SerializeField] private Vector3 m_localUpwardDisplacementForHoveringTooltip = new Vector3(0, 0.1f, 0);

    /// <summary>
    /// Only its direction matters: after TransformVector it is normalized and multiplied by
    /// m_realDistanceBetweenTooltipAndScreen to push projection-screen menus off the surface.
    /// </summary>
    [SerializeField] private Vector3 m_localForwardDisplacementForSelectionMenu = new Vector3(0, 0, -0.1f);

    /// <summary>
    /// Range of the overlay raycasts only; the world and VR paths use a fixed 100.
    /// </summary>
    [SerializeField] private float m_maxDistanceToCastRay = 100;

    /// <summary>
    /// Local axes along which the plan's vertical (this one) and horizontal (the next one) offsets
    /// are laid out in GetPositionOnKeyPlanBasedOnRealPosition.
    /// </summary>
    [SerializeField] private Vector3 m_textureUpVectorInLocalSpace = Vector3.up;

    [SerializeField] private Vector3 m_textureRightVectorInLocalSpace = Vector3.right;


    [SerializeField] private Color m_hoveringColorForModels = Color.green;

    /// <summary>
    /// Upper scale bound for click menus in BuildMenu; hovering tooltips use m_maxLocalScale
    /// instead.
    /// </summary>
    [SerializeField] private float m_maxTooltipLocalScale = 4f;

    [SerializeField] private float m_menuTooltipScaleMultiplier = 0.75f;

    [SerializeField] private float m_maxLocalScale = 2.5f;
    [SerializeField] private float m_minLocalScale = 1f;
    [SerializeField] private float m_maxDistancePlayer = 5f;
    [SerializeField] private float m_minDistancePlayer = .5f;

    /// <summary>
    /// Static, so shared by every instance. It stays true until a teleport menu button is used, and
    /// while it is true OnClickAction asks the keyplan tooltip to initialize its teleport hint.
    /// </summary>
    private static bool s_needFirstTeleportTeleport = true;
    /// <summary>
    /// Time.time of the last overlay mouse-down, compared on mouse-up to tell a click from a drag.
    /// </summary>
    private float m_clickStartTime;
    [SerializeField] private new Camera m_camera;
    [SerializeField] private Camera m_planCamera;
    [SerializeField] private new Collider m_screenCollider;
    [SerializeField] private Collider m_selectedCollider;
    [SerializeField] private KeyPlanBehaviour m_keyPlanBehaviour;
    [SerializeField] private Renderer m_renderer;
    [SerializeField] private Canvas m_tooltipCanvas;
    [SerializeField] private LayerMask m_screenLayerMask;
    [SerializeField] private MeshFilter m_meshFilter;
    [SerializeField] private LayerMask m_interactableObjectsLayerMask;
    [SerializeField] private Canvas m_mainCanvas;
    [SerializeField] private UseType m_useType;

    [SerializeField] private KeyPlanTactileScreenBehaviour m_tactileScreenBehaviour;

    /// <summary>
    /// Collider captured in OnClickAction, so menu callbacks act on the object that was clicked and
    /// not on whatever is hovered when a button is pressed.
    /// </summary>
    private Collider m_selectedColliderWhenMenuOpened;

    /// <summary>
    /// Latest hit chosen by FindClosestHitInPlane; NewHoveredObject and OnClickAction read it
    /// rather than their own arguments.
    /// </summary>
    private RaycastHit m_hit;

    [SerializeField] private GameObject m_menuTooltipPrefab;

    [SerializeField] private GameObject m_hoveringTooltipPrefab;

    private string m_objectHoveredName;

    private string m_objectHoveredNameWhenMenuOpened;

    /// <summary>
    /// Largest of the mesh bounds' x and y sizes, set in Start; MoveCamera divides tactile moves by
    /// it. It stays 0 if Start returns early because no mesh is found.
    /// </summary>
    private float
        m_conversionFromLocalVectorToMeshRelatedDisplacementInPercentage;

    /// <summary>
    /// World distance at which projection-screen menus are placed in front of the surface.
    /// </summary>
    private float m_realDistanceBetweenTooltipAndScreen = .05f;

    private Vector3 m_hitPositionInWorldWhenMenuOpened;
    private Vector3 m_handPositionOnPlan = Vector3.zero;

    /// <summary>
    /// NotHovering means the pointer is off the screen; None means it is on the screen but over
    /// nothing interactable.
    /// </summary>
    private HoveredObjectType m_hoveredObjectType;
    private HoveredObjectType m_previousHoveredObjectType;

    private GameObject m_currentHoveringTooltip;

    /// <summary>
    /// UV extent of the mesh, computed in Awake, used to convert between screen-relative
    /// proportions and plan camera viewport coordinates.
    /// </summary>
    private Vector2 m_minUV;
    private Vector2 m_maxUV;
    private Hand m_selectingHand;

    private Ray m_calculatedRay;

    /// <summary>
    /// Uses Unity object truthiness, so it is false both when nothing is hovered and when the
    /// hovered collider has been destroyed.
    /// </summary>
    public bool IsHoveringPoi => m_selectedCollider;

    public GameObject HoveringTooltipPrefab
    {
        set => m_hoveringTooltipPrefab = value;
    }

    public SelectionSubMenuBehaviour MenuBehaviour { get; set; }

    /// <summary>
    /// Viewport point at depth 1 from the last CalculateRayBasedOnPositionAndTarget call;
    /// OnClickAction uses it as the teleport target for clicks on empty plan.
    /// </summary>
    private Vector3 m_realWorldPositionFromRay;

    /// <summary>
    /// Non-null while a press timer is running, which blocks CheckForClickActionWorld from starting
    /// a second one.
    /// </summary>
    private IEnumerator m_clickCoroutine;

    /// <summary>
    /// When false, Start skips reading the plan and subscribing to tactile events, clicks on empty
    /// plan build no teleport menu, and OnDisable skips the warning cleanup.
    /// </summary>
    private bool m_allowTeleportationOnPlan = true;

    /// <summary>
    /// Cleared at the start of each OnRaycastHoverUpdate and set again only by
    /// ApplyMagnetismOnCollider, so the tooltip follows the magnetized point only in frames where
    /// magnetism ran.
    /// </summary>
    private bool m_isMagnetismApplied;

    private Vector3 m_magnetismPositionOnKeyPlan;

    [SerializeField] private AnchorPlan m_anchorPlan;

    [SerializeField] private GameObject m_inabilityToTeleportViaPlanWarning;

    public Collider GetSelectedCollider()
    {
        return m_selectedCollider;
    }

    public Collider GetSelectedColliderWhenMenuOpened()
    {
        return m_selectedColliderWhenMenuOpened;
    }

    private void OnEnable()
    {
        // Overlay also switches off mouse-move input, and OnDisable turns it back on; screen types
        // notify nothing; an unknown value throws.
        switch (m_useType)
        {
            case UseType.Overlay:
                InputManager.ActivateMouseMoveInput(false);

                GlobalManager.Instance.UserManager.OnKeyPlanCameraEnableOrDisable(true);

                break;
            case UseType.World:
            case UseType.OverlayDesktop:
                GlobalManager.Instance.UserManager.OnKeyPlanCameraEnableOrDisable(true);

                break;
            case UseType.ProjectionScreen:
            case UseType.RoomScreen:

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void Awake()
    {
        // Subscribing here keeps m_planMetadata in step with the displayed plan; Start also reads
        // the current plan once.
        m_anchorPlan = GlobalManager.Instance.RoomManager.m_anchorPlan;

        if (m_anchorPlan) m_anchorPlan.EventChangePlan += PlanChanged;
        else Debug.LogError("No AnchorPlan founded");

        // Starting from the infinities lets the first UV set both bounds. For example, quad UVs
        // from (0,0) to (1,1) give min (0,0) and max (1,1); a mesh without UVs leaves both
        // infinite.
        m_minUV = Vector2.positiveInfinity;
        m_maxUV = Vector2.negativeInfinity;

        MeshFilter meshFilter = GetComponent<MeshFilter>();
        // Without a MeshFilter, Awake returns before the collider, renderer, tactile and layer
        // mask lookups below.
        if (!meshFilter) return;

        foreach (Vector2 uv in meshFilter.mesh.uv)
        {
            m_minUV = Vector2.Min(uv, m_minUV);
            m_maxUV = Vector2.Max(uv, m_maxUV);
        }

        if (!m_screenCollider) m_screenCollider = GetComponent<Collider>();

        m_renderer = GetComponent<Renderer>();

        if (!m_tactileScreenBehaviour)
            m_tactileScreenBehaviour = GetComponent<KeyPlanTactileScreenBehaviour>();

        // Replaces any serialized value, so only these two layers are ever raycast for POIs and
        // models.
        m_interactableObjectsLayerMask =
            LayerMask.GetMask(new[] { "Pano_Keyplan", "3D_Models_Keyplan" });
    }

    private void OnDestroy()
    {
        // Removes the handlers added in Start and Awake, so destroyed instances no longer receive
        // these events.
        if (m_tactileScreenBehaviour)
        {
            m_tactileScreenBehaviour.OnMoveTarget -= MoveCamera;
            m_tactileScreenBehaviour.OnFirstInteraction -= ChangeCameraToFreeMode;
        }

        if (m_anchorPlan)
        {
            m_anchorPlan.EventChangePlan -= PlanChanged;
        }
    }

    private void OnDisable()
    {
        // false means NotHovering: the hovered collider is released, and mouse-move input is
        // re-enabled if anything was being hovered.
        ResetHovering(false);

        // Stops a pending press timer so it cannot open a menu after the screen is hidden.
        if (m_clickCoroutine != null)
        {
            StopCoroutine(m_clickCoroutine);
            m_clickCoroutine = null;
        }

        // Any open menu is destroyed along with the screen's active state.
        if (MenuBehaviour)
            Destroy(MenuBehaviour.gameObject);

        switch (m_useType)
        {
            case UseType.Overlay:
                InputManager.ActivateMouseMoveInput(true);

                GlobalManager.Instance.UserManager.OnKeyPlanCameraEnableOrDisable(false);

                break;
            case UseType.World:
            case UseType.OverlayDesktop:
                GlobalManager.Instance.UserManager.OnKeyPlanCameraEnableOrDisable(false);

                break;
            case UseType.ProjectionScreen:
            case UseType.RoomScreen:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The warning cleanup and the m_isHandHovering reset only run when teleport via plan is
        // allowed and a warning coroutine is running.
        if (!m_allowTeleportationOnPlan) return;
        if (m_timedDisplayedMessageCoroutine == null) return;

        StopCoroutine(m_timedDisplayedMessageCoroutine);
        m_timedDisplayedMessageCoroutine = null;

        if (m_inabilityToTeleportViaPlanWarning) m_inabilityToTeleportViaPlanWarning.SetActive(false);

        m_isHandHovering = false;
    }

    public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
    {
    }

    public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
    {
    }


    public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
    {
        // Called every frame while a world or VR pointer is over the screen; the hand is stored
        // for magnetism.
        m_selectingHand = rayStr.hand;
        m_isMagnetismApplied = false;

        // CalculateRayWorld also refreshes m_realWorldPositionFromRay, which clicks on empty plan
        // use.
        Ray ray = CalculateRayWorld(rayStr);

        if (VSPlayer.Instance.IsVRMode())
            RaycastUpdateWhileVrWorld(rayStr, ray);
        else
            RaycastUpdateWhileDesktopWorld(rayStr, ray);

        // Runs after hover handling, so a tooltip created this frame is scaled and placed at once.
        RescaleAndRepositionCurrentHoveringTooltip(rayStr);
    }

    public void OnRaycastHoverEnd()
    {
        // Once the tactile first interaction is done, leaving counts as still on the screen
        // (None), which keeps mouse-move input off. Otherwise it is NotHovering and that input
        // comes back on.
        ResetHovering((bool)m_tactileScreenBehaviour && m_tactileScreenBehaviour.FirstInteractionIsDone);
    }

    private void Start()
    {
        // When no plan camera is assigned, world and overlay types take the keyplan camera's
        // Camera, and screen types take the ortho plan camera's.
        if (!m_planCamera)
            switch (m_useType)
            {
                case UseType.World or UseType.Overlay or UseType.OverlayDesktop:
                {
                    KeyPlanCameraBehaviour keyPlanCameraBehaviour =
                        GlobalManager.Instance.UserManager.KeyPlanCameraBehaviour;
                    if (keyPlanCameraBehaviour && !m_planCamera)
                    {
                        m_planCamera = keyPlanCameraBehaviour.GetComponent<Camera>();
                    }

                    break;
                }
                case UseType.ProjectionScreen or UseType.RoomScreen:
                {
                    OrthoPlanBehaviour orthoPlanBehaviour =
                        GlobalManager.Instance.UserManager.OrthoPlanBehaviour;
                    if (orthoPlanBehaviour && !m_planCamera)
                    {
                        m_planCamera = orthoPlanBehaviour.GetComponent<Camera>();
                    }

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }


        // m_camera is used only by the overlay paths. Overlay with no camera assigned throws, and
        // OverlayDesktop fetches the desktop overlay camera.
        if (!m_camera)
        {
            switch (m_useType)
            {
                case UseType.World:
                case UseType.ProjectionScreen:
                case UseType.RoomScreen:
                    break;
                case UseType.Overlay:
                    throw new ArgumentOutOfRangeException();
                case UseType.OverlayDesktop:
                    m_camera = VSPlayer.Instance.GetDesktopOverlayCamera();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (!m_meshFilter)
            m_meshFilter = GetComponent<MeshFilter>();

        if (!m_meshFilter || !m_meshFilter.mesh)
        {
            Debug.LogError("No MeshFilter found on the object. Tactile behaviour won't work");
            return;
        }

        // For example, bounds of size (2, 1, 0) give a conversion factor of 2.
        Vector3 vectorNormalized = m_meshFilter.mesh.bounds.size;

        m_conversionFromLocalVectorToMeshRelatedDisplacementInPercentage =
            Mathf.Max(vectorNormalized.x, vectorNormalized.y);

        // The PlanChanged call picks up the plan already displayed, since Awake's subscription
        // only reports later changes.
        if (!m_allowTeleportationOnPlan) return;
        if (m_anchorPlan) PlanChanged(m_anchorPlan.DisplayedPlan);

        if (m_tactileScreenBehaviour)
        {
            m_tactileScreenBehaviour.OnMoveTarget += MoveCamera;
            m_tactileScreenBehaviour.OnFirstInteraction += ChangeCameraToFreeMode;
        }
    }

    private void Update()
    {
        // Only overlay modes are driven from here; UpdateOverlay returns at once for other types.
        UpdateOverlay();
    }

    protected void OnRaycastHoverBeginDesktop(HandRaycastForUI.RaycastStruct raycastStruct)
    {
        // In World mode, mouse-move input is kept off while the desktop pointer is over the
        // screen.
        OnRaycastHoverBegin(raycastStruct);

        if (m_useType != UseType.World) return;

        InputManager.ActivateMouseMoveInput(false);
    }

    protected void OnRaycastHoverEndDesktop()
    {
        OnRaycastHoverEnd();
    }

    protected virtual void OnRaycastHoverUpdateDesktop(HandRaycastForUI.RaycastStruct rayStr)
    {
        OnRaycastHoverUpdate(rayStr);

        if (m_useType != UseType.World) return;

        InputManager.ActivateMouseMoveInput(false);
    }

    /// <summary>
    /// BuildCustomTeleportationTooltip already increments the PlanTool metric, so each call here
    /// adds two units.
    /// </summary>
    public void BuildCustomTeleportationTooltipAndRepositionate(Vector3 positionToBeTeleportedTo, string headerText)
    {
        BuildCustomTeleportationTooltip(positionToBeTeleportedTo, headerText);
        LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.PlanTool);
    }

    private void HoveringPoiOverlay(Collider collider, RaycastHit raycastHit)
    {
        // The reset runs first, releasing the old collider and destroying its tooltip, so the
        // overlay path rebuilds the tooltip on every frame it stays over a POI.
        ResetHovering(true);
        m_previousHoveredObjectType = m_hoveredObjectType;
        m_hoveredObjectType = HoveredObjectType.Poi;
        m_selectedCollider = collider;
        NewHoveredObjectOverlay(raycastHit, true);
    }

    public void BuildCustomTeleportationTooltip(Vector3 positionToBeTeleportedTo, string headerText)

    {
        // The teleport button destroys the menu, sends the player to the given position and clears
        // the static first-teleport flag; the close action only destroys the menu.
        CustomMenuableButton button = new CustomMenuableButton(() =>
        {
            GameObjectUtil.Destroy(MenuBehaviour.gameObject);
            GlobalManager.Instance.UserManager
                .TeleportPlayerBackToWorld(positionToBeTeleportedTo);
            s_needFirstTeleportTeleport = false;
        }, "Se téléporter", isControlledByConfirmationMenu: false,
            forceOverrideDesktop: m_useType != UseType.World);

        BuildMenu(m_menuTooltipPrefab, MenuableMode.Keyplan,
            headerText,
            () =>
            {
                GameObjectUtil.Destroy(MenuBehaviour.gameObject);
            },
            "",
            button);

        LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.PlanTool);
    }

    /// <summary>
    ///     Build the new menu, add the buttons in args and position correctly the tooltip
    /// </summary>
    /// <param name="prefab">a prefab containing a SelectionMenuBehaviour</param>
    /// <param name="mode">
    ///     the mode used for the current SelectionMenuBehaviour, either keyPlan or World (for world sapce
    ///     view)
    /// </param>
    /// <param name="headerText">the integrated headerText in the Menu tray</param>
    /// <param name="onClickCloseAction">the action used for the CLOSE button. No close button if null</param>
    /// <param name="confirmationText">the confirmation text to be written when you create PoIs</param>
    /// <param name="buttons">the add button parameters. see SelectionSubMenuBehaviour.AddButtonToList</param>
    /// <returns>
    ///     the main object of the instance of a prefab, containing a SelectionMenuBehaviour, for additionnal
    ///     customization. If null, something went wrong
    /// </returns>
    public GameObject BuildMenu(GameObject prefab, MenuableMode mode, string headerText,
        UnityAction onClickCloseAction = null, string confirmationText = "", params CustomMenuableButton[] buttons)
    {
        // Only one menu exists at a time: the previous one is destroyed before the checks, even if
        // this call then fails.
        if (MenuBehaviour) GameObjectUtil.Destroy(MenuBehaviour.gameObject);

        if (!prefab)
        {
            Debug.LogError(
                "SelectThroughPlan :: Error on BuildMenu :: No prefab passed to the method. NB : Give a prefab which has a SelectionSubMenuBehaviour on the main object.");
            return null;
        }

        if (mode != MenuableMode.Keyplan)
        {
            Debug.LogError(
                "SelectThroughPlan :: Error on BuildMenu :: The mode to be selected for SelectThroughPlan is KeyPlan only, at the moment. If we want a differentiation between keyPlan and World (Mainly the AlwaysFacePlayer) we would have to implement it.");
            return null;
        }

        Transform tooltipCanvasTransform = m_tooltipCanvas.transform;

        // The menu is parented to the tooltip canvas, so it inherits that canvas's transform and
        // scale.
        GameObject instantiatedTooltipMenu =
            Instantiate(prefab, tooltipCanvasTransform);
        MenuBehaviour = instantiatedTooltipMenu.GetComponent<SelectionSubMenuBehaviour>();
        // When the prefab lacks the component, the instance is destroyed, null is returned and
        // MenuBehaviour is left null.
        if (!MenuBehaviour)
        {
            Destroy(instantiatedTooltipMenu);
            Debug.LogError(
                "SelectThroughPlan :: Error on BuildMenu :: No SelectionSubMenuBehaviour found on the main object of the prefab.");
            return null;
        }

        MenuBehaviour.ClearList();
        MenuBehaviour.SetHeaderText(headerText);
        MenuBehaviour.SetCloseAction(onClickCloseAction);
        MenuBehaviour.SetConfirmationText(confirmationText);

        foreach (CustomMenuableButton button in buttons) MenuBehaviour.AddButtonToList(button);

        KeyplanTooltipSubMenuBehaviour keyplanTooltipSubMenuBehaviour =
            instantiatedTooltipMenu.GetComponent<KeyplanTooltipSubMenuBehaviour>();
        if (keyplanTooltipSubMenuBehaviour)
        {
            // The info text depends on the hover type. A model reads Model3DInfo from the current
            // selected collider. A POI reads POIBehaviour from the parent of the collider captured
            // at click. None shows the header text as one entry under the localized "Point Cloud"
            // header.
            if (m_hoveredObjectType == HoveredObjectType.Model)
            {
                Model3DInfo model3DInfo = m_selectedCollider.GetComponent<Model3DInfo>();
                keyplanTooltipSubMenuBehaviour.SetStandardInfosText(model3DInfo.GetStandardInfo());
                keyplanTooltipSubMenuBehaviour.SetStandardAttributsText(
                    model3DInfo.GetStandardAttributes());
            }
            else if (m_hoveredObjectType == HoveredObjectType.Poi)
            {
                keyplanTooltipSubMenuBehaviour.SetStandardInfosText(m_selectedColliderWhenMenuOpened.transform.parent
                    .GetComponent<POIBehaviour>().GetStandardInfo());
            }
            else if (m_hoveredObjectType == HoveredObjectType.None)
            {
                List<(string, string)> otherTuples = new List<(string, string)>();
                otherTuples.Add((headerText, ""));

                keyplanTooltipSubMenuBehaviour.SetHeaderText(LocalizationUtil.GetLocalizedString("Basique", "Point Cloud"));
                keyplanTooltipSubMenuBehaviour.SetStandardInfosText(otherTuples);
            }

            if (m_useType == UseType.Overlay)
            {
                // Overlay menus move to the UI layer so the overlay camera renders them.
                instantiatedTooltipMenu.ChangeNovaLayerTo(LayerMask.NameToLayer("UI"), false);
            }
        }

        float factorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay =
            MathematicsUtils.GetFactorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay(
                VSPlayer.Instance.GetCurrentCameraTransform(), transform.position, m_minDistancePlayer, m_maxDistancePlayer, m_minLocalScale, m_maxTooltipLocalScale);
        
        Vector3 selectionMenuBehaviourLossyScale = MenuBehaviour.transform.lossyScale;
        
        // The screen's box collider width in world units times the multiplier. For example, size.x
        // 1, lossy x 0.5 and multiplier 0.75 give 0.375.
        float tooltipSizeInUnit = gameObject.GetComponent<BoxCollider>().size.x * transform.lossyScale.x * m_menuTooltipScaleMultiplier;

        // Only projection screens also apply the distance factor. Both branches divide by the
        // menu's lossy scale, read before the new local scale is set, to cancel the scale
        // inherited from the canvas.
        if (m_useType == UseType.ProjectionScreen)
            MenuBehaviour.transform.localScale =
            Vector3.one *
            tooltipSizeInUnit *
            factorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay / selectionMenuBehaviourLossyScale.x; //adapt screens sizes via the lossySale
        else
            MenuBehaviour.transform.localScale =
                Vector3.one *
                tooltipSizeInUnit/ selectionMenuBehaviourLossyScale.x;

        return instantiatedTooltipMenu;
    }

    private void NewHoveredObject(bool isPoi, Vector3 hitpoint)
    {
        // Reads m_hit.collider, not the hit point argument, so callers must fill m_hit first.
        if (m_selectedCollider)
        {
            // Released and Hovered are message names; SendMessage ignores objects with no
            // receiver.
            m_selectedCollider.SendMessage("Released", SendMessageOptions.DontRequireReceiver);
            if (m_previousHoveredObjectType == HoveredObjectType.Poi)
            {
                SendMessageToStationGameObject(false);
            }
        }

        // The station's hover indicator is only ended when the previous hover was a POI.
        m_selectedCollider = m_hit.collider;

        switch (m_hoveredObjectType)
        {
            case HoveredObjectType.Poi:
                m_selectedCollider.SendMessage("Hovered", SendMessageOptions.DontRequireReceiver);
                SendMessageToStationGameObject(true);
                // POI and Model fall through with goto into the tooltip creation shared with None.
                goto case HoveredObjectType.None;
            case HoveredObjectType.Model:
                m_selectedCollider.SendMessage("Hovered", SendMessageOptions.DontRequireReceiver);
                goto case HoveredObjectType.None;
            case HoveredObjectType.None:
                if (m_tooltipCanvas)
                {
                    // Any older tooltip is destroyed, so at most one hovering tooltip exists.
                    if (m_currentHoveringTooltip) GameObjectUtil.Destroy(m_currentHoveringTooltip);

                    Vector3 position = hitpoint +
                                       transform.TransformVector(m_localUpwardDisplacementForHoveringTooltip);

                    Transform m_toolTipTransform = m_tooltipCanvas.transform;

                    m_currentHoveringTooltip = Instantiate(
                        m_hoveringTooltipPrefab, position, m_toolTipTransform.rotation, m_toolTipTransform);

                    // Flattening the local z puts the tooltip on the canvas plane rather than at
                    // the hit depth.
                    position = m_currentHoveringTooltip.transform.localPosition;
                    position.z = 0;
                    m_currentHoveringTooltip.transform.localPosition = position;

                    TextMeshProTextBlock textMeshProTextBlock =
                        m_currentHoveringTooltip.GetComponentInChildren<TextMeshProTextBlock>();
                    if (textMeshProTextBlock)
                    {
                        string textToDisplay = "";

                        // A POI shows its name, taken from the POIBehaviour in its parents, or an
                        // empty string when it has no POI data; a model shows its GameObject name.
                        if (isPoi)
                        {
                            POIBehaviour poiBehaviour =
                                m_selectedCollider.GetComponentInParent<POIBehaviour>();
                            textToDisplay = poiBehaviour.poi != null ? poiBehaviour.poi.Name : "";

                            textMeshProTextBlock.text = textToDisplay;
                        }
                        else
                        {
                            textToDisplay = m_selectedCollider.gameObject.name;
                            textMeshProTextBlock.text = textToDisplay;
                        }


                        // Kept so OnClickAction can use it as the menu header.
                        m_objectHoveredName = textToDisplay;
                    }
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void SendMessageToStationGameObject(bool start)
    {
        // Looks up the tour station linked to the hovered POI and sends it BeginIndicateHover or
        // EndIndicateHover with the argument false.
        POIBehaviour poiBehaviourOfTheHoveredPoi =
            m_selectedCollider.GetComponentInParent<POIBehaviour>();
        GameObject stationGameObject =
            GlobalManager.Instance.TourManager.GetStationGameObject(poiBehaviourOfTheHoveredPoi.poi);

        if (stationGameObject)
        {
            stationGameObject.SendMessage(start ? "BeginIndicateHover" : "EndIndicateHover", false,
                SendMessageOptions.DontRequireReceiver);
        }
    }

    private void UpdateOverlay()
    {
        // Polls the mouse for overlay types only, casting from the overlay camera through the
        // mouse position.
        if (m_useType != UseType.Overlay && m_useType != UseType.OverlayDesktop) return;

        Ray realRay = m_camera.ScreenPointToRay(InputManager.Instance.MousePosition);

        // Until the tactile first interaction is done, the screen is raycast for hovering and
        // clicks. After that, the mouse only feeds clicks and the tactile behaviour.
        if (!m_tactileScreenBehaviour.FirstInteractionIsDone)
        {
            if (Physics.Raycast(realRay, out RaycastHit raycastHitImpactPoint, m_maxDistanceToCastRay,
                    m_screenLayerMask.value))
            {
                // The screen hit is converted into a plan-camera ray before the POI and model
                // raycast.
                m_calculatedRay = CalculateRayOverlay(raycastHitImpactPoint);

                RaycastUpdateWhileDesktopOverlay(m_calculatedRay, raycastHitImpactPoint);

                // Only colliders whose name contains "Screen" take clicks and tactile input; other
                // hits on the screen layer clear hover.
                if (raycastHitImpactPoint.collider.gameObject.name.Contains("Screen"))
                {
                    // Mouse position turned into a world point at the main canvas plane distance,
                    // as the tactile behaviour expects.
                    Vector3 mousePositionConvertedToScreenPoint =
                        m_camera.ScreenToWorldPoint(new Vector3(InputManager.Instance.MousePosition.x,
                            InputManager.Instance.MousePosition.y,m_mainCanvas.planeDistance));


                    bool firstClick = false;
                    // firstClick is true only on the frame of mouse-down, which also starts the
                    // click timer.
                    if (InputManager.Instance.GetMouseButtonDown(0))
                    {
                        m_clickStartTime = Time.time;

                        firstClick = true;
                    }

                    OnClickActionOverlayTimed();

                    if (m_tactileScreenBehaviour)
                        m_tactileScreenBehaviour.CheckOverlayTactile(mousePositionConvertedToScreenPoint,
                            firstClick);

                    // Mouse-move input is kept off every frame the mouse stays over the screen.
                    InputManager.ActivateMouseMoveInput(false);
                }
                else
                {
                    ResetHovering(false);
                }
            }
            else
            {
                ResetHovering(false);
            }
        }
        else
        {
            Vector3 mousePositionConvertedToScreenPoint =
                m_camera.ScreenToWorldPoint(new Vector3(InputManager.Instance.MousePosition.x,
                    InputManager.Instance.MousePosition.y,m_mainCanvas.planeDistance));

            OnClickActionOverlayTimed();

            if (m_tactileScreenBehaviour)
                m_tactileScreenBehaviour.CheckOverlayTactile(mousePositionConvertedToScreenPoint, false);
        }
    }

    private void OnClickActionOverlayTimed()
    {
        // A click is a mouse-up within 0.25 s of the last mouse-down. Down at 3.00 and up at 3.20
        // opens the menu; up at 3.40 does not.
        if (InputManager.Instance.GetMouseButtonUp(0) && Time.time - m_clickStartTime <= 0.25)
            OnClickActionOverlay();
    }

    private void NewHoveredObjectOverlay(RaycastHit raycastHit, bool isPoi)
    {
        NewHoveredObject(isPoi, raycastHit.point);
    }

    private void RaycastUpdateWhileDesktopOverlay(Ray calculatedRay, RaycastHit raycastHit)
    {
        // A new 30-slot buffer each call. Unused slots hold default hits with no transform, which
        // FindClosestHitInPlane skips; hits beyond 30 are dropped.
        RaycastHit[] hits = new RaycastHit[30];

        if (Physics.RaycastNonAlloc(calculatedRay, hits, m_maxDistanceToCastRay, m_interactableObjectsLayerMask) > 0)
        {
            // When no hit is usable, the previous hover state is left unchanged.
            if (!FindClosestHitInPlane(hits, out m_hit)) return;

            if (m_hit.collider.gameObject.layer == LayerMask.NameToLayer("Pano_Keyplan"))
            {
                HoveringPoiOverlay(m_hit.collider, raycastHit);
            }
            else if (m_hit.collider.gameObject.layer == LayerMask.NameToLayer("3D_Models_Keyplan"))
            {

                HoverModelOverlay(m_hit.collider, raycastHit);
            }
        }
        else
        {
            // Nothing interactable is under the mouse, but it is still on the screen, so the state
            // becomes None.
            ResetHovering(true);
        }
    }

    /// <summary>
    /// Set by the hand hover messages below; while true, VR raycast updates on the plan are
    /// skipped.
    /// </summary>
    private bool m_isHandHovering = false;


    private void OnHandHoverBegin(Hand hand)
    {
        m_isHandHovering = true;
    }

    private void HoverModelOverlay(Collider hitCollider, RaycastHit raycastHit)
    {
        // Same rebuild-every-frame order as HoveringPoiOverlay, but for models.
        ResetHovering(true);
        m_previousHoveredObjectType = m_hoveredObjectType;
        m_hoveredObjectType = HoveredObjectType.Model;
        m_selectedCollider = hitCollider;
        NewHoveredObjectOverlay(raycastHit, false);
    }

    private void OnHandHoverEnd(Hand hand)
    {
        m_isHandHovering = false;
    }

    private Ray CalculateRayOverlay(RaycastHit raycasthit)
    {
        // The overlay ray comes from the screen hit point and the transform of the screen collider
        // that was hit.
        Vector3 raycasthitImpactPoint = raycasthit.point;
        Transform targetTransform = raycasthit.collider.transform;

        return CalculateRayBasedOnPositionAndTarget(targetTransform, raycasthitImpactPoint);
    }

    private void OnClickActionOverlay()
    {
        OnClickAction();
    }

    private void OnClickActionWorld(HandRaycastForUI.RaycastStruct raycastStruct, bool isVr)
    {
        // On projection screens the menu is then moved to the pointer's hit point, pushed off the
        // surface by the forward offset.
        OnClickAction();

        if (MenuBehaviour && m_useType == UseType.ProjectionScreen)
            MenuBehaviour.transform.position = raycastStruct.e.hitPoint +
                                               transform.TransformVector(m_localForwardDisplacementForSelectionMenu)
                                                   .normalized * m_realDistanceBetweenTooltipAndScreen;
    }

    private void RaycastUpdateWhileDesktopWorld(HandRaycastForUI.RaycastStruct rayStr, Ray calculatedRay)
    {
        RaycastHit[] hits = new RaycastHit[30];

        // Same closest-hit selection as the overlay path, but with a fixed range of 100.
        if (Physics.RaycastNonAlloc(calculatedRay, hits, 100, m_interactableObjectsLayerMask) > 0)
        {
            if (!FindClosestHitInPlane(hits, out m_hit)) return;

            if (m_hit.collider.gameObject.layer == LayerMask.NameToLayer("Pano_Keyplan"))
            {
                m_previousHoveredObjectType = m_hoveredObjectType;
                m_hoveredObjectType = HoveredObjectType.Poi;

                HoveringPoiInDesktopWorld(rayStr);
            }
            else if (m_hit.collider.gameObject.layer == LayerMask.NameToLayer("3D_Models_Keyplan"))
            {
                m_previousHoveredObjectType = m_hoveredObjectType;
                m_hoveredObjectType = HoveredObjectType.Model;

                HoveringModelsInDesktopWorld(rayStr);
            }
        }
        else
        {
            ResetHovering(true);

            // Clicks are still checked on empty plan so that the coordinate teleport menu can
            // open.
            CheckForClickActionWorld(rayStr, false);
        }
    }

    private void HoveringPoiInDesktopWorld(HandRaycastForUI.RaycastStruct rayStr)
    {
        // The tooltip is only rebuilt when a different collider is hit, unlike the overlay path.
        if (m_hit.collider != m_selectedCollider)
        {
            NewHoveredObjectWorld(rayStr, true);
        }

        CheckForClickActionWorld(rayStr, false);
    }

    private void HoveringModelsInDesktopWorld(HandRaycastForUI.RaycastStruct rayStr)
    {
        // The model path requires a tooltip prefab and canvas, while the desktop POI path does not
        // check them.
        if (!m_hoveringTooltipPrefab || !m_tooltipCanvas) return;

        if (m_hit.collider != m_selectedCollider)
        {
            NewHoveredObjectWorld(rayStr, false);
        }

        CheckForClickActionWorld(rayStr, false);
    }

    private void RaycastUpdateWhileVrWorld(HandRaycastForUI.RaycastStruct rayStr, Ray calculatedRay)
    {
        // While a hand is hovering this object directly, plan raycasts are skipped and hover state
        // is frozen.
        if(m_isHandHovering) return;
        
        RaycastHit[] hits = new RaycastHit[30];

        m_selectingHand = rayStr.hand;

        if (Physics.RaycastNonAlloc(calculatedRay, hits, 100, m_interactableObjectsLayerMask) != 0)
        {
            if (!FindClosestHitInPlane(hits, out m_hit)) return;

            m_selectingHand = rayStr.hand;

            if (m_hit.collider.gameObject.layer == LayerMask.NameToLayer("Pano_Keyplan"))
            {
                m_previousHoveredObjectType = m_hoveredObjectType;
                m_hoveredObjectType = HoveredObjectType.Poi;

                HoveringPoiInVrWorld(rayStr);
            }
            else if (m_hit.collider.gameObject.layer == LayerMask.NameToLayer("3D_Models_Keyplan"))
            {
                m_previousHoveredObjectType = m_hoveredObjectType;
                m_hoveredObjectType = HoveredObjectType.Model;

                HoveringModelsInVrWorld(rayStr);
            }
        }
        else
        {
            // With nothing hit, the hand ray is returned to its normal direction before the hover
            // is cleared.
            StopMagnetism(rayStr);

            ResetHovering(true);

            CheckForClickActionWorld(rayStr, true);
        }
    }

    private void HoveringPoiInVrWorld(HandRaycastForUI.RaycastStruct rayStr)
    {
        if (!m_hoveringTooltipPrefab || !m_tooltipCanvas) return;

        // Magnetism runs before the tooltip is handled, so this frame's tooltip follows the
        // magnetized point.
        ApplyMagnetismOnCollider(rayStr);

        if (m_hit.collider != m_selectedCollider)
        {
            NewHoveredObjectWorld(rayStr, true);
        }

        CheckForClickActionWorld(rayStr, true);
    }

    private void HoveringModelsInVrWorld(HandRaycastForUI.RaycastStruct rayStr)
    {
        if (!m_hoveringTooltipPrefab || !m_tooltipCanvas) return;

        if (m_hit.collider != m_selectedCollider)
        {
            NewHoveredObjectWorld(rayStr, false);
        }

        CheckForClickActionWorld(rayStr, true);
    }


    private void CheckForClickActionWorld(HandRaycastForUI.RaycastStruct rayStr, bool isVr)
    {
        // Only one press timer at a time. VR starts it when a pinch begins, desktop on left
        // mouse-down.
        if (m_clickCoroutine != null) return;

        if (isVr
            ? rayStr.hand.GetGrabStarting(GrabTypes.Pinch) == GrabTypes.Pinch
            : InputManager.Instance.GetMouseButtonDown(0))
        {
            m_clickCoroutine = TimeCount(rayStr, isVr);
            StartCoroutine(m_clickCoroutine);
        }
    }

    private IEnumerator TimeCount(HandRaycastForUI.RaycastStruct rayStr, bool isVr)
    {
        // Polls once per frame for up to 0.25 s. A release in that time triggers the click action
        // and clears the tactile flags; holding longer sets IsLeftClicking and opens no menu. For
        // example, a pinch released after 0.1 s opens the menu, and one held for 0.4 s counts as a
        // drag.
        float timePassed = 0f;
        while (timePassed < 0.25f)
        {
            if (isVr
                ? rayStr.hand.GetBestGrabbingType(GrabTypes.Pinch) != GrabTypes.Pinch
                : !InputManager.Instance.GetMouseButton(0))
            {
                OnClickActionWorld(rayStr, isVr);
                m_clickCoroutine = null;

                if (m_tactileScreenBehaviour)
                {
                    m_tactileScreenBehaviour.FirstTactileInteractionDone = false;
                    m_tactileScreenBehaviour.IsLeftClicking = false;
                }

                yield break;
            }

            // The first check runs in the frame StartCoroutine is called; deltaTime is only added
            // after each yield.
            yield return null;
            timePassed += Time.deltaTime;
        }

        if (m_tactileScreenBehaviour) m_tactileScreenBehaviour.IsLeftClicking = true;
        m_clickCoroutine = null;
    }

    private void NewHoveredObjectWorld(HandRaycastForUI.RaycastStruct rayStr, bool isPoi)
    {
        NewHoveredObject(isPoi, rayStr.e.hitPoint);
    }

    private Ray CalculateRayWorld(HandRaycastForUI.RaycastStruct rayStr)
    {
        // The world ray uses the pointer event's hit point and target transform.
        var raycastHitImpactPoint = rayStr.e.hitPoint;
        var targetTransform = rayStr.e.target;

        return CalculateRayBasedOnPositionAndTarget(targetTransform, raycastHitImpactPoint);
    }

    public void DestroySelectedPOI()
    {
        // Works on the collider captured at click time and expects the POIBehaviour on its parent;
        // otherwise nothing is deleted.
        if (!m_selectedColliderWhenMenuOpened) return;

        POIBehaviour poiBehaviourOfTheHoveredPoi = m_selectedColliderWhenMenuOpened
            .gameObject
            .transform
            .parent
            .GetComponent<POIBehaviour>();

        if (!poiBehaviourOfTheHoveredPoi) return;

        GlobalManager.Instance.TourManager
            .DeletePOIViaBehaviour(poiBehaviourOfTheHoveredPoi);
    }


    private void ResetHovering(bool isStillHoveringScreen)
    {
        // true leaves the pointer on the screen over nothing (None); false means it has left the
        // screen (NotHovering).
        HoveredObjectType newHoveredType =
            isStillHoveringScreen ? HoveredObjectType.None : HoveredObjectType.NotHovering;

        // Mouse-move input is re-enabled only when the pointer leaves the screen from a state
        // other than NotHovering.
        if (m_hoveredObjectType != HoveredObjectType.NotHovering && !isStillHoveringScreen)
            InputManager.ActivateMouseMoveInput(true);

        // The old type is recorded before clearing, so the station's EndIndicateHover is still
        // sent when a POI was hovered.
        m_previousHoveredObjectType = m_hoveredObjectType;
        m_hoveredObjectType = newHoveredType;

        // With no selected collider only the type changes, and the hovering tooltip is not
        // destroyed here.
        if (!m_selectedCollider)
            return;

        m_selectedCollider.SendMessage("Released", SendMessageOptions.DontRequireReceiver);
        if (m_previousHoveredObjectType == HoveredObjectType.Poi)
        {
            SendMessageToStationGameObject(false);
        }

        m_selectedCollider = null;

        if (m_currentHoveringTooltip)
        {
            GameObjectUtil.Destroy(m_currentHoveringTooltip);
        }
    }


    private void OnClickAction()
    {
        // Snapshot of the hover state, so the menu callbacks keep the clicked target even as the
        // hover moves on.
        m_selectedColliderWhenMenuOpened = m_selectedCollider;
        m_objectHoveredNameWhenMenuOpened = m_objectHoveredName;
        m_hitPositionInWorldWhenMenuOpened = m_hit.point;

        bool desktopMode = m_useType != UseType.World;

        CustomMenuableButton button = new CustomMenuableButton(() =>
        {
            GameObjectUtil.Destroy(MenuBehaviour.gameObject);
            OnTeleportAction();
        }, "Se téléporter", isControlledByConfirmationMenu: false,
            forceOverrideDesktop: desktopMode);

        // Header is the hovered name when something is selected; on empty plan it is replaced by
        // coordinates below.
        string tooltipHeaderText = m_selectedCollider
            ? m_objectHoveredNameWhenMenuOpened
            : "";
        
        switch (m_hoveredObjectType)
        {
            // Clicking empty plan teleports to the last ray's viewport point, with a height taken
            // from the plan metadata. When the altitudes are unusable no menu is built, but the
            // metric below is still counted.
            case HoveredObjectType.NotHovering or HoveredObjectType.None:

                if (m_allowTeleportationOnPlan)
                {
                    Vector3 result = GetRealPointFromRay();

                    bool isClickValid = GetAltitudeOnDirectClick(ref result, out string localisation);
                    if (!isClickValid)
                        break;

                    tooltipHeaderText = localisation;
                    
                    // Projection screens then place the menu in front of this object's centre
                    // rather than at the pointer.
                    if (m_useType == UseType.ProjectionScreen)
                    {
                        BuildCustomTeleportationTooltip(result, tooltipHeaderText);

                        if (MenuBehaviour)
                        {
                            MenuBehaviour.transform.position = transform.position +
                                                               transform.TransformVector(
                                                                       m_localForwardDisplacementForSelectionMenu)
                                                                   .normalized *
                                                               m_realDistanceBetweenTooltipAndScreen;
                        }
                    }
                    else
                    {
                        BuildCustomTeleportationTooltip(result, tooltipHeaderText);
                    }
                }


                break;
            case HoveredObjectType.Poi:
                // Only user-defined POIs get the extra delete button, and it is gated by the
                // confirmation text.
                POIBehaviour poiBehaviourOfTheHoveredPoi = m_selectedColliderWhenMenuOpened
                    .transform.parent
                    .GetComponent<POIBehaviour>();

                VsPOI poiUsed = null;
                if (poiBehaviourOfTheHoveredPoi) poiUsed = poiBehaviourOfTheHoveredPoi.poi;

                if (poiUsed is UserDefinedPOI)
                {
                    CustomMenuableButton button2 = new CustomMenuableButton(() =>
                    {
                        GameObjectUtil.Destroy(MenuBehaviour.gameObject);
                        DestroySelectedPOI();
                    }, "Supprimer PoI", isControlledByConfirmationMenu: true,
                        forceOverrideDesktop: desktopMode);

                    BuildMenu(m_menuTooltipPrefab, MenuableMode.Keyplan,
                        tooltipHeaderText,
                        () => { GameObjectUtil.Destroy(MenuBehaviour.gameObject); },
                        "Êtes-vous sûr de vouloir supprimer le PoI choisi ?",
                        button, button2);
                }
                else
                {
                    BuildMenu(m_menuTooltipPrefab, MenuableMode.Keyplan,
                        tooltipHeaderText,
                        () => { GameObjectUtil.Destroy(MenuBehaviour.gameObject); }, "", button);
                }

                break;
            case HoveredObjectType.Model:
                // Models get only the teleport button.
                BuildMenu(m_menuTooltipPrefab, MenuableMode.Keyplan,
                    tooltipHeaderText,
                    () => { Destroy(MenuBehaviour.gameObject); }, "", button);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Only menus whose component is a KeyplanTooltipSubMenuBehaviour get the first-teleport
        // hint; the cast yields null for others.
        if (s_needFirstTeleportTeleport)
            (MenuBehaviour as KeyplanTooltipSubMenuBehaviour)?.InitializeTeleportTooltip();

        // Counted once per click, whether or not a menu was built.
        LicenseGlobalManager.Instance.UnitIncrementMetrics(LicenseMetrics.Metrics.PlanTool);
    }

    private void TeleportToTarget(bool isPoi, Vector3 targetPos, Vector3 posToFace, Model3DInfo info)
    {
        // POIs pass an empty name and POINT_CLOUD_MODE; models pass their name and the app state
        // of their import item, so info must be non-null for models.
        string overview_name = isPoi ? "" : info.GetName();
        PossibleStates overview_state = isPoi ? PossibleStates.POINT_CLOUD_MODE : info.ImportItem.AppState;


        GlobalManager.Instance.UserManager
            .TeleportPlayerAndFacePosition(
                targetPos, posToFace, m_selectedColliderWhenMenuOpened.gameObject,
                overview_name, overview_state);
    }

    private void OnTeleportAction()
    {
        // Cleared before any check, so even a teleport that goes nowhere ends the first-teleport
        // hints.
        s_needFirstTeleportTeleport = false;

        if (!m_selectedColliderWhenMenuOpened) return;

        POIBehaviour poiBehaviourOfTheHoveredPoi = m_selectedColliderWhenMenuOpened.transform
            .GetComponentInParent<POIBehaviour>();

        Vector3 positionToTeleportTo = Vector3.zero;
        Vector3 posToFace = Vector3.negativeInfinity;

        Model3DInfo info = m_selectedColliderWhenMenuOpened.GetComponent<Model3DInfo>();
        
        // Non-POI targets teleport only when they are models whose representation target is an
        // RvDEItem. The spot lies outside the bounds near the clicked point and faces the bounds
        // centre; other objects do nothing.
        if (!poiBehaviourOfTheHoveredPoi)
        {
            if (info && info.Representation.target is RvDEItem)
            {
                positionToTeleportTo =
                    Model3DManager.CalculateBestPositionToTeleportToBasedOnTheExtentsOfTheCollider(
                        m_selectedColliderWhenMenuOpened.bounds, m_hitPositionInWorldWhenMenuOpened,
                        m_minDistanceToBounds);
                posToFace = m_selectedColliderWhenMenuOpened.bounds.center;
            }
            else
            {
                return;
            }
        }
        else
        {
            // A POI teleports to its stored position, and posToFace stays negative infinity.
            positionToTeleportTo = poiBehaviourOfTheHoveredPoi.poi.Position;
        }

        // The POIBehaviour converts to bool through Unity object truthiness, choosing the POI
        // arguments.
        TeleportToTarget(poiBehaviourOfTheHoveredPoi, positionToTeleportTo, posToFace, info);

        
        // After a POI teleport, the key plan shows the models of the best project floor of the
        // POI's room.
        if (poiBehaviourOfTheHoveredPoi)
        {
            if (poiBehaviourOfTheHoveredPoi.poi != null)
            {
                if (poiBehaviourOfTheHoveredPoi.poi.Floor)
                {
                    GlobalManager.Instance.RoomManager
                        .ShowModelsOnKeyPlanForFloor(poiBehaviourOfTheHoveredPoi.poi.Room.GetBestProjectFloor(), true);
                }
            }
        }
    }

    public void MoveCamera(Vector3 moveVector)
    {
        // For example, with a factor of 2, a move of (0.4, 0.2, 0) becomes (0.2, 0.1, 0) and is
        // negated before it is passed on.
        moveVector /= m_conversionFromLocalVectorToMeshRelatedDisplacementInPercentage;
        m_keyPlanBehaviour.MoveCameraFromProportionalCoordinates(-moveVector);
    }

    private void ChangeCameraToFreeMode()
    {
        // Called on the tactile first interaction, so the plan camera stops any other mode once
        // the user drags it.
        m_keyPlanBehaviour.ChangeCameraMode(KeyPlanCameraBehaviour.OrthoCameraMode.Free);
    }

    private void StopMagnetism(HandRaycastForUI.RaycastStruct rayStr)
    {
        // Only a VSHand with an active UI raycast can have its ray restored.
        if (!(rayStr.hand is VSHand vsHand)) return;

        if (!vsHand.ActiveRaycastForUI) return;

        vsHand.ActiveRaycastForUI.ReturnToStandardRayDirection();
        m_isMagnetismApplied = false;
    }

    private void ApplyMagnetismOnCollider(HandRaycastForUI.RaycastStruct rayStr)
    {
        // Bends the hand's UI ray towards the plan position of the hovered object's pivot, so the
        // pointer snaps onto small POIs. The direction is converted into the hand's local space
        // because RayDirection is expressed there.
        if (m_selectingHand is not VSHand vsHand) return;

        HandRaycastForUI handRaycastForUI = vsHand.ActiveRaycastForUI;

        Vector3 handPosition = handRaycastForUI.GetOrigin();

        m_magnetismPositionOnKeyPlan =
            GetPositionOnKeyPlanBasedOnRealPosition(m_hit.transform.position, rayStr);

        Vector3 positionToBeFacedNormalized = (m_magnetismPositionOnKeyPlan - handPosition).normalized;

        positionToBeFacedNormalized =
            vsHand.transform.InverseTransformDirection(positionToBeFacedNormalized);

        handRaycastForUI.RayDirection = positionToBeFacedNormalized;

        m_isMagnetismApplied = true;
    }

    public void PlanChanged(GameObject plan)
    {
        // Null plans and plans without PlanMetadata are ignored, keeping the previous metadata.
        if (!plan) return;

        PlanMetadata planMetadata = plan.GetComponent<PlanMetadata>();
        if (!planMetadata) return;

        m_planMetadata = planMetadata;
    }

    private Vector3 GetPositionOnKeyPlanBasedOnRealPosition(Vector3 realPosition,
        HandRaycastForUI.RaycastStruct rayStr)
    {
        // Maps a world point the other way from CalculateRayBasedOnPositionAndTarget: world, then
        // plan viewport, then proportion of the UV range, then offset from the screen centre. With
        // UVs 0..1, viewport x 0.75 and screen width 2: (0.75 - 0.5) * 2 = 0.5 along the right
        // axis.
        Transform thisObjTransform = transform;

        Vector3 viewportPoint = m_planCamera.WorldToViewportPoint(realPosition);

        float x = Mathf.InverseLerp(m_minUV.x, m_maxUV.x, viewportPoint.x);
        float y = Mathf.InverseLerp(m_minUV.y, m_maxUV.y, viewportPoint.y);

        Vector2 convertedHitPoint = (new Vector2(x, y) - new Vector2(0.5f, 0.5f)) *
                                    new Vector2(m_screenSize.x, m_screenSize.y);

        return thisObjTransform.position +
               convertedHitPoint.x * thisObjTransform.TransformVector(m_textureRightVectorInLocalSpace) +
               convertedHitPoint.y * thisObjTransform.TransformVector(m_textureUpVectorInLocalSpace);
    }

    /// <summary>
    ///     Calcul the equivalent world position of a point on the keyPlan, which will be used as the origin of the desired ray
    /// </summary>
    /// <param name="target">the target, typically a collider</param>
    /// <param name="coords">the position on the keyPlan</param>
    /// <returns>the ray desired, cast from the conversion result of coords</returns>
    private Ray CalculateRayBasedOnPositionAndTarget(Transform target, Vector3 coords)
    {
        // A null target yields a default Ray.
        if (!target) return new Ray();

        // Local x,y divided by the screen size and shifted by 0.5 give a 0..1 proportion. For
        // example, local x 0.5 with width 2 gives 0.75, which is then lerped into the UV range.
        Vector2 m_v2coords = (Vector2)target.InverseTransformPoint(coords) /
                             new Vector2(m_screenSize.x, m_screenSize.y) +
                             new Vector2(0.5f, 0.5f);

        float x = Mathf.Lerp(m_minUV.x, m_maxUV.x, m_v2coords.x);
        float y = Mathf.Lerp(m_minUV.y, m_maxUV.y, m_v2coords.y);

        // Depth 1 gives a point one unit in front of the plan camera; it is also stored for clicks
        // on empty plan.
        Vector3 viewportOrigin = m_planCamera.ViewportToWorldPoint(new Vector3(x, y, 1));
        m_realWorldPositionFromRay = viewportOrigin;

        Transform planCameraTransform = m_planCamera.transform;

        // The origin is moved to the camera's height and the ray follows the camera's forward
        // direction, so everything under that spot can be hit.
        return new Ray(new Vector3(viewportOrigin.x, planCameraTransform.position.y, viewportOrigin.z),
            planCameraTransform.forward);
    }

    /// <summary>
    ///     Act like Physics.Raycast but return the collider which has the lowest horizontal distance between the hit
    ///     point and its position.
    /// AFTER, will check if the closest model is 2X closer than the closest PoI
    /// [ direction based targetting for more specific collider selection ]
    /// </summary>
    /// <param name="hits"></param>
    /// <param name="hit"></param>
    private bool FindClosestHitInPlane(RaycastHit[] hits, out RaycastHit hit)
    {
        // Returns false with a default hit for a null or empty array; otherwise it must find at
        // least one hit on the two layers.
        if (hits.IsNullOrEmpty())
        {
            hit = new RaycastHit();
            return false;
        }

        hit = hits[0];
        float distanceFromPlanCameraOfClosestPano = float.MaxValue;
        float distanceFromPlanCameraOfClosestModel = float.MaxValue;


        int indexPano = LayerMask.NameToLayer("Pano_Keyplan");
        int indexModel = LayerMask.NameToLayer("3D_Models_Keyplan");

        RaycastHit closestPanoHit = new RaycastHit();
        RaycastHit closestModelHit = new RaycastHit();
        float distanceConsidered = float.MaxValue;
        bool isPano = false;

        // Keeps, per layer, the hit whose point is horizontally nearest its object's pivot (y
        // zeroed), ignoring slots without a transform and other layers.
        foreach (RaycastHit h in hits)
        {
            Transform target = h.transform;

            if (target)
            {
                int layer = target.gameObject.layer;

                if (layer == indexPano)
                {
                    distanceConsidered = distanceFromPlanCameraOfClosestPano;
                    isPano = true;
                }
                else if (layer == indexModel)
                {
                    distanceConsidered = distanceFromPlanCameraOfClosestModel;
                    isPano = false;
                }
                else
                {
                    continue;
                }

                Vector3 hitPoint = h.point;
                hitPoint.y = 0;
                Vector3 targetPosition = target.position;
                targetPosition.y = 0;

                float targetDistance = Vector3.Distance(hitPoint, targetPosition);
                if (targetDistance < distanceConsidered)
                {
                    if (isPano)
                    {
                        closestPanoHit = h;
                        distanceFromPlanCameraOfClosestPano = targetDistance;
                    }

                    else
                    {
                        closestModelHit = h;
                        distanceFromPlanCameraOfClosestModel = targetDistance;
                    }
                }
            }
        }

        Transform closestPanoHitTarget = closestPanoHit.transform;
        Transform closestModelHitTarget = closestModelHit.transform;

        // When both layers have a hit, the model wins only if it is at least twice as close. Model
        // 0.3 against POI 0.8 gives 0.6 ≤ 0.8, so the model wins; model 0.5 gives 1.0 > 0.8, so
        // the POI wins.
        if (closestPanoHitTarget && closestModelHitTarget)
        {
            hit = 2 * distanceFromPlanCameraOfClosestModel <= distanceFromPlanCameraOfClosestPano
                ? closestModelHit
                : closestPanoHit;
        }
        else if (closestModelHitTarget)
        {
            hit = closestModelHit;
        }
        else if (closestPanoHitTarget)
        {
            hit = closestPanoHit;
        }
        else return false;

        return true;
    }

    private bool m_hasAlreadyNotifiedInabilityToTeleportViaPlan = false;
    private PlanMetadata m_planMetadata;
    private IEnumerator m_timedDisplayedMessageCoroutine;

    private bool GetAltitudeOnDirectClick(ref Vector3 result, out string headerText)
    {
        // Without plan metadata no altitude is known, so the click is invalid.
        if (!m_planMetadata)
        {
            headerText = "";
            return false;
        }

        Vector3 altitudes = new Vector3(m_planMetadata.Floor.AltitudeRange.Item1, m_planMetadata.Floor.AltitudeRange.Item2, m_planMetadata.Floor.AltitudeRange.Item3);
        // When the first altitude equals -10000, the second altitude plus the player's eye height
        // is used; if that second one is float.MinValue, the click is rejected.
        if (altitudes.x.Equals(-10000))
        {
            if (altitudes.y.Equals(float.MinValue))
            {
                // The notification is shown once per instance, but the timed warning restarts on
                // every rejected click.
                if (!m_hasAlreadyNotifiedInabilityToTeleportViaPlan)
                {
                    NotificationManager.Get()
                        .CreateNotification("Les altitudes dans votre plan sont incorrectes ou n'existent pas.");
                    m_hasAlreadyNotifiedInabilityToTeleportViaPlan = true;
                }

                if (m_timedDisplayedMessageCoroutine != null)
                {
                    StopCoroutine(m_timedDisplayedMessageCoroutine);
                    m_timedDisplayedMessageCoroutine = null;
                }

                // Restarts a 5-second display of the warning object, stopping any earlier timer
                // first.
                m_timedDisplayedMessageCoroutine = DisplayMessageForDefinedTime(5);
                StartCoroutine(m_timedDisplayedMessageCoroutine);

                headerText = "";
                return false;
            }

            result.y = altitudes.y + VSPlayer.Instance.eyeHeight;
        }
        else
        {
            // Otherwise the first altitude is used directly as the height.
            result.y = altitudes.x;
        }


        // Shows the world z as "y" and the height as "z", with two decimals. For example, result
        // (1.5, 2, 3.25) gives "x : 1.50; y : 3.25; z : 2.00".
        headerText = "x : " + result.x.ToString("F") + "; y : " +
                     result.z.ToString("F") + "; z : " + result.y.ToString("F");
        
        return true;
    }

    private IEnumerator DisplayMessageForDefinedTime(float time)
    {
        // With no warning object assigned, it only clears its handle.
        if (!m_inabilityToTeleportViaPlanWarning)
        {
            m_timedDisplayedMessageCoroutine = null;
            yield break;
        }

        m_inabilityToTeleportViaPlanWarning.SetActive(true);
        // Real-time wait, so the warning lasts 5 s even when the time scale changes.
        yield return new WaitForSecondsRealtime(time);
        m_inabilityToTeleportViaPlanWarning.SetActive(false);


        m_timedDisplayedMessageCoroutine = null;
    }


    private void DisplayInfo()
    {
    }


    private enum HoveredObjectType
    {
        NotHovering,
        None,
        Poi,
        Model
    }

    /// <summary>
    /// Decides how cameras are resolved, whether the mouse is polled in Update, which mouse-move
    /// input changes apply, and where menus are placed.
    /// </summary>
    public enum UseType
    {
        World,
        Overlay,
        OverlayDesktop,
        ProjectionScreen,
        RoomScreen
    }

    public Vector3 GetRealPointFromRay()
    {
        // The value is only as fresh as the last ray computation.
        return m_realWorldPositionFromRay;
    }

    private void RescaleAndRepositionCurrentHoveringTooltip(HandRaycastForUI.RaycastStruct rayStr)

    {
        // Called every world update to keep the hovering tooltip sized for the viewer's distance
        // and placed at the pointer.
        if (!m_currentHoveringTooltip || !m_tooltipCanvas) return;

        Transform currentHoveringTooltipTransform = m_currentHoveringTooltip.transform;

        // Follows the magnetized plan point when magnetism ran this frame, otherwise the pointer's
        // hit point.
        Vector3 positionToPutTheTooltipOn =
            m_isMagnetismApplied ? m_magnetismPositionOnKeyPlan : rayStr.e.hitPoint;

        Transform m_toolTipTransform = m_tooltipCanvas.transform;

        // Projecting into canvas space and zeroing z keeps the tooltip on the canvas plane.
        Vector3 coordCanvas = m_toolTipTransform.InverseTransformPoint(positionToPutTheTooltipOn);

        coordCanvas.z = 0;

        positionToPutTheTooltipOn = m_toolTipTransform.TransformPoint(coordCanvas);

        float thisLossyScale = transform.lossyScale.x;


        float factorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay =
            MathematicsUtils.GetFactorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay(
                VSPlayer.Instance.GetCurrentCameraTransform(), positionToPutTheTooltipOn, m_minDistancePlayer, m_maxDistancePlayer, m_minLocalScale,
                m_maxLocalScale);


        // Dividing by this object's lossy x scale cancels the screen's own scale, so the factor
        // sets the apparent size.
        currentHoveringTooltipTransform.localScale =
            Vector3.one * factorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay /
            thisLossyScale;

        // The upward offset grows with the same factor, so bigger tooltips sit further above the
        // point.
        currentHoveringTooltipTransform.position = positionToPutTheTooltipOn +
                                                   transform
                                                       .TransformVector(m_localUpwardDisplacementForHoveringTooltip) *
                                                   factorProportionalToDistanceBetweenCameraAndObjectForSmoothDisplay;
    }
}
