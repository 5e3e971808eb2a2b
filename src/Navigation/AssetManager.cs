/*
 * Keeps two image catalogues and the cluster list built on top of them. The global catalogue lives
 * in GlobalAssets.bin under GlobalPath and is filled from cluster folders unpacked from zip
 * archives. The local catalogue lives in LocalAssets.bin inside the open project's LocalAssets
 * folder and is filled from picked files, textures or remotely fetched images. Start loads the
 * global catalogue, imports any missing core cluster archives from streaming assets one after
 * another, and then rebuilds clustersList from the online corpus list and each folder's
 * Cluster.xml. Project open and close events reload, save and release the local catalogue. The
 * static AssetEvent delegates tell listeners when a catalogue or the cluster list has changed, and
 * the fields isAddingAssets, isImportingCoreClusters, isUpdatingCoreClusters and importedCorpus
 * coordinate the coroutines that change them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml;
using LightBuzz.Archiver;
using PELVOTIX.Drawings;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using UnityEngine.Networking;
using SFB;

namespace PELVOTIX.Navigation
{
    /// <summary>
    /// Used through the static instance field; most entry points read and write the two
    /// dictionaries and clustersList shared by every import path below.
    /// </summary>
    public class AssetManager : MonoBehaviour
    {

        /// <summary>
        /// Parameterless callback type shared by all the static change notifications of this
        /// component.
        /// </summary>
        public delegate void AssetEvent();

        /// <summary>
        /// Invoked after the local catalogue is loaded and after local entries are added, rewritten
        /// or removed, so listeners can rebuild views of localAssetsDictionary.
        /// </summary>
        public static AssetEvent OnLocalAssetUpdated;
        /// <summary>
        /// Invoked by InitialiseLocalAssets right after OnLocalAssetUpdated, and only when a user
        /// and a project are active.
        /// </summary>
        public static AssetEvent OnProjectInitialized;
        /// <summary>
        /// Invoked at the end of UpdateClusters, once clustersList has been rebuilt from online and
        /// on-disk data.
        /// </summary>
        public static AssetEvent OnClustersUpdated;
        public static AssetEvent OnClustersOnlineUpdated;
        /// <summary>
        /// Invoked by RemoveLocalAsset after the entry and its file are gone and the catalogue is
        /// saved, before OnLocalAssetUpdated.
        /// </summary>
        public static AssetEvent OnAssetRemoved;

        //Singleton instance
        public static AssetManager instance;

        /// <summary>
        /// After UpdateClusters the order is: core clusters in coreClusters order, then online
        /// corpus entries, then other local clusters; folder imports append to the end.
        /// </summary>
        public List<ClusterSourceData> clustersList;

        /// <summary>
        /// Global catalogue keyed by asset Guid; sourceAdress and thumbnailAdress are relative to
        /// GlobalPath, for example "&lt;cluster&gt;/Highres/&lt;name&gt;.png". Written to
        /// GlobalAssets.bin by SaveGlobalAssets.
        /// </summary>
        public Dictionary<Guid, AssetSourceData> globalAssetsDictionary;

        /// <summary>
        /// Catalogue of the open project; sourceAdress is a file name relative to LocalPath.
        /// Loading from LocalAssets.bin replaces the whole dictionary object.
        /// </summary>
        [SerializeField]
        public Dictionary<Guid, AssetSourceData> localAssetsDictionary;
        //Max asset size to keep memory small
        [SerializeField]
        private int maxAssetSize = 4 * 1024 * 1024;
        /// <summary>
        /// Longest side in pixels of generated thumbnails: the factor is maxThumbnailSize /
        /// max(width, height), so a 1600x800 image with 160 gives 0.1 and a 160x80 thumbnail.
        /// </summary>
        [SerializeField]
        private int maxThumbnailSize = 160;
        /// <summary>
        /// Local asset limit read by Slots; a negative value means no limit.
        /// </summary>
        [SerializeField]
        private int maxLocalAsset = -1;
        /// <summary>
        /// Names that are both the zip file name in streaming assets and the folder name under
        /// GlobalPath; these clusters are imported at start when their folder is missing and are
        /// listed first.
        /// </summary>
        [SerializeField]
        private List<string> coreClusters;
        /// <summary>
        /// Base of the IIIF image request built in ImportAssetsFromGallica; the ark identifier and
        /// the region, size, rotation and format segments are appended to it.
        /// </summary>
        [SerializeField]
        private string iiifUrl = "https://gallica.bnf.fr/iiif/";

        /// <summary>
        /// Both managers are cached in Start; IsProjectActive reads them, so it needs Start to have
        /// run.
        /// </summary>
        ProjectManager pm;
        UserManager um;

        ExtensionFilter[] imageExtensionFilter;
        ExtensionFilter[] zipExtensionFilter;

        /// <summary>
        /// Shared guard for both AddLocalAssetsAsync overloads: a call made while another is
        /// running waits one frame and ends without importing or calling its callback.
        /// </summary>
        bool isAddingAssets = false;

        /// <summary>
        /// Set when a folder import begins while importedCorpus is above zero; while still true at
        /// the end of that import, ImportClusterFromArchiveAsync does not run its callback.
        /// </summary>
        bool isUpdatingCoreClusters = false;
        /// <summary>
        /// Polled by InitializeCoreClusterAsync to wait for one core import to finish; cleared by
        /// that import's callback.
        /// </summary>
        bool isImportingCoreClusters = false;
        /// <summary>
        /// Number of core cluster imports started and not yet finished; incremented by
        /// InitializeCoreClusterAsync and decremented at the end of AddClusterFromFolderAsync.
        /// </summary>
        int importedCorpus = 0;

        /// <summary>
        /// Core import coroutines still pending; each one removes itself in its completion
        /// callback.
        /// </summary>
        List<IEnumerator> importStack = new List<IEnumerator>();


        /// <summary>
        /// Remaining local capacity: with maxLocalAsset 10 and 7 entries it returns 3, with 12
        /// entries it returns 0 (clamped), and -1 means unlimited.
        /// </summary>
        public int Slots
        {
            get
            {
                if (maxLocalAsset >= 0)
                {
                    return Mathf.Max(0, (maxLocalAsset - localAssetsDictionary.Count));
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Folder holding every unpacked cluster and GlobalAssets.bin; the setter is empty, so the
        /// path is always computed from GameManager.RootPath.
        /// </summary>
        public string GlobalPath
        {
            get
            {
                return Path.Combine(GameManager.RootPath, "PELVOTIXProjects", "GlobalAssets");
            }
            private set { }
        }

        /// <summary>
        /// When a comic project is selected this creates the LocalAssets folder if it is missing,
        /// so reading the path has a side effect; otherwise it returns an empty string and combined
        /// paths end up relative.
        /// </summary>
        public string LocalPath
        {
            get
            {
                if (ProjectManager.Instance.isComicProjectSelected)
                {
                    string localAssetsPath = Path.Combine(ProjectManager.Instance.ActiveProjectPath, "LocalAssets");
                    if (!Directory.Exists(localAssetsPath))
                    {
                        Directory.CreateDirectory(localAssetsPath);
                    }
                    return Path.Combine(ProjectManager.Instance.ActiveProjectPath, "LocalAssets");
                }
                else
                {
                    return "";
                }
            }
            private set { }
        }

        /// <summary>
        /// Unity creates the component itself; the private constructor keeps other code from
        /// calling new on it.
        /// </summary>
        private AssetManager()
        {

        }

        /// <summary>
        /// The first component to wake becomes the singleton. Both catalogues and the cluster list
        /// start empty here; Start then replaces the global catalogue with the one on disk.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                DestroyImmediate(this);
            }
            localAssetsDictionary = new Dictionary<Guid, AssetSourceData>();
            globalAssetsDictionary = new Dictionary<Guid, AssetSourceData>();
            clustersList = new List<ClusterSourceData>();

            imageExtensionFilter = new[] {
                new ExtensionFilter("Image Files", "png","jpg","jpeg"),
            };
            zipExtensionFilter = new[] {
                new ExtensionFilter("Zip Files", "zip","tar")
            };

            importStack = new List<IEnumerator>();
        }

        // Use this for initialization
        void Start()
        {
            // Global assets are set up before the project event handlers are attached, so the core
            // cluster import is already queued when a project opens.
            InitialiseGlobalAssets();
            // Opening a project reloads the local catalogue from that project's LocalAssets.bin.
            ProjectManager.OnProjectOpened += delegate (ComicData a)
            {
                UpdateLocalAssets();
            };
            // On close the catalogue is written first and the entries' memory released afterwards,
            // so the saved file reflects the entries as they were before Clear ran on them.
            ProjectManager.OnProjectClosed += delegate (ComicData a)
            {
                
                SaveLocalAssets();
                ClearLocalAssetMemory();
            };

            // These references must be set before IsProjectActive is used by SaveLocalAssets,
            // InitialiseLocalAssets or OnDestroy.
            pm = ProjectManager.Instance;
            um = UserManager.Instance;
        }

        /// <summary>
        /// Both catalogues are written when the component is destroyed. The local catalogue is
        /// written only while a user and a project are active. A duplicate destroyed in Awake
        /// writes nothing.
        /// </summary>
        void OnDestroy()
        {
            if (instance != this) return;
            SaveGlobalAssets();
            if (IsProjectActive())
            {
                SaveLocalAssets();
            }
        }

        /// <summary>
        /// Reports whether the global catalogue file exists; it does not read or check its
        /// contents.
        /// </summary>
        bool VerifyGlobalAssets()
        {
            if (File.Exists(Path.Combine(GlobalPath, "GlobalAssets.bin")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When the PELVOTIXProjects root exists, GlobalPath is created if missing, or deleted with
        /// all clusters when the upgrade flag is set. After deletion the catalogue file is gone, so
        /// the dictionary starts empty and every core cluster folder is missing and gets imported
        /// again.
        /// </summary>
        private void InitialiseGlobalAssets()
        {
            if (Directory.Exists(Path.Combine(GameManager.RootPath, "PELVOTIXProjects")))
            {
                if (!Directory.Exists(GlobalPath))
                {
                    Directory.CreateDirectory(GlobalPath);
                }
                else if (GameManager.Instance.globalAssetUpgrade)
                {
                    Directory.Delete(GlobalPath, true);
                }
            }

            // A missing catalogue file gives an empty dictionary rather than an error; a file that
            // exists replaces the dictionary built in Awake.
            if (File.Exists(Path.Combine(GlobalPath, "GlobalAssets.bin")))
            {
                SerialisationManager.LoadBinary(Path.Combine(GlobalPath, "GlobalAssets.bin"), out globalAssetsDictionary);
            }
            else
            {
                globalAssetsDictionary = new Dictionary<Guid, AssetSourceData>();
            }
            // Core clusters are imported only once the loading screen reports it is shown; when
            // they are done, avatar assets are initialised and, on mobile, the pop-up is shown.
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                StartCoroutine(InitializeCoreClusterAsync(() =>
                {
                    PELVOTIX.Avatar.AvatarManager.instance.InitAvatarAssets();
                    if (GameManager.IsMobileVersion)
                    {
                        GameManager.Instance.HandlePopUpMobile();
                    }
                }));
            });
        }

        /// <summary>
        /// Overwrites GlobalAssets.bin with the whole dictionary; callers run it after every
        /// cluster import.
        /// </summary>
        void SaveGlobalAssets()
        {
            SerialisationManager.SaveBinary(Path.Combine(GlobalPath, "GlobalAssets.bin"), globalAssetsDictionary);
        }

        /// <summary>
        /// Looks the id up and builds a new AssetSourceData from the stored entry through its copy
        /// constructor, returning that new object's Texture rather than the stored entry's.
        /// </summary>
        public Texture2D GetGlobalAssetTexture(Guid id)
        {
            Debug.Log("Get Global Asset Texture");
            globalAssetsDictionary.TryGetValue(id, out AssetSourceData globalAsset);
            var newGlobalAssetData = new AssetSourceData(globalAsset);
            return newGlobalAssetData.Texture;
        }

        #region Clusters management

        /// <summary>
        /// Starts the loading screen and clears clustersList, asks the API for the online corpus
        /// list, adds an entry per online corpus, then scans GlobalPath for local Cluster.xml
        /// files. The loading status is not turned off here.
        /// </summary>
        public void UpdateClusters()
        {
            LoadingManager.Instance.SetLoadingStatus(true);
            clustersList = new List<ClusterSourceData>();
            // One slot per core cluster name, indexed like coreClusters, so core clusters can be
            // put first in a fixed order however the directories are listed.
            ClusterSourceData[] tempSort = new ClusterSourceData[coreClusters.Count];
            var GlobalAssetsInfos = new DirectoryInfo(GlobalPath);

            // Runs only from inside the online request callback, so local clusters are always
            // added after the online entries.
            Action UpdateLocalClusters = () =>
            {
                foreach (DirectoryInfo item in GlobalAssetsInfos.GetDirectories())
                {
                    if (File.Exists(Path.Combine(item.FullName, "Cluster.xml")))
                    {
                        try
                        {
                            ClusterSourceData data;
                            SerialisationManager.Load(Path.Combine(item.FullName, "Cluster.xml"), out data);
                            if (data.onlineCluster) //Cluster Xml from Pelvotix Website
                            {
                                continue;
                            }
                            else if (coreClusters.Contains(item.Name))
                            {
                                // A core cluster takes the slot matching its position in
                                // coreClusters; for example with ["A","B"] folder "B" goes to slot
                                // 1.
                                int index = coreClusters.IndexOf(item.Name);
                                tempSort[index] = data;
                            }
                            else
                            {
                                // Local clusters that are neither online nor core go after the
                                // online entries already in the list.
                                clustersList.Add(data);
                            }
                        }
                        catch (Exception e)
                        {
                            // A Cluster.xml that fails to load is logged and the folder is left
                            // out of the list; the scan goes on with the next folder.
                            Debug.Log("Failed to import Corpus, XML not valid");
                        }
                    }
                }
                // Core clusters are placed first, in coreClusters order. A core cluster that is
                // not found on disk is left out.
                clustersList.InsertRange(0, tempSort.Where(cluster => cluster != null));
                OnClustersUpdated?.Invoke();
            };

            // The callback gets null when the list is unavailable; then only the local scan runs.
            ApiServices.Instance.GetListOnlineCorpus((corpus) =>
            {
                if (corpus != null)
                {
                    corpus.ForEach((c) =>
                    {
                        ClusterSourceData newcluster = new ClusterSourceData();
                        newcluster.name = c.title;
                        // The corpus title is used as a folder name under GlobalPath;
                        // IsPathInsideFolder rejects titles that resolve outside it, for example
                        // one containing "..". A downloaded corpus uses its Cluster.xml data and
                        // keeps the online record on it.
                        if (IsPathInsideFolder(instance.GlobalPath, Path.Combine(instance.GlobalPath, c.title)) && File.Exists(Path.Combine(instance.GlobalPath, c.title, "Cluster.xml")))
                        {
                            ClusterSourceData tmp = null;
                            SerialisationManager.Load(Path.Combine(instance.GlobalPath, c.title, "Cluster.xml"), out tmp);
                            tmp.onlineData = c;
                            newcluster = tmp;
                        }
                        else
                        {
                            // Not downloaded yet: a placeholder with only a name and the online
                            // record, with no assets list, which is what getListNewOnlineCorpus
                            // selects.
                            newcluster.onlineCluster = true;
                            newcluster.onlineData = c;
                        }
                        clustersList.Add(newcluster);
                    });
                }
                UpdateLocalClusters();
            });
        }

        /// <summary>
        /// Asks the user for an archive and uses only the first path; blank or cancelled picks do
        /// nothing. After the import the loading screen is closed and the cluster list rebuilt.
        /// </summary>
        public void ImportNewCluster()
        {
            FileImportManager.instance.ImportZip((string[] paths) =>
            {
                if (paths != null && paths.Length > 0 && !string.IsNullOrWhiteSpace(paths[0]))
                {
                    LoadingManager.Instance.SetLoadingStatus(true, () =>
                    {
                        StartCoroutine(ImportClusterFromArchiveAsync(paths, true, true, () =>
                        {
                            LoadingManager.Instance.SetLoadingStatus(false);
                            UpdateClusters();
                        }));

                    });
                }
            });
        }

        /// <summary>
        /// Same import as ImportNewCluster for paths the caller already has; it does not close the
        /// loading screen itself, and the caller's callback runs after UpdateClusters has been
        /// started.
        /// </summary>
        public void ImportNewClusterFromPath (string[] paths, Action callback = null)
        {
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                StartCoroutine(ImportClusterFromArchiveAsync(paths, false, true, () =>
                {
                    UpdateClusters();
                    if (callback != null)
                    {
                        callback();
                    }
                }));

            });
        }

        #endregion

        #region Local assets management

        /// <summary>
        /// True only when a user and project are active and LocalAssets.bin exists in the project
        /// folder.
        /// </summary>
        bool VerifyLocalAssets()
        {
            if (IsProjectActive())
            {
                if (File.Exists(Path.Combine(LocalPath, "LocalAssets.bin")))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Calls Clear on each entry but keeps the entries in the dictionary; ToList makes a
        /// snapshot of the pairs before iterating.
        /// </summary>
        public void ClearLocalAssetMemory()
        {
            localAssetsDictionary.ToList().ForEach((item) =>
            {
                item.Value.Clear();
            });
        }

        /// <summary>
        /// Does nothing without an active user and project. Otherwise it loads LocalAssets.bin, or
        /// creates an empty catalogue and writes it at once so the file exists for later loads,
        /// then raises both events.
        /// </summary>
        private void InitialiseLocalAssets()
        {
            if (IsProjectActive())
            {
                if (!Directory.Exists(LocalPath))
                {
                    Directory.CreateDirectory(LocalPath);
                }

                if (File.Exists(Path.Combine(LocalPath, "LocalAssets.bin")))
                {
                    SerialisationManager.LoadBinary(Path.Combine(LocalPath, "LocalAssets.bin"), out localAssetsDictionary);
                }
                else
                {
                    localAssetsDictionary = new Dictionary<Guid, AssetSourceData>();
                    SerialisationManager.SaveBinary(Path.Combine(LocalPath, "LocalAssets.bin"), localAssetsDictionary);
                }

                if (OnLocalAssetUpdated != null) OnLocalAssetUpdated();

                OnProjectInitialized?.Invoke();
            }
        }

        /// <summary>
        /// Writes nothing without an active project. Reading LocalPath creates the folder when a
        /// comic project is selected, so in that case the Exists check passes.
        /// </summary>
        public void SaveLocalAssets()
        {
            if (IsProjectActive())
            {
                if (Directory.Exists(LocalPath))
                {
                    SerialisationManager.SaveBinary(Path.Combine(LocalPath, "LocalAssets.bin"), localAssetsDictionary);
                }
            }
        }

        /// <summary>
        /// Throws when the id has no local entry, unlike the global lookup, which builds a copy
        /// instead.
        /// </summary>
        public Texture2D GetLocalAssetTexture(Guid id)
        {
            if (localAssetsDictionary.TryGetValue(id, out AssetSourceData localAsset))
            {
                return localAsset.Texture;
            }
            else
            {
                throw new Exception("texture not founded");
            }
        }

        /// <summary>
        /// Membership is tested with ContainsValue, which uses the equality of AssetSourceData; the
        /// texture returned is the one on the object passed in.
        /// </summary>
        public Texture2D GetLocalAssetTexture(AssetSourceData asset)
        {
            if (localAssetsDictionary.ContainsValue(asset))
            {
                return asset.Texture;
            }
            else
            {
                throw new Exception("texture not founded");
            }
        }

        /// <summary>
        /// Overwrites the asset's file with the new texture as PNG and notifies listeners; the
        /// entry's in-memory Texture and LocalAssets.bin are not touched. Returns false for an
        /// unknown id.
        /// </summary>
        public bool ChangeLocalAssetTexture(Guid id, Texture2D newTexture)
        {
            if (localAssetsDictionary.TryGetValue(id, out AssetSourceData localAsset))
            {
                ChangeAssetFile(Path.Combine(LocalPath, localAsset.sourceAdress), newTexture);
                OnLocalAssetUpdated();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Reloads from disk, so when LocalAssets.bin exists any in-memory entries not yet saved
        /// are replaced.
        /// </summary>
        public void UpdateLocalAssets()
        {
            InitialiseLocalAssets();
        }

        /// <summary>
        /// With a limit set, picking more files than free slots only shows a toast: for example
        /// Slots 3 and 5 paths imports nothing. Slots -1 skips the check.
        /// </summary>
        public void ImportNewLocalAsset()
        {
            FileImportManager.instance.ImportImages((string[] paths) =>
            {
                if (instance.Slots >= 0 && instance.Slots < paths.Length)
                {
                    ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_too_many_images"), ToastManager.ToastStyle.Alert);
                    return;
                }

                if (paths != null && paths.Length > 0 && !string.IsNullOrWhiteSpace(paths[0]))
                {
                    LoadingManager.Instance.SetLoadingStatus(true, () =>
                    {
                        StartCoroutine(AddLocalAssetsAsync(paths));
                    });
                }

            });
        }

        /// <summary>
        /// Each item is object[] { texture, file name, title, author, ark URL, ark id }; items of
        /// another shape are skipped but still counted for progress. For each item a
        /// 1024-pixel-wide image is requested, then the ark URL with "/medres", and when both fail
        /// the supplied texture is kept. The image is saved as PNG under LocalPath, and
        /// LocalAssets.bin is not written here.
        /// </summary>
        public IEnumerator ImportAssetsFromGallica(List<object[]> GallicaImages, Action callback = null)
        {
            LoadingManager.Instance.SetLoadingStatus(true);
            int totalAsset = GallicaImages.Count;
            int progress = 0;
            LoadingManager.Instance.SetLoadingProgress(((float)progress) / (float)totalAsset);
            foreach (object[] imageDatas in GallicaImages)
            {
                if (imageDatas.Length >= 6 && imageDatas[0] is Texture2D && imageDatas[1] is string && imageDatas[2] is string && imageDatas[3] is string && imageDatas[4] is string && imageDatas[5] is string)
                {
                    var AssetContent = imageDatas[0] as Texture2D;
                    var AssetName = imageDatas[1] as string;
                    var AssetTitle = imageDatas[2] as string;
                    var AssetAuthor = imageDatas[3] as string;
                    var AssetArkUrl = imageDatas[4] as string;
                    string AssetArk = imageDatas[5] as string;
                    // Aspect ratio from the supplied texture: an 800x1200 image gives 0.667, so
                    // the request asks for 1024 by 1536.
                    float AssetRatio = ((float)AssetContent.width) / AssetContent.height;
                    // The int cast truncates, so 1024 / 0.75 gives 1365 rather than 1365.33.
                    int height = (int)(1024 / AssetRatio);
                    int width = 1024;
                    string uri = iiifUrl + AssetArk + "/f1/full/" + width + "," + height + "/0/native.jpg";
                    UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(uri);
                    yield return imageRequest.SendWebRequest();
                    // Any network or HTTP error on the IIIF request falls back to the ark URL's
                    // medium-resolution image.
                    if (imageRequest.isNetworkError || imageRequest.isHttpError)
                    {
                        uri = AssetArkUrl + "/medres";
                        imageRequest = UnityWebRequestTexture.GetTexture(uri);
                        yield return imageRequest.SendWebRequest();
                        if (!(imageRequest.isNetworkError || imageRequest.isHttpError))
                        {
                            AssetContent = ((DownloadHandlerTexture)imageRequest.downloadHandler).texture;
                        }
                    }
                    else
                    {
                        AssetContent = ((DownloadHandlerTexture)imageRequest.downloadHandler).texture;
                    }

                    AssetSourceData newAsset = new AssetSourceData();
                    newAsset.Texture = AssetContent;
                    newAsset.id = Guid.NewGuid();
                    newAsset.isGallica = true;

                    newAsset.author = AssetAuthor;
                    newAsset.title = AssetTitle;
                    newAsset.arklink = AssetArkUrl;

                    var pngImage = AssetContent.EncodeToPNG();
                    var nameAsset = AssetName + ".png";
                    newAsset.sourceAdress = nameAsset;

                    // An existing file with the same name means the item was imported before:
                    // nothing is written and no catalogue entry is added.
                    if (!File.Exists(Path.Combine(instance.LocalPath, nameAsset)))
                    {
                        File.WriteAllBytes(Path.Combine(instance.LocalPath, nameAsset), pngImage);
                        localAssetsDictionary.Add(newAsset.id, newAsset);
                    }
                    else
                    {
                        Debug.Log("asset already imported");
                    }

                    yield return null;
                }
                // Progress advances for every item, including skipped ones, so it reaches 1 after
                // the last item.
                ++progress;
                LoadingManager.Instance.SetLoadingProgress(((float)progress) / (float)totalAsset);
                yield return null;
            }
            // Listeners are notified, the caller's callback runs, and only then is the loading
            // screen closed.
            if (OnLocalAssetUpdated != null) OnLocalAssetUpdated();
            callback?.Invoke();
            LoadingManager.Instance.SetLoadingStatus(false);
            yield return null;
        }

        /// <summary>
        /// Removes the entry by the id stored on the passed data.
        /// </summary>
        public void RemoveLocalAsset(AssetSourceData AssetData)
        {
            RemoveLocalAsset(AssetData.id);
        }
        /// <summary>
        /// For a known id: destroys the texture, removes the entry, deletes the file when present,
        /// saves the catalogue, then raises OnAssetRemoved, OnLocalAssetUpdated and a toast. An
        /// unknown id is only logged.
        /// </summary>
        public void RemoveLocalAsset(Guid AssetId)
        {
            if (localAssetsDictionary.TryGetValue(AssetId, out AssetSourceData localAsset))
            {
                Destroy(localAsset.Texture);

                localAssetsDictionary.Remove(AssetId);
                if (File.Exists(Path.Combine(LocalPath, localAsset.sourceAdress)))
                {
                    File.Delete(Path.Combine(LocalPath, localAsset.sourceAdress));
                }

                SaveLocalAssets();
                OnAssetRemoved?.Invoke();
                OnLocalAssetUpdated?.Invoke();
                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_image_deletion"));
            }
            else
            {
                Debug.Log("Asset not founded");
            }
        }

        #endregion

        #region About Projects

        /// <summary>
        /// A project counts as active only while both a user and a comic project are set.
        /// </summary>
        bool IsProjectActive()
        {
            return (um.ActiveUser != null && pm.activeComicProject != null);
        }

        /// <summary>
        /// Copies each picked file into the project through AddAssetFile under a fresh Guid name
        /// and stores the returned "&lt;unix seconds&gt;_&lt;guid&gt;.png" name as sourceAdress. It
        /// yields one frame per file, then notifies, shows a singular or plural toast, saves the
        /// catalogue, calls back and releases the guard.
        /// </summary>
        public IEnumerator AddLocalAssetsAsync(string[] paths, Action callBack = null)
        {
            if (isAddingAssets) {
                yield return null;
                yield break;
            }

            isAddingAssets = true;

            // Float count so progress divides as a fraction: with 4 paths it reports 0, 0.25, 0.5,
            // 0.75, 1.
            float assetNb = paths.Length;
            int assetCount = 0;
            LoadingManager.Instance.SetLoadingProgress(assetCount / assetNb);
            
            foreach (string path in paths)
            {

                AssetSourceData newAssetSource = new AssetSourceData
                {
                    id = Guid.NewGuid()
                };

                var newFileName = (newAssetSource.id.ToString() + ".png");
                int i = 1;
                while (File.Exists(newFileName))
                {
                    newFileName = newAssetSource.id.ToString() + "(" + i + ").png";
                    i += 1;
                }

                // AddAssetFile already returns a bare file name, which is stored unchanged here.
                var newAssetPath = AddAssetFile(path, newFileName);

                newAssetSource.sourceAdress = newAssetPath;

                localAssetsDictionary.Add(newAssetSource.id, newAssetSource);
                yield return null;
                LoadingManager.Instance.SetLoadingProgress(++assetCount / assetNb);
            }

            if (OnLocalAssetUpdated != null) OnLocalAssetUpdated();

            // An empty paths array shows no toast but still saves and calls back.
            if (paths.Length > 1)
            {
                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_images"));
            }
            else if (paths.Length == 1)
            {
                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_image"));
            }

            SaveLocalAssets();

            if (callBack != null) callBack();

            isAddingAssets = false;
            yield return null;
        }

        /// <summary>
        /// Blocking variant: each entry needs at least { path, author, title }; shorter entries are
        /// skipped without notice. It shows no progress or toast and saves once at the end.
        /// </summary>
        public void AddLocalAssets(List<string[]> assetDatas)
        {
            Debug.Log("Add Local Assets SYNC");
            foreach (string[] imageData in assetDatas)
            {
                if (imageData.Length >= 3)
                {
                    AssetSourceData newAssetSource = new AssetSourceData
                    {
                        id = Guid.NewGuid(),
                        author = imageData[1],
                        title = imageData[2]
                    };

                    var newFileName = (newAssetSource.id.ToString() + ".png");
                    int i = 1;
                    while (File.Exists(newFileName))
                    {
                        newFileName = newAssetSource.id.ToString() + "(" + i + ").png";
                        i += 1;
                    }

                    var newAssetPath = AddAssetFile(imageData[0], newFileName);
                    // GetFileName keeps only the name part of AddAssetFile's result, matching the
                    // relative sourceAdress rule of the local catalogue.
                    newAssetSource.sourceAdress = Path.GetFileName(newAssetPath);

                    localAssetsDictionary.Add(newAssetSource.id, newAssetSource);
                }
            }

            if (OnLocalAssetUpdated != null) OnLocalAssetUpdated();

            SaveLocalAssets();
        }

        /// <summary>
        /// Each entry needs at least { path, author, title, ark link }; an optional fifth element
        /// is a global asset Guid whose bubbleData is copied. Shorter entries are skipped without
        /// moving progress, while the toast is chosen from the count of entries passed, not of
        /// those imported.
        /// </summary>
        public IEnumerator AddLocalAssetsAsync(List<string[]> assetDatas, Action callBack = null)
        {
            if (isAddingAssets) {
                yield return null;
                yield break;
            }

            isAddingAssets = true;

            float assetNb = assetDatas.Count;
            int assetCount = 0;

            foreach (string[] imageData in assetDatas)
            {
                if (imageData.Length >= 4)
                {
                    AssetSourceData newAssetSource = new AssetSourceData
                    {
                        id = Guid.NewGuid(),
                        author = imageData[1],
                        title = imageData[2]
                    };

                    // A non-empty ark link marks the asset as coming from the remote library.
                    if(imageData[3] != "")
                    {
                        newAssetSource.arklink = imageData[3];
                        newAssetSource.isGallica = true;
                    }

                    // The all-zero Guid and unparsable text are ignored; otherwise the bubble data
                    // is taken from a copy of the global entry.
                    if (imageData.Length > 4 && imageData[4] != "" && Guid.TryParse(imageData[4], out Guid id) && id != default)
                    {
                        AssetSourceData assetSourceData;
                        globalAssetsDictionary.TryGetValue(id, out assetSourceData);
                        AssetSourceData globalAsset = new AssetSourceData(assetSourceData);
                        newAssetSource.bubbleData = globalAsset == null ? null : globalAsset.bubbleData;
                    }

                    var newAssetPath = AddAssetFile(imageData[0], newAssetSource.id.ToString() + ".png");

                    newAssetSource.sourceAdress = Path.GetFileName(newAssetPath);

                    localAssetsDictionary.Add(newAssetSource.id, newAssetSource);
                    // Here progress is reported before the frame yield, whereas the string[]
                    // overload reports after it.
                    LoadingManager.Instance.SetLoadingProgress(++assetCount / assetNb);
                    yield return null;
                }
            }

            if (OnLocalAssetUpdated != null) OnLocalAssetUpdated();

            SaveLocalAssets();

            // The callback runs after saving and before the toast, unlike the string[] overload,
            // where it runs after the toast.
            callBack?.Invoke();

            if (assetDatas.Count > 1)
            {
                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_images"));
            }
            else if (assetDatas.Count == 1)
            {
                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_image"));
            }

            isAddingAssets = false;
            yield return null;
        }

        /// <summary>
        /// Writes the texture as PNG to newAsset.sourceAdress under LocalPath, attaches the
        /// texture, and registers the entry under a fresh Guid that is also stored on the entry.
        /// The catalogue file is not saved here.
        /// </summary>
        public Guid AddNewLocalAsset(AssetSourceData newAsset, Texture2D texture)
        {
            File.Create(Path.Combine(LocalPath, newAsset.sourceAdress)).Close();
            ChangeAssetFile(Path.Combine(LocalPath, newAsset.sourceAdress), texture);
            newAsset.Texture = texture;

            Guid id = Guid.NewGuid();
            localAssetsDictionary.Add(id, newAsset);
            newAsset.id = id;

            OnLocalAssetUpdated?.Invoke();

            return id;
        }

        /// <summary>
        /// The file name is the first six characters of a new Guid plus ".png"; if that file
        /// exists, "Case(1).png", "Case(2).png" and so on are tried until a free name is found.
        /// </summary>
        public Guid AddNewLocalAsset(Texture2D texture)
        {
            AssetSourceData newAssetSource = new AssetSourceData();

            var assetAddress = Guid.NewGuid().ToString().Substring(0, 6) + ".png";
            int i = 1;
            while (File.Exists(Path.Combine(ProjectManager.Instance.ActiveProjectPath, "LocalAssets", assetAddress)))
            {
                assetAddress = ("Case(" + i + ").png");
                i += 1;
            }

            newAssetSource.sourceAdress = assetAddress;

            return instance.AddNewLocalAsset(newAssetSource, texture);
        }

        /// <summary>
        /// Decodes the source image and, when it has at least maxAssetSize pixels, scales both
        /// sides by sqrt(maxAssetSize / pixels). For example 4000x3000 is 12,000,000 pixels;
        /// against 4,194,304 that gives sqrt(0.3495) ≈ 0.591 and about 2365x1774. The result is
        /// always written as PNG to LocalPath and the bare new name is returned.
        /// </summary>
        public string AddAssetFile(string path, string assetFileName)
        {

            FileInfo file = new FileInfo(path);

            var bytes = File.ReadAllBytes(path);
            Texture2D buffer = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            Texture2D tmp = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            buffer.LoadImage(bytes);

            if (buffer.height * buffer.width >= maxAssetSize)
            {
                float ResizeFactor = ((float)maxAssetSize) / (float)(buffer.height * buffer.width);
                ResizeFactor = Mathf.Sqrt(ResizeFactor);
                // The square root is needed because the factor applies to width and height
                // separately, so the pixel count drops by the factor squared.
                tmp = DrawTools.ResizeTexture(buffer, DrawTools.ImageFilterMode.Biliner, ResizeFactor);
                bytes = tmp.EncodeToPNG();
            }
            else
            {
                bytes = buffer.EncodeToPNG();
            }

            // Unix seconds prefix the name, so the same asset name copied in a later second gets a
            // different file.
            string newPrefix = new System.DateTimeOffset(DateTime.Now).ToUnixTimeSeconds().ToString();
            string targetPath = Path.Combine(LocalPath, newPrefix + "_" + assetFileName);

            // Both branches of this check write the same PNG bytes to the same target, so the
            // source file's extension does not change the result.
            if (file.Extension == ".png")
            {
                if (!File.Exists(targetPath))
                {
                    var white = File.Create(targetPath);
                    white.Close();
                    File.WriteAllBytes(targetPath, bytes);
                }
                else
                {
                    File.WriteAllBytes(targetPath, bytes);
                }
            }
            else if (!File.Exists(targetPath))
            {
                var white = File.Create(targetPath);
                white.Close();
                File.WriteAllBytes(targetPath, bytes);
            }
            else
            {
                File.WriteAllBytes(targetPath, bytes);
            }

            // The decode and resize textures are destroyed after encoding so each file's pixel
            // data is not kept between imports.
            Destroy(buffer);
            Destroy(tmp);
            GameManager.CleanMemory();

            return (newPrefix + "_" + assetFileName);
        }

        /// <summary>
        /// Re-encodes the texture to PNG and overwrites the file at the full path given.
        /// </summary>
        private void ChangeAssetFile(string assetPath, Texture2D newContent)
        {
            var newbytes = newContent.EncodeToPNG();
            File.WriteAllBytes(assetPath, newbytes);
        }

        /// <summary>
        /// Both paths are made absolute and normalised, and the root gets a trailing separator so
        /// that "Highres" does not match "HighresOld". For example "/g/Highres/../x.png" becomes
        /// "/g/x.png", which does not start with "/g/Highres/", so the result is false. The
        /// comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool IsPathInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }

        #endregion



        #region IE Management

        /// <summary>
        /// Blocking import that handles only .zip files: a new folder is unpacked, registered and
        /// the list rebuilt; an existing folder is unpacked again without overwriting files and is
        /// not registered.
        /// </summary>
        private void ImportClusterFromArchive(string[] paths)
        {
            if (paths.Length > 0)
            {
                FileInfo archive = new FileInfo(paths[0]);

                if (archive.Extension == ".zip")
                {
                    string archiveName = Path.GetFileNameWithoutExtension(archive.FullName);
                    if (!Directory.Exists(Path.Combine(GlobalPath, archiveName)))
                    {
                        Archiver.Decompress(archive, Directory.CreateDirectory(Path.Combine(GlobalPath, archiveName)), overrideExisting: false);
                        AddClusterFromFolder(Path.Combine(GlobalPath, archiveName));
                        UpdateClusters();
                    }
                    else
                    {
                        Archiver.Decompress(archive, new DirectoryInfo(Path.Combine(GlobalPath, archiveName)), overrideExisting: false);
                    }
                }
            }
        }

        /// <summary>
        /// An existing folder with the archive's name is deleted first, so re-importing replaces
        /// the cluster; non-zip or empty input just calls back. When the folder import finishes
        /// while isUpdatingCoreClusters is still true, the callback is not run.
        /// </summary>
        private IEnumerator ImportClusterFromArchiveAsync(string[] paths, bool androidSAF, bool showProgress, Action callback = null)
        {
            if (paths != null && paths.Length > 0)
            {
                FileInfo archive = new FileInfo(paths[0]);

                if (archive.Extension == ".zip")
                {
                    string archiveName = Path.GetFileNameWithoutExtension(archive.FullName);
                    if (Directory.Exists(Path.Combine(GlobalPath, archiveName)))
                    {
                        Directory.Delete(Path.Combine(GlobalPath, archiveName), true);
                    }

                    if (!Directory.Exists(Path.Combine(GlobalPath, archiveName)))
                    {
                        Archiver.Decompress(archive, Directory.CreateDirectory(Path.Combine(GlobalPath, archiveName)), overrideExisting: false);
                        // Waiting on the nested coroutine keeps this import running until every
                        // asset of the folder is registered.
                        yield return StartCoroutine(AddClusterFromFolderAsync(Path.Combine(GlobalPath, archiveName), showProgress, () =>
                        {
                            if (!isUpdatingCoreClusters)
                            {
                                callback?.Invoke();
                            }
                        }));
                    }
                    else
                    {
                        callback?.Invoke();
                    }
                }
                else
                {
                    callback?.Invoke();
                }
            }
            else
            {
                callback?.Invoke();
            }
            yield return null;

        }

        /// <summary>
        /// Two modes. When Cluster.xml lists assets, each listed file in Highres is registered,
        /// with JPEG converted to PNG and the original deleted. Otherwise images at the folder's
        /// top level are moved into Highres, downscaled to maxAssetSize, saved as PNG and given
        /// thumbnails. In both modes Cluster.xml and the global catalogue are saved and the cluster
        /// is appended to clustersList.
        /// </summary>
        private void AddClusterFromFolder(string path)
        {

            DirectoryInfo ClusterInfos = new DirectoryInfo(path);
            string thumbnailsPath = Path.Combine(path, "Thumbnails");
            string highresPath = Path.Combine(path, "Highres");

            ClusterSourceData data = null;
            if (File.Exists(Path.Combine(path, "Cluster.xml")))
            {
                SerialisationManager.Load(Path.Combine(path, "Cluster.xml"), out data);
            }

            if (data != null && data.assets != null)
            {
                var ListOfNewAssets = data.assets;
                if (ListOfNewAssets.Count > 0)
                {
                    foreach (ClusterAssetData item in ListOfNewAssets)
                    {
                        // Listed file names are checked to stay inside Highres before they are
                        // used, and missing files are skipped.
                        if (IsPathInsideFolder(highresPath, Path.Combine(highresPath, item.filename)) && File.Exists(Path.Combine(highresPath, item.filename)))
                        {
                            FileInfo file = new FileInfo(Path.Combine(highresPath, item.filename));

                            AssetSourceData newGlobalAsset = new AssetSourceData();
                            if (file.Extension == ".png")
                            {
                                newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", file.Name);
                            }
                            else if (file.Extension == ".jpeg" || file.Extension == ".jpg")
                            {
                                byte[] bytes = File.ReadAllBytes(file.FullName);
                                Texture2D bw = new Texture2D(0, 0);
                                bw.LoadImage(bytes);
                                bytes = bw.EncodeToPNG();
                                newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                                File.Delete(file.FullName);
                                File.WriteAllBytes(Path.Combine(GlobalPath, newGlobalAsset.sourceAdress), bytes);
                            }

                            newGlobalAsset.id = Guid.NewGuid();
                            newGlobalAsset.title = item.title;
                            newGlobalAsset.author = item.author;
                            newGlobalAsset.arklink = item.arkLink;
                            newGlobalAsset.bubbleData = item.bubbleData;
                            // Writing the new id back into the cluster item means the Cluster.xml
                            // saved below links each item to its catalogue entry.
                            item.id = newGlobalAsset.id;

                            if (File.Exists(Path.Combine(thumbnailsPath, item.filename)))
                            {
                                FileInfo tmpFile = new FileInfo(Path.Combine(thumbnailsPath, item.filename));

                                if (tmpFile.Extension == ".png" || tmpFile.Extension == ".jpeg" || tmpFile.Extension == ".jpg")
                                {
                                    newGlobalAsset.thumbnailAdress = Path.Combine(ClusterInfos.Name, "Thumbnails", tmpFile.Name);
                                }
                            }


                            globalAssetsDictionary.Add(newGlobalAsset.id, newGlobalAsset);
                        }
                    }
                }
            }
            else
            {
                ClusterSourceData cluster = new ClusterSourceData();
                // A Cluster.xml without an assets list keeps its name; with no xml at all the
                // folder name is used.
                cluster.name = data != null ? data.name : ClusterInfos.Name;
                cluster.assets = new List<ClusterAssetData>();

                if (!Directory.Exists(thumbnailsPath))
                {
                    Directory.CreateDirectory(thumbnailsPath);
                }
                if (!Directory.Exists(highresPath))
                {
                    Directory.CreateDirectory(highresPath);
                }

                foreach (FileInfo file in ClusterInfos.GetFiles())
                {
                    if (file.Extension == ".png" || file.Extension == ".jpeg" || file.Extension == ".jpg")
                    {
                        ClusterAssetData newClusterAssetData = new ClusterAssetData();
                        AssetSourceData newGlobalAsset = new AssetSourceData();
                        // After MoveTo, file.FullName points into Highres, so the read and the
                        // delete below act on the moved file.
                        file.MoveTo(Path.Combine(highresPath, file.Name));
                        byte[] bytes = File.ReadAllBytes(file.FullName);
                        Texture2D buffer = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                        Texture2D buffertmp = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                        buffer.LoadImage(bytes);

                        float ResizeFactor = 1;
                        if (buffer.width * buffer.height >= maxAssetSize)
                        {
                            ResizeFactor = Mathf.Sqrt(((float)maxAssetSize) / (float)(buffer.width * buffer.height));
                            buffertmp = DrawTools.ResizeTexture(buffer, DrawTools.ImageFilterMode.Biliner, ResizeFactor);
                            bytes = buffertmp.EncodeToPNG();
                        }
                        else
                        {
                            bytes = buffer.EncodeToPNG();
                        }
                        Destroy(buffertmp);


                        File.Delete(file.FullName); //Erase default picture file and save new one with MaxAssetSize Constraint

                        newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                        File.WriteAllBytes(Path.Combine(GlobalPath, newGlobalAsset.sourceAdress), bytes);

                        // The thumbnail is scaled from the decoded original, not from the
                        // downscaled copy, so its size depends only on the source dimensions.
                        ResizeFactor = ((float)maxThumbnailSize) / Mathf.Max(buffer.width, buffer.height);
                        buffertmp = DrawTools.ResizeTexture(buffer, DrawTools.ImageFilterMode.Biliner, ResizeFactor);
                        File.WriteAllBytes(Path.Combine(thumbnailsPath, Path.GetFileName(newGlobalAsset.sourceAdress)), buffertmp.EncodeToPNG());
                        Destroy(buffer);
                        Destroy(buffertmp);

                        newGlobalAsset.id = Guid.NewGuid();
                        newGlobalAsset.thumbnailAdress = Path.Combine(ClusterInfos.Name, "Thumbnails", Path.GetFileNameWithoutExtension(file.FullName) + ".png");

                        newClusterAssetData.id = newGlobalAsset.id;
                        newClusterAssetData.filename = file.Name;
                        cluster.assets.Add(newClusterAssetData);


                        globalAssetsDictionary.Add(newGlobalAsset.id, newGlobalAsset);
                        GameManager.CleanMemory();
                    }
                }
                data = cluster;
            }

            SerialisationManager.Save(Path.Combine(ClusterInfos.FullName, "Cluster.xml"), data);

            SaveGlobalAssets();
            clustersList.Add(data);
        }

        /// <summary>
        /// Coroutine version of AddClusterFromFolder that yields a frame per asset and reports
        /// progress. It also removes older folders holding a cluster of the same name, and it can
        /// build a cluster from an existing Highres folder. It ends with the core-import counter
        /// update.
        /// </summary>
        private IEnumerator AddClusterFromFolderAsync(string path, bool showProgres = true, Action OnEnd = null)
        {
            // A pending core import marks this run as part of the core cluster update.
            if (importedCorpus > 0)
            {
                isUpdatingCoreClusters = true;
            }
            DirectoryInfo ClusterInfos = new DirectoryInfo(path);
            string thumbnailsPath = Path.Combine(path, "Thumbnails");
            string highresPath = Path.Combine(path, "Highres");

            ClusterSourceData data = null;
            if (File.Exists(Path.Combine(path, "Cluster.xml")))
            {
                // An unreadable Cluster.xml is handled like a missing one, so the cluster is
                // rebuilt from its image files.
                try
                {
                    SerialisationManager.Load(Path.Combine(path, "Cluster.xml"), out data);
                }
                catch (Exception e)
                {
                    Debug.Log("Invalid cluster.xml file");
                    data = null;
                }
            }


            if (data != null)
            {
                // When clustersList already holds a cluster of this name, every other folder whose
                // Cluster.xml carries the same name is deleted from disk, so only the newly
                // unpacked folder remains.
                List<ClusterSourceData> dataAlreadyExist = clustersList.FindAll((ClusterSourceData cluster) =>
                {
                    return cluster.name == data.name;
                });
                if (dataAlreadyExist != null && dataAlreadyExist.Count > 0)
                {
                    DirectoryInfo DirInfos = new DirectoryInfo(GlobalPath);
                    foreach (DirectoryInfo cluster in DirInfos.GetDirectories())
                    {
                        if (File.Exists(Path.Combine(cluster.FullName, "Cluster.xml")) && cluster.Name != ClusterInfos.Name)
                        {
                            ClusterSourceData tempData;
                            try
                            {
                                SerialisationManager.Load(Path.Combine(cluster.FullName, "Cluster.xml"), out tempData);
                                if (tempData.name == data.name)
                                {
                                    cluster.Delete(true);
                                    clustersList.Remove(data);
                                }
                            }
                            catch (Exception e)
                            {
                                // A folder whose Cluster.xml fails to load is logged and left on
                                // disk.
                                Debug.Log("Failed to load Corpus " + cluster.FullName + ", XML not valid: " + e);
                                continue;
                            }
                        }
                    }
                }
            }


            // The list path: only files named in Cluster.xml are registered.
            if (data != null && data.assets != null && data.assets.Count > 0)
            {
                var corpusName = data.name;
                var ListOfNewAssets = data.assets;
                Debug.Log(corpusName + " nbr of assets: " + ListOfNewAssets.Count);
                if (ListOfNewAssets.Count > 0)
                {
                    int progress = 0;
                    if (showProgres)
                    {
                        LoadingManager.Instance.SetLoadingProgress(0);
                    }
                    foreach (ClusterAssetData item in ListOfNewAssets)
                    {
                        if (IsPathInsideFolder(highresPath, Path.Combine(highresPath, item.filename)) && File.Exists(Path.Combine(highresPath, item.filename)))
                        {
                            FileInfo file = new FileInfo(Path.Combine(highresPath, item.filename));

                            AssetSourceData newGlobalAsset = new AssetSourceData();
                            // A PNG is registered where it lies; the address is built from its
                            // name without extension plus ".png".
                            if (file.Extension == ".png")
                            {
                                newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                            }
                            else if (file.Extension == ".jpeg" || file.Extension == ".jpg")
                            {
                                // A JPEG gets a PNG written next to it under the same base name,
                                // and the address points to that PNG.
                                byte[] bytes = File.ReadAllBytes(file.FullName);
                                Texture2D bw = new Texture2D(0, 0);
                                bw.LoadImage(bytes);
                                bytes = bw.EncodeToPNG();
                                newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                                File.WriteAllBytes(Path.Combine(GlobalPath, newGlobalAsset.sourceAdress), bytes);
                            }

                            newGlobalAsset.id = Guid.NewGuid();
                            // An empty title falls back to the file name without extension, for
                            // example "page_01" for "page_01.jpg".
                            if (!String.IsNullOrEmpty(item.title))
                            {
                                newGlobalAsset.title = item.title;
                            }
                            else
                            {
                                newGlobalAsset.title = Path.GetFileNameWithoutExtension(file.Name);
                            }
                            newGlobalAsset.author = item.author;
                            newGlobalAsset.arklink = item.arkLink;
                            newGlobalAsset.bubbleData = item.bubbleData;
                            item.id = newGlobalAsset.id;

                            // A thumbnail address is set only when a same-named file with an image
                            // extension exists in Thumbnails.
                            if (File.Exists(Path.Combine(thumbnailsPath, item.filename)))
                            {
                                FileInfo tmpFile = new FileInfo(Path.Combine(thumbnailsPath, item.filename));

                                if (tmpFile.Extension == ".png" || tmpFile.Extension == ".jpeg" || tmpFile.Extension == ".jpg")
                                {
                                    newGlobalAsset.thumbnailAdress = Path.Combine(ClusterInfos.Name, "Thumbnails", tmpFile.Name);
                                }
                            }

                            globalAssetsDictionary.Add(newGlobalAsset.id, newGlobalAsset);
                        }
                        // Progress is reported before the increment, so with 4 items it shows 0,
                        // 0.25, 0.5 and 0.75.
                        if (showProgres)
                        {
                            LoadingManager.Instance.SetLoadingProgress((float)progress / ListOfNewAssets.Count);
                        }
                        ++progress;
                        yield return null;
                    }
                }
                yield return null;
            }
            else
            {
                // No usable asset list: a cluster is built from the files on disk, named from the
                // xml when present, otherwise from the folder.
                ClusterSourceData newCluster = new ClusterSourceData();
                newCluster.name = data != null ? data.name : ClusterInfos.Name;
                newCluster.assets = new List<ClusterAssetData>();

                int progress = 0;
                if (showProgres)
                {
                    LoadingManager.Instance.SetLoadingProgress(0);
                }
                // Records whether Thumbnails existed before it may be created below; this decides
                // which thumbnails get generated.
                bool isThumbnailAvailable = Directory.Exists(thumbnailsPath);

                // When a Highres folder exists its images are registered as they are, without
                // downscaling; JPEGs are converted to PNG and missing thumbnails are generated.
                if (Directory.Exists(highresPath))
                {
                    if (!Directory.Exists(thumbnailsPath))
                    {
                        Directory.CreateDirectory(thumbnailsPath);
                    }

                    DirectoryInfo newClusterInfos = new DirectoryInfo(highresPath);

                    foreach (FileInfo file in newClusterInfos.GetFiles())
                    {
                        if (file.Extension == ".png" || file.Extension == ".jpeg" || file.Extension == ".jpg")
                        {

                            ClusterAssetData newClusterAssetData = new ClusterAssetData();
                            AssetSourceData newGlobalAsset = new AssetSourceData();
                            byte[] bytes = File.ReadAllBytes(file.FullName);
                            Texture2D buffer = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                            Texture2D tmp = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                            buffer.LoadImage(bytes);
                            yield return null;

                            if (file.Extension == ".png")
                            {
                                newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                            }
                            else if (file.Extension == ".jpeg" || file.Extension == ".jpg")
                            {
                                bytes = buffer.EncodeToPNG();
                                newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                                File.Delete(file.FullName);
                                File.WriteAllBytes(Path.Combine(GlobalPath, newGlobalAsset.sourceAdress), bytes);
                                // Reloading the texture from the PNG bytes means the thumbnail is
                                // made from the converted image.
                                buffer.LoadImage(bytes);
                            }

                            //Generate thumbnail texture and save it in Thumbnail folder
                            if ((isThumbnailAvailable && !File.Exists(Path.Combine(thumbnailsPath, file.Name))) || !isThumbnailAvailable)
                            {
                                float ResizeFactor = ((float)maxThumbnailSize) / Mathf.Max(buffer.width, buffer.height);
                                tmp = DrawTools.ResizeTexture(buffer, DrawTools.ImageFilterMode.Biliner, ResizeFactor);
                                FileStream tmpfileStream = File.Open(Path.Combine(thumbnailsPath, file.Name), FileMode.Create);
                                BinaryWriter tmpbw = new BinaryWriter(tmpfileStream);
                                tmpbw.Write(tmp.EncodeToPNG());
                                tmpfileStream.Close();
                                Destroy(buffer);
                                Destroy(tmp);
                            }

                            newGlobalAsset.id = Guid.NewGuid();
                            if (File.Exists(Path.Combine(thumbnailsPath, file.Name)))
                            {
                                newGlobalAsset.thumbnailAdress = Path.Combine(ClusterInfos.Name, "Thumbnails", file.Name);
                            }

                            newGlobalAsset.title = Path.GetFileNameWithoutExtension(file.Name);

                            newClusterAssetData.id = newGlobalAsset.id;
                            newClusterAssetData.filename = file.Name;
                            newCluster.assets.Add(newClusterAssetData);


                            globalAssetsDictionary.Add(newGlobalAsset.id, newGlobalAsset);
                            if (showProgres)
                            {
                                LoadingManager.Instance.SetLoadingProgress((float)progress / ClusterInfos.GetFiles().Length);
                            }
                            ++progress;
                            GameManager.CleanMemory();
                            yield return null;
                        }
                    }
                }
                else
                {
                    // No Highres folder: top-level images are downscaled like in AddAssetFile,
                    // written as PNG into Highres with PNG thumbnails, and the original files are
                    // deleted.
                    Directory.CreateDirectory(highresPath);
                    if (!Directory.Exists(thumbnailsPath))
                    {
                        Directory.CreateDirectory(thumbnailsPath);
                    }
                    foreach (FileInfo file in ClusterInfos.GetFiles())
                    {
                        if (file.Extension == ".png" || file.Extension == ".jpeg" || file.Extension == ".jpg")
                        {
                            ClusterAssetData newClusterAssetData = new ClusterAssetData();
                            AssetSourceData newGlobalAsset = new AssetSourceData();
                            byte[] bytes = File.ReadAllBytes(file.FullName);
                            Texture2D buffer = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                            Texture2D buffertmp = new Texture2D(0, 0, TextureFormat.ARGB32, false);
                            buffer.LoadImage(bytes);
                            yield return null;
                            float ResizeFactor = 1;
                            if (buffer.width * buffer.height >= maxAssetSize)
                            {
                                ResizeFactor = Mathf.Sqrt(((float)maxAssetSize) / (float)(buffer.width * buffer.height));
                                buffertmp = DrawTools.ResizeTexture(buffer, DrawTools.ImageFilterMode.Biliner, ResizeFactor);
                                bytes = buffertmp.EncodeToPNG();
                            }
                            else
                            {
                                bytes = buffer.EncodeToPNG();
                            }
                            Destroy(buffertmp);


                            File.Delete(file.FullName); //Erase default picture file and save new one with MaxAssetSize Constraint

                            newGlobalAsset.sourceAdress = Path.Combine(ClusterInfos.Name, "Highres", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                            File.WriteAllBytes(Path.Combine(GlobalPath, newGlobalAsset.sourceAdress), bytes);

                            ResizeFactor = ((float)maxThumbnailSize) / Mathf.Max(buffer.width, buffer.height);
                            buffertmp = DrawTools.ResizeTexture(buffer, DrawTools.ImageFilterMode.Biliner, ResizeFactor);
                            bytes = buffertmp.EncodeToPNG();
                            Destroy(buffer);
                            Destroy(buffertmp);

                            newGlobalAsset.id = Guid.NewGuid();
                            newGlobalAsset.thumbnailAdress = Path.Combine(ClusterInfos.Name, "Thumbnails", Path.GetFileNameWithoutExtension(file.FullName) + ".png");
                            File.WriteAllBytes(Path.Combine(GlobalPath, newGlobalAsset.thumbnailAdress), bytes);

                            newGlobalAsset.title = Path.GetFileNameWithoutExtension(file.Name);

                            newClusterAssetData.id = newGlobalAsset.id;
                            newClusterAssetData.filename = file.Name;
                            newCluster.assets.Add(newClusterAssetData);


                            globalAssetsDictionary.Add(newGlobalAsset.id, newGlobalAsset);
                            if (showProgres)
                            {
                                LoadingManager.Instance.SetLoadingProgress((float)progress / ClusterInfos.GetFiles().Length);
                            }
                            ++progress;
                            GameManager.CleanMemory();
                            yield return null;
                        }
                    }
                }
                // The bar is set to full once every file of the folder has been handled.
                if (showProgres)
                {
                    LoadingManager.Instance.SetLoadingProgress(1);
                }
                data = newCluster;
            }

            // Cluster.xml is rewritten so that it carries the ids assigned above, then the global
            // catalogue is saved and the cluster added to the list.
            SerialisationManager.Save(Path.Combine(ClusterInfos.FullName, "Cluster.xml"), data);

            SaveGlobalAssets();
            clustersList.Add(data);
            // For a single core import: importedCorpus is 1 at the start, so the flag is set; here
            // it drops to 0, the flag is reset below, and OnEnd lets the caller's callback run.
            if (isUpdatingCoreClusters)
            {
                importedCorpus--;
            }

            // The counter is kept from going negative, and reaching zero ends the core update.
            if (importedCorpus <= 0)
            {
                importedCorpus = 0;
                isUpdatingCoreClusters = false;
            }

            OnEnd?.Invoke();
            yield return null;
        }

        /// <summary>
        /// Loads the folder's Cluster.xml and registers the folder when the loaded object is not
        /// found in clustersList by the type's equality.
        /// </summary>
        private void UpdateClusterFromFolder(string path)
        {
            ClusterSourceData data = null;
            if (File.Exists(Path.Combine(path, "Cluster.xml")))
            {
                SerialisationManager.Load(Path.Combine(path, "Cluster.xml"), out data);
            }
            if (!clustersList.Contains(data))
            {
                AddClusterFromFolder(path);
            }
        }

        /// <summary>
        /// Returns online placeholders with no downloaded assets whose version date is earlier than
        /// one month from now, ordered by their position field.
        /// </summary>
        public List<ClusterSourceData> getListNewOnlineCorpus()
        {
            return clustersList.FindAll(x =>
                x.onlineCluster == true
                && x.onlineData.datetimeVersion.Ticks < (System.DateTime.Now.AddMonths(1)).Ticks
                && x.assets == null
            ).OrderBy(x => x.onlineData.position).ToList();
        }

        /// <summary>
        /// True only when the id is in the global catalogue and its sourceAdress equals AssetPath
        /// exactly; an unknown id is logged and gives false.
        /// </summary>
        private bool IsAssetAlreadyInGlobalAssets(Guid id, string AssetPath)
        {
            AssetSourceData globalAsset = null;
            globalAssetsDictionary.TryGetValue(id, out globalAsset);
            bool result = false;
            if (globalAsset != null)
            {
                result = globalAsset.sourceAdress == AssetPath;
            }
            else
            {
                Debug.Log("asset in cluster not in global dictionary");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// For each core cluster without a folder under GlobalPath, unpacks its zip from streaming
        /// assets, one at a time, waiting for each to finish. The callback runs and the cluster
        /// list is rebuilt once every name has been checked.
        /// </summary>
        IEnumerator InitializeCoreClusterAsync(Action callback = null)
        {
            var AssetsPath = Application.streamingAssetsPath;
            for (int i = 0; i < coreClusters.Count; i++)
            {
                var archivePath = Path.Combine(AssetsPath, coreClusters[i] + ".zip");
                if (!Directory.Exists(Path.Combine(GlobalPath, coreClusters[i])))
                {
                    importedCorpus++;
                    IEnumerator coroutine = null;
                    // The lambda captures the variable, which is assigned before the coroutine
                    // starts, so the callback can find and remove this exact coroutine from
                    // importStack.
                    coroutine = ImportClusterFromArchiveAsync(new[]{ archivePath }, false, false, () =>
                    {
                        if (importStack.Contains(coroutine))
                        {
                            importStack.Remove(coroutine);
                        }
                        isImportingCoreClusters = false;
                    });
                    importStack.Add(coroutine);
                    isImportingCoreClusters = true;
                    // The import starts only once the loading screen is shown; the loop below
                    // waits until the import's callback clears isImportingCoreClusters.
                    LoadingManager.Instance.SetLoadingStatus(true, () =>
                    {
                        StartCoroutine(coroutine);
                    });
                    // Progress is the share of core names already passed: with 4 names it shows
                    // 0.5 when the third one starts.
                    LoadingManager.Instance.SetLoadingProgress((float)i / (float)coreClusters.Count);
                    while (isImportingCoreClusters)
                    {
                        yield return null;
                    }
                    // An extra end-of-frame wait separates one archive import from the next.
                    yield return new WaitForEndOfFrame();
                }
            }
            callback?.Invoke();
            UpdateClusters();
            yield return null;
        }

        #endregion
    }
}
