/*
 * Edits a duplicate of a light hazard through name and description fields, a light dropdown and
 * two status dropdowns, and hands a further duplicate to the hazard editor on confirm. Initialize
 * sets the working item and the mode flags. OnEnable then fills the light list, which also picks
 * the status options, and then copies the item into the fields. OnDisable resets any preview and
 * drops the working item. The light dropdown maps index 0 to no light, indices 1 and 2 to fixed
 * special ids, and higher indices to API lights; every change of selection rebuilds the status
 * dropdowns to three choices for API lights or two for special ones.
 */
using System.Collections.Generic;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using static Script.Formation.Data.Aleas.RvAleaLightItem.OverrideLightActivationStatus;

namespace Script.Formation.IHM.Alea
{
    /// <summary>
    /// Light hazard editor; besides API lights it offers two special entries, "Global" and the
    /// localized user tablet.
    /// </summary>
    public class CreateOrEditLightAleaBehaviour : CreateOrEditAleaBaseClassBehaviour
    {
        [SerializeField] private TMP_Dropdown m_overrideLightActivationStatus;
        [SerializeField] private TMP_Dropdown m_overrideLightDeactivationStatus;
        [SerializeField] private TMP_Dropdown m_selectedLight;
        [SerializeField] private LocalizeScrollbarOptions m_localizeScrollbarOption; 

        /// <summary>
        /// Working copy that every UI read and write targets; it is null between FlushUi and the
        /// next Initialize or OnEnable.
        /// </summary>
        private RvAleaLightItem m_tempAleaLightItem;

        private void Awake()
        {
            // The handler is added in Awake and removed in OnDestroy.
            LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
            InitializeHazardTypeDropdownForApiLights();
            
            // Index 1 is Off and index 0 is On in the list order; FlushUi restores the same pair.
            m_overrideLightActivationStatus.SetValueWithoutNotify(1);
            m_overrideLightDeactivationStatus.SetValueWithoutNotify(0);

            // Registered after the initial setup, so only later selection changes rebuild the
            // status options, including the value assignment at the end of
            // FillLightDropdownOptions.
            m_selectedLight.onValueChanged.AddListener(InitializeHazardTypeDropdownBasedOnSelectedLight);
        }
        
        private void InitializeHazardTypeDropdownForApiLights()
        {
            m_overrideLightActivationStatus.ClearOptions();
            m_overrideLightDeactivationStatus.ClearOptions();

            List<string> enumStatuses = new List<string>
            {
                On.ToString(),
                Off.ToString(),
                Flickering.ToString()
            };

            m_overrideLightActivationStatus.AddOptions(enumStatuses);
            m_overrideLightDeactivationStatus.AddOptions(enumStatuses);
        }
        
        /// <summary>
        /// Special lights offer only On and Off; Flickering is dropped but indices 0 and 1 keep the
        /// same enum meaning.
        /// </summary>
        private void InitializeHazardTypeDropdownForSpecialLights()
        {
            m_overrideLightActivationStatus.ClearOptions();
            m_overrideLightDeactivationStatus.ClearOptions();

            List<string> enumStatuses = new List<string>
            {
                On.ToString(),
                Off.ToString()
            };

            m_overrideLightActivationStatus.AddOptions(enumStatuses);
            m_overrideLightDeactivationStatus.AddOptions(enumStatuses);
        }

        private void OnEnable()
        {
            if (m_tempAleaLightItem == null)
            {
                m_tempAleaLightItem = RvAleaLightItem.CreateNew();
                m_isAnUpdate = false;
                SetModifiableState();                
            }
            
            // Must run before FillUiBasedOnAlea: this call rebuilds the status options, and the
            // item's statuses are written into them only afterwards.
            FillLightDropdownOptions();
            FillUiBasedOnAlea();
            InitializeCreateOrEditButtons();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            FlushUi();            
        }

        private void OnDestroy()
        {
            // Detaches from the static locale event so it no longer calls into this destroyed
            // component.
            LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
        }

        public void Initialize(RvAleaLightItem lightItem, bool isEpisode)
        {
            // A null item means create mode; any other item is edited through its duplicate.
            m_isAnUpdate = lightItem != null;
            m_tempAleaLightItem = m_isAnUpdate ? (RvAleaLightItem) lightItem.Duplicate() : RvAleaLightItem.CreateNew();
            m_isAnEpisode = isEpisode;
            
            // Unlike the camera and fire panels, episode mode here leaves the edit button visible.
            SetModifiableState();
        }

        private void OnLocaleChanged(UnityEngine.Localization.Locale obj)
        {
            // Relabels option index 2 (the user tablet entry) when the language changes, because
            // it was localized when the list was built.
            m_localizeScrollbarOption.ChangeSpecificOptionLocal("Tablette", "User", 2);
        }

        public override void CreateOrEditAlea()
        {
            FillAleaBasedOnUi();
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea((RvAleaLightItem) m_tempAleaLightItem.Duplicate(), m_isAnUpdate);
            FlushUi();
        }

        /// <summary>
        /// Dropdown indices are cast directly to the enum, so with the two-option special list
        /// Flickering cannot be chosen.
        /// </summary>
        protected override void FillAleaBasedOnUi()
        {
            // Yields long.MinValue when "N/A" is selected.
            long lightId = GetCorrectLightIdBasedOnName();
            m_tempAleaLightItem.ModifyParameters(m_nameInputField.text, m_descriptionInputField.text, lightId,
                (RvAleaLightItem.OverrideLightActivationStatus) m_overrideLightActivationStatus.value,
                (RvAleaLightItem.OverrideLightActivationStatus) m_overrideLightDeactivationStatus.value);
        }

        protected override void FillUiBasedOnAlea()
        {
            m_nameInputField.text = m_tempAleaLightItem.Name;
            m_descriptionInputField.text = m_tempAleaLightItem.Description;
            m_overrideLightActivationStatus.value = (int) m_tempAleaLightItem.OverrideLightStatusOnActivation; 
            m_overrideLightDeactivationStatus.value = (int) m_tempAleaLightItem.OverrideLightStatusOnDeactivation; 
            m_editTitle.SetActive(m_isAnUpdate);
            m_createTitle.SetActive(!m_isAnUpdate);
        }

        protected override void FlushUi()
        {
            // Ends any preview of the working item before the reference is cleared; the null
            // checks allow a flush before the editor or its data is set.
            m_aleaEditorBehaviour?.FormationDataInUse?.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardReset, m_tempAleaLightItem);
            m_overrideLightActivationStatus.SetValueWithoutNotify(1);
            m_overrideLightDeactivationStatus.SetValueWithoutNotify(0);
            // Set without notify, so the selection listener does not rebuild the status options
            // during a flush.
            m_selectedLight.SetValueWithoutNotify(0);
            m_tempAleaLightItem = null;
            m_isAnUpdate = false;
        }

        public void Cancel()
        {
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea(null, false);
        }
        
        //---------- SPECIFIC ---------------
        
        private void FillLightDropdownOptions()
        {
            // Getting the light list
            m_selectedLight.ClearOptions();
            // Stays 0 ("N/A") when neither an API id nor a sentinel id matches the item.
            int lightOriginalIndex = 0;
            List<string> lights = new List<string>();
            
            lights.Add("N/A");
            lights.Add("Global");
            // The label is looked up in the "User" table when the list is built; OnLocaleChanged
            // refreshes this entry at index 2.
            lights.Add(LocalizationSettings.StringDatabase.GetLocalizedString("Tablette", "User"));

            // Indices 0 to 2 are fixed entries, so API light k (0-based) sits at index k + 3.
            var localIndex = 2;
            foreach (var light in GlobalManager.Instance.APIManager.GetAllAPILights())
            {
                localIndex++;
                long id = light.Item.GetApiId();
                lights.Add(id + " : " + light.Item.Name);

                // If two API lights share an id, the later one wins because each match overwrites
                // the index.
                if (m_tempAleaLightItem.LightId == id)
                    lightOriginalIndex = localIndex;
            }
            
            // The two sentinel ids map to the fixed entries: -543 is index 1 ("Global") and -544
            // is index 2 (tablet). Any change must also update GetCorrectLightIdBasedOnName.
            if (m_tempAleaLightItem.LightId == RvAleaLightItem.ALEA_ON_GLOBAL_LIGHT_ID)
                lightOriginalIndex = 1;
            else if (m_tempAleaLightItem.LightId == RvAleaLightItem.ALEA_ON_USER_LIGHT_ID)
                lightOriginalIndex = 2;
            
            // The status options are rebuilt to fit the chosen light before the selection is set.
            if(lightOriginalIndex == 1 || lightOriginalIndex == 2) 
                InitializeHazardTypeDropdownForSpecialLights();
            else
                InitializeHazardTypeDropdownForApiLights();
            
            // Options are added after the special entries and the loop, so each index matches the
            // positions counted above.
            m_selectedLight.AddOptions(lights);
            // Setting value raises onValueChanged, which rebuilds the status options again for the
            // same index.
            m_selectedLight.value = lightOriginalIndex;
        }

        /// <summary>
        /// Switching between special and API lights changes the option list, so the status
        /// dropdowns must be rebuilt.
        /// </summary>
        private void InitializeHazardTypeDropdownBasedOnSelectedLight(int newValue)
        {
            // Indices 1 and 2 are the special entries, and index 0 counts as an API light here, so
            // it keeps all three statuses.
            if (newValue == 1 || newValue == 2)
            {
                InitializeHazardTypeDropdownForSpecialLights();
                return;
            }
            
            InitializeHazardTypeDropdownForApiLights();
        }

        /// <summary>
        /// Maps the selection back to an id. For example, index 5 reads API light 2 and returns its
        /// API id.
        /// </summary>
        private long GetCorrectLightIdBasedOnName()
        {
            if (m_selectedLight.value <= 0)
                return long.MinValue;
            
            if (m_selectedLight.value == 1)
                return RvAleaLightItem.ALEA_ON_GLOBAL_LIGHT_ID;
            
            if (m_selectedLight.value == 2)
                return RvAleaLightItem.ALEA_ON_USER_LIGHT_ID;
            
            // Index minus 3 undoes the fixed-entry offset from FillLightDropdownOptions.
            var lightValue = GlobalManager.Instance.APIManager.GetAllAPILights()[m_selectedLight.value - 3];
            // An entry that tests false in the Unity bool check falls back to "no light" and does
            // not dereference it.
            if (!lightValue)
                return long.MinValue;
            return lightValue.Item.GetApiId();
        }
        
        private void SetModifiableState()
        {
            // The fields are locked only when an existing hazard is edited in an episode; new
            // hazards and edits outside episodes stay editable.
            var predicate = !m_isAnUpdate || !m_isAnEpisode;
            m_nameInputField.interactable = predicate;
            m_descriptionInputField.interactable = predicate;
            m_overrideLightActivationStatus.interactable = predicate;
            m_overrideLightDeactivationStatus.interactable = predicate;
            m_selectedLight.interactable = predicate;
        }

        protected override void Preview(bool activationStatus)
        {
            // Writes the unsaved UI values into the working copy first, so the preview reflects
            // what the user currently sees.
            FillAleaBasedOnUi();
            // Attaches the editor's formation data to the copy, and the same data later receives
            // HazardReset in FlushUi.
            m_tempAleaLightItem.SetFormationDataInUse(m_aleaEditorBehaviour.FormationDataInUse);
            m_tempAleaLightItem.FormationDataInUse.ProcessSerializableAction(activationStatus ? 
                FormationData.FormationSerializableAction.HazardActivation
                    : FormationData.FormationSerializableAction.HazardDeactivation, m_tempAleaLightItem);
        }
    }
}
