/*
 * Reads a top-view point cloud. The shared header comes first, then a minimum and a maximum
 * altitude, then a count-prefixed list of coordinates converted to Unity space. In skip mode the
 * two floats and every coordinate are consumed but not stored. Only a full read that reaches the
 * end marks the item fully created.
 */
using System;
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script.Util;
using UnityEngine;

public class RvPointCloudTopViewItem : RvPointCloudBaseItem
{
    public static readonly int classId = 3406;
    private float m_altitudeMinRange;
    private float m_altitudeMaxRange;
    private float m_radius;
    List<Vector3> m_vertices = new List<Vector3>( );

    public override string type()
    {
        return "PointCloudTopViewItem ";
    }
    public RvPointCloudTopViewItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // The base header precedes these fields in the stream, so it has to be read before them.
        base.readBinarySpecificData( dis, versionId , format , bSkip );
        try
        {
            if (!bSkip)
            {
                m_altitudeMinRange = dis.ReadSingle();
                m_altitudeMaxRange = dis.ReadSingle();
                // Clearing first means a repeated read replaces the previous points.
                m_vertices.Clear();
                int nbPCloud = dis.ReadInt32();
                for (int i = 0; i < nbPCloud; i++)
                {
                    Vector3 coords = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    m_vertices.Add(coords);
                }
                // Not reached if any read above throws; the exception is logged and the item stays
                // not fully created.
                setFullyCreated(true);

            }
            else
            {
                dis.ReadSingle();
                dis.ReadSingle();
                // The count is still needed in skip mode, because each coordinate is skipped one
                // at a time.
                int nbPCloud = dis.ReadInt32();
                for (int i = 0; i < nbPCloud; i++)
                {
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                }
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
