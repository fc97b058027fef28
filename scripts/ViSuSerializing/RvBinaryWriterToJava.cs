using BinarySerializer;
using System;
using System.IO;
using System.Net;
using System.Numerics;
namespace ViSuSerializing
{
    /// <summary>
    /// A Writer that writes a java data output stream by BigEndian principle. Aims to replace java dataoutput streams.
    /// </summary>
    public class RvBinaryWriterToJava : IDisposable, BinarySerializer.BinarySerializer
    {
        /// <summary>
        /// Base epoch.
        /// </summary>
        public static readonly DateTime JAVA_EPOCH = new DateTime(1970, 1, 1);
        BinaryWriter m_out;
        /// <summary>
        /// Constructs a new instance, sets the inner writer to the given reader. \n Uses the Big Endian byte order like java.
        /// </summary>
        public RvBinaryWriterToJava(BinaryWriter output)
        {
            m_out = output;
        }

        /// <summary>
        /// Throws ArgumentException for a stream that cannot be written.
        /// </summary>
        public RvBinaryWriterToJava(Stream data) : this(Wrap(data))
        {

        }

        private static BinaryWriter Wrap(Stream data)
        {
            if (!data.CanWrite)
                throw new ArgumentException("Can only write to Writeable streams");
            return new BinaryWriter(data);
        }

        /// <summary>
        /// Dispatches on the runtime type; other types throw, and null throws inside the exception
        /// message because GetType is called on it.
        /// </summary>
        public int Write(object unknown)
        {
            switch (unknown)
            {
                case bool b: return Write(b);
                case byte b: return Write(b);
                case short s: return Write(s);
                case float f: return Write(f);
                case double d: return Write(d);
                case int i: return Write(i);
                case long l: return Write(l);
                case string s: return Write(s);
                case DateTime d: return Write(d);
                case Color c: return Write(c);
                // Vectors are written as three floats in X, Z, Y order to match
                // readCoordinatesBinary.
                case Vector3 v: return RvIoBinaryRV3D.writeCoordinatesBinary(this, v);
            }
            throw new IOException("can't write type : " + unknown.GetType());
        }


        /// <summary>
        /// Writes a byte array to the underlying stream.
        /// </summary>
        /// <returns>number of bytes written</returns>
        public int Write(byte[] buffer)
        {
            foreach (var b in buffer)
            {
                m_out.Write(b);
            }
            return buffer.Length;
        }

        /// <summary>
        /// Writes a boolean value to the underlying stream. False is written as the value 0, and true as the value 1.
        /// </summary>
        /// <param name="val"></param>
        /// <returns>number of bytes written</returns>
        public int Write(bool val)
        {
            m_out.Write(val);
            return 1;
        }

        /// <summary>
        /// Writes a single byte to the underlying stream.
        /// </summary>
        /// <param name="b"></param>
        /// <returns>number of bytes written</returns>
        public int Write(byte b)
        {
            m_out.Write(b);
            return 1;
        }

        /// <summary>
        /// Writes a value to the underlying stream. The 16 low-order bits are written to the stream with the high-order byte first.
        /// </summary>
        /// <param name="s"></param>
        /// <returns>number of bytes written</returns>
        public int Write(short s) // Short
        {
            // BinaryWriter writes little endian, so the bytes are swapped first to give the big
            // endian order Java expects.
            m_out.Write(IPAddress.HostToNetworkOrder(s));
            return 2;
        }

        /// <summary>
        /// Writes an int value to the underlying stream. Com/mon integer value.
        /// </summary>
        /// <param name="i"></param>
        /// <returns>number of bytes written</returns>
        public int Write(int i)
        {
            m_out.Write(IPAddress.HostToNetworkOrder(i));
            return 4;
        }

        /// <summary>
        /// Writes a Java Date to the underlying stream. 
        /// </summary>
        /// <param name="d"></param>
        /// <returns>number of bytes written</returns>
        public int Write(DateTime d)
        {
            // The result is truncated to whole milliseconds; dates before 1970 become negative
            // values.
            long milliseconds = (long)(d.Subtract(JAVA_EPOCH).TotalMilliseconds);
            return Write(milliseconds);
        }

        /// <summary>
        /// Writes a color to stream in the java way.
        /// </summary>
        /// <param name="c"></param>
        /// <returns>number of bytes written</returns>
        public int Write(Color c)
        {
            var argb = RvColorHelper.ColorToIntARGB(c);
            return Write(argb);
        }
        /// <summary>
        /// Writes a Java Long to the underlying stream. Java: [Signed 64-bit integer (two's complement)]
        /// </summary>
        /// <param name="l"></param>
        /// <returns>number of bytes written</returns>
        public int Write(long l)
        {
            m_out.Write(IPAddress.HostToNetworkOrder(l));
            return 8;
        }
        /// <summary>
        /// Writes a Java float to the underlying stream.
        /// </summary>
        /// <param name="f"></param>
        /// <returns>number of bytes written</returns>
        public int Write(float f) // float
        {
            // Takes the float's bits in machine order, then writes them big endian through
            // Write(int).
            int val = BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
            return Write(val);
        }

        /// <summary>
        /// Writes a double to the underlying stream.
        /// </summary>
        /// <param name="d"></param>
        /// <returns>number of bytes written</returns>
        public int Write(double d)
        {
            return Write(BitConverter.DoubleToInt64Bits(d));
        }

        /// <summary>
        /// Writes a string to the underlying stream using UTF-8 encoding in a machine-independent manner.
        /// </summary>
        /// <param name="s"></param>
        /// <returns>number of bytes written</returns>
        public int Write(string s)
        {
            if (s == null)
                return Write("");
            // On a seekable stream the length is written later in place; otherwise the string goes
            // to a memory buffer first so its length is known before any byte is sent.
            if (m_out.BaseStream.CanSeek)
                return WriteStringBySeek(s, m_out);

            //HACK: Its really slow to copy at least 2x morebytes
            var memory = new MemoryStream(s.Length * 2);
            WriteStringBySeek(s, new BinaryWriter(memory));
            var arr = memory.ToArray();
            return Write(arr);
        }

        private static int WriteStringBySeek(string str, BinaryWriter stream)
        {
            int length = 0;
            // Remembers where the length prefix goes so it can be filled in after the characters
            // are encoded.
            long poisitionOfLength = stream.BaseStream.Position;
            stream.Write((short)0);
            foreach (char c in str)
            {
                length += WriteUTFModChar(c, stream);

            }
            // The seek offset is cast to int, so this needs the prefix to sit at a position below
            // 2 GB.
            stream.Seek((int)poisitionOfLength, SeekOrigin.Begin);
            // A byte length over 32767 does not fit in a short; the reader treats the prefix as
            // unsigned.
            stream.Write(IPAddress.HostToNetworkOrder((short)length));
            // Moves back to the end of the string so later writes follow it and do not overwrite
            // it.
            stream.Seek((int)poisitionOfLength + length + 2, SeekOrigin.Begin);
            return length + 2;
        }


        private static ushort WriteUTFModChar(char c, BinaryWriter stream)
        {
            byte firstByte;
            byte secondByte;
            // Zero is excluded so that U+0000 takes the two byte form 0xC0 0x80, as in Java's
            // modified UTF-8, and never shows up as a plain zero byte.
            if (c > 0x000000 && c < 0x000080) // U+0001..U+007F
            {
                firstByte = (byte)(c & 0x7F);
                stream.Write(firstByte);
                return 1;

                // U+0001..U+007F encoded in 1 byte
            }
            else if (c < 0x800)
            {

                firstByte = (byte)(0xC0 | (c >> 0x6) & 0x1F);
                secondByte = (byte)(0x80 | (c & 0x3F));

                stream.Write(firstByte);
                stream.Write(secondByte);
                return 2;

                // c < 0x800 encoded in 2 bytes

                // U+0000 encoded in 2 bytes
            }
            else
            {
                // Every char from U+0800 up, surrogate halves included, takes three bytes, so one
                // emoji takes six.
                int mixed = c;
                firstByte = ((byte)(0xE0 | (mixed >> 0xC) & 0x0F));
                secondByte = (byte)(0x80 | (mixed >> 0x6) & 0x3F);
                byte thirdByte = (byte)(0x80 | (mixed & 0x3F));

                stream.Write(firstByte);
                stream.Write(secondByte);
                stream.Write(thirdByte);

                // U+0800..uffff encoded in 3 bytes
                return 3;
            }
        }
        public void Dispose()
        {
            m_out.Dispose();
        }

        /// <summary>
        /// The ref argument and bskip are ignored when writing; the value is written just as it is.
        /// </summary>
        public int ReadOrWrite(ref byte data, bool bskip)
        {
            return Write(data);
        }

        public int ReadOrWrite(ref int data, bool bskip)
        {
            return Write(data);
        }

        public int ReadOrWrite(ref float data, bool bskip)
        {
            return Write(data);
        }

        public int ReadOrWrite(ref Vector3 data, bool bskip)
        {
            return Write(data);
        }
        public int ReadOrWrite(ref string data, bool bskip)
        {
            return Write(data);
        }

        public int ReadOrWrite(ref Quaternion data, bool bskip)
        {
            return ReadOrWrite(ref data.X, bskip) +
                   ReadOrWrite(ref data.Y, bskip) +
                   ReadOrWrite(ref data.Z, bskip) +
                   ReadOrWrite(ref data.W, bskip);
        }

        public int ReadOrWrite(ref Color data, bool bskip)
        {
            return ReadOrWrite(ref data.r, bskip) +
                   ReadOrWrite(ref data.g, bskip) +
                   ReadOrWrite(ref data.b, bskip) +
                   ReadOrWrite(ref data.a, bskip);
        }
    }
}
