// Stand-in for UnityEngine.UI.DefaultControls (the Unity UI package is not here): builds the stock UI
// controls in code from a set of sprites.
namespace UnityEngine.UI
{
    public static class DefaultControls
    {
        public struct Resources
        {
            public Sprite standard;
            public Sprite background;
            public Sprite inputField;
            public Sprite knob;
            public Sprite checkmark;
            public Sprite dropdown;
            public Sprite mask;
        }

        /// <summary>A panel: an Image with the background sprite, stretched over its parent.</summary>
        public static GameObject CreatePanel(Resources resources)
        {
            var panel = new GameObject("Panel", typeof(RectTransform));
            var rect = (RectTransform)panel.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            var image = panel.AddComponent<Image>();
            image.sprite = resources.background;
            image.color = new Color(1f, 1f, 1f, 100f / 255f);
            return panel;
        }
    }
}
