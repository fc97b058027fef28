/*
 * Forwards interaction on a colour circle to ColourSelectorBehaviour from three sources. Hand
 * raycast clicks pass the ray through to OnRaycastClick, and camera raycaster clicks and pinch
 * drags move the selector's movable part to the hand. Outside VR, Update polls mouse clicks,
 * raycasts from the desktop overlay camera on m_screenLayerMask and picks the colour at the hit
 * point when this object is hit. Hover begin, update and end, drag end and the dropdown unblock
 * handler are empty.
 */
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interfaces;
using UnityEngine;

namespace Script.IHM.IHMAvatars
{
    public class RaycastableColorCircle : MonoBehaviour, ICameraRaycastable
    {
        [SerializeField] private ColourSelectorBehaviour m_colourSelectorBehaviour;

        /// <summary>
        /// Limits the desktop mouse raycast; the nearest collider on these layers decides the hit,
        /// so a masked object in front of the circle stops the pick.
        /// </summary>
        [SerializeField] private LayerMask m_screenLayerMask;

        private Camera m_desktopCamera;

        public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
            m_colourSelectorBehaviour.OnRaycastClick(this, rayStr);
        }

        public void OnRaycastHoverClickDesktop(HandRaycastForUI.RaycastStruct rayStr)
        {
            m_colourSelectorBehaviour.OnRaycastClick(this, rayStr);
        }

        public void OnCameraRaycasterHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
            m_colourSelectorBehaviour.SetMovablePartPosition(this, rayStr.hand);
        }

        public void OnCameraRaycasterHandHoverBegin(HandRaycastForUI.RaycastStruct rayStr) { }

        public void OnCameraRaycasterHandHoverUpdate(HandRaycastForUI.RaycastStruct rayStr) { }

        public void OnCameraRaycasterHandHoverEnd(HandRaycastForUI.RaycastStruct rayStr) { }

        public void OnCameraRaycasterHoverDragging(HandRaycastForUI.RaycastStruct rayStr)
        {
            // Moves the part only while the hand's best grabbing type, queried with Pinch as the
            // preferred type, comes back as Pinch.
            if (rayStr.hand.GetBestGrabbingType(Valve.VR.InteractionSystem.GrabTypes.Pinch) ==
                Valve.VR.InteractionSystem.GrabTypes.Pinch)
            {
                m_colourSelectorBehaviour.SetMovablePartPosition(this, rayStr.hand);
            }
        }

        public void OnCameraRaycasterDragEnd(HandRaycastForUI.RaycastStruct rayStr) { }

        public void OnCameraRaycasterUnblockDropdown() { }

        private void Update()
        {
            // In VR the desktop mouse path is skipped entirely; input then arrives through the
            // raycast callbacks.
            if (VSPlayer.Instance.IsVRMode()) { return; }

            if (InputManager.Instance.GetMouseButtonDown(0))
            {
                if (Physics.Raycast(m_desktopCamera.ScreenPointToRay(InputManager.Instance.MousePosition),
                    out RaycastHit hit,
                    Mathf.Infinity, m_screenLayerMask.value))
                {
                    // Each circle raycasts on its own, and only the circle whose collider was hit
                    // picks a colour.
                    if (hit.collider.gameObject == gameObject)
                        m_colourSelectorBehaviour.PickColorOnClick(this, hit.point);
                }
            }
        }

        private void Start()
        {
            m_desktopCamera = VSPlayer.Instance.GetDesktopOverlayCamera();
        }
    }
}
