using System;
using System.Diagnostics;
using System.Linq;

public class RvSpatialIndexingPointFormats  {

    /// <summary>
    /// This is the "Legacy" record meta description.
    /// <p>
    /// The static listing of attributes cannot be moved (or else all the offsets would change).
    /// A flattened version of this meta is available via RvSpatialIndexingPointFormats.legacyMeta.
    /// </summary>
    /// <returns>A newly created RvPointRecordMeta object describing the "standard" Rv point meta record</returns>
    public static RvPointRecordMeta createLegacyRangedMeta() {
        // The attribute order here fixes each field's byte offset within a record: XYZ at 0, IRGB
        // at 12, StationID at 16, totalling the 20 bytes of LEGACY_RECORD_SIZE.
        RvPointRecordMeta meta = new RvPointRecordMeta(-1, null);

        meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COORDS,
                12, RvRangedPointRecordAttribute.AttributeStyle.XYZ_MM_SIGNED,
                RvUtil.IntRange.FULL, "XYZ"));
        
        meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COLOR_IRGB, 4,
                RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED, RvUtil.IntRange.FULL,
                "IRGB"));

        meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.SOURCE_ID, 4,
                RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED, RvUtil.IntRange.FULL,
                "StationID"));

        return meta;
    }
    
    /// <summary>
    /// Convenience method to create a V1 Octree RvPointRecordMeta with the specified attributes.
    /// </summary>
    /// <param name="bQuality">add quality attribute byte</param>
    /// <param name="iMaxSrcID">maximum source ID (determines 1, 2, or 4-byte representation)</param>
    /// <param name="bNormals">add a 4-byte normal attribute</param>
    /// <param name="iNumColors">the number of colors (1, 3, or 4)</param>
    /// <returns>a new meta representing the selected record characteristics</returns>
    public static RvPointRecordMeta createFastRangedMeta(bool bQuality, int iMaxSrcID, bool bNormals, int iNumColors) {
        UnityEngine.Debug.Log("createFastRangedMeta ----------------------------------");
        // Attributes are appended in record order, so the byte layout follows the order of the
        // addAttribute calls below.
        RvPointRecordMeta meta = new RvPointRecordMeta(-1);

        meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COORDS,
                        12,
                        RvRangedPointRecordAttribute.AttributeStyle.XYZ_FLOAT_MOTOR,
                        RvUtil.IntRange.FULL,
                        "XYZ"));

        // Any other colour count logs an error and adds no colour attribute, so the record simply
        // has no colour bytes.
        switch (iNumColors) {
        case 1:
            meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COLOR_INTENSITY,
                        1, RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED,
                        RvUtil.IntRange.FULL,
                        "Intensity"));
            break;
        case 3:
            meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COLOR_RGB,
                        3, RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED,
                        RvUtil.IntRange.FULL,
                        "RGB"));
            break;
        case 4:
            meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.COLOR_IRGB,
                        4, RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED,
                        RvUtil.IntRange.FULL,
                        "IRGB"));
            break;
        default:
            UnityEngine.Debug.LogError("Invalid COLOR model '"+iNumColors+"' in createFastRangedMeta.");
            break;
        }

        int numBytesSrc;
        // A zero or negative maximum falls back to 2 bytes. Otherwise the smallest signed width
        // that holds the value is used: 127 fits in 1 byte, 32767 in 2, anything larger in 4.
        if (iMaxSrcID <= 0)
            numBytesSrc = 2; // use small defaults
        else if (iMaxSrcID <= 127)
            numBytesSrc = 1;
        else if (iMaxSrcID <= 32767)
            numBytesSrc = 2;
        else
            numBytesSrc = 4;
        // The source ID is always present, while quality and normals below are optional and come
        // after it in this order.
        meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.SOURCE_ID,
                numBytesSrc, RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED,
                RvUtil.IntRange.FULL, 
                "StationID"));
        
        if (bQuality) {
            meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.QUALITY,
                    1, RvRangedPointRecordAttribute.AttributeStyle.UNSIGNED, RvUtil.IntRange.FULL, 
                    "Quality"));
        }

        if (bNormals) {
            meta.addAttribute(new RvRangedPointRecordAttribute(RvRangedPointRecordAttribute.AttributeType.NORMAL,
                    4,RvRangedPointRecordAttribute.AttributeStyle.GENERIC,RvUtil.IntRange.FULL,
                    "Normal"));
        }

        return meta;
    }

    /// <summary>
    /// Defines the meta for Legacy version records, as a flattened list of attributes.
    /// The original Meta description, before flattening, is "createLegacyRangedMeta".
    /// </summary>
    public readonly static RvPointRecordMeta legacyMeta =
        VSOctree.flattenRecordMeta<RvSpatialIndexingPointFormats.OCTREE_V1>(
            createLegacyRangedMeta(), 0)[0].getMeta();

    /// <summary>
    /// "Legacy" format (1).
    /// </summary>
    public class LEGACY : SimpleSpatialIndexingFormat {
        /// <summary>
        /// Three 4-byte coordinates, then 4 bytes of colour and 4 bytes of station ID: 12 + 4 + 4 =
        /// 20.
        /// </summary>
        public static readonly int LEGACY_RECORD_SIZE = 4 * 3 + 4 + 4;

        public LEGACY() : base() {
            // empty;
        }

        public override bool readRecord(ViSuSerializing.BinaryReaderFromJava inputStream, IRvMutableSpatialIndexingRecord rec) {
            Byte[] recordInBytes  = new Byte[LEGACY_RECORD_SIZE];
            // Reads repeat until the record is full; only the end of the stream leaves trailing
            // zero bytes in the buffer.
            int total = 0, read;
            while (total < LEGACY_RECORD_SIZE && (read = inputStream.Read(recordInBytes, total, LEGACY_RECORD_SIZE - total)) > 0)
                total += read;
            // readBytesRaw returns null for a point at the origin, so such records report false
            // here.
            return RvSpatialIndexingRecord_legacy.readBytesRaw(recordInBytes, 0, rec) != null;
        }

        public override bool IsCoordsCenteredMotorFlex() {
            return false;
        }

        public override int recordByteSize() {
            return LEGACY_RECORD_SIZE;
        }

        public override RvPointRecordMeta getMeta() {
            return RvSpatialIndexingPointFormats.legacyMeta;
        }

        public override VSOctreeNode getNode() {
            return null;
        }
    }

    public class OCTREE_V1 : SimpleSpatialIndexingFormat {

        private readonly VSOctreeNode m_node;
        private readonly RvPointRecordMeta m_meta;

        /// <summary>
        /// Create a new V1 Octree record format without a node.
        /// </summary>
        /// <param name="meta">the meta to set</param>
        public OCTREE_V1(RvPointRecordMeta meta) : this(null, meta) {
            // empty, NOP
        }

        /// <summary>
        /// Create a new V1 Octree record format.
        /// </summary>
        /// <param name="node">the node the records belong to</param>
        /// <param name="meta">the meta to set</param>
        public OCTREE_V1(VSOctreeNode node, RvPointRecordMeta meta)
            : base() {
            m_node = node;
            m_meta = meta;
        }

        public override int recordByteSize() {
            // This is only positive for a flattened meta; an unflattened or empty one logs an
            // error and the value is returned anyway.
            int ret = m_meta.getRecordByteSize();
            if (ret <= 0) UnityEngine.Debug.LogError("recordByteSize called on unflattened/empty record!");
            return ret;
        }

        public override bool IsCoordsCenteredMotorFlex() {
            return m_meta.IsCoords(RvRangedPointRecordAttribute.AttributeStyle.XYZ_CENTERED_MOTOR_FLEX);
        }

        /// <summary>
        /// Read a single record from the octree (assuming it is in V1 format).
        /// </summary>
        /// <param name="buff">the input stream to read from (record-aligned)</param>
        /// <param name="rec">the record to set</param>
        /// <returns>always true</returns>
        public override bool readRecord(ViSuSerializing.BinaryReaderFromJava buff, IRvMutableSpatialIndexingRecord rec)
        {
            RvSpatialIndexingRecordV1.readRecord(buff, rec, this);
            return true;
        }

        public override RvPointRecordMeta getMeta() {
            return m_meta;
        }

        public override VSOctreeNode getNode() {
            return m_node;
        }

        public Func<IRvMutableSpatialIndexingRecord, bool> CompileReader(ViSuSerializing.BinaryReaderFromJava buff, VSOctreeNode node) {
            // Each attribute's reader is built once up front, so the returned delegate only
            // invokes them in meta order for every record.
            Func<IRvMutableSpatialIndexingRecord, bool>[] attributes = getMeta().getAttributes().Select(attr => attr.Compiled(buff, node)).ToArray();

            return visitor => {
                bool ok = true;
                foreach (Func<IRvMutableSpatialIndexingRecord, bool> attribute in attributes) {
                    // A non-short-circuit AND is used so every attribute is still read and the
                    // stream stays record-aligned even after one reports failure.
                    ok = ok & attribute(visitor);
                }
                return ok;
            };
        }
    }
}
