using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Script.ViSuAPI;
using Script.Formation.Data;
using Script.General.Managers;
using Script.IHM;

/// <summary>
/// This class handles the panel used to create and edit the API signals
/// </summary>
public class APISignalPanelBehaviour : MonoBehaviour
{
    /// <summary>
    /// The input field for the signal name
    /// </summary>
    [SerializeField]
    TMP_InputField m_signalName;
    /// <summary>
    /// The text displaying the description of the signal
    /// </summary>
    [SerializeField]
    TMP_Text m_signalDescription;
    /// <summary>
    /// The dropdown of the signals types
    /// </summary>
    [SerializeField]
    VrDropDown m_signalTypes;
    /// <summary>
    ///  The button to create the signal
    /// </summary>
    [SerializeField]
    VRButton m_signalCreateButton;
    /// <summary>
    ///  The button to save the signal
    /// </summary>
    [SerializeField]
    VRButton m_signalSaveButton;
    /// <summary>
    /// The button used to cancel the edtion of the signal
    /// </summary>
    [SerializeField]
    VRButton m_signalCancelButton;

    /// <summary>
    ///  The input controller link
    /// </summary>
    KeyboardController m_keyboardController
    {
        get
        {
            // The keyboard is looked up on every access, so the name field must always carry a
            // VrInputfield component.
            return m_signalName.GetComponent<VrInputfield>().m_keyboard;
        }
    }
    /// <summary>
    ///  The current signal
    /// </summary>
    public APISignal CurrentSignal = null;

    /// <summary>
    ///  The menu
    /// </summary>
    [SerializeField]
    private MenuWithTabsGenerator m_menuTabs;

    /// <summary>
    ///  The manageent tab
    /// </summary>
    [SerializeField]
    private GameObject m_gestionTab;

    /// <summary>
    /// Method called when  the behaviour is  enable
    /// </summary>
    void OnEnable()
    {
        // The options are rebuilt before the value is set, so the index refers to the current
        // signal list.
        BuildSignalDropdown();
        if (CurrentSignal != null)
        {
            // An unknown code falls back to index 0, so the first signal is shown instead of
            // failing.
            m_signalTypes.value = GetIndexBySignalCode(CurrentSignal.m_signalCode);
            m_signalName.text = CurrentSignal.GetTitle();
            m_signalCreateButton.gameObject.SetActive(false);
            m_signalSaveButton.gameObject.SetActive(true);
            m_signalCancelButton.gameObject.SetActive(true);
        }
        else
            Reset();
        // This runs after both branches, so the name lock is based on the final CurrentSignal.
        InitializeUnmodifiableParameters();
    }

    /// <summary>
    /// Method to initialize parameters that are unmodifiable
    /// </summary>
    private void InitializeUnmodifiableParameters()
    {
        // The name stays locked only when the signal's item is a signal item whose formation data
        // is a formation step; with no signal the field can always be edited.
        m_signalName.interactable = CurrentSignal == null || !(CurrentSignal.Item is RvDESignalItem sensorItem && sensorItem.FormationData is FormationStep);
    }

    /// <summary>
    /// Method to get the index corresponding to signal code
    /// </summary>
    /// <param name="signalCode">the signal code</param>
    private int GetIndexBySignalCode(string signalCode)
    {
        // Dropdown indices line up with this list only because BuildSignalDropdown adds the names
        // in the same order.
        List<Script.ViSuAPI.Signal> listeSignal = GlobalManager.Instance.APIManager.Signals;
        int lSignalCount = listeSignal.Count;
        for (int i = 0; i < lSignalCount; i++)
        {
            if (listeSignal[i].Id == signalCode)
            {
                return i;
            }
        }
        // Returns 0 when nothing matches, which is also the index of a real signal.
        return 0;
    }
    /// <summary>
    /// Method to reset the panel of signal
    /// </summary>
    private void Reset()
    {
        m_signalName.text = "";
        m_signalTypes.value = 0;
        m_signalCreateButton.gameObject.SetActive(true);
        m_signalSaveButton.gameObject.SetActive(false);
        m_signalCancelButton.gameObject.SetActive(false);
        CurrentSignal = null;
    }
    /// <summary>
    /// Method to rebuild the dropdown
    /// </summary>
    private void BuildSignalDropdown()
    {
        // Options are cleared first, so an empty signal list leaves the dropdown blank.
        m_signalTypes.ClearOptions();
        // Create a list
        List<string> names = new List<string>();
        if (GlobalManager.Instance.APIManager.Signals.Count <= 0)
        {
            // A disabled dropdown is what CreateSignal checks to refuse creation when no signals
            // exist.
            m_signalTypes.interactable = false;
            // Returning here leaves the description text unchanged from before.
            return;
        }
        m_signalTypes.interactable = true;
        //for each signal
        foreach (Script.ViSuAPI.Signal sensor in GlobalManager.Instance.APIManager.Signals)
        {
            // Add its name to the list
            names.Add(sensor.Name);
        }

        // Add list to the dropdown
        m_signalTypes.AddOptions(names);

        // The description follows the caption, which now shows the first option.
        UpdateSignalDescription();
    }
    /// <summary>
    /// Method to Update the description
    /// </summary>
    public void UpdateSignalDescription()
    {
        // The signal is looked up by its visible caption text, so two signals with the same name
        // cannot be told apart.
        m_signalDescription.text = GlobalManager.Instance.APIManager.GetDescriptionOfSignal(m_signalTypes.captionText.text);
    }
    /// <summary>
    /// Method called when the behaviour is disable
    /// </summary>
    void OnDisable()
    {
        // Hides the on-screen keyboard so it does not stay open after the panel closes.
        m_keyboardController?.gameObject.SetActive(false);
    }
    /// <summary>
    /// Method to cancel the edition of the signal
    /// </summary>
    public void Cancel()
    {
        CurrentSignal = null;
        // Unlike SaveEdition, there is no null check on the menu here, so it must be assigned.
        m_menuTabs.Navigate(m_gestionTab.gameObject);
    }
    /// <summary>
    /// Method to save the edition of the signal
    /// </summary>
    public void SaveEdition()
    {
        // The signal is passed by the selected caption text, not by its index.
        GlobalManager.Instance.APIManager.UpdateSignal(CurrentSignal, m_signalTypes.captionText.text, m_signalName.text);
        // Reset must come after UpdateSignal because it clears CurrentSignal.
        Reset();
        if (m_menuTabs)
        {
            m_menuTabs.Navigate(m_gestionTab.gameObject);
        }
    }
    /// <summary>
    /// Method to create the signal
    /// </summary>
    public void CreateSignal()
    {

        // A non-interactable dropdown means there are no signals, so the user is told creation is
        // impossible.
        if (!m_signalTypes.interactable)
        {
            NotificationManager.Get()?.CreateNotification(LocalizationUtil.GetLocalizedString("Evronex API", "NoSignalCreation"));
            return;
        }
        // The signal type is identified by the caption text, so signal names need to be unique.
        GlobalManager.Instance.APIManager.CreateSignal(m_signalTypes.captionText.text, m_signalName.text);
        // The form is cleared for the next creation whatever CreateSignal did.
        Reset();
    }
}
