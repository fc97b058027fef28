using System;

[Serializable]
public class APIManager : VSGenericManager
{
    /// <summary> Raised once the manager is initialised. </summary>
    public event Action OnInitialized;

    public override void Initialize()
    {
        Initialized = true;
        OnInitialized?.Invoke();
    }

    public override void Destroy()
    {
        Initialized = false;
    }
}
