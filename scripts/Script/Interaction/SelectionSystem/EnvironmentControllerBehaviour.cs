/*
 * Lets the player rotate and rescale a target transform with VR grips while this object is in the
 * Miniature state. ChangeState toggles the state. Entering Miniature parents this object under the
 * target and makes that target the one being manipulated. Returning to Standard restores the
 * parent, pose and scale captured in Start. In Miniature, Update runs a grip state machine that
 * drives one-hand rotation or two-hand scaling, and the IsScaling setter shows or hides a line and
 * a scale label between the hands.
 */
using UnityEngine;
using TMPro;

namespace Script.Interaction.SelectionSystem
{
    public class EnvironmentControllerBehaviour: MonoBehaviour
    {
        public enum EnvironmentState { Standard,Miniature }

        [SerializeField] private Color m_lineRendererColor=Color.yellow;
        [SerializeField] private LineRenderer m_lineRenderer;
        [SerializeField] private float m_lineRendererWidth=0.01f;
        [SerializeField] private GameObject m_scaleInfoPrefab;
        [SerializeField] private TextMeshPro m_scaleInfo;
        /// <summary>
        /// Only the x components of both limits are compared when scaling, but reaching a limit
        /// assigns the whole vector to m_targetScale.
        /// </summary>
        [SerializeField] private Vector3 m_maxScale=new Vector3(5f,5f,5f);
        [SerializeField] private Vector3 m_minScale=new Vector3(0.000000001f,0.000000001f,0.000000001f);
        /// <summary>
        /// Scale multiplier per meter of change in hand separation: with 1, spreading the hands by
        /// 0.05 m multiplies the scale by 1.05.
        /// </summary>
        [SerializeField] private float m_scalingStepPerMeter=1f;
        /// <summary>
        /// Smaller separation changes are ignored without moving the baseline, so slow drifts add
        /// up: with 0.01, one 0.004 m move does nothing, but three in the same direction scale
        /// once.
        /// </summary>
        [SerializeField] private float m_distanceThreshold=0.01f;
        private VSPlayer vsPlayer;
        /// <summary>
        /// Transform that is rotated and scaled; ChangeState sets it when entering Miniature, and
        /// while it is null the rotation and scaling methods return early.
        /// </summary>
        private Transform m_interactableTransform;
        private bool m_isGrabbedOnce;
        private Valve.VR.InteractionSystem.Hand m_firstGrabbingHand;
        private Vector3 m_lastGrabbingPosition;
        private Quaternion m_initialRotation;
        private Vector3 m_initialPosition;
        private Vector3 m_initialScale;
        private Transform m_initialParent;
        /// <summary>
        /// Running scale that each two-hand step multiplies, even while the value is not written to
        /// the transform.
        /// </summary>
        private Vector3 m_targetScale;
        private bool m_isScaling;
        private bool m_canRotate;
        private float m_lastDistanceBetweenHands;

        public EnvironmentState State { get; private set; }

        /// <summary>
        /// Every assignment also calls DisplayScalingInfo, so setting true spawns a fresh label and
        /// setting false destroys it.
        /// </summary>
        private bool IsScaling
        {
            get => m_isScaling;
            set
            {
                m_isScaling = value;
                DisplayScalingInfo(m_isScaling);
            }
        }

        #region Mono Behaviour Methods

        /// <summary>
        /// If ChangeState enters Miniature before Start runs, the Miniature placement is what gets
        /// captured here and later restored.
        /// </summary>
        private void Start()
        {
            vsPlayer=VSPlayer.Instance;
            var tr = transform;
            m_initialParent=tr.parent;
            m_initialRotation=tr.rotation;
            m_initialPosition=tr.position;
            m_initialScale=tr.localScale;
            m_targetScale=m_initialScale;
        }
		
        private void Update()
        {
            if(State==EnvironmentState.Standard)
                return;
            ListenToInteractionWithPointCloud();
        }
        
        #endregion

        #region Private and Protected Methods

        /// <summary>
        /// Per-frame grip state machine with three modes: idle, one-hand rotation (m_isGrabbedOnce
        /// plus m_firstGrabbingHand) and two-hand scaling (IsScaling). GetGrabStarting and
        /// GetGrabEnding catch the press and release frames, GetBestGrabbingType tests a grip that
        /// is still held, and every two-hand path needs VR mode.
        /// </summary>
        private void ListenToInteractionWithPointCloud()
        {
            var leftHand = vsPlayer.leftHand;
            var rightHand = vsPlayer.rightHand;
            if (!IsScaling)
            {
                // Idle: both grips starting on the same frame start scaling; otherwise a single
                // starting grip starts rotation, with the left hand winning if both start outside
                // VR mode.
                if (!m_isGrabbedOnce)
                {
                    if (vsPlayer.IsVRMode() && leftHand.GetGrabStarting(Valve.VR.InteractionSystem.GrabTypes.Grip) == Valve.VR.InteractionSystem.GrabTypes.Grip &&
                        rightHand.GetGrabStarting(Valve.VR.InteractionSystem.GrabTypes.Grip) == Valve.VR.InteractionSystem.GrabTypes.Grip)
                    {
                        StartScaleWithPointCloud();
                    } 
                    else if (leftHand.GetGrabStarting(Valve.VR.InteractionSystem.GrabTypes.Grip) == Valve.VR.InteractionSystem.GrabTypes.Grip)
                    {
                        StartRotationWithPointCloud(leftHand);
                    }
                    else if (rightHand.GetGrabStarting(Valve.VR.InteractionSystem.GrabTypes.Grip) == Valve.VR.InteractionSystem.GrabTypes.Grip)
                    {
                        StartRotationWithPointCloud(rightHand);
                    }
                } 
                else if (m_firstGrabbingHand != null)
                {
                    if (m_firstGrabbingHand.GetGrabEnding(Valve.VR.InteractionSystem.GrabTypes.Grip) == Valve.VR.InteractionSystem.GrabTypes.Grip)
                    {
                        m_isGrabbedOnce = false;
                        m_firstGrabbingHand = null;
                    }
                    else if (vsPlayer.IsVRMode() && m_firstGrabbingHand.otherHand.GetGrabStarting(Valve.VR.InteractionSystem.GrabTypes.Grip) ==
                             Valve.VR.InteractionSystem.GrabTypes.Grip)
                    {
                        StartScaleWithPointCloud();
                    } 
                    else if (m_firstGrabbingHand.GetBestGrabbingType(Valve.VR.InteractionSystem.GrabTypes.Grip) == Valve.VR.InteractionSystem.GrabTypes.Grip)
                    {
                        if(m_canRotate)
                            RotatePointCloud();
                    }
                    else
                    {
                        m_firstGrabbingHand = null;
                        m_isGrabbedOnce = false;
                    }
                }
                else
                {
                    m_isGrabbedOnce = false;
                }
            }
            else
            {
                if (vsPlayer.IsVRMode() && leftHand.GetBestGrabbingType(Valve.VR.InteractionSystem.GrabTypes.Grip)==Valve.VR.InteractionSystem.GrabTypes.Grip &&
                    rightHand.GetBestGrabbingType(Valve.VR.InteractionSystem.GrabTypes.Grip)==Valve.VR.InteractionSystem.GrabTypes.Grip)
                {
                    ScaleFromDistanceBetweenHands(leftHand.transform.position,rightHand.transform.position);
                    
                } 
                else if (vsPlayer.IsVRMode() && leftHand.GetGrabEnding(Valve.VR.InteractionSystem.GrabTypes.Grip)==Valve.VR.InteractionSystem.GrabTypes.Grip&&
                         rightHand.GetGrabEnding(Valve.VR.InteractionSystem.GrabTypes.Grip) == Valve.VR.InteractionSystem.GrabTypes.Grip)
                {
                    IsScaling = false;
                    m_isGrabbedOnce = false;
                    m_firstGrabbingHand = null;
                } 
                else if (leftHand.GetGrabEnding(Valve.VR.InteractionSystem.GrabTypes.Grip)==Valve.VR.InteractionSystem.GrabTypes.Grip)
                {
                    // Releasing one grip hands rotation to the hand still holding, and
                    // StartRotationWithPointCloud re-samples that hand so the first rotation step
                    // starts from where it is now.
                    IsScaling = false;
                    StartRotationWithPointCloud(rightHand);
                } 
                else if (rightHand.GetGrabEnding(Valve.VR.InteractionSystem.GrabTypes.Grip)==Valve.VR.InteractionSystem.GrabTypes.Grip)
                {
                    IsScaling = false;
                    StartRotationWithPointCloud(leftHand);
                }
                else
                {
                    IsScaling = false;
                    m_isGrabbedOnce = false;
                    m_firstGrabbingHand = null;
                }
            }
        }

        private void StartRotationWithPointCloud(Valve.VR.InteractionSystem.Hand hand)
        {
            if (!m_interactableTransform)
                return;
            m_isGrabbedOnce = true;
            m_firstGrabbingHand = hand;
            m_lastGrabbingPosition = m_interactableTransform.InverseTransformPoint(hand.transform.position);
        }

        /// <summary>
        /// Rotates the target about its own pivot to follow the hand: FromToRotation turns the last
        /// local-space hand direction into the current one, and the result is applied in local
        /// axes. A hand moving from local (1,0,0) to (0,1,0) turns the target 90 degrees about its
        /// local z axis.
        /// </summary>
        private void RotatePointCloud()
        {
            if (!m_interactableTransform)
                return;
            var handTransform = m_firstGrabbingHand.transform;
            var currentGrabbingPosition = m_interactableTransform.InverseTransformPoint(handTransform.position);
            var deltaRotate = Quaternion.FromToRotation(m_lastGrabbingPosition, currentGrabbingPosition);
            m_interactableTransform.localRotation *= deltaRotate;
            // The hand is re-sampled after rotating because the rotation moves it in local
            // coordinates; without this, the same turn would repeat next frame.
            m_lastGrabbingPosition = m_interactableTransform.InverseTransformPoint(handTransform.position);
        }

        private void StartScaleWithPointCloud()
        {
            IsScaling = true;
            var leftHandPos = vsPlayer.leftHand.transform.position;
            var rightHandPos = vsPlayer.rightHand.transform.position;
            m_lastDistanceBetweenHands = Vector3.Distance(leftHandPos,rightHandPos);
            SetScalingInfo(leftHandPos,rightHandPos);
        }

        private void DisplayScalingInfo(bool display)
        {
            if (!m_lineRenderer)
                return;
            m_lineRenderer.enabled = display;
            if (display)
            {
                if (m_scaleInfo)
                    Destroy(m_scaleInfo);
                m_scaleInfo = Instantiate(m_scaleInfoPrefab).GetComponent<TextMeshPro>();
                m_scaleInfo.gameObject.AddComponent<AlwaysFacePlayer>();
                m_lineRenderer.startWidth = m_lineRendererWidth;
                m_lineRenderer.endWidth = m_lineRendererWidth;
            }
            else
            {
                Destroy(m_scaleInfo.gameObject);
            }
        }

        /// <summary>
        /// Scales the target by the change in hand separation since the last step, keeping the
        /// point midway between the hands fixed in world space. Example with step 1: the baseline
        /// is 0.40 m and the hands are now 0.50 m apart, a delta of 0.10, so a scale of 2 becomes
        /// 2.2.
        /// </summary>
        public void ScaleFromDistanceBetweenHands(Vector3 leftHandPos, Vector3 rightHandPos)
        {
            if (!m_interactableTransform)
                return;
            var tr = m_interactableTransform;
            var grabbingPoint = (leftHandPos + rightHandPos) * 0.5f;
            var localPoint = tr.InverseTransformPoint(grabbingPoint);
            var distBetweenHands = Vector3.Distance(leftHandPos,rightHandPos);
            var deltaDist = distBetweenHands - m_lastDistanceBetweenHands;
            if (Mathf.Abs(deltaDist) < m_distanceThreshold)
            {
                SetScalingInfo(leftHandPos,rightHandPos);
                return;
            }
            // Growing multiplies while x is more than 0.001 below max x; within that margin the
            // whole vector is set to m_maxScale.
            if (deltaDist > 0)
            {
                if (m_maxScale.x - m_targetScale.x > 0.001f)
                {
                    m_targetScale *= 1 + m_scalingStepPerMeter * deltaDist;
                }
                else
                {
                    m_targetScale = m_maxScale;
                }
            }
            else
            {
                // Shrinking multiplies while x is above twice min x and snaps to m_minScale once x
                // is below min x; between those two values the scale is left unchanged.
                if (m_targetScale.x > 2 * m_minScale.x)
                {
                    m_targetScale *= 1 + m_scalingStepPerMeter * deltaDist;
                }
                else if (m_targetScale.x < m_minScale.x)
                {
                    m_targetScale = m_minScale;
                }
            }
            var finalScale = m_targetScale.x;
            // Values strictly between 0.9 and 1.1 stay in m_targetScale but are not written to the
            // transform, so the target keeps its size until the running value leaves that band.
            // For example, 1.0 grows to 1.05 with no visible change, then a further 0.06 m takes
            // it to about 1.11, which is applied.
            if (!(finalScale > 0.9f && finalScale < 1.1f))
            {
                if (!m_canRotate)
                    m_canRotate = true;
                tr.localScale = m_targetScale;
                var newGrabbingPoint = tr.TransformPoint(localPoint);
                var diff = newGrabbingPoint - grabbingPoint;
                tr.position -= diff;
            }
            m_lastDistanceBetweenHands = distBetweenHands;
            SetScalingInfo(leftHandPos,rightHandPos);
        }

        /// <summary>
        /// Stretches the line between the hands and places the label at their midpoint, pushed 0.1
        /// m along the normal of the plane through both hands and the head. If those three points
        /// are collinear, the cross product is zero and the offset vanishes.
        /// </summary>
        private void SetScalingInfo(Vector3 leftHandPos,Vector3 rightHandPos)
        {
            if (!m_interactableTransform)
                return;
            if (!m_lineRenderer)
            {
                Debug.LogError("EnvironmentController :: Couldn't set scaling info because no lineRenderer is referenced.");
                return;
            }
            m_lineRenderer.SetPositions(new Vector3[] {leftHandPos,rightHandPos});
            if (!m_scaleInfo) return;
            var v1 = leftHandPos - rightHandPos;
            var v2 = VSPlayer.Instance.hmdTransform.position - rightHandPos;
            var offset = Vector3.Cross(v1, v2).normalized * 0.1f;
            m_scaleInfo.transform.position = (leftHandPos + rightHandPos) * 0.5f + offset;
            // Shows the target's world x scale cut to its first four characters, not rounded:
            // 2.3456 shows as 2.34.
            var scaleText = m_interactableTransform.lossyScale.x.ToString();
            m_scaleInfo.text = scaleText.Substring(0, Mathf.Min(scaleText.Length, 4));
        }

        public void ChangeState(EnvironmentState targetedState, Transform targetTr=null, Vector3 displacement=new Vector3())
        {
            if (targetedState == State)
                return;
            var tr = transform;
            
            switch (State)
            {
                // Entering Miniature: the object becomes a child of targetTr at its origin with
                // unit scale, so it follows the target, and m_targetScale is seeded from the
                // target so scaling continues from its present size. With a null targetTr the
                // object goes to the world origin and rotation and scaling do nothing.
                case EnvironmentState.Standard:
                    tr.SetParent(targetTr);
                    tr.localPosition=Vector3.zero;
                    tr.localRotation=Quaternion.identity;
                    tr.localScale=Vector3.one;
                    m_canRotate=true;
                    m_interactableTransform = targetTr;
                    if (targetTr)
                        m_targetScale = targetTr.localScale;
                    State=EnvironmentState.Miniature;
                    break;
                // Leaving Miniature restores the parent, world pose and local scale captured in
                // Start; the target keeps whatever rotation and scale it was given.
                case EnvironmentState.Miniature:
                    tr.SetParent(m_initialParent);
                    tr.SetPositionAndRotation(m_initialPosition,m_initialRotation);
                    tr.localScale = m_initialScale;
                    m_canRotate=false;
                    State=EnvironmentState.Standard;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            
        }

        #endregion
    }
}
