/*
 * Describes the V1 octree node-list format, whose names come from the {0}_nodeList.mso template.
 * Header and data reading both pass the same reader and visitor to RvSpatialIndexingGroupInfoV1,
 * so this class itself supplies only names, extensions and the 2^31-byte size limit.
 */
using System;
using UnityEngine;
using ViSuSerializing;

public class OCTREEV1_RvSpatialIndexingPointGroupFormat : RvSpatialIndexingPointGroupFormat
{
    protected static long MSO_MAX_FILE_SIZE = 2147483648L;

    public override string GetMainHeaderFileName()
    {
        // Filling {0} with "0" gives 0_nodeList.mso as the main header, while the data name
        // returns the raw template still holding {0}.
        return String.Format(GetIndexFileName(), "0");
    }

    public override string GetIndexFileName()
    {
        return "{0}_nodeList.mso";
    }

    public override string GetDataFileName()
    {
        return GetIndexFileName();
    }

    [Obsolete]
    public override string FileExtension()
    {
        return "mso";
    }

    public override string GetRawFlatExt()
    {
        return "msr";
    }

    [Obsolete]
    public override int HeaderSize()
    {
        return 0;
    }


    public override bool ReadFileHeader(BinaryReaderFromJava buff, RvOctreeVisitor loadInfo)
    {
        return RvSpatialIndexingGroupInfoV1.ReadFileHeader(buff, loadInfo);
    }

    public override void ReadData(BinaryReaderFromJava inStream, RvOctreeVisitor rvOctreeLoadInfo)
    {
        RvSpatialIndexingGroupInfoV1.ReadData(inStream, rvOctreeLoadInfo);
    }

    public override long GetMaxFileSize()
    {
        return MSO_MAX_FILE_SIZE;
    }
}
