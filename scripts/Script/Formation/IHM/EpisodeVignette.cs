/*
 * A scroll-list tile for one formation step that shows or hides its editing controls according to
 * the menu's formation mode. On enable it subscribes to the static mode-change event and applies
 * the current mode at once. On disable it unsubscribes, so inactive tiles ignore mode changes.
 * Deleting removes the step from its parent unit and then asks the global manager to drop the
 * tile. The access button hands the step to the menu.
 */
using System;
using System.Collections.Generic;
using Script.AbstractClasses;
using Script.Formation.Data;
using Script.General.Managers;
using Script.IHM.Scroll;
using UnityEngine;

namespace Script.Formation.IHM
{
    public class EpisodeVignette : ViewportVignettes
    {   
        [SerializeField]
        private ScrollDisabler m_scrollDisabler;
        [SerializeField]
        private List<GameObject> m_listGOsToHideFormationPlayingMode;

        /// <summary>
        /// Casts TargetObject, so this throws InvalidCastException when the target is not a
        /// FormationStep.
        /// </summary>
        public FormationStep RefEpisode => (FormationStep)TargetObject;

        /// <summary>
        /// This is null when m_menu is not a FormationMenu. HideShowControlsBasedOnFormationMode
        /// then returns early, but BtnAccedeEpisode would throw NullReferenceException.
        /// </summary>
        FormationMenu m_myMenuImplementationFormationMenu => m_menu as FormationMenu;



        private void OnEnable()
        {
            FormationMenu.OnFormationModeChanged += HideShowControlsBasedOnFormationMode;
            // The mode is applied right away because it may have changed while the tile was
            // inactive and unsubscribed.
            HideShowControlsBasedOnFormationMode();
        }
        
        private void OnDisable()
        {
            FormationMenu.OnFormationModeChanged -= HideShowControlsBasedOnFormationMode;
        }

        public override void ConfirmDeleteTarget()
        {

            RefEpisode.ParentFormationUnit.RemoveEpisode(RefEpisode);
            // If VignetteGestionManager is null, the step is still removed from its unit but the
            // tile remains.
            GlobalManager.Instance.VignetteGestionManager?.DeleteVignetteEpisode(this);

        }

        public void HideShowControlsBasedOnFormationMode()
        {
            if (m_myMenuImplementationFormationMenu == null)
            {
                return;
            }
            switch (m_myMenuImplementationFormationMenu.GetFormationMode())
            {
                case FormationMenu.FormationMode.Edit:
                    // In Edit mode the controls are shown and registered with the scroll disabler.
                    // Play reverses both steps, so the registered list always matches the visible
                    // controls.
                    foreach (GameObject toHide in m_listGOsToHideFormationPlayingMode)
                    {
                        toHide.SetActive(true);
                        m_scrollDisabler.AddButtonToButtonList(toHide);
                    }
                    break;
                case FormationMenu.FormationMode.Play:
                    foreach (GameObject toHide in m_listGOsToHideFormationPlayingMode)
                    {
                        toHide.SetActive(false);
                        m_scrollDisabler.RemoveButtonFomButtonList(toHide);
                    }
                    break;
                default:
                    // Any other enum value throws.
                    throw new ArgumentOutOfRangeException();
            }

        }

       

        public void BtnAccedeEpisode()
        {
            m_myMenuImplementationFormationMenu.OpenEpisode(RefEpisode);
        }
    }
}
