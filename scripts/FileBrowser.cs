/*
 * Shows the SimpleFileBrowser load dialog for picking several files, with a localized title and an
 * "Ajouter" confirm button.
 */
using UnityEngine;
using SimpleFileBrowser;


public class FileBrowser : MonoBehaviour
{
    public void OpenFileBrowser()
    {
        string placeholderText = LocalizationUtil.GetLocalizedString("Tablette", "Choosefilesimport");
        // The two nulls leave the starting folder and file name unset.
        SimpleFileBrowser.FileBrowser.ShowLoadDialog((files) => { },
            () => { },
            SimpleFileBrowser.FileBrowser.PickMode.Files, true, null, null, placeholderText, "Ajouter");
    }
}
