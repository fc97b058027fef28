/*
 * Holds a circular torus read from the binary model: a transformation matrix, inner and outer
 * radii, an angle and a sections flag, in that order. When skipping, the same values are consumed
 * and dropped so the next item starts at the right byte. It is marked fully created only after
 * every field is read; any exception is logged and leaves it incomplete.
 */
using ViSuSerializing;
using Script.AnalyzingTools;
using Script._3DModelDisplay;
using System;

public class RvCircularTorusItem : RvDENotImplementedItem
{
    public static readonly int classId = 3410;

    private float m_insideRadius;
    private float m_outsideRadius;
    private float m_angle;

    public override string type()
    {
        return "CircularTorusItem ";
    }

    /// <summary>
    /// Defaults to true until a full read replaces it from the stream.
    /// </summary>
    private bool m_bWithSections = true;

    public RvCircularTorusItem() : base()
    {
        this.m_isDisplayable = false;
    }

    public override void readBinarySpecificData(BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        String v = versionId != null ? versionId.Trim().ToLower() : "V1.0".Trim().ToLower();

        UnityEngine.Matrix4x4 theMatrix = UnityEngine.Matrix4x4.identity;

        try
        {
            if (!bSkip)
            {
                theMatrix = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                // The matrix is converted for Unity before being stored.
                setTransformationMatrix_DUM(RvUtil.converterMysurveyToUnity(theMatrix));
                m_insideRadius = dis.ReadSingle();
                m_outsideRadius = dis.ReadSingle();
                m_angle = dis.ReadSingle();
                m_bWithSections = dis.ReadBoolean();
                setFullyCreated(true);
            }
            else
            {
                RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadBoolean();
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
