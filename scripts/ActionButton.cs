/*
 * Toggles an on/off state for one SteamVR input action. Switching on shows a text hint for the
 * action on every hand of the player, labelled with this object's name, and turns its text green;
 * switching off hides those hints and turns the text white again.
 */
using Script;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VS.Util;
using Valve.VR;
using Valve.VR.InteractionSystem;

public class ActionButton : MonoBehaviour
{
    private TextMeshProUGUI m_content;
    public bool IsActive { get; private set; }

    private void Start()
    {
        m_content = GetComponentInChildren<TextMeshProUGUI>();
    }

    private void Update()
    {
    }

    /// <summary>
    /// Private; ActionHelper reaches it by name through SendMessage when its button is clicked.
    /// </summary>
    private void SwitchActivation(ISteamVR_Action_In_Source action)
    {
        var hands = Player.instance.hands;
        IsActive = !IsActive;
        
        foreach (Hand hand in hands)
        {
            if (IsActive)
            {
                ControllerButtonHints.ShowTextHint(hand, action, name, true);
            }
            else
            {
                ControllerButtonHints.HideTextHint(hand, action);
            }
        }

        m_content.color = IsActive ? Color.green : Color.white;
    }

    public void ForceDeactivate()
    {
        IsActive = false;
        m_content.color = Color.white;
    }
}
