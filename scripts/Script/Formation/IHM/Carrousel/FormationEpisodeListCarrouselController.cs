/*
 * Shows the steps of a formation in a five-slot carousel. Slot 00 holds the step just before the
 * leftmost visible one, and slots 01 to 04 hold up to four steps starting at it. Each arrow plays
 * an Animator slide, waits for it to end, shifts the leftmost index by one, reloads the slots, and
 * recomputes which slots and arrows are active. GetClickedEpisode maps a clicked slot back to a
 * step through the same index.
 */
using System.Collections;
using System.Collections.Generic;
using Script.Formation.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Formation.IHM.Carrousel
{
    public class FormationEpisodeListCarrouselController : MonoBehaviour
    {
        [SerializeField] private Animator m_carrouselAnimator;

        [SerializeField] private FormationEpisodeCarrouselItem m_episodeItem00;
        [SerializeField] private FormationEpisodeCarrouselItem m_episodeItem01;
        [SerializeField] private FormationEpisodeCarrouselItem m_episodeItem02;
        [SerializeField] private FormationEpisodeCarrouselItem m_episodeItem03;
        [SerializeField] private FormationEpisodeCarrouselItem m_episodeItem04;

        [SerializeField] private Button m_btnLeft;
        [SerializeField] private Button m_btnRight;

        private readonly string NAME_TRIGGER_ANIM_LEFT = "Left";
        private readonly string NAME_TRIGGER_ANIM_RIGHT = "Right";

        private readonly string NAME_ANIMATION_ANIM_LEFT = "EpisodesListCarrouselLeft";
        private readonly string NAME_ANIMATION_ANIM_RIGHT = "EpisodesListCarrouselRight";

        /// <summary>
        /// This is the index of the step shown in slot 01. The arrow rules never move it beyond
        /// Count minus 3.
        /// </summary>
        private int m_indexOfLeftMostEpisodeInCarrousel = 0;
        private List<FormationStep> m_currentListEpisodes = new List<FormationStep>();

        public void LoadEpisodes(FormationUnit formation)
        {
            // The formation's own list is stored, not a copy, and the view restarts at its first
            // step.
            m_currentListEpisodes = formation.m_steps;
            m_indexOfLeftMostEpisodeInCarrousel = 0;

            HideShowCarrouselItemsBasedOnCurrentEpisodeIndex();
            LoadCarrouselItemsDataBasedOnCurrentEpisodeIndex();
        }

        private void HideShowCarrouselItemsBasedOnCurrentEpisodeIndex()
        {
            // All slots are hidden first and then re-enabled by how many steps remain from the
            // leftmost index. With 6 steps and index 1, 5 remain, so slots 01 to 04 show, and slot
            // 00 shows because there are more than 3 steps and the index is above 0.
            m_episodeItem00.gameObject.SetActive(false);
            m_episodeItem01.gameObject.SetActive(false);
            m_episodeItem02.gameObject.SetActive(false);
            m_episodeItem03.gameObject.SetActive(false);
            m_episodeItem04.gameObject.SetActive(false);

            EnableDisableArrowButtonsBasedOnCurrentEpisodeIndex();

            if (m_currentListEpisodes.Count > 0)
                m_episodeItem01.gameObject.SetActive(true);
            if (m_currentListEpisodes.Count - m_indexOfLeftMostEpisodeInCarrousel > 1)
                m_episodeItem02.gameObject.SetActive(true);
            if (m_currentListEpisodes.Count - m_indexOfLeftMostEpisodeInCarrousel > 2)
                m_episodeItem03.gameObject.SetActive(true);
            if (m_currentListEpisodes.Count - m_indexOfLeftMostEpisodeInCarrousel > 3)
                m_episodeItem04.gameObject.SetActive(true);
            if (m_currentListEpisodes.Count > 3 && m_indexOfLeftMostEpisodeInCarrousel > 0)
                m_episodeItem00.gameObject.SetActive(true);
        }

        private void EnableDisableArrowButtonsBasedOnCurrentEpisodeIndex()
        {
            // Left is enabled whenever an earlier step exists. Right needs more than 3 steps from
            // the leftmost index: with 6 steps it is enabled at index 0, 1 and 2 but not at 3,
            // where slots 01 to 03 show the last three steps.
            if (m_indexOfLeftMostEpisodeInCarrousel == 0)
                m_btnLeft.interactable = false;
            else
                m_btnLeft.interactable = true;
         
            if (m_currentListEpisodes.Count - m_indexOfLeftMostEpisodeInCarrousel > 3)
                m_btnRight.interactable = true;
            else
                m_btnRight.interactable = false;
        }

        private void LoadCarrouselItemsDataBasedOnCurrentEpisodeIndex()
        {
            // Slots whose index would fall outside the list keep their previous data; the
            // visibility method hides exactly those slots.
            if (m_currentListEpisodes.Count == 0)
                return;

            if (m_indexOfLeftMostEpisodeInCarrousel > 0)
                m_episodeItem00.Initialize(m_currentListEpisodes[m_indexOfLeftMostEpisodeInCarrousel - 1]);
            
            if (m_indexOfLeftMostEpisodeInCarrousel < m_currentListEpisodes.Count)
                m_episodeItem01.Initialize(m_currentListEpisodes[m_indexOfLeftMostEpisodeInCarrousel]);
            
            if (m_indexOfLeftMostEpisodeInCarrousel + 1 < m_currentListEpisodes.Count)
                m_episodeItem02.Initialize(m_currentListEpisodes[m_indexOfLeftMostEpisodeInCarrousel + 1]);
            
            if (m_indexOfLeftMostEpisodeInCarrousel + 2 < m_currentListEpisodes.Count)
                m_episodeItem03.Initialize(m_currentListEpisodes[m_indexOfLeftMostEpisodeInCarrousel + 2]);
            
            if (m_indexOfLeftMostEpisodeInCarrousel + 3 < m_currentListEpisodes.Count)
                m_episodeItem04.Initialize(m_currentListEpisodes[m_indexOfLeftMostEpisodeInCarrousel + 3]);
        }

        IEnumerator RoutineButtonArrow(string btnName)
        {
            // Both arrows stay locked for the whole animation and are re-enabled only by the final
            // recompute.
            m_btnLeft.interactable = false;
            m_btnRight.interactable = false;
            
            if (btnName == NAME_TRIGGER_ANIM_LEFT)
            {
                // Clears any pending opposite trigger so that only the requested slide is queued.
                m_carrouselAnimator.ResetTrigger(NAME_TRIGGER_ANIM_RIGHT);
                m_carrouselAnimator.SetTrigger(NAME_TRIGGER_ANIM_LEFT);
            }
            else
            {
                m_carrouselAnimator.ResetTrigger(NAME_TRIGGER_ANIM_LEFT);
                m_carrouselAnimator.SetTrigger(NAME_TRIGGER_ANIM_RIGHT);
            }

            //Attends que l'animation commence
            yield return new WaitUntil(() => m_carrouselAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime <= 1);

            //Verifie que l'animation est celle que l'on attend
            if (btnName == NAME_TRIGGER_ANIM_LEFT)
            {
                // Waits until the expected state is playing, so the end check below does not read
                // the time of the previous state.
                yield return new WaitUntil(() => m_carrouselAnimator.GetCurrentAnimatorStateInfo(0).IsName(NAME_ANIMATION_ANIM_LEFT));
            }
            else
            {
                yield return new WaitUntil(() =>m_carrouselAnimator.GetCurrentAnimatorStateInfo(0).IsName(NAME_ANIMATION_ANIM_RIGHT));
            }

            //Attends que l'animation finisse
            yield return new WaitUntil(() => m_carrouselAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.98f);

            // The slide counts as finished at 0.98 of the state's normalized time. The Left slide
            // then moves the view one step later in the list, and the Right slide moves it one
            // step earlier.
            if (btnName == NAME_TRIGGER_ANIM_LEFT)
                m_indexOfLeftMostEpisodeInCarrousel++;
            else
                m_indexOfLeftMostEpisodeInCarrousel--;
            
            // Data is loaded before visibility is recomputed, so newly shown slots already hold
            // their step.
            LoadCarrouselItemsDataBasedOnCurrentEpisodeIndex();
            HideShowCarrouselItemsBasedOnCurrentEpisodeIndex();
        }

        /// <summary>
        /// The left arrow plays the Right slide, which moves the view back one step; the right
        /// arrow plays the Left slide and moves it forward.
        /// </summary>
        public void BtnCarrouselLeftArrow()
        {
            StartCoroutine(RoutineButtonArrow(NAME_TRIGGER_ANIM_RIGHT));
        }

        public void BtnCarrouselRightArrow()
        {
            StartCoroutine(RoutineButtonArrow(NAME_TRIGGER_ANIM_LEFT));
        }

        /// <summary>
        /// The clicked slot number is an offset from the leftmost index. A sum outside the list
        /// throws from the List indexer.
        /// </summary>
        public FormationStep GetClickedEpisode(int indexClickedBox)
        {
            return m_currentListEpisodes[m_indexOfLeftMostEpisodeInCarrousel + indexClickedBox];
        }
    }
}
