/*
 * Opens a menu after the user holds a grab on this object, or on a single press. SteamVR hand
 * hover, raycast hover, and desktop pointer-down all go through TryToDisplayProgressBar. When a
 * grab starts, it either opens the menu at once (open-on-click mode) or starts a coroutine. That
 * coroutine counts the hold time and then creates a progress bar from m_resources, passing this
 * component to the bar as its Menu. Releasing the grab, ending the hover, pointer up or pointer
 * exit all call ReinitializationOfProgressBar. That call destroys the bar, zeroes the timer and
 * stops the pending coroutine.
 */
using System;
using System.Collections;
using Script;
using Script.Interaction.SelectionSystem.Raycast;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using VS.Util;
using Valve.VR.InteractionSystem;

public class ContextualMenuBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    protected ProgressBarResources m_resources;
    [SerializeField]
    protected ProgressBarType m_type;
    [SerializeField]
    protected Valve.VR.InteractionSystem.GrabTypes m_grabType = GrabTypes.Trigger;
    /// <summary>
    /// Number of seconds the grab must stay held before the progress bar is created.
    /// </summary>
    [SerializeField]
    public float TimeBeforeDisplay = 1f;

    [SerializeField]
    protected IProgressBarBehaviour m_currentProgressBar;
    [SerializeField]
    protected Vector3 m_displacementVectorForBar = Vector3.zero;
    [SerializeField]
    protected float m_timeOfDisplay = 0;
    [SerializeField]
    protected bool m_openOnClick;
    [SerializeField]
    protected bool m_useTimeInsteadOfSpeed;
    [SerializeField]
    protected float m_speedMultiplier = 1f;
    [SerializeField]
    protected Color m_progressBarTextColor = Color.white;
    
    /// <summary>
    /// Hold time accumulated by TryToInstantiate; ReinitializationOfProgressBar sets it back to
    /// zero.
    /// </summary>
    protected float m_currentTimeBeforeDisplay;
    protected Vector3 m_displayedBarPosition;
    private bool m_isMenuOpen;
    /// <summary>
    /// Kept so that a reset can stop a pending wait, and so that OnPointerDown can tell a wait is
    /// already running.
    /// </summary>
    private IEnumerator m_displayProgressBarCoroutine;
    protected GameObject m_openedMenu;
    
    [SerializeField] protected GameObject MenuToOpen;
    
    [Serializable]
    public struct MenuItem
    {
        public string Label;
        public UnityEvent OnClick;
    }
    
    [SerializeField]
    private string FunctionToCall = "";
    [Obsolete]
    [SerializeField] protected MenuItem[] m_menuItemsToCreate;

    /// <summary>
    /// True from the moment a bar is created until the next reset.
    /// </summary>
    public bool IsLoading => m_currentProgressBar != null;
    public UnityAction OnProgressBarInstantiation;

    /// <summary>
    /// The bar is cleared first, and any menu opened earlier is destroyed before a new MenuToOpen
    /// is placed at this object. SendMessage uses DontRequireReceiver, so it is not an error if no
    /// component on this object has FunctionToCall.
    /// </summary>
    protected virtual void Open()
    {
        m_isMenuOpen = true;
        ReinitializationOfProgressBar();
        if (m_openedMenu) 
            GameObjectUtil.Destroy(m_openedMenu);
        if (MenuToOpen)
            m_openedMenu = Instantiate(MenuToOpen, transform.position, Quaternion.identity);
        SendMessage(FunctionToCall, SendMessageOptions.DontRequireReceiver);
    }

    protected virtual void Close()
    {
        m_isMenuOpen = false;
    }
    protected virtual void HandHoverUpdate(Hand hand)
    {
        if (m_resources)
            TryToDisplayProgressBar(hand);
    }

    protected virtual void OnHandHoverEnd(Hand hand)
    {
        ReinitializationOfProgressBar();
    }
    
    protected virtual void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
    {
        if (m_resources)
            TryToDisplayProgressBar(rayStr.hand);
    }
    
    protected virtual void OnRaycastHoverEnd()
    {
        ReinitializationOfProgressBar();
    }

    private void TryToDisplayProgressBar(Hand hand)
    {
        if (!hand)return;
        // Cases at grab start: if the menu is closed in open-on-click mode, it opens. Otherwise an
        // open menu is closed, any bar is dropped, and outside open-on-click mode a new timed wait
        // begins. In open-on-click mode this makes a second grab toggle the menu closed.
        if (hand.GetGrabStarting(m_grabType) == m_grabType)
        {
            if (m_isMenuOpen == false && m_openOnClick== true)
            {
                Open();
            }
            else
            {
                if (m_isMenuOpen ==true)
                {
                    Close();
                }
                if (m_currentProgressBar != null){
                    ReinitializationOfProgressBar();
                }
                if(!m_openOnClick)
                {
                m_displayProgressBarCoroutine = TryToInstantiate(hand, hand.transform.position);
                StartCoroutine(m_displayProgressBarCoroutine);
                }
            }
        }
        
        if (hand.GetGrabEnding(m_grabType) == m_grabType)
        {
            ReinitializationOfProgressBar();
            return;
        }

        // Resets whenever the configured grab is not held, so hovering without pressing leaves
        // neither a bar nor a running timer.
        if (!hand.IsGrabbingWithType(m_grabType))
        {
            ReinitializationOfProgressBar();
            return;
        }
    }

    /// <summary>
    /// Adds Time.deltaTime once per frame until the hold time reaches TimeBeforeDisplay; for
    /// example, 1 second at 60 fps takes about 60 frames. Letting go during the wait resets
    /// everything and ends the coroutine. The position is captured when the grab starts, so the bar
    /// appears at where the hand was then, plus m_displacementVectorForBar.
    /// </summary>
    private IEnumerator TryToInstantiate(Hand hand, Vector3 position)
    {
        // Wait if the bar is not instantiate
        while (m_currentProgressBar == null && m_currentTimeBeforeDisplay < TimeBeforeDisplay)
        {
            m_currentTimeBeforeDisplay += Time.deltaTime;
            if (!hand.IsGrabbingWithType(m_grabType))
            {
                ReinitializationOfProgressBar();
                yield break;
            }

            yield return new WaitForEndOfFrame();
        }

        m_currentProgressBar = m_type switch
        {
            ProgressBarType.Radial => InstantiateProgressbar(m_resources.RadialMenu, position),
            ProgressBarType.RadialForDesktop => InstantiateProgressbar(m_resources.RadialMenuForDesktop, position),
            _ => throw new ArgumentOutOfRangeException()
        };
            
        // Listeners are notified only when the prefab actually carried an IProgressBarBehaviour.
        if (m_currentProgressBar != null)
        {
            OnProgressBarInstantiation?.Invoke();
        }
    }

    /// <summary>
    /// Copies this menu's speed, timing and text-colour settings onto the new bar and gives it a
    /// reference back to this menu. Returns null if the prefab has no IProgressBarBehaviour.
    /// </summary>
    private IProgressBarBehaviour InstantiateProgressbar(GameObject prefab, Vector3 position)
    {
        Vector3 barPosition = position + m_displacementVectorForBar;

        var menu = Instantiate(prefab, barPosition, Quaternion.identity);

        var progressBar = menu?.GetComponent<IProgressBarBehaviour>();
        if (progressBar != null)
        {
            progressBar.SpeedMultiplier = m_speedMultiplier;
            progressBar.UseTimeInsteadOfSpeed = m_useTimeInsteadOfSpeed;
            progressBar.TimeOfDisplay = m_timeOfDisplay;
            progressBar.Menu = this;
            progressBar.TextColor = m_progressBarTextColor; 
        }

        return progressBar;
    }

    /// <summary>
    /// Each step checks its own state first, so this can be called repeatedly from the many
    /// end-of-interaction paths.
    /// </summary>
    private void ReinitializationOfProgressBar()
    {
        if (m_currentProgressBar != null)
        {
            if (m_currentProgressBar.gameObject)
                GameObjectUtil.Destroy(m_currentProgressBar.gameObject);
            m_currentProgressBar = null;
        }

        if (m_currentTimeBeforeDisplay > 0)
        {
            m_currentTimeBeforeDisplay = 0;
        }

        if (m_displayProgressBarCoroutine != null)
        {
            StopCoroutine(m_displayProgressBarCoroutine);
            // Clearing the handle lets OnPointerDown accept the next press.
            m_displayProgressBarCoroutine = null;
        }
    }

    public void OpenMenu()
    {
        Open();
    }

    public void CloseMenu()
    {
        Close();
    }

    public virtual void OnDisable()
    {
        Close();
    }

    /// <summary>
    /// Desktop path only. It does nothing in VR mode, while a wait is already running, or without
    /// resources. The press is routed through the third entry of the player's hands.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (m_displayProgressBarCoroutine != null || !m_resources || InputManager.IsVRMode())
            return;
        var player = VSPlayer.Instance;
        Hand hand = player.hands[2];
        TryToDisplayProgressBar(hand);
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
        ReinitializationOfProgressBar();
    }

    public virtual void OnPointerEnter(PointerEventData eventData)
    {
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        ReinitializationOfProgressBar();
    }

    /// <summary>
    /// Selects which prefab in m_resources is used for the bar; any other value makes
    /// TryToInstantiate throw.
    /// </summary>
    protected enum ProgressBarType
    {
        Radial,
        RadialForDesktop
    }
}
