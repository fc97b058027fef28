/*
 * Shows one formation step as a carousel entry: Initialize copies the step's name into the text
 * label and sets nothing else, the preview image included.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Script.Formation.Data;

namespace Script.Formation.IHM.Carrousel
{
    public class FormationEpisodeCarrouselItem : MonoBehaviour
    {
        #region Members

        [SerializeField] private TMP_Text m_textEpisodeName;
        [SerializeField] private Image m_imagePreviewComponent;

        #endregion

        #region Methods

        public void Initialize(FormationStep episode)
        {
            m_textEpisodeName.text = episode.GetName();
        }

        #endregion
    }
}
