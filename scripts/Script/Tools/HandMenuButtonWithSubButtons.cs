/*
 * Drives a hand-menu button that slides out a row of sub-buttons. SwitchMenuOpen only flips the
 * open state. Update then calls ShowButtons or HideButtons once per frame; each moves m_menu by
 * lerping between m_startPosition and m_endPosition, and switches sub-buttons on or off as
 * progress passes each one's threshold. Both animations share m_elapsedFrames, which
 * SwitchMenuOpen mirrors on reversal so a slide turns back from where it is. SetHand passes the
 * hand and this button to every sub-button, and CloseMenu snaps everything shut without animating.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Nova;
using UnityEngine;
using Valve.VR;
using VS.Interaction;
using Script.Interaction.SelectionSystem;
using Color = UnityEngine.Color;

namespace Script.Tools
{
    public class HandMenuButtonWithSubButtons : HandMenuVisual
    {
        [SerializeField] private List<GameObject> m_sousCategory = new List<GameObject>();
        [SerializeField] private GameObject m_menu;
        [SerializeField] private UIBlock2D m_iconBlock;
        [SerializeField] private NovaHand.HandMenuImage m_handMenuImage;
        [SerializeField] private int m_subButtonSize;
        [SerializeField] private int m_spaceBetweenButtonSize;
        
        private Vector3 m_startPosition;
        private Vector3 m_endPosition;
        public int m_interpolationFramesCount;
        private int m_elapsedFrames;
        private bool m_menuIsOpen;
        /// <summary>
        /// Set when the menu opens and cleared only when a close animation finishes or CloseMenu
        /// runs; while it is true and the menu is closed, Update keeps running HideButtons.
        /// </summary>
        private bool m_onActivateMenu;
        private Direction m_direction;
        
        public enum Direction
        {
            LeftToRight,
            RightToLeft
        }
        
        public UIBlock2D GetBackgroundBlock()
        {
            return m_backgroundBlock;
        }

        public List<GameObject> GetSubButtons()
        {
            return m_sousCategory;
        }

        /// <summary> The side the sub-buttons open towards: they are lined up from the button, one
        /// sub-button size and spacing apart. </summary>
        public void SetDirection(Direction newDirection)
        {
            m_direction = newDirection;
            // Sub-button i goes to step * (i + 1): with size 40 and spacing 10, a RightToLeft row
            // sits at x = -50, -100 and -150. Only x is changed.
            float step = (m_subButtonSize + m_spaceBetweenButtonSize) * (m_direction == Direction.RightToLeft ? -1f : 1f);
            for (int i = 0; i < m_sousCategory.Count; i++)
            {
                Vector3 position = m_sousCategory[i].transform.localPosition;
                position.x = step * (i + 1);
                m_sousCategory[i].transform.localPosition = position;
            }
        }
        protected override void Awake()
        {
            base.Awake();
            m_elapsedFrames = 0;
            // Taken in Awake, before any hover recolours the border, so the hover-end handlers
            // have the resting colour to return to.
            m_originalColor = m_backgroundBlock.Border.Color;
            m_audioSource = GetComponent<AudioSource>();
        }

        private void OnEnable()
        {
            // Sub-buttons start hidden each time the button is enabled, so ShowButtons can reveal
            // them one at a time.
            foreach (var sousCategorie in m_sousCategory)
            {
                if (sousCategorie.activeSelf)
                {
                    sousCategorie.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Shows the pressed colour for one second, then restores the colour the border had when
        /// the coroutine started; it must be run through StartCoroutine.
        /// </summary>
        IEnumerator ChangeColorButtonOnClick()
        {
            var initialColor = m_backgroundBlock.Border.Color;
            m_backgroundBlock.Border.Color = m_colorForPressedButton;
            yield return new WaitForSeconds(1);
            m_backgroundBlock.Border.Color = initialColor;
        }

        public void SetImage(Sprite sprite)
        {
            GetIconBlock().SetImage(sprite);
        }

        public UIBlock2D GetIconBlock()
        {
            return m_iconBlock;
        }

        public void SwitchMenuOpen()
        {
            m_audioSource.PlayOneShot(m_audioSource.clip);
            if (!m_menuIsOpen)
            {
                m_menuIsOpen = true;
                m_onActivateMenu = true;
                // Mirrors interrupted progress: with 10 frames, a close that had run 4 frames
                // becomes an open at frame 6. Since Lerp(end, start, 0.4) equals Lerp(start, end,
                // 0.6), the menu continues from the same spot. A finished animation (10) becomes
                // 0, so the next one starts from its beginning.
                if (m_elapsedFrames != 0)
                {
                    m_elapsedFrames = m_interpolationFramesCount - m_elapsedFrames;
                }
            }
            else
            {
                m_menuIsOpen = false;
                if (m_elapsedFrames != 0)
                {
                    m_elapsedFrames = m_interpolationFramesCount - m_elapsedFrames;
                }
            }
        }

        protected override void Update()
        {
            if (m_menuIsOpen)
            {
                ShowButtons();
            }
            if (!m_menuIsOpen && m_onActivateMenu)
            {
                HideButtons();
            }
        }

        private void ShowButtons()
        {
            // Read before the increment below, so the frame on which progress first reaches 1
            // still runs the reveal checks.
            var lerpPercent = (float)m_elapsedFrames / m_interpolationFramesCount;
            var lerp = Vector3.Lerp(this.m_startPosition, this.m_endPosition, lerpPercent);
            
            for (var x = 0; x < m_sousCategory.Count; x++)
            {
                var subBtn = m_sousCategory[x];
                if (!subBtn.activeSelf)
                {
                    float applicationPercent = 0;
                    // Thresholds are spread from 0 to 1: with 3 sub-buttons, index 0 appears at
                    // once, index 1 at 0.5 and index 2 at 1. With a single sub-button only index 0
                    // exists, so the division by Count - 1 is never reached.
                    if (x != 0)
                    {
                        applicationPercent = (1f / (m_sousCategory.Count - 1f) * x);
                    }
                    if (lerpPercent >= applicationPercent)
                    {
                        subBtn.SetActive(true);
                    }
                }
            }
            m_menu.transform.localPosition = lerp;
            // Capped at the frame count, so once the menu is open every later frame holds m_menu
            // at the end position.
            if (m_elapsedFrames < m_interpolationFramesCount)
            {
                m_elapsedFrames = m_elapsedFrames + 1;
            }
        }

        private void HideButtons()
        {
            var lerpPercent = (float)m_elapsedFrames / m_interpolationFramesCount;
            var lerp = Vector3.Lerp(this.m_endPosition, this.m_startPosition, lerpPercent);

            for (var x = 0; x < m_sousCategory.Count; x++)
            {
                var subBtn = m_sousCategory[x];
                if (subBtn.activeSelf)
                {
                    float applicationPercent = 0;
                    // Hide thresholds run the other way: with 3 sub-buttons, index 2 goes at 0,
                    // index 1 at 0.5 and index 0 at 1, so the row folds up from its far end.
                    if (x != m_sousCategory.Count - 1)
                    {
                        applicationPercent = 1 - (1f / (m_sousCategory.Count - 1f) * x);
                    }
                    if (lerpPercent >= applicationPercent)
                    {
                        subBtn.SetActive(false);
                    }
                }
            }
            m_menu.transform.localPosition = lerp;
            if (m_elapsedFrames < m_interpolationFramesCount)
            {
                m_elapsedFrames = m_elapsedFrames + 1;
            }

            // Clearing the flag on the last frame stops Update from calling HideButtons.
            if (Math.Abs(lerpPercent - 1) < 0.001)
            {
                m_onActivateMenu = false;
            }

        }

        protected override void OnDisable()
        {
            base.OnDisable();
            m_backgroundBlock.Border.Color = m_originalColor;
            CloseMenu();
        }

        /// <summary>
        /// Closes at once: puts m_menu at the start position, hides every sub-button, and clears
        /// both the progress and the pending-hide flag.
        /// </summary>
        public void CloseMenu()
        {
            m_menuIsOpen = false;
            m_menu.transform.localPosition = m_startPosition;
            foreach (var subobject in m_sousCategory)
            {
                subobject.SetActive(false);
            }
            m_elapsedFrames = 0;
            m_onActivateMenu = false;
        }

        /// <summary>
        /// Starts a close from frame 0; it only animates if m_onActivateMenu is still set from an
        /// earlier open.
        /// </summary>
        public void CloseMenuWithAnimation()
        {
            m_menuIsOpen = false;
            m_elapsedFrames = 0;
        }

        public void OnClickedParentCategory()
        {
            m_audioSource.PlayOneShot(m_audioSource.clip);
        }

        public override void SetHand(VSHand hand)
        {
            // Must come first: it stores the hand in m_currentHand, which the loop passes on.
            base.SetHand(hand);
            m_handMenuImage.SetImageAtStart(hand);
            foreach (var subCategory in GetSubButtons())
            {
                // Every sub-button must carry a HandMenuButton component, which receives this
                // button as its parent.
                var button = subCategory.GetComponent<HandMenuButton>();
                button.SetHand(m_currentHand);
                button.SetParentButton(this);
            }
        }
    }
}
