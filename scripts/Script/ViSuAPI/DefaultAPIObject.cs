using System;
using Script.General.Managers;
using UnityEngine;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using Script.General;
using Script.Interfaces;

namespace Script.ViSuAPI
{
    /// <summary>
    /// Generic workspace object whose API type is set in the inspector. It unregisters and notifies
    /// the other clients on destruction.
    /// </summary>
    public class DefaultAPIObject : MonoBehaviour, IApiObject, IItemVignettable
    {

        #region Data

        private AppState.PossibleStates m_apiState = AppState.PossibleStates.POINT_CLOUD_MODE;
        [SerializeField] private APIObjectType APIType;
        public long ID;
        
        #endregion

        #region Getters/Setters

        /// <summary>
        /// Return the ID of the API Object
        /// </summary>
        /// <returns></returns>
        public long GetId()
        {
            return ID;
        }

        /// <summary>
        /// Set the ID of the object
        /// </summary>
        /// <param name="id">The new id</param>
        public void SetId(long id)
        {
            ID = id;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        #endregion


        #region Common Functions
        
        /// <summary>
        /// Destroy the Hologram of the API ViSu remotly.
        /// Send a destruction message to all the other client.
        /// </summary>
        public void OnWorldDestruction()
        {
            GlobalManager.Instance.APIManager.SendNetworkDestructionMessage(this);
            GlobalManager.Instance.VignetteGestionManager.DeleteVignetteAPIGameObject(gameObject);
        }

        #endregion

        #region API

        public ApiWorkspace ApiWorkspaceV2 { get; set; }
        // interface
        public AppState.PossibleStates GetAppState()
        {
            return m_apiState;
        }
        
        public APIObjectType GetAPIType()
        {
            return APIType;
        }
        
        private void OnDestroy()
        {
            // ApiWorkspaceV2 must be assigned before destruction, otherwise this throws and the
            // network destruction message is not sent.
            ApiWorkspaceV2.RemoveApiObject(ID, false);
            OnWorldDestruction();
        }
        #endregion

    }
}
