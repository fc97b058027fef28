using System;

[Serializable]
public class DataConsistancyManager : VSGenericManager
{
    public override void Initialize()
    {
        Initialized = true;
    }

    public override void Destroy()
    {
        Initialized = false;
    }
}
