using JetBrains.Annotations;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Pov;
using Script.Pov.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using VS.Interaction;
using VS.Interaction.SelectionSystem;
using Exception = System.Exception;
using Object = UnityEngine.Object;

namespace Script.POI
{
    /// <summary>
    /// Panorama orb. It can be grabbed, pulled from a distance or clicked to load its panorama, and
    /// drifts back to its rest point when free.
    /// </summary>
    [RequireComponent(typeof(DefaultSelectionnable))]
    [RequireComponent(typeof(Rigidbody))]
    public class EatablePovBehaviour : Valve.VR.InteractionSystem.Throwable
    {
        /// <summary>
        /// Position of the pov on the orb (where it will return).
        /// </summary>
        private Vector3 m_position;

        /// <summary>
        /// The default selectionnable component attached to the pov.
        /// </summary>
        [SerializeField] private DefaultSelectionnable m_defaultSelectionnable;

        /// <summary>
        /// The name of the pov.
        /// </summary>
        [SerializeField] private TMPro.TextMeshProUGUI m_panoName;

        /// <summary>
        /// The renderer of the pov.
        /// </summary>
        [SerializeField] private Renderer textureMeshRenderer;

        /// <summary>
        /// True when the POV has been grabbed by a jedi.
        /// </summary>
        private bool m_isJedied;

        /// <summary>
        /// The transform of the HMD.
        /// </summary>
        private Transform m_hmdTransform;
        
        /// <summary>
        /// The pov represented by this manager.
        /// </summary>
        public PanoramicPOV Panoramic { get; set; }
        
        /// <summary>
        /// The tour manager.
        /// </summary>
        private TourManager m_tourManager;

        /// <summary>
        /// Texture of the thumbnail representing the point of view.
        /// </summary>
        public TextureGetterDelegate ThumbnailTexture;

        /// <summary>
        /// The distance at which the pov will be teleported. 
        /// </summary>
        public float m_thresholdDistance = 0.25f;

        /// <summary>
        /// Represents how the POV should be displayed.
        /// </summary>
        public POVRepresentationType RepresentationType { get; set; } = POVRepresentationType.Far;

        /// <summary>
        /// Speed at which the sphere will go back to its initial position.
        /// </summary>
        [SerializeField] private float m_moveBackSpeed = 0.1f;

        /// <summary>
        /// The manager of room to load the pov snapshot.
        /// </summary>
        private RoomManager m_roomManager;
        

        protected override void Awake()
        {
            m_rigidbody = GetComponent<Rigidbody>();
            var global = GlobalManager.Instance;
            m_tourManager = global.TourManager;
            m_roomManager = global.RoomManager;
            // The world position at Awake is the rest point used by the return, pull and vibration
            // logic. Moving the object later does not update it.
            m_position = transform.position;
            // The HMD transform changes with player mode, so it is fetched again on each switch.
            // OnDestroy removes these handlers.
            VSPlayer.OnAfterSwitchingToVr += ChangeFollowedHead;
            VSPlayer.OnAfterSwitchingToDesktop += ChangeFollowedHead;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop += ChangeFollowedHead;
        }

        private void ChangeFollowedHead()
        {
            m_hmdTransform = VSPlayer.Instance.hmdTransform;
        }

        // Start is called before the first frame update
        protected void Start()
        {
            m_panoName.text = Panoramic?.Name;
            m_hmdTransform = VSPlayer.Instance.hmdTransform;
            // Panoramic must be set before Start, or the orb is hidden and deactivated here.
            CheckValidityOfPanoramic();
        }

        public void OnForceHoverBegin(VSHand hand)
        {
            SwitchKeyPlanHoveredState(true, true);
        }

        /// <summary>
        /// Acts only while not attached. Grip plus pinch moves the orb along the hand's trajectory
        /// between the rest point and its current position. Grip alone holds it still, trembling
        /// when within 0.5 of the rest point. Letting go of the grip clears m_isJedied, so the
        /// return resumes.
        /// </summary>
        public void ForceHoverUpdate(VSHand hand)
        {
            if (attached)
            {
                //Attach to hand code is managed in the parent hand update
                return;
            }
            if (hand.IsGrabbingWithType(Valve.VR.InteractionSystem.GrabTypes.Grip))
            {
                m_isJedied = true;
                m_rigidbody.isKinematic = false;
                //The object will be moved along a parabolic trajectory
                if (hand.IsGrabbingWithType(Valve.VR.InteractionSystem.GrabTypes.Pinch))
                {
                    m_rigidbody.MovePosition(hand.CalculateTrajectoryOfMovement(m_position, m_rigidbody.position));
                }
                else
                {
                    if (Vector3.Distance(transform.position, m_position) < 0.5f)
                    {
                        Vibrate(m_position);
                    }
                    m_rigidbody.velocity = Vector3.zero;
                    m_rigidbody.angularVelocity = Vector3.zero;
                }
            }
            else
            {
                m_isJedied = false;
            }
        }

        public void OnForceHoverEnd(VSHand hand)
        {
            // The body goes back to kinematic only when nothing hovers or holds it and it has
            // stopped. Otherwise it stays physical so it can keep moving.
            if (!(m_defaultSelectionnable.isHovering || attached) && m_rigidbody.velocity == Vector3.zero)
            {
                m_rigidbody.isKinematic = true;
            }
            m_isJedied = false;
            SwitchKeyPlanHoveredState(false, true);
        }

        /// <summary>
        /// Hover behaviour when the pov is touch by a hand.
        /// </summary>
        /// <param name="hand">hand touching the object</param>
        protected override void HandHoverUpdate(Valve.VR.InteractionSystem.Hand hand)
        {
            var startingGrab = hand.GetGrabStarting();
            // A left click or a pinch start loads the panorama instead of grabbing. The tour
            // manager is read again from GlobalManager here rather than taken from the Awake
            // cache.
            if (InputManager.Instance.GetMouseButtonDown(0) || startingGrab == Valve.VR.InteractionSystem.GrabTypes.Pinch)
            {
                m_tourManager = GlobalManager.Instance.TourManager;
                m_tourManager?.LoadStationImageIntoSkybox(this);
                return;
            }

            // A grip start reports the interaction before attaching, so selection sees the orb as
            // attached.
            if (startingGrab == Valve.VR.InteractionSystem.GrabTypes.Grip)
            {
                OnInteractionUpdate(hand as VSHand, Valve.VR.InteractionSystem.GrabTypes.Grip);
                hand.AttachObject(gameObject, startingGrab, attachmentFlags, attachmentOffset);
                hand.HideGrabHint();
            }
        }

        protected override void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand hand)
        {
            SwitchKeyPlanHoveredState(true);
        }

        protected override void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand hand)
        {
            SwitchKeyPlanHoveredState(false);
        }

        private void SwitchKeyPlanHoveredState(bool start, bool force = false)
        {
            var col = GlobalManager.Instance.TourManager.GetKeyplanGameObject(Panoramic).GetComponentInChildren<Collider>();
            var message = force ? "ForceHovered" : "Hovered";
            // DontRequireReceiver keeps this silent when the key-plan collider has no handler. The
            // release message is the same for forced and normal hover.
            col.SendMessage(start ? message : "Released", SendMessageOptions.DontRequireReceiver);
        }

        protected virtual void OnInteractionBegin(VSHand hand, Valve.VR.InteractionSystem.GrabTypes grabType)
        {
            //Detach only when it's moved with the hand.
            if (grabType == Valve.VR.InteractionSystem.GrabTypes.Grip)
            {
                 m_defaultSelectionnable.UserManager.InteractWithObject(m_defaultSelectionnable, hand.handType, SelectionInfo.State.Attached);
            }
        }

        protected virtual void OnInteractionUpdate(VSHand hand, Valve.VR.InteractionSystem.GrabTypes grabType)
        {

            if (!hand)
            {
                Debug.LogError("Interaction without hand :O !");
                return;
            }

            if (grabType == Valve.VR.InteractionSystem.GrabTypes.Grip)
            {
                m_defaultSelectionnable?.UserManager.InteractWithObject(m_defaultSelectionnable,
                    hand.handType, SelectionInfo.State.Attached);
            }
        }

        protected virtual void OnInteractionEnd(VSHand hand, Valve.VR.InteractionSystem.GrabTypes grabType)
        {
            m_defaultSelectionnable.UserManager.InteractWithObject(m_defaultSelectionnable, hand.handType, SelectionInfo.State.Idling);
        }

        public void OnHighlightingStart()
        {
            m_tourManager.PrepareToEat(Panoramic);
        }

        protected override void OnAttachedToHand(Valve.VR.InteractionSystem.Hand hand)
        {
            base.OnAttachedToHand(hand);
            m_tourManager.PrepareToEat(Panoramic);
        }

        protected override void HandAttachedUpdate(Valve.VR.InteractionSystem.Hand hand)
        {
            base.HandAttachedUpdate(hand);
            // Bringing the gripped orb within m_thresholdDistance of the head (0.25 by default)
            // loads its panorama. This is checked on every attached frame.
            if (hand.IsGrabbingWithType(Valve.VR.InteractionSystem.GrabTypes.Grip) && Vector3.Distance(transform.position, m_hmdTransform.position) < m_thresholdDistance)
            {
                m_tourManager?.LoadStationImageIntoSkybox(this);
            }
        }

        private void Update()
        {
            if (!m_rigidbody)
            {
                Debug.LogError("[EatablePOV] No rigidbody here, need a fix?");
                m_rigidbody = GetComponent<Rigidbody>();
            }

            ControlReturnToPosition();
            
            HandleDisplayIn3D();
        }

        private void HandleDisplayIn3D()
        {
            // The squared distance is compared with localScale.x: with a scale of 0.25 the orb
            // hides within 0.5 of the head. When it is close but attached, the representation and
            // label are left as they were.
            var squareDistance = RvUtilGeom.SquareDistance(transform.position, m_hmdTransform.position);

            // Sphere big enough
            if (squareDistance < transform.localScale.x)
            {
                // Not attached to hand, we should remove it
                if (!attached)
                {
                    RepresentationType = POVRepresentationType.Hidden;
                    m_panoName.gameObject.SetActive(false);
                    return;
                }
            }
            else
            {
                m_panoName.gameObject.SetActive(true);
                ChangeRepresentation(squareDistance);
            }
        }

        private void ChangeRepresentation(float squareDistance)
        {
            Texture2D thumbnailImage = null;
            thumbnailImage = ThumbnailTexture?.Invoke();
            // No thumbnail availbable
            if (!thumbnailImage)
            {
                RepresentationType = POVRepresentationType.Hidden;
                m_panoName.gameObject.SetActive(false);
                return;
            }
            var displayingDistance = m_tourManager.DisplayingDistance;
            // Close enough, we display display normal quality POV
            if (squareDistance < displayingDistance * displayingDistance /2)
            {
                // The first thumbnail assigned stays; later ones are ignored while the material
                // has a texture.
                if (!textureMeshRenderer.material.mainTexture && thumbnailImage)
                {
                    textureMeshRenderer.material.mainTexture = thumbnailImage;
                }
                RepresentationType = POVRepresentationType.Textured;
                return;
            }

            // Check if the point of view is in the same room that the current user
            if (Panoramic != null && Panoramic.Room)
            {
                if (m_roomManager?.CurrentReelRoom)
                {
                    RepresentationType = Panoramic.Room.name == m_roomManager.CurrentReelRoom.name
                        ? POVRepresentationType.Far
                        : POVRepresentationType.Sphere;
                }
            }
        }

        /// <summary>
        /// Check if the point of view of teh current EatablePOV is valid.
        /// </summary>
        private void CheckValidityOfPanoramic()
        {
            // A missing or invalid station hides and deactivates the orb, so Update no longer
            // runs.
            if (Panoramic == null ||
                    !Panoramic.ProjectStation ||
                    !Panoramic.ProjectStation.IsValid)
            {
                RepresentationType = POVRepresentationType.Hidden;
                gameObject.SetActive(false);
            }                

        }


        /// <summary>
        /// Control the return of the sphere to its initial position
        /// </summary>
        private void ControlReturnToPosition()
        {
            // Runs every frame while the orb is free. Velocity is damped by 0.8 and zeroed below
            // 0.1, and the orb moves m_moveBackSpeed of the remaining distance. With 0.1 and 1
            // unit away, steps are 0.1, 0.09, 0.081, so it slows as it nears; the pace depends on
            // frame rate.
            var distance = Vector3.Distance(transform.position, m_position);
            if (!attached && distance > 0f && !m_isJedied)
            {
                m_rigidbody.velocity = 0.8f * m_rigidbody.velocity;
                if (m_rigidbody.velocity.magnitude < 0.1f)
                {
                    m_rigidbody.velocity = Vector3.zero;
                }
                m_rigidbody.MovePosition(Vector3.MoveTowards(transform.position, m_position,
                    m_moveBackSpeed * distance));
            }
        }

        /// <summary>
        /// Vibrate the pov (animation).
        /// </summary>
        /// <param name="truePosition"></param>
        private void Vibrate(Vector3 truePosition)
        {
            // Perlin noise lies in about 0 to 1, so each axis is offset by about 0 to 0.1 on its
            // positive side. The noise is sampled at five times the elapsed time.
            var frequency = 5f;
            var magnitude = 0.1f;
            var tremor = magnitude * new Vector3(Mathf.PerlinNoise(frequency * Time.time, 1f),
                Mathf.PerlinNoise(frequency * Time.time, 2f),
                Mathf.PerlinNoise(frequency * Time.time, 3f));
            transform.position = truePosition + tremor;
        }
        
        private void OnDestroy()
        {
            VSPlayer.OnAfterSwitchingToVr -= ChangeFollowedHead;
            VSPlayer.OnAfterSwitchingToDesktop -= ChangeFollowedHead;
            VSPlayer.OnAfterSwitchingBetweenFirstPersonAndThirdDesktop -= ChangeFollowedHead;
        }
    }
}
