// Stand-in for System.Drawing.Imaging.ImageLockMode.
namespace System.Drawing.Imaging
{
    /// <summary>
    /// Bitmap's LockBits in this stub ignores the mode and never writes pixels back on UnlockBits,
    /// unlike System.Drawing.
    /// </summary>
    [Flags]
    public enum ImageLockMode
    {
        ReadOnly = 1,
        WriteOnly = 2,
        ReadWrite = 3,
        UserInputBuffer = 4
    }
}
