/*
 * Lets the user move a miniature gizmo by one of its handles, moving it with hand or mouse motion
 * while held and undoing that motion on release. On grab, AttachToHand measures the Thales factor,
 * which is the ratio of the real object's camera depth to the miniature's. It hands that factor to
 * the object controller, also passes the cursor reference point in desktop mode, and narrows the
 * visible ghost handles to the grabbed one. Each frame while held, ReplicateGizmoMovement turns
 * the hand delta into translation along the followed axes or rotation around the followed tori,
 * snapped to the user's steps scaled by that factor, and the distance label shows the ghost line
 * scaled back up. DetachFromHand restores the starting pose and resets the shared factor; while
 * nothing is held, Update keeps re-anchoring the miniature to its tooltip.
 */
using System.Globalization;
using Nova.TMP;
using Script.AbstractClasses;
using Script.General.Managers;
using Script.Interaction.UI;
using UnityEngine;
using Valve.VR.InteractionSystem;
using TMPro;

namespace Script.Tools.InfobulleNova
{
    public class GizmoMiniatureVariantController : GizmoController
    {
        #region Serializable
        
        /// <summary>
        /// InitializeMode shows the ghost group that matches the current mode and hides every other
        /// group, and AttachToHand then hides the ghosts that do not belong to the grabbed handle.
        /// </summary>
        [SerializeField] protected GameObject m_xAxeGhost;
        [SerializeField] protected GameObject m_yAxeGhost;
        [SerializeField] private GameObject m_zAxeGhost;
        [SerializeField] protected GameObject m_xyTorusGhost;
        [SerializeField] private GameObject m_yzTorusGhost;
        [SerializeField] private GameObject m_xzTorusGhost;
        [SerializeField] protected GameObject m_xyPlaneGhost;
        [SerializeField] protected GameObject m_xzPlaneGhost;
        [SerializeField] protected GameObject m_yzPlaneGhost;
        [SerializeField] private GameObject m_sphereGhost;
        [SerializeField] private GameObject m_xRescaleGhost;
        [SerializeField] private GameObject m_yRescaleGhost;
        [SerializeField] private GameObject m_zRescaleGhost;
        [SerializeField] private GameObject m_uniformeRescaleGhost;
        /// <summary>
        /// Ghost whose line length, multiplied by the Thales factor, feeds the distance label, and
        /// which supplies the starting pose the miniature returns to.
        /// </summary>
        [SerializeField] private GizmoGhost m_gizmoGhost;
        /// <summary>
        /// Label that is shown and hidden together with the ghost; its text is refreshed only while
        /// the ghost is active.
        /// </summary>
        [SerializeField] private GameObject m_labelDistanceGO;
        [SerializeField] private TextMeshProTextBlock m_labelDistanceText;
        
        #endregion
        
        #region Variables

        /// <summary>
        /// Scale captured in Start and restored on every detach.
        /// </summary>
        private Vector3 m_startingLocalScale;
        /// <summary>
        /// Depth ratio of the real object to the miniature; an object 8 m deep and a miniature 2 m
        /// deep give 4. It is recomputed on every grab so it matches the camera position at that
        /// moment.
        /// </summary>
        private float m_calculatedThalesTranslateFactor;
        /// <summary>
        /// Reference point that deltas are measured from: the hand position in VR, or the cursor
        /// projected into world space in desktop mode. It only moves when a movement or a step is
        /// applied, so motion below the threshold accumulates over several frames.
        /// </summary>
        private Vector3 m_gizmoMiniatureLastHandPosition;
        /// <summary>
        /// Camera depth of the miniature at grab time; the cursor is projected at this fixed depth
        /// for the whole drag, so every cursor point lies on one plane.
        /// </summary>
        private float m_gizmoMiniatureInitialDesktopZForScale;
        /// <summary>
        /// Non-null only between AttachToHand and DetachFromHand; Update uses it to choose between
        /// replicating movement and re-anchoring to the tooltip.
        /// </summary>
        private Hand m_attachedHand;
        
        #endregion
        
        #region UnityMethod

        protected override void Start()
        {
            base.Start();
            // Kept so ReturnToStartingPositionRotationScale can restore it after each drag.
            m_startingLocalScale = transform.localScale;
            m_calculatedThalesTranslateFactor = GizmoUtils.CalculateThalesFactor(m_objectController, gameObject);
        }

        protected override void Update()
        {
            base.Update();
            GizmoFollowsHand();
            // When nothing is held the miniature is snapped back to its tooltip anchor every
            // frame, which also keeps it following the tooltip as the tooltip moves.
            if (!m_attachedHand)
            {
                RecreateStartingPosition(m_anchoredTooltip);
            }
        }
        
        #endregion

        #region GizmoScale

        protected override void UpdateScaleGizmo()
        {
            // Without a user manager there are no step settings to read, so visibility is left as
            // it was.
            if (!m_userManager)
            {
                return;
            }
            // Free-plane and free-sphere handles appear only without snapping, so the plane and
            // sphere ghosts are toggled along with them.
            var isEditingWithoutSnapping =  m_mode == Mode.Translation && m_userManager.m_translationStep == 0;
            m_xyPlane.gameObject.SetActive(isEditingWithoutSnapping);
            m_xzPlane.gameObject.SetActive(isEditingWithoutSnapping);
            m_yzPlane.gameObject.SetActive(isEditingWithoutSnapping);
            m_xyPlaneGhost.SetActive(isEditingWithoutSnapping);
            m_xzPlaneGhost.SetActive(isEditingWithoutSnapping);
            m_yzPlaneGhost.SetActive(isEditingWithoutSnapping);
            // The sphere reads the rotation step instead and can only appear in rotation mode.
            m_sphere.gameObject.SetActive(m_mode == Mode.Rotation && m_userManager.m_rotationStep == 0);
            m_sphereGhost.SetActive(m_mode == Mode.Rotation && m_userManager.m_rotationStep == 0);
        }
        
        #endregion

        #region GizmoFollowHand

        private void GizmoFollowsHand()
        {
            // The whole replication runs only while the object controller reports that a drag is
            // under way and the miniature itself is held.
            if (!m_objectController.IsFollowingHand || !m_attachedHand)
            {
                return;
            }
            ReplicateGizmoMovement();
            TryShowDistanceText();
        }

        private void TryShowDistanceText()
        {
            if (m_gizmoGhost.gameObject.activeSelf)
            {
                // Ghost line length is in miniature units, and multiplying it by the Thales factor
                // gives the real distance. A line of 0.05 with a factor of 4 shows "0.200m":
                // always three decimals, with a dot separator because of the invariant culture.
                var distance = m_objectController.ThalesTranslationFactor * m_gizmoGhost.GetLineRendererLength();
                m_labelDistanceText.text = distance.ToString("F3", CultureInfo.InvariantCulture) + "m";
            }
        }
        
        #endregion

        #region GizmoAppearance

        protected override void InitializeMode()
        {
            base.InitializeMode();
            // Ghost rotation depends on the mode, so it is refreshed before the ghost groups are
            // switched.
            AdjustGizmoGhostToRescaleAndGlobalOrLocal();
            switch (m_mode)
            {
                        // Each branch sets all fourteen ghost objects, so no ghost from the
                        // previous mode stays visible.
                        case Mode.None:
                            m_xAxeGhost.SetActive(false);
                            m_yAxeGhost.SetActive(false);
                            m_zAxeGhost.SetActive(false);
                            m_xyPlaneGhost.SetActive(false);
                            m_xzPlaneGhost.SetActive(false);
                            m_yzPlaneGhost.SetActive(false);
                            m_xyTorusGhost.SetActive(false);
                            m_xzTorusGhost.SetActive(false);
                            m_yzTorusGhost.SetActive(false);
                            m_sphereGhost.SetActive(false);
                            m_xRescaleGhost.SetActive(false);
                            m_yRescaleGhost.SetActive(false);
                            m_zRescaleGhost.SetActive(false);
                            m_uniformeRescaleGhost.SetActive(false);
                            break;
                        case Mode.Translation:
                            m_xAxeGhost.SetActive(true);
                            m_yAxeGhost.SetActive(true);
                            m_zAxeGhost.SetActive(true);
                            m_xyPlaneGhost.SetActive(true);
                            m_xzPlaneGhost.SetActive(true);
                            m_yzPlaneGhost.SetActive(true);
                            m_xyTorusGhost.SetActive(false);
                            m_xzTorusGhost.SetActive(false);
                            m_yzTorusGhost.SetActive(false);
                            m_sphereGhost.SetActive(false);
                            m_xRescaleGhost.SetActive(false);
                            m_yRescaleGhost.SetActive(false);
                            m_zRescaleGhost.SetActive(false);
                            m_uniformeRescaleGhost.SetActive(false);
                            break;            
                        case Mode.Rotation:
                            m_xyTorusGhost.SetActive(true);
                            m_xzTorusGhost.SetActive(true);
                            m_yzTorusGhost.SetActive(true);
                            m_sphereGhost.SetActive(true);
                            m_xAxeGhost.SetActive(false);
                            m_yAxeGhost.SetActive(false);
                            m_zAxeGhost.SetActive(false);
                            m_xyPlaneGhost.SetActive(false);
                            m_xzPlaneGhost.SetActive(false);
                            m_yzPlaneGhost.SetActive(false);
                            m_xRescaleGhost.SetActive(false);
                            m_yRescaleGhost.SetActive(false);
                            m_zRescaleGhost.SetActive(false);
                            m_uniformeRescaleGhost.SetActive(false);
                            break;            
                        case Mode.Rescale:
                            m_xRescaleGhost.SetActive(true);
                            m_yRescaleGhost.SetActive(true);
                            m_zRescaleGhost.SetActive(true);
                            m_uniformeRescaleGhost.SetActive(true);
                            m_xAxeGhost.SetActive(false);
                            m_yAxeGhost.SetActive(false);
                            m_zAxeGhost.SetActive(false);
                            m_xyPlaneGhost.SetActive(false);
                            m_xzPlaneGhost.SetActive(false);
                            m_yzPlaneGhost.SetActive(false);
                            m_xyTorusGhost.SetActive(false);
                            m_xzTorusGhost.SetActive(false);
                            m_yzTorusGhost.SetActive(false);
                            m_sphereGhost.SetActive(false);
                            break;
                        default:
                            // An unlisted mode throws.
                            throw new System.ArgumentOutOfRangeException(nameof(m_mode), m_mode, null);
            }
        }
        
        #endregion

        #region GizmoMethodAttachDetach


        public override void AttachToHand(Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false)
        {
            GizmoPart.AxisType axisType = gizmoPart.GetAxisType();
            
            // Measured again at each grab from the current camera depths, then shared with the
            // object controller for the whole drag.
            m_calculatedThalesTranslateFactor = GizmoUtils.CalculateThalesFactor(m_objectController, gameObject);

            m_objectController.ThalesTranslationFactor = m_calculatedThalesTranslateFactor;

            // Marks the controller as driven by the miniature until DetachFromHand clears the
            // flag.
            m_objectController.IsGizmoMiniature = true;
            
            m_attachedHand = mAttachedHand;
            base.AttachToHand(mAttachedHand, gizmoPart, true);
            // The grab reference point comes from the hand in VR and from the cursor otherwise.
            if (VSPlayer.Instance.IsVRMode() == true)
            {
                m_gizmoMiniatureLastHandPosition = mAttachedHand.transform.position;
            }
            else 
            {
                // This depth, used as the z of ScreenToWorldPoint, places the cursor point at the
                // miniature's depth. For a miniature 2 m in front of the camera, the cursor is
                // projected onto the plane 2 m away.
                m_gizmoMiniatureInitialDesktopZForScale = GizmoUtils.GetProjectedZDistanceFromCameraToObject(transform);
                var savedInitialCursorPosition = InputManager.Instance.MousePosition;
                savedInitialCursorPosition.z = m_gizmoMiniatureInitialDesktopZForScale;
                m_gizmoMiniatureLastHandPosition = VSPlayer.Instance.GetCurrentDesktopCamera().ScreenToWorldPoint(savedInitialCursorPosition);
                
                //renvoi au controller
                m_objectController.InitialDesktopZ = m_gizmoMiniatureInitialDesktopZForScale;
                m_objectController.LastHandPosition = m_gizmoMiniatureLastHandPosition;
            }
            // Each case hides the ghosts that do not belong to the grabbed handle, and only the
            // translation cases also show the gizmo ghost with its distance label.
            switch (axisType)
            {
                case GizmoPart.AxisType.XTranslation:    
                {
                    ShowGizmoGhost();
                    m_yAxeGhost.SetActive(false);
                    m_zAxeGhost.SetActive(false);
                    m_xyPlaneGhost.SetActive(false);
                    m_xzPlaneGhost.SetActive(false);
                    m_yzPlaneGhost.SetActive(false);
                    break;
                }
                case GizmoPart.AxisType.YTranslation:
                {
                    ShowGizmoGhost();
                    m_xAxeGhost.SetActive(false);
                    m_zAxeGhost.SetActive(false);
                    m_xyPlaneGhost.SetActive(false);
                    m_xzPlaneGhost.SetActive(false);
                    m_yzPlaneGhost.SetActive(false);
                    break;
                }
                case GizmoPart.AxisType.ZTranslation:
                {
                    ShowGizmoGhost();
                    m_xAxeGhost.SetActive(false);
                    m_yAxeGhost.SetActive(false);
                    m_xyPlaneGhost.SetActive(false);
                    m_xzPlaneGhost.SetActive(false);
                    m_yzPlaneGhost.SetActive(false);
                    break;
                }
                // Plane handles keep only their own plane ghost and hide all three axis ghosts.
                case GizmoPart.AxisType.XZTranslation:
                {
                    ShowGizmoGhost();
                    m_xAxeGhost.SetActive(false);
                    m_yAxeGhost.SetActive(false);
                    m_zAxeGhost.SetActive(false);
                    m_xyPlaneGhost.SetActive(false);
                    m_yzPlaneGhost.SetActive(false);
                    break;
	            }
                case GizmoPart.AxisType.XYTranslation:
                {
                    ShowGizmoGhost();
                    m_xAxeGhost.SetActive(false);
                    m_yAxeGhost.SetActive(false);
                    m_zAxeGhost.SetActive(false);
                    m_xzPlaneGhost.SetActive(false);
                    m_yzPlaneGhost.SetActive(false);
                    break;	
                }	
                case GizmoPart.AxisType.YZTranslation:
                {
                    ShowGizmoGhost();
                    m_xAxeGhost.SetActive(false);
                    m_yAxeGhost.SetActive(false);
                    m_zAxeGhost.SetActive(false);
                    m_xyPlaneGhost.SetActive(false);
                    m_xzPlaneGhost.SetActive(false);
                    break;	
                }   
                // Rotation handles keep a single torus, the one lying in the plane the rotation
                // sweeps (YZ for XRotation), and hide the other two and the sphere. The sphere
                // handle hides all three tori.
                case GizmoPart.AxisType.XRotation:
                {
                    m_xyTorusGhost.SetActive(false);
                    m_xzTorusGhost.SetActive(false);
                    m_sphereGhost.SetActive(false);
                    break;    
                }    
                case GizmoPart.AxisType.YRotation:
                {
                    m_xyTorusGhost.SetActive(false);
                    m_yzTorusGhost.SetActive(false);
                    m_sphereGhost.SetActive(false);
                    break;    
                }    
                case GizmoPart.AxisType.ZRotation:
                {
                    m_yzTorusGhost.SetActive(false);
                    m_xzTorusGhost.SetActive(false);
                    m_sphereGhost.SetActive(false);
                    break;    
                }    
                case GizmoPart.AxisType.Sphere:
                {
                    m_xyTorusGhost.SetActive(false);
                    m_xzTorusGhost.SetActive(false);
                    m_yzTorusGhost.SetActive(false);
                    break;    
                }
                // Each Bis handle shares its axis's case, so both handles of an axis leave the
                // same rescale ghost visible.
                case GizmoPart.AxisType.RescaleX:
                case GizmoPart.AxisType.RescaleXBis:
                {
                    m_yRescaleGhost.SetActive(false);
                    m_zRescaleGhost.SetActive(false);
                    m_uniformeRescaleGhost.SetActive(false);
                    break;    
                }    
                case GizmoPart.AxisType.RescaleY:
                case GizmoPart.AxisType.RescaleYBis:
                {
                    m_xRescaleGhost.SetActive(false);
                    m_zRescaleGhost.SetActive(false);
                    m_uniformeRescaleGhost.SetActive(false);
                    break;    
                }    
                case GizmoPart.AxisType.RescaleZ:
                case GizmoPart.AxisType.RescaleZBis:
                {
                    m_xRescaleGhost.SetActive(false);
                    m_yRescaleGhost.SetActive(false);
                    m_uniformeRescaleGhost.SetActive(false);
                    break;    
                }    
                case GizmoPart.AxisType.UniformeScaling:
                {
                    m_xRescaleGhost.SetActive(false);
                    m_yRescaleGhost.SetActive(false);
                    m_zRescaleGhost.SetActive(false);
                    break;    
                }
                default:
                    // Any other axis type has no case here, so grabbing one of them throws.
                    throw new System.ArgumentOutOfRangeException(nameof(axisType), axisType, null);
            }
        }

        private void ReplicateGizmoMovement()
        {
            // Mouse position is read in both modes but used only in desktop mode.
            var savedInitialCursorPosition = InputManager.Instance.MousePosition;
            var currentHandPoint = Vector3.zero;
            if (VSPlayer.Instance.IsVRMode())
            {
                // Assumes a hand is attached. That holds here because this runs only while the
                // miniature is held.
                currentHandPoint = m_attachedHand.transform.position;
            }
            else
            {
                // Reusing the grab-time depth keeps successive cursor points on one plane, so
                // their difference is the on-screen motion at the miniature's depth.
                savedInitialCursorPosition.z = m_gizmoMiniatureInitialDesktopZForScale;
                currentHandPoint = VSPlayer.Instance.GetCurrentDesktopCamera().ScreenToWorldPoint(savedInitialCursorPosition);
            }
            Vector3 lastHandPoint = m_gizmoMiniatureLastHandPosition;
            // The delta is measured from the last point where a movement was applied, not from the
            // previous frame.
            Vector3 deltaHandMovement = currentHandPoint - lastHandPoint;
            Vector3 projectedDeltaHandMovement = Vector3.zero;
            Vector3 objectPosition = transform.position;
            // Both vectors point from the object to a hand point; their angle around a torus axis
            // is how far the hand has swept around the miniature.
            Vector3 vectorLastHandPositionToObject = lastHandPoint - objectPosition;
            Vector3 vectorCurrentHandPositionToObject = currentHandPoint - objectPosition;
        
            // Itérer sur chaque axe x, y, z pour vérifier si on suit l'axe ou le torus correspondant.
            // Si sur axe, il faut projeter le Vector entre la dernière postion connue de la main donc en cours avec la nouvelle position
            // Si sur torus, il faut avoir l'orientation suivant chaque axe de ces deux vecteurs.
            Vector3 objectTorusOrientationEuler = Vector3.zero;
            Vector3 projectedMovement;
            // Each followed axis adds the delta's component along that local axis. One axis gives
            // a straight-line move, and two give the delta projected onto their plane, since the
            // transform's axes are orthogonal.
            if (m_objectController.FollowYAxis)
            {
                projectedMovement = Vector3.Project(deltaHandMovement, transform.up);
                projectedDeltaHandMovement += projectedMovement;
            }
            if (m_objectController.FollowXAxis)
            {
                projectedMovement = Vector3.Project(deltaHandMovement, transform.right);
                projectedDeltaHandMovement += projectedMovement;
            }
            if (m_objectController.FollowZAxis)
            {
                projectedMovement = Vector3.Project(deltaHandMovement, transform.forward);
                projectedDeltaHandMovement += projectedMovement;
            }
            // Signed angle around the local axis, stored in the matching Euler component; a hand
            // that swings 30 degrees around the up axis gives (0, 30, 0).
            if (m_objectController.FollowYTorus)
            {
                Vector3 axis = transform.up;
                float angle = Vector3.SignedAngle(vectorLastHandPositionToObject, vectorCurrentHandPositionToObject, axis);
                objectTorusOrientationEuler += angle * Vector3.up;
            }
            if (m_objectController.FollowXTorus)
            {
                Vector3 axis = transform.right;
                float angle = Vector3.SignedAngle(vectorLastHandPositionToObject, vectorCurrentHandPositionToObject, axis);
                objectTorusOrientationEuler += angle * Vector3.right;
            }
            if (m_objectController.FollowZTorus)
            {
                Vector3 axis = transform.forward;
                float angle = Vector3.SignedAngle(vectorLastHandPositionToObject, vectorCurrentHandPositionToObject, axis);
                objectTorusOrientationEuler += angle * Vector3.forward;
            }
            UserManager userManager = GlobalManager.Instance.UserManager;
            var translationStep = userManager.m_translationStep;
            // The threshold is just over half a step, converted into miniature units by dividing
            // by the Thales factor. With a step of 2 and a factor of 4 it is (1 + 0.1) / 4 =
            // 0.275; with a step of 0 it is 0, so any non-zero movement passes.
            if (projectedDeltaHandMovement.magnitude > ((translationStep / 2) + translationStep * 0.05f) / m_objectController.ThalesTranslationFactor)
            {
                if (translationStep == 0)
                {
                    // Free mode moves the miniature by the whole projected delta and restarts
                    // measuring from the current hand point.
                    transform.position += projectedDeltaHandMovement;
                    m_gizmoMiniatureLastHandPosition = currentHandPoint;;
                }
                else
                {
                    // Snapped mode moves exactly one step along the delta's direction, scaled down
                    // by the factor: with a step of 2 and a factor of 4 that is 0.5 in miniature
                    // space. The reference point then jumps to the hand, so any motion beyond one
                    // step is dropped.
                    transform.position += projectedDeltaHandMovement.normalized * translationStep / m_objectController.ThalesTranslationFactor;
                    m_gizmoMiniatureLastHandPosition = currentHandPoint;;
                }
            }
        
            var rotationStep = userManager.m_rotationStep;
            // Quaternion.Angle against identity gives the total rotation the Euler vector
            // describes. The threshold is just over half a rotation step, so a step of 10 needs
            // more than 5.5 degrees, and a step of 0 needs any rotation at all.
            if (Quaternion.Angle(Quaternion.identity, Quaternion.Euler(objectTorusOrientationEuler)) > (rotationStep / 2) + rotationStep * 0.05f)
            {
                if (rotationStep == 0)
                {
                    // Local applies the angles around the miniature's own axes, Global around the
                    // world axes.
                    if (m_GlobalOrLocal == GlobalOrLocal.Local)
                    {
                        transform.Rotate(objectTorusOrientationEuler, Space.Self);
                    }
                    else
                    {
                        transform.Rotate(objectTorusOrientationEuler, Space.World);
                    }

                    m_gizmoMiniatureLastHandPosition = currentHandPoint;
                }
                else
                {
                    // Normalizing keeps the sign and, for a single followed torus, turns the angle
                    // into exactly one step: -25 around X becomes -10 for a step of 10.
                    Vector3 rotationVector = objectTorusOrientationEuler.normalized * rotationStep;
                    if (m_GlobalOrLocal == GlobalOrLocal.Local)
                    {
                        transform.Rotate(rotationVector, Space.Self);
                    }
                    else
                    {
                        transform.Rotate(rotationVector, Space.World);
                    }
                    
                    // Instead of jumping to the hand, the reference point is turned around the
                    // object by one step toward the current hand point, around an axis
                    // perpendicular to both hand vectors. A 25-degree sweep with a step of 10
                    // rotates 10 degrees and leaves 15 pending. The next frame rotates 10 more,
                    // and the remaining 5 stays below the 5.5 threshold.
                    Vector3 objectPos = transform.position;
                    Vector3 crossTandCur = Vector3.Cross(m_gizmoMiniatureLastHandPosition - objectPos, currentHandPoint - objectPos);
                    m_gizmoMiniatureLastHandPosition = objectPos + Quaternion.AngleAxis(rotationStep, crossTandCur) * (m_gizmoMiniatureLastHandPosition - objectPos);
                }
            }
        }

        public override void DetachFromHand(Hand mAttachedHand)
        {
            // The base detach runs first; then the miniature is put back and the shared state set
            // at grab time is undone.
            base.DetachFromHand(mAttachedHand);
            ReturnToStartingPositionRotationScale();
            HideGizmoGhost();
            // 1 is the neutral value for the factor, since multiplying or dividing by it leaves
            // distances unchanged.
            m_objectController.ThalesTranslationFactor = 1;
            m_objectController.IsGizmoMiniature = false; 
            // Clearing the hand switches Update back to re-anchoring the miniature on the tooltip.
            m_attachedHand = null;
        }
        
        #endregion
        
        protected override void InitializeGlobalOrLocal()
        {
            base.InitializeGlobalOrLocal();
            // Ghost rotation depends on the global or local choice, so it is refreshed whenever
            // that choice is initialized.
            AdjustGizmoGhostToRescaleAndGlobalOrLocal();
        }

        private void AdjustGizmoGhostToRescaleAndGlobalOrLocal()
        {
            // In rescale mode or in local space the ghost takes the real object's rotation; in
            // global translation or rotation it stays aligned with the world axes.
            if (m_mode is Mode.Rescale || m_GlobalOrLocal is GlobalOrLocal.Local)
            {
                m_gizmoGhost.ObjectRot = m_objectController.transform.rotation;
            }
            else
            {
                m_gizmoGhost.ObjectRot = Quaternion.identity;
            }
        }
        
        #region GizmoPrecisionVariation
        public void HideGizmoGhost()
        {
            m_gizmoGhost.gameObject.SetActive(false);
            m_labelDistanceGO.SetActive(false);
        }

        public void ShowGizmoGhost()
        {
            m_gizmoGhost.gameObject.SetActive(true);
            // Rotation is refreshed on every show, so it matches the object's current orientation
            // and the current mode.
            AdjustGizmoGhostToRescaleAndGlobalOrLocal();
            m_labelDistanceGO.SetActive(true);
        }
        #endregion
        
        #region ObjectPositionMethod
        public void ReturnToStartingPositionRotationScale()
        {
            Transform transform1 = transform;
            // Position and rotation come from the ghost's recorded start and the scale from Start;
            // together they undo what the drag did to the miniature.
            transform1.SetPositionAndRotation(m_gizmoGhost.GetStartingGlobalPosition(), m_gizmoGhost.GetStartingGlobalRotation());
            transform1.localScale = m_startingLocalScale;
        }

        public override void RecreateStartingPosition(ToolTipModel3D anchoredTooltip)
        {
            base.RecreateStartingPosition(anchoredTooltip);
            // The ghost first recomputes its start from the tooltip, so the miniature is then
            // placed on the updated anchor.
            m_gizmoGhost.SetStartingLocalPosition(anchoredTooltip);
            transform.position = m_gizmoGhost.GetStartingGlobalPosition();
        }
        #endregion
    }
}
