using System;
using System.IO;
using UnityEngine;
using ViSuSerializing;

/// <summary>
/// Small helpers shared by the survey readers: ranges, results, strings, arrays, bits and the
/// change from the survey's axes (right-handed, Z up) to the engine's (X negated, Y and Z swapped).
/// </summary>
public static class RvUtil
{
    public enum Result { SUCCESS, FAIL, SKIP }

    /// <summary>A range of ints [min, max].</summary>
    public class IntRange
    {
        public static readonly IntRange FULL = new IntRange(int.MinValue, int.MaxValue);

        private int m_min;
        private int m_max;

        public IntRange() { }
        public IntRange(int min, int max) => set(min, max);
        public IntRange(IntRange other) => Set(other);

        public int min() => m_min;
        public int max() => m_max;
        public void max(int value) => m_max = value;

        public bool contains(int value) => value >= m_min && value <= m_max;

        public bool overlaps(IntRange other) => m_min <= other.m_max && other.m_min <= m_max;

        public void set(int min, int max)
        {
            m_min = min;
            m_max = max;
        }

        public void Set(IntRange other) => set(other.m_min, other.m_max);
    }

    /// <summary>A range of longs, such as byte offsets [min, max) in a file.</summary>
    public class LongRange
    {
        private long m_min;
        private long m_max;

        public LongRange() { }
        public LongRange(long min, long max) => set(min, max);
        public LongRange(LongRange other) => set(other.m_min, other.m_max);

        public long min() => m_min;
        public long max() => m_max;
        public void min(long value) => m_min = value;
        public void max(long value) => m_max = value;
        public long size() => m_max - m_min;

        public void set(long min, long max)
        {
            m_min = min;
            m_max = max;
        }
    }

    public static bool IsEmpty(string text) => string.IsNullOrWhiteSpace(text);

    public static BinaryReaderFromJava WrapToJavaBinaryReader(this byte[] bytes) => new BinaryReaderFromJava(bytes);

    public static BinaryReaderFromJava WrapToJavaBinaryReader(this Stream stream) => new BinaryReaderFromJava(stream);

    public static T[] Concat<T>(T[] first, T[] second)
    {
        return concatAll(first, second);
    }

    public static T[] concatAll<T>(T[] first, params T[][] rest)
    {
        int length = first.Length;
        foreach (T[] array in rest) length += array.Length;
        T[] result = new T[length];
        first.CopyTo(result, 0);
        int offset = first.Length;
        foreach (T[] array in rest)
        {
            array.CopyTo(result, offset);
            offset += array.Length;
        }
        return result;
    }

    /// <summary>Bit i of the byte, bit 0 being the lowest.</summary>
    public static bool getBit(byte value, int i) => ((value >> i) & 1) != 0;

    /// <summary>The first length bytes, most significant first, as a long.</summary>
    public static long fromByteArrayToLong(ReadOnlySpan<byte> bytes, long length)
    {
        long result = 0;
        for (int i = 0; i < length; i++) result = (result << 8) | bytes[i];
        return result;
    }

    /// <summary>How many bytes an unsigned value needs: 1 up to 255, 2 up to 65535…</summary>
    public static int howManyBytesToFitInt(int value)
    {
        int bytes = 1;
        while (bytes < 4 && (uint)value >> (8 * bytes) != 0) bytes++;
        return bytes;
    }

    public static void getColorUnity(IRvSpatialIndexingRecord record, out Color color)
    {
        int argb = record.getColor();
        color = new Color(RvUtilImage.getChannel(argb, RvUtilImage.CHANNEL.RED) / 255f,
                          RvUtilImage.getChannel(argb, RvUtilImage.CHANNEL.GREEN) / 255f,
                          RvUtilImage.getChannel(argb, RvUtilImage.CHANNEL.BLUE) / 255f,
                          RvUtilImage.getChannel(argb, RvUtilImage.CHANNEL.ALPHA) / 255f);
    }

    /// <summary>Survey coordinates to engine ones, relative to the engine's origin.</summary>
    public static Vector3 realCoordinates2MotorCoordinates(Vector3 real, float originX, float originY, float originZ)
    {
        return new Vector3(real.x - originX, real.y - originY, real.z - originZ);
    }

    public static Vector3 motorCoordinates2RealCoordinates(Vector3 motor, float originX, float originY, float originZ)
    {
        return new Vector3(motor.x + originX, motor.y + originY, motor.z + originZ);
    }

    /// <summary>The survey point (x, y, z) is (-x, z, y) in the engine.</summary>
    public static Vector3 converterMysurveyToUnity(this Vector3 point) => new Vector3(-point.x, point.z, point.y);

    /// <summary>
    /// A survey transformation in the engine's axes: P·M·P, where P (its own inverse) negates X
    /// and swaps Y and Z.
    /// </summary>
    public static Matrix4x4 converterMysurveyToUnity(this Matrix4x4 matrix)
    {
        Matrix4x4 axes = Matrix4x4.identity;
        axes.m00 = -1;
        axes.m11 = 0;
        axes.m22 = 0;
        axes.m12 = 1;
        axes.m21 = 1;
        return axes * matrix * axes;
    }
}
