/// <summary>
/// Carries what an item factory needs to build an item: the raw input, whether to hydrate it, and
/// an optional version, format and mesh-keeping flag.
/// </summary>
public class RvDEItemInstanceParam
{
    public object inputData;
    public bool bHydrate;
    public string versionId;
    public string format;

    public bool bKeepMeshes;

    /// <summary>
    /// The two shorter constructors leave versionId and format null and bKeepMeshes false.
    /// </summary>
    public RvDEItemInstanceParam(object inputData)
    {
        this.inputData = inputData;
        this.bHydrate = true;
        this.versionId = null;
        this.format = null;
    }

    public RvDEItemInstanceParam(object inputData, bool bHydrate)
    {
        this.inputData = inputData;
        this.bHydrate = bHydrate;
        this.versionId = null;
        this.format = null;
    }

    public RvDEItemInstanceParam(object inputData, bool bHydrate, string versionId, string format, bool bKeepMeshes)
    {
        this.inputData = inputData;
        this.bHydrate = bHydrate;
        this.versionId = versionId;
        this.format = format;
        this.bKeepMeshes = bKeepMeshes;
    }
}
