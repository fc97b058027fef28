using UnityEngine;
using Valve.VR.InteractionSystem;
using UnityEngine.Events;
using UnityEngine.Rendering;
using SteamVR_Input_Sources = Valve.VR.SteamVR_Input_Sources;
using Script;


/// <summary>
/// Goes back one level above in the browsing wheel
/// when grabbed or clicked with the ray.
/// </summary>
public class VSBrowsingWheelBackAboveBehaviour : MonoBehaviour
{
    Renderer m_renderer;
    Material m_Material;
    Color m_StandardColor;

    /// <summary>
    /// Specify on the inspector if the VS can be grapped
    /// with a trigger or grip event (currently trigger only)
    /// </summary>
    public GrabTypes m_desiredGrabType;
    public InputManager InputManager;
    public SteamVR_Input_Sources handType;
    public VSBrowsingWheelManager m_wheelManager;

    bool m_bIsGrap = false;
    bool m_bIsGrapOld = false;


    Valve.VR.InteractionSystem.Hand m_hoveringHand;

    bool m_isHovered;

    Interactable interactable;

    private void Awake()
    {
        // Init material color
        m_renderer = GetComponent<Renderer>();
        m_Material = m_renderer.material;
        m_StandardColor = m_Material.color;
        interactable = GetComponent<Interactable>();
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Called when a hand starts hovering over this object
    /// </summary>
    private void OnHandHoverBegin(Valve.VR.InteractionSystem.Hand hand)
    {

    }
    
    private void HandHoverUpdate(Valve.VR.InteractionSystem.Hand hand)
    {
        GrabTypes startingGrabType = hand.GetGrabStarting();

        if (interactable.attachedToHand == null)
        {
            // Uses button-up, unlike the jump behaviour, so one mouse click steps up one level and
            // does not repeat each frame.
            if (startingGrabType == m_desiredGrabType || InputManager.GetMouseButtonUp((int)UnityEngine.UIElements.MouseButton.LeftMouse))
            {
                // Skipped while the object is attached to a hand, so holding it does not keep
                // stepping up.
                m_wheelManager.GoBackOneLevelAbove();
            }
        }
    }
    
    private void OnHandHoverEnd(Valve.VR.InteractionSystem.Hand hand)
    {

    }
    private void OnRaycastHoverBegin()
    {
        // Match the style of highlighting when using the ray instead of a physical hand

        m_renderer.material.color = Color.green;
    }
    /// <summary>
    /// A ray click steps up one level directly, with no grab-type check.
    /// </summary>
    private void OnRaycastHoverClick()
    {
        m_wheelManager.GoBackOneLevelAbove();
    }

    private void OnRaycastHoverEnd()
    {
        // Go back to the normal highlight
        m_renderer.material.color = m_StandardColor;
    }
}
