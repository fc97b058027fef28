/*
 * Lets a desktop player lock their view onto a fixed anchor near this object and unlock it again.
 * Each frame outside VR, Update acts as a small state machine: while anchored it only waits for
 * Escape; otherwise it shows a notification prefab when the HMD comes within
 * m_minDistanceForInteraction, hides it when the player walks away, and while it is shown waits
 * for F. ForceAnchorage saves the rig position and camera forward, moves the rig so the camera
 * sits on m_anchorForDesktopTransform and disables desktop input and the toolbar; ReleaseAnchorage
 * reverses each step. Entering VR releases any active anchorage.
 */
using Script.Interaction;
using UnityEngine;
using UnityEngine.EventSystems;
using Valve.VR.InteractionSystem;
using VS;
using VS.Util;

namespace Script.Interaction
{
    public class DesktopAnchorageBehaviour : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        protected Transform m_anchorForDesktopTransform;

        [SerializeField]
        protected Transform m_anchorForAnchorageNotification;

        [SerializeField]
        protected GameObject m_prefabForAnchorageNotification;

        protected bool m_isDesktop;

        [SerializeField]
        protected bool m_isAnchored;

        [SerializeField]
        protected bool m_isNotificationDisplayed;

        [SerializeField]
        protected float m_minDistanceForInteraction = 1f;

        [SerializeField]
        protected float m_distanceError;

        protected Vector3 m_playerPreviousPosition;
        protected Vector3 m_playerPreviousCamForwardVector;

        protected GameObject m_currentNotification;
        #endregion

        #region Unity Callbacks

        protected virtual void Start()
        {
            // Builds a ten percent hysteresis band: with the default 1, the notification appears
            // below 0.9 and disappears above 1.1, and between the two its state is kept, so it
            // doesn't flicker at the border.
            m_distanceError = m_minDistanceForInteraction * 0.1f;
            ChangeAnchorageTypeBasedOnPlayerMode();
            VSPlayer.OnAfterSwitchingToVr += ChangeAnchorageTypeBasedOnPlayerMode;
            VSPlayer.OnAfterSwitchingToDesktop += ChangeAnchorageTypeBasedOnPlayerMode;
        }

        private void ChangeAnchorageTypeBasedOnPlayerMode()
        {
            m_isDesktop = !InputManager.IsVRMode();
        }

        protected virtual void Update()
        {
            if (InputManager.IsVRMode())
            {
                // An anchorage left over from desktop mode is released in VR, giving back desktop
                // input and the saved position.
                if (m_isAnchored)
                    ReleaseAnchorage();
                return;
            }

            if (m_isAnchored)
            {
                ListenToUnAnchorage();
                return;
            }

            float currentDist = Vector3.Distance(VSPlayer.Instance.hmdTransform.position, transform.position);
            if (currentDist < (m_minDistanceForInteraction - m_distanceError) && !m_isNotificationDisplayed)
            {
                DisplayNotification();
                return;
            }

            if (currentDist > (m_minDistanceForInteraction + m_distanceError) && m_isNotificationDisplayed)
            {
                UnDisplayNotification();
                return;
            }
            else if (m_isNotificationDisplayed)
            {
                // Reached when the notification is shown and the distance is not above the upper
                // bound, which includes distances below 0.9.
                ListenToAnchorage();
            }
        }

        protected virtual void ListenToUnAnchorage()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                ReleaseAnchorage();
            }
        }

        protected virtual void ListenToAnchorage()
        {
            if (Input.GetKeyDown(KeyCode.F))
            {
                ForceAnchorage();
                return;
            }
        }

        public virtual void ReleaseAnchorage()
        {
            if (!m_isAnchored)
                return;

            InputManager.ActivateAllDesktopInput(true);

            Player player = Player.instance;
            // The camera under rig2DFallback is the desktop view whose forward was saved on
            // anchorage and is restored here.
            Transform playerCamTransf = player.rig2DFallback.GetComponentInChildren<Camera>().transform;
            Transform playerTransform = player.transform;

            VSPlayer vsPlayer = player.GetComponent<VSPlayer>();
            if (vsPlayer)
            {
                vsPlayer.GetDesktopToolbar().gameObject.SetActive(true);
            }
            playerTransform.position = m_playerPreviousPosition;
            playerCamTransf.rotation = Quaternion.LookRotation(m_playerPreviousCamForwardVector);
            m_isAnchored = false;
        }

        protected virtual void ForceAnchorage()
        {
            if (m_isAnchored)
                return;

            InputManager.ActivateAllDesktopInput(false);

            Player player = Player.instance;
            Transform playerCamTransf = player.rig2DFallback.GetComponentInChildren<Camera>().transform;
            Transform playerTransform = player.transform;

            VSPlayer vsPlayer = player.GetComponent<VSPlayer>();
            if (vsPlayer)
            {
                vsPlayer.GetDesktopToolbar().gameObject.SetActive(false);
            }

            // Saved before the rig moves so ReleaseAnchorage can put both back.
            m_playerPreviousPosition = playerTransform.position;
            m_playerPreviousCamForwardVector = playerCamTransf.forward;

            // Subtracting the camera's offset from the rig root places the camera itself, not the
            // root, on the anchor: a camera 1.6 above the root and an anchor at height 1.5 put the
            // root at -0.1.
            Vector3 diffBtwPlayerCamAndTransform = playerCamTransf.position - m_playerPreviousPosition;
            playerTransform.position = m_anchorForDesktopTransform.position - diffBtwPlayerCamAndTransform;
            // A maximum angle of 6 radians is more than π, so this single call turns the forward
            // all the way to the anchor's forward.
            Vector3 newCamForward = Vector3.RotateTowards(playerCamTransf.forward, m_anchorForDesktopTransform.forward, 6f, 1);
            playerCamTransf.rotation = Quaternion.LookRotation(newCamForward);

            m_isAnchored = true;
            // Once anchored, Update no longer runs the distance checks, so the notification is
            // removed here.
            UnDisplayNotification();
        }

        protected virtual void DisplayNotification()
        {
            if (m_isNotificationDisplayed)
                return;

            m_currentNotification = Instantiate(m_prefabForAnchorageNotification, m_anchorForAnchorageNotification);
            m_isNotificationDisplayed = true;
        }

        protected virtual void UnDisplayNotification()
        {
            if (!m_isNotificationDisplayed)
                return;

            GameObjectUtil.Destroy(m_currentNotification);
            m_isNotificationDisplayed = false;
        }

        protected virtual void OnDestroy()
        {
            VSPlayer.OnAfterSwitchingToVr -= ChangeAnchorageTypeBasedOnPlayerMode;
            VSPlayer.OnAfterSwitchingToDesktop -= ChangeAnchorageTypeBasedOnPlayerMode;
        }
        #endregion
    }
}
