using UnityEngine;
using System;
using System.IO;

public abstract class RvSpatialIndexingPointGroupFormat : IRvSpatialIndexingGroupFormat {

    public abstract string GetMainHeaderFileName();

    public abstract string GetIndexFileName();

    public abstract string GetDataFileName();

    [Obsolete]
    public abstract String FileExtension();

    [Obsolete]
    public abstract int HeaderSize();

	public abstract string GetRawFlatExt();

    /// <summary>
    /// Reads the header block list from the start of the file; the boolean reports whether the
    /// header was accepted.
    /// </summary>
    public abstract bool ReadFileHeader(ViSuSerializing.BinaryReaderFromJava buff, RvOctreeVisitor loadInfo);

    public abstract void ReadData(ViSuSerializing.BinaryReaderFromJava inStream, 
        RvOctreeVisitor rvOctreeLoadInfo);

    public abstract long GetMaxFileSize();

    [Obsolete]
    public string FileDotExtension() {
        return "."+FileExtension();
    }

    public bool readFileHeader(FileInfo file, RvOctreeVisitor loadInfo) {
        // The stream is disposed once the header has been read, since only the header is needed
        // here.
        using (Stream fin = file.OpenRead()) {
            return ReadFileHeader(RvUtil.WrapToJavaBinaryReader(fin), loadInfo);
        }
    }

    public void readData(FileInfo file, RvOctreeVisitor rvOctreeLoadInfo) {
        // The whole file, from offset 0 to its length, is opened; the cast to int limits this path
        // to files under 2 GB.
        Stream fin = VSOctree.GetRAF(file, 0, (int)file.Length);
        ReadData(RvUtil.WrapToJavaBinaryReader(fin), rvOctreeLoadInfo);
    }

    /// <summary>
    /// FORMAT SECTIONS (block types) 
    /// </summary>
    public abstract class RvBlockType {

        /// <summary>
        /// Size in bytes of the per-node mask that flags which children exist.
        /// </summary>
        public static int CHILDREN_BITMASK_SIZE = 1;

        /// <summary>
        /// Number of bytes used to write a data size.
        /// </summary>
        public static int WRITE_SIZE = 4;

        public static int CHECKSUM_SIZE = 4;

        // Actual block type as a separate enum.
        // WARNING: must not exceed 32767 (max short).
        public enum BlockType {
            /// <summary>
            /// find returns this for any id that has no member, so callers receive a value instead
            /// of an exception.
            /// </summary>
            UNDEFINED = 0, // returned for unknown ids

            IGNORE = 1,
            ROOT = 2,
            CHECKSUM_BEGIN = 3,
            CHECKSUM_END = 4,
            TOC = 5,

            VERSION = 6,
            VERSION_SOFTWARE = 7,
            META_DATA = 8,
			NUM_POINTS_GLOBAL = 10,

			FILE_IND_COUNT = 11,
			NUM_NODES_GLOBAL = 12,
			POINTER = 13,
			NAME = 14,
			SOURCE_TYPE = 15,
			DATE_CREATED = 16,
			ELAPSED_CREATED = 17,
			DATE_SURVEY = 18,
			DATE_MODIFIED = 19,

			GRID_SIZE = 20,
			MAX_GRANULARITY = 21,
			COORD_PRECISION = 22,

			BB_32F_XYZ = 30,
			RANGED_META = 31,
			TRANSFORMATION = 32,

			MAX_STATIONS = 33,
			MAX_DISTANCE = 34,

			ALLNODE_DATA = 40,
			SMALLNODE_DATA = 41,
			ALLNODE_INDEX = 50,
			SMALLNODE_INDEX = 51,
			ALLNODE_INDEX_CHECKSUM = 52,
			ALLNODE_INDEX_FLAT = 53,
			ROOT_INDEX = 54,
			ROOT_INDEX_CHECKSUM = 55,

			LOCATOR = 70,
			NAME_PREFIX = 71,
			VIEW = 72,
			VIEW_CUBEMAP = 73,
			RAW_FILE = 74,
			RAW_IMAGE = 75,

			LOC_TYPE = 80,
			LOC_SOURCE = 81,

			PRODUCER_NAME = 83,
			/// <summary>
			/// Block ids are written as a short, so END uses the largest short value and no id may
			/// go above it.
			/// </summary>
			END = 32767,
		}

		/// <summary>
		/// Converts int value to BlockType. Used when reading BlockTypes from file headers.
		/// </summary>
		/// <param name="iID">the block type id</param>
		/// <returns>the block type, or UNDEFINED if the id is unknown</returns>
		public static BlockType find(int iID) {
			// Enum.IsDefined requires an argument of the enum's underlying type, which is int
			// here, so iID must stay an int.
			if (!Enum.IsDefined(typeof(BlockType),iID)) {
                UnityEngine.Debug.LogError("Unknown Block Type: " + iID);
				return BlockType.UNDEFINED;
			}
			return (BlockType)Enum.ToObject(typeof(BlockType), iID);
		}

		/// <summary>
		/// The header sections below are joined in the order they appear in the file; reordering an
		/// array changes which block is expected at each position.
		/// </summary>
		protected static BlockType[] RW_CONCAT_FILES = {
            BlockType.CHECKSUM_BEGIN, BlockType.FILE_IND_COUNT
        };

		protected static BlockType[] RW_FLAT_FILES = {
            BlockType.FILE_IND_COUNT
        };

		protected static BlockType[] RW_GEOM_FORMAT = {BlockType.BB_32F_XYZ, BlockType.GRID_SIZE,
										BlockType.MAX_GRANULARITY, BlockType.COORD_PRECISION,
										BlockType.RANGED_META};

		protected static BlockType[] RW_CONCAT_OCTREE_BLOCKS = RvUtil.concatAll(RW_CONCAT_FILES, RW_GEOM_FORMAT);

		protected static BlockType[] RW_FLAT_OCTREE_BLOCKS = RvUtil.concatAll(RW_FLAT_FILES, RW_GEOM_FORMAT);

		protected static BlockType[] RW_OCTREE_BLOCKS = {BlockType.NUM_NODES_GLOBAL, BlockType.NUM_POINTS_GLOBAL,
											BlockType.MAX_STATIONS, BlockType.MAX_DISTANCE,
											BlockType.SOURCE_TYPE, BlockType.DATE_CREATED, BlockType.ELAPSED_CREATED
		};

		protected static BlockType[] SMALL_DATA = {BlockType.SMALLNODE_INDEX};
		/// <summary>
		/// The write list has no ALLNODE_INDEX, while the read list expects it before the checksum;
		/// the two lists are intentionally different.
		/// </summary>
		protected static BlockType[] W_HEAVY_DATA = 
			{BlockType.ALLNODE_INDEX_CHECKSUM, BlockType.CHECKSUM_END};
		protected static BlockType[] R_HEAVY_DATA = 
			{BlockType.ALLNODE_INDEX, BlockType.ALLNODE_INDEX_CHECKSUM, BlockType.CHECKSUM_END};

		// READ/WRITE formats ( correctly concat the above arrays)
		public static BlockType[] FLAT_OCTREE_BLOCKS = 
			RvUtil.concatAll(RW_CONCAT_OCTREE_BLOCKS, RW_OCTREE_BLOCKS, SMALL_DATA);

		public static BlockType[] W_CONCAT_OCTREE_BLOCKS = 
			RvUtil.concatAll(RW_CONCAT_OCTREE_BLOCKS, RW_OCTREE_BLOCKS, W_HEAVY_DATA);

		public static BlockType[] R_CONCAT_OCTREE_BLOCKS = 
			RvUtil.concatAll(RW_CONCAT_OCTREE_BLOCKS, RW_OCTREE_BLOCKS, R_HEAVY_DATA);

		public static BlockType[] W_CONCAT_LOCATOR_BLOCKS = 
			RvUtil.Concat(RvUtil.concatAll(RW_CONCAT_FILES, RW_OCTREE_BLOCKS), new BlockType[] {BlockType.ALLNODE_INDEX, BlockType.CHECKSUM_END});

		public static BlockType[] R_CONCAT_LOCATOR_BLOCKS = 
			RvUtil.Concat(RvUtil.concatAll(RW_CONCAT_FILES, RW_OCTREE_BLOCKS), new BlockType[] {BlockType.ALLNODE_INDEX, BlockType.CHECKSUM_END});


		// Meta data static methods (handles IO)
		// ------------------------------------------------
		/// <summary>
		/// Writes data size as int
		/// </summary>
		/// <param name="size"> long to write (up to int) </param>
		/// <returns> wrote bytes, -1 if exception</returns>
		public static int writeSize(BinaryWriter dout, long size) {
			try {
				// Sizes above int.MaxValue are truncated by the cast, so at most 4 bytes are ever
				// written.
				dout.Write((int)size);
				return 4;
			} catch (IOException) {
				return -1;
			}
		}

		/// <summary>
		/// Reads data size as int 
		/// </summary>
		/// <param name="din"> the input stream</param>
		/// <returns> (int) size read, -1 if exception</returns>
		public static int readSize(ViSuSerializing.BinaryReaderFromJava din) {
			try {
				// The reader wraps a Java-style stream, so this reads a big-endian 4-byte value.
				return din.ReadInt32();
			} catch (IOException) {
				return -1;
			}
		}

		/// <summary>
		/// Reads string type
		/// </summary>
		/// <param name="din"></param>
		/// <returns></returns>
		public static String readStringType(ViSuSerializing.BinaryReaderFromJava din) {
			try {
				return RvRangedPointRecordAttribute.readString(din);
			} catch (IOException) {
				return null;
			}
		}

		/// <summary>
		/// Reads an integer of the specified byte size.
		/// </summary>
		/// <param name="din"></param>
		/// <param name="byteSize"></param>
		/// <returns>the value read, -1 if exception</returns>
		public static long readIntType(ViSuSerializing.BinaryReaderFromJava din, int byteSize) {
			try {
				return RvRangedPointRecordAttribute.readIntType(din, byteSize);
			} catch (IOException) {
				return -1;
			}
		}

		public static double readFloatType(ViSuSerializing.BinaryReaderFromJava din, int byteSize) {
			try {
				// On an I/O error this returns -1, which cannot be told apart from a real stored
				// value of -1.
				return RvRangedPointRecordAttribute.readFloatType(din, byteSize);
			} catch (IOException) {
				return -1;
			}
		}

		/// <summary>
		/// Writes a block type to stream (casts blockType to short).
		/// </summary>
		/// <exception cref="System.IO.IOException"></exception>
		public static void WriteType(BinaryWriter dos, [System.Diagnostics.CodeAnalysis.NotNull] BlockType eBlock) {
			// The value is written as 2 bytes, which is why BlockType ids must fit in a short.
			dos.Write((short)eBlock);
		}

		/// <summary>
		/// Reads a block type from stream (reads short, converts to BlockType via find).
		/// </summary>
		/// <exception cref="System.IO.IOException">System.IO.IOException</exception>
		public static BlockType ReadType(ViSuSerializing.BinaryReaderFromJava dis) {
			// An unknown id read from the file becomes UNDEFINED and is logged instead of
			// throwing.
			return find(dis.ReadInt16());
		}
    }
}
