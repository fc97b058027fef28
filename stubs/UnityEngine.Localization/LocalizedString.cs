// Stand-in for UnityEngine.Localization.LocalizedString (Unity Localization package, not here): a
// reference to one entry of a string table. The string tables are not in the tree, so the
// localized string is the entry's key. RefreshString hands the string to the LocalizeStringEvent
// that holds this reference.
using System;

namespace UnityEngine.Localization
{
    [Serializable]
    public class LocalizedString
    {
        internal Action<string> m_stringChanged;

        public LocalizedString() { }

        public LocalizedString(string tableReference, string entryReference)
        {
            SetReference(tableReference, entryReference);
        }

        public string TableReference { get; private set; }
        public string TableEntryReference { get; private set; }

        /// <summary> Values for the entry's placeholders (kept; the entry is its key here). </summary>
        public System.Collections.Generic.IList<object> Arguments { get; set; }

        public void SetReference(string table, string entry)
        {
            TableReference = table;
            TableEntryReference = entry;
        }

        public string GetLocalizedString() =>
            Settings.LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);

        public void RefreshString() => m_stringChanged?.Invoke(GetLocalizedString());
    }
}
