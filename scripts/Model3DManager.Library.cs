using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script.General.Managers;
using Script.General.Project;
using Script.Library3d;
using UnityEngine;

/// <summary>
/// The part of Model3DManager that the session and the 3D library use: the model tree the session
/// groups join, the project's import items, the imports from the library (user models, pool
/// previews, special library) and their removal at runtime, and the bounds of a model's objects.
/// </summary>
public partial class Model3DManager
{
    /// <summary>Raised with the library id of a model imported from the tablet.</summary>
    public static event Action<int> OnModelImportedWithTablette;

    /// <summary>Raised when a line (measure) item is edited, with what was done to it.</summary>
    public event Action<RvDEItem, SessionManager.ActionType> OnLineEdit;

    private readonly List<RvDEItemGroup> m_3dModelsTree = new List<RvDEItemGroup>();
    private readonly List<VsImportItem> m_projectImportItems = new List<VsImportItem>();

    /// <summary>True once the project's models have been read (at once when there are none).</summary>
    public bool IsDoneLoadingProjectModelsData { get; set; } = true;

    /// <summary>Ends, true, once the project's models are read; null when the project has none to read.</summary>
    private Task<bool> m_projectModelsRead;

    /// <summary>The root groups of every model shown: the project's, the imported ones, the sessions.</summary>
    public List<RvDEItemGroup> get3DModelsTree() => m_3dModelsTree;

    public List<VsImportItem> GetProjectImportItems() => m_projectImportItems;

    /// <summary>
    /// Reads every model of the project's autoload folders (and files), with their tags, as project
    /// items, then keeps them and shows them under the project models' holder.
    /// </summary>
    private void ImportProjectModels()
    {
        GlobalManager global = GlobalManager.Instance;
        List<ProjectReader.ProjectFileInfo> projectInfos = global.GetProjectInfos(ProjectReader.ProjectFileNames.Autoload3D);
        if (projectInfos == null || projectInfos.Count == 0)
            return;
        IsDoneLoadingProjectModelsData = false;
        m_projectModelsRead = ReadProjectModels(global.GetProjectPathName(projectInfos), projectInfos.Select(info => info.GetTags()).ToList());
    }

    private async Task<bool> ReadProjectModels(List<string> paths, List<List<ProjectReader.ProjectFileTags>> tags)
    {
        try
        {
            List<VsImportItem> items = await VSImporter.MultiImportItems(paths.ToArray(), true, true, VsImportItem.VSItemDataType.Project,
                allowConversion: true, canAddToModelDB: true, progress: new Progress<(string, float)>(), tags: tags, loaderAnalyzer: Model3dLoaderAnalyzer);
            m_projectImportItems.AddRange(items);
            DisplayImportItems(items);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"[3D] The project's models in {string.Join(", ", paths)} could not be read: {e}");
            return false;
        }
        finally
        {
            IsDoneLoadingProjectModelsData = true;
        }
    }


    /// <summary>Reads a model chosen in the library, as a user model of the session.</summary>
    public async Task<VsImportItem> Import3dModelsInRuntimeFromLibrary3d(string filePath, bool keepOpen, GameObject parent)
    {
        VsImportItem item = await VSImporter.SingleImportItem(filePath, true, keepOpen, VsImportItem.VSItemDataType.User, true, true, null, null, Model3dLoaderAnalyzer);
        if (item != null)
            OnModelImportedWithTablette?.Invoke(-1);
        return item;
    }

    /// <summary>Reads a library model and shows it under the pool as the item's preview reference.</summary>
    public async void Import3dLibraryPoolObjects(string filePath, bool keepOpen, GameObject parent, Library3dModelItem libraryItem)
    {
        await ImportPoolObject(filePath, keepOpen, parent, libraryItem, VSDisplayContext.DisplayType.LIBRARY);
    }

    /// <summary>Same for the special (API content) library; each import is counted by the library.</summary>
    public async void ImportSpecial3dLibraryPoolObjects(string filePath, bool keepOpen, GameObject parent, Library3dModelItem libraryItem)
    {
        await ImportPoolObject(filePath, keepOpen, parent, libraryItem, VSDisplayContext.DisplayType.API_LIBRARY);
        Library3dManager.SpecialLibraryImport?.Invoke();
    }

    private async Task ImportPoolObject(string filePath, bool keepOpen, GameObject parent, Library3dModelItem libraryItem, VSDisplayContext.DisplayType displayType)
    {
        VsImportItem item = await VSImporter.SingleImportItem(filePath, false, keepOpen, VsImportItem.VSItemDataType.Library3d, true, false, null, null, Model3dLoaderAnalyzer);
        if (item == null)
            return;
        VSDisplayContext context = new VSDisplayContext(item, displayType, parent);
        context.AddOnDisplayOnce(go =>
        {
            libraryItem.m_poolReference = go;
            go.SetActive(false);
        });
        GlobalManager.Instance.DisplayManager.DisplayAsync(context);
    }

    /// <summary>Removes a model imported in this session; false when the tile holds none.</summary>
    public bool DeleteImported3dModelInRuntime(Library3dModelVignette vignette)
    {
        VsImportItem item = vignette ? vignette.GetVsImportItem() : null;
        if (item == null)
            return false;
        if (item.IsModelCreated())
            item.Clear(true);
        else
            item.CancelImport(true);
        return true;
    }

    /// <summary>Places a copy of a library model in the imported models.</summary>
    public GameObject DuplicateObjectRuntime(Library3dModelItem libraryItem)
    {
        GameObject copy = libraryItem.Instantiate();
        if (copy)
        {
            copy.transform.SetParent(VisibleWorldImportedModelsMainGo ? VisibleWorldImportedModelsMainGo.transform : null, true);
            libraryItem.NewItemCreated();
        }
        return copy;
    }

    /// <summary>Shows or hides an imported model as a whole.</summary>
    public static void SetModelVisibilityInApp(VsImportItem item, bool visible)
    {
        item.SetMainGroupVisible(visible);
    }

    /// <summary>The bounds of every renderer under the objects (empty bounds at the first object when none).</summary>
    public Bounds RecalculateCurrentBounds(List<GameObject> gameObjects)
    {
        Bounds bounds = default;
        bool first = true;
        foreach (GameObject go in gameObjects)
        {
            if (!go) continue;
            foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>())
            {
                if (first) bounds = renderer.bounds;
                else bounds.Encapsulate(renderer.bounds);
                first = false;
            }
            if (first)
            {
                bounds = new Bounds(go.transform.position, Vector3.zero);
                first = false;
            }
        }
        return bounds;
    }

    /// <summary>Writes the bounds of the tile's objects into the tile.</summary>
    public void RecalculateCurrentBounds(List<GameObject> gameObjects, Library3dModelVignette vignette)
    {
        vignette.m_refBounds = RecalculateCurrentBounds(gameObjects);
    }
}
