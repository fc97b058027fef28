/*
 * A toolbar sub-cell that plays an emote's animation clip on the desktop player, no more than once
 * every half second. Initialize stores the clip and puts the emote's sprite on m_mainImage,
 * preferring imgGO and otherwise the Image on this object. The empty mouse overrides make enter
 * and exit do nothing for emote cells.
 */
using Script.Avatars;
using UnityEngine;
using UnityEngine.UI;

namespace Script.IHM.Desktop.Toolbar
{
    public class DesktopEmoteItem : DesktopSubCellBehavior
    {
        [SerializeField] private AnimationClip m_animationToPlay;
        float m_Timer;
        /// <summary>
        /// Time of the last accepted play; it starts at 0, so presses before 0.5 seconds of game
        /// time are ignored.
        /// </summary>
        float m_LastTimer;

        [SerializeField] Image imgGO;

        public void Initialize(EmoteStruct animationToPlay)
        {
            m_animationToPlay = animationToPlay.AnimationClip;
            if (imgGO)
            {
                m_mainImage = imgGO;
            }
            if (!m_mainImage)
            {
                m_mainImage = GetComponent<Image>();
            }

            SetSprite(animationToPlay.Image);
        }

        public override void OnMouseEnterCell()
        {
        }

        public override void OnMouseExitCell()
        {
        }

        public void PlayAnimation()
        {
            float timerToWait = 0.5f;

            m_Timer = Time.time;
            // Only accepted plays update m_LastTimer; a play at 10.0 blocks a press at 10.3, and a
            // press at 10.6 plays.
            if (m_Timer - m_LastTimer >= timerToWait)
            {
                VSPlayer.Instance.PlayDesktopAnimation(m_animationToPlay);
                m_LastTimer = m_Timer;
            }
        }
    }
}
