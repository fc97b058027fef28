// Stand-in for UnityEngine.UI.GridLayoutGroup (the Unity UI package is not here): children in a grid
// of cells; the settings are kept.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public int constraintCount { get; set; } = 2;
    }
}
