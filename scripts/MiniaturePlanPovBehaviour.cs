using Script;
using Script.General.Managers;
using Script.Interaction.SelectionSystem;
using Script.Interaction.SelectionSystem.Raycast;
using Script.POI;
using UnityEngine;
using VS.Interaction.SelectionSystem;
using Valve.VR.InteractionSystem;

/// <summary>
/// A point-of-interest miniature on the plan; a pinch or click teleports the user to that POI's
/// position in the building.
/// </summary>
public class MiniaturePlanPovBehaviour : DefaultSelectionnable, IInfoable, IRaycastable
{
    [SerializeField] private UserManager m_userManager;
    private Script.Pov.TourManager m_tourManager;

    [SerializeField] private Color selectedColor = Color.green;
    
    private Material m_mat;

    public VsPOI node;
    public PlanMetadata planInfos;
    private Renderer m_component;
    
    protected override void Awake()
    {
        base.Awake();
        
        var instance = GlobalManager.Instance;
        m_userManager = instance.UserManager;
        m_tourManager = instance.TourManager;
        
        m_component = GetComponent<Renderer>();
        if (m_component)
        {
            // Reading the material property creates a per-instance copy, which is kept here as the
            // restore value.
            m_mat = m_component.material;
        }
    }


    protected override void HandHoverUpdate(Hand hand)
    {
        GrabTypes grabbingType = hand.GetBestGrabbingType();
        // This runs on every hover frame, so it teleports on each frame a pinch or a left-mouse
        // release is detected.
        if (grabbingType == GrabTypes.Pinch ||
            Script.InputManager.Instance.GetMouseButtonUp((int) InputManager.VsMouseButton.Left))
        {
            //Teleport the player back to the current position in the tour
            m_userManager.TeleportPlayerBackToWorld(node.Position);
        }
    }
    
    public void OnRaycastHoverBegin(HandRaycastForUI.RaycastStruct rayStr)
    {
        //Need to instantiate a new material since if we directly change the material we act on the planInfo (and not only this minia)
        m_component.material = new Material(m_mat) { color = selectedColor };
    }

    public void OnRaycastHoverClick(HandRaycastForUI.RaycastStruct rayStr)
    {
        //Teleport the player back to the current position in the tour
        m_userManager.TeleportPlayerBackToWorld(node.Position);
        // Restores the original material, because the click ends the interaction without an
        // OnRaycastHoverEnd.
        m_component.material = m_mat;
    }

    public void OnRaycastHoverUpdate(HandRaycastForUI.RaycastStruct rayStr)
    {
    }

    public void OnRaycastHoverEnd()
    {
        m_component.material = m_mat;
    }

    /// <summary>
    ///     Builds the information text of this POI miniature.
    /// </summary>
    public string DisplayInfo()
    {
        string text = "";

        text += "<b>INFORMATIONS POI:\n\n</b>";

        if (planInfos)
        {
            // The floor line is added only when plan metadata is linked; node must always be set.
            text += "- Local:" + planInfos.Floor.Name + "\n";
        }

        text += "- POI:" + node.Name + "\n";
        return text;
    }
}
