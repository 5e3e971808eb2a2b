/*
 * Lists the entries of AssetManager.instance.localAssetsDictionary as pooled AssetSourceItem views
 * and shows the title, author and link of the one the user selects. Refresh runs whenever the
 * manager raises OnLocalAssetUpdated. It grows the pool to the dictionary size and fills one view
 * per entry whose file exists under LocalPath. It also filters views by file name and places each
 * under either the Gallica panel or the regular panel. Selection arrives through static
 * AssetSourceItem events and fills a shared details panel, whose link GotoLink opens. The manager
 * reference is cached in Start, so Refresh and OnAddLocalClick rely on Start having run first.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class AssetDisplay : MonoBehaviour
    {
        #region SerializedVars
        [SerializeField]
        private AssetSourceItem assetPrefab;
        /// <summary>
        /// Views created so far; Refresh only adds to it, and views it no longer needs are hidden
        /// rather than destroyed.
        /// </summary>
        [SerializeField]
        private List<AssetSourceItem> assetPool;

        [SerializeField]
        private GameObject emptyState;
        [SerializeField]
        private GameObject assetDisplay;
        [SerializeField]
        private GameObject assetHeader;
        [SerializeField]
        private LayoutGroup assetPanel;
        /// <summary>
        /// Gallica entries go under gallicaPanel and the rest under assetPanel; each header is
        /// optional and follows its panel's visibility.
        /// </summary>
        [SerializeField]
        private GameObject gallicaHeader;
        [SerializeField]
        private LayoutGroup gallicaPanel;

        [SerializeField]
        private RectTransform assetContent;
        [SerializeField]
        private InputField assetNameFilter;
        [SerializeField]
        private Dropdown assetTagFilter;


        /// <summary>
        /// Item whose details fill selectedDisplay; UnSelect clears it only when the unselected
        /// item is this one.
        /// </summary>
        [SerializeField]
        private AssetSourceItem selectedAsset;
        [SerializeField]
        private CanvasGroup selectedDisplay;
        [SerializeField]
        private Text titleDisplay;
        [SerializeField]
        private Button GallicaButton;
        #endregion
        /// <summary>
        /// Link of the selected source, set in Select and cleared in UnSelect; GotoLink opens it.
        /// </summary>
        private string arkDisplay;

        private AssetManager am;
        private bool isInitiated = false;

        private void Awake()
        {
            // Any list serialized in the Inspector is replaced, so the pool starts empty and
            // Refresh creates views on demand.
            assetPool = new List<AssetSourceItem>();
            // These static events are subscribed here and removed in OnDestroy.
            AssetSourceItem.OnAssetSelected += Select;
            AssetSourceItem.OnAssetUnSelected += UnSelect;
            ProjectManager.OnProjectClosed += HandleProjectClose;
        }

        private void OnEnable()
        {
            // Removed first, so enabling the display again keeps a single subscription; it is
            // kept while disabled and removed in OnDestroy.
            AssetManager.OnLocalAssetUpdated -= Refresh;
            AssetManager.OnLocalAssetUpdated += Refresh;
        }

        private void OnDestroy()
        {
            AssetManager.OnLocalAssetUpdated -= Refresh;
            AssetSourceItem.OnAssetSelected -= Select;
            AssetSourceItem.OnAssetUnSelected -= UnSelect;
            ProjectManager.OnProjectClosed -= HandleProjectClose;
        }

        private void Start()
        {
            am = AssetManager.instance;
        }

        private void HandleProjectClose(ComicData project)
        {
            // Closing a project clears the details panel only when something is selected.
            if (selectedAsset != null)
            {
                UnSelect(selectedAsset);
            }
        }


        private void EmptyAllAsset()
        {
            // Iterates a copy because removing from assetPool while enumerating it would throw.
            foreach (var item in new List<AssetSourceItem>(assetPool))
            {
                assetPool.Remove(item);
                Destroy(item.gameObject);
            }
        }

        private void AddAsset()
        {
            var newAsset = Instantiate(assetPrefab);
            // New views start hidden; Refresh activates only those that get an existing file and
            // match the name filter.
            newAsset.gameObject.SetActive(false);
            assetPool.Add(newAsset);
            newAsset.transform.SetParent(assetPanel.transform);
            // SetParent keeps the world position and may change the local scale to do so, so the
            // scale is reset to one afterwards.
            newAsset.transform.localScale = Vector3.one;
        }

        private void Refresh()
        {
            List<System.Guid> guidToRemoves = new List<System.Guid>();
            if (assetPool != null)
            {
                int poolLenght = assetPool.Count;
                int dictLenght = am.localAssetsDictionary.Count;
                // The pool only grows here: with 3 views and 5 entries, two views are added; with
                // more views than entries, none are removed.
                if (dictLenght > poolLenght)
                {
                    for (int i = 0; i < dictLenght - poolLenght; i++)
                    {
                        AddAsset();
                    }
                }

                poolLenght = assetPool.Count;
                int gallicaLenght = 0;
                int activeItem = 0;
                // activeItem advances only for entries whose file exists, so a missing file takes
                // no view: 5 entries with 1 missing fill views 0 to 3.
                foreach (KeyValuePair<System.Guid, AssetSourceData> em in am.localAssetsDictionary)
                {
                    if (assetPanel is GridLayoutGroup gl)
                    {
                        assetPool[activeItem].displayConstraint = gl.cellSize.x;
                    }
                    // An entry whose file is gone from LocalPath is queued in guidToRemoves and
                    // removed after the loop, since the dictionary cannot change while it is being
                    // enumerated.
                    if (File.Exists(Path.Combine(AssetManager.instance.LocalPath, em.Value.sourceAdress)))
                    {
                        assetPool[activeItem].SetImage(Path.GetFileName(em.Value.sourceAdress), em.Value.Sprite);
                        assetPool[activeItem].SetSourceId(em.Key);
                        // string.Contains is case-sensitive here, and an empty filter text matches
                        // every name.
                        if (Path.GetFileName(em.Value.sourceAdress).Contains(assetNameFilter.text))
                        {
                            assetPool[activeItem].gameObject.SetActive(true);
                            if (em.Value.isGallica)
                            {
                                gallicaLenght++;
                                assetPool[activeItem].transform.SetParent(gallicaPanel.transform);
                            }
                            else
                            {
                                assetPool[activeItem].transform.SetParent(assetPanel.transform);
                            }
                        }
                        else
                        {
                            assetPool[activeItem].gameObject.SetActive(false);
                        }

                        activeItem++;
                    }
                    else
                    {
                        guidToRemoves.Add(em.Key);
                        Debug.Log("File not found");
                    }
                }

                // Hides views past the last filled one, left over from earlier refreshes that had
                // more entries.
                for (int i = activeItem; i < assetPool.Count; i++)
                {
                    assetPool[i].gameObject.SetActive(false);
                }

                if (gallicaHeader != null)
                {
                    gallicaHeader.SetActive(gallicaLenght > 0);
                }
                gallicaPanel.gameObject.SetActive(gallicaLenght > 0);
                if (assetHeader != null)
                {
                    // The regular header and panel count every dictionary entry that is not a
                    // visible Gallica item, including entries hidden by the filter: 4 entries with
                    // 1 visible Gallica item give 3, so both show.
                    assetHeader.SetActive((am.localAssetsDictionary.Count - gallicaLenght) > 0);
                }
                assetPanel.gameObject.SetActive((am.localAssetsDictionary.Count - gallicaLenght) > 0);
            }

            foreach (var item in guidToRemoves)
            {
                am.RemoveLocalAsset(item);
            }

            // Measured after RemoveLocalAsset has run for the missing files.
            bool hasContent = am.localAssetsDictionary.Count != 0;

            // emptyState shows when there is no content and assetDisplay when there is; each is
            // switched only when its current state differs.
            if (emptyState != null && emptyState.activeSelf == hasContent)
            {
                emptyState.SetActive(!hasContent);
            }
            if (assetDisplay != null && assetDisplay.activeSelf != hasContent)
            {
                assetDisplay.SetActive(hasContent);
            }

            // Views were reparented and toggled above, so the content and both panels are marked
            // to recompute their layout.
            LayoutRebuilder.MarkLayoutForRebuild(assetContent);
            if (gallicaPanel != null)
            {
                LayoutRebuilder.MarkLayoutForRebuild(gallicaPanel.GetComponent<RectTransform>());
            }
            if (assetPanel != null)
            {
                LayoutRebuilder.MarkLayoutForRebuild(assetPanel.GetComponent<RectTransform>());
            }
        }

        private void Select(AssetSourceItem AssetSource)
        {
            selectedDisplay.gameObject.SetActive(true);
            // The previously selected item is told to unselect before the new one replaces it.
            if (selectedAsset != null)
            {
                selectedAsset.UnSelect();
            }
            selectedAsset = AssetSource;

            AssetSourceData data = AssetSource.GetContent();
            // An empty title hides the details object; otherwise the text reads title, a dash,
            // then author, with a fixed placeholder for an empty author.
            if (data.title == "")
            {
                titleDisplay.text = "";
                selectedDisplay.gameObject.SetActive(false);

            }
            else
            {
                titleDisplay.text = ((data.title == "") ? "Inconnu" : data.title) + " - " + ((data.author == "") ? "Inconnu" : data.author);
            }

            // With neither title nor source address, the panel is hidden through its CanvasGroup
            // and taken out of layout, and the method returns before the Gallica button and link
            // are set.
            if (string.IsNullOrWhiteSpace(data.title + data.sourceAdress))
            {
                selectedDisplay.alpha = 0;
                selectedDisplay.blocksRaycasts = false;
                selectedDisplay.interactable = false;
                selectedDisplay.GetComponent<LayoutElement>().ignoreLayout = true;
                return;
            }

            if (GallicaButton != null)
            {
                GallicaButton.gameObject.SetActive(data.isGallica);
            }
            arkDisplay = data.arklink;
            selectedDisplay.alpha = 1;
            selectedDisplay.blocksRaycasts = true;
            selectedDisplay.interactable = true;
            selectedDisplay.GetComponent<LayoutElement>().ignoreLayout = false;
        }

        private void UnSelect(AssetSourceItem AssetSource)
        {
            // An unselect from another item still clears the details panel but keeps
            // selectedAsset.
            if (selectedAsset == AssetSource)
            {
                selectedAsset = null;
            }
            titleDisplay.text = "";
            arkDisplay = "";
            selectedDisplay.alpha = 0;
            selectedDisplay.blocksRaycasts = false;
            selectedDisplay.interactable = false;
            // ignoreLayout takes the hidden panel out of its parent's layout so it uses no space.
            selectedDisplay.GetComponent<LayoutElement>().ignoreLayout = true;
        }


        public void OnAddLocalClick()
        {
            // Before Start caches the manager, a click does nothing.
            if (am != null)
            {
                am.ImportNewLocalAsset();
            }
        }


        public void GotoLink()
        {
            // A blank link, as left by UnSelect, opens nothing.
            if (!string.IsNullOrWhiteSpace(arkDisplay))
            {
                Application.OpenURL(arkDisplay);
            }
        }
    }
}
