/*
 * Lets a tool be hooked onto a belt slot and detached again. Hook snaps the tool to the slot and
 * parents it there, turns off its jediable selection, and shrinks its mesh to fit inside the
 * slot's mesh bounds. Detach undoes that scaling with the factor and transform stored by Hook,
 * then turns selection back on.
 */
using UnityEngine;
using VS.Interaction;

namespace Script.Interaction.Belt
{
    [RequireComponent(typeof(ToolBehaviour))]
    public class ToolSlotable : MonoBehaviour, ISlotable
    {
        private GameObject m_slot;
        private float m_scaleFactor;
        private Transform m_scaledTransform;

        private ToolBehaviour m_toolBehaviour;

        private void Awake()
        {
            m_toolBehaviour = GetComponent<ToolBehaviour>();
        }

        GameObject ISlotable.gameObject
        {
            get { return base.gameObject; }
        }

        public GameObject Detach()
        {
            // m_scaledTransform is set only when both meshes were found, so without them the scale
            // is left untouched here; the tool is not unparented.
            if (m_scaledTransform)
            {
                m_scaledTransform.localScale *= m_scaleFactor;
                m_scaledTransform = null;
            }
            m_toolBehaviour.m_defaultSelectionnable.SetJediable(true);
            return m_slot = null;
        }

        public GameObject Hook(GameObject slot)
        {
            m_slot = slot;

            transform.position = m_slot.transform.position;
            transform.SetParent(m_slot.transform);
            
            // Re-fetches the component when the cached one is missing, for example when Hook runs
            // before Awake.
            if (!m_toolBehaviour)
            {
                m_toolBehaviour = GetComponent<ToolBehaviour>();
            }
            m_toolBehaviour.m_defaultSelectionnable.SetJediable(false);
            
            MeshRenderer slotMesh = slot.GetComponent<MeshRenderer>();
            if (!slotMesh)
            {
                return gameObject;
            }
            Vector3 slotMeshSize = slotMesh.bounds.size;

            MeshRenderer toolMesh = GetComponent<MeshRenderer>();
            if (!toolMesh)
            {
                toolMesh = GetComponentInChildren<MeshRenderer>();
            }
            if (!toolMesh)
            {
                return gameObject;
            }
            Vector3 toolMeshSize = toolMesh.bounds.size;

            // Computes per-axis size ratios of tool to slot, and the largest drives a uniform
            // shrink. A 0.4×0.1×0.1 tool in a 0.2×0.2×0.2 slot gives ratios 2, 0.5 and 0.5, so the
            // factor is 2 and the local scale is halved; Detach later multiplies it back by 2.
            var ratio = new Vector3(toolMeshSize.x / slotMeshSize.x, toolMeshSize.y / slotMeshSize.y, toolMeshSize.z /
                                                                     slotMeshSize.z);
            m_scaleFactor = Mathf.Max(ratio.x, ratio.y, ratio.z);
            toolMesh.transform.localScale = 1f / m_scaleFactor * toolMesh.transform.localScale;
            m_scaledTransform = toolMesh.transform;

            return gameObject;
        }

        public bool IsSloted()
        {
            return m_slot != null;
        }
    }
}
