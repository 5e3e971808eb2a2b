/*
 * Builds a scrollable list of cluster panels (ClusterItem) from
 * AssetManager.instance.clustersList, plus a matching list of clickable name entries (ClusterName)
 * used to jump to each panel. Panels are pooled: live ones sit in activeCorpusPool, and removed
 * ones are hidden and pushed onto unUsedCorpusPool for reuse. A rebuild clears the pool and
 * recreates panels one at a time in a coroutine while reporting progress to LoadingManager. It
 * then orders the panels with local clusters first and online ones by position, and finally syncs
 * and orders the name entries and selects the first. Assets toggled into selectedItems are handed
 * to AssetManager by SendSelectedAsset as paths plus metadata. A text filter hides panels and
 * tiles, and the two SelectCorpus overloads keep the panel scroll and the names scrollbar in step.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.UI;
using PELVOTIX.Utilities;
using SimpleFileBrowser;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace PELVOTIX.Editor
{
    /// <summary>
    /// This class manages the vocabularies display functions.
    /// </summary>
    public class ClusterDisplay : MonoBehaviour
    {
        /// <summary>
        /// The vocabulary pool list.
        /// </summary>
        [Header("Clusters")] public List<ClusterItem> activeCorpusPool;

        /// <summary>
        /// The unused vocabulary pool list.
        /// </summary>
        public Stack<ClusterItem> unUsedCorpusPool;

        /// <summary>
        /// The corpus prefab object.
        /// </summary>
        [Header("Images")] public ClusterItem corpusPrefab;

        /// <summary>
        /// The content.
        /// </summary>
        [SerializeField] private Transform content;

        /// <summary>
        /// The selecting items list
        /// </summary>
        public List<ClusterAssetItem> selectedItems;

        /// <summary>
        /// The select button.
        /// </summary>
        [SerializeField] private Button selectButton;

        /// <summary>
        /// The names content.
        /// </summary>
        [Header("Names")] [SerializeField] private Transform nameContent;

        /// <summary>
        /// The info of new online clusters
        /// </summary>
        [SerializeField] private GameObject headerOnlineContent;

        /// <summary>
        /// If body page dont have internet
        /// </summary>
        [SerializeField] private GameObject bodyNoInternet;

        /// <summary>
        /// The corpus name prefab element.
        /// </summary>
        [SerializeField] private ClusterName namePrefab;

        /// <summary>
        /// The Corpus items scrollbar for desktops.
        /// </summary>
        [SerializeField] private Scrollbar clusterItemsScrollbar;

        /// <summary>
        /// The Corpus titles scrollbar for desktops.
        /// </summary>
        [SerializeField] private Scrollbar clusterNamesScrollbar;

        /// <summary>
        /// The list of created corpus names.
        /// </summary>
        List<ClusterName> clusterNames;

        /// <summary>
        /// Whether the last selection came from a click on a corpus name.
        /// </summary>
        bool clicked;

        /// <summary>
        /// Set when a cluster update arrives while this object is inactive in the hierarchy, so
        /// OnEnable can run the deferred rebuild; cleared once a rebuild actually starts.
        /// </summary>
        private bool hasbeenUpdated;

        /// <summary>
        /// Start this instance.
        /// </summary>
        void Start()
        {
            // Each collection is created only if still null, so anything already assigned is kept;
            // the select button starts disabled because nothing is selected yet.
            if (unUsedCorpusPool == null) unUsedCorpusPool = new Stack<ClusterItem>();
            if (selectedItems == null) selectedItems = new List<ClusterAssetItem>();
            if (clusterNames == null) clusterNames = new List<ClusterName>();
            selectButton.interactable = false;
            // Subscribes to the static cluster-change event; OnDestroy removes the same handler so
            // the event stops calling into a destroyed display.
            AssetManager.OnClustersUpdated += UpdateCorpus;
            clicked = false;
            hasbeenUpdated = false;
        }

        private void OnDestroy() => AssetManager.OnClustersUpdated -= UpdateCorpus;

        private void OnEnable()
        {
            // Runs the rebuild that UpdateCorpus skipped while this object was inactive, since
            // Unity cannot start a coroutine on an inactive GameObject.
            if(hasbeenUpdated) UpdateCorpus();
        }

        /// <summary>
        /// Updates the vocabularies names dynamically.
        /// </summary>
        public void UpdateCorpus()
        {
            // Every existing panel is returned to the unused pool first, so the duplicate check in
            // UpdateCorpusAsync runs against an empty list and all clusters get fresh panels.
            if (activeCorpusPool == null) activeCorpusPool = new List<ClusterItem>();
            else ClearCorpusPool();

            // When hidden, the rebuild is only flagged for OnEnable and the loading indicator is
            // turned off at once; otherwise panels load asynchronously, and sorting and name
            // syncing wait until every panel has finished.
            if (!gameObject.activeInHierarchy)
            {
                hasbeenUpdated = true;
                LoadingManager.Instance.SetLoadingStatus(false);
            }
            else
            {
                hasbeenUpdated = false;
                StartCoroutine(UpdateCorpusAsync(() =>
                {
                    SortClusters();
                    InitializeCorpusNames();
                    LoadingManager.Instance.SetLoadingStatus(false);
                }));
            }
            // Runs straight away rather than after the coroutine, so the offline notice reflects
            // ApiServices' current flag even while panels are still loading.
            RefreshNoInternetSign();
        }
        
        /// <summary>
        /// Clears every panel and then sorts and syncs names on the now-empty pool, which destroys
        /// every name entry and skips SortCorpusNames; no panels are recreated here.
        /// </summary>
        public void UpdateCorpusSync()
        {
            if (activeCorpusPool == null) activeCorpusPool = new List<ClusterItem>();
            else ClearCorpusPool();
            SortClusters();
            InitializeCorpusNames();
        }
        
        /// <summary>
        /// Creates panels in list order and waits for each to finish loading before starting the
        /// next, so progress rises in steps of 1/Count; with 4 clusters it reports 0.25, 0.5, 0.75,
        /// then 1. The callback runs one frame after progress is set to 1.
        /// </summary>
        public IEnumerator UpdateCorpusAsync(System.Action callback = null)
        {
            int counter = 0;
            LoadingManager.Instance.SetLoadingProgress(0);
            foreach (ClusterSourceData corpus in AssetManager.instance.clustersList)
            {
                // Create a selection only if it doesn't already exist
                if (activeCorpusPool.Find(cp => cp.name == corpus.name) == null)
                {
                    counter++;
                    // The flag is cleared only when the panel's InitialiseAsync completes.
                    // AddNewCorpusAsync itself ends after one frame, so the loop below polls the
                    // flag every frame.
                    bool isCorpusloading = true;
                    yield return StartCoroutine(AddNewCorpusAsync(corpus, () =>
                    {
                        isCorpusloading = false;
                    }));
                    while (isCorpusloading)
                    {
                        yield return null;   
                    }
                    // The divisor is the full list count even when some clusters were skipped, so
                    // progress can stay below 1 until the final call sets it to 1.
                    LoadingManager.Instance.SetLoadingProgress((float)counter / AssetManager.instance.clustersList.Count);
                }
            }
            LoadingManager.Instance.SetLoadingProgress(1);
            yield return null;
            
            callback?.Invoke();
            yield return null;
        }

        /// <summary>
        /// Initialize a new vocabulary.
        /// </summary>
        /// <param name="corpus">The vocabulary.</param>
        public void AddNewCorpus(ClusterSourceData corpus)
        {
            // Reuses a pooled panel when one exists, otherwise instantiates the prefab. The unit
            // scale undoes any rescaling from SetParent keeping world transform, and the panel
            // joins the active pool only after synchronous initialisation.
            ClusterItem corpusItem;
            if (unUsedCorpusPool.Count <= 0)
                corpusItem = Instantiate(corpusPrefab);
            else
            {
                corpusItem = unUsedCorpusPool.Pop();
                corpusItem.gameObject.SetActive(true);
            }

            corpusItem.transform.SetParent(content);
            corpusItem.transform.localScale = Vector3.one;
            corpusItem.Initialise(this, corpus);
            activeCorpusPool.Add(corpusItem);
        }
        
        /// <summary>
        /// Initialize a new vocabulary.
        /// </summary>
        /// <param name="corpus">The vocabulary.</param>
        public IEnumerator AddNewCorpusAsync(ClusterSourceData corpus, System.Action callback = null)
        {
            // Uses the same pooling as AddNewCorpus, but the panel joins activeCorpusPool only in
            // its InitialiseAsync callback, so until then it sits under content while searches of
            // the active pool cannot find it.
            ClusterItem corpusItem;
            if (unUsedCorpusPool.Count <= 0)
                corpusItem = Instantiate(corpusPrefab);
            else
            {
                corpusItem = unUsedCorpusPool.Pop();
                corpusItem.gameObject.SetActive(true);
            }

            corpusItem.transform.SetParent(content);
            corpusItem.transform.localScale = Vector3.one;
            StartCoroutine(corpusItem.InitialiseAsync(this, corpus, () =>
            {
                activeCorpusPool.Add(corpusItem);
                callback?.Invoke();
            }));
            // Ends after one frame while the panel may still be initialising; callers must wait on
            // the callback, not on this coroutine.
            yield return null;
        }

        /// <summary>
        /// Orders panel siblings under content: local clusters by their order in activeCorpusPool,
        /// then online clusters sorted by onlineData.position.
        /// </summary>
        public void SortClusters()
        {
            List<string> corpuses = new List<string>();
            List<ClusterSourceData> corpusesOnline = new List<ClusterSourceData>();
            activeCorpusPool.ForEach(item =>
            {
                if(!item.cluster.onlineCluster)
                {
                    corpuses.Add(item.cluster.name);
                }
                else{
                    corpusesOnline.Add(item.cluster);
                }
            });
            
            for(int i=0 ; i < corpuses.Count ; i++ )
            {
                // IndexOf returns the first match, so every panel sharing a name is found at that
                // first index and none at later ones; names [A, A, B] put both A panels at
                // siblings 0 and 1, find nothing at i=1, and put B at 2.
                var clusters = activeCorpusPool.FindAll(item => {return corpuses.IndexOf(item.cluster.name) == i;});
                if (clusters.Count==1)
                {
                    clusters[0].transform.SetSiblingIndex(i); 
                }
                else if (clusters.Count>1)
                {
                    for(int j=0; j < clusters.Count; j++)
                    {
                        clusters[j].transform.SetSiblingIndex(i+j);
                    }
                }
                    
            }
            
            // Ascending order by subtraction; positions 3 and 1 compare as 2, which puts the
            // second one first.
            corpusesOnline.Sort((ClusterSourceData a, ClusterSourceData b) => { return a.onlineData.position - b.onlineData.position; });
            
            for(int i=0 ; i < corpusesOnline.Count; i++ )
            {
                var newClusterItem = activeCorpusPool.Find(item => {return corpusesOnline[i].name == item.cluster.name;});
                // Online panels are placed after the local count plus one; with 2 local clusters
                // the first online panel is given sibling index 3.
                newClusterItem.transform.SetSiblingIndex(i+corpuses.Count+1);
            }
            
            // Forces the pending canvas update now, so position reads later in this frame see the
            // new order.
            Canvas.ForceUpdateCanvases();
        }
        
        /// <summary>
        /// Falls back to the key itself when GetTextForKey gives back an empty string.
        /// </summary>
        public string GetLocalizedName(string input)
        {
            string localized = GameManager.Instance.GetTextForKey(input);
            if (localized =="") return input;
            return localized;
        }

        /// <summary>
        /// Sort corpus titles list to install onlines assets at bottom
        /// </summary>
        public void SortCorpusNames()
        {
            //import Local
            List<ClusterName> localClusters = new List<ClusterName>();
            //import Online
            List<ClusterName> onlineClusters = new List<ClusterName>();
            // Splits entries by the online flag of the panel with the same cluster name; entries
            // with no matching panel or no cluster data are left out of the rebuilt clusterNames,
            // although their GameObjects remain.
            foreach (var cn in clusterNames)
            {
                var cluster = activeCorpusPool.Find(c => c.cluster.name == cn.Name);
                if(cluster != null) 
                {
                    if (cluster.cluster != null) {
                        if (cluster.cluster.onlineCluster)
                            onlineClusters.Add(cn);
                        else
                            localClusters.Add(cn);
                    }
                }
            }

            int nbLocalClusters = localClusters.Count;
            // Uses the same onlineData.position as SortClusters, so the names and the panels show
            // online clusters in the same order.
            onlineClusters.Sort((a, b) =>
            {
                var ca = activeCorpusPool.Find(c => c.cluster.name == a.Name);
                var cb = activeCorpusPool.Find(c => c.cluster.name == b.Name);
                return ca.cluster.onlineData.position - cb.cluster.onlineData.position;
            });

            localClusters.AddRange(onlineClusters);
            clusterNames = localClusters;
            // Sibling index is set to list index, so local entries come first and then online
            // ones.
            clusterNames.ForEach(cluster   => cluster.transform.SetSiblingIndex(clusterNames.IndexOf(cluster)));
            // Places the online header right after the local entries, at index 3 when there are 3
            // local entries, which pushes the online entries down by one.
            headerOnlineContent.transform.SetSiblingIndex(nbLocalClusters);
            
            // The listener is removed before being added, so repeated sorts keep a single
            // SelectCorpus call for each scroll change.
            clusterItemsScrollbar.onValueChanged.RemoveListener(SelectCorpus);
            clusterItemsScrollbar.onValueChanged.AddListener(SelectCorpus);

            // Selecting the first entry also scrolls the panels to its top; InitializeCorpusNames
            // calls this only when activeCorpusPool has panels.
            SelectCorpus(clusterNames[0]);
        }

        /// <summary>
        /// Initializes and create each corpus name
        /// </summary>
        public void InitializeCorpusNames()
        {
            // Walks backwards so RemoveAt does not skip entries, destroying each entry whose
            // cluster has no active panel; it compares against the entry's GameObject name, not
            // its Name property.
            for (int i = clusterNames.Count - 1; i >= 0; i--)
            {
                if (activeCorpusPool.Find(e => e.cluster.name == clusterNames[i].name) == null)
                {
                    Destroy(clusterNames[i].gameObject);
                    clusterNames.RemoveAt(i);
                }
            }

            // Without both the prefab and its parent no entries are created or refreshed, but
            // sorting below still runs.
            if ((namePrefab != null) && (nameContent != null))
            {
                foreach (var corpusItem in activeCorpusPool)
                {
                    // Creates an entry for each panel that lacks one, linking it to the panel's
                    // RectTransform for scrolling and to SelectCorpus for clicks; existing entries
                    // only refresh their new-online badge.
                    if (clusterNames.Find(e => e.Name == corpusItem.cluster.name) == null)
                    {
                        ClusterName cn = Instantiate(namePrefab, nameContent);
                        cn.Initialize(corpusItem.cluster.name, corpusItem.GetComponent<RectTransform>(), corpusItem.cluster.onlineCluster);
                        clusterNames.Add(cn);
                        cn.OnClick += SelectCorpus;
                    }
                    else{
                        clusterNames.Find(e => e.Name == corpusItem.cluster.name).refreshBadgeNewCorpus();
                    }
                }
            }

            if (activeCorpusPool.Count > 0)  SortCorpusNames();
        }

        /// <summary>
        /// Unloads the corpus in scene
        /// </summary>
        /// <param name="item">Corpus.</param>
        public void RemoveCorpus(ClusterItem item)
        {
            // The panel is hidden even if it is not in the active pool; only active panels release
            // their tiles and go onto the unused stack, so none is pushed twice.
            item.gameObject.SetActive(false);
            if (activeCorpusPool.Contains(item))
            {
                item.ClearAssets();
                activeCorpusPool.Remove(item);
                unUsedCorpusPool.Push(item);
            }
        }

        /// <summary>
        /// Clear vocabularies in scene.
        /// </summary>
        private void ClearCorpusPool()
        {
            // Iterates backwards because RemoveCorpus removes entries from activeCorpusPool inside
            // the loop.
            for (int i = activeCorpusPool.Count - 1; i >= 0; i--)
            {
                RemoveCorpus(activeCorpusPool[i]);
            }
        }

        /// <summary>
        /// Filter vocabularies and names.
        /// </summary>
        /// <param name="filter">string to filter</param>
        public void Filter(string filter)
        {
            // Case-insensitive filtering: a panel stays visible if any tile title contains the
            // text, and then only those tiles show, or if its localized name equals the text. For
            // example, "sea" shows a panel holding "Seagull" and hides its other tiles.
            if (string.IsNullOrEmpty(filter))
            {
                UnFilter();
                return;
            }

            foreach (var ds in activeCorpusPool)
            {
                ds.gameObject.SetActive(false);

                if (ds.clusterAssets != null)
                {
                    foreach (var d in ds.clusterAssets)
                    {
                        if (d.Content.title.ToUpper().Contains(filter.ToUpper()))
                        {
                            ds.gameObject.SetActive(true);
                            d.gameObject.SetActive(true);
                        }
                        else
                        {
                            d.gameObject.SetActive(false);
                        }
                    }
                }

                // The name match must be whole-string equality, not containment, and when it
                // matches it shows every tile regardless of the title results.
                if (GameManager.Instance.GetSafeTextForKey(ds.cluster.name).ToUpper().Equals(filter.ToUpper()))
                {
                    ds.gameObject.SetActive(true);
                    if (ds.clusterAssets != null)
                    {
                        foreach (var d in ds.clusterAssets)
                        {
                            d.gameObject.SetActive(true);
                        }
                    }
                }

                // Recomputes the panel height; on desktop only the tiles left visible are counted.
                ds.UpdateLayout();
            }
        }

        /// <summary>
        /// Reset filter vocabularies and names.
        /// </summary>
        public void UnFilter()
        {
            // Shows every panel and tile again and recomputes each height from the full tile
            // count.
            foreach (var ds in activeCorpusPool)
            {
                ds.gameObject.SetActive(true);
                if (ds.clusterAssets != null)
                {
                    foreach (var d in ds.clusterAssets)
                    {
                        d.gameObject.SetActive(true);
                    }
                }

                ds.UpdateLayout();
            }
        }

        /// <summary>
        /// Passes the aset selected
        /// </summary>
        /// <param name="newItem"> The element selected</param>
        public void Select(ClusterAssetItem newItem)
        {
            // Acts as a toggle: a selected tile is deselected, and the button is disabled once the
            // list is empty. Otherwise the tile is added, except on mobile, where an eleventh
            // selection is refused with a toast.
            if(selectedItems.Contains(newItem)){
                selectedItems.Remove(newItem);
                newItem.Highlight(false);
                
                if (selectedItems.Count <= 0)
                    selectButton.interactable = false;
            }
            else{
                if (GameManager.IsMobileVersion && selectedItems.Count >= 10) 
                {
                    ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_too_many_images_selected"), ToastManager.ToastStyle.Alert);
                    return;
                }
                selectedItems.Add(newItem);
                newItem.Highlight(true);
                selectButton.interactable = true;
            }
        }
        
        public void ImportNewCorpus()
        {
            AssetManager.instance.ImportNewCluster();
        }

        /// <summary>
        /// Send the element selected to the parent fucntion
        /// </summary>
        public void SendSelectedAsset()
        {
            // A negative Slots value skips the capacity check; otherwise a selection larger than
            // Slots is refused, so with Slots 3 and 4 selected a toast appears and nothing is
            // sent.
            if(AssetManager.instance.Slots >= 0)
            {
                if (AssetManager.instance.Slots < selectedItems.Count)
                {
                    ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_too_many_images"), ToastManager.ToastStyle.Alert);
                    return;
                }
            }
            
            // convert the selectedItems
            List<string[]> data = new List<string[]>();
            int counter = 0;
            foreach( ClusterAssetItem corpusAssetItem in selectedItems ){
                // Each entry holds, in order, the full path under GlobalPath, the author, title,
                // arklink and id as text.
                string[] newSelection = new string[5];
                var imageData = new AssetSourceData(corpusAssetItem.Content);
                newSelection [0] = Path.Combine(AssetManager.instance.GlobalPath, imageData.sourceAdress);
                newSelection [1] = imageData.author;
                newSelection [2] = imageData.title;
                newSelection [3] = imageData.arklink;
                newSelection [4] = imageData.id.ToString();
                data.Add(newSelection);
                corpusAssetItem.Highlight(false);
                counter++;
            }

            // The import starts only when the loading screen's callback runs; once it finishes,
            // the loading screen is hidden and the modal dismissed.
            LoadingManager.Instance.SetLoadingStatus(true, () =>
            {
                StartCoroutine(AssetManager.instance.AddLocalAssetsAsync(data, () =>
                {
                    LoadingManager.Instance.SetLoadingStatus(false);
                    ModalManager.DissMissModal();
                }));
            });
            // The selection is reset at once, before the import runs, because data already holds
            // every value the import needs and the highlights were cleared above.
            selectedItems = new List<ClusterAssetItem>();
        }

        /// <summary>
        /// Highlights only this entry and moves the panel scroll so the panel's top-right corner
        /// sits at the content's top edge. clicked makes the next scrollbar callback keep this
        /// entry instead of choosing one from the scroll value.
        /// </summary>
        public void SelectCorpus(ClusterName cluster)
        {
            cluster.Select(true);
            clusterNames.ForEach((ClusterName e) => { if (e != cluster) e.Select(false);});
            ScrollRect scroll = content.GetComponentInParent<ScrollRect>();
            float newY = CalculateFocusedScrollPosition(cluster.CorpusPos);
            scroll.content.localPosition = new Vector3(scroll.content.localPosition.x, newY, scroll.content.localPosition.z) ;
            clicked = true;
        }

        /// <summary>
        /// Scrollbar handler, where 1 is the top. When not after a click, it takes the last entry
        /// whose panel top, as 1 - depth/contentHeight, is at or above the value: with height 1000
        /// and tops at depths 0 and 400 (1 and 0.6), 0.7 selects the first and 0.5 the second.
        /// </summary>
        public void SelectCorpus(float position)
        {
            ClusterName selected = clusterNames[0];
            //Check if ClusterDisplay click on a corpus or if it is ScrollBar of desktop
            if (clicked) {
                clusterNames.ForEach((cluster) => {if (cluster.IsSelected) selected = cluster;});
            }
            else {
                clusterNames.ForEach((cluster) => {
                    float newY = CalculateFocusedScrollPosition(cluster.CorpusPos);
                    if(1-newY/(content.GetComponent<RectTransform>().rect.height) >= position){   
                        selected = cluster;
                    }
                });
                selected.Select(true);
            }
            clusterNames.ForEach((e) => { if (e != selected) e.Select(false);});
            // Turns the entry's position into a names-scrollbar value, with 1 at the top. For
            // parent height 500, local y -100 and entry height 40, it gives 1 - 80/500 = 0.84.
            // Values below 0.2 snap to 0, and the bar moves only on a jump over 0.6 or near either
            // end.
            float positionBar = 1- (-selected.transform.localPosition.y - selected.GetComponent<RectTransform>().rect.height * 0.5F) / selected.transform.parent.GetComponent<RectTransform>().rect.height;
            positionBar = positionBar < 0.2f ? 0 : positionBar;
            if (Mathf.Abs(clusterNamesScrollbar.value - positionBar) > 0.6f || positionBar == 0 || positionBar > 0.9f)
            {
                clusterNamesScrollbar.value = positionBar;
            }
            clicked = false;
        }

        /// <summary>
        /// Returns the depth of the item's top-right corner below content's origin, as a positive
        /// number; a corner at y = -350 in content space gives 350.
        /// </summary>
        private float CalculateFocusedScrollPosition(RectTransform item)
        {
            Vector2 itemCornerPoint = new Vector2(item.rect.xMax, item.rect.yMax);
            return -content.InverseTransformPoint(item.transform.TransformPoint(itemCornerPoint)).y;
        }

        /// <summary>
        /// If the body page dont have internet connection
        /// </summary>
        private void RefreshNoInternetSign()
        {   
            // Shows the offline panel exactly when ApiServices reports no connection.
            if (ApiServices.Instance.internetIsAvailable)
            {
                bodyNoInternet.SetActive(false);
            }
            else
            {
                bodyNoInternet.SetActive(true);
            }
        }

        /// <summary>
        /// If body page dont have internet connection
        /// </summary>
        public void RefreshInternetStatus()
        {
            // Asks ApiServices to recheck the connection; this method does not itself change
            // bodyNoInternet.
            ApiServices.Instance.CheckInternetConnexion(true);
        }
    }
}
