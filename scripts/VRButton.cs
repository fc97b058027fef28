/*
 * A Unity UI Button that can be pressed by a SteamVR hand grab, by a camera or hand raycaster, or
 * by an ordinary pointer click. Hand grabs are tracked across frames in m_grabStarted, m_grabEnded
 * and m_timeOfClick, and they count as a press only when released within m_clickTimer seconds.
 * Press starts m_waitEndOfActionCoroutine before it invokes onClick, and while that field is set
 * further presses are ignored. ForceDesktopOverride follows the player's mode through VSPlayer
 * events and InputManager; it blocks grab presses and desktop raycast clicks and allows pointer
 * clicks. When a Nova UIBlock is present, state colours are written to it instead of using the
 * base transition.
 */
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;
using Nova;
using Valve.VR.InteractionSystem;
using Script;

[System.Serializable]
[AddComponentMenu("Vr/VrButton")]
public class VRButton : Button, Script.Interfaces.ICameraRaycastable
{
    /// <summary>
    /// Gates only the raycast hover and click handlers; hand hover ignores it.
    /// </summary>
    [SerializeField] public bool m_isRaycastable = true;
    /// <summary>
    /// When true, Start subscribes to the VSPlayer mode events, OnDestroy unsubscribes, and
    /// OnEnable re-reads the mode from InputManager.
    /// </summary>
    [SerializeField] private bool m_adaptToPlayerCurrentType = true;
    [SerializeField] protected GrabTypes m_interactionType = GrabTypes.Pinch;
    /// <summary>
    /// Longest grab, in seconds, that still counts as a click; it is not serialized, so it cannot
    /// be changed in the inspector.
    /// </summary>
    protected float m_clickTimer = 0.5f;
    [SerializeField] protected bool click;
    [SerializeField] public bool hud;
    /// <summary>
    /// Set by SwitchToDesktop and cleared by SwitchToVR; while true, HandHoverUpdate and
    /// OnRaycastHoverClickDesktop do nothing and OnPointerClick is allowed through.
    /// </summary>
    [SerializeField] public bool ForceDesktopOverride;
    [SerializeField] private bool allowdesktop;

    /// <summary>
    /// Seconds accumulated from the frame a grab starts until it ends.
    /// </summary>
    protected float    m_timeOfClick;
    protected bool     m_grabStarted;
    protected bool     m_grabEnded;
    /// <summary>
    /// Non-null from a press or enable until the end of that frame; Press returns early while it is
    /// set.
    /// </summary>
    protected          IEnumerator m_waitEndOfActionCoroutine;
    private            UIBlock m_novaUiBlock;

    protected virtual void OnHandHoverBegin(Hand hand)
    {
        if (!gameObject.activeInHierarchy || !enabled)
        {
            return;
        }
        if (interactable)
        {
            DoStateTransition(SelectionState.Highlighted, false);
        }
    }

    protected virtual void HandHoverUpdate(Hand hand)
    {
        if (!gameObject.activeInHierarchy || !enabled)
        {
            return;
        }

        if (hud || !interactable || ForceDesktopOverride)
            return;

        GrabTypes startingClick = hand.GetGrabStarting(m_interactionType);
        GrabTypes endingClick = hand.GetGrabEnding(m_interactionType);

        // The start latches on the first frame that reports a starting grab, and an end is only
        // latched once a start has been seen.
        if (!m_grabStarted)
        {
            m_grabStarted = startingClick != GrabTypes.None; 
        }
        if (m_grabStarted && !m_grabEnded)
        {
            m_grabEnded = endingClick != GrabTypes.None; 
        }

        if (m_grabStarted)
        {
            // Time is added on every frame from start to end, including both of those frames. At
            // 60 fps (about 0.0167 s per frame), a 20-frame grab adds up to about 0.33 s and
            // presses; a 40-frame grab adds up to about 0.67 s and does not.
            m_timeOfClick += Time.deltaTime;

            if (m_grabEnded)
            {
                if (m_timeOfClick < m_clickTimer)
                {
                    Press(hand);
                }

                // Reset whether or not Press fired, so a grab that was held too long is dropped
                // instead of carried into the next grab.
                m_timeOfClick = 0;
                m_grabStarted = false;
                m_grabEnded = false;
            }
        }
    }

    protected virtual void OnHandHoverEnd(Hand hand)
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }
        if (!interactable)
        {
            return;
        }

        // Leaving hover cancels any grab that was only partly tracked.
        DoStateTransition(SelectionState.Normal, false);
        m_timeOfClick = 0;
        m_grabStarted = false;
        m_grabEnded = false;
    }

    public virtual void OnRaycastHoverBegin()
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (interactable && m_isRaycastable)
        {
            DoStateTransition(SelectionState.Highlighted, false);
        }
    }

    public virtual void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }

        if (interactable && m_isRaycastable)
        {
            Press(rayStr.hand);
        }
    }
    
    public virtual void OnRaycastHoverClickDesktop(HandRaycastForUI.RaycastStruct rayStr)
    {
        if (!enabled || !gameObject.activeInHierarchy || ForceDesktopOverride)
        {
            return;
        }
        
        if (interactable && m_isRaycastable)
        {
            Press(rayStr.hand);
        }
    }

    public virtual void OnRaycastHoverEnd()
    {
        if (!enabled || !gameObject.activeInHierarchy)
        {
            return;
        }
        if (interactable && m_isRaycastable)
        {
            DoStateTransition(SelectionState.Normal, false);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!interactable || !enabled || !gameObject.activeInHierarchy)
            return;
		// Pointer clicks reach the base Button only in desktop mode or when allowdesktop is set.
		if (!ForceDesktopOverride && !allowdesktop)
			return;
		
        base.OnPointerClick(eventData);
    }

    protected virtual void Press(Hand hand = null)
    {
        if (!interactable || !gameObject.activeInHierarchy || m_waitEndOfActionCoroutine != null)
        {
            return;
        }

        // The guard is set before onClick runs, so a Press reached again during that invocation or
        // later in the same frame returns early.
        m_waitEndOfActionCoroutine = WaitEndOfAction();
        StartCoroutine(m_waitEndOfActionCoroutine);
        
       Select();
       onClick.Invoke();
        DoStateTransition(SelectionState.Pressed,true);
    }
    private void PressFromDesktop()
    {
        if (!interactable || !gameObject.activeInHierarchy)
        {
            return;
        }
        onClick.Invoke();
       
        DoStateTransition(SelectionState.Pressed,true);
    }
    
    /// <summary>
    /// Clears the press guard after the frame renders, which limits presses to one per frame.
    /// </summary>
    private IEnumerator WaitEndOfAction()
    {
        yield return new WaitForEndOfFrame();
        m_waitEndOfActionCoroutine = null;
    }

    private void SwitchToVR()
    {
        ForceDesktopOverride = false;
    }

    private void SwitchToDesktop()
    {
        ForceDesktopOverride = true;
    }

    protected override void Awake()
    {
        base.Awake();
        
        m_novaUiBlock = GetComponent<UIBlock>();
    }

    protected override void Start()
    {
        base.Start();

        var existingCollider = GetComponent<Collider>();
        if (m_adaptToPlayerCurrentType)
        {
            // Subscribing here and removing in OnDestroy pairs one subscription with the object's
            // lifetime.
            VSPlayer.OnAfterSwitchingToDesktop += SwitchToDesktop;
            VSPlayer.OnAfterSwitchingToVr += SwitchToVR;
        }
        
        
        if (existingCollider != null)
        {
            return;
        }
        // Gives the raycaster a hit volume sized to the RectTransform rect, 30 units deep; it is
        // skipped if any Collider already exists.
        var collider = gameObject.AddComponent<BoxCollider>();
        var rect = gameObject.GetComponent<RectTransform>().rect;
        collider.size = new Vector3(rect.width, rect.height, 30);
    }

    

    protected override void OnDisable()
    {
        base.OnDisable();
        if (m_waitEndOfActionCoroutine != null)
        {
            StopCoroutine(m_waitEndOfActionCoroutine);
            m_waitEndOfActionCoroutine = null;
        }

        DoStateTransition(SelectionState.Disabled, true);
    }

    protected override void OnEnable()
    {
        if (currentSelectionState == SelectionState.Disabled)
        {
            DoStateTransition(SelectionState.Normal, true);
        }

        // The mode is re-read on each enable, so the flag is correct at enable time even without a
        // switch event.
        if (m_adaptToPlayerCurrentType)
        {
            if (InputManager.IsVRMode())
            {
                SwitchToVR();
            }
            else
            {
                SwitchToDesktop();
            }
        }
        
        base.OnEnable();   
        // Starting the guard here means presses are ignored until the end of the first frame after
        // enabling.
        m_waitEndOfActionCoroutine = WaitEndOfAction();
        StartCoroutine(m_waitEndOfActionCoroutine);
    }

    /// <summary>
    /// If the enabled flag differs, setting it lets Unity run OnEnable or OnDisable; if it already
    /// matches, the handler is called directly to re-apply the colour and the guard.
    /// </summary>
    public void ForceStateTransition(bool toEnable)
    {
        if (enabled != toEnable)
        {
            enabled = toEnable;
            return;
        }

        if (toEnable)
        {
            OnEnable();
        }
        else
        {
            OnDisable();
        }
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        if (!m_novaUiBlock)
        {
            base.DoStateTransition(state, instant);
            return;
        }

        // Each case except Normal picks its colour and then jumps to Normal, which writes it. For
        // example, Pressed sets pressedColor, goes to Normal, and the block's Color becomes
        // pressedColor.
        var color = colors.normalColor;
        switch (state)
        {
            case SelectionState.Normal:
                m_novaUiBlock.Color = color;
                break;
            case SelectionState.Highlighted:
                color = colors.highlightedColor;
                goto case SelectionState.Normal;
            case SelectionState.Pressed:
                color = colors.pressedColor;
                goto case SelectionState.Normal;
            case SelectionState.Selected:
                color = colors.selectedColor;
                goto case SelectionState.Normal;
            case SelectionState.Disabled:
                color = colors.disabledColor;
                goto case SelectionState.Normal;
            default:
                throw new ArgumentOutOfRangeException("state", state, null);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (m_adaptToPlayerCurrentType)
        {
            VSPlayer.OnAfterSwitchingToDesktop -= SwitchToDesktop;
            VSPlayer.OnAfterSwitchingToVr -= SwitchToVR;
        }
    }

    #region ICameraRaycastable implementation

    /// <summary>
    /// Adapters that forward camera raycaster events to the hover handlers, using the hand carried
    /// in the ray struct.
    /// </summary>
    public void OnCameraRaycasterHoverClick(HandRaycastForUI.RaycastStruct rayStr)
    {
        OnRaycastHoverClick(rayStr);
    }
    public void OnCameraRaycasterHandHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
    {
        OnHandHoverBegin(rayStr.hand);
    }
    public void OnCameraRaycasterHandHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
    {
        HandHoverUpdate(rayStr.hand);
    }
    public void OnCameraRaycasterHandHoverEnd(HandRaycastForUI.RaycastStruct rayStr)
    {
        OnHandHoverEnd(rayStr.hand);
    }
    public void OnCameraRaycasterHoverDragging(HandRaycastForUI.RaycastStruct rayStr)
    {
        // nothing to do
    }
    public void OnCameraRaycasterDragEnd(HandRaycastForUI.RaycastStruct rayStr)
    {
        // nothing to do
    }
    public void OnCameraRaycasterUnblockDropdown()
    {
        //nothing to do
    }
    
    #endregion
}
