using System.Globalization;
using Script.General.Managers;
using TMPro;
using UnityEngine;

public class Library3DParameters : MonoBehaviour
{
    [SerializeField] private TMP_InputField m_translationInputText, m_rotationInputText, m_scaleInputText;
    [SerializeField] private VrDropDown translationDropDown;
    [SerializeField] private KeyboardController m_keyboard;

    // Start is called before the first frame update
    void Start()
    {
        // The fields are filled from the stored steps. The translation step is shown as stored,
        // with no unit coefficient undone.
        m_translationInputText.text = GlobalManager.Instance.UserManager.m_translationStep.ToString();
        m_rotationInputText.text = GlobalManager.Instance.UserManager.m_rotationStep.ToString();
        m_scaleInputText.text = GlobalManager.Instance.UserManager.m_scaleStep.ToString();
    }

    /// <summary> Launches when translation step value is changed by the user
    /// </summary>
    public void OnTranslationStepChange()
    {
        // The typed number is scaled by the unit chosen in the dropdown. For example, "5" with
        // option 2 stores 0.05.
        GlobalManager.Instance.UserManager.m_translationStep = GetValidInputValue(m_translationInputText.text) * GetAdvancedTranslationUnitCoef();
    }

    /// <summary> Launches when rotation step value is changed by the user
    /// </summary>
    public void OnRotationStepChange()
    {
        GlobalManager.Instance.UserManager.m_rotationStep = GetValidInputValue(m_rotationInputText.text);
    }

    /// <summary> Launches when scale step value is changed by the user
    /// </summary>
    public void OnScaleStepChange()
    {
        GlobalManager.Instance.UserManager.m_scaleStep = GetValidInputValue(m_scaleInputText.text);
    }

    /// <summary> Submits the virtual keyboard and deactivates it by setting its parent object's state to inactive
    /// </summary>
    public void SubmitKeyboard()
    {
        m_keyboard.gameObject.SetActive(false);
    }

    /// <summary> Get the float equivalent value of a string
    /// </summary>
    /// <param name="inputToCheck">string to convert into float</param>
    /// <returns>float equivalent to string given</returns>
    private float GetValidInputValue(string inputToCheck)
    {
        // Commas become dots before parsing, so "1,5" and "1.5" both parse as 1.5 under any culture.
        inputToCheck = inputToCheck.Replace(",", ".");
        float value;
        // The TryParse result is ignored, so unparsable or empty text yields 0.
        float.TryParse(inputToCheck, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        return value;
    }

    /// <summary>
    /// Maps dropdown index to a multiplier: 1 gives 1000, 2 gives 1/100, 3 gives 1/1000, and
    /// anything else gives 1.
    /// </summary>
    private float GetAdvancedTranslationUnitCoef()
    {
        float toReturn;
        switch(translationDropDown.value)
        {
            case 1:
                toReturn = 1000.0f;
                break;
            case 2:
                toReturn = 1.0f / 100.0f;
                break;
            case 3:
                toReturn = 1.0f / 1000.0f;
                break;
            default:
                toReturn = 1.0f;
                break;
        }
        return toReturn;
    }
}
