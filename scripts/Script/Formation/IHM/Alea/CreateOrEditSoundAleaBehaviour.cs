/*
 * Panel for creating or editing a sound alea, built like the signal panel. It edits a duplicate or
 * new item, commits a further duplicate to the editor, and resets preview and state in FlushUi.
 * The audio source dropdown lists the API's audio sources after an "N/A" entry. The two status
 * dropdowns list SoundActivationStatus values, and their indices are cast directly to that enum.
 * Awake fills the status options once, and OnEnable refills the audio sources and fields each time
 * the panel opens.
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
using ViSuSerializing;

namespace Script.Formation.IHM.Alea
{
    public class CreateOrEditSoundAleaBehaviour : CreateOrEditAleaBaseClassBehaviour
    {
        [SerializeField] private TMP_Dropdown m_overrideSoundActivationStatus;
        [SerializeField] private TMP_Dropdown m_overrideSoundDeactivationStatus;
        [SerializeField] private TMP_Dropdown m_selectedSound;

        private RvAleaSoundItem m_tempAleaSoundItem;

        #region Unity Override
        #region IniAndEnd

        /// <summary>
        /// The options are added in this order because FillAleaBasedOnUi casts a dropdown index
        /// straight to SoundActivationStatus. The order therefore has to follow the enum's
        /// underlying values. The defaults are index 2 (Stop) on activation and index 3
        /// (ReversedStatus) on deactivation.
        /// </summary>
        private void Awake()
        {
            m_overrideSoundActivationStatus.ClearOptions();
            m_overrideSoundDeactivationStatus.ClearOptions();
            List<string> enumValues = new List<string>
                                      {
                                          SoundActivationStatus.Unchanged.ToString(),
                                          SoundActivationStatus.Play.ToString(),
                                          SoundActivationStatus.Stop.ToString(),
                                          SoundActivationStatus.ReversedStatus.ToString()
                                      };
            m_overrideSoundActivationStatus.AddOptions(enumValues);
            m_overrideSoundDeactivationStatus.AddOptions(enumValues);
            m_overrideSoundActivationStatus.SetValueWithoutNotify(2);
            m_overrideSoundDeactivationStatus.SetValueWithoutNotify(3);
        }

        /// <summary>
        /// Keeps an item set by Initialize. Otherwise it starts a new item in create mode.
        /// </summary>
        private void OnEnable()
        {
            if (m_tempAleaSoundItem == null)
            {
                m_tempAleaSoundItem = RvAleaSoundItem.CreateNew();
                m_isAnUpdate        = false;
                SetModifiableState();
            }
            FillAudioSourceDropdownOptions();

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
        /// Unlike the signal panel, this does not toggle the edit button for episodes.
        /// </summary>
        public void Initialize(RvAleaSoundItem soundItem, bool isEpisode)
        {
            m_isAnUpdate = soundItem != null;

            m_tempAleaSoundItem = m_isAnUpdate ? (RvAleaSoundItem)soundItem.Duplicate() : RvAleaSoundItem.CreateNew();
            m_isAnEpisode = isEpisode;

            SetModifiableState();
        }

        #endregion

        #region Create or Edit

        public override void CreateOrEditAlea()
        {
            FillAleaBasedOnUi();

            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea((RvAleaSoundItem)m_tempAleaSoundItem.Duplicate(), m_isAnUpdate);

            FlushUi();
        }

        /// <summary>
        /// A status index maps one to one onto the enum. Example: deactivation dropdown at 3 gives
        /// (byte)3, which is SoundActivationStatus value 3. With N/A chosen, the audio source id is
        /// long.MinValue.
        /// </summary>
        protected override void FillAleaBasedOnUi()
        {
            long audioSourceId = GetCorrectAudioSourceIdBasedOnName();

            m_tempAleaSoundItem.ModifyParameters(m_nameInputField.text,
                                                 m_descriptionInputField.text,
                                                 audioSourceId,
                                                 (SoundActivationStatus)(byte)m_overrideSoundActivationStatus.value,
                                                 (SoundActivationStatus)(byte)m_overrideSoundDeactivationStatus.value);
        }

        protected override void FillUiBasedOnAlea()
        {
            m_nameInputField.text                  = m_tempAleaSoundItem.Name;
            m_descriptionInputField.text           = m_tempAleaSoundItem.Description;

            // Setting value, unlike SetValueWithoutNotify, fires the dropdowns' change events.
            m_overrideSoundActivationStatus.value         = (int) m_tempAleaSoundItem.SoundStatusOnActivation;
            m_overrideSoundDeactivationStatus.value       = (int) m_tempAleaSoundItem.SoundStatusOnDeactivation;

            m_editTitle.SetActive(m_isAnUpdate);
            m_createTitle.SetActive(!m_isAnUpdate);
        }

        /// <summary>
        /// Restores the same status defaults that Awake sets, then clears the item so the next
        /// opening starts fresh.
        /// </summary>
        protected override void FlushUi()
        {
            m_aleaEditorBehaviour?.FormationDataInUse?.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardReset, m_tempAleaSoundItem);
            m_overrideSoundActivationStatus.SetValueWithoutNotify(2);
            m_overrideSoundDeactivationStatus.SetValueWithoutNotify(3);

            m_selectedSound.SetValueWithoutNotify(0);
            
            m_tempAleaSoundItem  = null;
            m_isAnUpdate         = false;
        }

        public void Cancel()
        {
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea(null, false);
        }

        #endregion

        #region AudioSources

        /// <summary>
        /// Labels read "id : name", for example "12 : Radio". The option for source i sits at index
        /// i + 1 after "N/A". The dropdown selects the source whose API id matches the item, or 0
        /// if none matches.
        /// </summary>
        private void FillAudioSourceDropdownOptions()
        {
            m_selectedSound.ClearOptions();

            int activationCurrIndex = 0;
            int cpt                 = 0;
            List<AudioSourceObjectBehaviour> audioSourcesFromApi = GlobalManager.Instance.APIManager.GetAllAPIAudioSources();

            List<String> options = new List<String> {"N/A"};
            foreach (AudioSourceObjectBehaviour audioSource in audioSourcesFromApi)
            {
                cpt++;
                long audioSourceId = audioSource.Item.GetApiId();
                options.Add(audioSourceId + " : " + audioSource.Item.Name);
                if (m_tempAleaSoundItem.AudioSourceId == audioSourceId)
                {
                    activationCurrIndex = cpt;
                }
            }

            m_selectedSound.AddOptions(options);
            m_selectedSound.value = activationCurrIndex;
        }

        /// <summary>
        /// long.MinValue stands for no source, either because N/A is selected or because the list
        /// entry is null or fails its bool check. The list must still be in the order it had when
        /// the dropdown was filled.
        /// </summary>
        private long GetCorrectAudioSourceIdBasedOnName()
        {
            if (m_selectedSound.value <= 0)
            {
                return long.MinValue;
            }

            AudioSourceObjectBehaviour audioSource = GlobalManager.Instance.APIManager.GetAllAPIAudioSources()[m_selectedSound.value - 1];
            if (!audioSource)
            {
                return long.MinValue;
            }
            return audioSource.Item.GetApiId();
        }

        #endregion AudioSources

        #region Others
        #region IHM Field

        /// <summary>
        /// A new item, or an update outside an episode, stays editable. Only an update inside an
        /// episode locks every field.
        /// </summary>
        private void SetModifiableState()
        {
            bool state = !m_isAnUpdate || !m_isAnEpisode;

            m_nameInputField.interactable                = state;
            m_descriptionInputField.interactable         = state;
            m_overrideSoundActivationStatus.interactable = state;
            m_overrideSoundDeactivationStatus.interactable = state;
            m_selectedSound.interactable                 = state;
        }

        #endregion
        #region Formation in Viz3D

        /// <summary>
        /// Writes the current form into the temporary item and activates or deactivates that sound
        /// alea in the editor's formation. FlushUi later undoes this with HazardReset.
        /// </summary>
        protected override void Preview(bool activationStatus)
        {
            FillAleaBasedOnUi();

            m_tempAleaSoundItem.SetFormationDataInUse(m_aleaEditorBehaviour.FormationDataInUse);
            m_tempAleaSoundItem.FormationDataInUse.ProcessSerializableAction(activationStatus
                                                                                 ? FormationData.FormationSerializableAction.HazardActivation 
                                                                                 : FormationData.FormationSerializableAction.HazardDeactivation, m_tempAleaSoundItem);
        }

        #endregion
        #endregion
    }
}
