/*
 * Shows a tooltip whose text is looked up in the "Tooltips" localization table.
 */
using Nova.TMP;
using UnityEngine;
using UnityEngine.Localization.Components;

namespace Script
{
    public class SimpleInfoBulle : MonoBehaviour
    {
        [SerializeField] private TextMeshProTextBlock m_textBlock;
        [SerializeField] private LocalizeStringEvent m_localizer;

        /// <summary>
        /// The argument is used as the entry key in that table, not as displayed text.
        /// RefreshString applies the new string at once.
        /// </summary>
        public void SetTextBlock(string text)
        {
            m_localizer.StringReference = new UnityEngine.Localization.LocalizedString("Tooltips", text);
            m_localizer.RefreshString();
        }
    }
}
