using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script._3DModelDisplay.VsImportItem;
using Script.AbstractClasses;
using Script.Formation.Data;
using Script.Formation.IHM;
using Script.General.Managers;
using Script.Interfaces.Adapters;
using Script.Segmentation;
using Script.Tools.Annotation;
using Script.Tools.Import;
using Sirenix.Utilities;
using UnityEngine;

namespace Script.Library3d
{
    /// <summary>
    /// Base for shared-folder vignettes that can be reloaded from disk. Refresh closes an open
    /// formation from this folder, then DeleteModelsForDirectory removes the folder's documents,
    /// formations, vignettes, imported models and resource file from the session. Refresh then
    /// clears the import bookkeeping in the resource file, adds the folder's resources.vsres back
    /// to the session's resource pack and records the model database's write time. Subclasses
    /// supply the directory, resource file, model list and shared-folder reference that every step
    /// compares against.
    /// </summary>
    public abstract class RefreshPartageVignettes : ViewportVignettes
    {
        protected abstract DirectoryInfo GetDirectory();
        protected abstract VsResourcesFile GetResFile();
        protected abstract IReadOnlyList<VsImportItem> GetList3DModels();
        protected abstract ISharedFolders GetSharedFolderRef();

        public void Refresh(bool isFormation = false)
        {

            // An open formation whose parent resource file is this folder's is closed first,
            // because its objects are destroyed further down.
            if (FormationUnit.ActiveFormation != null && FormationUnit.ActiveFormation.GetParentResFile() == GetSharedFolderRef().GetResFile())
            {
                FormationManager.CloseOpenedFormation();
            }
            var currentDirectoryName = GetDirectory().FullName;

            // isRefreshed true keeps the writable-dictionary entry for resources.vsres. dispose
            // false leaves the lock file in place and passes false to DestroyResFile.
            DeleteModelsForDirectory(currentDirectoryName, true, false);

            // The same resources.vsres path that AddExistingResources uses below to register the
            // folder again.
            var resourcesFilePath = new FileInfo(Path.Combine(currentDirectoryName, "resources.vsres"));
            var directoryInfo = new DirectoryInfo(currentDirectoryName);
            var resFile = GetResFile();

            // Each import item is dropped from the list kept under its OriginPath, and a path
            // loses both dictionary entries only when its last item goes. Example: two items share
            // a path; the first leaves one item behind, and the second empties the list, so the
            // path is removed from both dictionaries.
            foreach (var item in resFile.GetResAllImportItems())
            {
                if (item == null)
                {
                    continue;
                }
                var isRemaining = false;
                if (resFile.VsImportItemsDictionary.TryGetValue(item.OriginPath, out var list))
                {
                    list.Remove(item);
                    if (list.Count != 0)
                    {
                        isRemaining = true;
                    }
                    else
                        resFile.VsImportItemsDictionary.Remove(item.OriginPath);
                }
                if (!isRemaining)
                {
                    if (!resFile.ModelImportedInDeDataBaseDictionary.TryGetValue(item.OriginPath, out _))
                    {
                        // Every path whose last item is removed must still be in
                        // ModelImportedInDeDataBaseDictionary. Otherwise the refresh stops here
                        // with an InvalidOperationException and leaves the earlier items already
                        // changed.
                        throw new System.InvalidOperationException(); // something wrong happens
                    }
                    resFile.ModelImportedInDeDataBaseDictionary.Remove(item.OriginPath);
                    resFile.VsImportItemsDictionary.Remove(item.OriginPath);
                }
                // Items whose model was created are cleared; the others still have an import in
                // progress, which is cancelled.
                if (item.IsModelCreated())
                {
                    item.Clear(false);
                    continue;
                }
                item.CancelImport(false);
            }
            // Only after every item is detached are the models cleared and the folder's resources
            // registered again.
            resFile.ClearAllModels();
            GlobalManager.Instance.SessionManager.GetResPackFile().AddExistingResources(resourcesFilePath,
                directoryInfo, resFile, true);
            // Stores the model database file's last write time in UTC on the resource file.
            var file = new FileInfo(resFile.GetModelDbPath());
            resFile.SetDateTimeInstance(file.LastWriteTimeUtc);
        }

        protected virtual void DeleteModelsForDirectory(string currentDirectoryName, bool isRefreshed = false,
            bool dispose = false)
        {
            var sessionManager = GlobalManager.Instance.SessionManager;
            var resFile = GetResFile();
            // Nothing is removed when the directory no longer exists on disk.
            if (Directory.Exists(currentDirectoryName))
            {
                var projectResourcesReader = sessionManager.GetProjectResourcesReader();
                // The resource file is taken out of all three reader lists, whatever list it
                // belonged to.
                projectResourcesReader.GetAllResFiles().Remove(resFile);
                projectResourcesReader.GetNonProjectWritableFiles().Remove(resFile);
                projectResourcesReader.GetNonWritableFiles().Remove(resFile);
                if (!isRefreshed)
                {
                    // The writable dictionary is keyed by the full resources.vsres path. The entry
                    // is kept on refresh because Refresh adds the same file back right afterwards.
                    projectResourcesReader.GetWriteableDict().Remove(Path.Combine(currentDirectoryName, "resources.vsres"));
                }
                // These steps find their targets by comparing against resFile, so they run before
                // DestroyResFile.
                DeleteAssociatedDocuments(currentDirectoryName, resFile);
                DeleteAssociatedFormations(currentDirectoryName, resFile);
                DeleteVignetteReference(resFile);

                ClearVsItems();
                
                
                if (dispose)
                {
                    resFile.DestroyLockFile();
                }
                sessionManager.GetResPackFile().DestroyResFile(resFile, dispose);
            }
        }

        protected virtual void DeleteAssociatedFormations(string directoryName, VsResourcesFile resFile)
        {
            var directory = new DirectoryInfo(Path.Combine(directoryName, "Formations"));
            // Formations are only searched for when the folder has a Formations subdirectory.
            if (!directory.Exists) return;
            // Copied with ToList, so deleting vignettes inside the loop does not change the
            // sequence being enumerated.
            var formationVignetteList = GlobalManager.Instance.VignetteGestionManager.GetListFormationVignettes().ToList();
            foreach (var vignette in formationVignetteList)
            {
                // Skips vignettes with no formation or internal resource file, and those whose
                // formation belongs to another resource file.
                if (vignette.RefFormation?.InternalResourceFile == null || vignette.RefFormation.GetParentResFile() != resFile) 
                    continue;
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteFormation(vignette);
                
                // destroy formation reference
                Object.Destroy(vignette.RefFormation.ApiWorkspace.ApiObjectHolder);
                foreach(FormationStep step in vignette.RefFormation.m_steps) {
                    Object.Destroy(step.ApiWorkspace.ApiObjectHolder);
                }
            }
        }

        private void DeleteAssociatedDocuments(string directoryName, VsResourcesFile resFile)
        {
            var documentVignetteList =
                GlobalManager.Instance.VignetteGestionManager.GetListAnnotationImportedDocumentVignettes();

            // Walks backwards so the indexes of entries not yet visited stay valid if deleting a
            // vignette shrinks this list.
            for (var i = documentVignetteList.Count - 1; i >= 0; i--)
            {
                var vignette = documentVignetteList[i];
                // The as cast gives null for targets that are not imported documents, so those are
                // skipped.
                if ((vignette.TargetObject as AnnotationImportedDocument)?.Item?.GetResFile() != resFile)
                    continue;
                var document = vignette.TargetObject as AnnotationImportedDocument;
                Object.Destroy(document?.gameObject);
                GlobalManager.Instance.VignetteGestionManager.DeleteAnnotationImportedDocumentVignette(
                    vignette, false);
            }
        }

        protected virtual void DeleteVignetteReference(VsResourcesFile resFile)
        {
            var list =
                GlobalManager.Instance.VignetteGestionManager
                    .GetListLibrary3dPartageVignettesPartagesPersonnalises();
            var listFormation =
                GlobalManager.Instance.VignetteGestionManager
                    .GetListFormationPartageVignettesFromImported();
            var listDocumentVignette =
                GlobalManager.Instance.VignetteGestionManager.GetCustomSharedDocumentVignetteList();
            var listOfficial =
                GlobalManager.Instance.VignetteGestionManager
                    .GetListLibrary3dPartageVignettesPartagesOfficials();

            // In each of the four lists only the first vignette tied to resFile is deleted; the
            // last loop's return has the same effect, since nothing follows it.
            foreach (var targetVignette in list)
            {
                if (targetVignette.RefSharedFolders.GetResFile() != resFile) continue;
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(targetVignette
                    .RefSharedFolders);
                break;
            }
            foreach (var targetVignette in listOfficial)
            {
                if (targetVignette.RefSharedFolders.GetResFile() != resFile) continue;
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(targetVignette
                    .RefSharedFolders);
                break;
            }
            foreach (var targetVignette in listFormation)
            {
                if (targetVignette.GetResFile() != resFile) continue;
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(targetVignette
                    .GetSharedFolderRef());
                break;
            }
            foreach (var targetVignette in listDocumentVignette)
            {
                if (targetVignette.GetResFile() != resFile) continue;
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(targetVignette
                    .GetSharedFolderRef());
                return;
            }
        }

        /// <summary>
        /// Removes every model this folder imported, then this vignette's shared folder, then the
        /// models from the library progress. An empty model list returns early and skips the last
        /// two steps.
        /// </summary>
        protected virtual void ClearVsItems()
        {
            var list =
                GlobalManager.Instance.VignetteGestionManager
                    .GetListLibrary3dPartageVignettesPartagesPersonnalises();

            // Snapshot of the model list, walked from the end.
            var listTemp = GetList3DModels().ToList();

            if (listTemp.Count == 0) return;

            var listTempItems = GetList3DModels();
            for (var i = listTemp.Count - 1; i >= 0; i--)
            {
                var vsImportItem = listTemp[i];
                if (vsImportItem == null) continue;

                // Segmentation cleanup runs only for items that have segmentation entries.
                if (vsImportItem.Segmentation3dItems.IsNullOrEmpty() == false)
                {
                    GlobalManager.Instance.SegmentationManager.RemoveModelFromSegmentationItems(vsImportItem);
                }

                // The library group is deleted only when the item has a vignette.
                if (vsImportItem.GetVignette() != null)
                {
                    GlobalManager.Instance.Library3dManager
                        .DeleteLibrary3dImportModelGroupsImportedWithTablette(
                            listTempItems[i].GetVignette(), false, false);
                }

                vsImportItem.CancelImportFormation("[SharedFolders] Remove From Vignette");

                // The serializable model's game object is destroyed only when the item has one.
                if (vsImportItem.GetModel3DSerializable() != null)
                    Object.Destroy(vsImportItem.GetModel3DSerializable().gameObject);
            }
            foreach (var targetVignette in list)
            {
                // Deletes this instance's shared folder only if this vignette is in the
                // personalised shared-folder list, and stops at the first match.
                if (targetVignette != this) continue;
                GlobalManager.Instance.VignetteGestionManager.DeleteVignetteSharedFolders(GetSharedFolderRef());
                break;
            }
            // The null-conditional call skips the progress update when no library manager is set.
            GlobalManager.Instance.Library3dManager?.RemoveFromLibraryMainProgress(listTemp);
        }
    }
}
