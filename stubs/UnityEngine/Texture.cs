// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture holding real pixels; Texture2D.EncodeToPNG writes a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        protected int mWidth;
        protected int mHeight;

        public Texture()
        {
        }

        public int width
        {
            get { return mWidth; }
        }

        public int height
        {
            get { return mHeight; }
        }

        // Pixels are stored row by row from the bottom row up, as Unity addresses them.
        internal static Color32[] NewPixels(int width, int height, Color32 fill)
        {
            Color32[] pixels = new Color32[Math.Max(0, width) * Math.Max(0, height)];
            for (int i = 0; i < pixels.Length; ++i)
            {
                pixels[i] = fill;
            }
            return pixels;
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture sActive;
        private Color32[] mPixels;

        public RenderTexture()
        {
            mPixels = new Color32[0];
        }

        public RenderTexture(int width, int height, int depth)
        {
            // The depth argument is ignored and no depth buffer is kept; Unity allocates one of
            // that many bits, with 0 meaning none.
            mWidth = width;
            mHeight = height;
            mPixels = NewPixels(width, height, new Color32(0, 0, 0, 0));
        }

        public static RenderTexture active
        {
            get { return sActive; }
            set { sActive = value; }
        }

        internal Color32[] Pixels
        {
            get { return mPixels; }
        }

        // What a camera's render leaves here: nothing is drawn, so the whole target is the clear colour.
        internal void Fill(Color32 color)
        {
            for (int i = 0; i < mPixels.Length; ++i)
            {
                mPixels[i] = color;
            }
        }
    }

    public class Texture2D : Texture
    {
        private TextureFormat mFormat = TextureFormat.RGBA32;
        private Color32[] mPixels;

        public Texture2D()
        {
            mWidth = 2;
            mHeight = 2;
            mPixels = NewPixels(mWidth, mHeight, new Color32(255, 255, 255, 255));
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            // The mipmap flag is ignored and one level of pixels is kept; in Unity true allocates
            // a full mip chain.
            mWidth = width;
            mHeight = height;
            mFormat = format;
            mPixels = NewPixels(width, height, new Color32(205, 205, 205, 205));
        }

        // Copies a block of the active render target (the screen, which shows black, when none is active) to (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture target = RenderTexture.active;
            int sourceX = (int)source.x;
            int sourceY = (int)source.y;
            int blockWidth = (int)source.width;
            int blockHeight = (int)source.height;
            for (int y = 0; y < blockHeight; ++y)
            {
                for (int x = 0; x < blockWidth; ++x)
                {
                    int sx = sourceX + x;
                    int sy = sourceY + y;
                    Color32 pixel = new Color32(0, 0, 0, 255);
                    if (target != null)
                    {
                        if (sx < 0 || sy < 0 || sx >= target.width || sy >= target.height)
                        {
                            continue;
                        }
                        pixel = target.Pixels[sy * target.width + sx];
                    }
                    int dx = destX + x;
                    int dy = destY + y;
                    if (dx >= 0 && dy >= 0 && dx < mWidth && dy < mHeight)
                    {
                        mPixels[dy * mWidth + dx] = pixel;
                    }
                }
            }
        }

        public byte[] EncodeToPNG()
        {
            bool hasAlpha = mFormat != TextureFormat.RGB24;
            int channels = hasAlpha ? 4 : 3;
            byte[] raw = new byte[(mWidth * channels + 1) * mHeight];
            int o = 0;
            // PNG rows run top to bottom; the texture's rows run bottom to top.
            for (int y = mHeight - 1; y >= 0; --y)
            {
                raw[o++] = 0;
                for (int x = 0; x < mWidth; ++x)
                {
                    Color32 c = mPixels[y * mWidth + x];
                    raw[o++] = c.r;
                    raw[o++] = c.g;
                    raw[o++] = c.b;
                    if (hasAlpha)
                    {
                        raw[o++] = c.a;
                    }
                }
            }
            byte[] compressed;
            using (MemoryStream zipped = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(zipped, CompressionLevel.Optimal, true))
                {
                    z.Write(raw, 0, raw.Length);
                }
                compressed = zipped.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
                byte[] header = new byte[13];
                WriteBigEndian(header, 0, (uint)mWidth);
                WriteBigEndian(header, 4, (uint)mHeight);
                header[8] = 8;
                header[9] = (byte)(hasAlpha ? 6 : 2);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteBigEndian(length, 0, (uint)data.Length);
            stream.Write(length, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            crc = Crc(crc, typeBytes);
            crc = Crc(crc, data);
            byte[] crcBytes = new byte[4];
            WriteBigEndian(crcBytes, 0, crc ^ 0xFFFFFFFFu);
            stream.Write(crcBytes, 0, 4);
        }

        private static uint Crc(uint crc, byte[] data)
        {
            for (int i = 0; i < data.Length; ++i)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; ++bit)
                {
                    crc = ((crc & 1u) != 0) ? ((crc >> 1) ^ 0xEDB88320u) : (crc >> 1);
                }
            }
            return crc;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
