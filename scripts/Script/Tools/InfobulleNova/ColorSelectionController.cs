/*
 * Passes colors picked in the interface on to the tooltip: ChangeObjectColor applies a color to
 * the browsed objects, while SaveColorChange asks the tooltip to record it into their current
 * state, so a color can be previewed many times before one is kept.
 */
using UnityEngine;
using Nova;
using Script.Interaction.UI;
using UnityEngine.UI;

namespace Script.Tools.InfobulleNova
{
    public class ColorSelectionController : MonoBehaviour
    {
        public GameObject m_message;
        [SerializeField] private Tooltip3D m_tooltip3D;
        [SerializeField] private Button m_undoButton;
        [SerializeField] private InterfaceController m_interfaceController;
        [SerializeField] private GameObject m_colorPickerCanvas;

        public Button UndoButton => m_undoButton;

        /// <summary>Returns the body of the canvas</summary>
        public GameObject Body => m_colorPickerCanvas.transform.parent.parent.gameObject;

        public void ChangeObjectColor(Color color)
        {
            m_tooltip3D.ChangeObjectsColor(color);
        }

        public void SaveColorChange(Color color)
        {
            m_tooltip3D.TryUpdateObjectsCurrentStateColor(color);
        }

        public void UndoPreviousAction()
        {

        }
    }
}
