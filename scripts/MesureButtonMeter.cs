/*
 * Toggle button for measuring along one axis. Each ExecuteAction flips the activation state,
 * invokes m_OnActivation with this button and its axis, and sets the button's normal color to
 * match the state. Clicks through the Button only play a sound, locking disables the Button
 * component, and Reset returns to an unlocked, deactivated state.
 */
using UnityEngine;
using UnityEngine.UI;

public class LineColliderEvent : UnityEngine.Events.UnityEvent<Script.Tools.Measures.LineCollider> { }
public class MesureButtonMeter : MonoBehaviour
{

    public MeasureCreationBehaviour.AXIS axis;
    

    public ButtonAction m_OnActivation;
    public bool m_activationState;
    [SerializeField] public Sprite image;
    [SerializeField] private Color m_activatedColor;
    [SerializeField] private Color m_deactivatedColor = Color.white;

    public AudioClip m_segmentClickedSound;
    private AudioSource m_audioSource;

    private Image m_cursorImage;


    private bool m_isUnlocked = true;
    [SerializeField] public Image imageComponent;


    [System.Serializable]
    public class ButtonAction : UnityEngine.Events.UnityEvent<MesureButtonMeter, MeasureCreationBehaviour.AXIS> { }

    [SerializeField] private UnityEngine.UI.Button m_button;

    /// <summary>
    /// The setter also enables or disables the Button component, so a locked button stops reacting
    /// to clicks.
    /// </summary>
    public bool Unlocked
    {
        get
        {
            return m_isUnlocked;
        }
        set
        {
            m_isUnlocked = value;
            m_button.enabled = m_isUnlocked;
        }
    }

    /// <summary>
    /// Button.colors returns a ColorBlock struct by value, so it is copied, changed and assigned
    /// back. Interactable is turned off while the state and colors change.
    /// </summary>
    public void ExecuteAction()
    {
        if (!Unlocked)
        {
            return;
        }
        m_button.interactable = false;
        m_activationState = !m_activationState;
        m_OnActivation.Invoke(this, axis);
        var c = m_button.colors;
        c.normalColor = m_activationState ? m_activatedColor : m_deactivatedColor;
        m_button.colors = c;
        m_button.interactable = true;
    }


    /// <summary>
    /// Uses the Button on the same object if none is assigned and adds the click listener once. It
    /// also replaces the deactivated color with the button's current normal color, so the value set
    /// in the inspector is overwritten.
    /// </summary>
    protected void Start()
    {

        
        imageComponent = GetComponent<Image>();
        if (image)
        {
            imageComponent.sprite = image;

        }

        m_audioSource = GetComponent<AudioSource>();

        if ((!m_button))
        {
            m_button = GetComponent<Button>();
        }
        m_button.onClick.AddListener(OnButtonClick);
        m_deactivatedColor = m_button.colors.normalColor;


    }


    /// <summary>
    /// Only plays the click sound; toggling happens through ExecuteAction. It needs an AudioSource
    /// on this object.
    /// </summary>
    private void OnButtonClick()
    {
        if (!Unlocked)
        {
            Debug.Log("you have clicked this " + gameObject.name + " button but its locked");
            return;
        }
        m_audioSource.clip = m_segmentClickedSound;
        m_audioSource.Play();

    }

    /// <summary>
    /// Forces the deactivated state and color and unlocks the button, without invoking
    /// m_OnActivation.
    /// </summary>
    public void Reset()
    {
        m_button.interactable = false;
        m_activationState = false;
        Unlocked = true;
        var c = m_button.colors;
        c.normalColor = m_deactivatedColor;
        m_button.colors = c;
        m_button.interactable = true;
    }
}
