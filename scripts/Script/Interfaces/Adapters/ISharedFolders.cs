/*
 * Contract for a shared folder shown as a vignettable item: its name, path and DirectoryInfo,
 * author and edit rights, a user-set display name, and the VsResourcesFile behind it with its 3D
 * models.
 */
using System.Collections.Generic;
using System.IO;
using Script._3DModelDisplay.VsImportItem;
using UnityEngine;

namespace Script.Interfaces.Adapters
{
    public interface ISharedFolders : IItemVignettable
    {
        string GetFolderName();
        string GetFolderPath();

        bool GetStatutIsAJour();

        bool GetIsCustomFolder();

        string GetAuthorName();
        
        string GetUserOverridenFolderName();
        void SetUserOverridenFolderName(string newCustomName);
        
        bool CanIEditIt();

        /// <summary>
        /// Takes a directory path string, while SetResFile takes an already built VsResourcesFile.
        /// </summary>
        void SetNewResFile(string newDirectory);

        DirectoryInfo GetDirectory();

        void SetResFile(VsResourcesFile file);

        VsResourcesFile GetResFile();

        IReadOnlyList<Script._3DModelDisplay.VsImportItem.VsImportItem> GetList3DModels();
    }
}
