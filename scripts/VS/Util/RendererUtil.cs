using UnityEngine;

namespace VS.Util
{
    /// <summary>
    /// Helpers on renderers and their materials: the orthographic size that frames a renderer, and
    /// switching a standard material between its opaque and transparent render modes.
    /// </summary>
    public static class RendererUtil
    {
        public enum BlendMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        // The engine's blend factors: Zero, One, SrcAlpha, OneMinusSrcAlpha.
        private const int BlendZero = 0, BlendOne = 1, BlendSrcAlpha = 5, BlendOneMinusSrcAlpha = 10;

        /// <summary> The orthographic size (half the view height) of a camera looking down on the
        /// renderer that shows all of it: half its larger horizontal extent. </summary>
        public static float GetBestFittingOrthoSize(this Renderer renderer)
        {
            Vector3 size = renderer.bounds.size;
            return Mathf.Max(size.x, size.z) / 2f;
        }

        public static Material ChangeToTransparent(this Material material) => material.ChangeRenderMode(BlendMode.Transparent);

        /// <summary> Sets the material's render mode: blending, depth writing and the shader keywords
        /// of that mode. </summary>
        public static Material ChangeRenderMode(this Material material, BlendMode mode)
        {
            bool blended = mode == BlendMode.Fade || mode == BlendMode.Transparent;
            material.SetFloat("_Mode", (float) mode);
            material.SetInt("_SrcBlend", mode == BlendMode.Fade ? BlendSrcAlpha : BlendOne);
            material.SetInt("_DstBlend", blended ? BlendOneMinusSrcAlpha : BlendZero);
            material.SetInt("_ZWrite", blended ? 0 : 1);
            SetKeyword(material, "_ALPHATEST_ON", mode == BlendMode.Cutout);
            SetKeyword(material, "_ALPHABLEND_ON", mode == BlendMode.Fade);
            SetKeyword(material, "_ALPHAPREMULTIPLY_ON", mode == BlendMode.Transparent);
            return material;
        }

        private static void SetKeyword(Material material, string keyword, bool on)
        {
            if (on)
                material.EnableKeyword(keyword);
            else
                material.DisableKeyword(keyword);
        }
    }
}
