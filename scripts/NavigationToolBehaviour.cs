/*
 * A button that selects a navigation movement mode for a hand and shows its state by swapping
 * materials. On a wrist bracelet (a Wristed component), pressing it sets the mode on the other
 * hand. It also marks itself selected on the bracelet and keeps the activated material until
 * EndSelection resets it. Otherwise it sets the pressing hand's mode and briefly flashes an
 * activation material with a sound. ActivateFromHandMenu sets the mode with no visual feedback.
 */
using System.Collections;
using System.Collections.Generic;
using Script.Interaction.Nav.WristBracelet;
using UnityEngine;
using VS.Interaction;
using static Script.UserMovement.MoveManager;

/// <summary>
/// ExecuteAlways makes Awake and Start run in the editor as well as in play mode.
/// </summary>
[RequireComponent(typeof(ToolBehaviour))]
[ExecuteAlways]
public class NavigationToolBehaviour : MonoBehaviour, ITool
{
    public MovementMode navigationMode = MovementMode.Teleportation;
    private float getTime = 0.70f;
    
    
    
    public List<GameObject> m_otherCapsuleTools = new List<GameObject>();

    private bool m_activated = false;
    private bool m_onActivation = false;

    private Renderer m_myRenderer;

    [SerializeField] private Material m_defaultMaterial;
    [SerializeField] private Material m_onActivationMaterial;
    [SerializeField] private Material m_activatedMaterial;
    
    [SerializeField] private AudioSource m_soundOnActivation;
    
    private WristBracelet m_wrist;

    private void Awake()
    {
        m_myRenderer = GetComponent<Renderer>();
    }

    private void Start()
    {
        // Stays null without a Wristed component; OnActivate then takes the non-wrist path and
        // Start leaves the material untouched.
        m_wrist = GetComponent<Wristed>()?.WristBracelet;
        if(m_wrist == null )
            return;
        
        var currentHandValue = m_wrist.Hand.NavigationHolder.SelectedNavMode;
        // The button starts highlighted and selected on the bracelet only if its mode matches the
        // one the bracelet's hand already uses.
        if (navigationMode == currentHandValue)
        {
            m_activated = true;
            m_myRenderer.material = m_activatedMaterial;
            m_wrist.Select(this.gameObject);
        }
        else
        {
            m_myRenderer.material = m_defaultMaterial;
        }
        
    }

    /// <summary>
    /// VS (Action on the button when pressed)
    /// </summary>
    public void OnActivate(VSHand hand)
    {
        if (!hand.NavigationHolder){
            Debug.LogError("[Navigation] No navigation holder on " + hand.name);
            return;
        }
        
        if (m_wrist)
        {
            BehaviourForWrist(hand);
            return;
        }
        
        //Already on this mode 
        if (hand.NavigationHolder.SelectedNavMode == navigationMode)
            return;

        hand.NavigationHolder.SelectedNavMode = navigationMode;

        // Starting a coroutine on an inactive object fails in Unity, so the flash is skipped while
        // hidden, but the mode change above still applies.
        if (this.gameObject.activeInHierarchy)
        {
            StartCoroutine(SwitchMaterialOnActivation());
        }
    }

    public void ActivateFromHandMenu(VSHand hand)
    {
        if (!hand.NavigationHolder)
        {
            Debug.LogError("[Navigation] No navigation holder on " + hand.name);
            return;
        }

        //Already on this mode 
        if (hand.NavigationHolder.SelectedNavMode == navigationMode)
            return;

        hand.NavigationHolder.SelectedNavMode = navigationMode;
    }

    private void BehaviourForWrist(VSHand hand)
    {
        // Presses made while the bracelet animation plays are ignored entirely.
        if (m_wrist.IsAnimationPlaying)
            return;
        
        var otherHand = hand.otherHand as VSHand;
        if (!otherHand)
        {
            Debug.LogError("[NavTool] OtherHand is not set!");
            return;
        }
        
        // If the other hand already uses this mode, neither the bracelet selection nor the
        // material changes.
        if (otherHand.NavigationHolder.SelectedNavMode == navigationMode)
            return;
        
        otherHand.NavigationHolder.SelectedNavMode = navigationMode;

        m_wrist.Select(this.gameObject);
        m_myRenderer.material = m_activatedMaterial;
    }


    public void OnGrip(VSHand hand)
    {
        
    }

    public void EndSelection()
    {
        m_myRenderer.material = m_defaultMaterial;
    }

    IEnumerator SwitchMaterialOnActivation()
    {

        // The flash plays the sound, shows the activation material for 0.25 s, then returns to
        // default. If m_activated is already true, the default material is set at once.
        if (!m_activated)
        {
            m_soundOnActivation.PlayOneShot(m_soundOnActivation.clip);
            m_myRenderer.material = m_onActivationMaterial;
            m_activated = true;
            yield return new WaitForSeconds(0.25f);
        }

        m_myRenderer.material = m_defaultMaterial;
        m_activated = false;
    }
}
