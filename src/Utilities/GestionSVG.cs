/*
 * Loads SVG files with the Vector Graphics package, tessellates them into sprites, renders sprites
 * into textures, and reads or replaces the solid fill colour of shapes. PathToSprite chains the
 * parsing and the sprite building; the other helpers can be used on their own.
 */
using UnityEngine;
using System.IO;

using Unity.VectorGraphics;


namespace PELVOTIX.Utilities
{
    public static class GestionSVG
    {
        
        /// <summary>
        /// Shared by every tessellation here: a smaller MaxCordDeviation or SamplingStepSize gives
        /// smoother curves and more triangles.
        /// </summary>
        static VectorUtils.TessellationOptions defaultTessellationOptions = new VectorUtils.TessellationOptions()
        {
            StepDistance = 100.0f,
            MaxCordDeviation = 0.5f,
            MaxTanAngleDeviation = 0.1f,
            SamplingStepSize = 0.01f
        };
        
        public static SVGParser.SceneInfo getSceneInfo(string absolutePath)
        {
            SVGParser.SceneInfo sceneInf=new SVGParser.SceneInfo();

	        // On any import error the failure is logged and the default-constructed SceneInfo is
	        // returned, so callers cannot tell a failed import from an empty result.
	        try {
                sceneInf = SVGParser.ImportSVG(File.OpenText(absolutePath));
            }catch (System.Exception) {
	            Debug.Log("Failed to import SVG from:" + absolutePath);
	        }

            return sceneInf;
        }
        
        public static Sprite SceneInfoToSprite(SVGParser.SceneInfo sceneInf, ViewportOptions viewportOptions)
        {
	        var geoms = VectorUtils.TessellateScene(sceneInf.Scene, defaultTessellationOptions);
	        Rect r = Rect.zero;
	        // A zero rect lets the sprite be sized from the tessellated geometry; PreserveViewport
	        // uses the SVG viewport instead.
	        if (viewportOptions == ViewportOptions.PreserveViewport)
	        {
		        r = sceneInf.SceneViewport;
	        }   
	        // Uses 100 SVG pixels per unit, a centred pivot, a gradient resolution of 128 and a
	        // flipped Y axis.
	        return VectorUtils.BuildSprite(geoms, r, 100.0f, VectorUtils.Alignment.Center, Vector2.zero, 128, true);
        }

        public static Sprite PathToSprite(string path, ViewportOptions viewportOptions)
        {
            var sceneInf = getSceneInfo(path);
            return SceneInfoToSprite(sceneInf, viewportOptions);
        }

        public static Texture2D SpritToTexture2D(Sprite sprite, int width, int height)
        {   
            // A zero size is replaced by 100, so a 0 by 50 request renders at 100 by 50.
            if (width==0)width=100;
            if (height==0)height=100;
            Material m=new Material(Shader.Find("Unlit/Vector"));
            // Renders with 8 antialiasing samples and expanded edges.
            return VectorUtils.RenderSpriteToTexture2D(sprite, width, height, m, 8, true);
        }

       
        public static Color getColorShape(Shape shape)
        {
            // The as cast yields null for any fill that is not a SolidFill, so check with
            // IsColorNull first.
            return (shape.Fill as SolidFill).Color;
        }

        public static bool IsColorNull(Shape shape)
        {
            // Returns true both for a null fill and for gradient or texture fills.
            if (shape.Fill is SolidFill)
            {
                return false;
            }
            return true;
        }
        
        public static void SetColorShape(Shape shape, Color targetColor)
        {
            // Any existing fill, of whatever kind, is replaced by a new solid fill.
            SolidFill fill = new SolidFill();
            fill.Color = targetColor;
            shape.Fill = fill;
        }
    }
}
