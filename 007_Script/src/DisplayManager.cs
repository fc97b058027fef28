using System;

[Serializable]
public class DisplayManager : VSGenericManager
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
