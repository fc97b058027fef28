/*
 * Describes a point-group layout made of a text node index, per-node text index files and .oc data
 * files, with a 2^31-byte size limit. Its header reader returns false without consuming input, and
 * its data reader throws NotImplementedException.
 */
using System;
using System.IO.Compression;
using UnityEngine;
using ViSuSerializing;

public class Legacy_RvSpatialIndexingPointGroupFormat : RvSpatialIndexingPointGroupFormat
{
    public override string GetMainHeaderFileName()
    {
        return "_nodeIndex.txt";
    }

    public override string GetIndexFileName()
    {
        // {0} is a String.Format placeholder, which the other formats' GetMainHeaderFileName fills
        // with "0". The data file name uses the same placeholder.
        return "points.{0}.index.txt";
    }

    public override string GetDataFileName()
    {
        return "points.{0}.oc";
    }

    [Obsolete]
    public override string FileExtension()
    {
        return GetRawFlatExt();
    }

    public override string GetRawFlatExt()
    {
        return "oc";
    }

    [Obsolete]
    public override int HeaderSize()
    {
        return 0;
    }

    public override bool ReadFileHeader(BinaryReaderFromJava buff, RvOctreeVisitor loadInfo)
    {
        return false;
    }

    public override void ReadData(BinaryReaderFromJava inStream, RvOctreeVisitor rvOctreeLoadInfo)
    {
        throw new NotImplementedException();
    }

    public override long GetMaxFileSize()
    {
        return 2147483648L; // 2^31
    }
}
