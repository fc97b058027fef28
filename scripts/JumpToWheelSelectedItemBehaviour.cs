using System;
using UnityEngine;
using Valve.VR.InteractionSystem;
using UnityEngine.Events;
using UnityEngine.Rendering;
using SteamVR_Input_Sources = Valve.VR.SteamVR_Input_Sources;
using Script;
using Script.General.Managers;

/// <summary>
/// Teleports the player in front of the item selected in the browsing wheel
/// when it is grabbed or clicked with the ray.
/// </summary>
public class JumpToWheelSelectedItemBehaviour : MonoBehaviour
{
    /// <summary>
    /// Specify on the inspector if the VS can be grapped
    /// with a trigger or grip event (currently trigger only)
    /// </summary>
    public GrabTypes m_desiredGrabType;
    public InputManager InputManager;
    public SteamVR_Input_Sources handType;
    public VSBrowsingWheelManager m_wheelManager;

    Valve.VR.InteractionSystem.Hand m_hoveringHand;
    UserManager m_userManager;

    Renderer m_renderer;
    Material m_Material;
    Color m_StandardColor;

    Interactable interactable;

    private void Awake()
    {
        // Init material color
        m_renderer = GetComponent<Renderer>();
        m_Material = m_renderer.material;
        m_StandardColor = m_Material.color;
        interactable = GetComponent<Interactable>();

        m_userManager = GlobalManager.Instance.UserManager;
    }
    /// <summary>
    /// Called when a hand starts hovering over this object
    /// </summary>
    private void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand hand)
    {
        m_hoveringHand = hand;
    }
    private void HandHoverUpdate(Valve.VR.InteractionSystem.Hand hand)
    {
        GrabTypes startingGrabType = hand.GetGrabStarting();


        if (interactable.attachedToHand == null)
        {
            if (startingGrabType == m_desiredGrabType || InputManager.GetMouseButton((int)UnityEngine.UIElements.MouseButton.LeftMouse))
            {
                // Needs a hand to be hovering, so the mouse button here only acts while a hand
                // hovers; holding it teleports every frame.
                Nullable<Vector3> nullablePosition = GetTeleportPosition(m_userManager.PlayerForward);

                if (nullablePosition.HasValue)
                {
                    m_userManager.TeleportPlayerBackToWorld(nullablePosition.Value);
                }
            }
        }
    }

    
    private void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand hand)
    {
        m_hoveringHand = null;
    }
    private void OnRaycastHoverBegin()
    {
        // Match the style of highlighting when using the ray instead of a physical hand

        m_renderer.material.color = Color.green;
    }
    private void OnRaycastHoverClick()
    {
        Nullable<Vector3> nullablePosition = GetTeleportPosition(m_userManager.PlayerForward);

        if (nullablePosition.HasValue)
        {
            m_userManager.TeleportPlayerBackToWorld(nullablePosition.Value);
        }

    }
    
    private Nullable<Vector3> GetTeleportPosition(Vector3 currentForward)
    {
        IVSBrowsingElement selectedElement = m_wheelManager.SelectedItem();
        if (selectedElement is Script._3DModelDisplay.RvDEItem)
        {

            Script._3DModelDisplay.RvDEItem cachedReferenceElementVS = selectedElement as Script._3DModelDisplay.RvDEItem;       

            // The teleport target lies back along the player's forward by the box's size from the
            // box center, so the item lands ahead in view.
            RvBox boundingBoxParentVS = cachedReferenceElementVS.BB;

            // Clears the stored hover hand before teleporting, as if the hand had left the item.
            OnHandHoverEnd(m_hoveringHand);

            return boundingBoxParentVS.center() - currentForward * boundingBoxParentVS.size();
        }

        // Null means the selection is not an RvDEItem, and callers then skip the teleport.
        return null;
    }

    private void OnRaycastHoverEnd()
    {          
        // Go back to the normal highlight
        m_renderer.material.color = m_StandardColor;
    }

}
