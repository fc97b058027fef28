/*
 * Shows a timed, localized pickup hint whenever the component is enabled, and tracks which
 * target-load state the app should enter next, based on the current app mode. Detaching from the
 * hand shows a confirmation prompt, but only the first time after each enable. The object can also
 * be placed just ahead of the headset.
 */
using Script.General;
using UnityEngine;

namespace Script.Interaction.UI
{
    public class TargetInfobulleBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Cleared in OnEnable, so the confirmation prompt shows once per activation.
        /// </summary>
        private bool m_alreadyDisplayedOnceHandDetachNotification = false;

        private AppState.PossibleStates m_objectPosibleNewState = AppState.PossibleStates.WHITE_ROOM;

        public AppState.PossibleStates ObjectPosibleNewState => m_objectPosibleNewState;

        private void OnEnable()
        {
            NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Infobulle Nova", "AdvancedTargetPickUp"), 6);
            m_alreadyDisplayedOnceHandDetachNotification = false;
            // In WHITE_ROOM mode this gives WHITE_ROOM_TARGET_LOAD; any other mode gives
            // DETECTED_SURFACE_TARGET_LOAD.
            m_objectPosibleNewState = AppState.GetApplicationMode() == AppState.PossibleStates.WHITE_ROOM ? AppState.PossibleStates.WHITE_ROOM_TARGET_LOAD : AppState.PossibleStates.DETECTED_SURFACE_TARGET_LOAD;
        }

        public Vector3 GetCurrentPosition()
        {
            return transform.position;
        }

        public void MoveInFrontOfUser()
        {
            Transform mainCameraTransform = VSPlayer.Instance.hmdTransform;
            // Places the object 0.25 world units along the headset's forward direction.
            transform.position = mainCameraTransform.position + (mainCameraTransform.forward * 0.25f);
        }

        public void OnDetachFromHandMessage()
        {
            // Reads the mode again, so the value matches the mode at detach time.
            m_objectPosibleNewState = AppState.GetApplicationMode() == AppState.PossibleStates.WHITE_ROOM ? AppState.PossibleStates.WHITE_ROOM_TARGET_LOAD : AppState.PossibleStates.DETECTED_SURFACE_TARGET_LOAD;
            if (!m_alreadyDisplayedOnceHandDetachNotification)
            {
                NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Infobulle Nova", "AdvancedTargetAskForConfirmation"), 6);
            }
            m_alreadyDisplayedOnceHandDetachNotification = true;
        }
    }
}
