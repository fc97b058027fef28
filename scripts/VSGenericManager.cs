using System;
using System.Threading.Tasks;
using Object = UnityEngine.Object;

/// <summary>
/// Base of the managers that GlobalManager creates in its constructor. Each manager registers
/// itself into GlobalManager's list (GlobalManager.Register), which drives the light pass in
/// Awake (IsReadyForInitialization then Initialize), the heavy pass after the licence gate (Run,
/// then Initialize), and Update/FixedUpdate/Pause/Disable/Quit/Destroy while the program runs.
/// </summary>
[Serializable]
public abstract class VSGenericManager
{
    /// <summary> Set by the manager once its Initialize has succeeded; only then is it updated. </summary>
    public bool Initialized { get; protected set; }

    /// <summary> The manager's initialisation, awaited by GlobalManager.PostInitialize. By default it
    /// is already done and gives Initialized. </summary>
    public virtual Task<bool> InitProcess => Task.FromResult(Initialized);

    public abstract void Initialize();

    public abstract void Destroy();

    /// <summary> True from Run until Quit: the manager's own threads loop while it holds. </summary>
    protected bool AppRunning { get => m_appRunning; private set => m_appRunning = value; }

    /// <summary> Set while the application is paused. </summary>
    protected bool Paused { get => m_paused; private set => m_paused = value; }

    private volatile bool m_appRunning;
    private volatile bool m_paused;

    public virtual bool IsReadyForInitialization() => true;

    /// <summary> Called on every manager when the licence gate opens, before the heavy initialisation. </summary>
    public virtual void Run()
    {
        AppRunning = true;
    }

    public virtual void Update() { }

    public virtual void FixedUpdate() { }

    public virtual void Quit()
    {
        AppRunning = false;
    }

    public virtual void Pause(bool pauseStatus)
    {
        Paused = pauseStatus;
    }

    public virtual void Disable() { }

    public virtual string GetName() => GetType().Name;

    /// <summary> The engine's object lookups, reached by the managers by their plain names. </summary>
    protected static T FindObjectOfType<T>(bool includeInactive = false) where T : Object =>
        Object.FindObjectOfType<T>(includeInactive);

    protected static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
        Object.FindObjectsOfType<T>(includeInactive);

    /// <summary> A manager tests true when it exists, like the engine's objects. </summary>
    public static implicit operator bool(VSGenericManager manager) => manager != null;
}
