/*
 * Reads the header shared by the point cloud items: three ints, an optional inner bounding box,
 * and a trailing boolean. Subclasses call this first and read their own fields after it, so the
 * field order here fixes where their data starts. Skip mode consumes exactly the same bytes.
 */
using System;
using Script._3DModelDisplay;
using Script.Util;
using UnityEngine;

public class RvPointCloudBaseItem : RvDENotImplementedItem
{
    private int m_sensN;
    private bool m_bAllowsAutodetect;
    private RvBox m_pointCloudInnerBB;
    private int m_shapeResolution;
    private int m_pointSelectionStrategyInLODGeneration;
    private int m_nbPoints3DHR;
    public override string type()
    {
        return "PointCloudBaseItem ";
    }
    public RvPointCloudBaseItem()
    {
        m_isDisplayable = false;
    }

    public override void readBinarySpecificData(ViSuSerializing.BinaryReaderFromJava dis, string versionId , string format , bool bSkip , Script.AnalyzingTools.Model3dLoaderAnalyzer loaderAnalyzer = null)
    {
        try
        {
            if (!bSkip)
            {
                m_shapeResolution = dis.ReadInt32();
                m_pointSelectionStrategyInLODGeneration = dis.ReadInt32();
                m_nbPoints3DHR = dis.ReadInt32();

                // A presence flag decides whether two coordinate sets, min then max, follow. When
                // it is false, nothing more is read for the box and m_pointCloudInnerBB stays as
                // it was (null on a new item).
                bool isPresent = dis.ReadBoolean();
                if (isPresent)
                {
                    m_pointCloudInnerBB = new RvBox();
                    Vector3 min = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    Vector3 max = RvIoBinaryRV3D.readCoordinatesBinary(dis, versionId).ToUnity();
                    m_pointCloudInnerBB.add(min);
                    m_pointCloudInnerBB.add(max);
                }
                // This trailing boolean is read and dropped; the read keeps the stream aligned for
                // the subclass fields.
                bool hasAlreadyBeenSubsampled = dis.ReadBoolean();

            }
            else
            {
                // Skip mode mirrors the full read, including the conditional box, so subclass
                // fields start at the same place either way.
                dis.ReadInt32();
                dis.ReadInt32();
                dis.ReadInt32();
                bool isPresent = dis.ReadBoolean();
                if (isPresent)
                {
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                    RvIoBinaryRV3D.skipCoordinatesBinary(dis, versionId);
                }
                bool hasAlreadyBeenSubsampled = dis.ReadBoolean();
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
