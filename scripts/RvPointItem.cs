/*
 * Reads a non-displayable point item whose stored data is a single coordinate set, in the light
 * format or any other. Skip mode passes over the same coordinates. The item is marked fully
 * created only when a full read completes.
 */
using System;
using UnityEngine;
using Script._3DModelDisplay;

public class RvPointItem : RvDENotImplementedItem
{
    public static readonly int classId = 3201;
    private float m_altitudeMinRange;
    private float m_altitudeMaxRange;
    private float m_radius;

    public override string type()
    {
        return "PointItem ";
    }
    public RvPointItem()
    {
        m_isDisplayable = false;
    }

    System.Collections.Generic.List<Vector3> m_vertices = new System.Collections.Generic.List<Vector3>( );

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // Stays false unless a full read finishes, so skip mode never sets the fully created flag.
        bool ok = false;

        // Both format branches read the same single coordinate set. A null format takes the second
        // branch.
        if (format != null && format.Equals("light"))
        {
            try
            {
                if (!bSkip)
                {
                    RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId);
                    ok = true;
                }
                else
                {
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
            }
        }
        else
        {
            try
            {
                if (!bSkip)
                {
                    RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId);
                    ok = true;
                }
                else
                {
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                }

            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
                Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
            }
        }

        // A logged exception also leaves ok false, so a failed read is not marked fully created.
        if (ok)
            setFullyCreated(true);
    }

    public void compileWithThisPrimitive()
    {
    }
}
