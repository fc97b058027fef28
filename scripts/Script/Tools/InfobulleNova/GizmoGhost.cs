/*
 * Shows a half-transparent ghost that sits on the 3D tooltip's anchor point, holding the rotation
 * set through ObjectRot and its starting scale every frame, and refreshes a line linking two
 * objects whose length it reports. Start records the scale and halves the color alpha of each
 * listed renderer's materials through property blocks. SetStartingLocalPosition must supply the
 * tooltip before the first Update, since Update and GetStartingGlobalPosition read its anchor.
 */
using System.Collections.Generic;
using Script.Interaction.UI;
using UnityEngine;
using UnityEngine.Serialization;

namespace Script.Tools.InfobulleNova
{
    public class GizmoGhost : MonoBehaviour
    {
        [FormerlySerializedAs("AllRenderersToMakeTransparent")] [SerializeField] public List<Renderer> m_allRenderersToMakeTransparent = new List<Renderer>();
        [SerializeField] private LineRendererLinkTwoGameObjects m_lineRendererLinkTwoGameObjects;

        private Vector3 m_startingScale;
        private Quaternion m_objectRot;

        
        MaterialPropertyBlock m_currentMaterialPropertyBlock;

        /// <summary>
        /// Cached shader property ID for _Color, used when building the half-alpha property block.
        /// </summary>
        private static readonly int Color1 = Shader.PropertyToID("_Color");
        
        private ToolTipModel3D m_anchoredTooltip;

        public Quaternion ObjectRot
        {
            get => m_objectRot;
            set => m_objectRot = value;
        }

        private void Start()
        {
            Transform thisTransform = transform;
            
            m_startingScale = thisTransform.localScale;
            ConvertMaterialsToTransparent();
        }

        private void Update()
        {
            Transform thisTransform = transform;
            
            // Position, rotation and scale are reasserted every frame, so any change made
            // elsewhere lasts only until the next Update.
            thisTransform.position = m_anchoredTooltip.GetCorrectGlobalAnchorPos();
            thisTransform.rotation = m_objectRot;
            thisTransform.localScale = m_startingScale;

            if (m_lineRendererLinkTwoGameObjects != null)
            {
                m_lineRendererLinkTwoGameObjects.UpdateLineRenderer();
            }
        }

        public Vector3 GetStartingGlobalPosition()
        {
            // Returns the anchor's current position, not one stored at start, so it moves with the
            // tooltip.
            return m_anchoredTooltip.GetCorrectGlobalAnchorPos();
        }

        public void SetStartingLocalPosition(ToolTipModel3D toolTip)
        {
            m_anchoredTooltip = toolTip;
        }

        public Quaternion GetStartingGlobalRotation()
        {
            return m_objectRot;
        }

        //set shapes to transparent
        private void ConvertMaterialsToTransparent()
        {
            // One block is reused: each slot's color is set and applied before the next slot
            // overwrites it.
            MaterialPropertyBlock halfAlphaPropertyBlock = new MaterialPropertyBlock();

            foreach (Renderer renderer in m_allRenderersToMakeTransparent)
            {
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    Color color = renderer.materials[i].color;
                    // Alpha 0.8 becomes 0.4; only _Color is overridden, and the change lives in
                    // the renderer's property block rather than in the materials.
                    color.a = color.a * 0.5f;
                    halfAlphaPropertyBlock.SetColor(Color1, color);
                    renderer.SetPropertyBlock(halfAlphaPropertyBlock, i);
                }
            }
        }

        public float GetLineRendererLength()
        {
            // Reports 0 while the line object is inactive, so the shown distance then reads
            // 0.000m.
            if (m_lineRendererLinkTwoGameObjects.gameObject.activeSelf)
            {
                return m_lineRendererLinkTwoGameObjects.GetLineLength();
            }
            return 0f;
        }
    }
}
