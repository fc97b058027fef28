// Stand-in for System.Drawing.Imaging.PixelFormat: the layouts LockBits copies to.
namespace System.Drawing.Imaging
{
    public enum PixelFormat
    {
        Format24bppRgb,
        Format32bppArgb
    }
}
