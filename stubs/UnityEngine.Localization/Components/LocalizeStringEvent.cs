// Stand-in for UnityEngine.Localization.Components.LocalizeStringEvent (Unity Localization package,
// not here): the component that puts a localized string on its object's text. RefreshString, on the
// component or on its StringReference, raises OnUpdateString with the string, as does enabling it
// while it holds a string.
using UnityEngine.Events;

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        private LocalizedString m_stringReference;

        public UnityEvent<string> OnUpdateString { get; } = new UnityEvent<string>();

        public LocalizedString StringReference
        {
            get
            {
                if (m_stringReference == null)
                    StringReference = new LocalizedString();
                return m_stringReference;
            }
            set
            {
                if (m_stringReference != null)
                    m_stringReference.m_stringChanged = null;
                m_stringReference = value;
                if (value != null)
                    value.m_stringChanged = OnUpdateString.Invoke;
            }
        }

        public void RefreshString() => StringReference.RefreshString();

        private void OnEnable()
        {
            if (m_stringReference?.TableEntryReference != null)
                RefreshString();
        }
    }
}
