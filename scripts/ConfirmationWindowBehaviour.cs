/*
 * Stores the handlers from SetDialogBox, which the accept and cancel buttons run through BtnAccept
 * and BtnCancel; until it is first called, a press does nothing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Yes/no dialog: a message, an accept and a cancel button; each call to SetDialogBox replaces
/// both handlers.
/// </summary>
public class ConfirmationWindowBehaviour : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_messageToShow;
    [SerializeField] private Button m_btnAccept;
    [SerializeField] private Button m_btnCancel;

    private event Action onAcceptAction;
    private event Action onCancelAction;

    public void BtnAccept()
    {
        onAcceptAction?.Invoke();
    }

    public void BtnCancel()
    {
        onCancelAction?.Invoke();
    }

    public void SetDialogBox(string messageToShow, Action acceptAction, Action cancelAction)
    {
        if (m_messageToShow) m_messageToShow.text = messageToShow;
        onAcceptAction = acceptAction;
        onCancelAction = cancelAction;
        // A null handler greys out its button, so a dialog given only an accept action has one
        // usable button; a missing button reference is skipped.
        if (m_btnAccept) m_btnAccept.interactable = acceptAction != null;
        if (m_btnCancel) m_btnCancel.interactable = cancelAction != null;
    }
}
