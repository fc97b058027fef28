/*
 * Highlights the octree nodes near a hotspot by swapping their material, and puts a fixed material
 * back later. Visualize collects the renderers on layer 9 within one unit of the hotspot and makes
 * them transparent. Hide restores every collected renderer and empties the list, so Visualize must
 * run before Hide.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Script.Dosimetry.Radiations
{
    public class HotspotBehaviour : MonoBehaviour
    {
        [SerializeField]
        private Material m_transparentMaterial;
        [SerializeField]
        private Material m_previousOctreeMaterial;
        private List<MeshRenderer> m_impactedNodes;
        private const int OCTREE_DISPLAYED_LAYER = 9;

        public void Initialize(string hotspotName, Vector3 pos)
        {
            transform.position = pos;
            name = hotspotName;
        }

        public void Visualize()
        {
            m_impactedNodes = new List<MeshRenderer>();

            foreach (Collider coll in Physics.OverlapSphere(transform.position, 1))
            {
                if (coll.gameObject.layer != OCTREE_DISPLAYED_LAYER)
                    continue;

                MeshRenderer mr = coll.gameObject.GetComponent<MeshRenderer>();
                if (!mr)
                    continue;

                mr.material = m_transparentMaterial;
                m_impactedNodes.Add(mr);
            }
        }

        public void Hide()
        {
            foreach (MeshRenderer item in m_impactedNodes)
            {
                // Each node gets the single serialized material, not whatever it showed before
                // Visualize.
                item.material = m_previousOctreeMaterial;
            }
            m_impactedNodes.Clear();
        }

    }
}
