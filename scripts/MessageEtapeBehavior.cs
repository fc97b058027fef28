/*
 * Dialog that switches the step edition menu's microphone on or off and, when accepted, starts
 * that menu's recording; accepting and refusing both hide the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageEtapeBehavior : MonoBehaviour
{

    [SerializeField]
    private GameObject m_stepEdition;

    private Script.Learning.StepEditionMenu m_stepEditionMenu;

    /// <summary>
    /// Micro Setting
    /// </summary>
    private bool m_isMicrophoneRegistering = true;
  

    /// <summary>
    /// The menu component is looked up once here, so the button handlers rely on Start having run
    /// before they are used.
    /// </summary>
    private void Start() {

        // Initialize common variable
        m_stepEditionMenu = m_stepEdition.GetComponent<Script.Learning.StepEditionMenu>();
    }

    public void RecorderMicrophone()
    {
        m_isMicrophoneRegistering = true;
        m_stepEditionMenu.SetMicrophoneOn();
    }

    public void MuteMicrophone()
    {
        m_isMicrophoneRegistering = false;
        m_stepEditionMenu.SetMicrophoneOff();
    }

    public void Accept()
    {
        m_stepEditionMenu.Record();
        this.gameObject.SetActive(false);
    }

    public void Refuse()
    {
        this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }

}
