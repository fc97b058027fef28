using Script.IHM.SharedFolders;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// La classe <c>DropDownWindowBehaviour</c> est un composant MonoBehaviour utilisé dans Unity.
/// </summary>
public class DropDownWindowBehaviour : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI m_messageToShow; //Le message associé 
    [SerializeField] private Button m_btnAccept; // Référence bouton accès de la fenetre
    [SerializeField] private Button m_btnCancel; // Référence bouton de refus  de la fenetre
    [SerializeField] private TMP_Dropdown m_dropDownTarget; // Liste déroulante des dossirs cibles

    private SharedFoldersVignette m_sharedFolderDestination; // Dossier partagé de destination
    private List<SharedFoldersVignette> m_inputAllAvailableSharedFolders; // Toutes les destinations possibles.

    event Action<SharedFoldersVignette> onAcceptAction;
    event Action onCancelAction;

    /// <summary>
    /// La méthode <c>BtnAccept</c> transmet le dossier partagé de destination choisi à l'action d'acceptation.
    /// </summary>
    public void BtnAccept()
    {
        onAcceptAction?.Invoke(m_sharedFolderDestination);
    }

    /// <summary>
    /// La méthode <c>BtnCancel</c> appelle l'action d'annulation.
    /// </summary>
    public void BtnCancel()
    {
        onCancelAction?.Invoke();
    }

    /// <summary>
    /// Called when the dropdown selection changes; option indices match the list order filled in
    /// SetDialogBox.
    /// </summary>
    public void DropDownTargetSelected()
    {
        // Assumes SetDialogBox has run, otherwise the folder list is null.
        m_sharedFolderDestination = m_inputAllAvailableSharedFolders[m_dropDownTarget.value];
    }

    /// <summary>
    /// La méthode <c>SetDialogBox</c> permet de parametrer dynamiquement la fenetre de choix du dossier de destination.
    /// </summary>
    /// <param name="messageToShow"></param>
    /// <param name="allAvailableSharedFolders"></param>
    /// <param name="acceptAction"></param>
    /// <param name="cancelAction"></param>
    public void SetDialogBox(string messageToShow, List<SharedFoldersVignette> allAvailableSharedFolders, Action<SharedFoldersVignette> acceptAction, Action cancelAction)
    {
        m_messageToShow.text = messageToShow;
        m_inputAllAvailableSharedFolders = allAvailableSharedFolders;
        // Clearing first means a reused window never keeps options from an earlier call.
        m_dropDownTarget.ClearOptions();
        List<string> listToFill = new List<string>();
        for (int i = 0; i < m_inputAllAvailableSharedFolders.Count; ++i)
        {
            // The label shown is the user-overridden folder name, in the same order as the input
            // list.
            listToFill.Add(m_inputAllAvailableSharedFolders[i].RefSharedFolders.GetUserOverridenFolderName());
        }
        m_dropDownTarget.AddOptions(listToFill);
        if (m_dropDownTarget.options.Count == 0)
        {
            m_btnAccept.interactable=false;
        }
        else
        {
            // The first folder is preselected because the dropdown shows index 0 without raising a
            // selection change.
            m_sharedFolderDestination = m_inputAllAvailableSharedFolders[0];
            m_btnAccept.interactable = true;
        }


        // Assignment replaces any handlers from a previous call rather than adding to them.
        onAcceptAction = acceptAction;
        onCancelAction = cancelAction;

        // This overrides the earlier setting: Accept needs both a handler and at least one folder.
        m_btnAccept.interactable = acceptAction != null && m_dropDownTarget.options.Count > 0;
        // The cancel button is only ever disabled here, never re-enabled, so a reused window keeps
        // it disabled.
        if (cancelAction == null)
        {
            m_btnCancel.interactable=false;
        }
    }
}
