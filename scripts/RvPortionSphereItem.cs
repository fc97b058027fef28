/*
 * Reads a portion of a sphere: a transformation matrix, then a height float and a sections
 * boolean. The matrix is passed through converterMysurveyToUnity and the result is stored with
 * setTransformationMatrix_DUM. Skip mode consumes the same three parts. Failures are logged and
 * leave the item not fully created.
 */
using System;
using Script._3DModelDisplay;
using UnityEngine;

public class RvPortionSphereItem : RvDENotImplementedItem
{
    public static readonly int classId = 3415;
    private float m_altitudeMinRange;
    private float m_altitudeMaxRange;
    private float m_radius;
    private float m_height;
    private bool m_bWithSections;
    System.Collections.Generic.List<Vector3> m_vertices = new System.Collections.Generic.List<Vector3>( );

    public override string type()
    {
        return "PortionSphereItem ";
    }
    public RvPortionSphereItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        try
        {
            if (!bSkip)
            {
                // The matrix comes first in the stream, so the height and flag can only be read
                // after it.
                Matrix4x4 matrix = RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                setTransformationMatrix_DUM(matrix.converterMysurveyToUnity());
                
                // The height and the sections flag are read only after the matrix has been stored.
                m_height = dis.ReadSingle();
                m_bWithSections = dis.ReadBoolean();
                // Reached only after the matrix, height and flag are all read.
                setFullyCreated(true);
            }
            else
            {
                // Skip passes bSkip on to the matrix reader, then reads the float and the bool that
                // a full read consumes.
                RvMatrixTransformation.readBinary(dis, versionId, format, bSkip);
                dis.ReadSingle();
                dis.ReadBoolean();
            }


        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }
    }

    public void compileWithThisPrimitive()
    {
    }
}
