/*
 * Lets a UI Toggle be used from VR hands and from the camera raycaster. Hover selects the toggle,
 * and either a raycast click or the start of the configured grab while hovering flips isOn. The
 * ICameraRaycastable callbacks route to the hand-hover methods in VR mode and to the raycast
 * methods otherwise. The hand methods also return early outside VR mode. Awake caches the Toggle
 * and the Interactable for subclasses.
 */
using UnityEngine;
using UnityEngine.UI;
using Valve.VR.InteractionSystem;
using Script.Interaction.SelectionSystem.Raycast;

namespace Script.Interaction.VrUI
{
    [RequireComponent(typeof(Interactable))]
    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(Toggle))]
    public class VrToggle : MonoBehaviour, Script.Interfaces.ICameraRaycastable
    {
        protected Toggle m_Toggle;
        /// <summary>
        /// The grab that flips the value. The flip happens on the frame GetGrabStarting reports it,
        /// not on every frame the grab is held.
        /// </summary>
        public GrabTypes m_desiredGrabType;

        protected Interactable interactable;

        protected virtual void Awake()
        {
            m_Toggle = gameObject.GetComponent<Toggle>();
            interactable = GetComponent<Interactable>();
        }

        protected virtual void OnRaycastHoverBegin()
        {
            m_Toggle.Select();
        }

        protected virtual void OnRaycastHoverClick()
        {
            m_Toggle.isOn = !m_Toggle.isOn;
        }

        protected virtual void OnRaycastHoverEnd()
        {
        }

        protected virtual void OnHandHoverBegin(Hand hand)
        {
            if (!InputManager.IsVRMode())
                return;
            m_Toggle.Select();
            // A new PointerEventData on the current EventSystem lets the Toggle show its
            // highlighted state as if a pointer had entered.
            m_Toggle.OnPointerEnter(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        }

        protected virtual void HandHoverUpdate(Hand hand)
        {
            if (!InputManager.IsVRMode())
                return;
            GrabTypes startingGrabType = hand.GetGrabStarting(m_desiredGrabType);
            if (startingGrabType == m_desiredGrabType)
            {
                m_Toggle.isOn = !m_Toggle.isOn;
            }
        }

        protected virtual void OnHandHoverEnd(Hand hand)
        {
            if (!InputManager.IsVRMode())
                return;
            // An exception from OnPointerExit is logged rather than thrown out of the hover-end
            // handler.
            try
            {
                m_Toggle.OnPointerExit(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
            }
            catch (System.Exception e)
            {
                Util.DebugUtil.Log(LogType.Error, "[VrToggle] OnHandHoverEnd :: " + e.Message, null);
            }
        }

        public void OnCameraRaycasterHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
            // A click flips the toggle in either mode, with no VR check.
            OnRaycastHoverClick();
        }


        public void OnCameraRaycasterHandHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {
            if (InputManager.IsVRMode())
            {
                OnHandHoverBegin(rayStr.hand);
            }
            else
            {
                OnRaycastHoverBegin();
            }
        }

        public void OnCameraRaycasterHandHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
        {
            // Outside VR mode, hover updates are ignored, so there only a click flips the toggle.
            if (InputManager.IsVRMode())
            {
                HandHoverUpdate(rayStr.hand);
            }
        }

        public void OnCameraRaycasterHandHoverEnd(HandRaycastForUI.RaycastStruct rayStr)
        {
            if (InputManager.IsVRMode())
            {
                OnHandHoverEnd(rayStr.hand);
            }
            else
            {
                OnRaycastHoverEnd();
            }
        }

        public void OnCameraRaycasterHoverDragging(HandRaycastForUI.RaycastStruct rayStr)
        {

        }

        public void OnCameraRaycasterDragEnd(HandRaycastForUI.RaycastStruct rayStr)
        {

        }
        public void OnCameraRaycasterUnblockDropdown()
        {

        }

    }
}
