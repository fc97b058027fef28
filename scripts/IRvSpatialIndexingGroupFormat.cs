using System;
using System.IO;
using ViSuSerializing;

/// <summary>
/// all group Format (Format of the following files : index.rvot index.rvblc rvrfb
/// </summary>
public interface IRvSpatialIndexingGroupFormat
{
    /// <summary>
    /// get main header name
    /// </summary>
    /// <returns></returns>
    string GetMainHeaderFileName();
    /// <summary>
    /// get index file name
    /// </summary>
    /// <returns></returns>
    string GetIndexFileName();
    /// <summary>
    /// get file extension
    /// </summary>
    /// <returns></returns>
    [Obsolete]
    string FileExtension();
    [Obsolete]
    string FileDotExtension();
    /// <summary>
    /// get header size
    /// </summary>
    /// <returns></returns>
    [Obsolete]
    int HeaderSize();
    string GetRawFlatExt();
    /// <summary>
    /// Header readers return bool and fill loadInfo; the stream and FileInfo overloads are parallel
    /// entry points.
    /// </summary>
    bool ReadFileHeader(BinaryReaderFromJava buff, RvOctreeVisitor loadInfo);
    bool readFileHeader(FileInfo file, RvOctreeVisitor loadInfo);
    /// <summary>
    /// Data readers return nothing and write into the visitor they are given.
    /// </summary>
    void ReadData(BinaryReaderFromJava inStream, RvOctreeVisitor rvOctreeLoadInfo);
    void readData(FileInfo file, RvOctreeVisitor rvOctreeLoadInfo);
    long GetMaxFileSize(); //Max seize that unity can manipulate

}
