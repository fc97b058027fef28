/*
 * Builds and owns a GameObject hierarchy for one octree: a main "Octree_" object under the given
 * parent, with five child containers (loading, displayed, hidden and two grace states) that
 * callers reach through the transform properties. It also caches the main object's world-to-local
 * matrix and hands frustums to the attached HolderBehaviour, both raw and converted with that
 * matrix. Clear tears the whole hierarchy down.
 */
using JetBrains.Annotations;
using UnityEngine;
using VS.Util;


namespace Script.PointCloudDisplay.Context
{
    public class PointCloudHolder
    {
        private readonly Transform m_cloudRootHolder;
        private readonly GameObject m_holder;
        private readonly HolderBehaviour m_holderBehaviour;
        private readonly GameObject m_hiddenHolder;
        private readonly GameObject m_loadingHolder;
        private readonly GameObject m_displayedHolder;
        private readonly GameObject m_inGraceHiddenHolder;
        private readonly GameObject m_inGraceVisibleHolder;
        /// <summary>
        /// Set by UpdateTransform alongside the matrix.
        /// </summary>
        [CanBeNull] internal FrustumDefinition latestFrustum;

        public Transform LoadingHolderTr => m_loadingHolder?.transform;
        public Transform DisplayHolderTr => m_displayedHolder?.transform;
        public Transform HiddenHolderTr => m_hiddenHolder?.transform;
        public Transform InGraceHiddenHolderTr => m_inGraceHiddenHolder?.transform;
        public Transform InGraceVisibleHolderTr => m_inGraceVisibleHolder?.transform;
        
        public Transform Main => m_holder?.transform;
        public Transform Root => m_cloudRootHolder;

        public PointCloudHolder(string name, int hiddenLayer, int visibleLayer, Transform parent)
        {
            m_cloudRootHolder = parent;
            m_holder = new GameObject("Octree_" + name);
            m_holderBehaviour = m_holder.AddComponent<HolderBehaviour>();
            m_loadingHolder = new GameObject("Loading");
            m_displayedHolder = new GameObject("Displayed");
            m_inGraceVisibleHolder = new GameObject("InGraceVisible");
            m_inGraceHiddenHolder = new GameObject("InGraceHidden");
            m_hiddenHolder = new GameObject("Hidden");
            
            // Only the loading container and the main object get explicit layers; the other
            // children keep the layer a new GameObject starts with.
            m_loadingHolder.layer = hiddenLayer;
            m_holder.gameObject.layer = visibleLayer;

            m_hiddenHolder.SetParent(m_holder);
            m_loadingHolder.SetParent(m_holder);
            m_displayedHolder.SetParent(m_holder);
            m_inGraceHiddenHolder.SetParent(m_holder);
            m_inGraceVisibleHolder.SetParent(m_holder);
            m_holder.SetParent(parent);
            
            // The loading container starts inactive, so anything parented under it stays hidden
            // until it is moved to another container.
            m_loadingHolder.gameObject.SetActive(false);
            Transform = null;
        }

        /// <summary>
        /// Null until UpdateTransform first runs; UpdateFrustum passes it to Transformed as it is.
        /// </summary>
        public Matrix4x4? Transform;

        /// <summary>
        /// Call this before UpdateFrustum; otherwise the transformed frustum is built from the
        /// previous matrix.
        /// </summary>
        public void UpdateTransform([CanBeNull] FrustumDefinition frustum)
        {
            Transform = Main.worldToLocalMatrix;
            latestFrustum = frustum;
        }

        public void Clear()
        {
            // The Unity null check skips the teardown once the holder has been destroyed;
            // deactivating first hides the cloud at once.
            if (m_holder != null)
            {
                m_holder.transform.ClearChildren();
                m_holder.gameObject.SetActive(false);
                m_holder.Destroy();
            }
        }

        public void UpdateFrustum([CanBeNull] FrustumDefinition paramFrustum)
        {
            m_holderBehaviour.lastFrustumReal = paramFrustum;
            // A null frustum clears both the raw and the transformed values.
            m_holderBehaviour.lastFrustumTransformed = paramFrustum == null ? null : paramFrustum.Transformed(Transform);
        }
    }
}
