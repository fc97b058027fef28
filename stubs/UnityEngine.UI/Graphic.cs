// Stand-in for UnityEngine.UI.Graphic (the Unity UI package is not here): something drawn on a
// canvas; it keeps its color and raycast setting and draws nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get; set; } = true;

        private static Material s_defaultGraphicMaterial;
        [SerializeField] protected Material m_Material;
        /// <summary>The material set on the graphic, else the shared default UI material.</summary>
        public virtual Material material
        {
            get => m_Material != null ? m_Material : s_defaultGraphicMaterial != null ? s_defaultGraphicMaterial : (s_defaultGraphicMaterial = new Material(Shader.Find("UI/Default")));
            set => m_Material = value;
        }
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>(true);
    }
}
