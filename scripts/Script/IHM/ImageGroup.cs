/*
 * Highlights one Image of a list at a time and gives the previous one back its own color, with
 * m_savedColor holding the current image's original color. Example: A (red) is selected; choosing
 * B (blue) turns A red again, saves blue and paints B with m_selectedColor. Images outside the
 * list are ignored.
 */
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace Script.IHM
{
    public class ImageGroup : MonoBehaviour
    {
        [SerializeField] private List<Image> m_imageList;
        [SerializeField] private Image m_currentImage;
        [SerializeField] private Color m_selectedColor;
        [SerializeField] private Color m_savedColor;


        void Start()
        {
            if (m_imageList.IsNullOrEmpty())
            {
                return;
            }

            if (!m_currentImage)
            {
                m_currentImage = m_imageList[0];
            }
            
            m_savedColor = m_currentImage.color;
            m_currentImage.color = m_selectedColor;
        }


        public void ChangeColorToSelected(Image image)
        {
            if (!m_imageList.Contains(image))
            {
                return;
            }

            m_currentImage.color = m_savedColor;
            m_savedColor = image.color;
            image.color = m_selectedColor;
            m_currentImage = image;
        }
    }
}
