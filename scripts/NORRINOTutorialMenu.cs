using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The home tutorial's information menu: a description and a confirmation button. Lock brings it up;
/// the tutorial step then gives its text and what confirming does.
/// </summary>
public class NORRINOTutorialMenu : MonoBehaviour
{
    [SerializeField] private TMP_Text m_description;
    [SerializeField] private Button m_confirmationButton;

    public void Lock()
    {
        gameObject.SetActive(true);
    }

    public void ChangeInformationTutorialDescription(string description)
    {
        m_description.text = description;
    }

    /// <summary>
    /// Confirming runs the given action only, in place of the previous step's.
    /// </summary>
    public void SetConfirmationButtonAction(Button.ButtonClickedEvent action)
    {
        m_confirmationButton.onClick.RemoveAllListeners();
        m_confirmationButton.onClick.AddListener(action.Invoke);
    }
}
