/*
 * Drives the movable holder of the section plane. InitializeActions routes the three cross-section
 * mode buttons to one handler and prepares a disabled throwable; each click then waits a frame,
 * reads the active mode from CrossSectionController, either enables hand grabbing for free mode or
 * forces the gizmo mode, snaps the gizmo onto the plane, and turns the plane to face the camera.
 * InitializeActions must run before any switch, since it sets the controller and throwable used
 * there.
 */
using UnityEngine;
using Valve.VR.InteractionSystem;
using Script.IHM;
using Script.Interaction.UI;
using Script.Interaction.Tools;

namespace Script.Tools.InfobulleNova
{
    public class CrossSectionObjectController : ObjectController
    {
        private CrossSectionController m_crossSectionController;

        public override bool ApplyRotationToGizmo => true;

        public override void InitializeActions(InterfaceController interfaceController)
        {
            // A missing interface controller leaves the object with no listeners, throwable or
            // cross-section controller.
            if (!interfaceController)
            {
                return;
            }

            m_interfaceController = interfaceController;
            // All three events share one handler, which reads the mode from the button states
            // rather than from which event fired.
            m_interfaceController.OnCrossSectionTranslationClicked.AddListener(SwitchCrossSectionMode) ;
            m_interfaceController.OnCrossSectionRotationClicked.AddListener(SwitchCrossSectionMode) ;
            m_interfaceController.OnCrossSectionFreeClicked.AddListener(SwitchCrossSectionMode) ;
            m_isDisplayActivated = true;

            if (!ObjectToScale)
            {
                ObjectToScale = transform;
            }

            // get the controller managing the cross section
            m_crossSectionController = m_interfaceController.GetComponent<Tooltip3D>().GetCrossSectionController();

            // An existing throwable is kept; a new one grabs with the grip and starts disabled, so
            // the plane can only be picked up once free mode enables it.
            if (!m_throwable)
            {
                m_throwable = gameObject.AddComponent<VSThrowable>();
                m_throwable.SetGrabType(GrabTypes.Grip);
                m_throwable.onPickUp = new HandEvent();
                m_throwable.onDetachFromHand = new HandEvent();
                m_throwable.enabled = false;
            }
        }

        public override void InitializeGizmo()
        {
            base.InitializeGizmo();

            // Runs after the base creates the gizmo instance, so that instance is set to the local
            // frame.
            m_gizmoInstance.ChangeGlobalOrLocalTo(AbstractClasses.GalmeNoGizmoController.GlobalOrLocal.Local);
        }

        private void SwitchCrossSectionMode()
        {
            StartCoroutine(WaitAndSwitch()); // we must wait one frame because the colliders are being resized through actions on the gui therefore
                                             // we need to make sure that they are properly resized before changing 
        }

        private System.Collections.IEnumerator WaitAndSwitch()
        {
            yield return null;
            if (!m_gizmoInstance)
            {
                InitializeGizmo();
            }

            // Buttons are checked translation, rotation, then free, so the first one that is on
            // wins; with all off the mode is None.
            CrossSectionMode mode = m_crossSectionController.GetCrossSectionMode();

            if (mode == CrossSectionMode.Translation)
            {
                SetFreeModeActive(false);
                m_gizmoInstance.ForceModeTo(AbstractClasses.GalmeNoGizmoController.Mode.Translation);
            }
            else if (mode == CrossSectionMode.Rotation)
            {
                SetFreeModeActive(false);
                m_gizmoInstance.ForceModeTo(AbstractClasses.GalmeNoGizmoController.Mode.Rotation);
            }
            else if (mode == CrossSectionMode.Free)
            {
                // Free mode gives movement to the throwable and sets the gizmo to None; the None
                // case does the same but keeps grabbing off.
                SetFreeModeActive(true);
                m_gizmoInstance.ForceModeTo(AbstractClasses.GalmeNoGizmoController.Mode.None);
            }
            else
            {
                SetFreeModeActive(false);
                m_gizmoInstance.ForceModeTo(AbstractClasses.GalmeNoGizmoController.Mode.None);
            }

            // sets back the gizmo to the ghost's position (player might have moved since)
            if (m_gizmoInstance)
            {
                var gizmoTransform = m_gizmoInstance.transform;
                var ghostTransform = transform;
                gizmoTransform.position = ghostTransform.position;
                gizmoTransform.rotation = ghostTransform.rotation;
            }

            LookTowardsPlayerByLocalAxis();
        }

        /// <summary>
        /// we must ensure that the shortest side faces the player
        /// </summary>
        public void LookTowardsPlayerByLocalAxis()
        {
            var currentCameraTransform = VSPlayer.Instance.GetCurrentCameraTransform();
            // A negative local z means the camera is behind the plane's front: a camera at local
            // (0, 0, -2) triggers a 180 degree turn about local y, after which it sits at (0, 0,
            // 2), and the gizmo takes the new rotation.
            if (transform.InverseTransformPoint(currentCameraTransform.position).z < 0)
            {
                // face the other way
                transform.Rotate(0,180,0);
                SetGizmoTransform(transform.rotation);
            }

            if (m_gizmoInstance  != null)
            {
                // Only a full GizmoController has a miniature to refresh; other gizmo types are
                // left unchanged.
                if (m_gizmoInstance is GizmoController gizmoController)
                {
                    gizmoController.UpdateMiniatureGizmo();
                }
            }
        }

        private void SetFreeModeActive(bool isActive)
        {
            var interactable = GetComponent<Interactable>();

            if (isActive)
            {
                interactable.highlightOnHover = true;
                m_throwable.enabled = true;
                InitializeFreeModeGizmoMiniature();
            }
            else
            {
                interactable.highlightOnHover = false;
                m_throwable.enabled = false;
                // Leaving free mode also drops the plane from any hand holding it before the
                // free-mode miniature is removed.
                TryForceDetachFromHand();
                DestroyFreeModeGizmoMiniature();
            }
        }

        private void TryForceDetachFromHand()
        {
            if (!m_throwable.attached)
            {
                return;
            }
            
            var throwableGameobject = m_throwable.gameObject;
            var vsPlayer = VSPlayer.Instance;
            // Both hands are checked independently, and each detach returns the plane to its
            // former parent.
            if (vsPlayer.leftHand.ObjectIsAttached(throwableGameobject))
            {
                vsPlayer.leftHand.DetachObject(throwableGameobject, restoreOriginalParent: true);
            }
            if (vsPlayer.rightHand.ObjectIsAttached(throwableGameobject))
            {
                vsPlayer.rightHand.DetachObject(throwableGameobject, restoreOriginalParent: true);
            }
        }
    }
}
