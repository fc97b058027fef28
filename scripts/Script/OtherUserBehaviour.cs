/*
 * Drives the in-scene copy of one networked participant: it loads and rigs a Ready Player Me
 * avatar, moves its head, body and hands toward the latest received pose, and keeps the name tag,
 * key-plan icon, highlight and speaker indicator in step. Pose messages reach SetPlayerUpdate
 * through OnPhotonSerializeView, which keeps the last two messages and the time between them;
 * Update then blends from the older pose, or from the current transforms, toward the newest one.
 * Description messages go through SetPlayerDescription, which reloads the avatar when its URL or
 * VR/Desktop mode changes. Each loaded avatar ends in SetReadyPlayerMeHead, which clears the old
 * one, rigs the new one and snaps it to the last known pose. On the owning client the component
 * instead attaches PhotonNetworkHand components to the local hands and sends the local state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ReadyPlayerMe;
using RootMotion.FinalIK;
using Script.Avatars;
using static Script.General.AppState;
using Script.General.Managers;
using Script.IHM.Desktop.Toolbar;
using Script.IHM.Plan;
using Script.Network.Photon;
using Script.Network.Voice;
using Sirenix.Utilities;
using TMPro;
using VS;
using VS.Interaction;
using VS.Util;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using WebSocketSharp;

namespace Script
{
    /// <summary>
    /// Runs on both sides of a Photon view: for the owner it sends the local player's state and
    /// networks its hands, for everyone else it renders the distant user from the received
    /// messages.
    /// </summary>
    public class OtherUserBehaviour : MonoBehaviourPunCallbacks, IPunObservable, IPunInstantiateMagicCallback
    {
        // For VR, the head is where the camera is, for Desktop, it is the same as BodyHolder
        [SerializeField] private Transform m_head;
        /// <summary>
        /// Destroyed by CleanAllPreviousReferences on every avatar change, so it must not hold
        /// objects that have to survive a reload.
        /// </summary>
        [SerializeField] protected Transform m_realHead;

        // localFrame is more or less an axis for the user's head direction, to know what his position is,
        [SerializeField] private Transform m_localFrame;

        // for VR, it serves as an axis for rotating based on this players' head's rotation, for both body and hands
        // For Desktop, it serves as a pivot point for head movements 
        // in both cases it serves as the position of the body's centre.
        [SerializeField] protected Transform m_headRotationLocalFrame;

        // Desktop rigging system
        [SerializeField] private Transform m_riggingHeadTarget;
        /// <summary>
        /// Passed to AvatarManager as IK targets in Desktop mode, and for half-body avatars in VR
        /// the head target is used too; see SetAvatar.
        /// </summary>
        [SerializeField] private Transform m_riggingRightHandTarget;
        [SerializeField] private Transform m_riggingLeftHandTarget;

        // Hands of the user, context depends on VR-Desktop mode
        [SerializeField] private Transform m_leftHandHolder;
        [SerializeField] private Transform m_rightHandHolder;

        // For VR, this is the left hand of the body skeleton, for Desktop this is innacurate
        [SerializeField] protected Transform m_realLeftHand;

        // For VR, this is the right hand of the body skeleton, for Desktop this is innacurate
        [SerializeField] protected Transform m_realRightHand;

        // objects holding all networked hands, sent to others
        [SerializeField] private Script.Network.Photon.PhotonNetworkHand m_photonNetworkLeftHand;
        /// <summary>
        /// These three may be replaced at runtime: AddNetworkVrHands and AddNetworkDesktopHands
        /// destroy them and attach fresh components on the owner's hands.
        /// </summary>
        [SerializeField] private Script.Network.Photon.PhotonNetworkHand m_photonNetworkRightHand;
        [SerializeField] private Script.Network.Photon.PhotonNetworkHand m_photonNetworkDesktopHand;

        // Those are for aspects of the scene being updated with the other person's information
        [SerializeField] protected TextMeshPro m_nameTextMesh;
        /// <summary>
        /// Shown under the name; NoCompanyName and CompanyName toggle it and shift the name tag by
        /// m_nameTagWidth to close or open the gap.
        /// </summary>
        [SerializeField] protected TextMeshPro m_companyNameTextMesh;
        [SerializeField] protected FloorInteraction m_keyplanHint;
        /// <summary>
        /// Looked up under m_keyplanHint when not set in the inspector.
        /// </summary>
        [SerializeField] private KeyPlanNameTagBehaviour m_keyPlanNameTagBehaviour;
        /// <summary>
        /// Starts true so the first NoCompanyName call shifts the name tag down once; CompanyName
        /// shifts it back up only when this is false.
        /// </summary>
        private bool m_hasCompanyName = true;

        private Transform[] m_exceptionsKeyPlan;
        /// <summary>
        /// Children of m_headRotationLocalFrame that CleanAllPreviousReferences keeps; without it
        /// the name tags and key-plan hint would be destroyed on every avatar reload.
        /// </summary>
        private GameObject[] m_doNotDestroyGo;
        /// <summary>
        /// Local distance the name tag moves when the company line is hidden or shown.
        /// </summary>
        private float m_nameTagWidth = 1.6f;
        /// <summary>
        /// Used for the highlight outline, key-plan icon, hands and interaction bubble;
        /// SetUserColor pushes a new value to all of them.
        /// </summary>
        private Color m_userColor = Color.green;

        // The world height of the user
        protected float m_userHeight = 1.75f;

        // Sends a view update with the Vr or Desktop data of the player
        [SerializeField] protected PhotonView m_photonView;

        /// <summary>
        /// When false, Update neither interpolates nor repositions the name tag, leaving the
        /// transforms to whoever turned it off.
        /// </summary>
        [SerializeField]
        protected bool m_interpolateMovements = true; // set to false by DistantUserInterpolation if needed

        /// <summary>
        /// Interval between the last two received pose messages; it is the denominator of the
        /// interpolation fraction, and zero means the newest pose is applied at once.
        /// </summary>
        private float m_timeBetweenReceivedInfo = 0f;
        /// <summary>
        /// Time elapsed since the newest pose message; reset to zero by SetPlayerUpdate and used as
        /// the numerator of the interpolation fraction.
        /// </summary>
        protected float m_timeSinceLastReceivedInfo = 0f;

        // those are the position from which the remote player is set (from their position at this frame), interpolating towards m_targetX
        private Vector3 m_startHeadPosition;
        private Vector3 m_startBodyPosition;
        private Quaternion m_startHeadRotation;
        private Quaternion m_startBodyRotation;

        // those are the hands transform from which the remote player is set (from their position at this frame), interpolating towards m_targetX
        private Vector3 m_startLeftHandPosition;
        private Quaternion m_startLeftHandRotation;
        private Vector3 m_startRightHandPosition;
        private Quaternion m_startRightHandRotation;

        /// <summary>
        /// Local position of m_headRotationLocalFrame captured once at setup; SetAvatar zeroes it
        /// in Desktop mode, so ReinitializationOfReferences restores this value when the avatar
        /// goes back to VR.
        /// </summary>
        private Vector3 m_startVrLocalPositionOfHeadLocalFrameForRotation;
        /// <summary>
        /// Remembered so SetStateOfSpeakerInWorld can skip calls where neither the visibility nor
        /// the mute state changed.
        /// </summary>
        private bool m_previousMicrophoneIsMutedState = false;

        // Control booleans for the highlight
        private bool m_isHighlightDone;
        /// <summary>
        /// Set by SetFirstFrame after a snap; the next SetPlayerUpdate clears it and drops the
        /// older message so interpolation starts from the snapped transforms.
        /// </summary>
        private bool m_isFirstFrame;
        /// <summary>
        /// Becomes true once PlayerUpdate has run inside a room; before that, SetReadyPlayerMeHead
        /// runs the reference setup itself.
        /// </summary>
        protected bool m_isInitialized;
        /// <summary>
        /// Vertical distance from the avatar root to its head bone, measured right after rigging;
        /// FeetPosition uses it to find the floor below the head.
        /// </summary>
        protected float m_initialHeightDisplacement;

        // Allows us to see which actor id has been attributed to us when being instantiated
        private int m_id;

        // Those variables are used to create a highlight, when hovering the Desktop screen with the mouse, that is sent to others
        private GameObject m_highlightHolder;
        /// <summary>
        /// Parallel to m_existingSkinnedRenderers, one slot per source renderer; slots for skipped
        /// renderers stay null.
        /// </summary>
        private SkinnedMeshRenderer[] m_highlightSkinnedRenderers;
        private SkinnedMeshRenderer[] m_existingSkinnedRenderers;
        private static readonly int GvOutlineColor = Shader.PropertyToID("g_vOutlineColor");
        /// <summary>
        /// Shared by every instance; reloaded from Resources each time a player's references are
        /// set up, and copied per highlight in CreateHighlightRenderers.
        /// </summary>
        private static Material s_highlightMat;

        
        // those are the parts of the user that actually is animated and can be interpolated
        protected GameObject m_readyPlayerMeAvatarInstance;
        private VRIK m_avatarVrIk;
        protected Animator m_avatarAnimator;
        /// <summary>
        /// In VR this is set to m_headRotationLocalFrame by SetAvatar; it receives only the pitch
        /// and roll of the head while m_localFrame carries the yaw.
        /// </summary>
        private Transform m_actualHeadRotationLocalFrame;
        /// <summary>
        /// Head bone of the loaded avatar (animator bone for full body, child named "Head"
        /// otherwise); the name tag is placed above it every frame.
        /// </summary>
        private Transform m_realAvatarHead;

        /// <summary>
        /// Older of the two most recent pose messages, used as the interpolation start; null means
        /// start from the current transforms.
        /// </summary>
        protected VSPlayer.PlayerUpdateStateMessage m_secondToLastPlayerUpdate;
        protected VSPlayer.PlayerUpdateStateMessage m_lastPlayerUpdate;
        /// <summary>
        /// Starts as an empty message so the first real description differs from it and applies
        /// avatar, height, color and state changes.
        /// </summary>
        private VSPlayer.PlayerDescriptionStateMessage m_lastPlayerDescription = new VSPlayer.PlayerDescriptionStateMessage();
        /// <summary>
        /// Only found on full-body Desktop avatars; SetAnimationInput does nothing while it is
        /// missing.
        /// </summary>
        private DesktopAnimationController m_desktopAnimationController;

        private bool m_isVr;

        [SerializeField]
        private Animator
            m_speakerInWorldAnimator; // show a speaker above me when I'm talking (to basic desktop users too)

        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        private static readonly string SPEAKER_ANIMATION_NAME = "AnimationPlay";
        private static readonly int PLAY_SPEAKER_ANIMATION = Animator.StringToHash("play");

        public Transform LeftHandHolder => m_leftHandHolder;
        public Transform RightHandHolder => m_rightHandHolder;

        public PhotonNetworkHand LeftNetworkedHand => m_photonNetworkLeftHand;
        public PhotonNetworkHand RightNetworkedHand => m_photonNetworkRightHand;
        public PhotonNetworkHand DesktopNetworkedHand => m_photonNetworkDesktopHand;
        public bool IsVr => m_isVr;

        /// <summary>
        /// Every live instance, including the one owned locally; entries are added in
        /// InitializePlayer and removed in OnDestroy.
        /// </summary>
        public static List<OtherUserBehaviour> OtherUsers = new List<OtherUserBehaviour>();

        public Animator AvatarAnimator => m_avatarAnimator;
        /// <summary>
        /// Throws if read before an avatar has been loaded, since the instance field is still null.
        /// </summary>
        public Transform AvatarSkeletonTransform => m_readyPlayerMeAvatarInstance.transform;
        public Transform AvatarRealHeadTransform => m_realAvatarHead;
        protected UnityAction m_onInitializationEnded;
        protected PhotonNetworkInstanceBehaviour m_networkInstance;
        public Color UserColor => m_userColor;

        /// <summary>
        /// Setting the height also starts an avatar resize, which only has an effect once an
        /// animator exists.
        /// </summary>
        public float UserHeight
        {
            get => m_userHeight;
            set
            {
                m_userHeight = value;
                ResizeAvatar(m_userHeight);
            }
        }

        /// <summary>
        /// Root position moved down by the part of the user's height not covered by the
        /// root-to-head distance. Example: a head 1.6 above the root and a height of 1.75 give a
        /// point 0.15 below the root.
        /// </summary>
        public Vector3 FeetPosition => m_readyPlayerMeAvatarInstance.transform.position +
                                       (m_initialHeightDisplacement - UserHeight) *
                                       Vector3.up;

        public int Id
        {
            get => m_id;
            set => m_id = value;
        }

        protected SpeakerController m_speakerController;
        protected AudioSource m_audioSource;
        public PhotonNetworkLinkBetweenAudioSourceAndDistantUser PhotonNetworkLinkBetweenAudioSourceAndDistantUser { get; set; }

        /// <summary>
        /// Read on each access from the shared network manager, so it needs that manager to exist.
        /// </summary>
        protected bool IsUsingReadyPlayerMe => PhotonNetworkManager.Instance.IsUsingReadyPlayerMe;

        public Transform Head => m_head;

        public PossibleStates CurrentState { get; private set; }

        /// <summary>
        /// Not used by the members of this class.
        /// </summary>
        protected enum MainLoopOfInterpolation
        {
            Update = 0,
            LateUpdate = 1,
            FixedUpdate = 2,
        }

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// InitializePlayer must run before the reference setup, because it resolves m_photonView
        /// and wires the hands that the setup then reads. The resize has no effect until an avatar
        /// animator is present.
        /// </summary>
        protected virtual void Start()
        {
            InitializePlayer();
            InitializeAvatarReferencesAndControlVariables();
            ResizeAvatar(m_userHeight);
        }

        /// <summary>
        /// Registers this instance and decides which hand path to use: the owner attaches network
        /// components to its own hands, others initialize the prefab's hands as receivers of the
        /// distant user's data.
        /// </summary>
        protected virtual void InitializePlayer()
        {
            OtherUsers.Add(this);
            if (!m_photonView)
                m_photonView = PhotonView.Get(this);

            // Observables are found automatically so this component's OnPhotonSerializeView takes
            // part in serialization without inspector setup.
            m_photonView.observableSearch = PhotonView.ObservableSearch.AutoFindAll;
            m_photonView.FindObservables();

            if (m_photonView.IsMine)
                AddNetworkHands();
            else
                InitializeNetworkHands();

            // Subscriptions are removed in OnDestroy; the handler only acts on the owner,
            // re-attaching the network hands after a mode switch.
            VSPlayer.OnAfterSwitchingToVr += HandleSwitchingBetweenVrAndDesktopWhenConnected;
            VSPlayer.OnAfterSwitchingToDesktop += HandleSwitchingBetweenVrAndDesktopWhenConnected;
        }

        /// <summary>
        /// Resolves optional references from the hierarchy and resets the message timers. It runs
        /// from Start, and earlier from SetReadyPlayerMeHead when an avatar arrives before
        /// initialization, so it may run twice.
        /// </summary>
        private void InitializeAvatarReferencesAndControlVariables()
        {
            // Captured before any avatar is rigged, because SetAvatar zeroes this local position
            // in Desktop mode.
            m_startVrLocalPositionOfHeadLocalFrameForRotation = m_headRotationLocalFrame.localPosition;
            s_highlightMat =
                Resources.Load("SteamVR_HoverHighlight", typeof(Material)) as Material;
            if (s_highlightMat == null)
                Debug.LogError(
                    "<b>[SteamVR Interaction]</b> Hover Highlight Material is missing. Please create a material named 'SteamVR_HoverHighlight' and place it in a Resources folder",
                    this);

            if (!m_head)
                m_head = gameObject.transform;

            if (m_keyplanHint)
                m_exceptionsKeyPlan = m_keyplanHint.gameObject.GetComponentsInChildren<Transform>();

            if (!m_keyPlanNameTagBehaviour && m_keyplanHint)
                m_keyPlanNameTagBehaviour = m_keyplanHint.gameObject.GetComponentInChildren<KeyPlanNameTagBehaviour>(true);

            if (!m_photonNetworkLeftHand)
                m_photonNetworkLeftHand = m_leftHandHolder.GetComponent<PhotonNetworkHand>();

            if (!m_photonNetworkRightHand)
                m_photonNetworkRightHand = m_rightHandHolder.GetComponent<PhotonNetworkHand>();

            // These are children of m_headRotationLocalFrame that must survive
            // CleanAllPreviousReferences; all four references are dereferenced here, so they need
            // to be assigned on the prefab.
            m_doNotDestroyGo = new[]
            {
                m_keyplanHint.gameObject, m_nameTextMesh.gameObject, m_companyNameTextMesh.gameObject,
                m_riggingHeadTarget.gameObject
            };
            m_timeSinceLastReceivedInfo = 0;
            m_timeBetweenReceivedInfo = 0;
        }

        private void HandleSwitchingBetweenVrAndDesktopWhenConnected()
        {
            if (m_photonView.IsMine)
                AddNetworkHands();
        }

        /// <summary>
        /// Called for each received pose. The previous newest message becomes the interpolation
        /// start, the interval since it becomes the new blend duration, and the elapsed counter
        /// restarts. Example: messages 0.1 s apart give a duration of 0.1, so 0.05 s later the pose
        /// is drawn halfway between the two.
        /// </summary>
        public void SetPlayerUpdate(VSPlayer.PlayerUpdateStateMessage playerUpdate)
        {
            // Right after a snap the older message is dropped, so
            // InitializeInterpolationReferences takes the start pose from the transforms the snap
            // just set.
            if (m_isFirstFrame)
            {
                m_isFirstFrame = false;
                m_secondToLastPlayerUpdate = null;
            }
            else
            {
                m_secondToLastPlayerUpdate = m_lastPlayerUpdate;
            }

            m_lastPlayerUpdate = playerUpdate;
            m_timeBetweenReceivedInfo = m_timeSinceLastReceivedInfo;
            m_timeSinceLastReceivedInfo = 0;
            InitializeInterpolationReferences();
        }

        /// <summary>
        /// Snaps the avatar straight to the given pose, with a blend factor of 1, so a newly loaded
        /// avatar does not slide in from its spawn point. Without an avatar it only stores the
        /// pose; SetReadyPlayerMeHead calls this again once the avatar exists.
        /// </summary>
        public void SetFirstFrame(VSPlayer.PlayerUpdateStateMessage playerUpdate)
        {
            if (!m_readyPlayerMeAvatarInstance)
            {
                m_lastPlayerUpdate = playerUpdate;
                return;
            }

            InitializeStartingReferencesBasedOnCurrentPlayerPosition();
            m_lastPlayerUpdate = playerUpdate;
            CalculateAndApplyMovement(Vector3.zero, 1f);
            m_isFirstFrame = true;
        }

        // Set the first frames of a remote user, so that it doesn't lerp from their to where they want to be
        private void InitializeStartingReferencesBasedOnCurrentPlayerPosition()
        {
            if (m_isVr)
            {
                m_startBodyPosition = m_head.position;
                m_startBodyRotation = m_localFrame.rotation;

                m_startHeadPosition = m_localFrame.position;
                // Only pitch and roll of the head frame are kept as the head start rotation; the
                // yaw already lives in m_localFrame.
                var euler = m_actualHeadRotationLocalFrame.rotation.eulerAngles;
                euler.y = 0;
                m_startHeadRotation = Quaternion.Euler(euler);
            }
            else
            {
                m_startBodyPosition = m_head.position;
                m_startBodyRotation = m_head.rotation;

                m_startHeadPosition = m_headRotationLocalFrame.position;
                m_startHeadRotation = m_headRotationLocalFrame.rotation;
            }

            m_startLeftHandPosition = m_leftHandHolder.position;
            m_startLeftHandRotation = m_leftHandHolder.rotation;
            m_startRightHandPosition = m_rightHandHolder.position;
            m_startRightHandRotation = m_rightHandHolder.rotation;
        }

        /// <summary>
        /// Applies only what differs from the last description. An avatar URL change reloads in the
        /// mode carried by the message, so a mode change is only handled on its own when the URL
        /// stays the same. Height changes under 0.01 are ignored, while names are checked on every
        /// call. A non-empty overrideLocalPath loads from that path instead of the URL.
        /// </summary>
        public void SetPlayerDescription(VSPlayer.PlayerDescriptionStateMessage descriptionStateMessage, string overrideLocalPath = "")
        {
            if (descriptionStateMessage.AvatarUrl != m_lastPlayerDescription.AvatarUrl)
                ChangeAvatar(descriptionStateMessage, overrideLocalPath);
            else if (descriptionStateMessage.IsVr != m_lastPlayerDescription.IsVr)
                ChangePlayerMode(descriptionStateMessage, overrideLocalPath);

            if (Mathf.Abs(descriptionStateMessage.UserHeight - m_lastPlayerDescription.UserHeight) > 0.01f)
                ChangePlayerHeight(descriptionStateMessage);

            if (!descriptionStateMessage.UserColor.Equals(m_lastPlayerDescription.UserColor))
                ChangeUserColor(descriptionStateMessage);

            if (!descriptionStateMessage.UserState.Equals(m_lastPlayerDescription.UserState))
                ChangeUserState(descriptionStateMessage.UserState);

            ChangeUserNames(descriptionStateMessage);

            m_lastPlayerDescription = descriptionStateMessage;
        }

        /// <summary>
        /// Message mode 1 means VR; any other value loads the avatar for Desktop.
        /// </summary>
        private void ChangeAvatar(VSPlayer.PlayerDescriptionStateMessage descriptionStateMessage, string overrideLocalPath = "")
        {
            bool isVr = descriptionStateMessage.IsVr == 1;

            if (!overrideLocalPath.IsNullOrEmpty())
                LoadFromLocalPath(overrideLocalPath, isVr);
            else
                SetDistantAvatarBasedOnUrl(descriptionStateMessage.AvatarUrl, isVr);
        }

        private void ChangePlayerMode(VSPlayer.PlayerDescriptionStateMessage descriptionStateMessage, string overrideLocalPath = "")
        {
            bool isVr = descriptionStateMessage.IsVr == 1;

            if (!overrideLocalPath.IsNullOrEmpty())
                LoadFromLocalPath(overrideLocalPath, isVr);
            else
                SetDistantAvatarBasedOnUrl(descriptionStateMessage.AvatarUrl, isVr);
        }

        private void ChangePlayerHeight(VSPlayer.PlayerDescriptionStateMessage descriptionStateMessage)
        {
            UserHeight = descriptionStateMessage.UserHeight;
        }

        /// <summary>
        /// Only stores the color; the key-plan icon, highlight and hands are updated by
        /// SetUserColor.
        /// </summary>
        private void ChangeUserColor(VSPlayer.PlayerDescriptionStateMessage descriptionStateMessage)
        {
            m_userColor = descriptionStateMessage.UserColor.ToUnityColor();
        }

        /// <summary>
        /// An empty user name leaves both tags unchanged. When the name changes the company line is
        /// set too; when only the company differs, just that line is updated. An empty company
        /// hides its line and shifts the name tag down.
        /// </summary>
        private void ChangeUserNames(VSPlayer.PlayerDescriptionStateMessage descriptionStateMessage)
        {
            if (descriptionStateMessage.UserName.IsNullOrEmpty())
                return;

            if (!descriptionStateMessage.UserName.Equals(m_nameTextMesh.text))
            {
                m_nameTextMesh.text = descriptionStateMessage.UserName;
                if (descriptionStateMessage.UserCompanyName.IsNullOrEmpty())
                {
                    NoCompanyName();
                    return;
                }

                m_companyNameTextMesh.text = descriptionStateMessage.UserCompanyName;
                CompanyName();
            }
            else if (!string.Equals(descriptionStateMessage.UserCompanyName, m_companyNameTextMesh.text))
            {
                if (descriptionStateMessage.UserCompanyName.IsNullOrEmpty())
                {
                    NoCompanyName();
                    return;
                }

                m_companyNameTextMesh.text = descriptionStateMessage.UserCompanyName;
                CompanyName();
            }
        }

        /// <summary>
        /// Values the message type does not accept are dropped and the current state is kept.
        /// </summary>
        private void ChangeUserState(byte newState)
        {
            if (!VSPlayer.PlayerDescriptionStateMessage.IsStateValid(newState))
                return;

            CurrentState = (PossibleStates)newState;
        }

        /// <summary>
        /// Takes the interpolation start from the older stored message, in the same split the
        /// targets use, so the avatar blends between two received poses rather than from wherever
        /// it was drawn last. Without an older message it falls back to the current transforms.
        /// </summary>
        private void InitializeInterpolationReferences()
        {
            if (m_secondToLastPlayerUpdate == null)
            {
                InitializeStartingReferencesBasedOnCurrentPlayerPosition();
                return;
            }

            if (m_isVr)
            {
                // The head rotation is split: its yaw drives the body frame and its pitch and roll
                // drive the head frame, matching what InterpolateForVrUse applies.
                var headRotation = m_secondToLastPlayerUpdate.SerializedHead.Rotation.ToQuaternion();
                var euler = headRotation.eulerAngles;
                var onlyHeadY = euler.y * Vector3.up;
                var onlyBackAndforth = euler.z * Vector3.forward + euler.x * Vector3.right;

                m_startBodyPosition = m_secondToLastPlayerUpdate.SerializedBody.Position.ToVector3();
                m_startBodyRotation = Quaternion.Euler(onlyHeadY);

                m_startHeadPosition = m_secondToLastPlayerUpdate.SerializedHead.Position.ToVector3();
                m_startHeadRotation = Quaternion.Euler(onlyBackAndforth);
            }
            else
            {
                m_startBodyPosition = m_secondToLastPlayerUpdate.SerializedBody.Position.ToVector3();
                m_startBodyRotation = m_secondToLastPlayerUpdate.SerializedBody.Rotation.ToQuaternion();

                m_startHeadPosition = m_secondToLastPlayerUpdate.SerializedHead.Position.ToVector3();
                m_startHeadRotation = m_secondToLastPlayerUpdate.SerializedHead.Rotation.ToQuaternion();
            }

            m_startLeftHandPosition = m_secondToLastPlayerUpdate.SerializedLeftHand.Position.ToVector3();
            m_startLeftHandRotation = m_secondToLastPlayerUpdate.SerializedLeftHand.Rotation.ToQuaternion();
            m_startRightHandPosition = m_secondToLastPlayerUpdate.SerializedRightHand.Position.ToVector3();
            m_startRightHandRotation = m_secondToLastPlayerUpdate.SerializedRightHand.Rotation.ToQuaternion();
        }

        /// <summary>
        /// Blend factor is elapsed time over the last interval between messages. Example: 0.03 s
        /// elapsed of a 0.06 s interval gives 0.5. Unity's Lerp and Slerp clamp the factor, so
        /// values above 1 hold the pose at the newest message until the next one arrives.
        /// </summary>
        protected void InterpolateBetweenCurrentPosAndLastPosition()
        {
            Vector3 debugShift = Vector3.zero;
            float valueOfInterpolation = 1;

            if (m_timeBetweenReceivedInfo > 0f)
            {
                valueOfInterpolation = m_timeSinceLastReceivedInfo / m_timeBetweenReceivedInfo;
            }

            CalculateAndApplyMovement(debugShift, valueOfInterpolation);
        }

        /// <summary>
        /// Applies one blend step from the start values toward the newest message, branching on the
        /// stored mode for head and body. Both hands use the same blend in either mode. debugShift
        /// is added to every target position.
        /// </summary>
        private void CalculateAndApplyMovement(Vector3 debugShift, float valueOfInterpolation)
        {

            if(m_lastPlayerUpdate == null)
                return;
            
            var headPosition = m_lastPlayerUpdate.SerializedHead.Position.ToVector3();
            var bodyPosition = m_lastPlayerUpdate.SerializedBody.Position.ToVector3();

            if (m_isVr)
            {
                InterpolateForVrUse(bodyPosition, debugShift, headPosition, valueOfInterpolation);
            }
            else
            {
                InterpolateForDesktopUse(bodyPosition, debugShift, headPosition, valueOfInterpolation);
            }

            m_leftHandHolder.position = Vector3.Lerp(m_startLeftHandPosition,
                m_lastPlayerUpdate.SerializedLeftHand.Position.ToVector3() + debugShift, valueOfInterpolation);
            m_leftHandHolder.rotation = Quaternion.Slerp(m_startLeftHandRotation,
                m_lastPlayerUpdate.SerializedLeftHand.Rotation.ToQuaternion(), valueOfInterpolation);

            m_rightHandHolder.position = Vector3.Lerp(m_startRightHandPosition,
                m_lastPlayerUpdate.SerializedRightHand.Position.ToVector3() + debugShift, valueOfInterpolation);
            m_rightHandHolder.rotation = Quaternion.Slerp(m_startRightHandRotation,
                m_lastPlayerUpdate.SerializedRightHand.Rotation.ToQuaternion(), valueOfInterpolation);
        }

        /// <summary>
        /// In VR m_head follows the body position and m_localFrame follows the head position and
        /// yaw, while the inner head frame gets only pitch and roll, so turning the head turns the
        /// body frame and nodding tilts only the head.
        /// </summary>
        private void InterpolateForVrUse(Vector3 bodyPosition, Vector3 debugShift, Vector3 headPosition, float interpolationCoefficient)
        {
            m_head.position = Vector3.Lerp(m_startBodyPosition, bodyPosition + debugShift, interpolationCoefficient);
            // careful with desktop here
            m_localFrame.position = Vector3.Lerp(m_startHeadPosition, headPosition + debugShift, interpolationCoefficient);

            var euler = m_lastPlayerUpdate.SerializedHead.Rotation.ToQuaternion().eulerAngles;
            var onlyHeadY = euler.y * Vector3.up;
            var onlyBackAndForth = euler.z * Vector3.forward + euler.x * Vector3.right;

            m_localFrame.rotation = Quaternion.Slerp(m_startBodyRotation, Quaternion.Euler(onlyHeadY), interpolationCoefficient);
            m_actualHeadRotationLocalFrame.localRotation = Quaternion.Slerp(m_startHeadRotation,
                Quaternion.Euler(onlyBackAndForth), interpolationCoefficient);
        }

        /// <summary>
        /// Desktop path: m_head carries body position and rotation, m_headRotationLocalFrame
        /// carries the head. The animation input is derived from the step before m_head is moved,
        /// so the walk blend matches the distance covered this frame.
        /// </summary>
        private void InterpolateForDesktopUse(Vector3 bodyPos, Vector3 debugShift, Vector3 headPosition, float interpolationCoefficient)
        {
            var newBodyPosition = Vector3.Lerp(m_startBodyPosition, bodyPos + debugShift, interpolationCoefficient);
            var newBodyRotation = Quaternion.Slerp(m_startBodyRotation, m_lastPlayerUpdate.SerializedBody.Rotation.ToQuaternion(), interpolationCoefficient);

            // animator related position updates
            var xZInput = SetDesktopTargetAnimationFramely(newBodyPosition);

            // real movement update
            m_head.position = newBodyPosition;
            // careful with desktop here
            m_head.rotation = newBodyRotation;
            m_headRotationLocalFrame.position = Vector3.Lerp(m_startHeadPosition, headPosition + debugShift, interpolationCoefficient);
            m_headRotationLocalFrame.rotation = Quaternion.Slerp(m_startHeadRotation,
                m_lastPlayerUpdate.SerializedHead.Rotation.ToQuaternion(), interpolationCoefficient);

            SetAnimationInput(xZInput);
        }

        /// <summary>
        /// Feeds the walk blend of Desktop full-body avatars; ignored in VR or when no controller
        /// was found.
        /// </summary>
        public void SetAnimationInput(Vector2 input)
        {
            if (m_isVr || !m_desktopAnimationController)
                return;

            m_desktopAnimationController.ChangeTargetValueTo(input);
        }

        /// <summary>
        /// Projects this frame's body step onto the current forward and right axes, turns it into a
        /// speed rounded to 0.1, and returns the step direction scaled by that speed. Example: a
        /// step of (0.03, 0.04) over 0.02 s gives 2.5, so the result is (1.5, 2.0). A zero step
        /// gives a zero vector.
        /// </summary>
        private Vector2 SetDesktopTargetAnimationFramely(Vector3 newBodyPosition)
        {
            var deltaBetweenBodies = newBodyPosition - m_head.position;

            var input = new Vector2(Vector3.Dot(deltaBetweenBodies, m_head.forward.normalized), Vector3.Dot(deltaBetweenBodies, m_head.right.normalized));

            var speed = (input / Time.deltaTime).magnitude;

            speed = Mathf.RoundToInt(10 * speed) / 10f;

            return input.normalized * speed;
        }

        /// <summary>
        /// PlayerUpdate runs every frame; interpolation and name-tag placement wait until an avatar
        /// is loaded and interpolation is enabled.
        /// </summary>
        protected virtual void Update()
        {
            PlayerUpdate();

            if (!m_readyPlayerMeAvatarInstance || !m_interpolateMovements)
                return;

            InterpolateBetweenCurrentPosAndLastPosition();

            ReplaceName();
        }

        protected virtual void LateUpdate()
        {
        }

        protected virtual void FixedUpdate()
        {
            m_timeSinceLastReceivedInfo += Time.fixedTime;
        }

        /// <summary>
        /// Performs one-time setup on the first frame spent in a room. The owner fills its company
        /// name and tells the network instance it joined, then every instance runs the actions
        /// queued through AddActionExecuteWhenInitialized. Actions queued after this point are kept
        /// but not invoked here.
        /// </summary>
        protected virtual void PlayerUpdate()
        {
            if (!PhotonNetwork.InRoom)
                return;

            if (!m_isInitialized)
            {
                if (m_photonView.IsMine)
                {
                    if (PhotonNetworkManager.Instance)
                        m_companyNameTextMesh.text = VSPlayer.Instance.UserCompanyName;

                    m_networkInstance.OnJoiningRoom();
                }

                m_isInitialized = true;

                m_onInitializationEnded?.Invoke();
            }
        }

        /// <summary>
        /// Builds a second set of skinned renderers that reuse each visible renderer's mesh, root
        /// bone and bones, so the outline follows the animated skeleton. They are drawn with the
        /// highlight material on the HUDOverlay layer. A previous holder is destroyed first, so
        /// calling it again replaces the highlight rather than stacking it.
        /// </summary>
        public IEnumerator CreateHighlightRenderers()
        {
            // we delay it to the end of the first frame, to make sure every object has been initialized
            yield return new WaitForEndOfFrame();

            if (m_highlightHolder)
            {
                GameObject g = m_highlightHolder;
                m_highlightHolder = null;
                GameObjectUtil.Destroy(g);
            }

            // Only active renderers are copied, so parts hidden at this moment get no highlight.
            m_existingSkinnedRenderers = GetComponentsInChildren<SkinnedMeshRenderer>(false);
            m_highlightHolder = new GameObject("Highlighter for " + gameObject.name);
            m_highlightSkinnedRenderers = new SkinnedMeshRenderer[m_existingSkinnedRenderers.Length];

            // One copy of the shared material serves every slot of every renderer, so setting the
            // color on one slot colors the whole highlight.
            var highlightMat = new Material(s_highlightMat);

            for (var i = 0; i < m_existingSkinnedRenderers.Length; i++)
            {
                var existing = m_existingSkinnedRenderers[i];

                // Renderers without a root bone get no copy, leaving a null slot that
                // ChangeColorOfHighlight skips.
                if (existing == null || !existing.rootBone || !existing.rootBone.root)
                    continue;

                var holder = new GameObject("SkinnedHolder");
                holder.transform.parent = m_highlightHolder.transform;

                var renderer = holder.AddComponent<SkinnedMeshRenderer>();

                var materials = new Material[existing.materials.Length];

                for (var j = 0; j < materials.Length; j++)
                {
                    materials[j] = highlightMat;
                    materials[j].SetColor(GvOutlineColor, m_userColor);
                }

                renderer.materials = materials;
                renderer.sharedMesh = existing.sharedMesh;
                renderer.rootBone = existing.rootBone;
                renderer.updateWhenOffscreen = existing.updateWhenOffscreen;
                renderer.bones = existing.bones;
                m_highlightSkinnedRenderers[i] = renderer;
            }

            GameObjectUtil.ChangeLayerTo(m_highlightHolder, LayerMask.NameToLayer("HUDOverlay"));
            m_isHighlightDone = true;
        }

        /// <summary>
        /// Reading materials yields per-renderer instances; they are recolored and assigned back so
        /// the renderer uses the updated set.
        /// </summary>
        private void ChangeColorOfHighlight(Color color)
        {
            foreach (var renderer in m_highlightSkinnedRenderers)
            {
                if (!renderer)
                    continue;

                var mats = renderer.materials;
                foreach (var t in mats)
                    t.SetColor(GvOutlineColor, color);

                renderer.materials = mats;
            }
        }

        /// <summary>
        /// Installs a freshly loaded avatar: it clears the previous avatar and hand visuals, rigs
        /// the new one for the given mode, and measures the head offset used by FeetPosition. It
        /// then resets the interpolation state and, when a pose is already known, snaps to it. The
        /// animator is disabled here and left to AvatarManager during rigging.
        /// </summary>
        public void SetReadyPlayerMeHead(GameObject avatar, bool isVr)
        {
            if (!m_isInitialized)
                InitializeAvatarReferencesAndControlVariables();

            // Destroy old references if applicable (mode switch)
            CleanAllPreviousReferences();

            // Get avatar transform
            var avatarTr = avatar.transform;

            // Get avatar data
            m_avatarAnimator = avatar.GetComponent<Animator>();
            var isFullBody = AvatarManager.IsAvatarFullBody(avatar);
            if (m_avatarAnimator)
                m_avatarAnimator.enabled = false;

            // Set references
            m_readyPlayerMeAvatarInstance = avatar;
            m_isVr = isVr;

            AvatarManager.SetProbeUsageForAvatar(avatar);

            SetAvatar(isFullBody, avatarTr);

            // Measured after SetAvatar so the head bone reference and the avatar placement are
            // final.
            m_initialHeightDisplacement =
                m_realAvatarHead.position.y - m_readyPlayerMeAvatarInstance.transform.position.y;

            if (!m_avatarAnimator)
                m_avatarAnimator = avatar.GetComponent<Animator>();

            ReplaceName();

            ReinitializationOfReferences(isVr);

            // Covers poses that arrived while no avatar existed: SetFirstFrame only stored them,
            // so the snap happens now.
            if (!m_isFirstFrame && m_lastPlayerUpdate != null)
                SetFirstFrame(m_lastPlayerUpdate);

            var skinnedMesh = avatar.GetComponentInChildren<SkinnedMeshRenderer>().gameObject;
            if (skinnedMesh)
                skinnedMesh.layer = LayerMask.NameToLayer("Player");
        }

        /// <summary>
        /// Destroys the previous avatar and everything under m_headRotationLocalFrame except the
        /// objects in m_doNotDestroyGo, plus the old skeleton head and hands and all children of
        /// both hand holders.
        /// </summary>
        private void CleanAllPreviousReferences()
        {
            Debug.Log("[AVATAR RPM] Setting avatar for distant user of id " + Id);
            if (m_readyPlayerMeAvatarInstance)
                GameObjectUtil.Destroy(m_readyPlayerMeAvatarInstance);

            var remainingChildCount = m_headRotationLocalFrame.childCount;
            if (remainingChildCount > 0)
            {
                // Unity defers Destroy to the end of the frame, so the child count and indexes
                // stay valid while this loop runs.
                for (var i = 0; i < remainingChildCount; ++i)
                {
                    var child = m_headRotationLocalFrame.GetChild(i).gameObject;
                    if (!m_doNotDestroyGo.Contains(child))
                        Destroy(child);
                }
            }

            if (m_realHead)
                Destroy(m_realHead.gameObject);

            if (m_realRightHand)
                Destroy(m_realRightHand.gameObject);

            if (m_realLeftHand)
                Destroy(m_realLeftHand.gameObject);

            GameObjectUtil.ClearChildren(m_leftHandHolder);
            GameObjectUtil.ClearChildren(m_rightHandHolder);
        }

        /// <summary>
        /// Hands the avatar to AvatarManager with one of three target sets: VR full body uses the
        /// head frame and real hand holders, VR half body the rigging head target with the hand
        /// holders, and Desktop always the rigging targets. Only the full-body path returns a VRIK
        /// component.
        /// </summary>
        private void SetAvatar(bool isFullBody, Transform avatarTr)
        {
            // Setup the avatar according to its data
            AvatarManager avatarManager = GlobalManager.Instance.AvatarManager;

            if (isFullBody)
            {
                avatarManager.SetFullBodyAvatar(avatarTr, transform,
                    m_localFrame, m_avatarAnimator, m_isVr,
                    m_isVr
                        ? (m_headRotationLocalFrame, m_rightHandHolder, m_leftHandHolder)
                        : (m_riggingHeadTarget, m_riggingRightHandTarget, m_riggingLeftHandTarget), out m_avatarVrIk);
            }
            else
            {
                avatarManager.SetHalfBodyAvatar(avatarTr, transform, m_localFrame, m_isVr,
                    m_isVr
                        ? (m_riggingHeadTarget, m_rightHandHolder, m_leftHandHolder)
                        : (m_riggingHeadTarget, m_riggingRightHandTarget, m_riggingLeftHandTarget));
            }

            // set the player head, vr or not
            if (m_isVr)
            {
                m_actualHeadRotationLocalFrame = m_headRotationLocalFrame;
                if (isFullBody)
                {
                    m_realAvatarHead = m_avatarAnimator.GetBoneTransform(HumanBodyBones.Head);
                    ResizeAvatar(UserHeight);
                }
                else
                    m_realAvatarHead = GameObjectUtil.FindDeepChild(avatarTr, "Head");
            }
            else
            {
                if (isFullBody)
                {
                    m_realAvatarHead = m_avatarAnimator.GetBoneTransform(HumanBodyBones.Head);
                    m_desktopAnimationController = avatarTr.gameObject.GetComponent<DesktopAnimationController>();
                    ResizeAvatar(UserHeight);
                }
                else
                    m_realAvatarHead = GameObjectUtil.FindDeepChild(avatarTr, "Head");

                // On Desktop the avatar and head frame are centred on the root;
                // ReinitializationOfReferences restores the head frame offset if the user later
                // returns to VR.
                avatarTr.localPosition = Vector3.zero;
                m_headRotationLocalFrame.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Puts back the mode-specific frame offsets and zeroes the message timers, so the first
        /// blend after a reload starts fresh from the stored messages or the current transforms.
        /// </summary>
        private void ReinitializationOfReferences(bool isVr)
        {
            if (isVr)
                m_headRotationLocalFrame.localPosition = m_startVrLocalPositionOfHeadLocalFrameForRotation;
            else
                m_readyPlayerMeAvatarInstance.transform.localRotation = Quaternion.identity;

            m_timeSinceLastReceivedInfo = 0;
            m_timeBetweenReceivedInfo = 0;
            InitializeInterpolationReferences();
        }

        /// <summary>
        /// Places the name tag above the avatar's head bone: 0.5 higher with a company line, 0.35
        /// without. The tag takes only the head frame's yaw, turned 180 degrees, so it stays
        /// upright whatever the head's pitch or roll.
        /// </summary>
        protected void ReplaceName()
        {
            const float height = 0.2f;
            const float nameTagHeight = 0.15f;
            if (m_hasCompanyName)
            {
                m_companyNameTextMesh.gameObject.SetActive(true);
                m_nameTextMesh.transform.position = m_realAvatarHead.position + (2 * nameTagHeight + height) * Vector3.up;
            }
            else
            {
                m_companyNameTextMesh.gameObject.SetActive(false);
                m_nameTextMesh.transform.position = m_realAvatarHead.position + (nameTagHeight + height) * Vector3.up;
            }

            var eulerAngles = m_isVr ? m_actualHeadRotationLocalFrame.rotation.eulerAngles : m_headRotationLocalFrame.rotation.eulerAngles;
            eulerAngles.x = 0;
            eulerAngles.z = 0;
            eulerAngles.y += 180;

            m_nameTextMesh.transform.rotation = Quaternion.Euler(eulerAngles);
        }

        /// <summary>
        /// The idle run shifting animation
        /// </summary>
        /// <param name="state"></param>
        public void SetIdleState(bool state)
        {
            if (!m_avatarVrIk || !m_isVr || !m_avatarAnimator)
                return;
            AvatarManager.SetVrIkIdleAnimation(m_avatarAnimator, m_avatarVrIk, state);
        }

        /// <summary>
        /// Plays a Desktop emote by finding the clip of that name in the emote menu list, putting
        /// it into the animator's "Emote" slot and firing the emote trigger. An existing override
        /// controller is reused; otherwise a new one wraps the current controller.
        /// </summary>
        public void SetEmote(string animationName)
        {
            if (m_isVr)
            {
                Debug.LogWarning("[PLAYER] Trying to play desktop's animations while in VR. Is not possible at the moment.");
                return;
            }

            if (DesktopEmotesMenu.Emotes.IsNullOrEmpty())
            {
                Debug.LogError("[EMOTES] error on distant player");
                return;
            }

            var clip = DesktopEmotesMenu.Emotes
                .Find(str => str.AnimationClip.name.Equals(animationName)).AnimationClip;

            var overrideAnim = new AnimatorOverrideController();

            if (m_avatarAnimator.runtimeAnimatorController is AnimatorOverrideController controller)
                overrideAnim = controller;
            else
                overrideAnim.runtimeAnimatorController = m_avatarAnimator.runtimeAnimatorController;

            overrideAnim["Emote"] = clip;

            m_avatarAnimator.runtimeAnimatorController = overrideAnim;

            m_avatarAnimator.SetTrigger(DesktopEmotesMenu.Emote);
        }

        /// <summary>
        /// Hides the company line and moves the name tag down by m_nameTagWidth; the active-state
        /// check and the flag keep repeated calls from shifting it twice.
        /// </summary>
        public void NoCompanyName()
        {
            if (!m_companyNameTextMesh.gameObject.activeInHierarchy)
                return;

            m_companyNameTextMesh.gameObject.SetActive(false);
            if (m_hasCompanyName)
                m_nameTextMesh.transform.localPosition += m_nameTagWidth * Vector3.down;

            m_hasCompanyName = false;
        }

        /// <summary>
        /// Mirror of NoCompanyName: shows the company line and moves the name tag up by
        /// m_nameTagWidth, only if it was shifted down before.
        /// </summary>
        public void CompanyName()
        {
            if (m_companyNameTextMesh.gameObject.activeInHierarchy)
                return;

            m_companyNameTextMesh.gameObject.SetActive(true);
            if (!m_hasCompanyName)
                m_nameTextMesh.transform.GetComponent<RectTransform>().anchoredPosition3D += m_nameTagWidth * Vector3.up;

            m_hasCompanyName = true;
        }

        public void TeleportToThisPlayersPosition()
        {
            // Moves the local SteamVR player root to this user's root position; rotation is left
            // unchanged.
            Valve.VR.InteractionSystem.Player.instance.transform.position = transform.position;
        }

        /// <summary>
        /// Pushes a new user color to the key-plan icon, the highlight copies if any exist, and
        /// each networked hand component that is present.
        /// </summary>
        public void SetUserColor(Color color)
        {
            m_userColor = color;
            UpdateKeyPlanHint(color);
            if (!m_highlightSkinnedRenderers.IsNullOrEmpty())
                ChangeColorOfHighlight(color);

            if (m_photonNetworkDesktopHand)
                m_photonNetworkDesktopHand.SetColor(color);

            if (m_photonNetworkLeftHand)
                m_photonNetworkLeftHand.SetColor(color);

            if (m_photonNetworkRightHand)
                m_photonNetworkRightHand.SetColor(color);
        }

        public void UpdateKeyPlanHint(Color color)
        {
            m_keyplanHint.UserIcon.color  = color;
        }

        public void RemoveFromKeyPlanHint()
        {
        }

        /// <summary>
        /// Falls back to white when the key-plan hint or its icon is missing.
        /// </summary>
        public Color GetKeyPlanUserColor()
        {
            if (m_keyplanHint == null || m_keyplanHint.UserIcon == null)
                return Color.white;
            return m_keyplanHint.UserIcon.color;
        }

        /// <summary>
        /// Shows or hides the speaker above the avatar. Calls where neither the visibility nor the
        /// mute state changed are ignored, and the play flag is set only when the speaker becomes
        /// visible.
        /// </summary>
        public void SetStateOfSpeakerInWorld(bool activeState, bool isMuted)
        {
            if (!m_speakerInWorldAnimator)
                return;

            if(m_speakerInWorldAnimator.gameObject.activeInHierarchy == activeState && isMuted == m_previousMicrophoneIsMutedState)
                return;

            m_speakerInWorldAnimator.gameObject.SetActive(activeState);
            if (activeState)
                m_speakerInWorldAnimator.SetBool(PLAY_SPEAKER_ANIMATION, true);

            m_previousMicrophoneIsMutedState = isMuted;
        }
          
        public VSPlayer.PlayerUpdateStateMessage GetLastUpdate()
        {
            return m_lastPlayerUpdate;
        }

        public VSPlayer.PlayerDescriptionStateMessage GetLastDescription()
        {
            return m_lastPlayerDescription;
        }

        public virtual void Reset()
        {
        }

        /// <summary>
        /// Raycast events from the distant user's hands are routed by hand index: 0 right, 1 left,
        /// 2 desktop; other indexes are ignored. The owner ignores them because its hands produce
        /// the events locally.
        /// </summary>
        [PunRPC]
        protected virtual void OnNetworkedRaycastBegin(PhotonNetworkHand.SerializableRaycast raycast)
        {
            if (m_photonView.IsMine) return;
            switch (raycast.Hand)
            {
                case 0:
                    RightNetworkedHand.OnRaycastBegin(raycast);
                    break;
                case 1:
                    LeftNetworkedHand.OnRaycastBegin(raycast);
                    break;
                case 2:
                    DesktopNetworkedHand.OnRaycastBegin(raycast);
                    break;
            }
        }

        [PunRPC]
        protected virtual void OnNetworkedRaycastEnd(PhotonNetworkHand.SerializableRaycast raycast)
        {
            if (m_photonView.IsMine) return;
            switch (raycast.Hand)
            {
                case 0:
                    RightNetworkedHand.OnRaycastEnd(raycast);
                    break;
                case 1:
                    LeftNetworkedHand.OnRaycastEnd(raycast);
                    break;
                case 2:
                    DesktopNetworkedHand.OnRaycastEnd(raycast);
                    break;
            }
        }

        [PunRPC]
        protected virtual void OnNetworkedRaycastPress(PhotonNetworkHand.SerializableRaycast raycast)
        {
            if (m_photonView.IsMine) return;
            switch (raycast.Hand)
            {
                case 0:
                    RightNetworkedHand.OnRaycastPress(raycast);
                    break;
                case 1:
                    LeftNetworkedHand.OnRaycastPress(raycast);
                    break;
                case 2:
                    DesktopNetworkedHand.OnRaycastPress(raycast);
                    break;
            }
        }

        [PunRPC]
        protected virtual void OnNetworkedRaycastUpdate(PhotonNetworkHand.SerializableRaycast raycast)
        {
            if (m_photonView.IsMine) return;
            switch (raycast.Hand)
            {
                case 0:
                    RightNetworkedHand.OnRaycastUpdate(raycast);
                    break;
                case 1:
                    LeftNetworkedHand.OnRaycastUpdate(raycast);
                    break;
                case 2:
                    DesktopNetworkedHand.OnRaycastUpdate(raycast);
                    break;
            }
        }

        /// <summary>
        /// Prepares all three prefab hand components to display another user's hands; used on
        /// non-owner instances from InitializePlayer.
        /// </summary>
        public void InitializeNetworkHands()
        {
            m_photonNetworkLeftHand.InitializeOtherNetworkedHands(this);
            m_photonNetworkRightHand.InitializeOtherNetworkedHands(this);
            m_photonNetworkDesktopHand.InitializeOtherNetworkedHands(this);
        }

        /// <summary>
        /// Resizing runs as a coroutine on this object, so it stops if the object is destroyed;
        /// without an animator it does nothing.
        /// </summary>
        public void ResizeAvatar(float height)
        {
            if (!m_avatarAnimator) return;
            StartCoroutine(
                GlobalManager.Instance.AvatarManager.ResizeAvatar(height, m_avatarAnimator, m_avatarVrIk)
            );
        }

        /// <summary>
        /// Loads from Ready Player Me Url from network
        /// </summary>
        /// <param name="url"></param>
        public virtual void SetDistantAvatarBasedOnUrl(string url, bool isVr)
        {
            // Unity's null check: it returns when the component was destroyed before the load
            // request arrived.
            if (this == null) return;

            var haveNetwork = Application.internetReachability != NetworkReachability.NotReachable;
            // Loading order: an http URL with network access is downloaded without saving;
            // otherwise a copy already on disk is used; otherwise the URL is downloaded if there
            // is network; with no network and no local copy, the default avatar is loaded.
            if (url.Contains("http"))
            {
                if (haveNetwork)
                {
                    VsAvatarLoaderRuntime.LoadFromUrlAndDontSave(url, AvatarImportedFromNetworkCallback,
                        (o, data) => AvatarLoadedFromNetworkCallback(o, data, Id, isVr)
                    );
                    return;
                }
            }

            // download it from the disk
            AvatarManager avatarManager = GlobalManager.Instance.AvatarManager;
            avatarManager.CheckIfAvatarUrlLoadedFromWebsiteAlreadyExisted(url, true, false);
            if (avatarManager.ContainsUrl(url))
            {
                VsAvatarLoaderRuntime.LoadFromLocalPath(avatarManager.GetLocalPath(url),
                    AvatarImportedFromNetworkCallback, (o, data) => AvatarLoadedFromNetworkCallback(o, data, Id, isVr)
                );
                return;
            }

            // else, default behavior: download it from RPM
            if (haveNetwork)
            {
                VsAvatarLoaderRuntime.LoadFromUrlAndDontSave(url, AvatarImportedFromNetworkCallback,
                    (o, data) => AvatarLoadedFromNetworkCallback(o, data, Id, isVr)
                );
                return;
            }

            // No network??
            VsAvatarLoaderRuntime.LoadFromLocalPath(avatarManager.GetDefaultAvatarLocalPath(), AvatarImportedFromNetworkCallback,
                (o, data) => AvatarLoadedFromNetworkCallback(o, data, Id, isVr)
            );
        }

        /// <summary>
        /// Loads from local path, usually used by this player's avatar since it already has been downloaded at this stage
        /// </summary>
        /// <param name="url"></param>
        public void LoadFromLocalPath(string url, bool isVr)
        {
            VsAvatarLoaderRuntime.LoadFromLocalPath(url, AvatarImportedFromNetworkCallback,
                (o, data) => AvatarLoadedFromNetworkCallback(o, data, Id, isVr)
            );
        }

        // New callback despawn method if mode has changed (vr/desktop)
        protected virtual void AvatarLoadedFromNetworkCallback(GameObject avatar, AvatarMetadata data, int id, bool isVr)
        {
            avatar.AddComponent<EyeAnimationHandler>();

            SetReadyPlayerMeHead(avatar, isVr);
        }

        protected virtual void AvatarImportedFromNetworkCallback(GameObject obj)
        {
        }

        /// <summary>
        /// Queued actions run once, in PlayerUpdate, on the first frame spent in a room.
        /// </summary>
        public void AddActionExecuteWhenInitialized(UnityAction action)
        {
            m_onInitializationEnded += action;
        }

        public override void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        public override void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public void RemovePlayer()
        {
            Destroy(gameObject);
        }

        /// <summary>
        /// Destroys instances that arrive without a sender; otherwise records the sender's actor
        /// number as this user's Id.
        /// </summary>
        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            if (info.Sender == null)
            {
                Destroy(gameObject);
                return;
            }

            Id = info.Sender.ActorNumber;
        }

        /// <summary>
        /// The owner writes the local player's current state; every other client reads it and feeds
        /// it to SetPlayerUpdate, which starts a new interpolation step.
        /// </summary>
        public virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (info.photonView.IsMine)
            {
                // sending position
                var vsPlayer = VSPlayer.Instance;
                stream.SendNext(vsPlayer.GetPlayerUpdateState());
            }
            else
            {
                // receiving position
                SetPlayerUpdate((VSPlayer.PlayerUpdateStateMessage)stream.ReceiveNext());
            }
        }

        /// <summary>
        /// Owner-only: networks whichever local hands match the current mode. Also called after
        /// each VR/Desktop switch, which is why both paths first remove the previous components.
        /// </summary>
        protected virtual void AddNetworkHands()
        {
            var vsPlayer = VSPlayer.Instance;

            if (vsPlayer.IsVRMode())
                AddNetworkVrHands(vsPlayer);
            else
                AddNetworkDesktopHands(vsPlayer);
        }

        private void AddNetworkDesktopHands(VSPlayer vsPlayer)
        {
            // On Desktop the third entry of the player's hand list is the one networked.
            var vsDesktopHand = vsPlayer.hands[2] as VSHand;

            if (!vsDesktopHand)
                return;

            ClearAllNetworkHands();
            var goHand = vsDesktopHand.gameObject;

            m_photonNetworkDesktopHand = goHand.AddComponent<PhotonNetworkHand>();
            m_photonNetworkDesktopHand.InitializeOwnNetworkedHand(vsDesktopHand, this);
        }

        /// <summary>
        /// Destroys only the components; the hand objects they sit on stay.
        /// </summary>
        private void ClearAllNetworkHands()
        {
            if (m_photonNetworkDesktopHand)
                Destroy(m_photonNetworkDesktopHand);

            if (m_photonNetworkLeftHand)
                Destroy(m_photonNetworkLeftHand);

            if (m_photonNetworkRightHand)
                Destroy(m_photonNetworkRightHand);
        }

        private void AddNetworkVrHands(VSPlayer vsPlayer)
        {
            var vsLeftHand = vsPlayer.leftHand as VSHand;
            var vsRightHand = vsPlayer.rightHand as VSHand;

            // Both VR hands must be present; if either is missing, the existing network hands are
            // left as they are.
            if (!vsLeftHand || !vsRightHand)
                return;

            // Add scripts to network sensibles ones
            ClearAllNetworkHands();

            var goLeftHand = vsLeftHand.gameObject;

            m_photonNetworkLeftHand = goLeftHand.AddComponent<PhotonNetworkHand>();
            m_photonNetworkLeftHand.InitializeOwnNetworkedHand(vsLeftHand, this);

            var goRightHand = vsRightHand.gameObject;

            m_photonNetworkRightHand = goRightHand.AddComponent<PhotonNetworkHand>();
            m_photonNetworkRightHand.InitializeOwnNetworkedHand(vsRightHand, this);
        }

        /// <summary>
        /// Stores the speaker and links its audio source; reads the speaker's AudioSource, so the
        /// speaker must not be null.
        /// </summary>
        public void LinkSpeakerToThisUser(SpeakerController speaker)
        {
            m_speakerController = speaker;
            LinkAudioSourceToThisUser(m_speakerController.AudioSource);
        }

        public virtual void LinkAudioSourceToThisUser(AudioSource audioSource)
        {
            m_audioSource = audioSource;
        }

        /// <summary>
        /// Moves playback of the linked clip onto a VoiceHandler on the avatar, and only when an
        /// audio source is linked and no room connection is active. The source is disabled while
        /// the handler is set up and re-enabled and started at the end of the frame.
        /// </summary>
        protected void AddVoiceHandlerToAvatar(GameObject avatar)
        {
            if (!m_audioSource)
                return;

            if (PhotonNetworkManager.IsConnectedToRoom)
                return;

            // new way : requires a full body avatar!
            var audioHandler = avatar.GetComponent<VoiceHandler>();
            if (!audioHandler)
                audioHandler = avatar.AddComponent<VoiceHandler>();
            
            m_audioSource.enabled = false;
            audioHandler.AudioProvider = AudioProviderType.AudioClip;
            audioHandler.AudioClip = m_audioSource.clip;
            audioHandler.AudioSource = m_audioSource;
            StartCoroutine(WaitNextFrameToPlayAudio());
        }

        private IEnumerator WaitNextFrameToPlayAudio()
        {
            yield return new WaitForEndOfFrame();
            if (m_audioSource)
            {
                m_audioSource.enabled = true;
                m_audioSource.Play();
            }
        }

        [SerializeField] private GameObject m_interactionMessagePrefab;
        /// <summary>
        /// Speech bubble for the object this user last interacted with; replaced on each new
        /// interaction.
        /// </summary>
        private InteractionMessageBehaviour m_interactionMessageBehaviour = null;
        
        /// <summary>
        /// Any previous bubble is destroyed even in VR, but only Desktop users get the interaction
        /// animation and a new bubble. The bubble is parented 0.5 above the object's pivot so it
        /// moves with it.
        /// </summary>
        public void SetInteractionWithObject(GameObject objInteracted)
        {
            // for now, we destroy the old text message upon interacting with the next object
            if(m_interactionMessageBehaviour != null)
                GameObjectUtil.Destroy(m_interactionMessageBehaviour.gameObject);

            if (IsVr)
                return;

            AvatarManager avatarManager = GlobalManager.Instance.AvatarManager;
            avatarManager.SetAnimatorInteractValue(true, AvatarAnimator);

            var objTransform = objInteracted.transform;
            
            // [position and parenting] we put the text fully over the object, and child it to it so that it moves with it
            var m_objectAbove = Instantiate(m_interactionMessagePrefab,
                objTransform.position + Vector3.up * 0.5f,
                Quaternion.identity, objTransform);

            m_interactionMessageBehaviour = m_objectAbove.GetComponent<InteractionMessageBehaviour>();
            
            // [scale] we fix its scale relative to the parent so that it stays the same regardless of scaling
            Transform t = m_interactionMessageBehaviour.transform;
            Vector3 scale = t.lossyScale;
            // Dividing by the inherited world scale keeps the bubble's size fixed. Example: under
            // a parent scaled by 2 the local scale becomes 0.5, so it renders at world scale 1.
            t.localScale = new Vector3(1/scale.x, 1/scale.y, 1/scale.z);
            
            m_interactionMessageBehaviour.SetText(m_nameTextMesh.text, objInteracted);
            m_interactionMessageBehaviour.SetColor(m_userColor);
        }

        /// <summary>
        /// Clears the interaction animation, then removes the bubble only when it belongs to the
        /// same object, so ending an old interaction keeps a newer bubble.
        /// </summary>
        public void StopInteractionWithObject(GameObject objInteracted)
        {
            AvatarManager avatarManager = GlobalManager.Instance.AvatarManager;
            avatarManager.SetAnimatorInteractValue(false, AvatarAnimator);
            
            // destroys the speech bubble
            if (m_interactionMessageBehaviour != null && m_interactionMessageBehaviour.InteractedObject == objInteracted)
                m_interactionMessageBehaviour.TryToDestroy();
        }
        
        /// <summary>
        /// Undoes InitializePlayer: it leaves OtherUsers and the mode-switch events, and destroys
        /// the linked audio object, the highlight holder, which is not a child of this object, and
        /// the hand components.
        /// </summary>
        protected virtual void OnDestroy()
        {
            OtherUsers.Remove(this);

            if (PhotonNetworkLinkBetweenAudioSourceAndDistantUser)
                Destroy(PhotonNetworkLinkBetweenAudioSourceAndDistantUser.gameObject);

            if (m_highlightHolder)
                Destroy(m_highlightHolder);

            ClearAllNetworkHands();

            VSPlayer.OnAfterSwitchingToVr -= HandleSwitchingBetweenVrAndDesktopWhenConnected;
            VSPlayer.OnAfterSwitchingToDesktop -= HandleSwitchingBetweenVrAndDesktopWhenConnected;
        }

    }
}
