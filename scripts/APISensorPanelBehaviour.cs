using TMPro;
using UnityEngine;
using Script.ViSuAPI;
using Script.IHM;
using Script.General.Managers;
using UnityEngine.UI;
using Script.Formation.Data;

/// <summary>
/// This class handles the panel used to create and edit the API sensors
/// </summary>
public class APISensorPanelBehaviour : MonoBehaviour
{
    /// <summary>
    /// The input field for the sensor name
    /// </summary>
    [SerializeField]
    TMP_InputField m_sensorName;
    /// <summary>
    /// The dropdown of the sensors types
    /// </summary>
    [SerializeField]
    VrDropDown m_sensorTypes;
    /// <summary>
    ///  The button to create the sensor
    /// </summary>
    [SerializeField]
    VRButton m_sensorCreateButton;
    /// <summary>
    ///  The button to save the sensor
    /// </summary>
    [SerializeField]
    VRButton m_sensorSaveButton;
    /// <summary>
    /// The button used to cancel the edtion of the sensor
    /// </summary>
    [SerializeField]
    VRButton m_sensorCancelButton;

    /// <summary>
    /// The input controller link
    /// </summary>
    KeyboardController m_keyboardController
    {
        get
        {
            // The keyboard is looked up on every access, so the name field must always carry a
            // VrInputfield component.
            return m_sensorName.GetComponent<VrInputfield>().m_keyboard;
        }
    }

    /// <summary>
    /// The current sensor
    /// </summary>
    public APISensor CurrentSensor = null;

    /// <summary>
    /// The menu
    /// </summary>
    [SerializeField]
    private MenuWithTabsGenerator m_menuTabs;

    /// <summary>
    /// The manageent tab
    /// </summary>
    [SerializeField]
    private GameObject m_gestionTab;

    /// <summary>
    /// Method called when  the behaviour is  enable
    /// </summary>
    void OnEnable()
    {
        // A sensor set before the panel is enabled switches the panel into edit mode; with no
        // sensor set it opens in create mode.
        if (CurrentSensor != null)
        {
            m_sensorName.text = CurrentSensor.name;
            // The dropdown index is taken straight from the shape value, so the option order must
            // match the shape enum order.
            m_sensorTypes.value = (int)CurrentSensor.Shape;
            // The type cannot change while editing, only the name.
            m_sensorTypes.interactable = false;
            m_sensorCreateButton.gameObject.SetActive(false);
            m_sensorSaveButton.gameObject.SetActive(true);
            m_sensorCancelButton.gameObject.SetActive(true);
        }
        else
        {
            m_sensorTypes.interactable = true;
            // Reset also clears CurrentSensor, so the panel is always in create mode after this.
            Reset();
        }
        // This runs after both branches, so the name lock is based on the final CurrentSensor.
        InitializeUnmodifiableParameters();
    }

    /// <summary>
    /// Method to initialize parameters that are unmodifiable
    /// </summary>
    private void InitializeUnmodifiableParameters()
    {
        // The name stays locked only when the sensor's item is a sensor item whose formation data
        // is a formation step; with no sensor the field can always be edited.
        m_sensorName.interactable = CurrentSensor == null || !(CurrentSensor.Item is RvDESensorItem sensorItem && sensorItem.FormationData is FormationStep);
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
    /// Method to cancel the edition of the sensor
    /// </summary>
    public void Cancel()
    {
        CurrentSensor = null;
        // Unlike SaveEdition, there is no null check on the menu here, so it must be assigned.
        m_menuTabs.Navigate(m_gestionTab.gameObject);
    }

    /// <summary>
    /// Method to reset the panel of sensor
    /// </summary>
    private void Reset()
    {
        m_sensorName.text = "";
        m_sensorTypes.value = 0;
        m_sensorCreateButton.gameObject.SetActive(true);
        m_sensorSaveButton.gameObject.SetActive(false);
        m_sensorCancelButton.gameObject.SetActive(false);
        CurrentSensor = null;
    }
    /// <summary>
    /// Method to save the edition of the sensor
    /// </summary>
    public void SaveEdition()
    {
        // Build sensor
        CurrentSensor.ToItem();
        // Update sensor
        CurrentSensor.SetTitle(m_sensorName.text);
        // The session is updated only after the new title is set, so the saved session holds the
        // new name.
        CurrentSensor.UpdateSession();
        // Reset
        Reset();
        if (m_menuTabs)
        {
            m_menuTabs.Navigate(m_gestionTab.gameObject);
        }
    }
    /// <summary>
    /// Method to create the sensor
    /// </summary>
    public void CreateSensor()
    {
        // The dropdown index is passed as the sensor type, so the option order must match what
        // CreateSensor expects.
        GlobalManager.Instance.APIManager.CreateSensor(m_sensorTypes.value,m_sensorName.text);
        // The form is cleared for the next creation whatever CreateSensor did.
        Reset();
    }
}
