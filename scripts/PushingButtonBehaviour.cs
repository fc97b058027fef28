/*
 * A pressable button that raises its _push event when a hand releases a grab on it, or, for
 * buttons with a forward movement, partway through an animated press of its mesh. Hovering
 * switches the material to the hovered colour, and leaving or disabling restores the idle colour,
 * except while the linked ScreenshotBehaviour is capturing. On desktop, a grab released within 0.2
 * seconds also counts as a press, and a right click that raycasts onto this object toggles the
 * optional menu. m_movingCoroutine holds the single running press animation, so a new grab can
 * stop it first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;

public class PushingButtonBehaviour : ContextualMenuBehaviour
{
    #region Variables

    #region Exposed to the inspector
    // Screenshot
    [SerializeField] private ScreenshotBehaviour _behaviour;

    [SerializeField] private bool b_hasContinuePressing; // is this buttonas the capacity to be pushed continuously (when the user keeps the button pressed)
    [SerializeField] private GameObject m_menu;

    // Colors
    [SerializeField] private Color _color;
    [SerializeField] private Color m_hoveredColor;
    [SerializeField] private Material m_buttonMaterial;
    // Behaviour
    [SerializeField] private Transform progressBarReferenceFrame;
    [SerializeField] private Vector3 progressBarDisplacementAxis = -Vector3.forward;
    [SerializeField] private Vector3 progressBarLocalPosition = Vector3.zero;

    public bool m_hasAForwardMovementWhenPushing;
    private IEnumerator m_movingCoroutine;
    [SerializeField] private GameObject m_buttonMesh;
    [SerializeField] private bool m_interactableWhenMenuIsOpen;
    public float m_timeOfPushInSeconds = 0.5f;
    public float m_pushedDistance = 0.003f; // z coordinate in Thumb mesh when button is pushed
    public float m_unpushedDistance = 0.001f;

    /// <summary>
    /// These two fields are desktop-only. m_lastGrabTime is the real time of the last attach. Once
    /// m_canBeGrabbed is set, desktop presses go through the detach timing instead of grab release
    /// and pointer down.
    /// </summary>
    private double m_lastGrabTime;
    private bool m_canBeGrabbed;
    
    // Events
    [Serializable]
    public class OnPush : UnityEvent { }
    public OnPush _push = new OnPush();
    #endregion

    #endregion
    
    /// <summary>
    /// Finds the material to tint when none is assigned: first the Renderer on m_buttonMesh, then
    /// this object's first MeshRenderer material, then the ToolRenderingInfo bounding-box renderer
    /// if it is a MeshRenderer. The idle colour is then applied.
    /// </summary>
    private void Awake()
    {
        if (!m_buttonMaterial)
        {
            if (m_buttonMesh)
            {
                if (m_buttonMesh.GetComponent<Renderer>())
                    m_buttonMaterial = m_buttonMesh.GetComponent<Renderer>().material;
            }
            else
            {
                var meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (meshRenderer)
                {
                    m_buttonMaterial = meshRenderer.materials[0];
                }
                else
                {
                    var toolRenderingInfo = gameObject.GetComponent<ToolRenderingInfo>();
                    if (toolRenderingInfo)
                    {
                        meshRenderer = toolRenderingInfo.m_boundingBoxRenderer as MeshRenderer;
                        if (meshRenderer)
                        {
                            m_buttonMaterial = meshRenderer.material;
                        }
                    }
                }
            }
        }

        if (m_buttonMaterial) m_buttonMaterial.color = _color;
    }
    protected void OnAttachedToHand(Hand hand)
    {
        if (!Script.VSPlayer.Instance.IsVRMode())
        {
            m_canBeGrabbed = true;
            m_lastGrabTime = Time.realtimeSinceStartupAsDouble;
        }
    }

    protected void OnDetachedFromHand(Hand hand)
    {
        // A short click counts as a press: attaching at 10.00 s and detaching at 10.15 s gives
        // 0.15 < 0.2 and fires _push, while a 0.3 s hold does nothing.
        if (!Script.VSPlayer.Instance.IsVRMode() && Time.realtimeSinceStartupAsDouble - m_lastGrabTime < 0.2f)
        {
            m_lastGrabTime = 0;
            if (enabled) _push?.Invoke();
        }
            
    }

    protected override void HandHoverUpdate(Hand hand)
    {
        if (b_hasContinuePressing)
        {
            // Continuous-press buttons place the progress bar from the reference frame and set a
            // tenth-length displacement direction before the base hover update runs, so
            // progressBarReferenceFrame must be assigned.
            m_displayedBarPosition = progressBarReferenceFrame.TransformPoint(progressBarLocalPosition);
            m_displacementVectorForBar = transform.TransformVector(progressBarDisplacementAxis).normalized / 10;

            base.HandHoverUpdate(hand);
        }


        // A new grab stops any running press animation and, for moving buttons, starts a fresh one
        // from the mesh's current depth.
        if (hand.GetGrabStarting(m_grabType) == m_grabType)
        {
            if (m_movingCoroutine != null)
            {
                StopCoroutine(m_movingCoroutine);
                m_movingCoroutine = null;
            }
            if (m_hasAForwardMovementWhenPushing)
            {
                m_movingCoroutine = PushingCoroutine();
                StartCoroutine(m_movingCoroutine);
            }
        }
        else if (hand.GetGrabEnding(m_grabType) == m_grabType)
        {
            // Release fires only when all of these hold: the button does not move, no capture or
            // loading is in progress, the menu is closed or allowed while open, the mode is VR or
            // the button was not yet grabbed on desktop, and the component is enabled.
            if (!m_hasAForwardMovementWhenPushing && (!_behaviour || (_behaviour && !_behaviour.IsTakingAPicture))
                                                  && !IsLoading
                                                  && ((m_menu && m_menu.activeInHierarchy && m_interactableWhenMenuIsOpen) || (!m_menu || !m_menu.activeInHierarchy))
                                                  && (!m_canBeGrabbed || Script.VSPlayer.Instance.IsVRMode())
                                                  && enabled
                ) _push.Invoke();
        }
        else if (m_buttonMaterial && m_buttonMaterial.color != m_hoveredColor)
        {
            if (!_behaviour || (_behaviour && !_behaviour.IsTakingAPicture))
            {
                m_buttonMaterial.color = m_hoveredColor;
            }
        }

        // A desktop right click counts only if the ray from the mouse through the current desktop
        // camera hits this object's own collider.
        if (!Script.VSPlayer.Instance.IsVRMode() && Script.InputManager.Instance.GetMouseButtonDown(1) && Physics.Raycast(Script.VSPlayer.Instance.GetCurrentDesktopCamera().ScreenPointToRay(Script.InputManager.Instance.MousePosition), out RaycastHit hit) && hit.collider.gameObject == gameObject)
        {
            ToggleMenu();
        }   
    }

    private IEnumerator PushingCoroutine()
    {
        if(!m_buttonMesh) yield break;
        // The step is in units per second, not per frame: with the defaults, (0.003 − 0.001) / 0.5
        // = 0.004, so each leg takes about half a second whatever the frame rate.
        var step = (m_pushedDistance - m_unpushedDistance) / m_timeOfPushInSeconds;
        while (m_buttonMesh.transform.localPosition.z < m_pushedDistance)
        {
            m_buttonMesh.transform.localPosition += Vector3.forward * step * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        if ((!_behaviour || (_behaviour && !_behaviour.IsTakingAPicture)) && !IsLoading)
        {
            // Fires at full depth, and only with the menu closed, no capture or loading running,
            // and the component enabled.
            if ((!m_menu || (m_menu && !m_menu.activeInHierarchy)) && enabled) _push.Invoke();
        }

        while (m_buttonMesh.transform.localPosition.z > m_unpushedDistance)
        {
            m_buttonMesh.transform.localPosition -= Vector3.forward * step * Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        m_buttonMaterial.color = _color;


        // Clearing the handle lets HandHoverUpdate see that no animation is running.
        m_movingCoroutine = null;
    }
    protected override void OnHandHoverEnd(Hand hand)
    {
        base.OnHandHoverEnd(hand);
        if (m_buttonMaterial)
        {
            if (!_behaviour || (_behaviour && !_behaviour.IsTakingAPicture))
            {
                m_buttonMaterial.color = _color;
            }
        }
    }

    protected override void Open()
    {
        base.Open();
        if (m_menu && !m_menu.activeInHierarchy)
        {
            m_menu.SetActive(true);
        }
    }

    protected override void Close()
    {
        if (m_menu)
        {
            m_menu.SetActive(false);
        }
    }

    public void ToggleMenu()
    {
        // Opens when the menu exists and is inactive, and closes it when it is active; with no
        // menu assigned, it does nothing.
        if (m_menu && !m_menu.activeInHierarchy)
        {
            Open();
            return;
        }

        if (m_menu && m_menu.activeInHierarchy)
        {
            Close();
        }
    }

    public override void OnDisable()
    {
        if (m_buttonMaterial)
        {
            m_buttonMaterial.color = _color;
        }
        base.OnDisable();
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // On desktop after a grab, pointer-down is not passed on, which leaves the detach timing
        // as the only press path.
        if(m_canBeGrabbed && !Script.VSPlayer.Instance.IsVRMode()) return;
        base.OnPointerDown(eventData);
    }
}
