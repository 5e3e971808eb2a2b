// Stand-in for Unity's RenderTexture and Graphics: a pixel buffer, and real pixel copies (shaders ignored).
using System;

namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            Allocate(width, height);
        }
    }

    public static class Graphics
    {
        // The material's shader is not run: the pixels are copied, scaled to the nearest pixel if the sizes differ.
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            // A null dest does nothing here, while Unity then blits to the screen.
            if (source == null || dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width, sy = y * source.height / dest.height;
                    dest.pixels[y * dest.width + x] = source.pixels[sy * source.width + sx];
                }
        }

        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src.width != dst.width || src.height != dst.height)
                throw new ArgumentException("CopyTexture: source and destination sizes differ");
            Array.Copy(src.pixels, dst.pixels, src.pixels.Length);
        }

        /// <summary>
        /// The element and mip arguments are ignored; Unity copies between those array slices and
        /// mip levels.
        /// </summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
            Texture dst, int dstElement, int dstMip, int dstX, int dstY)
        {
            if (srcX < 0 || srcY < 0 || srcX + srcWidth > src.width || srcY + srcHeight > src.height
                || dstX < 0 || dstY < 0 || dstX + srcWidth > dst.width || dstY + srcHeight > dst.height)
                throw new ArgumentException("CopyTexture: region is out of bounds");
            for (int j = 0; j < srcHeight; j++)
                Array.Copy(src.pixels, (srcY + j) * src.width + srcX, dst.pixels, (dstY + j) * dst.width + dstX, srcWidth);
        }
    }
}
