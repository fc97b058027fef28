/*
 * On Start, reads up to two material slots from the SkinnedMeshRenderer on the same GameObject
 * into m_mainMaterial and m_secondaryMaterial, using each entry's m_materialIndex. The fields for
 * the colour properties pick which shader colours each entry refers to.
 */
using UnityEngine;

namespace Script.IHM.IHMAvatars
{
    public class AvatarPartsMaterialInventory : MonoBehaviour
    {
        public enum AvatarShaderColors {Default, _Color0, _Color1}
        [System.Serializable] public struct MaterialColors
        {
            public int m_materialIndex;
            public AvatarShaderColors m_mainColor;
            public AvatarShaderColors m_secondaryColor;
            public Material m_material;
        }

        /// <summary>
        /// An index of -1 marks the slot as unused, so Start leaves its m_material unset.
        /// </summary>
        public MaterialColors m_mainMaterial = new MaterialColors() {m_materialIndex = -1};
        public MaterialColors m_secondaryMaterial = new MaterialColors() {m_materialIndex = -1};
        private SkinnedMeshRenderer m_skinnedMeshRenderer;

        private void Start()
        {
            m_skinnedMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
            // The index must lie within the renderer's materials array; Unity's Renderer.materials
            // gives this renderer its own material instances.
            if (m_mainMaterial.m_materialIndex >= 0) m_mainMaterial.m_material = m_skinnedMeshRenderer.materials[m_mainMaterial.m_materialIndex];
            if (m_secondaryMaterial.m_materialIndex >= 0) m_secondaryMaterial.m_material = m_skinnedMeshRenderer.materials[m_secondaryMaterial.m_materialIndex];
        }

        void InitializeInventory(MaterialColors materialColors)
        {
            
        }
    }
}
