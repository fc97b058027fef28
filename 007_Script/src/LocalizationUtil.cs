using System;

/// <summary>
/// Looks up the user-facing strings by table and key. The localisation string tables are not in
/// the tree, so every lookup falls back to its key.
/// </summary>
public static class LocalizationUtil
{
    /// <summary> A table and key pair, as the inspector stores it on a component. </summary>
    [Serializable]
    public class LocalizationSerializableTableKey
    {
        public string TableName;
        public string KeyName;
    }

    public static string GetLocalizedString(string table, string key) => key ?? string.Empty;
}
