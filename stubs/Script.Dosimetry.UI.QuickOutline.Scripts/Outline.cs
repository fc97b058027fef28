// Stand-in for the Quick Outline asset's Outline component (imported into the project under
// Script.Dosimetry.UI.QuickOutline.Scripts; the asset's files are not here). It keeps the mode, colour,
// width and renderers of the outline; nothing is drawn.
using UnityEngine;

namespace Script.Dosimetry.UI.QuickOutline.Scripts
{
    public class Outline : MonoBehaviour
    {
        public enum Mode
        {
            OutlineAll,
            OutlineVisible,
            OutlineHidden,
            OutlineAndSilhouette,
            SilhouetteOnly
        }

        public Mode OutlineMode { get; set; }
        public Color OutlineColor { get; set; } = Color.white;
        public float OutlineWidth { get; set; } = 2f;

        /// <summary>The renderers under this object that the outline goes around, found again after a change.</summary>
        public Renderer[] Renderers { get; private set; } = new Renderer[0];

        private void Awake() => UpdateRenderers();

        public void UpdateRenderers() => Renderers = GetComponentsInChildren<Renderer>();
    }
}
