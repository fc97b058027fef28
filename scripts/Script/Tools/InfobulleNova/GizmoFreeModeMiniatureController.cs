using System.Globalization;
using Nova.TMP;
using Script.AbstractClasses;
using UnityEngine;
using VS.Util;

namespace Script.Tools.InfobulleNova
{
    public class GizmoFreeModeMiniatureController : MonoBehaviour
    {
        [SerializeField] private Transform m_CubeToManipulate;
        [SerializeField] private GizmoGhost m_gizmoGhost;
        [SerializeField] private GameObject m_labelDistanceGO;
        [SerializeField] private TextMeshProTextBlock m_labelDistanceText;

        private ObjectController m_objectController;

        private Vector3 m_startingLocalScale;

        /// <summary>
        /// Object pose captured when the ghost is shown; each held update offsets this fixed
        /// position, so movement does not pile up across updates.
        /// </summary>
        private Vector3 m_chapeauGlobalPositionBeforeManipulation;
        private Quaternion m_chapeauGlobalOrientationBeforeManipulation;
        private bool m_manipulatingGizmoFree;

        /// <summary>
        /// Converts cube displacement to object displacement and line length to the shown distance;
        /// it is 1 until Start computes it and is recomputed at each grab.
        /// </summary>
        private float m_calculatedThalesTranslateFactor = 1f;

        /// <summary>
        /// Reads m_objectController, so InitializeGizmoFreeModeMiniatureController must have run
        /// before Start.
        /// </summary>
        protected void Start()
        {
            m_startingLocalScale = transform.localScale;
            m_calculatedThalesTranslateFactor = GizmoUtils.CalculateThalesFactor(m_objectController, gameObject);
            m_CubeToManipulate.localRotation = m_objectController.transform.localRotation;
        }

        private void Update()
        {
            if (m_objectController.IsFollowingHand)
            {
                return;
            }
            TryPlaceGizmoMiniatureInFrontOfPlayer();
        }

        /// <summary>
        /// The cube, ghost and distance label are destroyed together with this controller.
        /// </summary>
        private void OnDestroy()
        {
            if (m_CubeToManipulate.gameObject != null)
            {
                m_CubeToManipulate.gameObject.Destroy();
            }

            if (m_gizmoGhost.gameObject != null)
            {
                m_gizmoGhost.gameObject.Destroy();
            }
            
            if (m_labelDistanceGO != null)
            {
                m_labelDistanceGO.Destroy();
            }
        }

        /// <summary>
        /// Also hands the tooltip to the ghost, whose Update and GetStartingGlobalPosition read its
        /// anchor.
        /// </summary>
        public void InitializeGizmoFreeModeMiniatureController(ObjectController cubeController)
        {
            m_objectController = cubeController;
            TryPlaceGizmoMiniatureInFrontOfPlayer();
        }

        private void InjectPositionOrientationToChapeau()
        {
            if (!m_manipulatingGizmoFree)
            {
                return;
            }

            var chapeauTransform = m_objectController.transform;

            
            // With factor 10, a cube 0.05 m along x from the anchor puts the object 0.5 m along x
            // from its position at grab.
            chapeauTransform.position =
                m_chapeauGlobalPositionBeforeManipulation + (m_CubeToManipulate.position 
                                                             - m_gizmoGhost.GetStartingGlobalPosition()) * m_calculatedThalesTranslateFactor; 

            // Rotation is copied as is, without the factor.
            chapeauTransform.rotation = m_CubeToManipulate.rotation;
        }
        
        //place gizmo miniature in front of player
        private void TryPlaceGizmoMiniatureInFrontOfPlayer()
        {
            m_gizmoGhost.SetStartingLocalPosition(m_objectController.ReferencedTooltip3d);
            transform.position = m_gizmoGhost.GetStartingGlobalPosition();
        }

        /// <summary>
        /// Restores this object's starting scale and puts the cube back under it at zero offset,
        /// unit scale and the object's local rotation as in Start, discarding any parent or pose
        /// the cube took while held.
        /// </summary>
        private void ReturnToStartingPositionRotationScale()
        {
            var ghostTransform = transform;
            ghostTransform.localScale = m_startingLocalScale;
            m_CubeToManipulate.parent = ghostTransform;
            m_CubeToManipulate.localPosition = Vector3.zero;
            m_CubeToManipulate.localRotation = m_objectController.transform.localRotation;
            m_CubeToManipulate.localScale = Vector3.one;
        }

        private void ShowGizmoGhost()
        {
            m_gizmoGhost.gameObject.SetActive(true);
            CopyChapeauGlobalPositionAndRotation();
            
            m_labelDistanceGO.SetActive(true);

            // The ghost's fixed rotation is the cube's rotation at grab, which OnAttachToHand has
            // just set to the object's.
            m_gizmoGhost.ObjectRot = m_CubeToManipulate.rotation;
        }

        private void HideGizmoGhost()
        {
            m_gizmoGhost.gameObject.SetActive(false);
            m_labelDistanceGO.SetActive(false);
        }

        private void CopyChapeauGlobalPositionAndRotation()
        {
            var chapeauTransform = m_objectController.transform;

            m_chapeauGlobalPositionBeforeManipulation = chapeauTransform.position;
            m_chapeauGlobalOrientationBeforeManipulation = chapeauTransform.rotation;
        }


        private void TryShowDistanceText()
        {
            if (m_gizmoGhost.gameObject.activeSelf)
            {
                // With factor 10 and line length 0.1234 the label reads 1.234m; invariant culture
                // keeps a period as the decimal separator.
                var distanceInScene = m_calculatedThalesTranslateFactor * m_gizmoGhost.GetLineRendererLength();
                m_labelDistanceText.text = distanceInScene.ToString("F3", CultureInfo.InvariantCulture) + "m";
            }
        }
        
        #region EVENTS
        public void OnAttachToHand()
        {
            m_calculatedThalesTranslateFactor = GizmoUtils.CalculateThalesFactor(m_objectController, gameObject);
            // This reads the object's current orientation directly, because ShowGizmoGhost copies
            // the current one only after this line.
            m_CubeToManipulate.rotation = m_objectController.transform.rotation;
            
            // Set before ShowGizmoGhost takes the snapshot that later held updates offset from.
            m_manipulatingGizmoFree = true;
            m_objectController.FreeModeAttach();
            ShowGizmoGhost();
        }

        public void OnDetachFromHand()
        {
            m_objectController.DetachFromHand();

            // Clearing the flag stops any later OnHandHeld call from moving the object.
            m_manipulatingGizmoFree = false;
            ReturnToStartingPositionRotationScale();
            HideGizmoGhost();
        }

        public void OnHandHeld()
        { 
            TryShowDistanceText();
            InjectPositionOrientationToChapeau();
        }
        #endregion
    }
}
