// Stand-in for System.Drawing.Imaging.BitmapData: where LockBits copies pixels.
namespace System.Drawing.Imaging
{
    public sealed class BitmapData
    {
        public IntPtr Scan0 { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Stride { get; set; }
        public PixelFormat PixelFormat { get; set; }
    }
}
