using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dialog asking whether a selection is copied or cut (moved) to its destination; each call to
/// SetDialogBox replaces both handlers.
/// </summary>
public class CutOrCopyWindowBehaviour : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_messageToShow;
    [SerializeField] private Button m_btnCut;
    [SerializeField] private Button m_btnCopy;

    private event Action onCutAction;
    private event Action onCopyAction;

    public void BtnCut()
    {
        onCutAction?.Invoke();
    }

    public void BtnCopy()
    {
        onCopyAction?.Invoke();
    }

    public void SetDialogBox(string messageToShow, Action cutAction, Action copyAction)
    {
        if (m_messageToShow) m_messageToShow.text = messageToShow;
        onCutAction = cutAction;
        onCopyAction = copyAction;
        if (m_btnCut) m_btnCut.interactable = cutAction != null;
        if (m_btnCopy) m_btnCopy.interactable = copyAction != null;
    }
}
