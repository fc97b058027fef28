// Stand-in for UnityEngine.Localization.Settings.LocalizedStringDatabase (Unity Localization package,
// not here): looks up string table entries. The string tables are not in the tree, so an entry's
// localized string is its key.
namespace UnityEngine.Localization.Settings
{
    public class LocalizedStringDatabase
    {
        public string GetLocalizedString(string tableReference, string tableEntryReference) => tableEntryReference;
    }
}
