/*
 * Once the object starts, its mesh renderer gets a new material copied from the isolated or the
 * cross-section template, chosen by the isolation flag and tinted with the serialized color. The
 * flag is read only in Start.
 */
using UnityEngine;

namespace Script.CrossSection
{
    public class CrossSectionItemController : MonoBehaviour
    {
        private MeshRenderer m_meshRenderer;
        
        [SerializeField]
        private Color m_materialColor;
        
        [SerializeField]
        private Material m_crossSectionMaterial;
        
        [SerializeField]
        private Material m_isolatedMaterial;
        
        [SerializeField]
        private bool m_isolateFromCrossSection;

        private void Start()
        {
            m_meshRenderer = GetComponent<MeshRenderer>();
            ChangeIsolationParam();
        }

        private void ChangeIsolationParam()
        {
            if (!m_meshRenderer)
            {
                return;
            }

            // A fresh copy is made so the tint applies to this renderer alone, not to the shared
            // template.
            Material material = m_isolateFromCrossSection ? new Material(m_isolatedMaterial) : new Material(m_crossSectionMaterial);
            material.color = m_materialColor;
            m_meshRenderer.material = material;
        }
    }
}
