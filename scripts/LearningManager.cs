using System;

[Serializable]
public partial class LearningManager : VSGenericManager
{
    /// <summary> What the user may do with a learning. </summary>
    public enum LearningAccessMode
    {
        None,
        ReadOnly,
        ReadAndWrite
    }

    public override void Destroy()
    {
        AllLearnings.Clear();
        Initialized = false;
    }
}
