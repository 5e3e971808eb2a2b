/*
 * Shows one cluster as a titled panel holding a grid of asset tiles (ClusterAssetItem), drawn from
 * a tile pool that every panel shares statically. Initialise or InitialiseAsync resets the panel,
 * looks up each of the cluster's asset ids in AssetManager's global dictionary and adds a tile for
 * each hit. An online cluster with no assets shows a download button instead, and an outdated one
 * shows an update button. Removed tiles are hidden and pushed back to the shared pool, and
 * UpdateLayout sets the panel height from the tile count. downloadOnlineCluster fetches an online
 * cluster as a zip, imports it and deletes the file afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace PELVOTIX.Editor
{
    /// <summary>
    /// This class manages a vocabulary display function.
    /// </summary>
    public class ClusterItem : MonoBehaviour
    {
        #region Static Variables

        /// <summary>
        /// Static, so tiles freed by one panel can be reused by any other; it is created on the
        /// first Awake.
        /// </summary>
        private static Stack<ClusterAssetItem> clusterAssetsPool;

        #endregion


        /// <summary>
        /// The display size of each of this item's ClusterAssetItem..
        /// </summary>
        [SerializeField] private float displaySize = 100f;

        /// <summary>
        /// The ClusterAssetItem to instanciate.
        /// </summary>
        [SerializeField] private ClusterAssetItem clusterAssetItemPrefab;

        /// <summary>
        /// The content.
        /// </summary>
        [SerializeField] private Transform content;

        /// <summary>
        /// The canvas group of this element.
        /// </summary>
        [SerializeField] private CanvasGroup canvasGroup;

        /// <summary>
        /// The Layout for this element.
        /// </summary>
        [SerializeField] private LayoutElement Layout;

        /// <summary>
        /// The background image of the vocabulary name.
        /// </summary>
        [SerializeField] private Image backgroundImage;

        /// <summary>
        /// The vocabulary data.
        /// </summary>
        public ClusterSourceData cluster;

        /// <summary>
        /// The list of current ClusterAssetItem.
        /// </summary>
        public List<ClusterAssetItem> clusterAssets;

        /// <summary>
        /// The visitor vocabullary display.
        /// </summary>
        private ClusterDisplay display;

        /// <summary>
        /// The cluster name
        /// </summary>
        [SerializeField] private Text ClusterName;

        [SerializeField] private Button downloadBtn;
        
        [SerializeField] private Button updateBtn;

        public delegate void ClusterItemEvent();
        /// <summary>
        /// Raised at the end of every downloadOnlineCluster call, local clusters included, without
        /// waiting for the download callback.
        /// </summary>
        public event ClusterItemEvent Download;
        
        private void Awake()
        {
            if (clusterAssetsPool == null) clusterAssetsPool = new Stack<ClusterAssetItem>();
            // Re-reads the localized title whenever the language changes; OnDestroy removes the
            // handler.
            LocalizationManager.OnLanguageChanged += RefreshName;
        }

        private void OnDestroy()
        {
            LocalizationManager.OnLanguageChanged -= RefreshName;
            // Rebuilds the shared pool without destroyed tiles and without tiles parented under
            // this panel's content, because those are destroyed along with this panel.
            clusterAssetsPool = new Stack<ClusterAssetItem>(clusterAssetsPool.Where(i => i != null && i.transform.parent != content));
        }

        /// <summary>
        /// Refreshs the corpus name
        /// </summary>
        void RefreshName()
        {
            if (cluster != null && ClusterName != null)
                ClusterName.text = GameManager.Instance.GetSafeTextForKey(cluster.name);
        }

        /// <summary>
        /// Initialize this vocabulary
        /// </summary>
        /// <param name="display">The display holding this vocabulary.</param>
        /// <param name="newCluster">The vocabulary.</param>
        public void Initialise(ClusterDisplay display, ClusterSourceData newCluster)
        {
            // Returns any previous tiles to the pool and hides both buttons before deciding which
            // one applies.
            if (clusterAssets == null) clusterAssets = new List<ClusterAssetItem>();
            else ClearAssets();
            downloadBtn.gameObject.SetActive(false);
            updateBtn.gameObject.SetActive(false);

            cluster = newCluster;
            ClusterName.text = GameManager.Instance.GetSafeTextForKey(cluster.name);
            this.display = display;
            // Local clusters always list their assets, while online clusters show the download
            // button as long as assets is null. Otherwise an online cluster shows the update
            // button when outdated, along with its assets. Ids missing from globalAssetsDictionary
            // are skipped without notice.
            if (!cluster.onlineCluster)
            {
                foreach (ClusterAssetData corpusAssetItem in cluster.assets)
                {
                    if (AssetManager.instance.globalAssetsDictionary.TryGetValue(corpusAssetItem.id, out var asset))
                    {
                        AddAsset(new AssetSourceData(asset));
                    }
                }
            }
            else if (cluster.assets == null) // display the download button
            {
                downloadBtn.gameObject.SetActive(true);
            }
            else{
                if (cluster.isOutdated()) // so for onlineClusters display the update button
                {
                    updateBtn.gameObject.SetActive(true);
                }
                
                foreach (ClusterAssetData corpusAssetItem in cluster.assets)
                {
                    if (AssetManager.instance.globalAssetsDictionary.TryGetValue(corpusAssetItem.id, out var asset))
                    {
                        AddAsset(new AssetSourceData(asset));
                    }
                }
            }
            
            UpdateLayout();
            
        }

        /// <summary>
        /// For local clusters this only raises Download. For online ones it shows the loading
        /// screen, writes the received bytes to a file named after the cluster with a .zip
        /// extension under GlobalPath, imports it and deletes it in the import callback. On null
        /// data it only hides the loading screen.
        /// </summary>
        public void downloadOnlineCluster(){

            if (cluster.onlineCluster){
                
                LoadingManager.Instance.SetLoadingStatus(true);
                ApiServices.Instance.downloadCorpus(cluster.onlineData.id, (data) =>
                    {
                        // write the downloaded archive and import it
                        if (data != null)
                        {
                            // The using block closes the stream before the import reads the file.
                            using (FileStream fs = File.Create(Path.Combine(AssetManager.instance.GlobalPath, cluster.name + ".zip"))) {
                                fs.Write(data, 0, data.Length);
                            }
                            AssetManager.instance.ImportNewClusterFromPath(new[] { Path.Combine(AssetManager.instance.GlobalPath, cluster.name + ".zip") },  () => {  
                                File.Delete(Path.Combine(AssetManager.instance.GlobalPath, cluster.name + ".zip"));
                            } );
                        }
                        else LoadingManager.Instance.SetLoadingStatus(false);
                    }       
                ); 
   
            }
            Download?.Invoke();
        }
        
        /// <summary>
        /// Initialize this vocabulary
        /// </summary>
        /// <param name="display">The display holding this vocabulary.</param>
        /// <param name="newCluster">The vocabulary.</param>
        public IEnumerator InitialiseAsync(ClusterDisplay display, ClusterSourceData newCluster, System.Action callback = null)
        {
            // Follows the same steps as Initialise, except that local clusters yield one frame
            // after each asset, which spreads large clusters over several frames; online assets
            // are added within a single frame.
            if (clusterAssets == null)
                clusterAssets = new List<ClusterAssetItem>();
            else ClearAssets();
            downloadBtn.gameObject.SetActive(false);
            updateBtn.gameObject.SetActive(false);

            cluster = newCluster;
            ClusterName.text = GameManager.Instance.GetSafeTextForKey(cluster.name);
            this.display = display;
            if (!cluster.onlineCluster)
            {
                foreach (ClusterAssetData corpusAssetItem in cluster.assets)
                {
                    if (AssetManager.instance.globalAssetsDictionary.TryGetValue(corpusAssetItem.id, out var asset))
                    {
                        AddAsset(new AssetSourceData(asset));
                    }

                    yield return null;
                }
            }
            else if (cluster.assets == null) // display the download button
            {
                downloadBtn.gameObject.SetActive(true);
            }
            else{
                if (cluster.isOutdated()) // so for onlineClusters display the update button
                {
                    updateBtn.gameObject.SetActive(true);
                }
                
                foreach (ClusterAssetData corpusAssetItem in cluster.assets)
                {
                    if (AssetManager.instance.globalAssetsDictionary.TryGetValue(corpusAssetItem.id, out var asset))
                    {
                        AddAsset(new AssetSourceData(asset));
                    }
                }
            }
            // The callback runs before UpdateLayout, so ClusterDisplay adds this panel to its
            // active pool before the height is set.
            callback?.Invoke();
            UpdateLayout();
            yield return null;
        }

        /// <summary>
        /// Clears this vocabulary assets.
        /// </summary>
        public void ClearAssets()
        {
            // Runs backwards because RemoveAsset removes from clusterAssets during the loop.
            for (int i = clusterAssets.Count - 1; i >= 0; i--)
            {
                RemoveAsset(clusterAssets[i]);
            }
        }

        /// <summary>
        /// Adds an asset into the assets holder.
        /// </summary>
        /// <param name="newAsset">The asset to setup.</param>
        private void AddAsset(AssetSourceData newAsset)
        {
            // Pooled tiles are reactivated. The unit scale after reparenting undoes any rescaling
            // from SetParent keeping world transform.
            ClusterAssetItem corpusAssetItem;
            if (clusterAssetsPool.Count <= 0)
                corpusAssetItem = Instantiate(clusterAssetItemPrefab);
            else
            {
                corpusAssetItem = clusterAssetsPool.Pop();
                corpusAssetItem.gameObject.SetActive(true);
            }

            corpusAssetItem.SetContent(display, newAsset, displaySize);
            clusterAssets.Add(corpusAssetItem);

            corpusAssetItem.transform.SetParent(content);
            corpusAssetItem.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Removes an asset.
        /// </summary>
        /// <param name="item">The asset to remove.</param>
        private void RemoveAsset(ClusterAssetItem item)
        {
            //clear the highlight of the asset to remove
            item.Highlight(false);
            // Returned tiles stay under this panel's content until reused, which is why OnDestroy
            // filters the pool by parent.
            clusterAssets.Remove(item);
            item.gameObject.SetActive(false);
            clusterAssetsPool.Push(item);
        }

        /// <summary>
        /// Update the layout.
        /// </summary>
        public void UpdateLayout()
        {
            // Mobile lays out two tiles per row with 40 spacing on a base of 90, and desktop six
            // per row with 20 spacing on a base of 70, counting only visible tiles. Integer
            // division adds a row even on an exact fit: desktop, size 100, 6 tiles gives 70 +
            // 2*120 = 310. Empty online clusters get 90 on mobile and 190 on desktop.
            if (GameManager.IsMobileVersion)
            {
                if (cluster.onlineCluster && clusterAssets.Count == 0)
                    Layout.preferredHeight = 90;
                else Layout.preferredHeight = 90 + (clusterAssets.Count / 2 + 1) * (displaySize + 40f);
            }
            else
            {
                if (cluster.onlineCluster && clusterAssets.Count == 0)
                    Layout.preferredHeight = 70 + (displaySize + 20f);
                else
                {
                    var activeItems = clusterAssets.Where(obj => obj.gameObject.activeSelf).ToList();
                    Layout.preferredHeight = 70 + (activeItems.Count / 6 + 1) * (displaySize + 20f);
                }
            }
        }
    }
}
