/*
 * A sensor API object that shows a title and a value on two text fields and is paired with a
 * session item (RvDESensorItem), which ToItem creates on first use. Title changes are pushed to
 * the item and its vignettes. Moves and removals are reported to the SessionManager as UPDATE or
 * REMOVE. On destruction the sensor removes itself from its workspace and deletes its vignette.
 */
using static Script.General.AppState;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Serialization.Objects;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Script.ViSuAPI
{
    public class APISensor : APISavableObject
    {
        [SerializeField] private TMP_Text m_tmpTitle;
        [SerializeField] private TMP_Text m_tmpValue;
        /// <summary>
        /// Plain copies of the displayed strings; GetTitle reads title from here, not from the text
        /// component.
        /// </summary>
        private string title ="";
        private string value="";
        
        public SensorShape Shape;
        public RvDESensorItem Item;
        
        [SerializeField] private DefaultSelectionnable m_defaultSelectionnable;
        
        
        public override APIObjectType GetAPIType()
        {
            return APIObjectType.Sensor;
        }


        public void SetValue(string s)
        {
            value = s;
            m_tmpValue.text = value;
            
        }
        
        void Start() { 
            
            // Falls back to the component on the same object when none was assigned in the
            // inspector; HandleFormationInitialization and UpdateSession both depend on it.
            if (!m_defaultSelectionnable)
            {
                m_defaultSelectionnable = GetComponent<DefaultSelectionnable>();
            }
            
            HandleFormationInitialization();
            
        }

        /// <summary>
        /// Acts only when the item exists and carries formation data, in which case the sensor
        /// becomes trashable with the default trash type.
        /// </summary>
        public override void HandleFormationInitialization()
        {
            if (Item?.FormationData == null) 
                return;
            
            m_defaultSelectionnable.m_trashType = DefaultSelectionnable.TrashableType.Default;
            
        }

        public override void OnWorldDestruction()
        {
            if (gameObject == null) return;
            // Skips vignette cleanup when no GlobalManager instance exists.
            if(!GlobalManager.Instance)
                return;
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
        }

        public void SetTitle(string s)
        {
            // Before ToItem has run there is no item, so only the object name and the title text
            // change.
            if (Item != null) {
                Item.SetNameAndUpdateVignettes(s);
            }
            gameObject.name = s;
            
            title = s;
            m_tmpTitle.text = title;
            
        }
        public string GetTitle()
        {
            return title;
        }

        /// <summary>
        /// Releasing the sensor from a hand reports its new state to the session.
        /// </summary>
        private void OnDetachedFromHand() {
            UpdateSession();
        }

        void OnDestroy()
        {
            // The sensor leaves its workspace first, then its vignette is deleted.
            ApiWorkspaceV2.RemoveApiObject(ID, false);
            OnWorldDestruction();
        }

        public override void UpdateSession()
        {
            // Reports REMOVE once the selectable has been destroyed, and UPDATE otherwise.
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, m_defaultSelectionnable.IsDestroyed()
                ? SessionManager.ActionType.REMOVE
                : SessionManager.ActionType.UPDATE
                , true);
        }

        public void AddToSession()
        {
            // Makes sure the item exists before it is added, because the SessionManager receives
            // Item directly.
            ToItem();
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.ADD, true);
        }

        public override RvDEItemAPI ToItem()
        {
            // Lazy creation: repeated calls return the same item instance.
            if (Item != null) return Item;

            Item = new RvDESensorItem(this);
            return Item;
        }

        public override void RemoveFromSessionManager(bool saveSession = true) {
            GlobalManager.Instance.SessionManager.OnEditableUpdateAPI(Item, SessionManager.ActionType.REMOVE, true);
        }

        public override void HideRepresentation() {}

        public override void ShowRepresentation() {}

        public void SetAppState(PossibleStates appState)
        {
            m_apiState = appState;
        }

        public void SetAppState(byte state)
        {
            // The byte is cast without a range check, so any value becomes a PossibleStates.
            m_apiState = (PossibleStates) state;
        }
    }
}
