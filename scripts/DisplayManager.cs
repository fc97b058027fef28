using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Script.General.Managers;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps what the user sees of the project: whether the point cloud, the 3D models and the
/// panoramas are visible, the culling layer masks the cameras use for each, and raises an event
/// each time one of them changes so the menus and cameras follow. It also loads and shows the
/// elements' representations (VSDisplayContext): loading on a worker, the objects on the main thread.
/// </summary>
[Serializable]
public class DisplayManager : VSGenericManager
{
    private readonly GlobalManager m_globalManager;

    /// <summary> Registers with the global manager as soon as it is built, like every manager. </summary>
    public DisplayManager(GlobalManager instance)
    {
        m_globalManager = instance;
        m_globalManager.Register(this);
    }

    /// <summary> How visibility reaches the screen: by showing/hiding the objects, or by each
    /// camera's culling mask. </summary>
    public enum VisibilityMethod
    {
        ObjectActivation,
        CameraLayerControl
    }

    [SerializeField] private VisibilityMethod m_visibilityMethodUsed = VisibilityMethod.CameraLayerControl;
    [SerializeField] private LayerMask m_pointCloudVisibilityLayerMask = LayerMask.GetMask("Octree Displayed");
    [SerializeField] private LayerMask m_modelsVisibilityLayerMask = LayerMask.GetMask("3D_Models_World", "3D_Models_Keyplan");
    [SerializeField] private LayerMask m_panoVisibilityLayerMask = LayerMask.GetMask("Pano_World", "Pano_Keyplan");

    public VisibilityMethod VisibilityMethodUsed => m_visibilityMethodUsed;
    public int PointCloudVisibilityLayerMask => m_pointCloudVisibilityLayerMask;
    public int ModelsVisibilityLayerMask => m_modelsVisibilityLayerMask;
    public int PanoVisibilityLayerMask => m_panoVisibilityLayerMask;

    public bool PointCloudVisibility { get; private set; } = true;
    public bool ModelsVisibility { get; private set; } = true;
    public bool PanoramicVisibility { get; private set; } = true;

    public UnityEvent OnPointCloudChanged = new UnityEvent();
    public UnityEvent OnModelsVisibilityChanged = new UnityEvent();
    public UnityEvent OnPanoVisibilityChanged = new UnityEvent();

    private readonly List<CameraViewLayerBehaviour> m_cameras = new List<CameraViewLayerBehaviour>();

    // The thread that builds the manager is the engine's main thread, the only one that may touch objects.
    private readonly SynchronizationContext m_mainThread = SynchronizationContext.Current;

    public override void Initialize()
    {
        Initialized = true;
    }

    public override void Destroy()
    {
        Initialized = false;
    }

    /// <summary> A camera whose culling follows the visibility flags. </summary>
    public void AddToCameraList(CameraViewLayerBehaviour cameraView)
    {
        if (!m_cameras.Contains(cameraView))
            m_cameras.Add(cameraView);
    }

    public void RemoveFromCameraList(CameraViewLayerBehaviour cameraView) => m_cameras.Remove(cameraView);

    public void SetPointCloudVisibility(bool visible)
    {
        PointCloudVisibility = visible;
        if (m_visibilityMethodUsed == VisibilityMethod.ObjectActivation)
            SetActive(m_globalManager.PointCloudMainGo, visible);
        m_cameras.ForEach(cameraView => cameraView.SpecificUpdatePointCloudCameraVisibility(m_visibilityMethodUsed));
        OnPointCloudChanged.Invoke();
    }

    public void Set3dVisibility(bool visible)
    {
        ModelsVisibility = visible;
        if (m_visibilityMethodUsed == VisibilityMethod.ObjectActivation)
            SetActive(m_globalManager.ModelMainGo, visible);
        m_cameras.ForEach(cameraView => cameraView.SpecificUpdateModels3dCameraVisibility(m_visibilityMethodUsed));
        OnModelsVisibilityChanged.Invoke();
    }

    public void SetUhdVisibility(bool visible)
    {
        PanoramicVisibility = visible;
        if (m_visibilityMethodUsed == VisibilityMethod.ObjectActivation)
            SetActive(m_globalManager.PanoMainGo, visible);
        m_cameras.ForEach(cameraView => cameraView.SpecificUpdatePanoCameraVisibility(m_visibilityMethodUsed));
        OnPanoVisibilityChanged.Invoke();
    }

    private static void SetActive(GameObject root, bool active)
    {
        if (root)
            root.SetActive(active);
    }

    /// <summary> Loads the element of the context on a worker thread, then builds its object on the
    /// main thread. A priority context is loaded at once, on the caller's thread. A context already
    /// displayed keeps its object. </summary>
    public async void DisplayAsync(VSDisplayContext context, bool priority = false)
    {
        if (!context || context.canceled || context.IsDisplayed)
            return;
        try
        {
            bool loaded = priority ? context.LoadElement() : await Task.Run(context.LoadElement);
            // An import item reads its model on a worker of its own: it is shown once the model is read.
            while (context.target is Script._3DModelDisplay.VsImportItem.VsImportItem { CurrentLiveState: Script._3DModelDisplay.VsImportItem.VsImportItem.LiveState.Loading } item && !item.IsLoaded(context.displayType) && !context.canceled)
                await Task.Delay(5);
            if (loaded && (context.target is not Script._3DModelDisplay.VsImportItem.VsImportItem read || read.IsLoaded(context.displayType)))
                OnMainThread(() => context.DisplayElement());
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary> Loads the element of the context ahead of its display, on a worker thread. </summary>
    public async void LoadAsync(VSDisplayContext context)
    {
        if (!context || context.canceled)
            return;
        try
        {
            await Task.Run(context.LoadElement);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary> Stops a context still waiting for its display and releases its object on the main thread. </summary>
    public void DestroyAsync(VSDisplayContext context)
    {
        if (!context)
            return;
        context.Cancel();
        OnMainThread(context.Destroy);
    }

    private void OnMainThread(Action action)
    {
        if (m_mainThread == null || SynchronizationContext.Current == m_mainThread)
        {
            action();
            return;
        }

        m_mainThread.Post(_ =>
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }, null);
    }
}
