/*
 * Base for the create-or-edit hazard panels. Its shared fields hold the name and description
 * inputs, the editor to report to, and the buttons and titles that switch between create and edit.
 * Subclasses must override FillAleaBasedOnUi, FillUiBasedOnAlea, FlushUi and Preview, because the
 * base versions throw NotImplementedException, and CreateOrEditAlea calls the first of them.
 */
using System;
using Script.IHM;
using Script.IHM.Scroll;
using TMPro;
using UnityEngine;

namespace Script.Formation.IHM.Alea
{
    public class CreateOrEditAleaBaseClassBehaviour : MonoBehaviour
    {
        [SerializeField] protected TMP_InputField m_nameInputField;
        [SerializeField] protected TMP_InputField m_descriptionInputField;
        [SerializeField] protected AleaEditorBehaviour m_aleaEditorBehaviour;
        [SerializeField] protected CustomButtonBoolean m_previewAleaButton;

        [SerializeField] protected GameObject m_createNewAleaButton;
        [SerializeField] protected GameObject m_editAleaButton;

        [SerializeField] protected GameObject m_editTitle;
        [SerializeField] protected GameObject m_createTitle;
        [SerializeField] protected GameObject m_warningReferenceNotFoundGo;

        protected bool m_isAnUpdate;
        protected bool m_isAnEpisode;

        /// <summary>
        /// Preview is subscribed once here, so the preview button reaches the subclass override.
        /// </summary>
        void Start()
        {
            m_previewAleaButton.OnChangedState += Preview;
        }

        public virtual void CreateOrEditAlea()
        {
            FillAleaBasedOnUi();
        }

        protected void InitializeCreateOrEditButtons()
        {
            // The create button shows for any new hazard and the edit button only for an update
            // outside an episode, so an update inside an episode shows neither.
            m_createNewAleaButton.SetActive(!m_isAnUpdate);
            m_editAleaButton.SetActive(m_isAnUpdate && !m_isAnEpisode);
        }

        protected virtual void FillAleaBasedOnUi()
        {
            throw new NotImplementedException();
        }

        protected virtual void FillUiBasedOnAlea()
        {
            throw new NotImplementedException();
        }

        protected virtual void FlushUi()
        {
            throw new NotImplementedException();
        }

        protected virtual void Preview(bool activationStatus)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Leaving the panel turns the preview button off.
        /// </summary>
        protected virtual void OnDisable()
        {
            m_previewAleaButton.SetState(false);
        }
    }
}
