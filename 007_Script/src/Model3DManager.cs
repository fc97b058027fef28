using System;

[Serializable]
public class Model3DManager : VSGenericManager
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
