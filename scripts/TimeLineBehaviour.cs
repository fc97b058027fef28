using UnityEngine;
using UnityEngine.UI;
using TMPro;

// Instantiate this script once in a video monobehaviour prefab
// Only set the reference of the timeline slider
// The rest will be set up by this script
[ExecuteAlways]
public class TimelineBehaviour : MonoBehaviour
{
    [SerializeField] private Slider m_slider = null;
    [SerializeField] private TextMeshPro m_timeStampTextTMP = null;
    [SerializeField] private TextMeshProUGUI m_timeStampTextUGUI = null, m_timeMaximumTextUGUI = null;

// Start is called before the first frame update
void Start()
    {
        // When no slider is assigned in the Inspector, the Slider on the same object is used.
        if (!m_slider)
        {
            m_slider = GetComponent<Slider>();
        }
    }

    // Fetch the slider's value
    // Transform it in a time value (Minutes: Seconds)
    // Display it via TextMeshPro on a 3D object
    void Update()
    {
        // With ExecuteAlways this also runs in edit mode, where Start may not have run yet, so the
        // serialized reference is used then.
        float sliderValue = m_slider.value;

        // The 3D TMP label takes priority, and the UGUI label is only filled when no 3D label is
        // set.
        if (m_timeStampTextTMP)
        {
            m_timeStampTextTMP.text = TransformIntoTime(sliderValue);
        }
        else if (m_timeStampTextUGUI)
        {
            m_timeStampTextUGUI.text = TransformIntoTime(sliderValue);
        }
        if (m_timeMaximumTextUGUI)
        {
            m_timeMaximumTextUGUI.text = TransformIntoTime(m_slider.maxValue);
        }
    }

    /// <summary>
    /// Truncates to whole seconds and shows m:ss with no hour rollover. For example, 125.7 gives
    /// "2:05" and 3700 gives "61:40".
    /// </summary>
    private string TransformIntoTime(float sliderValue)
    {
        int minute = (int)sliderValue / 60;
        int seconds = (int)sliderValue % 60;

        if (seconds < 10)
        {
            return string.Format("{0}:0{1}", minute, seconds);
        }
        else
        {
            return string.Format("{0}:{1}", minute, seconds);
        }
    }
}
