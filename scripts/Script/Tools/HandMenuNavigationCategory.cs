using Script.Tools.NovaHand;
using UnityEngine;
using VS.Interaction;

namespace Script.Tools
{
    public class HandMenuNavigationCategory : HandMenuImage
    {
        /// <summary>
        /// Set the image on Navigation Category gameobject. Depending on current nav mode selected, set the image of this nav mode.
        /// </summary>
        public override void SetImageAtStart(VSHand hand)
        {
            base.SetImageAtStart(hand);
            foreach (var category in m_handMenuButtonWithSubButtons.GetSubButtons())
            {
                // Matches each sub-button by GameObject name against the name of the selected
                // mode, so the two names must stay the same.
                if (m_hand.NavigationHolder.SelectedNavMode.ToString().Equals(category.name))
                {
                    var tex = category.GetComponent<Script.Tools.HandMenuButton>().GetIconBlock().Texture;
                    // A missing texture is logged but still applied.
                    if (!tex)
                    {
                        Debug.LogError("[HandMenu] No texture found on go " + category.name);
                    }
                    m_iconBlock.SetImage(tex);
                    break;
                }
            }
        }
    }
}
