/*
 * Logs the localized string for a given table and entry id.
 */
using UnityEngine;

namespace Script.Debugging
{
    public class DebugScript : MonoBehaviour
    {
        private void PrintLocalization(string table, string id)
        {
            Debug.Log(LocalizationUtil.GetLocalizedString(table, id));
        }
    }
}
