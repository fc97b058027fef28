/*
 * Keeps two power-wall labels current: whether the joystick rotates or moves, and which navigation
 * mode is active. While enabled it listens to the power-wall refresh action and the
 * navigation-change event, and it refreshes once immediately on enable so the text is right before
 * any event fires. Texts are localized, with the English or French source string as the key.
 */
using UnityEngine;
using UnityEngine.UI;
using Script.General.Managers;
using Script.UserMovement;
using Script;

public class PowerWallCanvasInfos : MonoBehaviour
{
    [SerializeField]
    private Text m_textActionJoystick = null;
    [SerializeField]
    private Text m_textModeNavigation = null;

    private void OnEnable()
    {
        GlobalManager.Instance.PowerWallManager.ActionPowerWallRefreshInfos += RefreshTextInfos;
        GlobalManager.Instance.ConfigManager.OnNavigationChange += RefreshTextInfos;

        // Without this call the labels would show stale text until the first event arrives.
        RefreshTextInfos();
    }

    private void OnDisable()
    {
        // These removals must mirror the subscriptions in OnEnable, or the managers keep calling
        // into a disabled component.
        GlobalManager.Instance.PowerWallManager.ActionPowerWallRefreshInfos -= RefreshTextInfos;
        GlobalManager.Instance.ConfigManager.OnNavigationChange -= RefreshTextInfos;
    }

    private void RefreshTextInfos()
    {
        //Rotation or MOvement
        if (InputManager.IsFlystickMapsToRotationPowerWall())
        {
            m_textActionJoystick.text = LocalizationUtil.GetLocalizedString("PowerWall", "Joystick Action: Rotation");
        }
        else
        {
            m_textActionJoystick.text = LocalizationUtil.GetLocalizedString("PowerWall", "Joystick Action: Movement");
        }

        //MOvement Mod
        string strAssistanceUiContent = LocalizationUtil.GetLocalizedString("PowerWall", "Navigation Mode");
        string textToAdd = "";
        // The general navigation mode applies by default and is replaced by the right-hand mode
        // only when the active power-wall hand is the player's right hand.
        MoveManager.MovementMode movementMode = GlobalManager.Instance.ConfigManager.NavigationMode;
        if (InputManager.GetActiveHandPowerWall() == VSPlayer.Instance.rightHand)
        {
            movementMode = GlobalManager.Instance.ConfigManager.NavigationModeRightHand;
        }

        // A mode not listed here leaves textToAdd empty, so the label ends with a trailing space.
        switch (movementMode)
        {
            case MoveManager.MovementMode.Free:
                textToAdd = LocalizationUtil.GetLocalizedString("AssistanceUI", "Libre");
                break;
            case MoveManager.MovementMode.HorizontalNavigation:
                textToAdd = LocalizationUtil.GetLocalizedString("AssistanceUI", "Navigation Horizontale");
                break;
            case MoveManager.MovementMode.Teleportation:
                textToAdd = LocalizationUtil.GetLocalizedString("AssistanceUI", "Téléportation");
                break;
            case MoveManager.MovementMode.VerticalNavigation:
                textToAdd = LocalizationUtil.GetLocalizedString("AssistanceUI", "Navigation Verticale");
                break;
        }

        // For Teleportation this gives the localized "Navigation Mode", a space, then the
        // localized "Téléportation".
        m_textModeNavigation.text = strAssistanceUiContent + " " + textToAdd;
    }
}
