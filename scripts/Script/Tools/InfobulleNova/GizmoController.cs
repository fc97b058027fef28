/*
 * Drives a transform gizmo whose fourteen handle parts (three axes, three planes, three tori, a
 * sphere, three axis rescale handles and a uniform one) are shown or hidden by the current mode,
 * and whose rotation follows either the world axes or the manipulated object. Grabs on a part are
 * forwarded to the object controller, and the other handles of that mode are hidden until release,
 * when InitializeMode restores the full set. An optional miniature gizmo of the same class repeats
 * every change made through ForceModeTo and ChangeGlobalOrLocalTo, is re-anchored to the object's
 * 3D tooltip, and is hidden while the main gizmo is held.
 */
using Script.AbstractClasses;
using Script.General.Managers;
using Script.Interaction.UI;
using UnityEngine;
using Valve.VR.InteractionSystem;

namespace Script.Tools.InfobulleNova
{
    public class GizmoController : GalmeNoGizmoController
    {
        /// <summary>
        /// Target whose rotation the gizmo takes in Local and Rescale modes and to which grabs and
        /// releases are forwarded; Start, the mode setup and the miniature placement all
        /// dereference it, so it must be assigned, in the inspector or by
        /// InitializeGizmoController, before they run.
        /// </summary>
        [SerializeField] protected ObjectController m_objectController;

        /// <summary>
        /// Handle parts grouped by mode: axes and planes for Translation, tori and sphere for
        /// Rotation, the three axis handles and the uniform one for Rescale; InitializeMode and
        /// AttachToHand toggle their GameObjects, so each one must be assigned.
        /// </summary>
        [SerializeField] protected GizmoPart m_xAxe;
        [SerializeField] protected GizmoPart m_yAxe;
        [SerializeField] protected GizmoPart m_zAxe;
        [SerializeField] protected GizmoPart m_xyTorus;
        [SerializeField] protected GizmoPart m_yzTorus;
        [SerializeField] protected GizmoPart m_xzTorus;
        [SerializeField] protected GizmoPart m_xyPlane;
        [SerializeField] protected GizmoPart m_xzPlane;
        [SerializeField] protected GizmoPart m_yzPlane;
        [SerializeField] protected GizmoPart m_sphere;
        [SerializeField] protected GizmoPart m_xRescale;
        [SerializeField] protected GizmoPart m_yRescale;
        [SerializeField] protected GizmoPart m_zRescale;
        [SerializeField] protected GizmoPart m_uniformeRescale;
        /// <summary>
        /// Read only by InitializeGlobalOrLocal, and ignored there while the mode is Rescale.
        /// </summary>
        [SerializeField] protected GlobalOrLocal m_GlobalOrLocal;
        [SerializeField] private Material m_transparentMaterial;
        public Material TransparentMaterial => m_transparentMaterial;

        /// <summary>
        /// Cached from the global manager in InitializeMode, so it stays null until that has run;
        /// UpdateScaleGizmo checks it before reading the step values.
        /// </summary>
        protected UserManager m_userManager;

        /// <summary>
        /// Optional second gizmo of the same class; every use is null-checked, and forwarding in
        /// ForceModeTo and ChangeGlobalOrLocalTo stops at a gizmo whose own miniature field is
        /// null.
        /// </summary>
        [SerializeField] protected GizmoController m_myGizmoMiniature;
        /// <summary>
        /// Set by RecreateStartingPosition, which an owning gizmo calls on its miniature with the
        /// object's tooltip.
        /// </summary>
        protected ToolTipModel3D m_anchoredTooltip;

        /// <summary>
        /// Mode setup runs first because it caches the user manager and shows the parts for
        /// whatever mode was set before Start.
        /// </summary>
        protected virtual void Start()
        {
            InitializeMode();
            TryPlaceGizmoMiniatureInFrontOfPlayer();
        }

        protected virtual void Update()
        {
        }

        protected virtual void UpdateScaleGizmo()
        {
            float distance = Vector3.Distance(VSPlayer.Instance.AvatarTransform.position, transform.position);
            float minDistance = 2.0f;
            float maxDistance = 50.0f;

            // Mathf.Lerp clamps t to 0..1, so at 2 m or closer the scale is 1 and at 50 m or
            // farther it is 9; at 26 m, t = 24 / 48 = 0.5 and the scale is 5.
            float t = (distance - minDistance) / (maxDistance - minDistance);
            float scale = Mathf.Lerp(1.0f, 9.0f, t);
            transform.localScale = new Vector3(scale, scale, scale);


            // The scale is applied even without a user manager; only the part visibility below
            // needs it.
            if (!m_userManager)
            {
                return;
            }

            // Planes show only in Translation mode while the translation step is 0, and the sphere
            // only in Rotation mode while the rotation step is 0; in every other case they are
            // hidden, overriding what InitializeMode set.
            bool showPlanes = m_mode == Mode.Translation && m_userManager.m_translationStep == 0;
            m_xyPlane.gameObject.SetActive(showPlanes);
            m_xzPlane.gameObject.SetActive(showPlanes);
            m_yzPlane.gameObject.SetActive(showPlanes);
            m_sphere.gameObject.SetActive(m_mode == Mode.Rotation && m_userManager.m_rotationStep == 0);
        }

        protected virtual void InitializeMode()
        {
            // Refetched on every mode change, so UpdateScaleGizmo can read the step values once
            // this has run.
            m_userManager = GlobalManager.Instance.UserManager;
            // Each case sets all fourteen parts explicitly, so the result does not depend on what
            // a previous mode or a grab left visible; a mode value outside these four cases
            // changes nothing.
            switch (m_mode)
            {
                case Mode.None:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    m_sphere.gameObject.SetActive(false);
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;
                case Mode.Translation:
                    m_xAxe.gameObject.SetActive(true);
                    m_yAxe.gameObject.SetActive(true);
                    m_zAxe.gameObject.SetActive(true);
                    m_xyPlane.gameObject.SetActive(true);
                    m_xzPlane.gameObject.SetActive(true);
                    m_yzPlane.gameObject.SetActive(true);
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    m_sphere.gameObject.SetActive(false);
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;
                case Mode.Rotation:
                    m_xyTorus.gameObject.SetActive(true);
                    m_xzTorus.gameObject.SetActive(true);
                    m_yzTorus.gameObject.SetActive(true);
                    m_sphere.gameObject.SetActive(true);


                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;
                case Mode.Rescale:
                    m_xRescale.gameObject.SetActive(true);
                    m_yRescale.gameObject.SetActive(true);
                    m_zRescale.gameObject.SetActive(true);
                    m_uniformeRescale.gameObject.SetActive(true);

                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    m_sphere.gameObject.SetActive(false);
                    // Rescale handles always take the object's rotation whatever the global/local
                    // setting, matching InitializeGlobalOrLocal.
                    transform.rotation = m_objectController.transform.rotation;
                    break;
            }
        }

        /// <summary>
        /// Re-anchors the miniature by handing it the object's 3D tooltip; in this class
        /// RecreateStartingPosition only stores it.
        /// </summary>
        protected void TryPlaceGizmoMiniatureInFrontOfPlayer()
        {
            if (m_myGizmoMiniature != null)
            {
                m_myGizmoMiniature.RecreateStartingPosition(m_objectController.ReferencedTooltip3d);
            }
        }

        /// <summary>
        /// Replaces the target and the miniature without reapplying mode or orientation, so the
        /// gizmo keeps its current rotation until ForceModeTo or ChangeGlobalOrLocalTo runs.
        /// </summary>
        public override void InitializeGizmoController(ObjectController cubeController,
            GizmoController myGizmoMiniature)
        {
            m_objectController = cubeController;
            m_myGizmoMiniature = myGizmoMiniature;
        }

        /// <summary>
        /// Handles a grab on one part: the miniature is hidden unless the grab came from the
        /// miniature, the grab is forwarded to the object controller, and the other handles of the
        /// grabbed part's mode are hidden so only the grabbed one stays visible until
        /// DetachFromHand restores them.
        /// </summary>
        public override void AttachToHand(Hand mAttachedHand, GizmoPart gizmoPart, bool isGizmoMiniature = false)
        {
            GizmoPart.AxisType axisType = gizmoPart.GetAxisType();

            // Passing true keeps the miniature active, so grabbing one of the miniature's own
            // parts does not hide it.
            TryActivateDesactivateGizmoMinituare(isGizmoMiniature);
            m_objectController.AttachToHand(mAttachedHand, gizmoPart);

            // Only parts of the grabbed part's own mode are touched here; parts of other modes
            // were already hidden by InitializeMode.
            switch (axisType)
            {
                case GizmoPart.AxisType.XTranslation:
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.YTranslation:
                    m_xAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.ZTranslation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.XZTranslation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.XYTranslation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    m_yzPlane.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.YZTranslation:
                    m_xAxe.gameObject.SetActive(false);
                    m_yAxe.gameObject.SetActive(false);
                    m_zAxe.gameObject.SetActive(false);
                    m_xyPlane.gameObject.SetActive(false);
                    m_xzPlane.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.XRotation:
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_sphere.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.YRotation:
                    m_xyTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    m_sphere.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.ZRotation:
                    m_yzTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_sphere.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.Sphere:
                    m_xyTorus.gameObject.SetActive(false);
                    m_xzTorus.gameObject.SetActive(false);
                    m_yzTorus.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.RescaleX:
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.RescaleY:
                    m_xRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;
                case GizmoPart.AxisType.RescaleZ:
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_uniformeRescale.gameObject.SetActive(false);
                    break;
                // These types hide nothing, so every rescale handle stays visible while one of
                // them is held.
                case GizmoPart.AxisType.RescaleXBis:
                case GizmoPart.AxisType.RescaleYBis:
                case GizmoPart.AxisType.RescaleZBis:
                    break;
                case GizmoPart.AxisType.UniformeScaling:
                    m_xRescale.gameObject.SetActive(false);
                    m_yRescale.gameObject.SetActive(false);
                    m_zRescale.gameObject.SetActive(false);
                    break;
            }
        }


        /// <summary>
        /// m_mode is assigned first because InitializeGlobalOrLocal reads it to force the object's
        /// rotation in Rescale mode; the miniature then repeats the same steps on itself.
        /// </summary>
        public override void ForceModeTo(Mode mode)
        {
            m_mode = mode;
            InitializeGlobalOrLocal();
            InitializeMode();
            if (m_myGizmoMiniature != null)
            {
                m_myGizmoMiniature.ForceModeTo(mode);
            }
        }

        /// <summary>
        /// Realigns this gizmo and, through the forwarding, its miniature; part visibility is left
        /// as it is.
        /// </summary>
        public override void ChangeGlobalOrLocalTo(GlobalOrLocal globalOrLocal)
        {
            m_GlobalOrLocal = globalOrLocal;
            InitializeGlobalOrLocal();
            if (m_myGizmoMiniature != null)
            {
                m_myGizmoMiniature.ChangeGlobalOrLocalTo(globalOrLocal);
            }
        }

        protected virtual void InitializeGlobalOrLocal()
        {
            Transform transformGizmo = transform;
            // Rescale overrides the setting and always takes the object's rotation; otherwise
            // Local takes it and any other value resets the gizmo to world axes.
            if (m_mode == Mode.Rescale || m_GlobalOrLocal == GlobalOrLocal.Local)
            {
                transformGizmo.transform.rotation = m_objectController.transform.rotation;
            }
            else
            {
                transformGizmo.transform.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Releases the object, then InitializeMode re-shows every part of the current mode that
        /// AttachToHand hid; the miniature is re-anchored and shown again even if the grab had kept
        /// it active.
        /// </summary>
        public override void DetachFromHand(Hand mAttachedHand)
        {
            m_objectController.DetachFromHand();
            InitializeMode();
            TryPlaceGizmoMiniatureInFrontOfPlayer();
            TryActivateDesactivateGizmoMinituare(true);
        }

        /// <summary>
        /// Does nothing when there is no miniature.
        /// </summary>
        private void TryActivateDesactivateGizmoMinituare(bool setActivate)
        {
            if (m_myGizmoMiniature != null)
            {
                m_myGizmoMiniature.gameObject.SetActive(setActivate);
            }
        }

        /// <summary>
        /// Unity's null check also returns early when the miniature object has been destroyed; the
        /// realignment uses the miniature's own mode and target.
        /// </summary>
        public void UpdateMiniatureGizmo()
        {
            if (!m_myGizmoMiniature)
            {
                return;
            }

            TryPlaceGizmoMiniatureInFrontOfPlayer();
            m_myGizmoMiniature.InitializeGlobalOrLocal();
        }

        /// <summary>
        /// Called on a miniature by its owning gizmo; this version only stores the tooltip.
        /// </summary>
        public virtual void RecreateStartingPosition(ToolTipModel3D anchoredTooltip)
        {
            m_anchoredTooltip = anchoredTooltip;
        }
    }
}
