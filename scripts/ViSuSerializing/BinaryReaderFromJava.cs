/*
 * Reads big-endian data in the layout of a Java data output stream. Integers are byte-swapped by
 * network-order conversion, floats are rebuilt from their integer bits, strings are
 * length-prefixed modified UTF-8, dates are milliseconds from the writer's epoch and colors are
 * packed ARGB ints. Message classes call these readers in the same field order the matching writer
 * used. The ReadOrWrite overloads let one serialization routine run against either this reader or
 * the writer, and they report bytes consumed as the change in stream position.
 */
using BinarySerializer;
using System;
using System.Buffers;
using System.IO;
using System.Numerics;

namespace ViSuSerializing
{
    /// <summary>
    /// A Reader that reads a java data output stream by BigEndian principle. Aims to replace java dataoutput streams.
    /// </summary>
    public class BinaryReaderFromJava : IDisposable, BinarySerializer.BinarySerializer
    {
        #region Vars
        /// <summary>
        /// Reads of up to this many bytes reuse one shared buffer instead of allocating a new one.
        /// </summary>
        const int BUFFER_SIZE = 1024;
        /// <summary>
        /// internal java reader.
        /// </summary>
        private BinaryReader m_in;

        private byte[] m_readingBuffer = new byte[BUFFER_SIZE];

        /// <summary>
        /// With no underlying stream, the reader counts as finished.
        /// </summary>
        public bool IsFinished => Base != null ? Base.Position >= Base.Length : true;
        private Stream Base => m_in?.BaseStream;
        public long Position => Base.Position;
        #endregion

        #region Alloc
        /// <summary>
        /// Constructs a new instance, sets the inner reader to the given reader. \n Uses the Big Endian byte order like java.
        /// </summary>
        /// <param name="input"></param>
        public BinaryReaderFromJava(BinaryReader input)
        {
            m_in = input;
        }
        /// <summary>
        /// Constructs a new instance using the given byte array. \n Uses the Big Endian byte order like java.
        /// </summary>
        /// <param name="bytes"></param>
        public BinaryReaderFromJava(byte[] bytes)
        {
            m_in = new BinaryReader(new MemoryStream(bytes));
        }

        /// <summary>
        /// Constructs a new instance using the given stream and buffer size.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="bufferSize"></param>
        /// <exception cref="ArgumentException"></exception>
        public BinaryReaderFromJava(Stream data, int? bufferSize = null)
        {
            if (!data.CanRead)
                throw new ArgumentException("Can only Read from Readable streams");

            // A buffer is added only when a size is given and the stream is neither buffered nor
            // in memory; otherwise the stream is used as given.
            if (bufferSize.HasValue)
            {
                int size = bufferSize.GetValueOrDefault();
                if (!(data is BufferedStream) && !(data is MemoryStream))
                    data = new BufferedStream(data, size);
            }
            m_in = new BinaryReader(data);
        }
        #endregion
        #region Operations
        /// <summary>
        /// Maps a type to the matching typed read; Vector3 goes through the coordinate reader in X,
        /// Z, Y order, and any type not listed throws IOException.
        /// </summary>
        public object Read(Type t)
        {
            if (t == typeof(bool)) return ReadBoolean();
            if (t == typeof(byte)) return ReadByte();
            if (t == typeof(short)) return ReadInt16();
            if (t == typeof(float)) return ReadSingle();
            if (t == typeof(double)) return ReadDouble();
            if (t == typeof(int)) return ReadInt32();
            if (t == typeof(long)) return ReadInt64();
            if (t == typeof(string)) return ReadString();
            if (t == typeof(DateTime)) return ReadDate();
            // Both color types are read as one packed ARGB int and returned as a Color.
            if (t == typeof(Color) || t == typeof(Color32)) return ReadColor();
            if (t == typeof(Vector3)) return RvIoBinaryRV3D.readCoordinatesBinary(this, "v1.1");
            throw new IOException("can't Read type : " + t);
        }

        public void Close()
        {
            m_in.Close();
        }

        public int Read(byte[] buffer, int index, int count)
        {
            return m_in.Read(buffer, index, count);
        }

        public bool ReadBoolean()
        {
            return m_in.ReadBoolean();
        }

        public byte ReadByte()
        {
            return m_in.ReadByte();
        }
        /// <summary>
        /// Moves the position without reading; any exception from the stream, such as one that
        /// cannot seek, becomes false instead of being thrown.
        /// </summary>
        public bool Skip(long count)
        {
            try
            {
                Base.Position += count;
                return true;
            }
            catch (Exception _)
            {
                return false;
            }
        }

        public long SkipAndGetLength(int count)
        {
            try
            {
                Base.Position += count;
                return count;
            }
            catch (Exception _)
            {
                return 0;
            }
        }

        public Span<byte> ReadBytes(int count)
        {
            // For counts up to 1024, the returned span views the shared buffer, so the next small
            // ReadBytes call overwrites it; copy the data if it must outlive that call.
            byte[] buffer = count <= BUFFER_SIZE ? m_readingBuffer : new byte[count];
            int total = 0;
            // The stream may return fewer bytes than asked, so this loops until count is reached;
            // a read of zero means the stream ended early and throws EndOfStreamException.
            while (total < count)
            {
                int n = m_in.Read(buffer, total, count - total);
                if (n <= 0)
                    throw new EndOfStreamException();
                total += n;
            }
            return buffer.AsSpan(0, count);
        }

        public sbyte ReadSByte()
        {
            return m_in.ReadSByte();
        }

        public Int16 ReadInt16()
        {
            // BinaryReader reads little-endian, so on a little-endian host the value is swapped
            // from big-endian network order; the 32- and 64-bit reads below work the same way.
            return System.Net.IPAddress.NetworkToHostOrder(m_in.ReadInt16());
        }

        public Int32 ReadInt32()
        {
            return System.Net.IPAddress.NetworkToHostOrder(m_in.ReadInt32());
        }

        public Int64 ReadInt64()
        {
            return System.Net.IPAddress.NetworkToHostOrder(m_in.ReadInt64());
        }

        public DateTime ReadDate()
        {
            Int64 milliseconds = ReadInt64();
            // The value counts milliseconds from the writer's epoch, so 86400000 gives one day
            // after it.
            return RvBinaryWriterToJava.JAVA_EPOCH.Add(TimeSpan.FromMilliseconds(milliseconds));
        }

        public Color ReadColor()
        {
            return RvColorHelper.IntToArgb(ReadInt32());
        }
        /// <summary>
        /// UTF-8 string reader <see cref="https://web.archive.org/web/20111024231614/http://code.google.com/webtoolkit/articles/utf8_readUTF8.html"/>
        /// </summary>
        /// <returns></returns>
        public string ReadString()
        {
            // The prefix counts encoded bytes, not characters, and is read as unsigned so lengths
            // up to 65535 work.
            ushort stringLength = (ushort)ReadInt16();
            var charList = new System.Collections.Generic.List<char>(stringLength);
            // i advances by the bytes each character used, so the loop ends once the prefixed byte
            // count is used up.
            for (int i = 0; i < stringLength;)
            {
                int count = 0;
                charList.Add(ReadUTFModChar(out count));
                i += count;
            }

            return new string(charList.ToArray());
        }

        private char ReadUTFModChar(out int count)
        {
            byte c = ReadByte();
            if ((c & 0x80) == 0)
            {
                count = 1;
                return (char)(c & 0x7F);
            }
            switch (c & 0xE0)
            {
                // Two-byte form: C3 A9 gives (0x03 << 6) | 0x29 = 0xE9.
                case 0xC0:
                    var mixed = (c & 0x1F);
                    byte c2 = ReadByte();

                    int pop = c2 & 0x3F;
                    count = 2;
                    return (char)((mixed << 6) | pop);

                // Three-byte form: E2 82 AC gives (0x2 << 12) | (0x02 << 6) | 0x2C = 0x20AC.
                case 0xE0:
                    var mixed2 = (c & 0x0F);
                    int c3 = ReadByte() & 0x3F;
                    int c4 = ReadByte() & 0x3F;

                    count = 3;
                    return (char)((mixed2 << 0xC) | (c3 << 0x6) | (c4));
                // Lead bytes 0x80–0xBF and 0xF0 and above match neither form and throw.
                default:
                    throw new IOException($"File does not contain a character at position: {m_in?.BaseStream?.Position} in file {m_in.BaseStream}");
            }
        }

        /// <summary>
        /// Reads a big endian UTF-16 string prefixed by a one byte length.
        /// </summary>
        public string ReadUTF_16()
        {
            // Here the prefix is a character count of at most 255, and each character is two
            // big-endian bytes, so a count of 3 reads 6 bytes.
            int stringLength = ReadByte();
            var bytes = ReadBytes(stringLength * 2);
            Span<char> chars = stackalloc char[stringLength];
            for (int i = 0; i < stringLength; i++)
            {
                chars[i] = (char)((bytes[i * 2] << 0x8) | (bytes[i * 2 + 1]));
            }

            return new string(chars);
        }

        /// <summary>
        /// Reads a string in the same format as <see cref="ReadString"/>.
        /// </summary>
        public string ReadUTF_16v2()
        {
            return ReadString();
        }

        public float ReadSingle()
        {
            // The big-endian int's bits are reinterpreted as an IEEE float, which mirrors the
            // writer's float write.
            return BitConverter.Int32BitsToSingle(ReadInt32());
        }

        public double ReadDouble()
        {
            return BitConverter.Int64BitsToDouble(ReadInt64());
        }

        public Int64 GetByteCount()
        {
            return Base.Length;
        }

        public Quaternion ReadQuaternion()
        {
            // Arguments are evaluated left to right, so the four floats fill X, Y, Z and W in
            // stream order.
            Func<float> read = ReadSingle;
            return new Quaternion(read(), read(), read(), read());
        }

        public void Dispose()
        {
            m_in.Dispose();
        }

        #endregion

        #region Serialization
        public int ReadOrWrite(ref Vector3 data, bool bskip)
        {
            // The count is the position change, so the stream must report Position; with bskip
            // true the value is consumed but data keeps its old value.
            var readPos = Position;
            // If this read fails and bskip is false, data receives the negative-infinity vector.
            var read = RvIoBinaryRV3D.readCoordinatesBinary(this, "v1.1");
            if (!bskip) data = read;
            var actualPos = Position;
            return (int)(actualPos - readPos);
        }
        public int ReadOrWrite(ref string data, bool bskip)
        {
            var readPos = Position;
            var read = ReadString();
            if (!bskip) data = read;
            var actualPos = Position;
            return (int)(actualPos - readPos);
        }
        public int ReadOrWrite(ref byte data, bool bskip)
        {
            var readPos = Position;
            var read = ReadByte();
            if (!bskip) data = read;
            var actualPos = Position;
            return (int)(actualPos - readPos);
        }
        public int ReadOrWrite(ref int data, bool bskip)
        {
            var readPos = Position;
            var read = ReadInt32();
            if (!bskip) data = read;
            var actualPos = Position;
            return (int)(actualPos - readPos);
        }
        public int ReadOrWrite(ref float data, bool bskip)
        {
            var readPos = Position;
            var read = ReadSingle();
            if (!bskip) data = read;
            var actualPos = Position;
            return (int)(actualPos - readPos);
        }

        /// <summary>
        /// Reads X, Y, Z and W in order, and the total is the sum of the component counts.
        /// </summary>
        public int ReadOrWrite(ref Quaternion data, bool bskip)
        {
            return ReadOrWrite(ref data.X, bskip) +
                   ReadOrWrite(ref data.Y, bskip) +
                   ReadOrWrite(ref data.Z, bskip) +
                   ReadOrWrite(ref data.W, bskip);
        }

        /// <summary>
        /// Reads four channels as floats, 4 bytes each, in r, g, b, a order, as the writer writes them.
        /// </summary>
        public int ReadOrWrite(ref Color data, bool bskip)
        {
            return ReadOrWrite(ref data.r, bskip) +
                   ReadOrWrite(ref data.g, bskip) +
                   ReadOrWrite(ref data.b, bskip) +
                   ReadOrWrite(ref data.a, bskip);
        }

        public Stream BaseStream => m_in.BaseStream;
        #endregion

    }
}
