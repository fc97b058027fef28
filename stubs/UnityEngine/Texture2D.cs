// Stand-in for UnityEngine.Texture2D (the Unity engine is not here): a texture whose pixels are kept
// in memory (row 0 at the bottom, as in the engine); nothing is uploaded to a GPU. PNG and JPG files
// are decoded and encoded by SkiaSharp; raw data of the 8-bit formats fills the pixels.
using System;
using System.Linq;
using SkiaSharp;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The mipChain and linear arguments are ignored in this stub, while Unity uses them to
        /// build mip levels and pick the colour space.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_pixels = new Color[Math.Max(0, width * height)];
        }
        /// <summary>
        /// The graphics format and flags are ignored here: the texture is always RGBA32, while
        /// Unity creates it in the format given.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height) { }

        private static Texture2D s_white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (!s_white) { s_white = new Texture2D(4, 4) { name = "UnityWhite" }; s_white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); }
                return s_white;
            }
        }

        public TextureFormat format { get; private set; }
        public int requestedMipmapLevel { get; set; }

        public Color GetPixel(int x, int y)
        {
            if (m_pixels.Length == 0) return Color.clear;
            // Out-of-range coordinates are always clamped in this stub, whatever wrapMode says;
            // Unity clamps or repeats them according to the wrap mode.
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_pixels[y * width + x] = color;
        }

        public Color[] GetPixels() => (Color[])m_pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_pixels, colors.Length);
        }

        /// <summary>Copies a rectangle of the active render target; nothing is rendered, so it reads black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        /// <summary>Fills the pixels from raw bytes of an 8-bit-a-channel format; compressed formats
        /// (ETC…) are not decoded here and leave the pixels as they are.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            int channels = format == TextureFormat.R8 ? 1 : format == TextureFormat.RGB24 ? 3 : format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 ? 4 : 0;
            if (channels == 0) return;
            if (data == null || data.Length < m_pixels.Length * channels)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_pixels.Length; i++)
            {
                int o = i * channels;
                switch (format)
                {
                    case TextureFormat.R8: m_pixels[i] = new Color32(data[o], 0, 0, 255); break;
                    case TextureFormat.RGB24: m_pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    case TextureFormat.RGBA32: m_pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    default: m_pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                }
            }
        }

        /// <summary>Decodes a PNG or JPG file: the texture takes the image's size and pixels. Bytes that
        /// are no image give false.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            using (var codec = SKCodec.Create(new System.IO.MemoryStream(data)))
            using (var bitmap = codec == null ? null : SKBitmap.Decode(codec))
            {
                if (bitmap == null) return false;
                width = bitmap.Width;
                height = bitmap.Height;
                format = TextureFormat.RGBA32;
                m_pixels = new Color[width * height];
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        SKColor c = bitmap.GetPixel(x, height - 1 - y);
                        m_pixels[y * width + x] = new Color32(c.Red, c.Green, c.Blue, c.Alpha);
                    }
            }
            return true;
        }

        public byte[] EncodeToPNG() => Encode(SKEncodedImageFormat.Png, 100);
        public byte[] EncodeToJPG(int quality = 75) => Encode(SKEncodedImageFormat.Jpeg, quality);

        private byte[] Encode(SKEncodedImageFormat encoding, int quality)
        {
            using (var bitmap = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = m_pixels[y * width + x];
                        bitmap.SetPixel(x, height - 1 - y, new SKColor(c.r, c.g, c.b, c.a));
                    }
                using (var image = SKImage.FromBitmap(bitmap))
                using (var encoded = image.Encode(encoding, quality))
                    return encoded.ToArray();
            }
        }

        /// <summary>
        /// Apply does nothing here and makeNoLongerReadable is ignored, so pixels stay readable,
        /// while Unity uploads the pixels to the GPU and may free the CPU copy.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }
}
