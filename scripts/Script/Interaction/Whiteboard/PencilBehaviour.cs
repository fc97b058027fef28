/*
 * A hand-held pencil whose tip and rings are tinted from a byte color index, and which draws on a
 * WhiteBoardBehaviour when its tip touches that board's collider named "Cube". On contact while
 * held, InitializationOnEnter records the start point and FixToWhiteboardSpace pins the pencil: it
 * reads the board plane, turns off hand following and disables all colliders. Each Update calls
 * InteractionWithWhiteboard to snap the tip back onto the plane or release it, then Write sends
 * throttled segments. DetachCoroutine is a short cooldown between fixing and releasing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Script.CONFIGURATION;
using Script.Interaction.SelectionSystem;
using Script.Serialization.Objects;
using Script.Util;
using UnityEngine;
using Valve.VR;
using Valve.VR.InteractionSystem;
using VS.Interaction;
using Vector3 = UnityEngine.Vector3;

namespace Script.Interaction.Whiteboard
{
    public class PencilBehaviour : MonoBehaviour
    {

        [SerializeField] protected float vibrationFrequency;
        [SerializeField] [Obsolete] protected float vibrationAmplitude;
        [SerializeField] protected float vibrationDuration;

        public float m_DestructionTime;
        protected WhiteBoardBehaviour _whiteBoardBehaviour;

        /// <summary>
        /// Setting Color stores the index and reapplies it to the tip and rings through SetColor.
        /// </summary>
        [SerializableEvent] public byte Color
        {
            get => m_colorV2;
            set
            {
                m_colorV2 = value;
                SetColor(m_colorV2);
            }
        }

        public byte m_colorV2;

        protected List<Material> m_RingMaterial = new List<Material>();
        protected Material m_PointeMaterial;

        [SerializeField] protected GameObject m_pointe;
        [SerializeField] protected Transform m_pointeTrForFixingAndWriting;

        [SerializeField] protected GameObject[] m_rings;

        protected float currentTime;
        protected GameObject collidingObject;
        /// <summary>
        /// negativeInfinity means no stroke is in progress; Write and the reset paths rely on this
        /// value.
        /// </summary>
        protected Vector3 m_oldPosition = Vector3.negativeInfinity;
        /// <summary>
        /// Minimum number of seconds between two drawn segments.
        /// </summary>
        protected float deltaTimeMax = 0.05f;

        [SerializeField] protected DefaultSelectionnable m_selectionnable;
        [SerializeField] protected GrabTypes m_activeGrabType = GrabTypes.Pinch;

        protected bool m_isFixedInPlane;
        protected float m_fixedDistance;
        protected Vector3 m_whiteboardGlobalNormalVec;
        protected Vector3 m_whiteboardLocalNormalVec;
        private PencilBoxBehaviour m_pencilBoxBehaviour;
        protected float m_releasedDistance;
        protected VSHand m_usedHand;
        protected Vector3 m_localPositionInHand;
        /// <summary>
        /// Collected once in Awake, inactive children included; fixing disables all of them and
        /// releasing enables them again.
        /// </summary>
        protected Collider[] m_colliders;
        [SerializeField] protected bool m_useActivationTriggerToWrite;
        /// <summary>
        /// Non-null while the 0.2 second cooldown runs; fixing and unforced release are refused
        /// during that time.
        /// </summary>
        protected IEnumerator m_detachCoroutine;

        [SerializeField] private SerializableObjectBehaviour m_serializableBehaviour;

        //en valeur entière
        public int scaleOfPencil = 4;

        protected virtual void Awake()
        {
            if (!m_pointe)
            {
                // Falls back to a child named "pointe" when no tip is assigned.
                m_pointe = transform.Find("pointe").gameObject;
            }

            // Reading .material gives this renderer its own material instance, so a recolor
            // affects only this pencil.
            m_PointeMaterial = m_pointe.GetComponent<MeshRenderer>().material;


            if (m_rings.Length == 0)
            {
                // Without assigned rings, a single child named "bagueCouleur" is used if it
                // exists.
                var ring = transform.Find("bagueCouleur");
                if (ring)
                {
                    m_RingMaterial.Add(ring.GetComponent<MeshRenderer>().material);
                }
            }
            else
            {
                foreach (var ring in m_rings)
                {
                    m_RingMaterial.Add(ring.GetComponent<MeshRenderer>().material);
                }
            }

            // Runs after the materials are collected and applies the serialized color index.
            ChangeAttributes();
            if (!m_selectionnable)
            {
                m_selectionnable = gameObject.GetComponent<DefaultSelectionnable>();
                if (!m_selectionnable)
                {
                    Debug.LogError("PencilBehaviour script requires a DefaultSelectionnable script");
                }
            }

            m_colliders = gameObject.GetComponentsInChildren<Collider>(true);

            if (!m_serializableBehaviour)
            {
                m_serializableBehaviour = GetComponent<SerializableObjectBehaviour>();
            }
        }

        void Start()
        {
        }

        public virtual void ChangeAttributes()
        {
            // ByteToColor maps the stored index to the tint used for the tip and every ring.
            Color color = byteColorIndex.ByteToColor(m_colorV2);
            m_PointeMaterial.color = color;

            if (m_RingMaterial.Count > 0)
            {
                foreach (var Ring in m_RingMaterial)
                {
                    Ring.color = color;
                }
            }
        }

        public void SetPencilBoxBehaviour(PencilBoxBehaviour pencilBoxBehaviour)
        {
            m_pencilBoxBehaviour = pencilBoxBehaviour;
        }

        public PencilBoxBehaviour GetPencilBoxBehaviour()
        {
            return m_pencilBoxBehaviour;
        }

        public void SetColor(byte newColor)
        {
            m_colorV2 = newColor;
            ChangeAttributes();
        }

        public virtual void OnCollisionEnter(Collision collision)
        {
            // Only a pencil that is held in a hand starts a stroke on contact.
            if (m_selectionnable.attachedToHand)
            {
                InitializationOnEnter(collision);
            }
        }

        protected virtual void InitializationOnEnter(Collision collision)
        {
            ContactPoint contact = collision.GetContact(0);

            collidingObject = contact.thisCollider.gameObject;
            if (collision.gameObject.name == "Cube"
                // We test if we are colliding with the pencil tip
                && collidingObject == m_pointe)
            {
                _whiteBoardBehaviour = collision.gameObject
                    .GetComponentInParent<WhiteBoardBehaviour>();
                currentTime = 0;
                // The first segment starts at the point where the tip first touched.
                m_oldPosition = contact.point;

                // We change the pencil texture and color to feedback to the player
                // where the writing is going to apear
                if (_whiteBoardBehaviour)
                {
                    ChangeAttributes();
                }

                FixToWhiteboardSpace(_whiteBoardBehaviour);
            }
        }

        protected virtual void Write(Hand hand)
        {
            // After a reset the stroke starts again from the current tip position, so no line
            // joins it to the previous stroke.
            if (!m_oldPosition.IsValid())
            {
                m_oldPosition = m_pointe.transform.position;
            }

            currentTime = currentTime + Time.deltaTime;

            // For example, at 90 frames per second deltaTime is about 0.011, so currentTime
            // reaches 0.055 on the fifth frame and one segment is drawn every five frames.
            if (currentTime >= deltaTimeMax)
            {
                if (_whiteBoardBehaviour)
                {
                    Vector3 currentPos = m_pointeTrForFixingAndWriting.position;

                    Vector3 drawPos = _whiteBoardBehaviour.transform.InverseTransformPoint(currentPos);
                    // Keeps the brush size at 1 or more when the inspector value is zero or
                    // negative.
                    if (scaleOfPencil <= 0)
                    {
                        scaleOfPencil = 1;
                    }

                    // Haptic pulses go only to left or right controller sources.
                    if(hand.handType == SteamVR_Input_Sources.RightHand || hand.handType == SteamVR_Input_Sources.LeftHand)
                        hand.TriggerHapticPulse(vibrationDuration, vibrationFrequency, ConfigurationMenu.HandInteractionHapticsAmplitude);

                    // Both endpoints are converted into the board's local space before drawing.
                    _whiteBoardBehaviour.ChangeTextureColor(
                        _whiteBoardBehaviour.transform.InverseTransformPoint(m_oldPosition), drawPos, m_colorV2,
                        scaleOfPencil);

                    m_oldPosition = currentPos;
                }

                // The timer resets even when no board is set, so writing keeps the same pace.
                currentTime = 0;
            }
        }

        public virtual void OnCollisionStay(Collision collision)
        {
        }

        public virtual void OnCollisionExit(Collision collision)
        {
        }

        protected virtual void Update()
        {
            // Nothing happens unless the pencil is fixed, a board is known and a hand is recorded.
            if (!m_isFixedInPlane || !_whiteBoardBehaviour || !m_usedHand)
            {
                return;
            }

            // A false result means the pencil was just released from the board.
            if (!InteractionWithWhiteboard())
            {
                return;
            }
            

            if (m_useActivationTriggerToWrite)
            {
                if (m_usedHand.IsGrabbingWithType(m_activeGrabType))
                {
                    Write(m_selectionnable.attachedToHand);
                }
                else if (m_usedHand.GetGrabEnding(m_activeGrabType) == m_activeGrabType)
                {
                    // Letting go of the grab ends the stroke, so the next press starts a new line.
                    m_oldPosition = Vector3.negativeInfinity;
                }
            }
            else
            {
                // Without the activation trigger, the pencil draws while it is fixed, paced only
                // by Write's timer.
                Write(m_selectionnable.attachedToHand);
            }
        }

        protected bool InteractionWithWhiteboard()
        {
            Transform whiteboardTransform = _whiteBoardBehaviour.transform;
            Vector3 pencilTipInGlobalPosition = m_pointeTrForFixingAndWriting.position;
            Vector3 whiteboardPlaneGlobalNormal = m_whiteboardGlobalNormalVec;

            Vector3 localPosPointe =
                whiteboardTransform.InverseTransformPoint(pencilTipInGlobalPosition);

            // Projecting the local tip position on the local normal gives the tip's offset from
            // the board plane; scaling by lossyScale brings it toward world units.
            Vector3 normalOfWhiteboard =
                Vector3.Project(localPosPointe, m_whiteboardLocalNormalVec); //on a la normale
            normalOfWhiteboard.Scale(whiteboardTransform.lossyScale); //pour compenser le scale

            Vector3 wbPos = whiteboardTransform.position;
            
            // We calculate the distance of the pencil tip to the whiteboard plane
            Vector3 projectInWorldPos = Vector3.ProjectOnPlane(pencilTipInGlobalPosition, whiteboardPlaneGlobalNormal)
                                        - Vector3.ProjectOnPlane(wbPos, whiteboardPlaneGlobalNormal);
                                        
            // We get the projection on the Whiteboard plane
            projectInWorldPos += wbPos;

            // We test if the pencil tip is in contact with the whiteboard
            if (Vector3.Dot(normalOfWhiteboard, m_whiteboardLocalNormalVec) < 0)
            {
                if (Vector3.Distance(m_usedHand.transform.position, projectInWorldPos) > 2 * m_releasedDistance)
                {
                    UnFixFromWhiteboardSpace();
                    return false;
                }
                
                RepositionPencilOnPlane(pencilTipInGlobalPosition, whiteboardPlaneGlobalNormal, projectInWorldPos);
            }
            else
            {
                // The tip is in front of the plane. A hand farther than the release distance still
                // snaps the pencil if the hand is behind the board, and releases it otherwise. A
                // nearer hand snaps the tip only when the tip drifts past the fixed distance.
                Vector3 meshPositionInHand = m_usedHand.transform.position;
                float tipDistanceToBoard = normalOfWhiteboard.magnitude;
                if (Vector3.Distance(meshPositionInHand, projectInWorldPos) > m_releasedDistance)
                {
                    if (Vector3.Dot(_whiteBoardBehaviour.transform.InverseTransformPoint
                        (meshPositionInHand), m_whiteboardLocalNormalVec) < 0)
                    {
                        RepositionPencilOnPlane(pencilTipInGlobalPosition, whiteboardPlaneGlobalNormal,
                            projectInWorldPos);
                    }
                    else
                    {
                        UnFixFromWhiteboardSpace();
                        return false;
                    }
                }
                else if (tipDistanceToBoard > m_fixedDistance)
                {
                    RepositionPencilOnPlane(pencilTipInGlobalPosition,
                        whiteboardPlaneGlobalNormal, projectInWorldPos);
                }
            }

            return true;
        }

        protected virtual void RepositionPencilOnPlane(Vector3 pointePos, Vector3 whiteboardNormal,
            Vector3 projectInWorldPos)
        {
            // Moving the whole pencil by the tip's offset puts the tip exactly on the foot point
            // and keeps the pencil's orientation.
            Vector3 diffBtwptes = projectInWorldPos - pointePos;
            transform.position += diffBtwptes;
        }

        protected virtual void FixToWhiteboardSpace(WhiteBoardBehaviour whiteBoard)
        {
            // Fixing is refused during the cooldown or when there is no board.
            if (m_detachCoroutine != null || !whiteBoard)
            {
                return;
            }

            currentTime = 0;

            m_fixedDistance = whiteBoard.GetDistanceForBeingFixedToPlane();
            m_whiteboardGlobalNormalVec = whiteBoard.GetGlobalNormalVector();
            m_releasedDistance = whiteBoard.GetDistanceForBeingOutOfPlane();
            m_whiteboardLocalNormalVec = whiteBoard.GetLocalNormalVector();


            // With hand following off, Update places the pencil itself. When the attached hand is
            // not a VSHand, m_usedHand keeps its earlier value.
            VSHand vsHand = m_selectionnable.attachedToHand as VSHand;
            if (vsHand != null)
            {
                vsHand.IsHandFollowUpdateEnabled = false;
                m_usedHand = vsHand;
            }
            
            m_localPositionInHand = m_usedHand.transform.InverseTransformPoint(transform.position);

            // With colliders off, no collision callbacks fire while the pencil is fixed, so
            // release comes only from InteractionWithWhiteboard or a detach.
            foreach (var collider in m_colliders)
            {
                collider.enabled = false;
            }

            // Starting the cooldown here blocks an immediate release for 0.2 seconds.
            m_detachCoroutine = DetachCoroutine();
            StartCoroutine(m_detachCoroutine);
            m_isFixedInPlane = true;
        }

        protected virtual void UnFixFromWhiteboardSpace(bool forceEvenWithCoroutine = false)
        {
            // Skipped when not fixed, and skipped during the cooldown unless a detach forces it.
            if (!m_isFixedInPlane || ((m_detachCoroutine != null) && !forceEvenWithCoroutine))
            {
                return;
            }

            if (m_usedHand)
            {
                m_usedHand.IsHandFollowUpdateEnabled = true;
            }
            else
            {
                VSHand vsHand = m_selectionnable.attachedToHand as VSHand;
                if (vsHand != null)
                {
                    vsHand.IsHandFollowUpdateEnabled = true;
                }
            }

            currentTime = 0;

            m_usedHand = null;

            if (_whiteBoardBehaviour)
            {
                // Flushes pending drawing messages before the board is dropped.
                _whiteBoardBehaviour.SendTheRestOfTheMessages();
            }

            m_oldPosition = Vector3.negativeInfinity;
            _whiteBoardBehaviour = null;

            foreach (var collider in m_colliders)
            {
                collider.enabled = true;
            }

            // The new cooldown keeps a tip that is still touching from fixing again right away.
            m_detachCoroutine = DetachCoroutine();
            StartCoroutine(m_detachCoroutine);
            m_isFixedInPlane = false;
        }

        protected virtual IEnumerator DetachCoroutine()
        {
            // A real-time wait, so time scale does not change the cooldown.
            yield return new WaitForSecondsRealtime(0.2f);
            m_detachCoroutine = null;
        }

        public virtual void OnDetachedFromHand(Hand hand)
        {
            VSHand vsHand = hand as VSHand;
            if (vsHand != null)
            {
                m_usedHand = vsHand;
                // Forced, so letting go always releases the pencil, even during the cooldown.
                UnFixFromWhiteboardSpace(true);
            }

            // When the box holds more pencils than its maximum, it is asked to delete one.
            if (m_pencilBoxBehaviour &&
                m_pencilBoxBehaviour.m_instanciedPencils.Count > m_pencilBoxBehaviour.m_maxNumberOfInstanciedPencils)
            {
                m_pencilBoxBehaviour.DeleteFromList();
            }
        }

        public virtual void OnAttachedToHand(Hand hand)
        {
            if (m_pencilBoxBehaviour)
            {
                m_pencilBoxBehaviour.AddToList(gameObject);
            }
        }

        IEnumerator DestroyAfterTime()
        {
            // Waits in scaled time, unlike the cooldown.
            yield return new WaitForSeconds(m_DestructionTime);
            Destroy(gameObject);
        }

        //// RPC and networking
        private void InitializeViaNetworkOnStart()
        {
        }

        private void SendNetworkInitialization()
        {
            m_serializableBehaviour.RaiseEventMessageFlag();
        }


        [PunRPC]
        private void NetworkInitialization(byte color)
        {
            // Applies a color index received over Photon.
            SetColor(color);
        }
    }
}
