using System.Numerics;

namespace BinarySerializer
{
    /// <summary>
    /// One method for both directions: a reader fills the ref argument (unless bskip is set), a
    /// writer writes it. Both return the number of bytes read or written, so one ReadOrWrite
    /// method of a data class gives the file format for reading and writing at once.
    /// </summary>
    public interface BinarySerializer
    {
        #region Serialization
        int ReadOrWrite(ref byte data, bool bskip);
        int ReadOrWrite(ref int data, bool bskip);
        int ReadOrWrite(ref float data, bool bskip);
        /// <summary>
        /// Three floats in X, Z, Y order, 12 bytes.
        /// </summary>
        int ReadOrWrite(ref Vector3 data, bool bskip);
        int ReadOrWrite(ref string data, bool bskip);
        /// <summary>
        /// Four floats in X, Y, Z, W order, 16 bytes.
        /// </summary>
        int ReadOrWrite(ref Quaternion data, bool bskip);
        /// <summary>
        /// Four floats in r, g, b, a order, 16 bytes.
        /// </summary>
        int ReadOrWrite(ref Color data, bool bskip);
        #endregion
    }
}
