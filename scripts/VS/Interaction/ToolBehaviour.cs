/*
 * A throwable tool with two roles. A miniature in a palette spawns a real copy into the hand on
 * grip. A real tool can be held, thrown, resized with the second hand, pulled from a distance, and
 * destroyed once it is too far from its owner's head. HandHoverUpdate runs each frame a hand
 * hovers; raycast hover goes through the same path. It passes grip starts to OnGrip and pinch
 * releases to OnActivate on every ITool component of this GameObject. Real copies are recorded in
 * the static s_tools list, so DestroyAllExistingTools can remove them while respecting Photon
 * ownership. Update first writes the owner's head position into the DefaultSelectionnable, then
 * checks the distance from it.
 */
using Photon.Pun;
using Script;
using Script.Interaction;
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using Script.Interaction.Tools;
using Script.Learning;
using Script.Licensing.Cryptlex;
using Script.Network.Photon;
using Script.UserMovement;
using Valve.VR;
using Valve.VR.InteractionSystem;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System.Collections.Generic;
using Script.General.Managers;
using UnityEngine;
using TMPro;
using VS.Interaction.SelectionSystem;
using VS.Util;

//NOTE : If you change public variable name, correct the corresponding name in the ToolBehaviourEditor.

namespace VS.Interaction
{
    [RequireComponent(typeof(DefaultSelectionnable))]
    public class ToolBehaviour : Throwable, ITool, IRaycastable
    {
        /// <summary>
        /// Activated in Start, and only for tools that are not miniatures.
        /// </summary>
        [SerializeField] private GameObject   m_toolPanelGameObject = null;

        [Tooltip("Texture for palette items who are not present in the desktop toolbar")]
        [SerializeField] public Texture2D     m_virtualPaletteTexture = null;

        #region Variable members

        //Basic variables
        [Tooltip("Do the objects is destroyed when is further away than a certain distance from the user? Remove also the destroy on throw type of behaviour")]
        [SerializeField] private bool         m_destroyWhenAwayFromUser = true;
        /// <summary>
        /// True shrinks the tool through ReduceAndDestroy when it is too far away; false destroys
        /// it at once.
        /// </summary>
        [Tooltip("When throwing, do we resize the object to make it smaller?")]
        public bool                           m_scaleOnDestroy = true;

        /// <summary>
        /// Parent of every spawned copy, taken from Player.instance in Awake.
        /// </summary>
        private Player                   m_player = null;
        public GameObject                m_currentToolPrefab;
        /// <summary>
        /// False stops a miniature from spawning copies, and also exempts a tool from the distance
        /// check in Update.
        /// </summary>
        [SerializeField] protected bool  m_canInstantiate      = true;
        /// <summary>
        /// Overwritten in Awake with the player transform. Slow releases reparent the tool here.
        /// </summary>
        [SerializeField] protected Transform m_defaultParent;
        [SerializeField] public string   DisplayableName       = "Undefined";
        private Rescalable               m_rescalable;

        /// <summary>
        /// Set on the first detach from a hand and never reset in this class.
        /// </summary>
        public bool                      m_hasBeenUnminiaturized;
        /// <summary>
        /// A miniature with this flag spawns nothing while connected to a Photon room.
        /// </summary>
        [SerializeField] public bool     m_isNotMultiable;
        public bool                      m_isMiniature;

        /// <summary>
        /// Distance from the owner's head at or beyond which a real tool is destroyed in Update.
        /// </summary>
        public float                     m_destroyedDistance = 5f;
        public DefaultSelectionnable     m_defaultSelectionnable;
        /// <summary>
        /// Distance between the hands, captured when the second hand grips a held tool. Zero means
        /// nothing has been captured.
        /// </summary>
        private float m_initialDistanceForResizing;
        private bool m_isResizing;

        /// <summary>
        /// Lets the multi-user notification appear once per grip. OnInteractionEnd sets it back to
        /// true.
        /// </summary>
        private bool m_canNotificationBeDisplayed = true;

        /// <summary>
        /// Shared by every instance and created by the first Awake. Only non-miniature tools are
        /// added.
        /// </summary>
        private static List<ToolBehaviour> s_tools;

        #endregion

        public bool CanInstantiate
        {
            get => m_canInstantiate;
        }

        public UserManager UserManager { get; protected set; }

        /// <summary>
        /// A trigger grab with an empty hand asks for the Force state. A trigger grab while holding
        /// something does nothing. Any other grab type asks for Selected.
        /// </summary>
        protected virtual void OnInteractionUpdate(VSHand hand, GrabTypes grabType)
        {
            if (grabType == GrabTypes.Trigger)
            {
                if (hand.currentAttachedObject)
                {
                    return;
                }

                m_defaultSelectionnable.UserManager.InteractWithObject(m_defaultSelectionnable, hand.handType, SelectionInfo.State.Force);
                return;
            }

            m_defaultSelectionnable.UserManager.InteractWithObject(m_defaultSelectionnable, hand.handType, SelectionInfo.State.Selected);
        }

        /// <summary>
        /// Returns null without spawning anything when the learning license does not permit the
        /// prefab's name, or when the dosimeter prefab lacks its feature flag; both cases show a
        /// notification. The copy spawns at the hand with this miniature's rotation, under the
        /// player, and keeps the prefab's name so name checks like the one above still match.
        /// </summary>
        private GameObject InstantiateRealTool(Hand hand)
        {
            var learningManager = GlobalManager.Instance.LearningManager;

            if (!learningManager.ObjectHasLicensePermits(m_currentToolPrefab.name))
            {
                NotificationManager.Get().CreateTemporaryNotification(LocalizationUtil.GetLocalizedString("Tablette", "NoVRLearningLicense"), 6f);

                return null;
            }

            if (m_currentToolPrefab.name == "AdvancedDosimeterToolPrefab" && !LicenseGlobalManager.Instance.FeaturesManager.DosimetryFlag)
            {
                NotificationManager.Get().CreateTemporaryNotification("Licence dosimétrie non détectée, le dosimètre ne peut pas être utilisé", 6f);
                return null;
            }

            GameObject newTool = Instantiate(m_currentToolPrefab, hand.transform.position, transform.rotation, m_player.transform);
            newTool.name       = m_currentToolPrefab.name;
            ToolBehaviour tb   = newTool.GetComponent<ToolBehaviour>();
            if (!tb)
            {
                tb = newTool.AddComponent<ToolBehaviour>(); 
            }

            // hideHighlight becomes a one-element array whose single entry is null.
            tb.m_defaultSelectionnable.hideHighlight = new GameObject[1]; //This prevent the tablet from having a highlight on it's backside, but basically I can't find the reason of this problem.

            //The duplicated tool won't move after the miniature was grabbed, this code fix that.
            Rigidbody rb = newTool.GetComponent<Rigidbody>();
            // Gravity is turned off so the spawned copy floats instead of falling.
            rb.useGravity = false;

            Collider col = newTool.GetComponent<Collider>();
            if (col)
            {
                col.enabled = true;
            }

            // Registered so DestroyAllExistingTools can find it later.
            tb.AddToListOfCurrentTools();

            return newTool;
        }

        //Avoid Unity Rigidbody warning on Awake
        protected override void Awake()
        {
            // A miniature loses its SerializableBehaviour here, so later checks on it in Update
            // see none.
            base.Awake();
            m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();

            if (m_isMiniature && m_defaultSelectionnable.SerializableBehaviour)
            {
                GameObjectUtil.Destroy(m_defaultSelectionnable.SerializableBehaviour);
            }
                
            m_rigidbody           = GetComponent<Rigidbody>();
            velocityEstimator     = GetComponent<VelocityEstimator>();

            m_player              = Player.instance;
            // Any Inspector value is replaced, and Awake throws if no Player instance exists yet.
            m_defaultParent       = m_player.transform;
            
            // Raises Unity's default angular velocity cap of 7 so fast spins are not clamped.
            m_rigidbody.maxAngularVelocity = 50;

            m_defaultSelectionnable.UserManager = GlobalManager.Instance.UserManager; //I don't know if it's the right thing to do, but it's what i figured would work, in a context of updating the Interactible. If you can upgrade this, please.

            if (attachmentOffset != null)
            {
                m_defaultSelectionnable.handFollowTransform = attachmentOffset;
            }
            // Keeps an existing list, so tools created later don't wipe the registry.
            s_tools                 = s_tools ?? new List<ToolBehaviour>();

            m_defaultSelectionnable.m_trashType = DefaultSelectionnable.TrashableType.Tool;
        }

        protected virtual void Start()
        {
            // GetComponentsInChildren includes the root, so every pose is disabled first and only
            // the root's own pose is switched back on.
            if (m_isMiniature)
            {
                HandPosesOnHover[] handPosesOnHovers;
                HandPosesOnHover   handPoseOnSelected;
                handPosesOnHovers = this.transform.GetComponentsInChildren<HandPosesOnHover>(true);
                handPoseOnSelected = this.transform.GetComponent<HandPosesOnHover>();

                foreach (HandPosesOnHover ph in handPosesOnHovers)
                {
                    ph.enabled = false;
                }

                if (handPoseOnSelected)
                {
                    handPoseOnSelected.enabled = true;
                }
            }
            else if (m_toolPanelGameObject)
            {
                m_toolPanelGameObject.SetActive(true);
            }

            m_rescalable = gameObject.GetComponent<Rescalable>();
            // Fetched again even though Awake already stored it.
            m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
        }

        //Begin/End physics
        protected void OnInteractionBegin(VSHand hand, GrabTypes grabType)
        {
            // The catching speed is scaled by the tracking origin's scale, so a doubled rig needs
            // twice the speed.
            float catchingThreshold = catchingSpeedThreshold * SteamVR_Utils.GetLossyScale(Player.instance.trackingOriginTransform);

            if (grabType != GrabTypes.None)
            {
                if (m_rigidbody)
                {
                    if (m_rigidbody.velocity.magnitude >= catchingThreshold)
                    {
                        GetComponents<ITool>();
                    }
                }
            }
        }

        /// <summary>
        /// When a trigger interaction ends with the body at rest, the tool freezes as kinematic and
        /// leaves the pulled state. Every ending allows the notification again.
        /// </summary>
        protected void OnInteractionEnd(Hand hand, GrabTypes grabType)
        {
            hand.HideGrabHint();

            if (grabType == GrabTypes.Trigger)
            {
                if (m_rigidbody && m_rigidbody.velocity == Vector3.zero)
                {
                    m_rigidbody.isKinematic = true;
                }

                m_defaultSelectionnable.jedied = false;
            }

            if (!m_canNotificationBeDisplayed)
            {
                m_canNotificationBeDisplayed = true;
            }
        }

        public void ForceHoverUpdate(VSHand hand)
        {
            InteractWithForce(hand);
        }

        /// <summary>
        /// OnInteractionUpdate runs for any grab outside VR too. Grip and pinch handling below runs
        /// only in VR mode.
        /// </summary>
        protected override void HandHoverUpdate(Hand hand)
        {
            if (!hand) return;

            GrabTypes startingGrabType = hand.GetBestGrabbingType();
            if (startingGrabType != GrabTypes.None)
            {
                OnInteractionUpdate(hand as VSHand, startingGrabType);
            }

            if (!Script.VSPlayer.Instance.IsVRMode())
            {
                return;
            }

            if (hand.GetGrabStarting(GrabTypes.Grip) != GrabTypes.None)
            {
                ITool[] childTools = GetComponents<ITool>();
                if (hand.GetGrabStarting(GrabTypes.Grip) == GrabTypes.Grip)
                {
                    // When the free hand grips a tool held by the other hand and no distance is
                    // stored yet, the hand separation is captured. For example, hands 0.4 apart
                    // store 0.4, which OnGrip then passes to ResizeV2.
                    if(!hand.currentAttachedObject && hand.otherHand.currentAttachedObject == gameObject &&
                       Mathf.Approximately(m_initialDistanceForResizing, 0))
                    {
                        Vector3 handPos = hand.transform.position;
                        m_initialDistanceForResizing = Vector3.Distance(hand.otherHand.transform.position, handPos);
                    }

                    // Grip goes to each ITool only when the hands are at least 0.005 apart; closer
                    // than that, nothing is dispatched.
                    if (Vector3.Distance(hand.transform.position, hand.otherHand.transform.position) >= 0.005f)
                    {
                        foreach (ITool child in childTools)
                        {
                            child.OnGrip(hand as VSHand);
                        }

                        return;
                    }
                }
            }
            else
            {
                // A pinch release calls OnActivate on every ITool on this object, this one
                // included.
                if (hand.GetGrabEnding(GrabTypes.Pinch) == GrabTypes.Pinch)
                {
                    foreach (ITool child in GetComponents<ITool>())
                    {
                        child.OnActivate(hand as VSHand);
                    }
                }

                // Runs on every hover frame without a grip start, so an active resize ends the
                // next frame after it began.
                ReinitializeResizing();
            }
        }

        /// <summary>
        /// Without attach-on-click, the base Throwable logic applies. With it, the tool stays in
        /// the hand after the grip is released and detaches on a second grip press or on fast
        /// motion. For example, linear 12 plus angular 6 gives 18, which is at least 17.5, so the
        /// tool detaches.
        /// </summary>
        protected override void HandAttachedUpdate(Hand hand)
        {
            if (!GlobalManager.Instance.UserManager.IsUsingAttachOnClick)
            {
                base.HandAttachedUpdate(hand);
                return;
            }

            if (onHeldUpdate != null)
            {
                onHeldUpdate.Invoke(hand);
            }

            // Background updates
            GrabTypes startingGrab = hand.GetGrabStarting(GrabTypes.Grip);

            // Detach checks
            // --------------------------

            // We don't want to throw if we're just rotating something crazily, we want to have a substantial linear velocity.
            GetReleaseVelocities(hand, out Vector3 velocity, out Vector3 angularVelocity);
            if (velocity.magnitude + angularVelocity.magnitude >= 17.5f ||
                // While being held, if the player presses grip again, throw the object, doesn't need velocity.
                startingGrab == GrabTypes.Grip)
            {
                hand.DetachObject(gameObject, restoreOriginalParent);
            }
        }

        /// <summary>
        /// Does nothing for held tools, miniatures, or tools that cannot be pulled. Grip plus pinch
        /// moves the body along the hand's trajectory from the stored start position. Grip alone
        /// holds it still by clearing its velocities. No grip clears jedied.
        /// </summary>
        private void InteractWithForce(VSHand hand)
        {
            if (attached || !m_defaultSelectionnable.IsJediable() || m_isMiniature)
            {
                return;
            }

            if (hand.IsGrabbingWithType(GrabTypes.Grip))
            {
                m_rigidbody.isKinematic = false;

                if (hand.IsGrabbingWithType(GrabTypes.Pinch))
                {
                    m_defaultSelectionnable.jedied = true;
                    m_rigidbody.MovePosition(hand.CalculateTrajectoryOfMovement(m_defaultSelectionnable.m_startPositionWhenForceHover, m_rigidbody.position));
                }
                else
                {
                    m_rigidbody.velocity        = Vector3.zero;
                    m_rigidbody.angularVelocity = Vector3.zero;
                }
            }
            else
            {
                m_defaultSelectionnable.jedied = false;
            }
        }

        /// <summary>
        /// The body stays non-kinematic while held. Its interpolation is saved and set to None,
        /// then restored on detach. Hover is locked so other objects don't take the hand.
        /// </summary>
        protected override void OnAttachedToHand(Hand hand)
        {
            m_rigidbody.isKinematic = false; //If you want to move the kinematic tool with the hand, remove this line.
            hadInterpolation = m_rigidbody.interpolation;
            attached         = true;
            m_defaultSelectionnable.attached = true;

            onPickUp?.Invoke(hand);
            hand.HoverLock(null);

            m_rigidbody.interpolation = RigidbodyInterpolation.None;

            if (velocityEstimator != null)
            {
                velocityEstimator.BeginEstimatingVelocity();
            }

            attachTime     = Time.time;
            attachPosition = transform.position;
            attachRotation = transform.rotation;
        }

        /// <summary>
        /// The release velocities are applied to the body. If their magnitudes add up to less than
        /// 4, the tool freezes as kinematic under m_defaultParent; for example, 1.5 plus 2 gives
        /// 3.5 and freezes it. Faster throws keep physics and the current parent.
        /// </summary>
        protected override void OnDetachedFromHand(Hand hand)
        {
            attached = false;
            m_defaultSelectionnable.attached = false;

            onDetachFromHand?.Invoke(hand);

            hand.HoverUnlock(null);

            m_rigidbody.interpolation = hadInterpolation;

            Vector3 velocity;
            Vector3 angularVelocity;

            GetReleaseVelocities(hand, out velocity, out angularVelocity);

            m_rigidbody.velocity = velocity;
            m_rigidbody.angularVelocity = angularVelocity;
            //NOTE Not sure of this. Might impact throwable behaviour
            if (velocity.magnitude + angularVelocity.magnitude < 4.0f)
            {
                m_rigidbody.isKinematic = true;
                transform.SetParent(m_defaultParent);
            }

            if (!m_hasBeenUnminiaturized)
            {
                m_hasBeenUnminiaturized = true;
            }

            ReinitializeResizing();
        }

        /// <summary>
        /// Acts only during a resize. Clearing the distance makes the next two-hand grip capture it
        /// again.
        /// </summary>
        private void ReinitializeResizing()
        {
            if (m_isResizing)
            {
                m_initialDistanceForResizing = 0;
                if (m_rescalable)
                {
                    m_rescalable.StopResizing();
                }
                m_isResizing = false;
            }
        }

        /// <summary>
        /// The owner position is refreshed first, so it stays current even for tools that return
        /// early below. The distance check skips tools controlled by another user, tools that
        /// cannot instantiate, miniatures, and tools with away-destroy disabled. With the default
        /// 5, a tool 5.2 from its owner's head is removed.
        /// </summary>
        protected virtual void Update()
        {
            bool isConnectedToRoom = SetTheToolsOwnerPosition();

            if ((m_defaultSelectionnable.SerializableBehaviour && !m_defaultSelectionnable.SerializableBehaviour.IsControlledByUser) ||
                !m_canInstantiate || m_isMiniature)
            {
                return;
            }

            if (!m_destroyWhenAwayFromUser)
            {
                return;
            }

            //DO NOT DELETE THE GAMEOBJECT IF IT IS NOT YOURS AND YOU ARE IN CONNECTED TO A ROOM
            if (Vector3.Distance(transform.position, m_defaultSelectionnable.networkPlayerPosition) >= m_destroyedDistance)
            {
                if (m_scaleOnDestroy)
                {
                    m_defaultSelectionnable.ReduceAndDestroy(gameObject);
                }
                else
                {
                    Destroy(gameObject);
                }
            }
        }

        // Returns if connection status on room or not
        private bool SetTheToolsOwnerPosition()
        {
            // Picks the owner's head in this order. During a camera reading in StepEditionMenu, it
            // uses the last owner's head. In a room with a view owned by someone else, it uses
            // that player's head, found by ControllerActorNr, or the local headset if no player
            // matches. Otherwise it uses the local headset.
            bool isConnectedToRoom = PhotonNetworkManager.IsConnectedToRoom;
            // Check if the tool is being used during a reading with cameras
            if (StepEditionMenu.Instance && StepEditionMenu.Instance.IsReading && m_defaultSelectionnable.LastOwner)
            {
                m_defaultSelectionnable.networkPlayerPosition = m_defaultSelectionnable.LastOwner.Head.position;
            }
            // Check photon network connection, if network element ...
            else if (isConnectedToRoom &&
                     m_defaultSelectionnable.SerializableBehaviour &&
                     m_defaultSelectionnable.SerializableBehaviour.PhotonView &&
                     !m_defaultSelectionnable.SerializableBehaviour.PhotonView.IsMine)
            {
                NetworkOtherUserBehaviour networkPlayer =
                    PhotonNetworkManager
                    .Instance
                    .PhotonNetworkInstance
                    .m_players.Find(player => { return player.Id == m_defaultSelectionnable.SerializableBehaviour.PhotonView.ControllerActorNr; });

                if (networkPlayer == null)
                {
                    Debug.LogError("ToolBehaviour :: PhotonNetwork :: Couldn't find a player with id = " + m_defaultSelectionnable.SerializableBehaviour.PhotonView.ControllerActorNr + " for gameObject " + gameObject.name);
                    // If we can't find the NetworkObject in OtherUsers, we use the user's position
                    m_defaultSelectionnable.networkPlayerPosition = Script.VSPlayer.Instance.hmdTransform.position;
                }
                else
                {
                    m_defaultSelectionnable.networkPlayerPosition = networkPlayer.Head.position;
                }
            }
            // not connected to a room, it means tablette or single player, we use the user's position
            else
            {
                m_defaultSelectionnable.networkPlayerPosition = Script.VSPlayer.Instance.hmdTransform.position;
            }

            return isConnectedToRoom;
        }


        public void OnActivate(VSHand hand)
        {
        }

        /// <summary>
        /// Returns early while the hand has something selected but not attached. A miniature spawns
        /// a copy, begins its interaction and attaches the copy with the copy's own flags, while
        /// the miniature stays in place. A real tool attaches itself, and starts resizing when a
        /// two-hand distance has been captured.
        /// </summary>
        public virtual void OnGrip(VSHand hand) {
            if (hand.SelectedButNotAttachedObject)
            {
                return;
            }
            if (m_isMiniature)
            {
                if (!m_canInstantiate || m_defaultSelectionnable.jedied)
                {
                    return;
                }

                if (m_isNotMultiable && PhotonNetworkManager.IsConnectedToRoom)
                {
                    //We need this check 'cause sometimes the object is displayed in the hand, but instantiated on OnGrip, makes funky things.
                    if (m_canNotificationBeDisplayed)
                    {
                        // Shown once, then suppressed until OnInteractionEnd allows it again.
                        NotificationManager.Get()?.CreateNotification("Outil non disponible en  multi-utilisateurs");
                        m_canNotificationBeDisplayed = false;
                    }
                    
                    return;
                }

                GameObject newRealTool = InstantiateRealTool(hand);

                //This happens when you do not have the permit.
                if (newRealTool == null)
                {
                    return;
                }

                ToolBehaviour      trb = newRealTool.GetComponent<ToolBehaviour>();
                // The copy's own flags are used, so the prefab's settings decide how it attaches.
                trb.OnInteractionBegin(hand, GrabTypes.Grip);
                hand.AttachObject(newRealTool, GrabTypes.Grip, trb.attachmentFlags);
            }
            else
            {
                hand.AttachObject(this.gameObject, GrabTypes.Grip, attachmentFlags, attachmentOffset);
                hand.HideGrabHint();
                // A non-zero distance means HandHoverUpdate saw the second hand grip this tool.
                if (m_rescalable && !Mathf.Approximately(m_initialDistanceForResizing, 0))
                {
                    m_isResizing = true;
                    m_rescalable.ResizeV2(hand, m_initialDistanceForResizing);
                }
            }
        }

        protected void OnDestroy()
        {
            // s_tools already exists here, because Awake created it before any tool could be
            // destroyed.
            if (s_tools.Contains(this))
            {
                s_tools.Remove(this);
            }
        }

        public static void DestroyAllExistingTools()
        {
            if (s_tools.IsNullOrEmpty())
            {
                return;
            }

            // Removals are gathered in a separate list, because removing from s_tools inside its
            // foreach would throw.
            List<ToolBehaviour> trashToolsList = new List<ToolBehaviour>();
            foreach (ToolBehaviour tb in s_tools)
            {
                // Miniatures and annotations are dropped from the list but not destroyed.
                if (tb.m_isMiniature)
                {
                    Debug.LogWarning("There is a ToolBehaviour which is a miniature in the list of existing 'real' tools. Please check it. The name of the corresponding gameObject is : " + tb.gameObject.name);
                    trashToolsList.Add(tb);
                }

                //do not destroy any annotation
                else if (tb is NORRINO.Scripts.AnnotationAudioBehavior)
                {
                    trashToolsList.Add(tb);
                }
                else
                {
                    // In a room, a tool whose view belongs to another user is skipped and stays in
                    // both the scene and the list.
                    if (PhotonNetworkManager.IsConnectedToRoom && tb.m_defaultSelectionnable)
                    {
                        PhotonView photonView = tb.m_defaultSelectionnable.GetPhotonView();
                        if (photonView && !photonView.IsMine)
                        {
                            Debug.Log("This is not our tool! Not allowed to destroy it");
                            continue;
                        }
                    }

                    Destroy(tb.gameObject);

                    trashToolsList.Add(tb);
                }
            }

            foreach (ToolBehaviour tb in trashToolsList)
            {
                s_tools.Remove(tb);
            }
        }

        public void AddToListOfCurrentTools()
        {
            if (m_isMiniature) return;

            s_tools.Add(this);
        }

        public bool IsToolAttached() { return attached; }

        //Raycasting

        public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
        {

        }

        /// <summary>
        /// SendMessage calls OnActivate, looked up by name, on every component of this GameObject
        /// that defines it, passing the ray's hand.
        /// </summary>
        public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
        {
            SendMessage("OnActivate", rayStr.hand);
        }

        public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
        {
            // Raycast hover reuses the hand-hover path, so grip and pinch behave the same at a
            // distance.
            HandHoverUpdate(rayStr.hand);
        }

        public void OnRaycastHoverEnd()
        {

        }
    }
}
