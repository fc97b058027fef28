// Stand-in for UnityEngine.Texture2D (the Unity engine is not here): a texture whose pixels are kept
// in memory. Raw data is kept as given; PNG/JPG encoding and decoding are not done here (LoadImage
// keeps the bytes and says whether there were any), nothing is uploaded to a GPU.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] m_pixels;
        private byte[] m_rawData;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_pixels = new Color[Math.Max(0, width * height)];
        }
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height) { }

        private static Texture2D s_white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (!s_white) { s_white = new Texture2D(4, 4) { name = "UnityWhite" }; s_white.SetPixels(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(Color.white, 16))); }
                return s_white;
            }
        }

        public TextureFormat format { get; }
        public int requestedMipmapLevel { get; set; }

        public Color GetPixel(int x, int y)
        {
            if (m_pixels.Length == 0) return Color.clear;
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

        public void LoadRawTextureData(byte[] data) => m_rawData = data == null ? null : (byte[])data.Clone();

        /// <summary>Keeps the image file's bytes; the image is not decoded here.</summary>
        internal bool LoadEncoded(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            m_rawData = (byte[])data.Clone();
            return true;
        }

        public bool LoadImage(byte[] data) => LoadEncoded(data);

        /// <summary>The bytes last loaded, or none: no encoder is here.</summary>
        public byte[] EncodeToPNG() => m_rawData == null ? new byte[0] : (byte[])m_rawData.Clone();
        public byte[] EncodeToJPG() => EncodeToPNG();

        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }
}
