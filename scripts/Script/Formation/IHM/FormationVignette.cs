/*
 * Vignette for one formation in the formations list. While enabled it follows FormationMenu's
 * static mode-change event, showing its editing controls in Edit mode and hiding them in Play
 * mode, and keeps the scroll disabler's button list in step. Opening and deleting check the
 * formation's resource-file lock first and report a locked formation through a localized
 * notification.
 */
#region

using System;
using System.Collections.Generic;
using Script.AbstractClasses;
using Script.Formation.Data;
using Script.General.Managers;
using Script.IHM.Scroll;
using UnityEngine;

#endregion

namespace Script.Formation.IHM
{
    public class FormationVignette : ViewportVignettes
    {
        #region MEMBERS

        [SerializeField] private ScrollDisabler m_scrollDisabler;
        
        /// <summary>
        /// Each of these is also added to or removed from the scroll disabler's button list as it
        /// is shown or hidden.
        /// </summary>
        [SerializeField] private List<GameObject> m_listGOsToHideFormationPlayingMode;

        #endregion

        #region GETTERS

        public FormationUnit RefFormation => (FormationUnit)TargetObject;

        FormationMenu m_myMenuImplementationFormationMenu => (FormationMenu) m_menu;

        #endregion


        #region MONOBEHAVIOUR METHODS

        /// <summary>
        /// Applies the current mode at once, since the event only reports later changes.
        /// </summary>
        private void OnEnable()
        {
            FormationMenu.OnFormationModeChanged += HideShowControlsBasedOnFormationMode;

            HideShowControlsBasedOnFormationMode();
        }
        private void OnDisable()
        {
            FormationMenu.OnFormationModeChanged -= HideShowControlsBasedOnFormationMode;
        }

        #endregion

        #region VIGNETTE

        /// <summary>
        /// Only the lock holder can delete. Order: the menu first checks whether to unload the
        /// formation, then the vignette is removed from the manager (skipped if there is no
        /// manager), and only then is the formation data deleted.
        /// </summary>
        public override void ConfirmDeleteTarget()
        {
            if (!RefFormation.GetParentResFile().IsLockedByMe())
            {
                NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Tablette", "FormationLocked"));
                return;
            }
            
            //Formation will be Unloaded if we deleted it.
            m_myMenuImplementationFormationMenu.
                CheckIfUnloadCurrentFormation(RefFormation);
                
            
            GlobalManager.Instance.VignetteGestionManager?.DeleteVignetteFormation(this);
            
            RefFormation.DeleteFormation();
        }

        public void SetFormation(FormationUnit formationUnit)
        {
            TargetObject = formationUnit;
        }

        public void HideShowControlsBasedOnFormationMode()
        {
            // A vignette not yet attached to a menu keeps its controls as they are; any mode other
            // than Edit or Play throws.
            if (m_myMenuImplementationFormationMenu == null) return;

            switch (m_myMenuImplementationFormationMenu.GetFormationMode())
            {
                case FormationMenu.FormationMode.Edit:
                    foreach (GameObject go in m_listGOsToHideFormationPlayingMode)
                    {
                        go.SetActive(true);
                        m_scrollDisabler.AddButtonToButtonList(go);
                    }

                    break;

                case FormationMenu.FormationMode.Play:
                    foreach (GameObject go in m_listGOsToHideFormationPlayingMode)
                    {
                        go.SetActive(false);
                        m_scrollDisabler.RemoveButtonFomButtonList(go);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #region Respond to user inputs

        /// <summary>
        /// On the piloting tablet the formation opens without the lock check; elsewhere it opens
        /// only when this user holds the resource file's lock.
        /// </summary>
        public void BtnAccederFormation()
        {
            //If not using tablet, check read-only.
            if (!m_myMenuImplementationFormationMenu.GetIsTabletPilotage() &&
                !RefFormation.GetParentResFile().IsLockedByMe())
            {
                NotificationManager.Get().CreateNotification(LocalizationUtil.GetLocalizedString("Tablette", "FormationLocked"));
                return;
            }
            
            m_myMenuImplementationFormationMenu.OpenFormation(RefFormation);
        }

        public void Button3Points()
        {
            //Open Dropdown to pick DELETE ! CAREFUL ! 
            if (m_myMenuImplementationFormationMenu != null)
            {
                m_myMenuImplementationFormationMenu.OnButton3PointsForVignettes(this);
            }
        }

        #endregion

        #endregion
    }
}
