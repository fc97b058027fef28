using System;

[Serializable]
public class LearningManager : VSGenericManager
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
