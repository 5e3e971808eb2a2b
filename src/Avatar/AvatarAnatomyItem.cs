/*
 * Shows one avatar part as an SVG image and recolours it. SwitchAndUpdate binds the component to
 * an AvatarClusterAssetData by taking its parsed scene, its colour groups and its skin shapes. It
 * then applies a list of group colours and a skin colour, and rebuilds the sprite from the scene.
 * Later recolouring goes through ChangeColorAndUpdate or ChangeColorSkin, which edit shapes in
 * that same scene and rebuild the sprite again. colorListFinal holds the current colour of each
 * group by position, in the enumeration order of the group dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVOTIX.Utilities;
using Unity.VectorGraphics;
using UnityEngine;

namespace PELVOTIX.Avatar
{
    public class AvatarAnatomyItem : MonoBehaviour
    {

        /// <summary>
        /// Stays -1 until SwitchAndUpdate stores the asset id; IsAnatomyItemREadyToUse treats -1 as
        /// not set.
        /// </summary>
        private int indexClusterSVG = -1;


        private SVGImage image;
        private SVGParser.SceneInfo sceneInfo;
        private Dictionary<Color, List<Shape>> groupColorShapeList;
        private List<Color> colorListFinal;
        private List<Shape> skinShapes;


        public Texture2D GetTexture2D(Vector3 parentScale)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            // Pixel size is the rect size times its own scale, the parent scale and the export
            // factor, then rounded; for example a width of 100 at scales 1 and 1 with factor 2
            // gives 200 pixels.
            int width = (int)Math.Round(rectTransform.sizeDelta.x * rectTransform.localScale.x * parentScale.x* AvatarManager.instance.FacteurExport);
            int height = (int)Math.Round(rectTransform.sizeDelta.y * rectTransform.localScale.y * parentScale.y * AvatarManager.instance.FacteurExport);

            // A new material using the vector shader is created on each call and passed to the
            // render.
            Material material = new Material(Shader.Find("Unlit/Vector"));
            return VectorUtils.RenderSpriteToTexture2D(image.sprite, width, height, material, 1, true);
        }

        public Texture2D textureToTexture2D(Texture texture)
        {
            // The copy is RGBA32 without mipmaps at the source size; Graphics.CopyTexture needs
            // the source to match that size and to have a compatible format.
            Texture2D texture2D = new Texture2D(texture.width, texture.height, TextureFormat.RGBA32, false);
            Graphics.CopyTexture(texture, texture2D);
            return texture2D;
        }

        public int GetIndexClusterSVG()
        {
            return indexClusterSVG;
        }
        
        public Dictionary<Color, List<Shape>> GetGroupColorShapeList()
        {
            // Only the dictionary is new; its shape lists are the same objects the asset holds, so
            // editing them changes the shared data.
            return new(groupColorShapeList);
        }

        public void ChangeColorSkin(Color color)
        {
            // Nothing happens when there are no skin shapes or when the first one already has the
            // colour; only the first shape is compared, so the others are taken to share its
            // colour.
            if (skinShapes != null && skinShapes.Count() != 0 && GestionSVG.getColorShape(skinShapes[0]) != color)
            {
                foreach (Shape shape in skinShapes)
                {
                    // Each shape goes through ChangeColorAndUpdate, so the sprite is rebuilt once
                    // per skin shape.
                    ChangeColorAndUpdate(shape, color);
                }
            }
        }

        private void Start()
        {
            InitImageComponent();
        }

        private void InitImageComponent()
        {
            // Also reached from UpdateSprite, so a switch made before Start still finds or adds an
            // SVGImage.
            if (image == null)
            {
                image = GetComponent<SVGImage>();
                if (image == null)
                    image = gameObject.AddComponent(typeof(SVGImage)) as SVGImage;
            }
        }

        /// <summary>
        /// process datareceive assetdata new color 
        /// </summary>
        /// <param name="assetData"></param>
        /// <param name="newListColor">frame -> index</param>
        public void SwitchAndUpdate(AvatarClusterAssetData assetData, Color skinColor, List<Color> newListColor = null)
        {
          
            // colorListFinal must exist before ChangeColor runs, because ChangeColorSceneInfo
            // writes each group's new colour into it by index.
            indexClusterSVG = assetData.id;
            // The scene info is the asset's cached one, so colour changes here also alter that
            // shared asset data; a part taken without colours gets its own colours back.
            sceneInfo = assetData.GetSceneInfo();
            groupColorShapeList = assetData.GetGroupOfEditableColorShapeList();

            if (newListColor != null)
            {
                // Copied, so later edits to colorListFinal leave the caller's list unchanged.
                colorListFinal = new(newListColor);

                ChangeColor(newListColor);
            }
            else
            {
                // Without given colours the group keys are used, which are the group colours found
                // when the asset was initialised.
                colorListFinal = new(groupColorShapeList.Keys);
                ChangeColor(colorListFinal);
            }

            skinShapes = assetData.GetSkinShapes();
            ChangeColorSkin(skinColor);
            // ChangeColor only edits the scene, so this final rebuild is what makes the group
            // colours visible.
            UpdateSprite();
        }


        private void UpdateSprite()
        {
            if (image == null)
                InitImageComponent();
            // Every rebuild converts the whole scene info into a new sprite, keeping the SVG
            // viewport.
            image.sprite = GestionSVG.SceneInfoToSprite(sceneInfo, ViewportOptions.PreserveViewport);
        }

        private void ChangeColorAndUpdate(Shape shape, Color targetColor)
        {
            GestionSVG.SetColorShape(shape, targetColor);
            UpdateSprite();
        }


        private void ChangeColorSceneInfo(int indexShapeGroup, Color targetColor)
        {
            // Index i selects the i-th group in dictionary enumeration order and the i-th entry of
            // colorListFinal; an index past the end is only logged and nothing changes.
            if (indexShapeGroup < groupColorShapeList.Count)
            {
                colorListFinal[indexShapeGroup] = targetColor;//change color => update final new color
                foreach (Shape shape in groupColorShapeList.ElementAt(indexShapeGroup).Value)
                {
                    GestionSVG.SetColorShape(shape, targetColor);
                }
            }
            else
                Debug.LogError("indexShapeGroup (" + indexShapeGroup + ") < groupColorShapeList.Count (" + groupColorShapeList.Count + ")");
        }


        /// <summary>
        /// Recolours a single group and rebuilds the sprite at once.
        /// </summary>
        public void ChangeColorAndUpdate(int indexShapeGroup, Color targetColor)
        {
            ChangeColorSceneInfo(indexShapeGroup, targetColor);
            UpdateSprite();
        }

        public void ChangeColor(List<Color> targetColors)
        {
            // Colours are matched to groups by position: groups {red: [a, b], blue: [c]} with
            // targets [green, yellow] turn a and b green and c yellow. A count mismatch is logged
            // and nothing is changed, and the sprite is not rebuilt here.
            if (groupColorShapeList.Count == targetColors.Count)
            {
                int j = 0;

                for (int i = 0; i < groupColorShapeList.Count; i++)
                {
                    KeyValuePair<Color, List<Shape>> pair = groupColorShapeList.ElementAt(i);

                    ChangeColorSceneInfo(i, targetColors[j]);

                    j++;
                }
            }
            else
                Debug.LogError("shapeList.Count: " + groupColorShapeList.Count + "!=targetColors.Count :" + targetColors.Count);
        }
        

        public List<Color> GetColorList()
        {
            return new List<Color>(colorListFinal);
        }

        public SVGParser.SceneInfo GetSceneInfo()
        {
            return sceneInfo;
        }

        public bool IsAnatomyItemREadyToUse()
        {
            // True only once SwitchAndUpdate has stored an id, a colour list and the groups, and
            // the asset supplied non-null skin shapes.
            if (colorListFinal == null)
                return false;

            if (indexClusterSVG == -1)
                return false;

            if (skinShapes == null)
                return false;

            if (groupColorShapeList == null)
                return false;
            
            return true;
        }

    }

}
