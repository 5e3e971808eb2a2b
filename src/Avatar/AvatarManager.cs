/*
 * Singleton that locates, unpacks and serves the avatar part assets. InitAvatarAssets may clear
 * the asset folder, then runs a coroutine that extracts the bundled zip from streaming assets when
 * the folder is missing, builds the cluster list and calls back to end loading. Lookups by body
 * part and id go through clustersList, and getSVGpath builds the Highres path of a part's file.
 * Static helpers choose which body parts to show or save for a mode. The static colour fields, set
 * in Awake and Start, tell AvatarClusterAssetData which shapes are editable and which are skin.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LightBuzz.Archiver;
using PELVOTIX.Utilities;
using UnityEngine;

namespace PELVOTIX.Avatar
{
    public class AvatarManager : MonoBehaviour
    {
        /// <summary>
        /// Chest, SittingPose and StandingPose form bodyElements; the other four are treated as
        /// head parts.
        /// </summary>
        public enum BodyPart
        {
            Head,
            Face,
            Accessory,
            FacialHair,
            Chest,
            SittingPose,
            StandingPose
        }
        /// <summary>
        /// Set by the first Awake; any later instance destroys its own component.
        /// </summary>
        public static AvatarManager instance = null;
        /// <summary>
        /// Resolved on each read under GameManager.RootPath; the setter is empty, so assigning has
        /// no effect.
        /// </summary>
        public string GlobalPath
        {
            get
            {
                return Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "AvatarAssets");
            }
            private set { }
        }

        
        private static readonly List<BodyPart> bodyElements = new List<BodyPart> { BodyPart.Chest, BodyPart.SittingPose, BodyPart.StandingPose };
        [SerializeField] private string clusterName = "Avatar";
        /// <summary>
        /// Multiplier that AvatarAnatomyItem.GetTexture2D applies to the export pixel size.
        /// </summary>
        [SerializeField] private float facteurExport = 2;
        [Tooltip("all the color palette")]
        [SerializeField] List<AvatarColorPallet> colorPallets;
        [SerializeField] public AvatarSourceDataList clustersList;
        public float FacteurExport { get { return facteurExport; } }

        

        /// <summary>
        /// Raised through TriggerPngSavedEvent with the id passed in.
        /// </summary>
        public static event AvatarActions OnPNGSaved;

        public delegate void AvatarActions(string id);

        private void Awake()
        {
            if (instance == null)
                instance = this;
            else
            {
                DestroyImmediate(this);
            }
            // Runs for every instance and replaces colorsNotEditable before any asset Init reads
            // it.
            FillColorsNotEditable();
        }

        private void Start()
        {
            // Sets the colour InitSkinShape compares against, so asset Init must run after this
            // Start.
            ColorUtility.TryParseHtmlString("#D08B5B", out initialSkinColor);
        }

        public void InitAvatarAssets()
        {
            if (Directory.Exists(Path.Combine(GameManager.RootPath, "PELVOTIXProjects")))
            {
                // Only the deletion depends on the upgrade flag; the coroutine starts whenever the
                // projects folder exists, and never when it does not.
                if(GameManager.Instance.avatarAssetUpgrade)
                    if (Directory.Exists(GlobalPath))
                    {
                        Directory.Delete(GlobalPath, true);
                    }

                    // The callback ends the loading status and, on mobile, shows the mobile
                    // pop-up.
                    StartCoroutine(InitializeAvatarAssets(() => 
                        {
                            LoadingManager.Instance.SetLoadingStatus(false);
                            if (GameManager.IsMobileVersion)
                                GameManager.Instance.HandlePopUpMobile();
                        }
                        ));
            }
        }

        private IEnumerator InitializeAvatarAssets(Action callback = null)
        {
            var file = new FileInfo(Path.Combine(Application.streamingAssetsPath, clusterName + ".zip"));

            // Extraction happens only when GlobalPath is missing, so a fresh copy is unpacked
            // after an upgrade deletion and otherwise the existing files are kept.
            if (file.Extension == ".zip" && !Directory.Exists(GlobalPath))
            {
                DirectoryInfo result = Directory.CreateDirectory(GlobalPath);
                Archiver.Decompress(file, result, false);
            }

            // All the work, including the callback, runs before the first yield, so it completes
            // in the frame the coroutine starts.
            if (clustersList == null)
            {
                this.InitClusterList();
            }
            callback?.Invoke();
            yield return null;
        }

        public void InitClusterList()
        {
            this.clustersList = new AvatarSourceDataList();
            // Reads every body part's Cluster.xml and initialises its assets, parsing each SVG.
            this.clustersList.UpdateClusters();
        }

        public List<AvatarClusterAssetData> getAllElemForClusterList(BodyPart avatarElement)
        {
            if (this.clustersList == null)
            {
                this.InitClusterList();
            }
            // Creates the list on first use; the returned list is a copy, but its asset objects
            // are shared.
            return this.clustersList.getListAvatarElement(avatarElement);
        }


       
        public string getSVGpath(BodyPart avatarElement, int id)
        {
            AvatarClusterAssetData asset = GetAssetByIdInClustersList(avatarElement, id);
            return getSVGpath(avatarElement, asset);
        }

        public string getSVGpath(BodyPart avatarElement, AvatarClusterAssetData avatarClusterAsset)
        {
            // For example, Head with the file a.svg gives GlobalPath/Head/Highres/a.svg. A
            // non-.svg extension is only logged and the path is still returned.
            string file = Path.Combine(GlobalPath, avatarElement.ToString(), "Highres", avatarClusterAsset.filename);
            if (Path.GetExtension(file) != ".svg")
            {
                Debug.LogError("file is not svg file in : " + file);
            }
            return Path.Combine(GlobalPath, avatarElement.ToString(), "Highres", avatarClusterAsset.filename);
        }

        public AvatarClusterAssetData GetAssetByIdInClustersList(BodyPart avatarElement, int id)
        {
            // Unlike getAllElemForClusterList, this does not create clustersList; it returns null
            // when the part or id is not found.
            return this.clustersList.getAssetById(avatarElement, id);
        }

        public bool AssetExist(BodyPart avatarElement, int id)
        {
            if(GetAssetByIdInClustersList(avatarElement, id) != null)
            {
                return true;
            }
            return false;
        }

        public static List<BodyPart> GetBodyElements()
        {
            return bodyElements;
        }

        public static bool IsBodyElement(BodyPart avatarElement)
        {
            return bodyElements.Contains(avatarElement);
        }

        public static List<BodyPart> GetBodyPartToActivate(BodyPart mode)
        {
            // Holds all seven parts in enum order. Head and the other head parts get the four head
            // parts (Head, Face, Accessory, FacialHair), while Chest, SittingPose and StandingPose
            // get all seven.
            List<BodyPart> listOrder = Enum.GetValues(typeof(BodyPart)).Cast<BodyPart>().ToList();
            switch (mode)
            {
                case BodyPart.Head:
                    listOrder.RemoveAll(part => IsBodyElement(part));
                    return listOrder;
                case BodyPart.Chest:
                    return listOrder;
                case BodyPart.SittingPose:
                    return listOrder;
                case BodyPart.StandingPose:
                    return listOrder;
                default:
                    listOrder.RemoveAll(part => IsBodyElement(part));
                    return listOrder;
            }
        }

        public static List<BodyPart> GetOrderBodyPartToSave(BodyPart mode)
        {
            // A body mode comes first, then the head parts in a fixed order. Chest gives Chest,
            // Head, Face, FacialHair, Accessory, and Face gives Head, Face, FacialHair, Accessory.
            List<BodyPart> listOrder = new List<BodyPart>();

            if (IsBodyElement(mode))
            {
                listOrder.Add(mode);
            }
            listOrder.Add(BodyPart.Head);
            listOrder.Add(BodyPart.Face);
            listOrder.Add(BodyPart.FacialHair);
            listOrder.Add(BodyPart.Accessory);

            return listOrder;
        }

        private static void FillColorsNotEditable()
        {
            // The list holds black, white, the default Color value and one parsed colour; shapes
            // in any of these colours are never editable.
            Color STDcolor = new Color();
            ColorUtility.TryParseHtmlString("#FF6C6C", out STDcolor);
            colorsNotEditable = new List<Color>{Color.black, Color.white, new Color(), STDcolor };
        }

        public static Color initialSkinColor;

        /// <summary>
        /// Holds black and white until Awake replaces it with the full list.
        /// </summary>
        public static List<Color> colorsNotEditable = new List<Color> { Color.black, Color.white };

        public AvatarColorPallet GetColorPallet(BodyPart avatarElement = BodyPart.Accessory)
        {
            // The argument is not used; the first palette is returned whatever part is asked for.
            return this.colorPallets[0];
        }

        public void TriggerPngSavedEvent(string idRefresh)
        {
            OnPNGSaved(idRefresh);
        }
    }
}
