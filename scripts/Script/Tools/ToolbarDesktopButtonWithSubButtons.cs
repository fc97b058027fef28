/*
 * Desktop counterpart of the hand-menu button with sub-buttons: a UI button whose row of children
 * slides in and out. Start calls SetDirection, which places each child, registers this button as
 * its parent and fixes the slide's start and end. SwitchMenuOpen then toggles the state, and
 * Update runs ShowButtons or HideButtons each frame, lerping m_menu and switching children on or
 * off as progress passes their thresholds. m_elapsedFrames is the shared progress counter and is
 * mirrored when an animation reverses.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Tools
{
    public class ToolbarDesktopButtonWithSubButtons : Button
    {
        [SerializeField] private List<GameObject> m_sousCategory = new List<GameObject>();
        
        [SerializeField] private GameObject m_menu;
        [SerializeField] private Direction m_direction;
        [SerializeField] private int m_subButtonSize;
        [SerializeField] private float m_spaceBetweenButtonSize;
        /// <summary>
        /// Frames per open or close animation; progress is m_elapsedFrames divided by this value.
        /// </summary>
        [SerializeField] private int m_interpolationFramesCount = 10;
        [SerializeField] private Image m_image;
        
        /// <summary>
        /// Set when the menu opens and cleared only when a close animation reaches its last frame,
        /// so Update keeps running HideButtons until then.
        /// </summary>
        private bool m_onActivateMenu = false;
        private int m_elapsedFrames;
        private Vector3 m_startPosition;
        private Vector3 m_endPosition;
        private bool m_menuIsOpen;
        
        protected override void Start()
        {
            SetDirection(m_direction);
        }

        private void Update()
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

        protected override void Awake()
        {
            base.Awake();
            m_elapsedFrames = 0;
        }

        public void SwitchMenuOpen()
        {
            if (!m_menuIsOpen)
            {
                m_menuIsOpen = true;
                m_onActivateMenu = true;
                // Mirrors interrupted progress: with 10 frames, a close that had run 3 frames
                // becomes an open at frame 7, which lerps to the same position. A finished
                // animation at 10 becomes 0.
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

        public void SetDirection(Direction newDirection)
        {
            m_direction = newDirection;
            float newPosition = 0;
            if (m_direction == Direction.RightToLeft)
            {
                for (var x = 0; x < m_sousCategory.Count; x++)
                {
                    // Slots are one step (m_subButtonSize + m_spaceBetweenButtonSize) apart. With
                    // 3 children, size 40 and spacing 10 (step 50), RightToLeft puts them at x =
                    // -150, -100 and -50. The menu starts offset by +100, that is (Count - 1) *
                    // step, before sliding to 0.
                    var pos = -1f * (m_subButtonSize + m_spaceBetweenButtonSize) * (m_sousCategory.Count - x);
                    SetChildrenButtonPosition(x, pos);
                }
                newPosition = (m_sousCategory.Count - 1) * (m_subButtonSize + m_spaceBetweenButtonSize);
            }
            else
            {
                for (var x = 0; x < m_sousCategory.Count; x++)
                {
                    // Mirror of the branch above: with the same numbers the children sit at 150,
                    // 100 and 50, and the menu starts at -100.
                    var pos = (m_subButtonSize + m_spaceBetweenButtonSize) * (m_sousCategory.Count - x);
                    SetChildrenButtonPosition(x, pos);
                }
                newPosition = -1 * (m_sousCategory.Count - 1) * (m_subButtonSize + m_spaceBetweenButtonSize);
            }
            
            m_startPosition = new Vector3(newPosition, 0f, 0f);
            m_endPosition = new Vector3(0f, 0f, 0f);
            // The menu snaps to its closed position whenever the direction is set.
            m_menu.transform.localPosition = m_startPosition;
        }

        private void SetChildrenButtonPosition(int childIndex, float newX)
        {
            // Each child needs both a RectTransform and a ToolbarDesktopButton. It is also resized
            // to a square of m_subButtonSize.
            var rectTransform = m_sousCategory[childIndex].GetComponent<RectTransform>();
            m_sousCategory[childIndex].GetComponent<Script.Tools.ToolbarDesktopButton>().SetParentButton(this);
            rectTransform.anchoredPosition = new Vector2(newX, 0f);
            rectTransform.sizeDelta = new Vector2(m_subButtonSize, m_subButtonSize);
        }

        /// <summary>
        /// Starts a close from frame 0; it animates only if m_onActivateMenu is still set from an
        /// earlier open.
        /// </summary>
        public void CloseMenuWithAnimation()
        {
            m_menuIsOpen = false;
            m_elapsedFrames = 0;
        }
        private void ShowButtons()
        {
            var lerpPercent = (float)m_elapsedFrames / m_interpolationFramesCount;
            var lerp = Vector3.Lerp(this.m_startPosition, this.m_endPosition, lerpPercent);
            
            for (var x = 0; x < m_sousCategory.Count; x++)
            {
                var subBtn = m_sousCategory[x];
                if (!subBtn.activeSelf)
                {
                    float applicationPercent = 0;
                    // Show thresholds spread from 0 to 1: with 4 children and 10 frames they are
                    // 0, 1/3, 2/3 and 1, so children appear at frames 0, 4, 7 and 10. A single
                    // child only takes the x == 0 path, so Count - 1 is never used as a divisor.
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
                    // Hide thresholds are reversed: the last child goes at 0 and the first at 1,
                    // so the row folds from its far end.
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

            // lerpPercent is read before the increment, so this holds on the frame where progress
            // first reaches 1, which ends the close.
            if (System.Math.Abs(lerpPercent - 1) < 0.001)
            {
                m_onActivateMenu = false;
            }

        }
        
        public void SetImage(Sprite sprite)
        {
            m_image.sprite = sprite;
        }

        public List<GameObject> GetSubButtons()
        {
            return m_sousCategory;
        }
    }
}
