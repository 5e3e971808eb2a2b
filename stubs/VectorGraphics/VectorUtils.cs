// Stand-in for Unity's Vector Graphics VectorUtils and SVGImage, written from what src/ calls: tessellation only
// gathers the solid-filled outlines; sprites are blank at the scene's size and RenderSpriteToTexture2D fills
// the outlines (no antialiasing, no strokes or gradients).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Unity.VectorGraphics
{
    public class Geometry
    {
        internal Vector2[][] Contours;
        internal Color Color;
    }

    public static class VectorUtils
    {
        public enum Alignment
        {
            Center
        }

        public struct TessellationOptions
        {
            public float StepDistance { get; set; }
            public float MaxCordDeviation { get; set; }
            public float MaxTanAngleDeviation { get; set; }
            public float SamplingStepSize { get; set; }
        }

        class Drawing
        {
            internal List<Geometry> geometry;
            internal Rect area;
            internal bool flipY;
        }

        static readonly ConditionalWeakTable<Sprite, Drawing> drawings = new ConditionalWeakTable<Sprite, Drawing>();

        /// <summary>
        /// The tessellation options are ignored here. Unity's TessellateScene uses them to turn
        /// fills and strokes, including gradient fills, into triangle vertices and indices.
        /// </summary>
        public static List<Geometry> TessellateScene(Scene scene, TessellationOptions tessellationOptions)
        {
            var geometry = new List<Geometry>();
            void Walk(SceneNode node)
            {
                foreach (Shape shape in node.Shapes ?? Enumerable.Empty<Shape>())
                    if (shape.Fill is SolidFill fill)
                    {
                        Color c = fill.Color;
                        c.a *= fill.Opacity;
                        geometry.Add(new Geometry { Contours = shape.Contours.ToArray(), Color = c });
                    }
                foreach (SceneNode child in node.Children ?? Enumerable.Empty<SceneNode>())
                    Walk(child);
            }
            if (scene?.Root != null)
                Walk(scene.Root);
            return geometry;
        }

        // A zero rect means the outlines' bounds.
        public static Sprite BuildSprite(List<Geometry> geoms, Rect rect, float svgPixelsPerUnit, Alignment alignment, Vector2 customPivot, ushort gradientResolution, bool flipYAxis)
        {
            if (rect.width <= 0 || rect.height <= 0)
            {
                Vector2[] points = geoms.SelectMany(g => g.Contours).SelectMany(c => c).ToArray();
                rect = points.Length == 0 ? new Rect(0, 0, 1, 1)
                    : Rect.MinMaxRect(points.Min(p => p.x), points.Min(p => p.y), points.Max(p => p.x), points.Max(p => p.y));
            }
            int w = Math.Max(1, Mathf.CeilToInt(rect.width)), h = Math.Max(1, Mathf.CeilToInt(rect.height));
            // The pivot here is always the centre, and alignment, customPivot and
            // gradientResolution are ignored. Unity's BuildSprite places the pivot from the
            // alignment or the custom pivot and bakes gradients at that resolution.
            Sprite sprite = Sprite.Create(new Texture2D(w, h, TextureFormat.RGBA32, false), new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), svgPixelsPerUnit);
            drawings.Add(sprite, new Drawing { geometry = geoms, area = rect, flipY = flipYAxis });
            return sprite;
        }

        /// <summary>
        /// Here mat, antiAliasing and expandEdges are ignored, and the outlines are filled on the
        /// CPU. Unity's RenderSpriteToTexture2D draws the sprite through the given material, with
        /// that multisampling level.
        /// </summary>
        public static Texture2D RenderSpriteToTexture2D(Sprite sprite, int width, int height, Material mat, int antiAliasing, bool expandEdges)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            var pixels = new Color32[width * height];
            if (sprite != null && drawings.TryGetValue(sprite, out Drawing drawing))
                foreach (Geometry g in drawing.geometry)
                    Fill(pixels, width, height, g, drawing.area, drawing.flipY);
            texture.SetPixels32(pixels);
            texture.Apply();
            return texture;
        }

        // Scanline fill with the nonzero rule, blended over what is already there.
        static void Fill(Color32[] pixels, int width, int height, Geometry g, Rect area, bool flipY)
        {
            float sx = width / area.width, sy = height / area.height;
            var crossings = new List<(float x, int dir)>();
            Color32 color = g.Color;
            float alpha = g.Color.a;
            for (int row = 0; row < height; row++)
            {
                float y = area.y + (row + 0.5f) / sy;
                crossings.Clear();
                foreach (Vector2[] contour in g.Contours)
                    for (int k = 0; k < contour.Length; k++)
                    {
                        Vector2 a = contour[k], b = contour[(k + 1) % contour.Length];
                        if ((a.y <= y) != (b.y <= y))
                            crossings.Add((a.x + (y - a.y) / (b.y - a.y) * (b.x - a.x), a.y < b.y ? 1 : -1));
                    }
                crossings.Sort((p, q) => p.x.CompareTo(q.x));
                int line = (flipY ? height - 1 - row : row) * width, winding = 0;
                for (int k = 0; k + 1 < crossings.Count; k++)
                {
                    winding += crossings[k].dir;
                    if (winding == 0)
                        continue;
                    int from = Math.Max(0, Mathf.CeilToInt((crossings[k].x - area.x) * sx - 0.5f));
                    int to = Math.Min(width - 1, Mathf.CeilToInt((crossings[k + 1].x - area.x) * sx - 0.5f) - 1);
                    for (int x = from; x <= to; x++)
                        pixels[line + x] = Blend(color, alpha, pixels[line + x]);
                }
            }
        }

        static Color32 Blend(Color32 src, float a, Color32 dst)
        {
            float da = dst.a / 255f, outA = a + da * (1 - a);
            if (outA <= 0)
                return new Color32(0, 0, 0, 0);
            byte Mix(byte s, byte d) => (byte)Mathf.RoundToInt((s * a + d * da * (1 - a)) / outA);
            return new Color32(Mix(src.r, dst.r), Mix(src.g, dst.g), Mix(src.b, dst.b), (byte)Mathf.RoundToInt(outA * 255));
        }
    }

    public class SVGImage : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }
    }
}
