using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Script._3DModelDisplay;
using Script._3DModelDisplay.VsImportItem;
using Script._RV;
using Script.AnalyzingTools;
using Script.General.Managers;
using Script.General.Project;
using Script.Interaction.PhysicsScripts;
using Script.Interaction.UI;
using Script.Pov.IO;
using UnityEngine;
using VS.Util;

/// <summary>
/// The part of Model3DManager that loads and builds the imported models, and shows them, and the
/// measured lines, on the key plan of the current floor.
/// </summary>
public partial class Model3DManager
{
    private readonly List<VSLine> m_lines = new List<VSLine>();
    private int m_mainThreadId = -1;

    /// <summary>The level-of-detail settings the models' LOD groups follow.</summary>
    public ModelLODConfig LODConfig { get; private set; }

    public Model3DManager(GlobalManager manager)
    {
        manager.Register(this);
    }

    /// <summary>Called from Initialize, on the main thread.</summary>
    partial void InitializeProjectPart()
    {
        m_mainThreadId = Thread.CurrentThread.ManagedThreadId;
        if (!LODConfig) LODConfig = new GameObject("Model LOD Config").AddComponent<ModelLODConfig>();
    }

    /// <summary>
    /// Reads the import item's model file (converted first when it isn't a native one) away from
    /// the main thread, then links the group read to the item, which then ends or fails loading
    /// (a file that can't be read, such as a damaged archive, fails it too).
    /// </summary>
    public Task Import3dModelsForVsItemImport((string path, VsImportItem item) toImport, VsImportItem.VSItemDataType dataType,
        IProgress<(string, float)> progress, bool keepOpen, CancellationToken cancellationToken,
        Model3dLoaderAnalyzer loaderAnalyzer, List<ProjectReader.ProjectFileTags> tags)
    {
        return Task.Run(async () =>
        {
            RvDEItemGroup group = null;
            try
            {
                group = await VSImporter.singleImport(toImport.path, false, keepOpen, dataType, true, false,
                    progress, tags, cancellationToken, loaderAnalyzer);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Debug.LogError($"[3D] {toImport.path} could not be read: {e.Message}");
            }
            if (cancellationToken.IsCancellationRequested) return;
            if (group == null)
            {
                EnqueueMainThreadAction(() => toImport.item.OnFailedLoading?.Invoke());
                return;
            }
            toImport.item.SetGroup(group);
        }, cancellationToken);
    }

    /// <summary>
    /// Builds the GameObject of one part of an import item under parent, on the main thread
    /// (waiting for it when called from a loading thread): its display context joins the
    /// item's queue, and link ties the object to the item.
    /// </summary>
    public GameObject Create3DModelsForImportItem(VsImportItem importItem, RvDEItem item, GameObject parent,
        Action<GameObject> link, ref ConcurrentQueue<VSDisplayContext> contexts, CancellationToken cancellationToken)
    {
        VSDisplayContext context = new VSDisplayContext(item, VSDisplayContext.DisplayType.IMPORT_ITEM, parent);
        contexts.Enqueue(context);
        GameObject Build()
        {
            if (cancellationToken.IsCancellationRequested || !context.LoadElement() || !context.DisplayElement()) return null;
            link?.Invoke(context.Object);
            return context.Object;
        }
        if (Thread.CurrentThread.ManagedThreadId == m_mainThreadId) return Build();

        TaskCompletionSource<GameObject> built = new TaskCompletionSource<GameObject>();
        EnqueueMainThreadAction(() =>
        {
            try { built.SetResult(Build()); }
            catch (Exception e) { built.SetException(e); }
        });
        return built.Task.Result;
    }

    /// <summary>Gravity on: the model falls and collides; off: it stays where it is put.</summary>
    public void SetModelGravity(VsImportItem importItem, bool useGravity)
    {
        GameObject holder = importItem.Holder;
        if (!holder) return;
        Rigidbody body = holder.GetComponent<Rigidbody>() ?? holder.AddComponent<Rigidbody>();
        body.useGravity = useGravity;
        body.isKinematic = !useGravity;
        if (!holder.GetComponent<GravityObject>()) importItem.SetGravityObject(holder.AddComponent<GravityObject>());
    }

    public void ShowModelOnKeyPlan(GameObject model)
    {
        if (model) model.ChangeLayerTo(LayerMask.NameToLayer("3D_Models_Keyplan"));
    }

    public void HideModelOnKeyPlan(GameObject model)
    {
        if (model) model.ChangeLayerTo(LayerMask.NameToLayer("3D_Models_World"));
    }

    /// <summary>The parts of the import item lying on the floor go on the key plan when the item is shown there.</summary>
    public void SetLayerOfImportItemAccordingToTheFloor(ProjectFloor floor, VsImportItem importItem)
    {
        foreach (GameObject holder in new[] { importItem.Holder })
        {
            if (!holder) continue;
            foreach (Model3DInfo part in holder.GetComponentsInChildren<Model3DInfo>(true))
            {
                bool onFloor = part.ItemAsRvDeItem != null && part.ItemAsRvDeItem.FloorList.Any(f => f && f.ProjectFloor == floor);
                if (onFloor && importItem.IsVisibleInKeyplan) ShowModelOnKeyPlan(part.gameObject);
                else HideModelOnKeyPlan(part.gameObject);
            }
        }
    }

    /// <summary>Shows on the key plan the models of the floor it now shows, and only those.</summary>
    public void ShowModelsOnKeyplanFor(ProjectFloor floor)
    {
        foreach (VsImportItem importItem in GlobalManager.Instance.SessionManager.GetResPackFile().GetDefaultRes().GetResAllImportItems())
            SetLayerOfImportItemAccordingToTheFloor(floor, importItem);
    }

    /// <summary>Keeps a measured line for the key plan, and hands it to the session as added, or changed when known.</summary>
    public void AddLine(VSLine line)
    {
        bool known = m_lines.Contains(line);
        if (!known) m_lines.Add(line);
        OnLineEdit?.Invoke(line.ToItem(), known ? SessionManager.ActionType.CHANGE : SessionManager.ActionType.ADD);
    }

    /// <summary>Drops a kept line, and tells the session it is removed.</summary>
    public void RemoveLine(VSLine line)
    {
        if (m_lines.Remove(line)) OnLineEdit?.Invoke(line.ToItem(), SessionManager.ActionType.REMOVE);
    }

    /// <summary>A measured line shows on the key plan when it lies on the floor shown.</summary>
    public void SetLayerOfLineAccordingToFloor(ProjectFloor floor, VSLine line)
    {
        line.SetKeyPlanLineVisible(line.IsContainedInFloor(floor));
    }

    public void SetLayerOfLinesAccordingToFloor(ProjectFloor floor)
    {
        foreach (VSLine line in m_lines) SetLayerOfLineAccordingToFloor(floor, line);
    }
}
