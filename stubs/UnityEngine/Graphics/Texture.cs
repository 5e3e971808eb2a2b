// Stand-in for Unity's Texture, Texture2D and ImageConversion: real pixels, row 0 at the bottom.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        // Pixels row by row, the bottom row first.
        internal Color32[] pixels = new Color32[0];
        internal int w, h;

        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Allocate(int width, int height)
        {
            w = Math.Max(0, width);
            h = Math.Max(0, height);
            pixels = new Color32[w * h];
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public bool isReadable => true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            // The mipChain argument is ignored, so the texture holds a single level of pixels;
            // Unity allocates a mip chain when mipChain is true.
            Allocate(width, height);
        }

        // RGB24 keeps no alpha: it reads back as opaque.
        private Color32 Store(Color32 c)
        {
            if (format == TextureFormat.RGB24) c.a = 255;
            return c;
        }

        // Coordinates outside the texture repeat, as with Unity's default wrap mode.
        private int Index(int x, int y)
        {
            x %= w; if (x < 0) x += w;
            y %= h; if (y < 0) y += h;
            return y * w + x;
        }

        private void CheckBlock(int x, int y, int bw, int bh, int count)
        {
            if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
                throw new ArgumentException($"Texture rectangle is out of bounds ({x}, {y}, {bw}, {bh} in {w}x{h})");
            if (count >= 0 && count < bw * bh)
                throw new ArgumentException("Array size is too small for the texture block");
        }

        public Color GetPixel(int x, int y) => w > 0 && h > 0 ? pixels[Index(x, y)] : new Color32();

        public void SetPixel(int x, int y, Color color)
        {
            if (w > 0 && h > 0) pixels[Index(x, y)] = Store(color);
        }

        public Color[] GetPixels() => GetPixels(0, 0, w, h);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight, -1);
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    r[j * blockWidth + i] = pixels[(y + j) * w + x + i];
            return r;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight, colors.Length);
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    pixels[(y + j) * w + x + i] = Store(colors[j * blockWidth + i]);
        }

        /// <summary>
        /// The miplevel argument is ignored and the whole array is copied; Unity returns the pixels
        /// of the requested mip level.
        /// </summary>
        public Color32[] GetPixels32(int miplevel = 0) => (Color32[])pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            CheckBlock(0, 0, w, h, colors.Length);
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        /// <summary>
        /// Does nothing here, since GetPixel, GetPixels and the encoders read the pixel array
        /// directly; in Unity this call uploads changed pixels to the GPU.
        /// </summary>
        public void Apply() { }

        // Copies a block of RenderTexture.active into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var src = RenderTexture.active;
            if (src == null)
            {
                // Unity reads from the screen when no RenderTexture is active; here the texture is
                // left unchanged.
                Debug.Log("ReadPixels: no active RenderTexture, the screen is blank here");
                return;
            }
            int sx = (int)source.x, sy = (int)source.y;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = sx + i, y = sy + j, dx = destX + i, dy = destY + j;
                    if (x < 0 || y < 0 || x >= src.width || y >= src.height || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    pixels[dy * w + dx] = Store(src.pixels[y * src.width + x]);
                }
        }

        internal bool Decode(byte[] data)
        {
            if (data == null || data.Length < 4) return false;
            bool png = data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47;
            bool jpg = data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpg) return false;
            ImageResult img;
            try
            {
                img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (img == null || img.Data == null) return false;
            format = jpg ? TextureFormat.RGB24 : format == TextureFormat.ARGB32 ? TextureFormat.ARGB32 : TextureFormat.RGBA32;
            Allocate(img.Width, img.Height);
            var d = img.Data;
            for (int y = 0; y < h; y++)
            {
                int row = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int k = row + x * 4;
                    pixels[y * w + x] = Store(new Color32(d[k], d[k + 1], d[k + 2], d[k + 3]));
                }
            }
            return true;
        }

        internal byte[] Encode(bool jpg, int quality)
        {
            int n = jpg || format == TextureFormat.RGB24 ? 3 : 4;
            var d = new byte[w * h * n];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[(h - 1 - y) * w + x];
                    int k = (y * w + x) * n;
                    d[k] = c.r; d[k + 1] = c.g; d[k + 2] = c.b;
                    if (n == 4) d[k + 3] = c.a;
                }
            var comp = n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
            using (var ms = new MemoryStream())
            {
                var wr = new ImageWriter();
                if (jpg) wr.WriteJpg(d, w, h, comp, ms, quality);
                else wr.WritePng(d, w, h, comp, ms);
                return ms.ToArray();
            }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Decode(data);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.Encode(false, 0);
        public static byte[] EncodeToJPG(this Texture2D tex, int quality = 75) => tex.Encode(true, Mathf.Clamp(quality, 1, 100));
    }
}
