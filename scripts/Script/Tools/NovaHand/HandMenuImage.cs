/*
 * Base for hand-menu category icons. It holds the icon block and the category button whose
 * sub-buttons subclasses search, and SetImageAtStart records the hand before the overrides choose
 * an image.
 */
using Nova;
using UnityEngine;
using VS.Interaction;

namespace Script.Tools.NovaHand
{
    public class HandMenuImage : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField]
        protected UIBlock2D m_iconBlock;
        [SerializeField]
        protected HandMenuButtonWithSubButtons m_handMenuButtonWithSubButtons;

        #endregion

        #region Protected Fields

        protected VSHand m_hand;

        #endregion
        
        #region Public Methods

        public virtual void SetImageAtStart(VSHand hand)
        {
            m_hand = hand;
        }

        #endregion
    }
}
