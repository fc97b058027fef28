// Stand-in for System.Drawing.Image (System.Drawing.Common does not run on Linux): a decoded
// picture, decoded with the SkiaSharp package.
using System;
using System.IO;
using SkiaSharp;

namespace System.Drawing
{
    public class Image : IDisposable
    {
        internal SKBitmap Pixels;

        internal Image(SKBitmap pixels)
        {
            Pixels = pixels;
        }

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public static Image FromStream(Stream stream)
        {
            SKBitmap pixels = SKBitmap.Decode(stream);
            if (pixels == null) throw new ArgumentException("The stream holds no image that can be decoded");
            return new Image(pixels);
        }

        public void Dispose()
        {
            Pixels?.Dispose();
            Pixels = null;
        }
    }
}
