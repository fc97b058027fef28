/*
 * Wraps a VsResourcesFile so shared-folder UI code can read its name, path, 3D models and edit
 * state through ISharedFolders and IItemVignettable. Most calls forward directly to the wrapped
 * file, so the adapter and any other holder of that file see the same name, directory and lock
 * state. The constructor stores the file and the custom flag only when the file is non-null. A
 * folder counts as up to date when the current user holds its lock, or when the recorded last
 * instance update equals the instances file's write time on disk.
 */
using System.Collections.Generic;
using System.IO;
using Script._3DModelDisplay.VsImportItem;
using Script.Interfaces;
using Script.Interfaces.Adapters;

namespace Script.IHM.SharedFolders
{
    public class SharedFoldersAdapter : ISharedFolders, IItemVignettable
    {
        /// <summary>
        /// Set only in the constructor; the menu uses it to decide whether a vignette sits in the
        /// custom or the official list.
        /// </summary>
        private bool m_isCustomFolder;
        private VsResourcesFile m_vsResourcesFile;

        public SharedFoldersAdapter(VsResourcesFile vsResourcesFile, bool isCustom, string overridenFolderName, bool canWriteFile)
        {
            if (vsResourcesFile != null)
            {
                m_vsResourcesFile = vsResourcesFile;
                // The name override and write permission are pushed into the resource file itself,
                // not kept in the adapter.
                m_vsResourcesFile.InitializeAndSetNameVariableForSharedFolder(overridenFolderName, canWriteFile);
                m_isCustomFolder = isCustom;
            }
        }

        /// <summary>
        /// A lock held by this user short-circuits the check, so a folder being edited locally is
        /// always reported as up to date.
        /// </summary>
        private bool GetStatutIsAJour(VsResourcesFile vsResourcesFile)
        {
            if (vsResourcesFile.IsLockedByMe())
            {
                return true;
            }
            FileInfo fichier = new FileInfo(Path.Combine(vsResourcesFile.GetDirectory().FullName, "resources_instances.msz"));
            // An exact UTC timestamp match is required, so any later write to the instances file
            // on disk makes the status stale.
            if (vsResourcesFile.GetLastTimeInstanceUpdate().Equals(fichier.LastWriteTimeUtc))
            {
                return true;
            }
            return false;
        }

        #region ISharedFolders

        // Obtient le nom du dossier
        public string GetFolderName()
        {
            return m_vsResourcesFile.GetDirectoryName();
        }

        // Obtient le répertoire
        public DirectoryInfo GetDirectory()
        {
            return m_vsResourcesFile.GetDirectory();
        }

        public VsResourcesFile GetResFile()
        {
            return m_vsResourcesFile;
        }

        public void SetResFile(VsResourcesFile file)
        {
            m_vsResourcesFile = file;
        }

        public void SetNewResFile(string newDirectory)
        {
            m_vsResourcesFile.UpdateDirectory(newDirectory);
        }

        // Obtient le chemin complet du dossier
        public string GetFolderPath()
        {
            return m_vsResourcesFile.GetDirectory().FullName;
        }

        // Vérifie si le statut est à jour
        public bool GetStatutIsAJour()
        {
            return GetStatutIsAJour(m_vsResourcesFile);
        }

        // Vérifie si le dossier est un dossier personnalisé
        public bool GetIsCustomFolder()
        {
            return m_isCustomFolder;
        }

        // Obtient le nom de l'auteur
        public string GetAuthorName()
        {
            return "X";
        }

        // Obtient la liste des modèles 3D
        public IReadOnlyList<VsImportItem> GetList3DModels()
        {
            // Returns null rather than an empty list when there is no resource file; the menu
            // reads the result with ?. for this reason.
            if (m_vsResourcesFile == null)
            {
                return null;
            }
            return m_vsResourcesFile.GetUserModelsInLocalDataBase();
        }
        public string GetUserOverridenFolderName()
        {
            return m_vsResourcesFile.GetName();
        }

        public void SetUserOverridenFolderName(string newCustomName)
        {
            // Renaming always passes true for the write flag, whereas the constructor takes that
            // flag from its caller.
            m_vsResourcesFile.InitializeAndSetNameVariableForSharedFolder(newCustomName, true);
        }
        public bool CanIEditIt()
        {
            // Editing is allowed only while this user holds the lock on the resource file.
            return m_vsResourcesFile.IsLockedByMe();
        }
        #endregion
    }
}
