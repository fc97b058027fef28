/*
 * Edits a fire hazard whose start point is set either by typing coordinates or by grabbing a flag
 * object with a VR hand. The form is filled from a working item and a flag is spawned at its start
 * point. While no typed edit is open, Update copies the flag's position into the fields every
 * frame. Grabbing the flag or selecting the fields opens an edit session that remembers the old
 * texts, and the modification panel then saves the new position to the item and flag or restores
 * both. FlushUi, on save and on disable, resets the previewed hazard, drops the item and destroys
 * the flag.
 */
using Script.Formation.Data;
using UnityEngine;
using UnityEngine.UI;
using Script.Formation.Data.Aleas;
using Script.General;
using Script.General.Managers;
using Script.Util;
using System.Globalization;
using TMPro;
using UnityEngine.Serialization;
using Valve.VR.InteractionSystem;

namespace Script.Formation.IHM.Alea
{
    public class CreateOrEditFireAleaBehaviour : CreateOrEditAleaBaseClassBehaviour
    {
        [SerializeField] private TMP_InputField m_xFireStartPos;
        [SerializeField] private TMP_InputField m_yFireStartPos;
        [SerializeField] private TMP_InputField m_zFireStartPos;
        [SerializeField] private GameObject m_modificationEnsemble;
        [SerializeField] private GameObject m_flagPrefab;
        /// <summary>
        /// Spawned by FillUiBasedOnAlea and destroyed by FlushUi.
        /// </summary>
        [SerializeField] private Throwable m_flagGameObject;

        private RvAleaFireItem m_tempAleaFireItem;

        /// <summary>
        /// Field texts captured when an edit session opens, put back by
        /// CancelPositionModifications.
        /// </summary>
        private string m_xTempValue;
        private string m_yTempValue;
        private string m_zTempValue;

        /// <summary>
        /// m_isEditing marks an open position edit. m_isEditingViaFlag separates a flag edit,
        /// during which Update keeps following the flag, from a typed edit, during which it does
        /// not.
        /// </summary>
        private bool m_isEditing;
        private bool m_isEditingViaFlag;
        
        private void OnEnable()
        {
            // Null means Initialize did not run before enabling, so the panel opens as a creation.
            if (m_tempAleaFireItem == null)
            {
                m_tempAleaFireItem = RvAleaFireItem.CreateNew();
                m_isAnUpdate = false;
                SetModifiableState();                
            }
            
            FillUiBasedOnAlea();
            InitializeCreateOrEditButtons();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            FlushUi();            
        }

        public void Initialize(RvAleaFireItem fireAleaItem, bool isEpisode)
        {
            m_isAnUpdate = fireAleaItem != null;
            // A null item means creation; otherwise the result of Duplicate becomes the working
            // item.
            m_tempAleaFireItem = m_isAnUpdate ? (RvAleaFireItem) fireAleaItem.Duplicate() : RvAleaFireItem.CreateNew();
            m_isAnEpisode = isEpisode;
            
            SetModifiableState();
            if (m_isAnEpisode)
            {
                m_editAleaButton.SetActive(false);
            }    
        }

        public override void CreateOrEditAlea()
        {
            FillAleaBasedOnUi();
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea((RvAleaFireItem) m_tempAleaFireItem.Duplicate(), m_isAnUpdate);
            FlushUi();
        }

        protected override void FillAleaBasedOnUi()
        {
            // A parse failure leaves the item untouched, name and description included. On success
            // the item's own application state is kept.
            if (!InputFieldsToVector3(out var startVector))
                return;
            
            m_tempAleaFireItem.ModifyParameters(m_nameInputField.text, m_descriptionInputField.text, startVector, m_tempAleaFireItem.AleaAppState);
        }

        protected override void FillUiBasedOnAlea()
        {
            m_nameInputField.text = m_tempAleaFireItem.Name;
            m_descriptionInputField.text = m_tempAleaFireItem.Description;
            
            // When the stored start point is not valid, the default is half a unit ahead of the
            // headset along the horizontal part of its forward direction. Example: a headset at
            // (0, 1.7, 0) facing (0, -0.6, 0.8) gives (0, 0, 0.8), normalized to (0, 0, 1), so the
            // start is (0, 1.7, 0.5). Looking straight down leaves a zero vector, which normalizes
            // to zero, so the start is the headset position.
            Vector3 forwardPlayer = VSPlayer.Instance.hmdTransform.forward;
            forwardPlayer.y = 0;

            var vectorStart = m_tempAleaFireItem.StartPoint.IsValid() ? m_tempAleaFireItem.StartPoint : VSPlayer.Instance.hmdTransform.position + 0.5f * forwardPlayer.normalized;
            // The fields show converted coordinates with two decimals, while the flag is placed at
            // the unconverted world position.
            var vectorToDisplay = GlobalManager.Instance.ConfigManager.ChangeToXYZCoordinateSystem(vectorStart);
            
            m_xFireStartPos.text = vectorToDisplay.x.ToString("F2");
            m_yFireStartPos.text = vectorToDisplay.y.ToString("F2");
            m_zFireStartPos.text = vectorToDisplay.z.ToString("F2");

            m_flagGameObject = Instantiate(m_flagPrefab).GetComponent<Throwable>();
            m_flagGameObject.transform.position = vectorStart;

            // For an update in episode mode the flag's collider is removed and no grab listeners
            // are added. Otherwise grabbing and releasing the flag drive a flag edit.
            if (m_isAnEpisode && m_isAnUpdate)
                Destroy(m_flagGameObject.GetComponent<Collider>());
            else
            {
                m_flagGameObject.onPickUp.AddListener(FlagAttachedToHand);
                m_flagGameObject.onDetachFromHand.AddListener(FlagDetachedFromHand);
            }
            
            m_editTitle.SetActive(m_isAnUpdate);
            m_createTitle.SetActive(!m_isAnUpdate);
        }

        protected override void FlushUi()
        {
            // The reset is sent with the working item before it is cleared; the null-conditionals
            // let this run without an editor or data.
            m_aleaEditorBehaviour?.FormationDataInUse?.ProcessSerializableAction(FormationData.FormationSerializableAction.HazardReset, m_tempAleaFireItem);
            m_tempAleaFireItem = null;
            m_isAnUpdate = false;
            
            // Unity's object test skips a flag that was never spawned or is already destroyed.
            if (m_flagGameObject)
                Destroy(m_flagGameObject.gameObject);
        }

        public void Cancel()
        {
            m_aleaEditorBehaviour.UpdateCreatedOrEditedAlea(null, false);
        }
        
        //---------- SPECIFIC ---------------

        private void SetModifiableState()
        {
            // False only for an update in episode mode. The create-new button is hidden in every
            // case.
            var predicate = !m_isAnUpdate || !m_isAnEpisode;
            m_nameInputField.interactable = predicate;
            m_descriptionInputField.interactable = predicate;
            m_xFireStartPos.interactable = predicate;
            m_yFireStartPos.interactable = predicate;
            m_zFireStartPos.interactable = predicate;
            m_createNewAleaButton.SetActive(false);
        }

        private void Update()
        {
            // Skips only during a typed edit, so typed text is not overwritten. When idle or
            // during a flag edit, the fields follow the flag every frame.
            if(m_isEditing && !m_isEditingViaFlag)
                return;
            
            var positionToDisplay = GlobalManager.Instance.ConfigManager.ChangeToXYZCoordinateSystem(
                m_flagGameObject.transform.position);
            
            m_xFireStartPos.text = positionToDisplay.x.ToString("F2");
            m_yFireStartPos.text = positionToDisplay.y.ToString("F2");
            m_zFireStartPos.text = positionToDisplay.z.ToString("F2");
        }

        protected override void Preview(bool activationStatus)
        {
            FillAleaBasedOnUi();
            m_tempAleaFireItem.SetFormationDataInUse(m_aleaEditorBehaviour.FormationDataInUse);
            m_tempAleaFireItem.FormationDataInUse.ProcessSerializableAction(activationStatus ? FormationData.FormationSerializableAction.HazardActivation 
                : FormationData.FormationSerializableAction.HazardDeactivation, m_tempAleaFireItem);
        }

        #region UI

        private void FlagAttachedToHand(Hand hand)
        {
            // A grab during an already open edit keeps the earlier snapshot.
            if(m_isEditing)
                return;
            
            m_isEditing = true;
            m_isEditingViaFlag = true;
            m_xTempValue = m_xFireStartPos.text;
            m_yTempValue = m_yFireStartPos.text;
            m_zTempValue = m_zFireStartPos.text;
        }

        private void FlagDetachedFromHand(Hand hand)
        {
            if(!m_isEditing)
                return;
            
            // Releasing the flag opens the save/cancel panel instead of saving at once. The
            // flag-edit state stays set, so Update keeps tracking until a choice is made.
            m_modificationEnsemble.SetActive(true);
        }
        
        public void OnXYZSelected()
        {
            // Ignored while an edit is open, so the first snapshot is not replaced.
            if(m_isEditing)
                return;
            
            m_isEditing = true;
            m_xTempValue = m_xFireStartPos.text;
            m_yTempValue = m_yFireStartPos.text;
            m_zTempValue = m_zFireStartPos.text;
            
            m_modificationEnsemble.SetActive(true);
        }

        public void SavePositionModifications()
        {
            // When a field does not parse, nothing changes and the panel stays open.
            if (!InputFieldsToVector3(out var currentVector))
                return;
            
            m_modificationEnsemble.SetActive(false);
            m_flagGameObject.transform.position = currentVector;
            m_isEditing = false;
            m_isEditingViaFlag = false;
            // Unlike FillAleaBasedOnUi, this stores the current application mode rather than the
            // item's saved state.
            m_tempAleaFireItem.ModifyParameters(m_tempAleaFireItem.Name, m_tempAleaFireItem.Description, currentVector, AppState.GetApplicationMode());
        }
        
        public void CancelPositionModifications()
        {
            // The stored texts are passed as (x, z, y) and have no "." replacement, unlike
            // the field parser, so parsing can differ with the culture.
            if(!InputFieldsToVector3(m_xTempValue, m_zTempValue, m_yTempValue, out var originalVector))
                return;
            
            // The panel closes and the editing flags clear only when the stored texts parse;
            // otherwise the session stays open.
            m_modificationEnsemble.SetActive(false);
            m_xFireStartPos.text = m_xTempValue;
            m_yFireStartPos.text = m_yTempValue;
            m_zFireStartPos.text = m_zTempValue;
            m_flagGameObject.transform.position = originalVector;

            m_isEditing = false;
            m_isEditingViaFlag = false;
        }

        private bool InputFieldsToVector3(out Vector3 valueParsed)
        {
            // Non-short-circuit & makes all three TryParse calls run so every out value is
            // assigned. Dots become the culture's decimal separator for parsing.
            var result = float.TryParse(m_xFireStartPos.text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out float x) & 
                         float.TryParse(m_zFireStartPos.text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out float z) & 
                         float.TryParse(m_yFireStartPos.text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out float y);

            if (result)
            {
                // Because x, z, y are passed in that order, the Y field's value becomes the
                // vector's z and the Z field's value its y. Example: fields X "1.5", Y "2", Z "3"
                // give (1.5, 3, 2). On failure negativeInfinity comes back alongside false.
                valueParsed = new Vector3(x, z, y);
                return result;
            }
            
            valueParsed = Vector3.negativeInfinity;
            return result;
        }
        
        private bool InputFieldsToVector3(string xText, string yText, string zText, out Vector3 valueParsed)
        {
            // The texts are parsed as given with the current culture and placed in argument order.
            var result = float.TryParse(xText, out float x) & 
                         float.TryParse(yText, out float y) & 
                         float.TryParse(zText, out float z);

            if (result)
            {
                valueParsed = new Vector3(x, y, z);
                return result;
            }
            
            valueParsed = Vector3.negativeInfinity;
            return result;
        }

        private bool SpecificParseUtil(string input, out float value)
        {
            input = input.Replace(".", ",");
            
            return float.TryParse(input, out value);
        }
        
        #endregion

        public void TeleportToFlag()
        {
            // Checked first because FillAleaBasedOnUi returns silently on bad input; the teleport
            // then uses the start point just written.
            if (!InputFieldsToVector3(out _))
                return;
            
            FillAleaBasedOnUi();
            m_tempAleaFireItem.TeleportToStart();
        }

    }
}
