/*
 * Holds one avatar part as read from a cluster XML file (file name, title and id), together with a
 * cache that Init builds from its SVG. Init parses the file and gathers its shapes. It drops
 * shapes whose colour is null or listed in AvatarManager.colorsNotEditable, moves shapes with
 * AvatarManager.initialSkinColor into the skin list, and groups the rest by colour. The getters
 * hand out the cached objects themselves, so colour edits made by AvatarAnatomyItem change this
 * data as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PELVOTIX.Utilities;
using Unity.VectorGraphics;
using UnityEngine;

namespace PELVOTIX.Avatar
{


    [Serializable]
    [XmlRoot("ClusterAsset")]
    public class AvatarClusterAssetData
    {
        public string filename = "";
        public string title = "";
        /// <summary>
        /// Stays -1 unless the XML sets it; getAssetById matches parts on this value.
        /// </summary>
        public int id = -1;

        //CACHE
        private SVGParser.SceneInfo sceneInfo;
        private List<Shape> editableColorShapeList;
        private Dictionary<Color, List<Shape>> groupOfEditableColorShapeList;
        private List<Shape> skinShapes;

        public SVGParser.SceneInfo GetSceneInfo()
        {
            return sceneInfo;
        }
        public List<Shape> GetEditableColorShapeList()
        {
            return editableColorShapeList;
        }
        public Dictionary<Color, List<Shape>> GetGroupOfEditableColorShapeList()
        {
            return groupOfEditableColorShapeList;
        }
        public List<Shape> GetSkinShapes()
        {
            return skinShapes;
        }

        public void Init(string globalPath)
        {
            // The caller passes the part's Highres folder, and the file name is joined to it.
            string path = System.IO.Path.Combine(globalPath, filename);

            sceneInfo = GestionSVG.getSceneInfo(path);
            editableColorShapeList = GetAllEditableColorShape(sceneInfo);

            // Skin shapes leave the editable list before grouping, so no colour group holds a skin
            // shape. Since initialSkinColor is set in AvatarManager.Start, Init has to run after
            // it.
            InitSkinShape();
            groupOfEditableColorShapeList = GroupShapesByColor(editableColorShapeList);
        }

        #region Processing cluster info
        /// <summary>
        /// Get all editable color shape of scene info that are not define in AvatarManager.
        /// </summary>
        /// <param name="scInfo"></param>
        private List<Shape> GetAllEditableColorShape(SVGParser.SceneInfo scInfo)
        {
            List<Shape> shapesWithNoNullColor = GetAllShapeSceneInfo(scInfo);

            // RemoveAllShapeWhitColor also drops null-colour shapes on every pass, so these
            // disappear as long as the list holds at least one colour.
            foreach (Color color in AvatarManager.colorsNotEditable)
            {
                RemoveAllShapeWhitColor(shapesWithNoNullColor, color);
            }

            return shapesWithNoNullColor;
        }

        private void RemoveAllShapeWhitColor(List<Shape> shapes, Color color)
        {
            shapes.RemoveAll(s => GestionSVG.IsColorNull(s) || GestionSVG.getColorShape(s) == color);
        }
        /// <summary>
        /// Get all shape of scene info.
        /// </summary>
        private List<Shape> GetAllShapeSceneInfo(SVGParser.SceneInfo scInfo)
        {
            List<Shape> shapesWithNoNullColor = new List<Shape>();

            // Only two levels are read. A child of the root that has shapes contributes them and
            // its own children are skipped; one without shapes contributes the shapes of its
            // direct children only. Shapes of every colour are collected, null ones included.
            foreach (SceneNode sceneNode in scInfo.Scene.Root.Children)
            {
                //node has shapes
                if (sceneNode.Shapes != null)
                {
                    foreach (Shape s in sceneNode.Shapes)
                    {
                        shapesWithNoNullColor.Add(s);
                    }
                }
                //node has child
                else
                {
                    //get childs shapes
                    foreach (SceneNode childSceneNode in sceneNode.Children)
                    {
                        if (childSceneNode.Shapes != null)
                        {
                            foreach (Shape s in childSceneNode.Shapes)
                            {
                                shapesWithNoNullColor.Add(s);
                            }
                        }
                    }
                }
            }
            return shapesWithNoNullColor;
        }


        /// <summary>
        /// Skin shapes is on each avatar element base on AvatarManager.
        /// </summary>
        private void InitSkinShape()
        {
            //get all skin shapes element from editablecolorshapelist
            skinShapes = editableColorShapeList.FindAll(x => GestionSVG.getColorShape(x).Equals(AvatarManager.initialSkinColor));
            //remove all skin shapes element on editablecolorshapelist
            foreach (Shape shape in skinShapes)
            {
                editableColorShapeList.Remove(shape);
            }
        }

        /// <summary>
        /// Group shape that have the same color.
        /// </summary>
        private Dictionary<Color, List<Shape>> GroupShapesByColor(List<Shape> listToGroup)
        {
            Dictionary<Color, List<Shape>> dictionnary = new Dictionary<Color, List<Shape>>();

            foreach (Shape shape in listToGroup)
            {
                Color shapeColor = GestionSVG.getColorShape(shape);

                // Keys are added in first-seen order: shapes coloured red, blue, red give {red:
                // [s1, s3], blue: [s2]}. AvatarAnatomyItem addresses groups by this position.
                if (!dictionnary.ContainsKey(shapeColor))
                {
                    dictionnary.Add(shapeColor, new List<Shape>());
                }
                dictionnary[shapeColor].Add(shape);
            }
            return dictionnary;
        }
        #endregion Processing cluster info





    }
}
