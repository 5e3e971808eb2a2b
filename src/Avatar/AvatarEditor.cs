/*
 * Drives the avatar editor. It loads a new or saved avatar into a set of anatomy items, lets the
 * UI swap their assets, colors and active pose, and when editing ends it renders the parts into
 * textures and saves them as project files. Init chooses between default setup and Hydrate; both
 * build the part and canvas maps, wait for the menu UI coroutine, then apply assets and switch the
 * edit mode. EndAvatarEditor runs FillOutParameter, which leaves the merged textures in
 * avatarCreationOut for the static save methods.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using PELVOTIX.Utilities.Export;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PELVOTIX.Avatar
{
    public class AvatarEditor : MonoBehaviour
    {
        [SerializeField]
        private AvatarEditorMenuUI avatarEditorUI;
        [SerializeField]
        private GameObject rootgameObject;

        /// <summary>
        /// Maps each body part to its scene item and is built by Init from the inspector fields.
        /// Parts left unassigned are absent, so code that indexes this map directly needs them
        /// assigned.
        /// </summary>
        private Dictionary<AvatarManager.BodyPart, AvatarAnatomyItem> anatomy;

        [SerializeField] AvatarAnatomyItem head;
        [SerializeField] AvatarAnatomyItem face;
        [SerializeField] AvatarAnatomyItem accessory;
        [SerializeField] AvatarAnatomyItem facialHair;
        [SerializeField] AvatarAnatomyItem chest;
        [SerializeField] AvatarAnatomyItem sittingPose;
        [SerializeField] AvatarAnatomyItem standingPose;

        /// <summary>
        /// Container of the head parts. SwitchBodyActif moves and scales it for each mode.
        /// </summary>
        [SerializeField]
        RectTransform headCanvas;

        [HeaderAttribute("Head Canvas Size")]
        [SerializeField]
        RectTransform headModeScale;
        [SerializeField]
        RectTransform chestModeScale;
        [SerializeField]
        RectTransform sittingPoseModeScale;
        [SerializeField]
        RectTransform standingPoseModeScale;

        /// <summary>
        /// Holds per-mode presets whose scale and anchored position are copied onto headCanvas.
        /// Only Head, Chest, SittingPose and StandingPose have entries, so only those can become
        /// the active mode.
        /// </summary>
        private Dictionary<AvatarManager.BodyPart, RectTransform> rectTransCanvasHead;

        /// <summary>
        /// Returns a fresh list, so callers can change it without touching the map.
        /// </summary>
        public List<AvatarManager.BodyPart> GetEnableAnatomyElem()
        {
            return new List<AvatarManager.BodyPart>(anatomy.Keys);
        }

        /// <summary>
        /// The current edit mode. It decides which body pose is shown, which parts are saved, and
        /// how head parts are scaled when merging.
        /// </summary>
        AvatarManager.BodyPart bodyPartModeActif;

        //Output Var
        private Color skinColor;
        /// <summary>
        /// Result of the last MergeAllAnatomyItem run, which its callbacks read.
        /// </summary>
        private Texture2D textForMerge;
        /// <summary>
        /// Bounding box of the opaque pixels written during a merge; (-1,-1) means no pixel has
        /// been written yet.
        /// </summary>
        private Vector2Int minCoorToCrop;
        private Vector2Int maxCoorToCrop;
        /// <summary>
        /// Pose textures that AddBodyVarsion collects for a new avatar.
        /// </summary>
        private Dictionary<AvatarData, Texture2D> dictPose;

        //In Out Var
        string idAvatarDataIn;
        string avatarName;

        private EditionMode editionMode;

        /// <summary>
        /// Invoked by EndAvatarEditor once the output has been built.
        /// </summary>
        private UnityAction actionAfterSave;

        /// <summary>
        /// Result of an editing session: the saved data, the full merged texture, and one texture
        /// per saved version, keyed by that version's data.
        /// </summary>
        public struct AvatarCreationOut
        {
            public string idAvatarParent;
            public AvatarData avatarDataOut;
            public Texture2D textureOut;
            public string pathOut;
            public Dictionary<AvatarData, Texture2D> vertionData;
        }

        /// <summary>
        /// Makes a deep copy. The data goes through the AvatarData copy constructor, and each
        /// texture is rebuilt from GetPixels, so the source textures must be CPU-readable. A null
        /// version map becomes an empty one.
        /// </summary>
        public static AvatarCreationOut GetCopyAvatarCreationOut(AvatarCreationOut avatarCreation)
        {
            AvatarCreationOut aout = new AvatarCreationOut();
            aout.idAvatarParent = avatarCreation.idAvatarParent;
            aout.avatarDataOut = new AvatarData(avatarCreation.avatarDataOut);
            aout.textureOut = new Texture2D(avatarCreation.textureOut.width, avatarCreation.textureOut.height);
            aout.textureOut.SetPixels(avatarCreation.textureOut.GetPixels());
            aout.textureOut.Apply();
            aout.pathOut = avatarCreation.pathOut;
            aout.vertionData = new Dictionary<AvatarData, Texture2D>();

            if (avatarCreation.vertionData != null)
            {
                foreach (var pair in avatarCreation.vertionData)
                {
                    var data = new AvatarData(pair.Key);

                    var text = new Texture2D(pair.Value.width, pair.Value.height);
                    text.SetPixels(pair.Value.GetPixels());
                    text.Apply();

                    aout.vertionData.Add(data, text);
                }
            }

            return aout;
        }

        /// <summary>
        /// Filled by FillOutParameter before actionAfterSave runs.
        /// </summary>
        public AvatarCreationOut avatarCreationOut;

        /// <summary>
        /// Chooses how Init loads data, how GetAvatarData assigns the id, and which extra textures
        /// are rendered.
        /// </summary>
        public enum EditionMode
        {
            NewAvatar,
            EditAvatar,
            CreatVersion
        }

        /// <summary>
        /// Must run before any method that reads anatomy or rectTransCanvasHead.
        /// </summary>
        private void Init()
        {
            anatomy = GenerateAnatomieDict();
            rectTransCanvasHead = GenerateRectTransHeadDict();
        }

        /// <summary>
        /// A null avatarData forces NewAvatar, whatever mode was requested. EditAvatar always
        /// reopens on the Head mode, while CreatVersion opens on elem.
        /// </summary>
        public void Init(EditionMode editMode, AvatarManager.BodyPart elem, UnityAction unityAction, AvatarData avatarData = null, System.Action work = null)
        {
            this.actionAfterSave = unityAction;
            this.editionMode = editMode;
            if (avatarData == null)
            {
                editionMode = EditionMode.NewAvatar;
            }

            switch (editionMode)
            {
                case EditionMode.NewAvatar:
                    InitDefault(elem, work);
                    break;
                case EditionMode.EditAvatar:
                    Hydrate(avatarData, AvatarManager.BodyPart.Head, work);
                    break;
                case EditionMode.CreatVersion:
                    Hydrate(avatarData, elem, work);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Default setup. The parts are filled only inside avatarInitEnding, which is passed to the
        /// menu UI's InitUI coroutine as its completion callback; the loading bar is set to 1
        /// there.
        /// </summary>
        public void InitDefault(AvatarManager.BodyPart editorMode, System.Action work = null)
        {
            Init();
            skinColor = AvatarManager.initialSkinColor;

            System.Action avatarInitEnding = () =>
            {
                var activeElemList = AvatarManager.GetBodyPartToActivate(editorMode);
                foreach (var element in anatomy)
                {
                    if (activeElemList.Contains(element.Key))
                    {
                        // Loads index 1 as the default cluster for each part that the chosen mode
                        // activates.
                        changeAnatomy(element.Key, 1);
                    }
                }
                SwitchEditorMode(editorMode, work);

                LoadingManager.Instance.SetLoadingProgress(1);
            };

            StartCoroutine(avatarEditorUI?.InitUI(this, editorMode, AvatarManager.GetBodyPartToActivate(editorMode), avatarInitEnding));
        }

        public void SetAvatarName(string newName)
        {
            avatarName = newName;
        }

        /// <summary>
        /// The insertion order here decides the order in which other methods iterate the parts.
        /// </summary>
        private Dictionary<AvatarManager.BodyPart, AvatarAnatomyItem> GenerateAnatomieDict()
        {
            var dictOut = new Dictionary<AvatarManager.BodyPart, AvatarAnatomyItem>();

            if (head != null) dictOut.Add(AvatarManager.BodyPart.Head, head);
            if (face != null) dictOut.Add(AvatarManager.BodyPart.Face, face);
            if (accessory != null) dictOut.Add(AvatarManager.BodyPart.Accessory, accessory);
            if (facialHair != null) dictOut.Add(AvatarManager.BodyPart.FacialHair, facialHair);
            if (chest != null) dictOut.Add(AvatarManager.BodyPart.Chest, chest);
            if (sittingPose != null) dictOut.Add(AvatarManager.BodyPart.SittingPose, sittingPose);
            if (standingPose != null) dictOut.Add(AvatarManager.BodyPart.StandingPose, standingPose);

            return dictOut;
        }

        private Dictionary<AvatarManager.BodyPart, RectTransform> GenerateRectTransHeadDict()
        {
            var dictOut = new Dictionary<AvatarManager.BodyPart, RectTransform>();

            if (headModeScale != null) dictOut.Add(AvatarManager.BodyPart.Head, headModeScale);
            if (chestModeScale != null) dictOut.Add(AvatarManager.BodyPart.Chest, chestModeScale);
            if (sittingPoseModeScale != null) dictOut.Add(AvatarManager.BodyPart.SittingPose, sittingPoseModeScale);
            if (standingPoseModeScale != null) dictOut.Add(AvatarManager.BodyPart.StandingPose, standingPoseModeScale);

            return dictOut;
        }

        /// <summary>
        /// Change le Cluster SVG qui s'affiche
        /// </summary>
        public void changeAnatomy(AvatarManager.BodyPart avatarElement, int indexNewElem, List<Color> colorsShape = null)
        {
            // An unknown part and index pair is only logged, and the item is left unchanged.
            // Otherwise the item switches to that asset with the current skin color and the given
            // shape colors (null when none), and the menu UI, if present, marks the new selection.
            if (AvatarManager.instance.AssetExist(avatarElement, indexNewElem))
            {
                AvatarClusterAssetData avatarAsset = AvatarManager.instance.GetAssetByIdInClustersList(avatarElement, indexNewElem);
                anatomy[avatarElement].SwitchAndUpdate(avatarAsset, skinColor, colorsShape);
                avatarEditorUI?.SetSelectedAnatomyItem(avatarElement, anatomy[avatarElement], indexNewElem);
            }
            else
            {
                Debug.LogError("avatarElement : " + avatarElement.ToString() + " id : " + indexNewElem.ToString() + " doesn't existe");
            }
        }

        public void SwitchHeadEditor()
        {
            SwitchEditorMode(AvatarManager.BodyPart.Head);
        }

        public void SwitchPoseEditor()
        {
            SwitchEditorMode(AvatarManager.BodyPart.SittingPose);
        }

        /// <summary>
        /// Fills the editor from saved data. The id and name are taken at once; assets, colors and
        /// mode are applied later in avatarInitEnding. The UI setup starts only when the maps have
        /// not been built yet, so on an editor that is already initialised the callback never runs.
        /// </summary>
        public void Hydrate(AvatarData avatarData, AvatarManager.BodyPart bodyPartToActiv = AvatarManager.BodyPart.Head, System.Action work = null)
        {
            System.Action avatarInitEnding = () =>
            {
                skinColor = avatarData.skinColor;
                var dataToHydrate = avatarData.GetAnatomyData();
                var activeElemList = AvatarManager.GetBodyPartToActivate(bodyPartToActiv);
                foreach (var element in anatomy)
                {
                    // A part is restored only when the target mode activates it and the saved data
                    // has an entry for it; other parts keep their current state.
                    if (activeElemList.Contains(element.Key) && dataToHydrate.ContainsKey(element.Key))
                    {
                        changeAnatomy(element.Key, dataToHydrate[element.Key].indexClusterSVG, dataToHydrate[element.Key].colorsShape);
                    }
                }
                SwitchEditorMode(bodyPartToActiv, work);

                LoadingManager.Instance.SetLoadingProgress(1);
            };

            if (avatarData != null)
            {
                idAvatarDataIn = avatarData.id;
                avatarName = avatarData.name;

                if (anatomy == null)
                {
                    Init();
                    StartCoroutine(avatarEditorUI?.InitUI(this, avatarData.bodyPartModeActif, AvatarManager.GetBodyPartToActivate(avatarData.bodyPartModeActif), avatarInitEnding));
                }
            }
        }

        /// <summary>
        /// The menu UI switches first; SwitchBodyActif and then work run from its completion
        /// callback.
        /// </summary>
        private void SwitchEditorMode(AvatarManager.BodyPart avatarElement, System.Action work = null)
        {
            bool bodyModeOn = AvatarManager.IsBodyElement(avatarElement);

            System.Action avatarHydrationEnding = () =>
            {
                SwitchBodyActif(avatarElement);
                work?.Invoke();
            };

            StartCoroutine(avatarEditorUI?.SwitchEditMode(this, avatarElement, AvatarManager.GetBodyPartToActivate(avatarElement), avatarHydrationEnding));
        }

        /// <summary>
        /// Moves the head canvas to the preset for this mode. For example, the Chest preset's scale
        /// and position are copied onto headCanvas.
        /// </summary>
        private void SwitchBodyActif(AvatarManager.BodyPart avatarElement)
        {
            bodyPartModeActif = avatarElement;

            headCanvas.localScale = rectTransCanvasHead[avatarElement].localScale;
            headCanvas.anchoredPosition = rectTransCanvasHead[avatarElement].anchoredPosition;
            // In a body mode only the selected pose is shown; in a head mode every body pose is
            // hidden.
            if (AvatarManager.IsBodyElement(avatarElement))
            {
                foreach (AvatarManager.BodyPart elem in AvatarManager.GetBodyElements())
                {
                    if (elem == avatarElement)
                        SetAtifElement(true, elem);
                    else
                        SetAtifElement(false, elem);
                }
            }
            else
            {
                foreach (AvatarManager.BodyPart elem in AvatarManager.GetBodyElements())
                {
                    SetAtifElement(false, elem);
                }
            }

            avatarEditorUI?.SwitchPose(avatarElement);
            // Only the newly active part is recolored here; ChangeSkinColor handles the other
            // parts.
            UpdateSkinColor(avatarElement);
        }

        /// <summary>
        /// Parts with no scene item are ignored. A part made visible before any asset was loaded
        /// first receives the default cluster 1.
        /// </summary>
        private void SetAtifElement(bool setActif, AvatarManager.BodyPart avatarElement)
        {
            if (anatomy.TryGetValue(avatarElement, out var myItem))
            {
                if (setActif == true && !myItem.IsAnatomyItemREadyToUse())
                {
                    changeAnatomy(avatarElement, 1);
                }
                myItem.gameObject.SetActive(setActif);
            }
        }

        public void DismissAvatarModal()
        {
            ModalManager.DissMissModal();
        }

        /// <summary>
        /// Setting the same color does nothing; any other color recolors every part.
        /// </summary>
        public void ChangeSkinColor(Color color)
        {
            if (skinColor != color)
            {
                skinColor = color;
                foreach (var itemAnatomy in anatomy)
                {
                    UpdateSkinColor(itemAnatomy.Key);
                }
            }
        }

        private void UpdateSkinColor(AvatarManager.BodyPart bodyPart)
        {
            if (anatomy != null)
            {
                anatomy[bodyPart].ChangeColorSkin(skinColor);
            }
        }

        /// <summary>
        /// String entry point for UI events. Enum.Parse is case-sensitive and throws on unknown
        /// names. Any exception raised by the switch itself is also caught and reported with the
        /// same parse message.
        /// </summary>
        public void SwitchBodyActif(string myString)
        {
            AvatarManager.BodyPart enumValue;
            try
            {
                enumValue = (AvatarManager.BodyPart)Enum.Parse(typeof(AvatarManager.BodyPart), myString);
                SwitchBodyActif(enumValue);
            }
            catch (Exception)
            {
                Debug.LogErrorFormat("Parse: Can't convert {0} to enum, please check the spell.", myString);
            }
        }

        /// <summary>
        /// Takes a snapshot of the editor state. A new avatar or a new version gets a fresh id made
        /// of the first six characters of a new GUID; an edited avatar keeps its incoming id.
        /// </summary>
        public AvatarData GetAvatarData()
        {
            AvatarData avatarData = new AvatarData();

            switch (editionMode)
            {
                case EditionMode.NewAvatar:
                    {
                        avatarData.id = Guid.NewGuid().ToString().Substring(0, 6);
                        break;
                    }
                case EditionMode.EditAvatar:
                    {
                        avatarData.id = idAvatarDataIn;
                        break;
                    }
                case EditionMode.CreatVersion:
                    {
                        avatarData.id = Guid.NewGuid().ToString().Substring(0, 6);
                        break;
                    }
                default:
                    break;
            }

            avatarData.bodyPartModeActif = bodyPartModeActif;
            avatarData.name = avatarName;
            avatarData.skinColor = skinColor;

            var anatomyData = new Dictionary<AvatarManager.BodyPart, AvatarData.AnatomyElementData>();
            // Only the parts listed for the active mode are saved. The loop iterates the anatomy
            // map, so that map's order, not this list's, sets the entry order.
            var orderedBodyElement = AvatarManager.GetOrderBodyPartToSave(bodyPartModeActif);
            foreach (var item in anatomy)
            {
                if (orderedBodyElement.Contains(item.Key))
                {
                    AvatarData.AnatomyElementData myItemData = new AvatarData.AnatomyElementData();
                    myItemData.indexClusterSVG = item.Value.GetIndexClusterSVG();
                    myItemData.colorsShape = item.Value.GetColorList();
                    anatomyData.Add(item.Key, myItemData);
                }
            }
            avatarData.SetAnatomyData(anatomyData);

            return avatarData;
        }

        /// <summary>
        /// Coroutine that renders the visible parts into textForMerge. For example, a canvas of
        /// 500×800 at scale 1 with FacteurExport 2 gives a 1000×1600 texture. One part is merged
        /// per frame, and then callback runs.
        /// </summary>
        public IEnumerator MergeAllAnatomyItem(bool cropImage = false, System.Action callback = null)
        {
            Resources.UnloadUnusedAssets();

            RectTransform rectEditor = GetComponent<RectTransform>();

            int widthText = (int)System.Math.Round(rectEditor.sizeDelta.x * rectEditor.localScale.x * AvatarManager.instance.FacteurExport);
            int heightText = (int)System.Math.Round(rectEditor.sizeDelta.y * rectEditor.localScale.y * AvatarManager.instance.FacteurExport);

            textForMerge = new Texture2D(widthText, heightText);
            // Starts fully transparent so that areas no part covers stay see-through.
            for (int x = 0; x < textForMerge.width; x++)
                for (int y = 0; y < textForMerge.height; y++)
                {
                    textForMerge.SetPixel(x, y, new Color(0, 0, 0, 0));
                }

            var anatomiOrderToExport = new Dictionary<AvatarManager.BodyPart, AvatarAnatomyItem>();
            // Sets the draw order: the active body pose first, then head, face, facial hair and
            // accessory. Opaque pixels of each later part overwrite the earlier ones.
            if (AvatarManager.IsBodyElement(bodyPartModeActif))
            {
                anatomiOrderToExport.Add(bodyPartModeActif, anatomy[bodyPartModeActif]);
            }
            anatomiOrderToExport.Add(AvatarManager.BodyPart.Head, anatomy[AvatarManager.BodyPart.Head]);
            anatomiOrderToExport.Add(AvatarManager.BodyPart.Face, anatomy[AvatarManager.BodyPart.Face]);
            anatomiOrderToExport.Add(AvatarManager.BodyPart.FacialHair, anatomy[AvatarManager.BodyPart.FacialHair]);
            anatomiOrderToExport.Add(AvatarManager.BodyPart.Accessory, anatomy[AvatarManager.BodyPart.Accessory]);

            // Resets the crop bounds; CombineTexutes widens them across every layer of this merge.
            minCoorToCrop = new Vector2Int(-1, -1);
            maxCoorToCrop = new Vector2Int(-1, -1);

            // Parcour des éléments de l'avatar pour les merger en Texture2D
            for (int i = 0; i < anatomiOrderToExport.Count; i++)
            {
                var item = anatomiOrderToExport.ElementAt(i);
                Vector3 globalScale = rectEditor.localScale;

                // Head parts sit inside the head canvas, so the canvas scale is combined with the
                // editor scale when rendering them.
                if (!AvatarManager.IsBodyElement(item.Key))
                {
                    globalScale = new Vector3(globalScale.x * rectTransCanvasHead[bodyPartModeActif].localScale.x,
                                                    globalScale.y * rectTransCanvasHead[bodyPartModeActif].localScale.y,
                                                    globalScale.z * rectTransCanvasHead[bodyPartModeActif].localScale.z);
                }

                var avatarText = item.Value.GetTexture2D(globalScale);

                Vector2 imagePosition = item.Value.GetComponent<RectTransform>().anchoredPosition;

                // Maps a head part's position from the head canvas into editor space. For example,
                // position (10,20) with canvas scale 0.5 and canvas position (100,200) gives
                // (105,210); editor scale 2 then gives (210,420).
                if (!AvatarManager.IsBodyElement(item.Key))
                {
                    imagePosition = new Vector2(imagePosition.x * rectTransCanvasHead[bodyPartModeActif].localScale.x + rectTransCanvasHead[bodyPartModeActif].anchoredPosition.x,
                                                imagePosition.y * rectTransCanvasHead[bodyPartModeActif].localScale.y + rectTransCanvasHead[bodyPartModeActif].anchoredPosition.y);
                }

                imagePosition = new Vector2(imagePosition.x * rectEditor.localScale.x,
                                            imagePosition.y * rectEditor.localScale.y);

                textForMerge = CombineTexutes(textForMerge, avatarText, imagePosition, ref minCoorToCrop, ref maxCoorToCrop);

                // Yields once per part so the merge is spread over several frames.
                yield return null;
            }

            //Apply Complete
            textForMerge.Apply();

            //Autocrop de l'image par les coordonées
            if (cropImage)
            {
                // Cropping is requested only for CreatVersion in FillOutParameter and by
                // AddBodyVarsion.
                textForMerge = CropImage(textForMerge, maxCoorToCrop, minCoorToCrop);
            }

            callback.Invoke();
            yield return null;
        }

        /// <summary>
        /// Returns a new texture: A with B's pixels copied on top at imagePosition × FacteurExport.
        /// Any pixel with alpha &gt; 0 replaces the one below and is not blended. Pixels with
        /// coordinates outside the texture are skipped. The min/max bounds grow with every written
        /// pixel.
        /// </summary>
        private Texture2D CombineTexutes(Texture2D _textureA, Texture2D _textureB, Vector2 imagePosition, ref Vector2Int minUsePixelCoor, ref Vector2Int maxUsePixelCoor)
        {
            Texture2D _combinedTexture = new Texture2D(_textureA.width, _textureA.height);

            _combinedTexture.SetPixels(_textureA.GetPixels());

            for (int i = 0; i < _textureB.width; i++)
                for (int j = 0; j < _textureB.height; j++)
                {
                    // Offsets by the layer position in export pixels. For example, position
                    // (210,420) at FacteurExport 2 puts pixel (0,0) of B at (420,840).
                    Vector2Int pixelPosition = Vector2Int.RoundToInt(imagePosition * AvatarManager.instance.FacteurExport + new Vector2(i, j));
                    if (pixelPosition.x >= 0 && pixelPosition.y >= 0 && pixelPosition.x < _combinedTexture.width && pixelPosition.y < _combinedTexture.height)
                    {
                        Color _newPixel = _textureB.GetPixel(i, j);

                        if (_newPixel.a > 0)
                        {
                            // The first opaque pixel sets both bounds.
                            if (minUsePixelCoor.x == -1)
                            {
                                minUsePixelCoor = new Vector2Int(pixelPosition.x, pixelPosition.y);
                                maxUsePixelCoor = new Vector2Int(pixelPosition.x, pixelPosition.y);
                            }
                            else
                            {
                                minUsePixelCoor = Vector2Int.Min(pixelPosition, minUsePixelCoor);
                                maxUsePixelCoor = Vector2Int.Max(pixelPosition, maxUsePixelCoor);
                            }
                            _combinedTexture.SetPixel(pixelPosition.x, pixelPosition.y, _newPixel);
                        }
                    }
                }

            _combinedTexture.Apply();

            return _combinedTexture;
        }

        Texture2D CropImage(Texture2D textToCrop, Vector2Int maxCoor, Vector2Int minCoor)
        {
            // The size is max minus min on each axis. For example, min (10,20) and max (110,220)
            // copy a 100×200 region that starts at (10,20).
            Vector2Int maxUsePixelCoor = new Vector2Int(maxCoor.x - minCoor.x, maxCoor.y - minCoor.y);
            Texture2D newTextcrop = new Texture2D(maxUsePixelCoor.x, maxUsePixelCoor.y);

            // Graphics.CopyTexture copies the region starting at minCoor in the source into (0,0)
            // of the new texture.
            Graphics.CopyTexture(textToCrop, 0, 0, minCoor.x, minCoor.y, maxUsePixelCoor.x, maxUsePixelCoor.y, newTextcrop, 0, 0, 0, 0);

            return newTextcrop;
        }

        /// <summary>
        /// Scans every pixel for alpha above 0 to find the opaque bounding box, then crops to it.
        /// </summary>
        Texture2D CropImageTranspPixel(Texture2D textToCrop)
        {
            Vector2Int minUsePixelCoor = new Vector2Int(-1, -1);
            Vector2Int maxUsePixelCoor = new Vector2Int(-1, -1);

            for (int testX = 0; testX < textToCrop.width; testX++)
                for (int testY = 0; testY < textToCrop.height; testY++)
                {
                    Color testPixel = textToCrop.GetPixel(testX, testY);
                    if (testPixel.a > 0)
                    {
                        if (minUsePixelCoor.x == -1)
                        {
                            minUsePixelCoor = new Vector2Int(testX, testY);
                            maxUsePixelCoor = new Vector2Int(testX, testY);
                        }
                        else
                        {
                            minUsePixelCoor = Vector2Int.Min(new Vector2Int(testX, testY), minUsePixelCoor);
                            maxUsePixelCoor = Vector2Int.Max(new Vector2Int(testX, testY), maxUsePixelCoor);
                        }
                    }
                }

            return CropImage(textToCrop, maxUsePixelCoor, minUsePixelCoor);
        }

        public Vector2 GetSizeAvatar()
        {
            return gameObject.GetComponent<RectTransform>().sizeDelta;
        }

        /// <summary>
        /// Builds avatarCreationOut in stages. First comes the full merge, cropped only for
        /// CreatVersion. Then a cropped copy of it is added as the current avatar's entry. For
        /// NewAvatar only, one entry per body pose is added after that. The loading bar moves to
        /// 0.2, then 0.4, then 0.9 before ending runs.
        /// </summary>
        private void FillOutParameter(System.Action ending)
        {
            AvatarCreationOut dataOut = new AvatarCreationOut();
            dataOut.idAvatarParent = idAvatarDataIn;
            dataOut.avatarDataOut = GetAvatarData();

            // Runs after AddBodyVarsion; dictPose is the same map that was filled below.
            System.Action pose3MergeEnding = () =>
            {
                LoadingManager.Instance.SetLoadingProgress(0.9f);
                dataOut.vertionData = dictPose;
                avatarCreationOut = dataOut;
                ending();
            };

            System.Action anatomyMergeEnding = () =>
            {
                LoadingManager.Instance.SetLoadingProgress(0.2f);
                dataOut.textureOut = textForMerge;
                dataOut.vertionData = new Dictionary<AvatarData, Texture2D>();
                var currentAvatar = dataOut.avatarDataOut;
                // dataOut is a captured local, so these writes reach the value later copied into
                // avatarCreationOut.
                dataOut.vertionData.Add(currentAvatar, CropImageTranspPixel(textForMerge));
                LoadingManager.Instance.SetLoadingProgress(0.4f);

                if (editionMode == EditionMode.NewAvatar)
                {
                    StartCoroutine(AddBodyVarsion(dataOut.vertionData, pose3MergeEnding));
                }
                else
                {
                    LoadingManager.Instance.SetLoadingProgress(0.9f);
                    avatarCreationOut = dataOut;
                    ending();
                }
            };

            StartCoroutine(MergeAllAnatomyItem(editionMode == EditionMode.CreatVersion, anatomyMergeEnding));
        }

        /// <summary>
        /// The menu UI is detached during the loop, so SwitchBodyActif skips its UI calls; it is
        /// restored afterwards. For each body pose the editor switches to that pose, merges with
        /// cropping, and stores the state with that pose active. In NewAvatar mode each
        /// GetAvatarData call gets a new id.
        /// </summary>
        IEnumerator AddBodyVarsion(Dictionary<AvatarData, Texture2D> dictPosition, System.Action work)
        {
            var avatarMenu = avatarEditorUI;
            avatarEditorUI = null;
            var bodyList = AvatarManager.GetBodyElements();
            for (int i = 0; i < bodyList.Count; i++)
            {
                SwitchBodyActif(bodyList[i]);

                System.Action combinCroppedCallback = () =>
                {
                    // Runs before i advances, because the merge is awaited, so pose 0 reports 0.6
                    // and pose 1 reports 0.7.
                    LoadingManager.Instance.SetLoadingProgress(0.6f + i / 10f);

                    dictPosition.Add(GetAvatarData(), textForMerge);
                };

                yield return StartCoroutine(MergeAllAnatomyItem(true, combinCroppedCallback));
            }
            avatarEditorUI = avatarMenu;
            dictPose = dictPosition;
            work.Invoke();
        }

        /// <summary>
        /// Shows the loading screen, builds the output, then calls the after-save action and hides
        /// the loading screen.
        /// </summary>
        public void EndAvatarEditor()
        {
            LoadingManager.Instance.SetLoadingStatus(true, () => FillOutParameter(() => { actionAfterSave?.Invoke(); LoadingManager.Instance.SetLoadingStatus(false, null); }));
        }

        /// <summary>
        /// Writes a result to disk. A new or edited avatar becomes a project with its main PNG
        /// under Projects/&lt;id&gt;/Exports, and each version entry becomes a sub-project of it. A
        /// CreatVersion result becomes a sub-project of idAvatarParent. The PNG-saved event then
        /// fires with the parent project's id.
        /// </summary>
        public static void SaveAnatomyProject(EditionMode editMode, AvatarCreationOut creationData, string userPath)
        {
            string forderLocation;
            string projetId;
            if (editMode == EditionMode.NewAvatar || editMode == EditionMode.EditAvatar)
            {
                ProjectManager.Instance.CreateAvatarProject(userPath, creationData.avatarDataOut);
                forderLocation = Path.Combine(userPath, "Projects", creationData.avatarDataOut.id, "Exports");
                ExportManager.Instance.SaveTextureToPNGAuto(creationData.avatarDataOut.id, creationData.textureOut, forderLocation, true);

                // Deletes every other PNG in the export folder, keeping only <id>.png.
                DirectoryInfo dir = new DirectoryInfo(forderLocation);
                FileInfo[] info = dir.GetFiles("*.png");
                foreach (FileInfo f in info)
                {
                    if (f.Name != creationData.avatarDataOut.id + ".png")
                    {
                        f.Delete();
                    }
                }

                // A single copy is reused: each pass of the loop overwrites its parent id, data
                // and texture before saving.
                var creationDataVersion = GetCopyAvatarCreationOut(creationData);
                creationData.pathOut = Path.Combine(forderLocation, creationData.avatarDataOut.id + ".png");

                if (creationData.vertionData != null)
                {
                    foreach (var gameVersion in creationData.vertionData)
                    {
                        creationDataVersion.idAvatarParent = creationData.avatarDataOut.id;
                        creationDataVersion.avatarDataOut.id = (Guid.NewGuid().ToString().Substring(0, 6));
                        creationDataVersion.avatarDataOut = gameVersion.Key;
                        creationDataVersion.textureOut = gameVersion.Value;

                        SaveSubAnatomyProject(creationDataVersion, userPath, creationData.avatarDataOut.id);
                    }
                }
                projetId = creationData.avatarDataOut.id;
            }
            else
            {
                forderLocation = Path.Combine(new string[] { userPath, "Projects", creationData.avatarDataOut.id, "Version",
                                                             creationData.idAvatarParent, "Exports", creationData.avatarDataOut.id + ".png" });
                SaveSubAnatomyProject(creationData, userPath, creationData.idAvatarParent);
                creationData.pathOut = Path.Combine(forderLocation, creationData.avatarDataOut.id + ".png");

                projetId = creationData.idAvatarParent;
            }

            AvatarManager.instance.TriggerPngSavedEvent(projetId);

            Debug.Log("Save");
        }

        /// <summary>
        /// Creates the sub-project record and saves its PNG under
        /// Projects/&lt;parent&gt;/Version/&lt;id&gt;/Exports.
        /// </summary>
        public static void SaveSubAnatomyProject(AvatarCreationOut creationData, string userPath, string idAvatarProjectParent)
        {
            ProjectManager.Instance.CreateSubAvatarProject(userPath, idAvatarProjectParent, creationData.avatarDataOut);

            string forderLocation = Path.Combine(new string[] { userPath, "Projects", idAvatarProjectParent, "Version",
                                                                creationData.avatarDataOut.id, "Exports"});
            ExportManager.Instance.SaveTextureToPNGAuto(creationData.avatarDataOut.id, creationData.textureOut, forderLocation, true);

            Debug.Log("Save");
        }

        /// <summary>
        /// Only swaps the head asset and gives it two fixed shape colors; the skin color and mode
        /// stay as they are.
        /// </summary>
        public void changeDefaulteAnatomy()
        {
            List<Color> colorList = new List<Color>();
            colorList.Add(Color.cyan);
            colorList.Add(Color.green);
            changeAnatomy(AvatarManager.BodyPart.Head, 16, colorList);
        }
    }
}
