// Stand-in for System.Drawing.Bitmap: an image whose pixels can be copied out (LockBits), kept
// by the SkiaSharp package.
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace System.Drawing
{
    public class Bitmap : Image
    {
        public Bitmap(Image original) : base(original.Pixels.Copy())
        {
        }

        /// <summary>A copy of the image scaled to width x height.</summary>
        public Bitmap(Image original, int width, int height)
            : base(original.Pixels.Resize(new SKImageInfo(width, height), new SKSamplingOptions(SKFilterMode.Linear)))
        {
        }

        public Bitmap(Stream stream) : base(FromStream(stream).Pixels)
        {
        }

        /// <summary>
        /// Copies the rectangle's pixels into data.Scan0 (the caller's buffer), data.Stride bytes a
        /// row, three bytes (R, G, B) a pixel for Format24bppRgb and four (R, G, B, A) for
        /// Format32bppArgb.
        /// </summary>
        public BitmapData LockBits(Rectangle rect, ImageLockMode flags, PixelFormat format, BitmapData data)
        {
            if (rect.X < 0 || rect.Y < 0 || rect.Right > Width || rect.Bottom > Height)
                throw new ArgumentException($"{rect} is outside the {Width}x{Height} image");
            int bytesPerPixel = format == PixelFormat.Format24bppRgb ? 3 : 4;
            byte[] row = new byte[rect.Width * bytesPerPixel];
            for (int y = 0; y < rect.Height; y++)
            {
                for (int x = 0; x < rect.Width; x++)
                {
                    SKColor pixel = Pixels.GetPixel(rect.X + x, rect.Y + y);
                    row[x * bytesPerPixel] = pixel.Red;
                    row[x * bytesPerPixel + 1] = pixel.Green;
                    row[x * bytesPerPixel + 2] = pixel.Blue;
                    if (bytesPerPixel == 4) row[x * bytesPerPixel + 3] = pixel.Alpha;
                }
                Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
            }
            return data;
        }

        /// <summary>Copies the rectangle's pixels into a buffer of its own (freed by UnlockBits).</summary>
        public BitmapData LockBits(Rectangle rect, ImageLockMode flags, PixelFormat format)
        {
            int bytesPerPixel = format == PixelFormat.Format24bppRgb ? 3 : 4;
            BitmapData data = new BitmapData { Width = rect.Width, Height = rect.Height, PixelFormat = format, Stride = rect.Width * bytesPerPixel };
            data.Scan0 = Marshal.AllocHGlobal(data.Stride * rect.Height);
            m_ownBuffer = data.Scan0;
            return LockBits(rect, flags, format, data);
        }

        private IntPtr m_ownBuffer;

        public void UnlockBits(BitmapData data)
        {
            if (data.Scan0 != m_ownBuffer || m_ownBuffer == IntPtr.Zero) return;
            Marshal.FreeHGlobal(m_ownBuffer);
            m_ownBuffer = IntPtr.Zero;
        }
    }
}
