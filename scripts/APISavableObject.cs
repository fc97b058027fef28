using static Script.General.AppState;
using UnityEngine;
using Script.ViSuAPI;
using Script.GalmeNoAPI;
using Script.Interfaces;

/// <summary>
/// This class represents an object created with the API
/// </summary>
public abstract class APISavableObject : MonoBehaviour, IApiObject, IItemVignettable
{
    /// <summary>
    /// The ID of the object use in session
    /// </summary>
    public long ID;
    /// <summary>
    /// Last given ID
    /// </summary>
    static int s_index = 0;
    /// <summary>
    /// The applicatation state of the object
    /// </summary>
    protected PossibleStates m_apiState = PossibleStates.POINT_CLOUD_MODE;
    /// <summary>
    /// Is the status of the object locked ?
    /// </summary>
    protected bool m_isStatusLocked = false;
    /// <summary>
    /// The API context of the APISavableObject
    /// </summary>
    public ApiWorkspace ApiWorkspaceV2 { get; set; }
    /// <summary>
    /// Is the representation of the object hidden ?
    /// </summary>
    protected bool m_isRepresentationHidden = false;
    
    /// <summary>
    /// Method to get the application state related to the object
    /// </summary>
    /// <returns> the applicatation state related to the object</returns>
    public PossibleStates GetAppState()
    { return m_apiState; }
    /// <summary>
    /// Get the next id used for the object
    /// </summary>
    public static int GetNextId()
    {
        // IDs are handed out from one static counter shared by every subclass, starting at 0.
        int lId = s_index;
        // Once the counter reaches one billion it stops advancing, and every later call returns
        // -1.
        if(s_index == 1000000000)
            return -1;
        // The counter is static and unsynchronized, so concurrent callers could receive the same
        // ID.
        s_index +=1;
        return lId;
    }

    /// <summary>
    /// Get the type of the object
    /// </summary>
    /// <returns> the type of object</returns>
    public virtual APIObjectType GetAPIType()
    {
        return APIObjectType.None;
    }
    /// <summary>
    /// Get the ID of the object in session
    /// </summary>
    public long GetId()
    {
        return ID;
    }
    /// <summary>
    /// Defi the ID of the object in session
    /// </summary>
    /// <param name="id"></param>
    public void SetId(long id)
    {
        ID = id;
    }
    /// <summary>
    /// Get the game object associated with api object
    /// </summary>
    public GameObject GetGameObject()
    {
        return gameObject;
    }
    /// <summary>
    /// Method to lock or unlock the modification of the object
    /// </summary>
    /// <param name="locked"> is the status locked</param>
    public void LockModification(bool locked)
    {
        m_isStatusLocked = locked;
    }
    /// <summary>
    /// Destroy the object in the API
    /// </summary>
    public abstract void OnWorldDestruction();
    /// <summary>
    /// Method to transform the object into an item
    /// </summary>
    /// <returns> An item representing the object in the future session</returns>
    public abstract RvDEItemAPI ToItem();
    /// <summary>
    /// Method to remove the API object from the session
    /// </summary>
    /// <param name="saveSession"> should the session be saved</param>
    public abstract void RemoveFromSessionManager(bool saveSession = true);
    /// <summary>
    /// Method to hide the representation of the object
    /// </summary>
    public abstract void HideRepresentation();
    /// <summary>
    /// Method to show the representation of the object
    /// </summary>
    public abstract void ShowRepresentation();
    /// <summary>
    /// Method to update the app state in the session
    /// </summary>
    public abstract void UpdateSession();
    /// <summary>
    /// Method to HandleFormationInitialization
    /// </summary>
    public abstract void HandleFormationInitialization();
}
