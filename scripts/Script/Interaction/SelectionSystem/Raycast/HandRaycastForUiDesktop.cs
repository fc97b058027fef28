/*
 * Drives the same UI messages from a mouse-style ray in place of SteamVR pointer callbacks. Each
 * Update casts a ray along this transform's configured direction and builds PointerEventArgs
 * itself. It then calls the inherited handlers for exit, enter, update, press, click and release,
 * with previousContact holding the object hit last. Start appends "Desktop" to every message name,
 * so receivers get separate methods such as OnRaycastHoverBeginDesktop.
 */
using Script.General.Managers;
using UnityEngine;
using Valve.VR;
using VS.Interaction;

namespace Script.Interaction.SelectionSystem.Raycast
{
    public class HandRaycastForUiDesktop : HandRaycastForUI
    {
        /// <summary>
        /// Used to send RPC to the ui file object in order to allow desktop input.
        /// </summary>
        private string m_desktopFooterForRaycastMessages = "Desktop";

        /// <summary>
        /// base.Start is not called. Only the standard direction is captured and the message names
        /// are suffixed, and this happens before Update sends any message.
        /// </summary>
        protected override void Start()
        {
            m_standardRayDirection = m_rayDirection;
            m_onEnterMethodName += m_desktopFooterForRaycastMessages;
            m_onExitMethodName += m_desktopFooterForRaycastMessages;
            m_onPressMethodName += m_desktopFooterForRaycastMessages;
            m_onUnselectMethodName += m_desktopFooterForRaycastMessages;
            m_onUpdateMethodName += m_desktopFooterForRaycastMessages;
        }

        protected override void LateUpdate()
        {
        }

        protected override void Update()
        {
            // While the main UI is displayed nothing is cast or sent that frame, and
            // previousContact keeps its value.
            if (GlobalManager.Instance.ConfigManager.VSConfigurationIhmManager.IsMainUiDisplayed)
                return;

            Vector3 rayDir = transform.TransformDirection(m_rayDirection);
            RaycastHit hit;
            // The ray starts 0.05 units behind the transform along its direction, so a collider
            // touching the origin can still be hit.
            bool hasHit = UnityEngine.Physics.Raycast(new Ray(transform.position - rayDir.normalized * .05f, rayDir), out hit, m_maxRaylength, m_raycastHitLayer);

            // Exit fires when the contact is lost or changes to another collider; for a change,
            // the enter below then fires in the same frame.
            if (previousContact && (!hasHit || previousContact != hit.collider.transform))
            {
                //On indique qu'il y a le contact pour forcer la sortie d l'élément pressé
                PointerEventArgs pointerEvent = new PointerEventArgs();
                pointerEvent.fromInputSource = SteamVR_Input_Sources.LeftHand;
                pointerEvent.distance = 0f;
                pointerEvent.flags = 0;
                pointerEvent.target = previousContact;
                OnPointerOut(pointerEvent);
                previousContact = null;
            }

            if (hasHit && previousContact != hit.collider.transform)
            {
                PointerEventArgs pointerEvent = new PointerEventArgs();
                pointerEvent.fromInputSource = SteamVR_Input_Sources.LeftHand;
                pointerEvent.distance = hit.distance;
                pointerEvent.flags = 0;
                pointerEvent.target = hit.collider.transform;
                // hitPoint is the point on the collider's bounding box closest to the hit, not the
                // raw hit point.
                pointerEvent.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
                pointerEvent.hitTexCoord = hit.textureCoord;

                OnPointerIn(pointerEvent);
                previousContact = hit.collider.transform;
            }
            // Runs on every frame the same collider stays hit, including the frame of the enter
            // above, because previousContact was just set to it.
            if (hasHit && previousContact == hit.collider.transform)
            {
                PointerEventArgs pointerEvent = new PointerEventArgs();
                pointerEvent.fromInputSource = SteamVR_Input_Sources.LeftHand;
                pointerEvent.distance = 0f;
                pointerEvent.flags = 0;
                pointerEvent.target = previousContact;
                pointerEvent.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
                pointerEvent.hitTexCoord = hit.textureCoord;
                OnPointerUpdate(pointerEvent);
            }

            // Losing all hits clears the contact; the exit was already sent above.
            if (!hasHit)
            {
                previousContact = null;
            }

            // The inherited press handler runs on button release. With no hit the event target is
            // null, which makes OnPointerPress unselect and clear the shared selection.
            if (InputManager.Instance.GetMouseButtonUp(0))
            {
                PointerEventArgs pointerEvent = new PointerEventArgs();
                pointerEvent.fromInputSource = SteamVR_Input_Sources.LeftHand;
                pointerEvent.flags = 0;
                if (hasHit)
                {
                    pointerEvent.distance = hit.distance;
                    pointerEvent.target = hit.collider.transform;
                    pointerEvent.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
                    pointerEvent.hitTexCoord = hit.textureCoord;
                }

                OnPointerPress(pointerEvent);
            }

            //clic pressé 
            if (hasHit && InputManager.Instance.GetMouseButtonDown(0))
            {
                // Button down only sends the base click; the press handler waits for the release
                // above.
                PointerEventArgs pointerEvent = new PointerEventArgs();
                pointerEvent.fromInputSource = SteamVR_Input_Sources.LeftHand;
                pointerEvent.distance = hit.distance;
                pointerEvent.flags = 0;
                pointerEvent.target = hit.collider.transform;
                pointerEvent.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
                pointerEvent.hitTexCoord = hit.textureCoord;
                OnPointerClick(pointerEvent);
            }

            // A release over a hit also sends OnPointerRelease, after the press handler has
            // already run in the same frame.
            if (hasHit && InputManager.Instance.GetMouseButtonUp(0))
            {
                PointerEventArgs pointerEvent = new PointerEventArgs();
                pointerEvent.fromInputSource = SteamVR_Input_Sources.LeftHand;
                pointerEvent.distance = hit.distance;
                pointerEvent.flags = 0;
                pointerEvent.target = hit.collider.transform;
                pointerEvent.hitPoint = hit.collider.ClosestPointOnBounds(hit.point);
                pointerEvent.hitTexCoord = hit.textureCoord;
                OnPointerRelease(pointerEvent);
            }
        }

        /// <summary>
        /// These overrides only forward to HandRaycastForUI.
        /// </summary>
        protected override void OnPointerIn(PointerEventArgs e)
        {
            base.OnPointerIn(e);
        }

        protected override void OnPointerPress(PointerEventArgs e)
        {
            base.OnPointerPress(e);
        }

        protected override void OnPointerUpdate(PointerEventArgs e)
        {
            base.OnPointerUpdate(e);
        }

        protected override void OnPointerOut(PointerEventArgs e)
        {
            base.OnPointerOut(e);
        }

        protected override void OnDrawGizmos()
        {
        }
    }
}
