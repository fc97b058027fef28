/*
 * Each frame, sets the rect's horizontal size to the sum of the two text components' preferred
 * widths.
 */
using TMPro;
using UnityEngine;

namespace Script
{
    public class SizeFitterThroughChildren : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI m_children1;
        [SerializeField] private TextMeshProUGUI m_children2;
        [SerializeField] private RectTransform m_transform;

        private void Update()
        {
            float sizeX = m_children1.preferredWidth;
            // Despite its name, sizeY is the second text's width; for example, widths 120 and 80
            // give 200.
            float sizeY = m_children2.preferredWidth;
            m_transform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sizeX + sizeY);
        }

        /// <summary>
        /// This has no effect and does not change the GameObject's active state.
        /// </summary>
        public void SetActive(bool isActive)
        {
        }
    }
}
