/*
 * Reads a dish primitive: a matrix converted for Unity, the diameter, the height and a sections
 * flag, with skip mode consuming the same values. The radius is not in the stream but derived from
 * the diameter, and the item is never displayable.
 */
using ViSuSerializing;
using Script.AnalyzingTools;
using Script._3DModelDisplay;
using System;

public class RvDishItem : RvDENotImplementedItem
{
    public static readonly int classId = 3414;

    private float m_diameter;
    private float m_radius;
    private float m_height;

    public override string type()
    {
        return "DishItem";
    }

    /// <summary>
    /// Defaults to true until a full read replaces it.
    /// </summary>
    private bool m_bWithSections = true;

    public RvDishItem() : base()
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
                m_diameter = dis.ReadSingle();
                // Derived rather than read: a diameter of 2.0 gives a radius of 1.0.
                m_radius = 0.5f * m_diameter;
                m_height = dis.ReadSingle();
                m_bWithSections = dis.ReadBoolean();
                setFullyCreated(true);
            }
            else
            {
                RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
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
