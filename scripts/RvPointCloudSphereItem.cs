/*
 * Reads a point cloud sphere after the shared header: a radius float and a centre coordinate set.
 * The order of these two depends on the version id. Skip mode follows the same version rule. Only
 * a completed full read marks the item fully created.
 */
using System;
using Script._3DModelDisplay;
using Script.Util;
using UnityEngine;

public class RvPointCloudSphereItem : RvPointCloudBaseItem
{
    public static readonly int classId = 3405;
    private float m_radius;

    public override string type()
    {
        return "PointCloudSphereItem ";
    }
    public RvPointCloudSphereItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        base.readBinarySpecificData( dis, versionId , format , bSkip );

        // A null version counts as V1.0. The id is trimmed and lower-cased, so " V1.1 " matches
        // the first branch.
        string vID = (versionId is null ? "V1.0" : versionId).Trim().ToLower();

        bool ok = false;

        try
        {
            // Versions v1.0 and v1.1 store the radius before the centre, and any other version
            // stores the centre first. For example, versionId "V2.0" becomes "v2.0" and takes the
            // centre-first branch.
            if (vID is "v1.0" or "v1.1")
            {
                if (!bSkip)
                {
                    m_radius = dis.ReadSingle();
                    Vector3 coords = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    ok = true;
                }
                else
                {
                    dis.ReadSingle();
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                }
            }
            else
            {
                if (!bSkip)
                {
                    Vector3 coords = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    m_radius = dis.ReadSingle();
                    ok = true;
                }
                else
                {
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                    dis.ReadSingle();
                }
            }


        }
        catch (Exception ex)
        {
            Debug.LogError(ex);
            Debug.LogError("Error readBinarySpecificData for the primitive, name: " + Name + " , Type: " + type());
        }

        // ok is set only by full reads that finish, so skip mode and failures both leave the item
        // not fully created.
        if (ok)
            setFullyCreated(true);
    }

    public void compileWithThisPrimitive()
    {
    }

}
