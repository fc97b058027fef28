using System;
using TMPro;
using UnityEngine.UI;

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

    /// <summary> A string of a smart-string table, given its arguments: it falls back to its key too. </summary>
    public static string GetLocalizedString(string table, string key, params object[] arguments) => GetLocalizedString(table, key);

    /// <summary> Labels the button that switches between desktop and VR with the mode it leads to. </summary>
    public static void SwitchDesktopVrTextsON(bool isVrMode, TextMeshProUGUI label)
    {
        if (label)
            label.text = GetLocalizedString("ConfigurationIHM", isVrMode ? "SwitchToDesktop" : "SwitchToVR");
    }

    /// <summary> Shows a browsing wheel entry's name, localised when it is one of the wheel's own names. </summary>
    public static void DoLocalizationOfWheelDefaultTexts(string name, Text label)
    {
        if (label)
            label.text = GetLocalizedString("Wheel", name);
    }
}
