// Stand-in for UnityEngine.PostProcessing.PostProcessingProfile (the Unity engine is not here): a
// post-processing (v1) profile as the program extended it with a blur display switch: keeps the
// switch and raises OnBlurDisplayChanged when it changes.
using UnityEngine.Events;

namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : ScriptableObject
    {
        private bool m_blurDisplay;

        public UnityEvent OnBlurDisplayChanged = new UnityEvent();

        public bool GetBlurDisplay() => m_blurDisplay;

        public void DisplayBlur(bool display)
        {
            if (m_blurDisplay == display) return;
            m_blurDisplay = display;
            OnBlurDisplayChanged.Invoke();
        }
    }
}
