/*
 * The same grab and raycast press logic as the VR button, applied to a TextMeshPro dropdown.
 * Instead of onClick, a press opens the list by passing a synthetic left-button pointer event
 * straight to TMP_Dropdown.OnPointerClick. Nothing in this class changes ForceDesktopOverride;
 * during camera raycaster hover updates it is cleared for the call and then restored, so grabs are
 * always tracked on that path. The raycaster can close the open list through
 * OnCameraRaycasterUnblockDropdown. A BoxCollider sized to the rect is added at Start when none
 * exists.
 */
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;
using Valve.VR.InteractionSystem;
using TMPro;

[System.Serializable]
[AddComponentMenu ("Vr/VrDropdown - TextMeshPro", 1)]
public class VrDropDown : TMP_Dropdown, Script.Interfaces.ICameraRaycastable
{
    [SerializeField] public bool m_isRaycastable = true;
    [SerializeField] protected GrabTypes m_interactionType = GrabTypes.Pinch;
    /// <summary>
    /// Longest grab, in seconds, that still counts as a press; it is not serialized.
    /// </summary>
    protected float m_clickTimer = 0.5f;
    [SerializeField] public bool hud;
    [SerializeField] public bool ForceDesktopOverride;

    protected float    m_timeOfClick;
    protected bool     m_grabStarted;
    protected bool     m_grabEnded;
    /// <summary>
    /// Press guard: set by Press and cleared at the end of that frame or on disable.
    /// </summary>
    protected          IEnumerator m_waitEndOfActionCoroutine;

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
        
        // Callers of Press check interactable, because Press itself does not.
        if (hud || !interactable || ForceDesktopOverride)
            return;

        GrabTypes startingClick = hand.GetGrabStarting(m_interactionType);
        GrabTypes endingClick = hand.GetGrabEnding(m_interactionType);

        if (!m_grabStarted)
        {
            m_grabStarted = startingClick != GrabTypes.None; 
        }
        if (m_grabStarted && !m_grabEnded)
        {
            m_grabEnded = endingClick != GrabTypes.None; 
        }

        // Example: at 60 fps, releasing after 20 frames (about 0.33 s) opens the list, and
        // releasing after 40 frames (about 0.67 s) only resets the state.
        if (m_grabStarted)
        {
            m_timeOfClick += Time.deltaTime;

            if (m_grabEnded)
            {
                if (m_timeOfClick < m_clickTimer)
                {
                    Press(hand);
                }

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

        // Leaving hover drops any grab that was only partly tracked.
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

    /// <summary>
    /// Unlike the button, pointer clicks pass whatever the value of ForceDesktopOverride.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (!enabled || !gameObject.activeInHierarchy)
            return;
            
        base.OnPointerClick(eventData);
    }

    protected virtual void Press(Hand hand = null)
    {
        if (!gameObject.activeInHierarchy || m_waitEndOfActionCoroutine != null)
        {
            return;
        }

        m_waitEndOfActionCoroutine = WaitEndOfAction();
        StartCoroutine(m_waitEndOfActionCoroutine);
        
       Select();
       // Calls the base handler directly, so this class's override is bypassed; the event is built
       // on EventSystem.current with the left button.
       base.OnPointerClick(new PointerEventData(EventSystem.current) {button = PointerEventData.InputButton.Left});
       DoStateTransition(SelectionState.Pressed,true);
    }
    private void PressFromDesktop()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        
        DoStateTransition(SelectionState.Pressed,true);
    }
    
    private IEnumerator WaitEndOfAction()
    {
        yield return new WaitForEndOfFrame();
        m_waitEndOfActionCoroutine = null;
    }

    protected override void Start()
    {
        base.Start();

        // Only a BoxCollider counts here, and the added one is 1 unit deep.
        if (GetComponent<BoxCollider>() != null)
        {
            return;
        }
        
        var collider = gameObject.AddComponent<BoxCollider>();
        var rect = gameObject.GetComponent<RectTransform>().rect;
        collider.size = new Vector3(rect.width, rect.height, 1);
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
        
        // No guard coroutine is started on enable, so a press can happen on the first frame.
        base.OnEnable();   
    }

    /// <summary>
    /// If the enabled flag differs, setting it lets Unity run the lifecycle handler; if it already
    /// matches, the handler is called directly.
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
    #region ICameraRaycastable implementation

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
        // The flag is saved and restored around the call, so after this handler returns it has the
        // same value it had before.
        var previousOverride = ForceDesktopOverride;
        ForceDesktopOverride = false;
        HandHoverUpdate(rayStr.hand);
        ForceDesktopOverride = previousOverride;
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
        // Closes the open option list.
        Hide();
    }
    
    #endregion
}
