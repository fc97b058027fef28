/*
 * Compares two byte arrays by content: two nulls are equal, and a single null is unequal.
 */
using System.Linq;

namespace Script.Util
{
    public class ByteUtil
    {
        public static bool AreByteArraysEqual(byte[] a, byte[] b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }

            return a.SequenceEqual(b);
        }
    }
}
