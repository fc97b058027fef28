// Stand-in for UnityEngine.UI.RawImage (the Unity UI package is not here): a texture on a canvas;
// it keeps its texture and draws nothing.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }
}
