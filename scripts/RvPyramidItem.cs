/*
 * Reads a pyramid record from a binary stream into private fields without displaying it. The
 * record is a transformation matrix, seven floats and a sections flag. In skip mode the same
 * values are read and thrown away, so the stream stays aligned for the next record.
 */
using System;
using UnityEngine;
using ViSuSerializing;
using Script._3DModelDisplay;
using Script.AnalyzingTools;

/*
 * CYCLE : Common -> RVFile -> Item-> 3DModelDisplay -> RvDEItem -> *
 */
public class RvPyramidItem : RvDENotImplementedItem
{

    private float m_xTop;
    private float m_yTop;
    private float m_xBottom;
    private float m_yBottom;
    private float m_xOffset;
    private float m_yOffset;
    private float m_height;
    /// <summary>
    /// Overwritten on read; true is only its value before readBinarySpecificData runs.
    /// </summary>
    private bool m_bWithSections = true;

    public override string type()
    {
        return "Pyramid";
    }

    public RvPyramidItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId, string format, bool bSkip, Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        String v = (versionId != null) ? versionId : "V1.0";
        v = v.Trim().ToLower();
        Matrix4x4 mat = new Matrix4x4();
        try
        {
            if (!bSkip)
            {
                // Reads the transform first; the stored matrix is the result of
                // RvUtil.converterMysurveyToUnity.
                mat = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                setTransformationMatrix_DUM(RvUtil.converterMysurveyToUnity(mat));
                //READ
                m_xBottom = dis.ReadSingle();
                m_yBottom = dis.ReadSingle();
                m_xTop = dis.ReadSingle();
                m_yTop = dis.ReadSingle();
                m_height = dis.ReadSingle();
                m_xOffset = dis.ReadSingle();
                m_yOffset = dis.ReadSingle();
                m_bWithSections = dis.ReadBoolean();
                // Reached only after every read succeeds; an exception is logged and leaves the
                // item not marked as fully created.
                setFullyCreated(true);
            }
            else
            {
                // Skip mode must read the same number and types of values as the read branch, or
                // later records would be misaligned.
                RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadSingle();
                dis.ReadBoolean();
            }
        } catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError(ex);
            UnityEngine.Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
    }


    public void compileWithThisPrimitive()
    {
        //nothing to do for the moment
    }

    public static readonly int classId = 3418;
}
