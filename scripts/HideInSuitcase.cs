using Photon.Pun;
using Script;
using Script.General.Managers;
using Script.Network.Photon;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using VS.Interaction;

/// <summary>
/// Manages an Easter Egg bound to one specific user.
/// When that user interacts with the suitcase, its mesh will appear.
/// If the user interacts one more time, its mesh will disappear.
/// </summary>
public class HideInSuitcase : MonoBehaviour
{
    /// <summary>
    /// Matched against the local user name, ignoring case under the current culture.
    /// </summary>
    private const string Ysolde = "Ysolde";
    
    private VSPlayer m_player;
    
    [SerializeField] 
    private PhotonView m_photonView;
    
    /// <summary>
    /// On start method
    /// </summary>
    private void Start()
    {
        m_player = VSPlayer.Instance;
        // With no view assigned in the inspector, uses the PhotonView found on this object.
        if (!m_photonView)
            m_photonView = PhotonView.Get(gameObject);
    }
    

    /// <summary>
    /// Detect if there is an Interaction on the gameobject having this script.
    /// </summary>
    /// <param name="hand">The Virtual hand</param>
    private void HandHoverUpdate(Valve.VR.InteractionSystem.Hand hand)
    {
        // Every other user gets no reaction from the suitcase.
        if (!string.Equals(m_player.UserName, Ysolde, System.StringComparison.CurrentCultureIgnoreCase))
            return;
        
        // if Interaction with Virtual hand -> Action!
        if ((hand.GetGrabStarting() == Valve.VR.InteractionSystem.GrabTypes.Pinch) || Script.InputManager.Instance.GetMouseButtonUp(0))
        	DisplayYsolde();
    }

    /// <summary>
    /// Locks or releases the user and shows or hides its avatar.
    /// </summary>
    private void DisplayYsolde()
    {
        // A locked user is released and the avatar is shown. Otherwise the user is locked at the
        // suitcase with 0.5 and the avatar is hidden.
        var needToDisplay = m_player.IsFixedInSpace; 
        if (needToDisplay)
        {
            m_player.ReleasePosition();
        }
        else
        {
            m_player.LockAtPosition(transform.position, 0.5f);
        }

        AvatarManager.DisplayAvatar(m_player.AvatarTransform.gameObject, needToDisplay);

        // Offline the change stays local. In a room, the others receive it with the local actor
        // number.
        if (!PhotonNetworkManager.IsConnectedToRoom)
            return;

        m_photonView.RPC("DisplayYsoldeRpc", RpcTarget.Others, needToDisplay, PhotonNetwork.LocalPlayer.ActorNumber);
    }
    
    /// <summary>
    /// RPC that searches the user for every other VR user and shows or hides its avatar in the scene
    /// </summary>
    /// <param name="needToDisplay">Whether we need to display the avatar</param>
    /// <param name="ysoldeUserId">the user ID of the user</param>
    [PunRPC]
    private void DisplayYsoldeRpc(bool needToDisplay, int ysoldeUserId)
    {
        var network = PhotonNetworkManager.Instance.PhotonNetworkInstance;
        var ysolde = network.GetPlayer(ysoldeUserId);
        
        // An actor number with no matching player is logged and ignored.
        if (!ysolde)
        {
            Debug.LogError($"[EASTER EGG] No Ysolde User found with id {ysoldeUserId}");
            return;
        }

        ysolde.DisplayAvatar(needToDisplay);
    }

}
