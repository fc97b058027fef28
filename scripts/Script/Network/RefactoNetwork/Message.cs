/*
 * Static helpers write values into a preallocated byte array at a given offset and read them back,
 * forming the binary layout of network messages. Each Write returns the bytes written, which
 * callers add to their offset. Each Read returns the value and outputs the offset after it, so
 * reads must follow the same order as the writes. Numbers go through BitConverter and so follow
 * the machine's byte order. Strings and byte arrays carry a length prefix, and colors, vectors,
 * quaternions, item states and saved states are built from these primitives.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.Text;
using Script._3DModelDisplay.VsImportItem;
using Script.IHM;
using Script.Serialization;
using Sirenix.Utilities;
using UnityEngine;
using Object = System.Object;

namespace Script.Network.RefactoNetwork
{
    public abstract class Message
    {
        /// <summary>
        /// The read methods do no bounds check of their own. BitConverter throws when fewer bytes
        /// than the value's size remain after offset.
        /// </summary>
        public static short ReadShort(byte[] data, int offset, out int out_offset)
        {
            out_offset = offset + sizeof(short);
            return BitConverter.ToInt16(data, offset);
        }

        public static int WriteShort(short value, byte[] data, int offset)
        {
            int size = sizeof(short);
            // Bounds are checked before copying, so a failed write leaves data untouched. For
            // example, offset 9 in a 10-byte array gives 9 + 2 = 11 > 10, so it throws.
            if (offset+size > data.Length)
                throw new ArgumentOutOfRangeException("can't write short, end of byteArray reached");
            Array.Copy(BitConverter.GetBytes(value), 0, data, offset, size);
            return size;
        }

        public static int ReadInt(byte[] data, int offset, out int out_offset)
        {
            out_offset = offset + sizeof(int);
            return BitConverter.ToInt32(data, offset);
        }

        public static int WriteInt(int value, byte[] data, int offset)
        {
            int size = sizeof(int);
            if (offset + size > data.Length)
                throw new ArgumentOutOfRangeException("can't write int, end of byteArray reached");
            Array.Copy(BitConverter.GetBytes(value), 0, data, offset, size);
            return size;
        }

        public static long ReadLong(byte[] data, int offset, out int out_offset)
        {
            out_offset = offset + sizeof(long);
            return BitConverter.ToInt64(data, offset);
        }

        public static int WriteLong(long value, byte[] data, int offset)
        {
            int size = sizeof(long);
            if (offset + size > data.Length)
                throw new ArgumentOutOfRangeException("can't write long, end of byteArray reached");
            Array.Copy(BitConverter.GetBytes(value), 0, data, offset, size);
            return size;
        }

        public static float ReadFloat(byte[] data, int offset, out int out_offset)
        {
            out_offset = offset + sizeof(float);
            return BitConverter.ToSingle(data, offset);
        }

        public static int WriteFloat(float value, byte[] data, int offset)
        {
            int size = sizeof(float);
            if (offset + size > data.Length)
                throw new ArgumentOutOfRangeException("can't write float, end of byteArray reached");
            Array.Copy(BitConverter.GetBytes(value), 0, data, offset, size);
            return size;
        }

        /// <summary>
        /// Reads four floats (r, g, b, a), 16 bytes in all. The offset parameter serves as the
        /// running cursor.
        /// </summary>
        public static Color ReadColor(byte[] data, int offset, out int out_offset)
        {
            float r = ReadFloat(data, offset, out offset);
            float g = ReadFloat(data, offset, out offset);
            float b = ReadFloat(data, offset, out offset);
            float a = ReadFloat(data, offset, out offset);
            out_offset = offset;
            return new Color(r, g, b, a);
        }

        /// <summary>
        /// Returns 16, one float per channel in r, g, b, a order.
        /// </summary>
        public static int WriteColor(Color value, byte[] data, int offset)
        {
            int originOffset = offset;
            offset += WriteFloat(value.r, data, offset);
            offset += WriteFloat(value.g, data, offset);
            offset += WriteFloat(value.b, data, offset);
            offset += WriteFloat(value.a, data, offset);
            return offset - originOffset;
        }

        public static string ReadString(byte[] data, int offset, out int out_offset)
        {
            // The layout is a short byte count followed by UTF-8 bytes. A negative count, or one
            // larger than the remaining bytes, throws before any decoding.
            short strSize = ReadShort(data, offset, out offset);
            if (strSize < 0 || strSize > data.Length - offset)
                throw new ArgumentOutOfRangeException("can't read string, size " + strSize + " doesn't fit in the remaining " + (data.Length - offset) + " bytes");
            out_offset = offset + strSize;
            return Encoding.UTF8.GetString(data, offset, strSize);
        }

        public static int WriteString(string value, byte[] data, int offset)
        {
            // Null is written as an empty string, so it reads back as "" and not null.
            if (value == null)
                value = "";
            byte[] temp = Encoding.UTF8.GetBytes(value);
            // The UTF-8 byte count is stored, not the character count. For example, "héllo" is 6
            // bytes, so 8 bytes are written in all.
            short strSize = (short) temp.Length;
            offset += WriteShort(strSize, data, offset);
            // This check runs after the two prefix bytes are written, so a throw here leaves them
            // in data.
            if (offset+strSize > data.Length)
                throw new ArgumentOutOfRangeException("can't write string, end of byteArray reached. Offset was "+offset+"; strSize was "+strSize+"; and dataLength was "+data.Length);
            
            Array.Copy(temp, 0, data, offset, strSize);
            return strSize+sizeof(short);
        }

        /// <summary>
        /// Reads x, y, z as three floats, 12 bytes.
        /// </summary>
        public static Vector3 ReadVector3(byte[] data, int offset, out int out_offset)
        {
            float x = ReadFloat(data, offset, out offset);
            float y = ReadFloat(data, offset, out offset);
            float z = ReadFloat(data, offset, out offset);
            out_offset = offset;
            return new Vector3(x, y, z);
        }

        public static int WriteVector3(Vector3 value, byte[] data, int offset)
        {
            int originOffset = offset;
            offset += WriteFloat(value.x, data, offset);
            offset += WriteFloat(value.y, data, offset);
            offset += WriteFloat(value.z, data, offset);
            return offset - originOffset;
        }

        /// <summary>
        /// Reads x, y, z, w as four floats, 16 bytes. This is the same order WriteQuaternion uses.
        /// </summary>
        public static Quaternion ReadQuaternion(byte[] data, int offset, out int out_offset)
        {
            float x = ReadFloat(data, offset, out offset);
            float y = ReadFloat(data, offset, out offset);
            float z = ReadFloat(data, offset, out offset);
            float w = ReadFloat(data, offset, out offset);
            out_offset = offset;
            return new Quaternion(x, y, z, w);
        }

        public static int WriteQuaternion(Quaternion value, byte[] data, int offset)
        {
            int originOffset = offset;
            offset += WriteFloat(value.x, data, offset);
            offset += WriteFloat(value.y, data, offset);
            offset += WriteFloat(value.z, data, offset);
            offset += WriteFloat(value.w, data, offset);
            return offset - originOffset;
        }

        public static VsImportItem.VsItemState ReadVsItemState(byte[] data, int offset, out int out_offset)
        {
            // The leading short written from GetSize() is read and discarded. The fields that
            // follow must match the order in WriteVsItemState.
            ReadShort(data, offset, out offset);
            VsImportItem.VsItemState vsItemState = new VsImportItem.VsItemState(true);

            vsItemState.Reference = ReadString(data, offset, out offset);
            vsItemState.Visibility = ReadByte(data, offset, out offset);
            vsItemState.DeltaPosition = ReadVector3(data, offset, out offset);
            vsItemState.DeltaRotation = ReadQuaternion(data, offset, out offset);
            vsItemState.DeltaScale = ReadVector3(data, offset, out offset);
            vsItemState.LossyScale = ReadVector3(data, offset, out offset);
            vsItemState.GlobalPosition = ReadVector3(data, offset, out offset);
            vsItemState.GlobalRotation = ReadQuaternion(data, offset, out offset);
            vsItemState.Color = ReadColor(data, offset, out offset);

            out_offset = offset;
            return vsItemState;
        }

        public static int WriteVsItemState(VsImportItem.VsItemState value, byte[] data, int offset)
        {
            int originOffset = offset;
            // The prefix is whatever GetSize() reports, not the bytes written below. The bytes
            // written total 99 plus the string's UTF-8 length: a 2-byte prefix, the string with
            // its own 2-byte count, 1 visibility byte, four vectors of 12, two quaternions of 16
            // and a 16-byte color. A reference "abc" gives 104.
            offset += WriteShort(value.GetSize(), data, offset);


            offset += WriteString(value.Reference, data, offset);
            offset += WriteByte(value.Visibility, data, offset);
            offset += WriteVector3(value.DeltaPosition, data, offset);
            offset += WriteQuaternion(value.DeltaRotation, data, offset);
            offset += WriteVector3(value.DeltaScale, data, offset);
            offset += WriteVector3(value.LossyScale, data, offset);
            offset += WriteVector3(value.GlobalPosition, data, offset);
            offset += WriteQuaternion(value.GlobalRotation, data, offset);
            offset += WriteColor(value.Color, data, offset);

            return offset - originOffset;
        }

        public static VsImportItem.SavedState ReadSavedState(byte[] data, int offset, out int out_offset)
        {
            VsImportItem.SavedState savedState = default;
            // The leading int written from GetLength() is skipped. Name, linked id, a short state
            // count and then each item state follow.
            ReadInt(data, offset, out offset);

            savedState.Name = ReadString(data, offset, out offset);
            savedState.LinkedElementId = ReadInt(data, offset, out offset);
            short nbStates = ReadShort(data, offset, out offset);
            // A negative count throws. A zero count yields an empty list, so States that were null
            // when written come back as an empty list.
            if (nbStates < 0)
                throw new ArgumentOutOfRangeException("can't read saved state, invalid state count " + nbStates);


            var vsItemStates = new List<(int, VsImportItem.VsItemState)>(nbStates);
            for (int i = 0; i < nbStates; i++)
            {
                var vsItem = ReadVsItemState(data, offset, out offset);
                // The inner id is not in the data; it is recomputed from each state's reference.
                vsItemStates.Add((VsImportItem.GetInnerIdFromReference(vsItem.Reference), vsItem));
            }
            

            savedState.States = vsItemStates;
            out_offset = offset;
            return savedState;
        }

        public static int WriteSavedState(VsImportItem.SavedState value, byte[] data, int offset)
        {
            int originOffset = offset;
            
            // The prefix comes from GetLength(), which the reader ignores.
            offset += WriteInt(value.GetLength(), data, offset);

            offset += WriteString(value.Name, data, offset);
            offset += WriteInt(value.LinkedElementId, data, offset);

            offset += WriteShort(value.States.IsNullOrEmpty() ? (short)0 : (short)value.States.Count, data, offset);
            // Null and empty lists both end after the zero count, so a null list is never
            // enumerated.
            if (value.States.IsNullOrEmpty())
            {
                return offset-originOffset;
            }


            foreach (var vsItemState in value.States)
            {
                // Only Item2 is written. The reader rebuilds Item1 from the reference.
                offset += WriteVsItemState(vsItemState.Item2, data, offset);
            }

            return offset - originOffset;
        }

        /// <summary>
        /// Gives the size WriteString produces: UTF-8 byte count plus the 2-byte prefix. Unlike
        /// WriteString, it does not turn null into an empty string.
        /// </summary>
        public static int GetLengthOfSerializedStringInUTF8(string value)
        {
            return Encoding.UTF8.GetByteCount(value) + sizeof(short);
        }

        public static byte ReadByte(byte[] data, int offset, out int out_offset)
        {
            out_offset = offset + sizeof(byte);
            // Relies on array indexing for bounds, so an overrun raises IndexOutOfRangeException,
            // not ArgumentOutOfRangeException.
            return data[offset];
        }

        public static int WriteByte(byte value, byte[] data, int offset)
        {
            data[offset] = value;
            return sizeof(byte);
        }

        public static byte[] ReadByteArray(byte[] data, int offset, out int out_offset)
        {
            // An int length prefix followed by raw bytes. A negative length, or one beyond the
            // remaining bytes, throws before allocating.
            int arraySize = ReadInt(data, offset, out offset);
            if (arraySize < 0 || arraySize > data.Length - offset)
                throw new ArgumentOutOfRangeException("can't read byte array, size " + arraySize + " doesn't fit in the remaining " + (data.Length - offset) + " bytes");
            byte[] out_array = new byte[arraySize];
            Array.Copy(data, offset, out_array, 0, arraySize);
            out_offset = offset + arraySize;
            return out_array;
        }
        
        /// <summary>
        /// Copy the array into the destination, wich must have enough space.
        /// Then write the array length at the beginning
        /// </summary>
        /// <param name="value">source array</param>
        /// <param name="data">destination</param>
        /// <param name="offset">where to copy in the specified array</param>
        /// <returns>number of bytes written in destination</returns>
        public static int WriteByteArray(byte[] value, byte[] data, int offset)
        {
            // Unlike the other writers, lack of space logs and returns 0 without writing, so a
            // caller that adds the result leaves its offset unchanged. For example, 10 bytes at
            // offset 90 in a 100-byte array needs 10 + 90 + 4 = 104 > 100, so the result is 0.
            if (value.Length + offset + sizeof(int) > data.Length)
            {
                Debug.LogError($"[Message][Write] Can't copy array to destination because not enough space in destination. We want to write {value.Length} bytes but have only {data.Length - offset} bytes left");
                return 0;
            }

            offset += WriteInt(value.Length, data, offset);
            value.CopyTo(data, offset);
            return value.Length + sizeof(int);
        }
    }
}
