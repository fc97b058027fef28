/*
 * Keeps the object controller's renderer tinted with the color picker's current color, copied
 * again every frame.
 */
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public class ColorToApply: MonoBehaviour
    {
        [SerializeField] Renderer m_renderer;
        public FlexibleColorPicker m_fcp;
        InterfaceController m_interfacecontroller;
        [SerializeField] ObjectController m_objectController;

        // Start is called before the first frame update
        void Start()
        {
            // Start replaces both serialized references, so Update relies on it; the picker is the
            // one found under the first InterfaceController in the scene.
            m_renderer = m_objectController.GetComponent<Renderer>();
            m_interfacecontroller = FindObjectOfType<InterfaceController>();
            m_fcp = m_interfacecontroller.GetComponentInChildren<FlexibleColorPicker>();
        }

        // Update is called once per frame
        void Update()
        {
            // Renderer.material gives this renderer its own material instance, so only this object
            // is recolored.
            m_renderer.material.color = m_fcp.color;
        }
    }
}
