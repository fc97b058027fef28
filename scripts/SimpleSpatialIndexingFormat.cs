/*
 * Describes how fixed-size point records are decoded and carries the settings used to build a
 * spatial index. The byte-array readRecord wraps the buffer in a Java-compatible binary reader and
 * hands it to the abstract stream overload, so subclasses only implement stream decoding.
 */
using System.IO.Compression;
using ViSuSerializing;

public abstract class SimpleSpatialIndexingFormat : IRvSpatialIndexingFormat
{

public abstract bool readRecord(BinaryReaderFromJava inputStream, IRvMutableSpatialIndexingRecord rec);

public bool readRecord(byte[] bytes, IRvMutableSpatialIndexingRecord rec)
{
var br = RvUtil.WrapToJavaBinaryReader(bytes);
// The result and any change to rec come from the subclass's stream overload.
return readRecord(br, rec);
}

	public abstract int recordByteSize();

public abstract RvPointRecordMeta getMeta();

public abstract VSOctreeNode getNode();

	public abstract bool IsCoordsCenteredMotorFlex();

}

public class SpatialIndexingParams
{
    public string indexationDir = null;
    public string cellPrefix;
    public int cellSize;
    /// <summary>
    /// Takes the private DEFAULT_FILES_PER_DIR value of 2500 when a new instance is created.
    /// </summary>
    public int filesPerDir = DEFAULT_FILES_PER_DIR;
    public string cellFormat;
    public string acquisitionKey;
    public bool compressionOnly = false;
    public bool useCellSubfolders;
    public int maxDistance;
    public double pointSpacingInMeter;
    public float limitGranularity;
    public float fPosPrecision;
    public int writeMin = 500;
    public int endDepthOfTopConcat;
    public int concatenateStep;
    public int concatenationMethodTypeInt = 0;
    public int gridSize = VSOctree.DEFAULT_GRID_SIZE;
    public bool useSimplifiedLocatorBB = true;
    public bool bDecimation = false;
    public int parallelThreads;
	public System.IO.FileInfo locatorSourcePath = null;
    public System.Predicate<IRvSpatialIndexingRecord> filter;
    public SimpleSpatialIndexingFormat m_rootRecordFormat;
    public RvPointRecordMeta m_rangedMeta;
    public short m_iMaxStationID = 0;
    public OctreeSourceTypeClass.OctreeSourceType m_sourceType;
    public System.DateTime m_dateCreated;

    /// <summary>
    /// These are public static and not readonly, so any code can change these defaults for every
    /// later reader.
    /// </summary>
    static public float DEFAULT_GRANULARITY = 0.003f;
    static public float DEFAULT_PRECISION = 0.001f;

    static private int DEFAULT_FILES_PER_DIR = 2500;
}
