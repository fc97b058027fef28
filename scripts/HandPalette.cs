/*
 * Toggles the user palette whenever the Menu action is pressed on the configured hand, adding the
 * listener while enabled and removing it on disable so no callback outlives the component.
 */
using UnityEngine;
using Valve.VR;
using Script;

public class HandPalette : MonoBehaviour
{
    public InputManager m_inputManager;
    public SteamVR_Input_Sources handType;
    [Range(0, 1)] public float m_ratio; 
    // Start is called before the first frame update
    void Awake()
    {

    }

    private void OnEnable()
    {
        m_inputManager.Menu.AddOnStateDownListener(SwitchPaletteState, this.handType);
    }
    private void OnDisable()
    {
        m_inputManager.Menu.RemoveOnStateDownListener(SwitchPaletteState, this.handType);
    }

    private void SwitchPaletteState(SteamVR_Action_Boolean action, SteamVR_Input_Sources source)
    {
        UserManager.SwitchPaletteStateWithoutInput();
    }
}
