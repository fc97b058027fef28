/*
 * Animates a switch-style Toggle by moving its handle between two mirrored positions and swapping
 * the handle and background colours. Initialization records the handle's starting position and
 * both images' colours as the off state. When m_isAutomatic is set, it also hooks OnSwitchToggle
 * to the toggle's value changes; otherwise callers refresh the visuals themselves.
 */
using UnityEngine;
using UnityEngine.UI;
 
[RequireComponent(typeof(Toggle))]
public class SwitchToggle : MonoBehaviour
{
    [SerializeField] private bool m_isAutomatic = true; 
    
    [SerializeField] private RectTransform m_uiHandleRectTransform;
    // Colors
    [SerializeField] private Color m_backgroundActiveColor;
    [SerializeField] private Color m_handleActiveColor;
    private Image m_backgroundImage;
    private Image m_handleImage;
   
    private Color m_backgroundDefaultColor;
    private Color m_handleDefaultColor;
   
    private Toggle toggle;
    public Toggle Toggle => GetComponent<Toggle>();
    private Vector2 m_handlePosition;
    private bool m_initialized;
    private bool m_isInitiated;
    void Awake()
    {
        TryInitializeToggle();
    }

    private void TryInitializeToggle()
    {
        if (m_isInitiated) return;
        
        toggle = GetComponent<Toggle>();

        m_handlePosition = m_uiHandleRectTransform.anchoredPosition;
        m_backgroundImage = m_uiHandleRectTransform.parent.GetComponent<Image>();
        m_handleImage = m_uiHandleRectTransform.GetComponent<Image>();

        m_backgroundDefaultColor = m_backgroundImage.color;
        m_handleDefaultColor = m_handleImage.color;

        if (m_isAutomatic)
        {
            toggle.onValueChanged.AddListener(OnSwitchToggle);
        }
   
        // Set before the call below, because OnSwitchToggle ignores every call until this flag is
        // true.
        m_initialized = true;
        if (toggle.isOn)
        {
            OnSwitchToggle(true);
        }
        m_isInitiated = true;

    }

    public void OnSwitchToggle(bool on){
        if (!m_initialized) return;
        if(on)
        {
            // The on position mirrors the stored off position through the anchor: a handle at
            // (-20, 0) when off moves to (20, 0).
            m_uiHandleRectTransform.anchoredPosition = m_handlePosition * -1;
        }else{
            m_uiHandleRectTransform.anchoredPosition = m_handlePosition;
        }

        if (m_backgroundImage)
            m_backgroundImage.color = on ? m_backgroundActiveColor : m_backgroundDefaultColor; 
        if (m_handleImage)
            m_handleImage.color = on ? m_handleActiveColor : m_handleDefaultColor;
    }

    private void OnDestroy()
    {
        toggle.onValueChanged.RemoveListener(OnSwitchToggle);
    }

    /// <summary>
    /// Setting isOn raises onValueChanged, so in automatic mode the visuals follow.
    /// </summary>
    public void PressToggle()
    {
        toggle.isOn = !toggle.isOn;
    }

    /// <summary>
    /// Initializes first when that has not happened yet, then matches the visuals to the current
    /// isOn value.
    /// </summary>
    public void RefreshToggleVisualsByToggleValue()
    {
        TryInitializeToggle();
        OnSwitchToggle(toggle.isOn);
    }
}
