/*
 * Reads a camera entry from the binary model stream: a transformation matrix converted for Unity,
 * followed by a field-of-view float. When skipping, it consumes the same bytes without storing
 * them. The item is never displayable, and read errors are logged and swallowed, leaving it not
 * fully created.
 */
using System;
using ViSuSerializing;
using Script.AnalyzingTools;
using Script._3DModelDisplay;

public class RvCameraItem : RvDENotImplementedItem
{
    public static readonly int classId = 1004;

    /// <summary>
    /// Holds the field of view read from the stream as a boxed float.
    /// </summary>
    private Object m_fieldOfView;

    public override string type()
    {
        return "CameraItem ";
    }

    public RvCameraItem() : base()
    {
        this.m_isDisplayable = false;
    }

    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer model3dLoaderAnalyzer = null)
    {
        String v = versionId != null ? versionId.Trim().ToLower() : "V1.0".Trim().ToLower();

        UnityEngine.Matrix4x4 theMatrix = UnityEngine.Matrix4x4.identity;

        try
        {
            if (!bSkip)
            {
                theMatrix = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                setTransformationMatrix_DUM(RvUtil.converterMysurveyToUnity(theMatrix));
                m_fieldOfView = dis.ReadSingle();
                setFullyCreated(true);
            }
            else
            {
                // Skipping still reads the matrix and the float, so the stream position matches a
                // full read.
                RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                dis.ReadSingle();
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError(e);
            UnityEngine.Debug.LogError("Error readBinarySpecificData for the primitive, name: " + this.Name + " , Type: " + this.type());
        }
    }

    public void compileWithThisPrimitive()
    {
    }
}
