/*
 * Turns a set of highlight objects on or off every frame, depending on whether the axis this
 * component is flagged for is active on the shared trihedron. The flags are checked in X, Y, Z
 * order, so the first flag whose axis is active turns the highlighters on; if none match, all of
 * them are turned off.
 */
using UnityEngine;

namespace Script.Tools.Measures
{
    public class AxisHighlighter : MonoBehaviour
    {
        [SerializeField]
        private TrihedronBehaviour m_trihedronInfo;
        [SerializeField]
        private GameObject[] m_highlighters;
        public bool isX = false;
        public bool isY = false;
        public bool isZ = false;

        void Start()
        {
        }
    
        void Update()
        {
            if (isX && m_trihedronInfo.activateX)
            {
                SwitchHighlight(true);

            }else if (isY && m_trihedronInfo.activateY)
            {
                SwitchHighlight(true);

            }
            else if (isZ && m_trihedronInfo.activateZ)
            {
            
                SwitchHighlight(true);
            }
            else
            {
                SwitchHighlight(false);
            
            }
        }
        /// <summary>
        /// Gives every highlighter the same active state, so one call shows or hides the whole
        /// group at once.
        /// </summary>
        public void SwitchHighlight(bool state)
        {
                foreach (var h in m_highlighters)
                {
                    h.SetActive(state);
                }
            
            
        }
    }
}
