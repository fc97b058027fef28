/*
 * Post-processing settings for the full-screen panorama pass. They look up the
 * Custom/FullScreenPov shader and the shared PovRenderingLoop, and report the pass active only
 * while that loop has a state, texture array, low-res index texture and images. Extract gives the
 * renderer the shader's property sheet, the camera and the loop together.
 */
using System;

using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using static UnityEngine.Rendering.PostProcessing.PostProcessEvent;
using static UnityEngine.Graphics;


using static UnityEngine.Debug;

using Script.Pov;
using Script.General.Managers;

namespace Script.Pov
{
    /// <summary>
    /// Registered for PovRenderer after the post-processing stack under the menu name
    /// Custom/FullScreenPov, and allowed in the scene view.
    /// </summary>
    [Serializable]
    [PostProcess(typeof(PovRenderer), AfterStack, "Custom/FullScreenPov", true)]
    public sealed class PovRenderPass : PostProcessEffectSettings
    {
        [Tooltip("Apply High Res Textures.")] public BoolParameter drawHR = new BoolParameter();
        [Tooltip("Apply custom bilinear filter.")] public BoolParameter blFilter = new BoolParameter();
        [Tooltip("Draw borders on the tiles.")] [Range(0f, 1f)] public FloatParameter drawGrid = new FloatParameter();
        [Tooltip("Changes the transparency")] [Range(0f, 1f)] public FloatParameter alphaControl = new FloatParameter();
        private Shader m_shader;
        private PovRenderingLoop m_holder;



        private void Start()
        {
           
        }

        private void Awake()
        {
            m_shader = Shader.Find("Custom/FullScreenPov");
            if (m_shader == null)
            {
                Debug.LogError("no awesome shader for rendering povs!");
            }

            m_holder = GlobalManager.Instance?.PovRenderLoop;
        }

        public override bool IsEnabledAndSupported(PostProcessRenderContext context)
        {
            // Unity's bool conversion of m_holder is false once that component has been destroyed.
            if (! enabled.value || context == null || !m_holder || !m_holder.Displayable)
            {
                return false;
            }

            Texture2DArray textureArray = m_holder.TextureArray;
            Texture2D indices = m_holder.ZTextureIndices;
            PanoramicPovImages data = m_holder.Img;
            return textureArray && indices && data != null;
        }

        /// <summary>
        /// All three come back null when the pass can't draw, so callers check one value.
        /// </summary>
        internal (PropertySheet, Camera, PovRenderingLoop) Extract(PostProcessRenderContext context)
        {
            if (!IsEnabledAndSupported(context))
            {
                return (null, null, null);
            }

            Camera cam = context.camera;

            return (context.propertySheets.Get(m_shader), cam, m_holder);
        }
    }
}
