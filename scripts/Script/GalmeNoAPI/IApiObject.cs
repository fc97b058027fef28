/*
 * Declares the contract shared by API objects: each reports its app state and a type tag, has an
 * id that can be read and set, exposes a Unity GameObject, and has an OnWorldDestruction callback.
 */
using static Script.General.AppState;
using Script.Interfaces;
using UnityEngine;
using Script.ViSuAPI;

namespace Script.GalmeNoAPI
{
    public interface IApiObject : IItemVignettable
    {
        /// <summary>
        /// A settable workspace reference, so an object can be given its workspace after creation.
        /// </summary>
        ApiWorkspace ApiWorkspaceV2 { get; set; }
        PossibleStates GetAppState();
        APIObjectType GetAPIType();
        long GetId();
        void SetId(long id);
        // Used to turn an API Object into a Unity GameObject.
        public GameObject GetGameObject();
        void OnWorldDestruction();
    }
    
    public enum APIObjectType
    {
        None,
        Model3D,
        Text,
        PhysicalData,
        Sensor,
        Signal,
        Camera,
        AudioSource,
        Light
    }
}
