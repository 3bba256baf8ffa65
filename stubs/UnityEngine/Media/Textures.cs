// Stand-in for the Unity engine: textures (Texture, Texture2D, TextureFormat, TextureWrapMode) keeping size and encoded image bytes.
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        internal TextureFormat textureFormat;
        internal bool mipmaps;
        internal byte[] encoded;

        public Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            w = width; h = height; textureFormat = format; mipmaps = mipmap;
        }

        // Keeps the PNG/JPEG bytes and takes the image size from their header when it can be read.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            encoded = (byte[])data.Clone();
            // Any non-empty bytes give true here, even when no PNG or JPEG size can be read and
            // the size stays as it was, and no pixels are decoded; Unity returns false when the
            // data cannot be decoded.
            if (ImageSize(data, out int iw, out int ih)) { w = iw; h = ih; }
            return true;
        }

        // Uploads pixel changes to the GPU in Unity; nothing is drawn here.
        public void Apply() { }

        static int Be16(byte[] d, int i) => (d[i] << 8) | d[i + 1];
        static int Be32(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G'
                && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
            {
                width = Be32(d, 16); height = Be32(d, 20);
                return width > 0 && height > 0;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 3 < d.Length)
                {
                    if (d[i] != 0xFF) return false;
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int len = Be16(d, i + 2);
                    bool frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (frame && i + 8 < d.Length)
                    {
                        height = Be16(d, i + 5); width = Be16(d, i + 7);
                        return width > 0 && height > 0;
                    }
                    if (marker == 0xD9 || marker == 0xDA || len < 2) return false;
                    i += 2 + len;
                }
            }
            return false;
        }
    }
}
