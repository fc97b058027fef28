using System;

[Serializable]
public class APIManager : VSGenericManager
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
