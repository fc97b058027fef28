/*
 * Reads a point cloud. The shared base header comes first, then a minimum and a maximum distance
 * as floats, then a count-prefixed list of coordinates converted to Unity space. Skip mode
 * consumes the same bytes without keeping them. Only a completed full read marks the item fully
 * created.
 */
using System;
using System.Collections.Generic;
using Script._3DModelDisplay;
using Script.Util;
using UnityEngine;

public class RvPointCloudItem : RvPointCloudBaseItem
{
    public static readonly int classId = 3404;
    private float m_distanceMinToHookedLocator;
    private float m_distanceMaxToHookedLocator;
    List<Vector3> m_vertices = new List<Vector3>( );

    public override string type()
    {
        return "PointCloudItem ";
    }
    public RvPointCloudItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        // The base header must be consumed before this item's own fields, which follow it in the
        // stream.
        base.readBinarySpecificData( dis, versionId , format , bSkip );
        try
        {
            if (!bSkip)
            {
                m_distanceMinToHookedLocator = dis.ReadSingle();
                m_distanceMaxToHookedLocator = dis.ReadSingle();
                // Cleared before reading, so a second read replaces the points rather than
                // appending to them.
                m_vertices.Clear();
                int nbPCloud = dis.ReadInt32();
                for (int i = 0; i < nbPCloud; i++)
                {
                    Vector3 coords = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    m_vertices.Add(coords);
                }
                // Reached only after all points are read. An exception partway leaves a partial
                // list and the item not fully created.
                setFullyCreated(true);
            }
            else
            {
                dis.ReadSingle();
                dis.ReadSingle();
                // Each coordinate is skipped individually through the version-aware helper, so the
                // count alone is not enough to jump ahead.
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
