/*
 * Extends the scroll hider so that showing or hiding the line also switches a registered set of
 * button GameObjects on or off. The canvas group's alpha and its raycast blocking are always set
 * together, so a hidden line also stops receiving clicks.
 */
namespace Script.IHM.Scroll
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ScrollDisabler : ScrollHider
    {
        [SerializeField]
        private List<GameObject> m_listOfButtonsGo = new List<GameObject>();

        protected override void ShowLine()
        {
            // The alpha and raycast flags are only written when the group is not already fully
            // visible, but the buttons are toggled on every call.
            if (m_canvasGroup.alpha < 1f)
            {
                m_canvasGroup.alpha = 1;
                m_canvasGroup.blocksRaycasts = true;
            }

            ToggleButtonsGo(true);
        }

        protected override void HideLine()
        {
            if (m_canvasGroup.alpha > 0)
            {
                m_canvasGroup.alpha = 0;
                m_canvasGroup.blocksRaycasts = false;
            }

            ToggleButtonsGo(false);
        }

        private void ToggleButtonsGo(bool state)
        {
            foreach (var buttonGo in m_listOfButtonsGo)
            {
                buttonGo.SetActive(state);
            }
        }

        #region Methods

        /// <summary>
        /// Duplicates are ignored, so each button is registered once and switched once per show or
        /// hide; removing an unregistered object is likewise a no-op.
        /// </summary>
        public void AddButtonToButtonList(GameObject go)
        {
            if (m_listOfButtonsGo.Contains(go))
            {
                return;
            }

            m_listOfButtonsGo.Add(go);
        }

        public void RemoveButtonFomButtonList(GameObject go)
        {
            if (!m_listOfButtonsGo.Contains(go))
            {
                return;
            }

            m_listOfButtonsGo.Remove(go);
        }

        #endregion
    }
}
