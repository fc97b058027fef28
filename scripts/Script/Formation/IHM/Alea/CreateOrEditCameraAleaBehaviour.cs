/*
 * Edits a camera hazard through a form panel. Initialize, or OnEnable when nothing was
 * initialized, sets a working item. OnEnable then fills the camera list and the fields from that
 * item. CreateOrEditAlea and Preview write the form back into the working item. FlushUi runs after
 * a save and on disable: it resets the previewed hazard, clears the fields and drops the item, so
 * the next opening starts as a creation unless Initialize runs again.
 */
using System.Collections.Generic;
using Script.Formation.Data;
using Script.Formation.Data.Aleas;
using Script.General;
using Script.General.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Script.Formation.Data.Aleas.RvAleaCameraItem.OverrideCameraActivationStatus;

namespace Script.Formation.IHM.Alea
{
    public class CreateOrEditCameraAleaBehaviour : CreateOrEditAleaBaseClassBehaviour
    {
        [SerializeField] private TMP_Dropdown m_overrideCameraActivationStatus;
        [SerializeField] private TMP_Dropdown m_overrideCameraDeactivationStatus;
        [SerializeField] private TMP_Dropdown m_selectedCamera;

        /// <summary>
        /// Null between sessions, which is how OnEnable tells that Initialize did not run before
        /// enabling.
        /// </summary>
        private RvAleaCameraItem m_tempAleaCameraItem;

        private void Awake()
        {
            m_overrideCameraActivationStatus.ClearOptions();
            m_overrideCameraDeactivationStatus.ClearOptions();

            // The casts in FillAleaBasedOnUi and FillUiBasedOnAlea treat a dropdown index as the
            // enum value, so these entries must follow the enum's own order.
            List<string> enumStatuses = new List<string>
            {
                On.ToString(),
                Off.ToString(),
                Flickering.ToString()
            };

            m_overrideCameraActivationStatus.AddOptions(enumStatuses);
            m_overrideCameraDeactivationStatus.AddOptions(enumStatuses);
            
            // Index 1 is the Off entry and index 0 the On entry; FlushUi restores these same
            // defaults.
            m_overrideCameraActivationStatus.SetValueWithoutNotify(1);
            m_overrideCameraDeactivationStatus.SetValueWithoutNotify(0);
        }

        private void OnEnable()
        {
            if (m_tempAleaCameraItem == null)
            {
                m_tempAleaCameraItem = RvAleaCameraItem.CreateNew();
                m_isAnUpdate = false;
                SetModifiableState();
            }

            FillCameraDropdownOptions();
            FillUiBasedOnAlea();
            InitializeCreateOrEditButtons();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            FlushUi();
        }

        public void Initialize(RvAleaCameraItem cameraItem, bool isEpisode)
        {
            m_isAnUpdate = cameraItem != null;
            // A null item means creation; otherwise the result of Duplicate, not the given item,
            // becomes the working item.
            m_tempAleaCameraItem = m_isAnUpdate ? (RvAleaCameraItem) cameraItem.Duplicate() : RvAleaCameraItem.CreateNew();

            m_isAnEpisode = isEpisode;

            // Episode mode with an existing item locks every field, because SetModifiableState
            // disables input for an update in an episode; elsewhere the fields are unlocked.
            SetModifiableState();
            if (isEpisode)
            {
                m_editAleaButton.SetActive(false);
            }    
        }

        public override void CreateOrEditAlea()
        {
            FillAleaBasedOnUi();
            // The editor receives a Duplicate rather than the working item itself, because FlushUi
            // next sends a reset for the working item and clears the field.
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea((RvAleaCameraItem) m_tempAleaCameraItem.Duplicate(), m_isAnUpdate);
            FlushUi();
        }

        protected override void FillAleaBasedOnUi()
        {
            long cameraId = GetCorrectCameraIdBasedOnName();
            m_tempAleaCameraItem.ModifyParameters(m_nameInputField.text, m_descriptionInputField.text, cameraId,
                (RvAleaCameraItem.OverrideCameraActivationStatus) m_overrideCameraActivationStatus.value,
                (RvAleaCameraItem.OverrideCameraActivationStatus) m_overrideCameraDeactivationStatus.value);
        }

        protected override void FillUiBasedOnAlea()
        {
            m_nameInputField.text = m_tempAleaCameraItem.Name;
            m_descriptionInputField.text = m_tempAleaCameraItem.Description;
            m_overrideCameraActivationStatus.value = (int) m_tempAleaCameraItem.OverrideCameraStatusOnActivation; 
            m_overrideCameraDeactivationStatus.value = (int) m_tempAleaCameraItem.OverrideCameraStatusOnDeactivation; 
            m_editTitle.SetActive(m_isAnUpdate);
            m_createTitle.SetActive(!m_isAnUpdate);
        }

        protected override void FlushUi()
        {
            // The null-conditionals let this run on disable even when no editor or formation data
            // is set.
            m_aleaEditorBehaviour?.FormationDataInUse?.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardReset, m_tempAleaCameraItem);
            m_overrideCameraActivationStatus.SetValueWithoutNotify(1);
            m_overrideCameraDeactivationStatus.SetValueWithoutNotify(0);
            m_selectedCamera.SetValueWithoutNotify(0);
            m_tempAleaCameraItem = null;
            m_isAnUpdate = false;
        }

        public void Cancel()
        {
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea(null, false);
        }
        
        //---------- SPECIFIC ---------------
        
        private void FillCameraDropdownOptions()
        {
            // Getting the camera list
            m_selectedCamera.ClearOptions();
            // Option 0 is "N/A", so each camera sits one index after its position in the API list.
            // Example: if CameraId equals the third camera's id, apiCameraIndex is 3 at the match
            // and option 3 is selected. With no match the selection stays on "N/A", and if two
            // cameras share the id the later one wins.
            int cameraOriginalIndex = 0;
            int apiCameraIndex = 0;
            List<string> cameras = new List<string>();
          
            cameras.Add("N/A");
            
            foreach (var camera in GlobalManager.Instance.APIManager.GetAllAPICameras())
            {
                apiCameraIndex++;
                long id = camera.Item.GetApiId();
                cameras.Add(id + " : " + camera.Item.Name);
                
                if (m_tempAleaCameraItem.CameraId == id)
                    cameraOriginalIndex = apiCameraIndex;
            }
            
            
            m_selectedCamera.AddOptions(cameras);
            m_selectedCamera.value = cameraOriginalIndex;

        }

        private long GetCorrectCameraIdBasedOnName()
        {
            // Reverses the offset used when filling the dropdown. An index of 0 or less ("N/A")
            // gives long.MinValue; otherwise the index minus one is read from GetAllAPICameras,
            // which assumes the list keeps the order it had when the dropdown was filled. An entry
            // that tests false also gives long.MinValue.
            if (m_selectedCamera.value <= 0)
                return long.MinValue;
            var cameraValue = GlobalManager.Instance.APIManager.GetAllAPICameras()[m_selectedCamera.value - 1];
            if (!cameraValue)
                return long.MinValue;
            return cameraValue.Item.GetApiId();
        }
        
        private void SetModifiableState()
        {
            // False only for an update in episode mode; a creation, or any edit outside episodes,
            // leaves all five inputs usable.
            var predicate = !m_isAnUpdate || !m_isAnEpisode;
            m_nameInputField.interactable = predicate;
            m_descriptionInputField.interactable = predicate;
            m_overrideCameraDeactivationStatus.interactable = predicate;
            m_overrideCameraActivationStatus.interactable = predicate;
            m_selectedCamera.interactable = predicate;
        }

        protected override void Preview(bool activationStatus)
        {
            // Unsaved form values go into the working item and the editor's formation data is
            // attached before activation or deactivation is sent; FlushUi later sends HazardReset
            // for this same item.
            FillAleaBasedOnUi();
            m_tempAleaCameraItem.SetFormationDataInUse(m_aleaEditorBehaviour.FormationDataInUse);
            m_tempAleaCameraItem.FormationDataInUse.ProcessSerializableAction(activationStatus ? 
                FormationData.FormationSerializableAction.HazardActivation
                    : FormationData.FormationSerializableAction.HazardDeactivation, m_tempAleaCameraItem);
        }
    }
}
