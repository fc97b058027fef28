/*
 * Swaps a UIBlock2D's sprite on each ChangeButtonImage call: from the default sprite to the switch
 * sprite, and from any other sprite back to the default.
 */
using Nova;
using UnityEngine;

namespace Script.Tools.InfobulleNova
{
    public class ChangeImageButton : MonoBehaviour
    {
        #region Fields

        [SerializeField] 
        private Sprite m_switchImage;
        [SerializeField] 
        private Sprite m_defaultImage;
        [SerializeField]
        private UIBlock2D m_imageButton;

        #endregion

        public void ChangeButtonImage()
        {
            m_imageButton.SetImage(m_imageButton.Sprite == m_defaultImage ? m_switchImage : m_defaultImage);
        }
    }
}
