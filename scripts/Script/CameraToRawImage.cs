using UnityEngine;
using UnityEngine.UI;

namespace Script
{
    /// <summary>
    /// Shows what a camera sees in a RawImage: the camera renders into a texture sized like the
    /// image, and the image shows that texture with an alpha that fades it in or out.
    /// </summary>
    public class CameraToRawImage : MonoBehaviour
    {
        [SerializeField] private Camera m_camera;
        [SerializeField] private RawImage m_rawImage;

        private RenderTexture m_renderTexture;

        public RawImage RawImage { get => m_rawImage; set => m_rawImage = value; }

        private Camera Camera => m_camera ? m_camera : m_camera = GetComponent<Camera>();

        public void InitializeRenderTexture()
        {
            if (!m_rawImage || !Camera) return;
            Rect rect = m_rawImage.rectTransform.rect;
            m_renderTexture = new RenderTexture(Mathf.Max(1, (int)rect.width), Mathf.Max(1, (int)rect.height), 24);
            Camera.targetTexture = m_renderTexture;
            m_rawImage.texture = m_renderTexture;
        }

        public void CleanRenderTexture()
        {
            if (Camera) Camera.targetTexture = null;
            if (m_rawImage && m_rawImage.texture == m_renderTexture) m_rawImage.texture = null;
            if (m_renderTexture) m_renderTexture.Release();
            m_renderTexture = null;
        }

        public void SetAlpha(float alpha)
        {
            if (!m_rawImage) return;
            Color color = m_rawImage.color;
            color.a = alpha;
            m_rawImage.color = color;
        }
    }
}
