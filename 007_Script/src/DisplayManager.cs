using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Keeps what the user sees of the project: whether the point cloud, the 3D models and the
/// panoramas are visible, the culling layer masks the cameras use for each, and raises an event
/// each time one of them changes so the menus and cameras follow.
/// </summary>
[Serializable]
public class DisplayManager : VSGenericManager
{
    /// <summary> How visibility reaches the screen: by showing/hiding the objects, or by each
    /// camera's culling mask. </summary>
    public enum VisibilityMethod
    {
        ObjectActivation,
        CameraLayerControl
    }

    [SerializeField] private VisibilityMethod m_visibilityMethodUsed = VisibilityMethod.CameraLayerControl;
    [SerializeField] private int m_pointCloudVisibilityLayerMask;
    [SerializeField] private int m_modelsVisibilityLayerMask;
    [SerializeField] private int m_panoVisibilityLayerMask;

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

    public override void Initialize()
    {
        Initialized = true;
    }

    public override void Destroy()
    {
        Initialized = false;
    }

    public void SetPointCloudVisibility(bool visible)
    {
        PointCloudVisibility = visible;
        OnPointCloudChanged.Invoke();
    }

    public void Set3dVisibility(bool visible)
    {
        ModelsVisibility = visible;
        OnModelsVisibilityChanged.Invoke();
    }

    public void SetUhdVisibility(bool visible)
    {
        PanoramicVisibility = visible;
        OnPanoVisibilityChanged.Invoke();
    }
}
