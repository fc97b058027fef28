/*
 * Decodes image-resource keys from a BinaryReaderFromJava stream. The fields are a mode byte, a
 * canvas-dimension byte, two flags, column and row bytes, and a projection byte. ReadMode and
 * CanvasDimension.Read use each byte as an index into a fixed table, so an index past the end
 * yields UNKNOWN instead of an exception. Read and the reading constructor consume the same seven
 * fields in the same order. LocImageType reads only the first four.
 */
using System;
using System.IO;
using JetBrains.Annotations;
using ViSuSerializing;

public struct LocResourceKey
{
    /// <summary>
    /// Byte index table for ReadMode: 0 is COLOR, 1 GRAY, 2 DEPTH.
    /// </summary>
    private static readonly ImageMode[] MODES = new[]
        { ImageMode.COLOR, ImageMode.GRAY, ImageMode.DEPTH };

    public CanvasDimension m_dim;
    private ImageMode m_mode;
    private bool m_mask;
    private bool m_patch;
    private byte m_col;
    private byte m_row;
    internal static LocResourceKey UNKNOWN = new LocResourceKey();

    /// <summary>
    /// Returns true for every argument, null included; the file is not examined.
    /// </summary>
    public static bool IsMsl([CanBeNull] FileInfo file)
    {
        return true;
    }

    public static bool IsLocatorFile(String pathLocFile)
    {
        return true;
    }

    public static ImageMode ReadMode(BinaryReaderFromJava dis)
    {
        var readMode = dis.ReadByte();
        // A byte of 3 or more falls outside MODES, so byte 7, for example, gives UNKNOWN.
        return readMode < MODES.Length ? MODES[readMode] : ImageMode.UNKNOWN;
    }

    internal LocResourceKey(BinaryReaderFromJava dis)
    {
        // A null reader gives a COLOR key with a default dimension, both flags off, and column and
        // row 0.
        if (null == dis)
        {
            m_dim = new CanvasDimension();
            m_mode = ImageMode.COLOR;
            m_mask = false;
            m_patch = false;
            m_col = m_row = 0;
        }
        else
        {
            m_mode = LocResourceKey.ReadMode(dis);
            m_dim = CanvasDimension.Read(dis);
            m_mask = dis.ReadBoolean();
            m_patch = dis.ReadBoolean();
            m_col = dis.ReadByte();
            m_row = dis.ReadByte();
            // The projection byte is read so the stream stays aligned for whatever follows. A
            // nonzero value is only logged, and the key is still built from the fields already
            // read.
            var projectionType = dis.ReadByte();
            if (projectionType != 0)
                UnityEngine.Debug.LogError("we only use PANORAMIC projection");
        }
    }

    /// <summary>
    /// Chaining to this() zeroes every field first. Column and row then become 255 (byte.MaxValue),
    /// which Read overwrites with the bytes it reads.
    /// </summary>
    public LocResourceKey(ImageMode mode, CanvasDimension dim, bool mask = false,
        bool patch = false)
        : this()
    {
        m_dim = dim;
        m_mode = mode;
        m_mask = mask;
        m_patch = patch;

        int value = byte.MaxValue;
        m_row = (byte)value;
        m_col = (byte)value;
    }

    public static LocResourceKey Read(BinaryReaderFromJava dis)
    {
        var mode = LocResourceKey.ReadMode(dis);
        var dim = CanvasDimension.Read(dis);
        var mask = dis.ReadBoolean();
        var patch = dis.ReadBoolean();
        var col = dis.ReadByte();
        var row = dis.ReadByte();
        var projectionType = dis.ReadByte();
        if (projectionType != 0)
            UnityEngine.Debug.LogError("we only use PANORAMIC projection");

        // The returned key is built from mode, dimension, mask and patch, then given the column
        // and row just read.
        var key = new LocResourceKey(mode, dim, mask, patch);
        key.m_col = col;
        key.m_row = row;
        return key;
    }

    public struct CanvasDimension
    {
        public static CanvasDimension ORIGINAL_SOURCE = new CanvasDimension("", "ORIG");
        public static CanvasDimension MIPMAP_MULTI = new CanvasDimension("", "MipMapMulti");
        public static CanvasDimension Z = new(2048, "_Z", "Medium");
        public static CanvasDimension Z2 = new(1024, "_Z2", "Low");
        public static CanvasDimension TB = new(256, "_TB", "Thumb");
        public static CanvasDimension UNKNOWN = new CanvasDimension("", "None");

        private int? m_forcedHeight;
        private string m_legacySuffix;

        private string m_name;

        /// <summary>
        /// The two strings are passed on as the legacy suffix and the name. Z, for instance, gets
        /// suffix "_Z", name "Medium" and forced height 2048.
        /// </summary>
        private CanvasDimension(int forcedHeight, string empty, string orig) : this(empty, orig)
        {
            m_forcedHeight = forcedHeight;
        }

        private CanvasDimension(string suffix, string name)
        {
            m_legacySuffix = suffix;
            m_name = name;
            m_forcedHeight = null;
        }

        /// <summary>
        /// Array order is the on-disk byte index: 0 ORIGINAL_SOURCE, 1 MIPMAP_MULTI, 2 Z, 3 Z2, 4
        /// TB, 5 UNKNOWN. Static initializers run in text order, so this array must stay below the
        /// fields it copies; otherwise it would hold default structs.
        /// </summary>
        private static readonly CanvasDimension[] Values =
        {
            ORIGINAL_SOURCE, MIPMAP_MULTI, Z, Z2, TB, UNKNOWN
        };

        public static CanvasDimension Read(BinaryReaderFromJava dis)
        {
            var readSpatialIndex = dis.ReadByte();
            return readSpatialIndex < Values.Length ? Values[readSpatialIndex] : UNKNOWN;
        }
    }

    public enum ImageMode
    {
        COLOR,
        GRAY,
        DEPTH,
        UNKNOWN
    }

    public class LocImageType
    {
        private LocResourceKey.CanvasDimension m_canvasDimension;

        private LocResourceKey.ImageMode m_mode;
        private bool m_bMask;
        private bool m_bPatch;

        private LocImageType(ImageMode mode, CanvasDimension canvasDim, bool bMask, bool bPatch)
        {
            m_mode = mode;
            m_canvasDimension = canvasDim;
            m_bMask = bMask;
            m_bPatch = bPatch;
        }

        public static LocImageType Read(BinaryReaderFromJava dis)
        {
            var mode = LocResourceKey.ReadMode(dis);
            var canvas = CanvasDimension.Read(dis);
            // Here the flags are whole bytes that count as true only when exactly 1, so a byte of
            // 2 reads as false. Column, row and projection bytes are not read.
            var bMask = 1 == dis.ReadByte();
            var bPatch = 1 == dis.ReadByte();
            return new LocImageType(mode, canvas, bMask, bPatch);
        }
    }
}
