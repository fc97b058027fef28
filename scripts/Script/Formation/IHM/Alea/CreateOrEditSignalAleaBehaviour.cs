/*
 * Panel for creating or editing a signal alea. The form always works on m_tempAleaSignalItem, a
 * duplicate or a new item, never on the caller's instance. Initialize may set that item before the
 * panel is enabled. OnEnable creates one if none exists, then fills the two signal dropdowns and
 * the text fields. CreateOrEditAlea and Preview read the UI back into the temporary item. FlushUi,
 * run after a commit and on disable, resets any previewed hazard and clears the item, so the next
 * opening starts in create mode unless Initialize is called again.
 */
using System;
using System.Collections.Generic;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.General.Managers;
using Script.GalmeNoAPI;
using Script.ViSuAPI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Formation.IHM.Alea
{
    public class CreateOrEditSignalAleaBehaviour : CreateOrEditAleaBaseClassBehaviour
    {
        [SerializeField] private TMP_Dropdown m_signalOnActivationDropdown;
        [SerializeField] private TMP_Dropdown m_signalOnDeactivationDropdown;

        private RvAleaSignalItem m_tempAleaSignalItem;

        #region Unity Override
        #region IniAndEnd

        /// <summary>
        /// A temporary item that is already set means Initialize ran first, and its values are
        /// kept. Otherwise the panel opens in create mode.
        /// </summary>
        private void OnEnable()
        {
            if (m_tempAleaSignalItem == null)
            {
                m_tempAleaSignalItem = RvAleaSignalItem.CreateNew();
                m_isAnUpdate = false;
                SetModifiableState();
            }
            FillSignalDropdownOptions();

            FillUiBasedOnAlea();
            InitializeCreateOrEditButtons();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            FlushUi();
        }

        #endregion

        #endregion

        #region MonoBehaviour

        /// <summary>
        /// The UI is filled only in OnEnable. Calling this while the panel is already enabled does
        /// not refresh the fields.
        /// </summary>
        public void Initialize(RvAleaSignalItem signalAleaItem, bool isEpisode)
        {
            m_isAnUpdate = signalAleaItem != null;
            m_tempAleaSignalItem = m_isAnUpdate ? (RvAleaSignalItem)signalAleaItem.Duplicate() : RvAleaSignalItem.CreateNew();
            m_isAnEpisode = isEpisode;

            // In an episode the fields are locked for updates (SetModifiableState disables them
            // when m_isAnUpdate is true) and the edit button is hidden; elsewhere they are unlocked.
            SetModifiableState();
            m_editAleaButton.SetActive(!isEpisode);
        }

        #endregion

        #region Create or Edit

        public override void CreateOrEditAlea()
        {
            FillAleaBasedOnUi();

            // A second duplicate goes to the editor, so the editor's copy stays separate from the
            // temporary item that FlushUi then sets to null.
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea((RvAleaSignalItem)m_tempAleaSignalItem.Duplicate(), m_isAnUpdate);

            FlushUi();
        }

        protected override void FillAleaBasedOnUi()
        {
            (string signalOnActivationId, string signalOnDeactivationId) = GetSignalsBasedOnDropdownsIndex();

            m_tempAleaSignalItem.ModifyParameters(m_nameInputField.text,
                                                  m_descriptionInputField.text,
                                                  signalOnActivationId,
                                                  signalOnDeactivationId);
        }

        protected override void FillUiBasedOnAlea()
        {
            m_nameInputField.text        = m_tempAleaSignalItem.Name;
            m_descriptionInputField.text = m_tempAleaSignalItem.Description;

            m_editTitle.SetActive(m_isAnUpdate);
            m_createTitle.SetActive(!m_isAnUpdate);
        }

        /// <summary>
        /// HazardReset undoes anything Preview activated. The null-conditional calls skip the reset
        /// when there is no editor or formation.
        /// </summary>
        protected override void FlushUi()
        {
            m_aleaEditorBehaviour?.FormationDataInUse?.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardReset, m_tempAleaSignalItem);
            m_signalOnActivationDropdown.SetValueWithoutNotify(0);
            m_signalOnDeactivationDropdown.SetValueWithoutNotify(0);

            // Clearing the item makes the next OnEnable create a new one.
            m_tempAleaSignalItem = null;
            m_isAnUpdate         = false;
        }

        public void Cancel()
        {
            // Passing null tells the editor nothing was created or edited.
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea(null, false);
        }

        #endregion

        #region Signals

        /// <summary>
        /// Index 0 is always "N/A", and signal i of the API list sits at index i + 1. Example:
        /// signals s1 and s2 with an activation id of "s2" give options N/A, s1's name, s2's name,
        /// and the activation dropdown is set to 2. An id that is not found leaves the dropdown at
        /// 0. If two signals share an id, the later one wins.
        /// </summary>
        private void FillSignalDropdownOptions()
        {
            m_signalOnActivationDropdown.ClearOptions();
            m_signalOnDeactivationDropdown.ClearOptions();

            int        activationCurrIndex   = 0;
            int        deactivationCurrIndex = 0;
            int        cpt                   = 0;
            List<Signal> signalsFromApi      = GlobalManager.Instance.APIManager.Signals;

            List<String> options = new List<String> { "N/A" };
            foreach (Signal signal in signalsFromApi)
            {
                cpt++;
                string signalId = signal.Id;
                if (m_tempAleaSignalItem.SignalActivationId == signalId)
                {
                    activationCurrIndex = cpt;
                }
                if (m_tempAleaSignalItem.SignalDeactivationId == signalId)
                {
                    deactivationCurrIndex = cpt;
                }
                options.Add(signal.Name);
            }

            m_signalOnActivationDropdown.AddOptions(options);
            m_signalOnDeactivationDropdown.AddOptions(options);

            m_signalOnActivationDropdown.SetValueWithoutNotify(activationCurrIndex);
            m_signalOnDeactivationDropdown.SetValueWithoutNotify(deactivationCurrIndex);
        }

        /// <summary>
        /// Reverses the +1 offset from FillSignalDropdownOptions. The API signal list must still be
        /// in the order it had when the dropdowns were filled. N/A gives an empty id.
        /// </summary>
        private (string activationSignal, string deactivationSignal) GetSignalsBasedOnDropdownsIndex()
        {
            string       activationSignal = "";
            string       deactivationSignal = "";
            List<Signal> signalsFromApi   = GlobalManager.Instance.APIManager.Signals;

            if (m_signalOnActivationDropdown.value != 0)
            {
                activationSignal = signalsFromApi[m_signalOnActivationDropdown.value - 1].Id;
            }
            
            if (m_signalOnDeactivationDropdown.value != 0)
            {
                deactivationSignal = signalsFromApi[m_signalOnDeactivationDropdown.value - 1].Id;
            }

            return (activationSignal, deactivationSignal);
        }

        #endregion

        #region Others
        #region IHM Field

        private void SetModifiableState()
        {
            // Fields are editable except in an episode, where an existing incident is shown read-only.
            bool state = !m_isAnUpdate || !m_isAnEpisode;

            m_nameInputField.interactable                 = state;
            m_descriptionInputField.interactable          = state;
            m_signalOnActivationDropdown.interactable   = state;
            m_signalOnDeactivationDropdown.interactable = state;
        }

        #endregion
        #region Formation in Viz3D

        /// <summary>
        /// The form's current values are written into the temporary item, and the editor's
        /// formation then activates or deactivates it live. FlushUi resets the preview afterwards.
        /// </summary>
        protected override void Preview(bool activationStatus)
        {
            FillAleaBasedOnUi();

            m_tempAleaSignalItem.SetFormationDataInUse(m_aleaEditorBehaviour.FormationDataInUse);
            m_tempAleaSignalItem.FormationDataInUse.ProcessSerializableAction(activationStatus
                                                                                  ? FormationData.FormationSerializableAction.HazardActivation 
                                                                                  : FormationData.FormationSerializableAction.HazardDeactivation, m_tempAleaSignalItem);
        }

        #endregion
        #endregion
    }
}
