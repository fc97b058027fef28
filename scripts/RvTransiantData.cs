/*
 * Holds the parameters of one load: source name and format, parent and root groups with their ids,
 * counts, a raw buffer and version strings.
 */
using UnityEngine;

public class RvTransiantData
{
    public string filename;
    public string format;
    public int fatherGroupId;
    public int rootGroupId;
    public RvDEItemGroup fatherGroup;
    public RvDEItemGroup rootGroup;
    public bool bOneSingleGroup;
    public int NbGroups;
    public int NbItems;

    /// <summary>
    /// A Matrix4x4 field defaults to all zeros, not identity, so this stays zero until set.
    /// </summary>
    UnityEngine.Matrix4x4 transformationMatrixToApplyToSourceData;


    public bool bReadOnly;
    public Matrix4x4 getTransformationMatrixToApplyToSourceData()
    {
        return transformationMatrixToApplyToSourceData;
    }

    public void setTransformationMatrixToApplyToSourceData(Matrix4x4 mtx)
    {
        transformationMatrixToApplyToSourceData = mtx;
    }

    /// <summary>
    /// False until setbAutoload is called.
    /// </summary>
    bool bAutoload;

    public bool isbAutoload()
    {
        return bAutoload;
    }

    public void setbAutoload(bool bAutoload)
    {
        this.bAutoload = bAutoload;
    }

    public bool bConvertToRealWorld = true;
    public byte[] buffer;
    public string versionId;
    public string internalFormat;
    public string behaviorType;
}
