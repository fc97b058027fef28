/*
 * Drives the desktop (non-VR) view of the player. In first person, keyboard input moves the player
 * rig and mouse drags turn the camera around the avatar's head bone; the avatar body then turns
 * toward the view and the camera is pulled back onto the head. In third person, a separate camera
 * orbits this transform. Update picks the first- or third-person path each frame, and LateUpdate
 * runs Follow in follower mode, which steers the player rig to orbit another user at a distance
 * and angles set from input. InitializeAvatarReferences runs from Start and on every avatar
 * change, and it sets the pivot and stored offset that the per-frame code reads. SwitchThirdView
 * switches which camera renders and reparents the overlay cameras.
 */
using System;
using System.Collections;
using Script.Avatars;
using Script.General.Managers;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UIElements;
using Valve.VR.InteractionSystem;
using VS.Util;

namespace Script.UserMovement
{
    /// <summary>
    /// This object's transform is the first-person view point and the pivot that the third-person
    /// camera orbits and zooms around.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class VSFallBackCameraController : FallbackCameraController
    {
        /********************** FIELDS **********************/

        /// Avatar
        [SerializeField] private float m_minAngleDiffForCameraMatchOnHead = 0.001f;
        /// <summary>
        /// Scene-assigned animator. InitializeAvatarReferences destroys its GameObject when it
        /// differs from the player's current avatar animator, then replaces it with that animator.
        /// </summary>
        [SerializeField] private Animator m_desktopAvatarAnimator;
        /// <summary>
        /// Root of the desktop avatar. UpdateAvatarRotation turns it around the head, and it is
        /// shifted when the camera height is set.
        /// </summary>
        private Transform m_desktopAvatarTransform;
        private bool m_isMoving;
        private bool m_isSprinting;
        private IEnumerator m_transitionCoroutine;

        /// <summary>
        /// OnEnable re-runs the avatar setup only when both this and the avatar transform are set.
        /// </summary>
        [SerializeField] private Transform m_desktopHeadTarget;
        private bool m_initialized;
        private Transform m_avatarHeadTransform;
        /// <summary>
        /// Point the first-person camera pivots around: this transform itself when no head bone is
        /// found or the avatar has another parent, otherwise the head bone. Update and LateUpdate
        /// do nothing while it is null.
        /// </summary>
        private Transform m_centerOfRotation;
        /// <summary>
        /// Camera position in m_centerOfRotation's local frame. TransformPoint of it each frame
        /// gives where the camera should sit as the head moves and turns.
        /// </summary>
        private Vector3 m_localPosInCenterRotationsFrame;
        /// <summary>
        /// World position that MatchCameraPosBasedOnAvatarHeadPos pulls the camera toward.
        /// </summary>
        private Vector3 m_targetedPosition;

        /// <summary>
        /// Pending yaw in degrees that UpdateAvatarRotation spends turning the body around the
        /// head. RotateBody sets it only once the view has drifted past the up-axis limit.
        /// </summary>
        private float m_angleForBodyAroundCenterOfRotation;

        /// <summary>
        /// True when the last mouse step turned the view by more than
        /// m_minAngleDiffForCameraMatchOnHead. In that case the camera moves fully to the head
        /// target instead of only along its forward axis.
        /// </summary>
        [SerializeField] private bool m_needToMatchCamPosToHeadPosBecauseRotatingHead;

        /// <summary>
        /// When set, the camera always follows the full head offset, as if the head were rotating.
        /// </summary>
        private bool m_forceRealistHeadMovements;

        /// Animation Management
        private DesktopAnimationController m_desktopAnimationController;

        /// <summary>
        /// Static, so it is shared by every instance. OnEnable sets it to true, and first-person
        /// keyboard movement runs only while it is true.
        /// </summary>
        public static bool CameraControllerInputActivated { get; set; }

        /// <summary>
        /// When true, MoveTransformAzerty is skipped in first person. Entering follower mode clears
        /// it and leaving follower mode sets it.
        /// </summary>
        public bool IsMovementControlledByMoveManager { get; set; }

        /// Follow View
        private enum ControlMode
        {
            User,
            Follower
        };

        /// <summary>
        /// Starts as User, the first enum member. Follower turns off the player's own movement and
        /// makes LateUpdate run Follow.
        /// </summary>
        private ControlMode m_currentControlMode;

        /// <summary>
        /// Other user orbited in follower mode. Follow reads its skeleton transform, feet position
        /// and height, so it has to be set whenever the mode is Follower.
        /// </summary>
        [SerializeField] private OtherUserBehaviour m_targetToFollow;
        /// <summary>
        /// Chooses whether the follow angles are measured in world axes or in the target skeleton's
        /// own axes. The L key toggles it.
        /// </summary>
        [SerializeField] private bool m_useGlobalFixedPositionInsteadOfLocal;

        [SerializeField] private FollowMethod m_usedFollowMethod;
        [SerializeField] private RotationInterpolationMethod m_mainRotationInterpolationMethod;

        /// <summary>
        /// Follow yaw around the target, in degrees, kept in (-360, 360) by the modulo in
        /// ChangeDistanceAndRotationBasedOnInput. A value of 0 puts the camera straight behind the
        /// target.
        /// </summary>
        [SerializeField] private float m_planarSignedAngle;
        /// <summary>
        /// Follow pitch in degrees, clamped to [-85, 85] so the direction never reaches straight up
        /// or down.
        /// </summary>
        [SerializeField] private float m_upwardSignedAngle;

        private Vector3[] m_speedArray;
        private int m_currentFrameIndex;

        private float m_timeLastFrame = 0f;

        /// <summary>
        /// Set while the mouse rotate input is held. Follow skips its automatic look-at while this
        /// is true.
        /// </summary>
        private bool m_isRotating;
        /// <summary>
        /// Becomes true once the follow slot is farther than m_maxDistanceToMove. It stays true
        /// until the camera is within the stabilization distance again.
        /// </summary>
        private bool m_positionIsBeingReplaced;
        private bool m_rotationBeingReplaced;
        /// <summary>
        /// True only in a frame where follower input changed the distance or the angles.
        /// </summary>
        private bool m_hasInput;
        /// <summary>
        /// Latches follower input until the camera gets within 0.01 units of its new slot, so the
        /// move finishes after the keys are released.
        /// </summary>
        private bool m_hasChangedInput;

        /// <summary>
        /// Marks a look-at correction started by input or by the view drifting off the followed
        /// head, as opposed to one started by releasing the mouse.
        /// </summary>
        private bool m_needToReplaceRotationDueToTranslation;

        private Vector3 startThirdCamLocalPos;
        private Quaternion startRotation;

        /// <summary>
        /// Discards any stored samples by allocating a fresh array of m_numberOfLastFramesToTake
        /// zero vectors.
        /// </summary>
        private void ResetSpeedArray()
        {
            m_speedArray = new Vector3[m_numberOfLastFramesToTake];
        }

        /// <summary>
        /// Write-only from outside. The value feeds MatchCameraPosBasedOnAvatarHeadPos.
        /// </summary>
        public bool ForceRealisticCameraMotion
        {
            private get => m_forceRealistHeadMovements;
            set => m_forceRealistHeadMovements = value;
        }

        /// <summary>
        /// [-1,1] ^2
        /// </summary>
        public Vector2 PlanarInput { get; private set; }

        /// <summary>
        /// Refreshed on every keyboard-movement frame from either Shift key.
        /// </summary>
        public bool IsSprinting { get; private set; }

        /// <summary>
        /// Sets the relevant variables for the head and CenterOfRotation transforms
        /// </summary>
        private void InitializeAvatarReferences()
        {
            // In VR mode the desktop avatar setup is skipped, and the previous references are
            // kept.
            if (VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            // A scene-assigned animator that is not the player's current avatar animator has its
            // whole GameObject destroyed, and the reference is cleared.
            if (m_desktopAvatarAnimator && m_desktopAvatarAnimator != VSPlayer.Instance.AvatarAnimator)
            {
                GameObjectUtil.Destroy(m_desktopAvatarAnimator.gameObject);
                m_desktopAvatarAnimator = null;
            }

            m_desktopAvatarTransform = VSPlayer.Instance.AvatarTransform;
            // With no avatar, the previous pivot and offset stay as they were.
            if (!m_desktopAvatarTransform)
            {
                return;
            }

            // An avatar that does not share the camera's parent is not used as the pivot. The
            // camera then rotates around itself and the head reference is cleared, which also
            // makes UpdateAvatarRotation return early.
            if (m_desktopAvatarTransform.parent != transform.parent)
            {
                m_avatarHeadTransform = null;
                m_centerOfRotation = transform;
                return;
            }

            m_desktopAvatarAnimator = VSPlayer.Instance.AvatarAnimator;
            m_desktopAvatarTransform = VSPlayer.Instance.AvatarTransform;

            // The offset is first computed against the camera itself. If no head bone is found
            // below, the pivot stays this transform with its own-frame position.
            Transform camTransform = transform;
            m_centerOfRotation = camTransform;
            Vector3 initialPosition = camTransform.position;
            m_localPosInCenterRotationsFrame =
                m_centerOfRotation.InverseTransformPoint(initialPosition);

            // Humanoid rigs give the head bone through the animator. Otherwise a descendant named
            // Head is searched for.
            if (m_desktopAvatarAnimator)
            {
                m_avatarHeadTransform = m_desktopAvatarAnimator.GetBoneTransform(HumanBodyBones.Head);
            }
            else
            {
                m_avatarHeadTransform = GameObjectUtil.FindDeepChild(m_desktopAvatarTransform, "Head");
            }

            if (!m_avatarHeadTransform)
            {
                return;
            }

            m_centerOfRotation = m_avatarHeadTransform;

            // Moves the camera 0.05 units along its view. The head-frame offset below is still
            // taken from the position before this move.
            camTransform.position += camTransform.forward * 0.05f;

            m_localPosInCenterRotationsFrame =
                m_centerOfRotation.InverseTransformPoint(initialPosition);

            // The camera's local height is then replaced by the user height.
            Vector3 position = camTransform.localPosition;
            position.y = VSPlayer.Instance.UserHeight;
            camTransform.localPosition = position;

            // The avatar is shifted by the camera's total move (the nudge plus the height change),
            // which keeps the body in the same place relative to the camera. The camera's target
            // becomes its new position.
            Vector3 newPos = camTransform.position;
            Vector3 delta = newPos - initialPosition;

            m_desktopAvatarTransform.position += delta;
            m_targetedPosition = newPos;

            // May end up null. ComputeAnimation checks for that.
            m_desktopAnimationController = m_desktopAvatarTransform.gameObject
                .GetComponent<DesktopAnimationController>();
        }

        /// <summary>
        /// The new behaviour of the mouse control
        /// </summary>
        private void NewHeadRotationBaseOnCenterOfRotation(Vector3 mousePosition)
        {
            // Absolute mapping from the drag start: a full screen height of drag is 360 degrees of
            // pitch and a full width is 360 degrees of yaw. For example, 540 px to the right on a
            // 1920 px wide screen adds 101.25 degrees of yaw to the start angles. Moving the mouse
            // up lowers the x angle, which pitches the view up.
            Vector3 offset = mousePosition - startMousePosition;
            Vector3 newEulerAngles = startEulerAngles + new Vector3(
                -offset.y * 360 / Screen.height,
                offset.x * 360 / Screen.width, //posAngle
                0.0f
            );

            Transform camTr = transform;
            Vector3 up = camTr.up;
            Vector3 right = camTr.right;
            Vector3 localEulerAngles = camTr.localEulerAngles;

            // Change from the camera's current angles. The % 360 keeps each component in (-360,
            // 360) but does not pick the shorter direction of turn.
            Vector3 angleChangeBetweenFrames = newEulerAngles - localEulerAngles;

            angleChangeBetweenFrames.x %= 360;
            angleChangeBetweenFrames.y %= 360;
            angleChangeBetweenFrames.z %= 360;

            // Changes below the threshold count as no rotation, so the camera then only slides
            // along its forward axis.
            m_needToMatchCamPosToHeadPosBecauseRotatingHead = angleChangeBetweenFrames.magnitude >
                                                              m_minAngleDiffForCameraMatchOnHead;

            // The head-to-camera offset is rotated by this frame's pitch (around the camera's
            // right axis) and yaw (around its up axis), which gives where the camera sits after
            // the turn.
            Vector3 currentPosition = m_centerOfRotation.position;
            Vector3 localPositionInGlobalRef
                = m_centerOfRotation.TransformPoint(m_localPosInCenterRotationsFrame);
            Vector3 difference = localPositionInGlobalRef - currentPosition;

            Vector3 deltaGlobal
                = Quaternion.AngleAxis(angleChangeBetweenFrames.x, right)
                  * Quaternion.AngleAxis(angleChangeBetweenFrames.y, up)
                  * difference;
            Vector3 newPosition = currentPosition + deltaGlobal;

            // IsAngleOutOfBounds applies newEulerAngles to the camera as a side effect. When pitch
            // passes the limit, the old angles are restored and the target becomes the unrotated
            // offset. The drag start is also rebased to the current mouse position and angles, so
            // further dragging continues from the limit instead of jumping.
            if (IsAngleOutOfBounds(newEulerAngles))
            {
                camTr.localEulerAngles = localEulerAngles;
                newPosition = currentPosition + difference;
                m_targetedPosition = newPosition;
                startEulerAngles = localEulerAngles;
                startMousePosition = mousePosition;
                return;
            }
            else
            {
                m_targetedPosition = newPosition;
            }
        }

        /// <summary>
        /// Rotate the camera around the avatarHead depending on the mouse movements on the screen
        /// </summary>
        /// <param name="mousePosition">The current mouse position.</param>
        private void NewHeadRotationBaseOnCenterOfRotationThirdPerson(Vector3 mousePosition)
        {
            // Orbits the third-person camera around this transform at its current distance, using
            // the angles stored at the drag start.
            Vector3 offset = mousePosition - startMousePosition;
            var camTransform = m_thirdViewCamera.transform;
            var avatarPosition = transform.position;
            float baseDistance = Vector3.Distance(camTransform.position, avatarPosition);
            // With m_thirdPersonRotationSpeed at 1, a full screen width of drag is one full turn
            // of yaw.
            var maxDegreeAngularSpeedInDegrees = 360f * m_thirdPersonRotationSpeed;
            float x = startEulerAngles.x;

            // Euler pitch comes back in [0, 360). Folding values above 180 into negatives lets the
            // clamp work; for example, 350 becomes -10.
            if (x > 180)
            {
                x -= 360;
            }

            Quaternion rotation = Quaternion.Euler(
                Mathf.Clamp(x - maxDegreeAngularSpeedInDegrees * offset.y / Screen.height,
                    -AvatarManager.LIMIT_ANGLE_AROUND_RIGHT_AXIS,
                    AvatarManager.LIMIT_ANGLE_AROUND_RIGHT_AXIS),
                maxDegreeAngularSpeedInDegrees * offset.x / Screen.width + startEulerAngles.y,
                0.0f);
            camTransform.rotation = rotation;
            // Placing the camera behind the pivot along its new forward keeps the pivot centered
            // in view at an unchanged distance.
            camTransform.position = avatarPosition - camTransform.forward * baseDistance;
        }

        /// <summary>
        /// Applies the candidate angles to the camera, then measures its pitch as the angle between
        /// its forward and that forward flattened onto the floor. It also passes the yaw between
        /// the body and the flattened view to RotateBody. It returns true when the pitch magnitude
        /// passes the right-axis limit, and the caller restores the angles in that case.
        /// </summary>
        private bool IsAngleOutOfBounds(Vector3 newEulerAngles)
        {
            Transform camTr = transform;

            camTr.localEulerAngles = newEulerAngles;
            Vector3 forward = camTr.forward;
            Vector3 projectedForwardOnFloor = forward;
            projectedForwardOnFloor.y = 0;

            Vector3 avatarForward = m_desktopAvatarTransform.forward;

            // Only the magnitude of this angle is compared below.
            float angleAroundRightAxis = Vector3.SignedAngle(forward, projectedForwardOnFloor,
                Vector3.Cross(forward, projectedForwardOnFloor));

            // Yaw from the avatar's facing to the flattened view, signed around world up.
            float angleForAvatarBodyRotation =
                Vector3.SignedAngle(avatarForward, projectedForwardOnFloor, Vector3.up);

            RotateBody(angleForAvatarBodyRotation);

            return Mathf.Abs(angleAroundRightAxis) > AvatarManager.LIMIT_ANGLE_AROUND_RIGHT_AXIS;
        }

        /// <summary>
        /// Stores the yaw for UpdateAvatarRotation only when it exceeds the up-axis limit, so small
        /// head turns leave the body still. A smaller angle leaves the previous pending value
        /// untouched.
        /// </summary>
        private void RotateBody(float angle)
        {
            if (Mathf.Abs(angle) > AvatarManager.LIMIT_ANGLE_AROUND_UP_AXIS)
            {
                m_angleForBodyAroundCenterOfRotation = angle;
            }
        }

        /// <summary>
        /// Rotates the avatar (mapped on camera) and matched the camera position with the avatar head
        /// The block needs to be in this order to avoid jittering effects
        /// </summary>
        private void UpdatePositionAndAvatarRotation()
        {
            // When there is no head pivot or no avatar, the camera is not pulled toward a head
            // target.
            if (UpdateAvatarRotation())
            {
                return;
            }

            MatchCameraPosBasedOnAvatarHeadPos();
        }

        public void ResetThirdPersonCameraPositionBasedOnUserHeight()
        {
            if (!ThirdPersonEnabled)
            {
                return;
            }

            // Keeps the direction of the local position and rescales its length to the user
            // height. For example, local (0, 3, -4) with height 1.8 becomes (0, 1.08, -1.44). A
            // zero local position stays zero.
            transform.localPosition = transform.localPosition.normalized * VSPlayer.Instance.UserHeight;
        }

        /// <summary>
        /// Modifies the rotation of the avatar
        /// </summary>
        private bool UpdateAvatarRotation()
        {
            // Returns true, meaning camera matching is skipped, when the camera is its own pivot
            // or there is no avatar.
            float deltaTime = Time.deltaTime;
            if (m_centerOfRotation == transform || !m_desktopAvatarTransform)
            {
                return true;
            }

            // With no movement input, the body turns toward the view gradually around the head
            // position. Each frame spends deltaTime × ROTATION_SPEED of the remaining angle, so
            // the remainder decays. For example, 60 degrees pending at 0.02 s per frame with a
            // speed of 5 turns 6 degrees and leaves 54.
            if (GlobalManager.Instance.MovementsManager.AnimatorInput.Equals(Vector2.zero))
            {
                float rotationAmount =
                    m_angleForBodyAroundCenterOfRotation * deltaTime * AvatarManager.ROTATION_SPEED;
                m_desktopAvatarTransform.RotateAround(m_centerOfRotation.position, Vector3.up,
                    rotationAmount);
                m_angleForBodyAroundCenterOfRotation -= rotationAmount;
            }
            else
            {
                // While moving, the body snaps to the camera's horizontal direction in one frame,
                // since a step of 2π radians covers any angle, and the pending turn is dropped.
                Vector3 forward = transform.forward;
                forward.y = 0;
                m_desktopAvatarTransform.forward
                    = Vector3.RotateTowards(m_desktopAvatarTransform.forward, forward.normalized,
                        Mathf.PI * 2, 0);
                m_angleForBodyAroundCenterOfRotation = 0;
            }

            return false;
        }

        private void MatchCameraPosBasedOnAvatarHeadPos()
        {
            Transform camTr = transform;
            Vector3 camPos = camTr.position;
            // Gaps over 0.25 units are closed in one frame. Smaller gaps are closed at the
            // configured speed per second.
            Vector3 deltaGap = m_targetedPosition - camPos;

            float gap = deltaGap.magnitude;

            Vector3 newCamPos = Vector3.MoveTowards(camPos, m_targetedPosition,
                gap > 0.25f
                    ? float.MaxValue
                    : GlobalManager.Instance.ConfigManager.ExportedSpeed * Time.deltaTime);
            // Forced realistic motion counts as head rotation, so the camera then always moves
            // toward the full target.
            m_needToMatchCamPosToHeadPosBecauseRotatingHead = m_needToMatchCamPosToHeadPosBecauseRotatingHead ||
                                                              m_forceRealistHeadMovements;

            if (m_needToMatchCamPosToHeadPosBecauseRotatingHead)
            {
                camTr.position = newCamPos;
            }
            else
            {
                // Otherwise only the part of the gap along the camera's forward axis is applied,
                // and all of it at once rather than at newCamPos's limited speed.
                Vector3 projection = Vector3.Project(deltaGap, camTr.forward);
                camTr.position += projection;
            }
        }

        /// <summary>
        /// Compute the animation depending on the input of the user
        /// </summary>
        private void ComputeAnimation()
        {
            // Avatars without a DesktopAnimationController get no animation input.
            if (m_desktopAnimationController == null)
            {
                return;
            }

            m_desktopAnimationController.ChangeTargetValueTo(GlobalManager.Instance.MovementsManager.AnimatorInput);
        }

        protected void Start()
        {
            // Uses this transform as the pivot before the avatar setup, then subscribes so the
            // setup repeats on every avatar change.
            m_centerOfRotation = m_centerOfRotation ? m_centerOfRotation : transform;
            VSPlayer.Instance.OnAvatarChanged += InitializeAvatarReferences;
            InitializeAvatarReferences();
        }

        protected override void OnEnable()
        {
            // Resets the real-time stamp used by keyboard movement, so the first frame after
            // enabling does not move the rig by the time spent disabled.
            realTime = Time.realtimeSinceStartup;
            CameraControllerInputActivated = true;
            // Re-runs the avatar setup when the avatar and head target are both known.
            if (m_desktopAvatarTransform && m_desktopHeadTarget)
            {
                InitializeAvatarReferences();
            }
        }

        protected override void Update()
        {
            if (!m_centerOfRotation)
            {
                return;
            }

            // Follower mode always takes the first-person path, even when a third-person mode is
            // selected.
            if (!ThirdPersonEnabled || m_currentControlMode == ControlMode.Follower)
            {
                FirstPersonViewUpdate();
            }
            else
            {
                ThirdPersonViewUpdate();
            }
        }

        private void LateUpdate()
        {
            // Follow runs after every Update of the frame, so it works with this frame's
            // positions.
            UpdateFollowMode();
        }

        private void FirstPersonViewUpdate()
        {
            // Keyboard movement moves the whole player rig, in the camera's own axes.
            Transform tr = Player.instance.transform;

            if (CameraControllerInputActivated && !IsMovementControlledByMoveManager &&
                m_currentControlMode == ControlMode.User)
            {
                MoveTransformAzerty(tr);
            }

            Vector3 mousePosition = InputManager.Instance.CameraRotation;

            // On the first frame of a rotate input, the mouse position and current angles are
            // stored. Later frames rotate from these values rather than step by step.
            if (!m_isRotating && InputManager.Instance.IsRotating)
            {
                startMousePosition = mousePosition;
                startEulerAngles = transform.localEulerAngles;
                m_isRotating = true;
                m_needToReplaceRotation = false;
            }

            // The target is reset each frame to the stored offset in the head frame. The rotation
            // step below may override it.
            m_targetedPosition = m_centerOfRotation.TransformPoint(m_localPosInCenterRotationsFrame);

            if (m_isRotating)
            {
                if (InputManager.Instance.IsRotating)
                {
                    // With no head pivot, the camera simply turns in place and has no pitch limit.
                    if (m_centerOfRotation == transform)
                    {
                        OldRotation(mousePosition);
                    }
                    else
                    {
                        NewHeadRotationBaseOnCenterOfRotation(mousePosition);
                    }

                    m_needToReplaceRotation = false;
                }

                // Releasing the rotate input sets m_needToReplaceRotation, which lets Follow turn
                // the view back toward the followed user.
                if (!InputManager.Instance.IsRotating)
                {
                    m_needToReplaceRotation = true;
                    m_isRotating = false;
                }
            }

            // User mode moves the avatar and camera and feeds the animator. Follower mode only
            // gathers input here and leaves positioning to Follow in LateUpdate.
            switch (m_currentControlMode)
            {
                case ControlMode.User:
                    UpdatePositionAndAvatarRotation();
                    ComputeAnimation();
                    break;
                case ControlMode.Follower:
                    if (Input.GetKeyDown(KeyCode.L))
                    {
                        SwitchAnchorTypeMode();
                    }

                    ChangeDistanceAndRotationBasedOnInput();
                    break;
            }
        }

        private void ThirdPersonViewUpdate()
        {
            Vector3 mousePosition = InputManager.Instance.CameraRotation;

            // The press frame stores the drag start and the release frame ends the drag. Only
            // frames where the button is held, not the press frame itself, orbit the camera.
            if (InputManager.Instance.GetMouseButtonDown((int) MouseButton.RightMouse))
            {
                startMousePosition = mousePosition;
                startEulerAngles = m_thirdViewCamera.transform.rotation.eulerAngles;
                m_isRotating = true;
                m_needToReplaceRotation = false;
            }
            else if (InputManager.Instance.GetMouseButtonUp((int) MouseButton.RightMouse))
            {
                if (m_isRotating)
                {
                    m_needToReplaceRotation = true;
                }

                m_isRotating = false;
            }
            else if (InputManager.Instance.GetMouseButton((int) MouseButton.RightMouse))
            {
                NewHeadRotationBaseOnCenterOfRotationThirdPerson(mousePosition);
                m_isRotating = true;
                m_needToReplaceRotation = false;
            }

            // The camera is not matched to the head here; only the body turn and the animation
            // run.
            UpdateAvatarRotation();
            ComputeAnimation();
        }

        /// <summary>
        /// Rotate the camera depending on the mouse movements on the screen. The camera is focused on the player head.
        /// </summary>
        private void OldRotation(Vector3 mousePosition)
        {
            // Same absolute mapping as the head-pivot rotation, but applied directly with no pitch
            // limit.
            Vector3 offset = mousePosition - startMousePosition;

            transform.localEulerAngles = startEulerAngles + new Vector3(
                -offset.y * 360 / Screen.height,
                offset.x * 360 / Screen.width, //posAngle
                0.0f
            );
        }

        /// <summary>
        /// Move the cam without modifying its rotation depending on ZQSD for AZERTY layout. In a virtual spaceship purpose move upwards and downwards. Sprints if shift pressed.
        /// </summary>
        /// <param name="tr">The avatar transform.</param>
        private void MoveTransformAzerty(Transform tr)
        {
            // Each axis adds two opposing keys, so holding both gives 0.
            float inputZ = 0;
            if (Input.GetKey(KeyCode.Z) || Input.GetKey(KeyCode.UpArrow))
            {
                inputZ++;
            }

            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                inputZ--;
            }

            float inputY = 0;

            // E moves up and A moves down along the camera's up axis.
            if (Input.GetKey(KeyCode.E))
            {
                inputY++;
            }

            if (Input.GetKey(KeyCode.A))
            {
                inputY--;
            }

            float inputX = 0;

            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                inputX++;
            }

            if (Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.LeftArrow))
            {
                inputX--;
            }

            float currentSpeed = speed;
            IsSprinting = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            if (IsSprinting)
            {
                currentSpeed = shiftSpeed;
            }

            // Uses real time since the last call, not Time.deltaTime, so the time scale does not
            // affect movement speed. The stamp is shared with OnEnable.
            float realTimeSinceStart = Time.realtimeSinceStartup;
            float deltaTime = realTimeSinceStart - realTime;
            realTime = realTimeSinceStart;

            PlanarInput = new Vector2(inputX, inputZ);
            // For example, Z held with speed 2 and a 0.016 s frame gives (0, 0, 0.032) in camera
            // space. TransformDirection turns this into world space, so looking down also moves
            // the rig downward.
            Vector3 translationOnInputs = new Vector3(inputX, inputY, inputZ) * currentSpeed * deltaTime;

            tr.position += transform.TransformDirection(translationOnInputs);
        }

        /// <summary>
        /// Same as above, but for QWERTY layout
        /// </summary>
        /// <param name="tr">The avatar transform.</param>
        private void MoveTransformQwerty(Transform tr)
        {
            // Same scheme as MoveTransformAzerty, with W forward, A left and Q down.
            float inputZ = 0;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
            {
                inputZ++;
            }

            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
            {
                inputZ--;
            }

            float inputY = 0;

            if (Input.GetKey(KeyCode.E))
            {
                inputY++;
            }

            if (Input.GetKey(KeyCode.Q))
            {
                inputY--;
            }

            float inputX = 0;

            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            {
                inputX++;
            }

            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            {
                inputX--;
            }

            float currentSpeed = speed;
            IsSprinting = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

            if (IsSprinting)
            {
                currentSpeed = shiftSpeed;
            }

            float realTimeSinceStart = Time.realtimeSinceStartup;
            float deltaTime = realTimeSinceStart - realTime;
            realTime = realTimeSinceStart;

            PlanarInput = new Vector2(inputX, inputZ);
            Vector3 translationOnInputs = new Vector3(inputX, inputY, inputZ) * currentSpeed * deltaTime;

            tr.position += transform.TransformDirection(translationOnInputs);
        }

        /// <summary>
        /// Return to forward/backward and lateral motion arround the center of the avatar and rotations arround it.
        /// </summary>
        public void ReturnToStandardControlMode()
        {
            // Only acts in follower mode. It hands movement back to the movement manager and
            // restores the avatar and key shortcuts.
            if (m_currentControlMode != ControlMode.Follower)
            {
                return;
            }

            m_currentControlMode = ControlMode.User;
            IsMovementControlledByMoveManager = true;
            m_targetToFollow = null;
            VSPlayer.Instance.AvatarTransform.gameObject.SetActive(true);
            InputManager.ActivateMoveKeyInput(true);
            InputManager.ActivateShortcutsKeyInput(true);
        }

        /// <summary>
        /// Enter the follower mode.
        /// </summary>
        public void SwitchToFollowingMode(OtherUserBehaviour targetToFollow)
        {
            // Drops to first person, since follower positioning runs on the first-person path.
            if (ThirdPersonEnabled)
            {
                SwitchThirdView((int) DesktopPlayerMode.FirstPerson);
            }

            // Resets the sample array and its frame index for the new follow session.
            m_speedArray = new Vector3[m_numberOfLastFramesToTake];
            m_currentFrameIndex = 0;

            m_currentControlMode = ControlMode.Follower;
            IsMovementControlledByMoveManager = false;
            m_targetToFollow = targetToFollow;
            // Hides the player's own avatar and turns off move and shortcut keys, so that only
            // Follow moves the rig.
            VSPlayer.Instance.AvatarTransform.gameObject.SetActive(false);

            InputManager.ActivateMoveKeyInput(false);
            InputManager.ActivateShortcutsKeyInput(false);
        }

        private void SwitchAnchorTypeMode()
        {
            m_useGlobalFixedPositionInsteadOfLocal = !m_useGlobalFixedPositionInsteadOfLocal;
        }

        private void UpdateFollowMode()
        {
            // Nothing to follow until a pivot exists.
            if (!m_centerOfRotation)
            {
                return;
            }

            if (m_currentControlMode == ControlMode.User)
            {
                return;
            }

            Follow();
        }

        private void ChangeDistanceAndRotationBasedOnInput()
        {
            Vector2 input = InputManager.Instance.DesktopPlanarInput;
            float verticalInput = InputManager.Instance.DesktopVerticalInput;

            m_hasInput = false;
            float deltaTime = Time.deltaTime;

            // Zoom speed grows with distance: the step is (1 + d / max × factor) × step speed ×
            // deltaTime. For example, at d = 10 with max 20, factor 3 and 1 m/s, forward input
            // shrinks the distance by 2.5 m per second, clamped to [0.25, 20].
            if (input.y != 0)
            {
                m_distanceToTarget = Mathf.Clamp(
                    m_distanceToTarget - input.y
                    * (1 + (m_distanceToTarget / m_maxDistanceAllowed) * m_speedFactorDependingOnDistance)
                    * m_distanceStepSpeedInMeters * deltaTime,
                    m_minDistanceAllowed,
                    m_maxDistanceAllowed);
                m_hasInput = true;
            }

            if (input.x != 0)
            {
                // Horizontal input changes yaw at m_angleStepSpeedInDegrees per second.
                m_planarSignedAngle = (m_planarSignedAngle + input.x * m_angleStepSpeedInDegrees * deltaTime) % 360;
                m_hasInput = true;
            }

            if (verticalInput != 0)
            {
                m_upwardSignedAngle =
                    Mathf.Clamp(m_upwardSignedAngle + verticalInput * m_angleStepSpeedInDegrees * deltaTime, -85, 85);
                m_hasInput = true;
            }

            // The latch stays set after input stops, until Follow sees the camera settled.
            if (m_hasInput)
            {
                m_hasChangedInput = true;
            }
        }

        /// <summary>
        /// Moves and rotates the cam depending on the target for the UserFollowMode
        /// </summary>
        private void Follow()
        {
            // Aims at the followed user's head height above their feet, computes a slot on a
            // sphere of radius m_distanceToTarget around it, moves the player rig so the camera
            // approaches the slot, and eases the camera's gaze back toward that head.
            var targetTransform = m_targetToFollow.AvatarSkeletonTransform;
            var camtr = transform;
            Vector3 myLookAt = camtr.position;
            Quaternion myAngles = camtr.rotation;
            var playerTransform = VSPlayer.Instance.transform;
            Vector3 currentPosition = playerTransform.position;
            // Offset from the player rig to the camera. Subtracting it from a camera target gives
            // the rig position that puts the camera there.
            Vector3 deltaTranslation = myLookAt - currentPosition;

            Vector3 tableMiddlePosition
                = m_targetToFollow.FeetPosition
                  + m_targetToFollow.UserHeight * Vector3.up;

            Vector3 vectorFromMyHeadToHisHeadPosition = tableMiddlePosition
                                                        - myLookAt;
            Vector3 horizontalLookAtVector = Vector3.ProjectOnPlane(
                Quaternion.AngleAxis(90, Vector3.up) * vectorFromMyHeadToHisHeadPosition,
                Vector3.up).normalized;

            //compute new targeted position
            float deltaTime = Time.deltaTime;
            Vector3 newPlayerPosition = currentPosition;

            float radPlanarSignedAngle = Mathf.Deg2Rad * m_planarSignedAngle;
            float radVerticalSignedAngle = Mathf.Deg2Rad * m_upwardSignedAngle;

            // Spherical coordinates turn yaw and pitch into a unit direction: yaw 0 and pitch 0 is
            // straight back, and yaw 90 is to the right. For example, yaw 90 with pitch 30 gives
            // forward 0, right 0.866 and up 0.5.
            float unitTranslationForward = Mathf.Cos(radPlanarSignedAngle) * Mathf.Cos(radVerticalSignedAngle);
            float unitTranslationRight = Mathf.Sin(radPlanarSignedAngle) * Mathf.Cos(radVerticalSignedAngle);
            float unitTranslationUp = Mathf.Sin(radVerticalSignedAngle);

            // Global mode uses fixed world axes. Local mode uses the target skeleton's axes, so
            // the slot turns with the followed user.
            Vector3 directionOfMotionFromTarget = m_useGlobalFixedPositionInsteadOfLocal
                ? unitTranslationForward * (Vector3.back) +
                  unitTranslationRight * Vector3.right + unitTranslationUp * Vector3.up
                : unitTranslationForward * (-targetTransform.forward) + unitTranslationRight * targetTransform.right +
                  unitTranslationUp * targetTransform.up;

            Vector3 targettedBackwardPosition
                = tableMiddlePosition + directionOfMotionFromTarget * m_distanceToTarget;

            float distanceToTargetedPosition = Vector3.Distance(targettedBackwardPosition, myLookAt);
            // Movement starts when the camera is farther than m_maxDistanceToMove from its slot,
            // when the latch is set, or when there is input. Smaller drifts of the slot are
            // otherwise ignored.
            bool tooFar = distanceToTargetedPosition > m_maxDistanceToMove;
            bool replaceAPosition = m_positionIsBeingReplaced ||
                                    (tooFar
                                     || m_hasInput || m_hasChangedInput);

            if (replaceAPosition)
            {
                // Each latch is cleared once the camera is close enough: 0.01 units for input, and
                // the stabilization distance for a large jump.
                bool distanceBigEnoughToReplacePositionIfIsBeingReplaced =
                    distanceToTargetedPosition > m_minDistanceBeforeBeingConsideredAsStabilized;
                bool distanceBigEnough = distanceToTargetedPosition > 0.01f;
                m_hasChangedInput = m_hasChangedInput && distanceBigEnough;
                m_positionIsBeingReplaced = m_positionIsBeingReplaced &&
                                            distanceBigEnoughToReplacePositionIfIsBeingReplaced;
                bool shouldReplacePosition = tooFar || m_hasChangedInput ||
                                             m_positionIsBeingReplaced;
                if (shouldReplacePosition)
                {
                    if (tooFar)
                    {
                        m_positionIsBeingReplaced = true;
                    }

                    // Rig position that would place the camera exactly on the slot.
                    Vector3 deltaToTarget = targettedBackwardPosition - deltaTranslation;

                    // Gaps beyond m_maxDistanceBeforeTeleporting are jumped in one frame instead
                    // of being eased.
                    if (distanceToTargetedPosition > m_maxDistanceBeforeTeleporting)
                    {
                        newPlayerPosition = deltaToTarget;
                    }
                    else
                    {
                        switch (m_usedFollowMethod)
                        {
                            case FollowMethod.SpeedFollow:
                            {
                                // Initialized on first use and updated after each step.
                                if (m_previousTargetedPosition.Equals(Vector3.zero))
                                {
                                    m_previousTargetedPosition = targettedBackwardPosition;
                                }

                                // User input shortens the time to reach the slot; for example, 1 s
                                // × 0.1 gives 0.1 s.
                                float timeToReachTargetPosition = m_hasInput
                                    ? m_maxTimeToReachTarget * m_timeFactorIfInput
                                    : m_maxTimeToReachTarget;
                                // The velocity is computed from the camera-to-slot gap and added
                                // to the rig, since the camera moves with the rig.
                                newPlayerPosition = currentPosition + GetTranslationAtCalculatedSpeed(
                                    targettedBackwardPosition, myLookAt,
                                    deltaTime, timeToReachTargetPosition, deltaTime);
                                m_previousTargetedPosition = targettedBackwardPosition;

                                break;
                            }
                        }
                    }
                }
            }

            //compute new rotation
            if (!m_isRotating)
            {
                // Automatic look-at runs only while the user is not rotating with the mouse.
                switch (m_mainRotationInterpolationMethod)
                {
                    case RotationInterpolationMethod.VectorLookAtLerp:
                    {
                        Vector3 lastVisionVector = camtr.forward;
                        Vector3 lastCamPosition = camtr.position;
                        Vector3 heightTargetPos = m_targetToFollow.FeetPosition
                                                  + m_targetToFollow.UserHeight * Vector3.up;
                        Vector3 lastVisionHorizontalProjection = heightTargetPos - lastCamPosition;
                        // Any input forces the gaze to be turned back toward the head.
                        if (m_hasInput)
                        {
                            m_needToReplaceRotation = true;
                            m_needToReplaceRotationDueToTranslation = true;
                        }
                        else if (!m_needToReplaceRotation)
                        {
                            // Without input, a turn starts only when the view is more than
                            // m_minAngleToReplaceAutomaticallyCam degrees off the direction to the
                            // head.
                            m_needToReplaceRotationDueToTranslation = Vector3.Angle(lastVisionVector,
                                                                          lastVisionHorizontalProjection) >
                                                                      m_minAngleToReplaceAutomaticallyCam;
                            m_needToReplaceRotation = m_needToReplaceRotation ||
                                                      m_needToReplaceRotationDueToTranslation;
                        }

                        if (m_needToReplaceRotation)
                        {
                            if (m_needToReplaceRotationDueToTranslation)
                            {
                                // Each frame looks at a point moved from the current gaze point
                                // toward the head by dampening × deltaTime of the gap, for example
                                // 3 × 0.02 = 6 %, which gives an eased turn. The turn ends once
                                // within the no-input angle. During input the threshold is 0, so
                                // this test does not end it.
                                float dampening = m_hasInput
                                    ? m_rotationDampingWithUserInput
                                    : m_rotationDampingNoUserInput;
                                float distanceFromCamToHead =
                                    Vector3.Distance(lastCamPosition, heightTargetPos);
                                Vector3 closerHeadPos = (lastCamPosition + camtr.forward * distanceFromCamToHead);
                                Vector3 point = Vector3.Lerp(closerHeadPos, heightTargetPos,
                                    dampening * Time.deltaTime);
                                camtr.LookAt(point);
                                bool camLookIsAlignedWithHead =
                                    Vector3.Angle(camtr.forward, lastVisionHorizontalProjection) <
                                    (m_hasInput ? 0 : m_maxAngleToConsiderBeingReplacedRotationNoUserInput);
                                if (camLookIsAlignedWithHead)
                                {
                                    m_needToReplaceRotationDueToTranslation = false;
                                    m_needToReplaceRotation = false;
                                }
                            }
                            else
                            {
                                // A turn started by releasing the mouse ends when the gaze point
                                // at head distance is within
                                // m_minDistanceBetweenLookAtsToRotateWithUserInput of the head.
                                // Otherwise it keeps easing at the with-input damping.
                                float distanceFromCamToHead =
                                    Vector3.Distance(lastCamPosition, heightTargetPos);
                                Vector3 closerHeadPos = (lastCamPosition + camtr.forward * distanceFromCamToHead);

                                float distanceBetweenRotationCenterAndCamWayToLookAt =
                                    Vector3.Distance(heightTargetPos, closerHeadPos);

                                if (distanceBetweenRotationCenterAndCamWayToLookAt <
                                    m_minDistanceBetweenLookAtsToRotateWithUserInput)
                                {
                                    m_needToReplaceRotation = false;
                                }
                                else
                                {
                                    Vector3 point = Vector3.Lerp(closerHeadPos, heightTargetPos,
                                        m_rotationDampingWithUserInput * Time.deltaTime);
                                    camtr.LookAt(point);
                                }
                            }
                        }

                        break;
                    }
                    default:
                    {
                        // Any method other than VectorLookAtLerp is rejected.
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }

            // The rig is written even when no move was chosen; newPlayerPosition then equals its
            // current position.
            playerTransform.position = newPlayerPosition;
        }

        /// <summary>
        /// Computing translation between frame based on position, delta and theoretical speed
        /// </summary>
        private Vector3 GetTranslationAtCalculatedSpeed(Vector3 targetedHeadPosition,
            Vector3 currentHeadPosition, float deltaTime, float timeToReachTarget,
            float timeToReachMaxSpeedWithInput)
        {
            // The desired velocity covers the whole gap in timeToReachTarget. For example, 2 units
            // in 0.1 s gives 20 units/s, which is later capped by m_maxTranslationSpeed.
            Vector3 targetedSpeedVector = (targetedHeadPosition - currentHeadPosition) / timeToReachTarget;
            return GetTranslationForTargetedSpeed(targetedSpeedVector, deltaTime, timeToReachMaxSpeedWithInput);
        }

        /// <summary>
        /// Computing translation between frame based on targeted speed and timeToMaxSpeed and a time factor
        /// </summary>
        private Vector3 GetTranslationForTargetedSpeed(Vector3 maxTargetedSpeed,
            float deltaTime, float timeToReachMaxSpeedWithInput)
        {
            // Velocity eases toward the capped target: the difference is divided by a ramp time
            // and applied for deltaTime. For example, a previous velocity of 0, a target of 3
            // units/s, a ramp of 0.1 s and a deltaTime of 0.02 s give a new velocity of 0.6 and a
            // move of 0.012 units. When the ramp equals deltaTime, as Follow passes during input,
            // the target velocity is reached in one frame.
            float realTargetedSpeed = Mathf.Min(maxTargetedSpeed.magnitude, m_maxTranslationSpeed);
            Vector3 neededSpeedVector =
                maxTargetedSpeed.normalized * realTargetedSpeed
                - m_previousSpeedVector;
            Vector3 getNewTranslationSpeedVector = neededSpeedVector /
                                                   (m_reachMaxSpeedInstantlyIfInput && m_hasInput
                                                       ? timeToReachMaxSpeedWithInput
                                                       : m_maxTimeToReachMaxSpeed);
            Vector3 neededSpeedFromFrameToFrameIncludingTimeAtMaxSpeed =
                m_previousSpeedVector + getNewTranslationSpeedVector * deltaTime;

            // Persisted so the next frame eases from this velocity.
            m_previousSpeedVector = neededSpeedFromFrameToFrameIncludingTimeAtMaxSpeed;

            return neededSpeedFromFrameToFrameIncludingTimeAtMaxSpeed * deltaTime;
        }

        private Vector3 m_previousTargetedPosition = Vector3.zero;
        [SerializeField] private Vector3 m_previousSpeedVector = Vector3.zero;
        /// <summary>
        /// Follow radius in meters, kept within [m_minDistanceAllowed, m_maxDistanceAllowed] by
        /// input.
        /// </summary>
        [SerializeField] private float m_distanceToTarget = 2f;
        [SerializeField] private float m_speedFactorDependingOnDistance = 3;
        [SerializeField] private float m_minDistanceAllowed = 0.25f;
        [SerializeField] private float m_maxDistanceAllowed = 20f;
        [SerializeField] private float m_angleStepSpeedInDegrees = 45f;
        [SerializeField] private float m_distanceStepSpeedInMeters = 1f;

        /// <summary>
        /// Slot distance that starts a repositioning when there is no input.
        /// </summary>
        [SerializeField] private float m_maxDistanceToMove = 0.5f;
        [SerializeField] private float m_minDistanceBeforeBeingConsideredAsStabilized = 0.05f;
        /// <summary>
        /// Gap beyond which the rig jumps straight to the slot.
        /// </summary>
        [SerializeField] private float m_maxDistanceBeforeTeleporting = 5;
        [SerializeField] private float m_maxTranslationSpeed = 3;
        [SerializeField] private float m_maxTimeToReachTarget = 1f;
        [SerializeField] private float m_timeFactorIfInput = 0.1f;

        [SerializeField] private bool m_reachMaxSpeedInstantlyIfInput = true;
        [SerializeField] private float m_maxTimeToReachMaxSpeed = 0.1f;
        [SerializeField] private int m_numberOfLastFramesToTake = 10;
        [SerializeField] private float m_predictionFollowBehindFactor = 0.75f;
        [SerializeField] private bool m_useGeometricSequenceInsteadOfArithmetic = true;
        [SerializeField] private float m_relationBetweenFramesWeights = 1.1f;
        [SerializeField] private float m_timeOfPrediction = 0.1f;
        /// <summary>
        /// Starts true. It is set when mouse rotation is released in either view and cleared while
        /// rotating, and Follow uses it to turn the camera back toward the followed head.
        /// </summary>
        private bool m_needToReplaceRotation = true;
        [SerializeField] private float m_minAngleToReplaceAutomaticallyCam = 20;
        [SerializeField] private float m_maxAngleToConsiderBeingReplacedRotationNoUserInput = 7.5f;
        [SerializeField] private float m_rotationDampingNoUserInput = 3f;
        [SerializeField] private float m_minDistanceBetweenLookAtsToRotateWithUserInput = 0.1f;
        [SerializeField] private float m_rotationDampingWithUserInput = 4f;
        [SerializeField] private float m_maxAngleToReplaceAutomaticallyCam = 20;
        [SerializeField] private float m_minAngleToConsiderBeingReplacedRotation = 1f;

        [SerializeField] private float m_maxAngularSpeedInRadians = 3f;

        [SerializeField] private float m_thirdPersonRotationSpeed = 1f;
        [SerializeField] private float m_thirdPersonRotationAvatarSpeed = 1f;
        [SerializeField] private float m_thirdPersonCamTranslationSpeed = 10f;
        [SerializeField] private float m_maxDistanceThirdViewCam = 5f;

        /// <summary>
        /// FirstPerson is the only mode in which ThirdPersonEnabled is false.
        /// </summary>
        public enum DesktopPlayerMode
        {
            FirstPerson,
            ThirdPersonCamFrame,
            ThirdPersonAvatarFrame
        };

        /// <summary>
        /// Starts as FirstPerson, the default enum value.
        /// </summary>
        private DesktopPlayerMode m_desktopPlayerMode;

        [SerializeField] private Camera m_thirdViewCamera;
        [SerializeField] private Camera m_firstPersonViewCamera;
        /// <summary>
        /// Transform that RotateAvatar3rdPersonAvatarFrame turns.
        /// </summary>
        [SerializeField] private Transform m_transformTarget;

        /// <summary>
        /// Local position of the rig head target saved on entering third person and restored on
        /// leaving it.
        /// </summary>
        private Vector3 m_rigHeadTargetPosOnFirstPerson;

        public DesktopPlayerMode PlayerMode => m_desktopPlayerMode;

        public bool ThirdPersonEnabled => m_desktopPlayerMode != DesktopPlayerMode.FirstPerson;
        public Camera ThirdPersonCam => m_thirdViewCamera;

        /// <summary>
        /// Follow supports only this value and throws for any other.
        /// </summary>
        private enum RotationInterpolationMethod
        {
            VectorLookAtLerp
        };

        public enum FollowMethod
        {
            SpeedFollow
        }

        /// <param name="enumValue">converted to DesktopPlayerMode type value</param>
        public void SwitchThirdView(int enumValue)
        {
            DesktopPlayerMode previousDesktopMode = m_desktopPlayerMode;
            // Switching to the mode already set does nothing.
            m_desktopPlayerMode = (DesktopPlayerMode) enumValue;

            if (previousDesktopMode == m_desktopPlayerMode)
            {
                return;
            }

            // Both calls read ThirdPersonEnabled, which already reflects the new mode at this
            // point.
            ReplaceRigHeadTarget();

            UpdateOtherCams();

            // Both branches apply the same three settings in opposite order. Entering third person
            // activates the third-view camera before disabling the first-person one; leaving it
            // enables the first-person camera before deactivating the third-view one.
            if (ThirdPersonEnabled)
            {
                m_firstPersonViewCamera.GetComponent<CameraViewLayerBehaviour>().enabled = !ThirdPersonEnabled;
                m_thirdViewCamera.gameObject.SetActive(ThirdPersonEnabled);
                m_firstPersonViewCamera.enabled = !ThirdPersonEnabled;
            }
            else
            {
                m_firstPersonViewCamera.enabled = !ThirdPersonEnabled;
                m_thirdViewCamera.gameObject.SetActive(ThirdPersonEnabled);
                m_firstPersonViewCamera.GetComponent<CameraViewLayerBehaviour>().enabled = !ThirdPersonEnabled;
            }

            // The event fires only when crossing between first person and a third-person mode, not
            // between the two third-person modes.
            if (previousDesktopMode == DesktopPlayerMode.FirstPerson ||
                m_desktopPlayerMode == DesktopPlayerMode.FirstPerson)
            {
                VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop?.Invoke();
            }
        }

        private void ReplaceRigHeadTarget()
        {
            // Entering third person saves the head target's local position, and returning to first
            // person restores it.
            if (ThirdPersonEnabled)
            {
                m_rigHeadTargetPosOnFirstPerson = VSPlayer.Instance.RiggingHeadDesktopTarget.localPosition;
            }
            else
            {
                VSPlayer.Instance.RiggingHeadDesktopTarget.localPosition = m_rigHeadTargetPosOnFirstPerson;
            }
        }

        private void UpdateOtherCams()
        {
            // SetParent with worldPositionStays false keeps the cameras' local pose, so they
            // follow whichever view is now active.
            var tr = ThirdPersonEnabled ? m_thirdViewCamera.transform : transform;
            VSPlayer.Instance.GetUnderworldCamera().transform.SetParent(tr,false);
            VSPlayer.Instance.GetOverlayCamera().transform.SetParent(tr,false);
        }

        public void ThirdPersonCamMove(float input)
        {
            if (!ThirdPersonEnabled)
            {
                return;
            }

            var camTransform = m_thirdViewCamera.transform;
            // The zoom step scales with the current distance. For example, distance 2, input 0.1,
            // speed 10 and max 5 give 2 − 0.1 × 10 × 2 / 2.5 = 1.2. The result is clamped to
            // [0.01, m_maxDistanceThirdViewCam].
            float distance = Vector3.Distance(camTransform.position, transform.position);
            float newDistance = Mathf.Clamp(
                distance - input * m_thirdPersonCamTranslationSpeed * distance / (m_maxDistanceThirdViewCam * 0.5f),
                0.01f,
                m_maxDistanceThirdViewCam);
            // Keeps the camera's facing and slides it along that facing to the new distance.
            camTransform.position = transform.position - camTransform.forward *
                newDistance;
        }

        public void RotateAvatarMappedOnThirdViewCam()
        {
            if (!ThirdPersonEnabled)
            {
                return;
            }

            // Turns this transform to face the camera's horizontal direction. The camera's world
            // position and rotation are saved and restored, so it stays put even if it moves with
            // this transform.
            var camTransform = m_thirdViewCamera.transform;
            var pos = camTransform.position;
            var rot = camTransform.rotation;
            transform.forward = Vector3.ProjectOnPlane(camTransform.forward, Vector3.up).normalized;
            camTransform.SetPositionAndRotation(pos, rot);
        }

        public void RotateAvatar3rdPersonAvatarFrame(float signedAnglePerFrame)
        {
            // A zero angle does nothing.
            if (!ThirdPersonEnabled || signedAnglePerFrame == 0)
            {
                return;
            }

            var camTransform = m_thirdViewCamera.transform;
            var pos = camTransform.position;
            var rot = camTransform.rotation;
            // Rotates around the target's own up axis, since Rotate defaults to local space,
            // scaled by m_thirdPersonRotationAvatarSpeed.
            m_transformTarget.Rotate(Vector3.up,
                signedAnglePerFrame * m_thirdPersonRotationAvatarSpeed);
            camTransform.SetPositionAndRotation(pos, rot);
        }

        /// <summary>
        /// Replaces the base class's GUI drawing; nothing is drawn, even when showInstructions is
        /// set.
        /// </summary>
        protected override void OnGUI()
        {
            if (showInstructions)
            {
            }
        }
    }
}
