/*
 * Defines a four-byte ASCII tag that can be built from a four-character string, written into a
 * byte buffer at an offset and read back from one. The MessageType component holds no members.
 */
using System;
using System.Text;   
using UnityEngine;

namespace Script.Network.RefactoNetwork
{
    public class MessageType : MonoBehaviour
    {

    }

    public class Tag
    {
        public static readonly int SIZE_OF = 4;
        public readonly byte a;
        public readonly byte b;
        public readonly byte c;
        public readonly byte d;
        public readonly string str;

        public Tag(string from)
        {
            var ascii_bytes = Encoding.ASCII.GetBytes(from);
            // A string passes only when it encodes to exactly four bytes: "ABCD" gives four bytes,
            // while a three- or five-character string throws.
            if (ascii_bytes.Length != SIZE_OF)
                throw new ArgumentException(from + " is NOT 4 chars in Ascii !");

            a = ascii_bytes[0];
            b = ascii_bytes[1];
            c = ascii_bytes[2];
            d = ascii_bytes[3];
            str = from;
        }

        /// <summary>
        /// The buffer needs at least offset + 4 bytes. The returned count lets the caller move its
        /// own write position forward.
        /// </summary>
        public int Write(byte[] data, int offset)
        {
            data[offset] = a;
            data[offset + 1] = b;
            data[offset + 2] = c;
            data[offset + 3] = d;
            return SIZE_OF;
        }

        public static Tag Read(byte[] data, int offset, out int end_offset)
        {
            // Decodes four bytes and reports offset + 4 as the end, so reads can be chained; for
            // example, offset 10 gives end_offset 14.
            string r = Encoding.ASCII.GetString(data, offset, SIZE_OF);
            end_offset = offset + SIZE_OF;
            return new Tag(r);
        }
    }
}
