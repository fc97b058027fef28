/*
 * Builds one button per input action listed by InputManager when it starts, placing each copy of
 * the button prefab under this object. It keeps the buttons' ActionButton components so all of
 * them can be switched off together. Each click forwards its action to that button's
 * SwitchActivation by message.
 */
using System.Collections.Generic;
using System.IO;
using Script;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Valve.VR;

public class ActionHelper : MonoBehaviour
{
    [SerializeField] private GameObject m_buttonType;
    private List<ActionButton> m_actionButtons = new List<ActionButton>();
    
    private void Start()
    {
        InputManager.Instance.AllActions.ForEach(action =>
        {
            // FileInfo is used only to take the last segment of the action's path; for example, a
            // path ending in Teleport_Left becomes the label Teleport Left once underscores are
            // replaced.
            FileInfo fileInfo = new FileInfo(action?.fullPath);
            Button button = InstantiateButton(fileInfo.Name);
            m_actionButtons.Add(button.GetComponent<ActionButton>());
            button.onClick.AddListener(() => button.SendMessage("SwitchActivation", action));
        });
    }
    
    private Button InstantiateButton(string name)
    {
        name = name.Replace("_"," ");
        GameObject instanceOfButton = Instantiate(m_buttonType, transform);
        instanceOfButton.name = name;
        TextMeshProUGUI textMeshProUGUI = instanceOfButton.GetComponentInChildren<TextMeshProUGUI>();
        Button buttonRun = instanceOfButton.GetComponent<Button>();
        textMeshProUGUI.text = name;
        LocalizeStringEvent localizeEvent = textMeshProUGUI.gameObject.GetComponent<LocalizeStringEvent>();
        // The spaced name also serves as the entry key in the AssistanceUI string table, and
        // RefreshString asks for the localized text of that entry.
        localizeEvent.StringReference.SetReference("AssistanceUI",name);
        localizeEvent.StringReference.RefreshString();
        return buttonRun;
    }

    public void DeactivateAllActionButtons()
    {
        foreach (var actionButton in m_actionButtons)
        {
            actionButton.ForceDeactivate();
        }
    }
}
