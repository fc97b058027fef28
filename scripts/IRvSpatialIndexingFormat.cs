using UnityEngine;
using ViSuSerializing;

/// <summary>
/// Decodes one point record at a time; recordByteSize is the size of one record.
/// </summary>
public interface IRvSpatialIndexingFormat
{
    /// <summary>
    /// Read a record from stream .target file
    /// </summary>
    /// <param name="inputStream"></param>
    /// <param name="rec"></param>
    /// <returns></returns>
    bool readRecord(BinaryReaderFromJava inputStream, IRvMutableSpatialIndexingRecord rec);

    /// <summary>
    /// Byte-array counterpart of the stream overload; the bool reports whether a record was read.
    /// </summary>
    bool readRecord(byte[] bytes, IRvMutableSpatialIndexingRecord rec); 
    /// <summary>
    /// get byte size of record
    /// </summary>
    /// <returns></returns>
    int recordByteSize();
    /// <summary>
    /// Meta
    /// </summary>
    /// <returns></returns>
    RvPointRecordMeta getMeta();
    /// <summary>
    /// get node
    /// </summary>
    /// <returns></returns>
    VSOctreeNode getNode();
}
