/*
 * Moves the VR player with a controller stick, and never while the desktop flag is set. Start
 * fills in the player, camera and physics references and subscribes to the player's mode events,
 * which keep that flag current. OldUpdate reads the stick, turns it into a direction relative to
 * the camera, shapes it by the selected movement mode and translates the player while the move
 * action is held. ActivateSprint triples the speed during a pinch and disables that hand's UI
 * raycast. The shared hand list lets OldUpdate re-enable those raycasts once movement stops.
 */
using System.Collections.Generic;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Script.Interaction.Nav;
using Script.Interaction.SelectionSystem.Raycast;

namespace Script.UserMovement
{
    public class OldMove : MonoBehaviour
    {
        [TooltipAttribute("The speed accessible by the user. Setting this one will modify the speed of movements")]
        public static float exportedSpeed = 7.0f;
        public static float exportedVerticalSpeed = 5.0f;

        [TooltipAttribute("The current movements mode")]
        public static MoveManager.MovementMode selectedMovementMode = MoveManager.MovementMode.Teleportation;
        public Vector3 m_userPosition { get; private set; }

        private enum PhysicalState
        {
            IsMovingUp,
            IsMovingDown,
            IsMovingSteady
        }

        [Header("Hardware Input")] public InputManager InputManager;
        public SteamVR_Input_Sources handType;

        [Header("Predefined GameObjects")]
        [Tooltip("The camera giving the forward direction (usually the one which we are looking from in VR).")]
        public Camera vrCamera;
        [Tooltip("The entire player to move (ie: the room scale)")]
        public VSPlayer player;
        [Tooltip("The GameObject handling teleportation")]
        public GameObject teleportManager;

        private bool m_moving;
        private float m_speed;
        private float m_verticalSpeed;
        private List<Hand> m_tamperedHandsList = new List<Hand>();
        private bool m_movementsIsUnderstood;
        private bool switchNav;

        private Rigidbody playerRigidbody;
        private PhysicMovingBehaviour physicBehaviour;
        public float m_physicalForceMagnitude = 10f;
        public float m_physicalIncreaseWhenUp = 1.5f;
        private int maxCounterStartingParam;
        public float cruiseVelocity = 1f;
        private float startingParam = 1f;
        private int maxCounter = 10;
        private Vector3 accVector;
        private int counter;
        bool m_isDesktop;


        void Start()
        {
            // Starts as desktop, so no movement happens until OnAfterStart or OnAfterSwitchingToVr
            // clears the flag.
            m_isDesktop = true;
            InputManager.Movements.Activate(SteamVR_Input_Sources.Any, 0, false);
            // Falls back to the singleton player only when none is assigned, and only then
            // replaces the camera with its main VR camera.
            if (!player)
            {
                player = VSPlayer.Instance;
                vrCamera = player.GetMainVrCamera();
            }

            playerRigidbody = player.gameObject.GetComponent<Rigidbody>();
            physicBehaviour = player.gameObject.GetComponent<PhysicMovingBehaviour>();
            // These handlers keep m_isDesktop in step with the player's VR or desktop mode,
            // because OldUpdate exits early while it is true.
            VSPlayer.OnAfterStart += delegate { m_isDesktop = !InputManager.IsVRMode(); };
            VSPlayer.OnAfterSwitchingToVr += delegate { m_isDesktop = false; };
            VSPlayer.OnAfterSwitchingToDesktop += delegate { m_isDesktop = true; };
        }

        void OldUpdate()
        {
            if (m_isDesktop)
            {
                return;
            }

            m_userPosition = player.transform.position;
            // The horizontal speed scales by frame time so movement is per second rather than per
            // frame; vertical movement gets its frame time from mSpeed when translating. For
            // example, 7 * 0.011 s / 10 gives about 0.0077 per frame horizontally, while vertical
            // speed is multiplied by 10 instead.
            m_speed = exportedSpeed * Time.deltaTime / 10.0f;
            m_verticalSpeed = exportedVerticalSpeed * 10.0f;

            // Get direction chosen by controller
            var direction = InputManager.ChooseMoveDirection.GetAxis(handType);
            // Only the z component is read later, as the vertical input in VerticalNavigation.
            var tamperedInput = new Vector3(direction.x, 0.0f, direction.y);

            // Tune the input with user's choice of direction
            var teleportForward = direction.x * vrCamera.transform.right + direction.y * vrCamera.transform.forward;
            // Caps the length at one, so diagonal input of length above one is not faster.
            var teleportForwardNormalized = Vector3.ClampMagnitude(teleportForward, 1f);

            Vector3 tamperedLook = Vector3.zero;
            switch (selectedMovementMode)
            {
                case MoveManager.MovementMode.Teleportation:
                    m_movementsIsUnderstood = false;
                    if (!teleportManager.activeSelf)
                    {
                        teleportManager.SetActive(true);
                    }

                    break;
                case MoveManager.MovementMode.HorizontalNavigation:
                    if (teleportManager && teleportManager.activeSelf)
                    {
                        teleportManager.SetActive(false);
                    }

                    // The height is zeroed after clamping, so if the camera is pitched the
                    // remaining horizontal length can be below one.
                    teleportForwardNormalized.y = 0.0f;
                    // Translate uses the player's local axes by default, so the world direction is
                    // converted into local space first.
                    tamperedLook = player.transform.InverseTransformVector(teleportForwardNormalized);

                    break;
                case MoveManager.MovementMode.Free:
                    if (teleportManager && teleportManager.activeSelf)
                    {
                        teleportManager.SetActive(false);
                    }

                    tamperedLook = player.transform.InverseTransformVector(teleportForwardNormalized);
                    break;
                case MoveManager.MovementMode.VerticalNavigation:
                    if (teleportManager && teleportManager.activeSelf)
                    {
                        teleportManager.SetActive(false);
                    }

                    m_movementsIsUnderstood = false;
                    teleportForwardNormalized.x = 0.0f;
                    teleportForwardNormalized.z = 0.0f;
                    // The forward stick axis becomes height. For example, a full push of 1 times
                    // the default 50 gives y = 50, and with an mSpeed of about 0.0077 that is
                    // about 0.385 units per frame.
                    teleportForwardNormalized.y = tamperedInput.z * m_verticalSpeed;

                    tamperedLook = player.transform.InverseTransformVector(teleportForwardNormalized);
                    break;
            }

            if (selectedMovementMode != MoveManager.MovementMode.Teleportation && InputManager.MoveNow.state)
            {
                float mSpeed = m_speed;
                m_movementsIsUnderstood = true;

                // Sprinting is checked only for the left or right hand. Any other source keeps the
                // base speed.
                if (handType == SteamVR_Input_Sources.LeftHand)
                {
                    mSpeed = ActivateSprint(player.leftHand, m_speed);
                }
                else if (handType == SteamVR_Input_Sources.RightHand)
                {
                    mSpeed = ActivateSprint(player.rightHand, m_speed);
                }

                player.transform.Translate(tamperedLook * mSpeed);
            }
            else if (m_tamperedHandsList.Count > 0)
            {
                foreach (var hand in m_tamperedHandsList)
                {
                    var raycast = hand.GetComponent<HandRaycastForUI>();
                    if (raycast != null)
                    {
                        raycast.enabled = true;
                    }
                }

                // ActivateSprint adds the hand again on every sprinting frame, so the list can
                // hold duplicates. Enabling the raycast twice does no harm, and clearing the list
                // here empties it.
                m_tamperedHandsList.Clear();
            }
        }

        /// <summary>
        /// Returns triple the base speed while the hand reports a pinch grab, otherwise the base
        /// speed unchanged. The UI raycast is disabled during a sprint and the hand is recorded so
        /// OldUpdate can re-enable it later.
        /// </summary>
        private float ActivateSprint(Hand currentHand, float baseSpeed)
        {
            var speed = baseSpeed;
            if (currentHand.GetBestGrabbingType(GrabTypes.Pinch) == GrabTypes.Pinch)
            {
                speed = baseSpeed * 3.0f;

                var raycast = currentHand.gameObject.GetComponent<HandRaycastForUI>();
                if (raycast != null)
                {
                    raycast.enabled = false;
                    m_tamperedHandsList.Add(currentHand);
                }
            }

            return speed;
        }

        void OldFixedUpdate()
        {
        }
    }
}
