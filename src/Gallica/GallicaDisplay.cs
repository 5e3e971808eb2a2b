/*
 * Runs the archive search panel. NewSRURequest starts a query for page 1. Its reply goes to
 * receiveNewSRU, which sizes the pagination, then to receiveSRU, which asks for thumbnails, then
 * to receiveTextures, which caches the page and draws it only if it is still currentPage.
 * PageSRURequest serves a cached page at once or fetches it the same way. Every callback captures
 * the loadedPages dictionary that was current when it was sent, so a new query turns earlier
 * replies into no-ops. The request methods start LoadingAnimation when isLoading is false; a
 * failed reply or a finished UpdateDisplay sets it false, which stops the spinner.
 */
using PELVOTIX.Navigation;
using PELVOTIX.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.ProceduralImage;

namespace PELVOTIX.Gallica
{

    /// <summary>
    /// Search panel for the public image archive. It shows 10 results per page, caches loaded
    /// pages, and imports the selected images as assets.
    /// </summary>
    public class GallicaDisplay : MonoBehaviour
    {
        [SerializeField] InputField requestInput;
        [SerializeField] SRUResult localResult;

        [SerializeField] GameObject gallicaItemPrefab;
        /// <summary>
        /// Tiles created so far. The pool grows to the largest result count seen and never shrinks;
        /// extra tiles are only deactivated.
        /// </summary>
        [SerializeField] List<GallicaItem> gallicaItemPool;
        [SerializeField] GridLayoutGroup displayPanel;
        [SerializeField] List<GallicaItem> selectedItems;

        [SerializeField] CanvasGroup displayGroup;
        [SerializeField] ProceduralImage loadingIcon;
        [SerializeField] GallicaPagination pagination;
        [SerializeField] Button importButton;

        [SerializeField] CanvasGroup placeholder;

        /// <summary>
        /// Maps a page number to that page's tile data. Each entry is an object[6] holding texture,
        /// name, title, author, url and ark, in the order SetContent takes them.
        /// </summary>
        Dictionary<int, List<object[]>> loadedPages;

        int currentPage = -1;
        bool isLoading;

        void Awake()
        {
            gallicaItemPool = new List<GallicaItem>();
            loadedPages = new Dictionary<int, List<object[]>>();
        }

        private void Start()
        {
            Hide();
            importButton.interactable = false;
        }

        /// <summary>
        /// A New SRU request has been send Hide - Send - Wait -
        /// </summary>

        public void NewSRURequest()
        {
            ResetSelectedImage();
            if (requestInput.text.Trim() != string.Empty)
            {
                // A new query clears the cache, so pages from the previous search are never
                // reused, and replies to the previous search, which hold the old cache, are
                // dropped.
                var pages = loadedPages = new Dictionary<int, List<object[]>>();
                GallicaRequestManager.SendRequest(requestInput.text, (result, page) => { if (pages == loadedPages) receiveNewSRU(result, page); }, 1);
                currentPage = 1;
                Hide();

                // This guard keeps a single LoadingAnimation coroutine running even when requests
                // overlap.
                if (!isLoading)
                {
                    isLoading = true;
                    StartCoroutine(LoadingAnimation());
                }
            }
        }

        public void PageSRURequest(int page)
        {
            // Set before the cache check, so a reply still pending for another page is cached but
            // not drawn.
            currentPage = page;
            ResetSelectedImage();
            if (requestInput.text.Trim() != string.Empty)
            {
                // On a cache hit the stored list is redrawn without a request; receiveTextures
                // re-stores it under the same key.
                if (loadedPages.ContainsKey(page))
                {
                    List<object[]> textures;
                    loadedPages.TryGetValue(page, out textures);
                    receiveTextures(textures, page);
                    return;
                }
                var pages = loadedPages;
                GallicaRequestManager.SendRequest(requestInput.text, (result, p) => { if (pages == loadedPages) receiveSRU(result, p); }, page);
                Hide();

                if (!isLoading)
                {
                    isLoading = true;
                    StartCoroutine(LoadingAnimation());
                }
            }
        }

        public void receiveNewSRU(SRUResult result, int page)
        {
            // A negative page is taken as a failed reply: the spinner stops and the panel stays
            // hidden.
            if (page < 0)
            {
                if (isLoading)
                    isLoading = false;
                return;
            }
            result = SortResults(result);
            // Each request asks for RequestSize records; a partial last page counts.
            pagination.Initialise(Mathf.CeilToInt(result.numberOfRecords / (float)GallicaRequestManager.Instance.RequestSize));
            receiveSRU(result, page);
        }

        /// <summary>
        /// SRU request result has been received
        /// </summary>
        /// <param name="result"></param>
        public void receiveSRU(SRUResult result, int page)
        {
            if (page < 0)
            {
                if (isLoading)
                    isLoading = false;
                return;
            }

            // Stored as localResult for the thumbnail fetch. The page is passed through so the
            // texture reply can be matched against currentPage.
            localResult = result;
            var pages = loadedPages;
            GallicaRequestManager.FindGallicaThumbnail(localResult, (textures, p) => { if (pages == loadedPages) receiveTextures(textures, p); }, page);
        }

        /// <summary>
        /// Texture are loaded
        /// </summary>
        /// <param name="textures"></param>
        public void receiveTextures(List<object[]> textures, int page)
        {
            if (page >= 0)
            {
                // Remove comes before Add because Dictionary.Add throws on a duplicate key, so a
                // re-fetched or re-served page replaces its old entry.
                if (loadedPages.ContainsKey(page))
                {
                    loadedPages.Remove(page);
                }
                loadedPages.Add(page, textures);
            }

            // Pages that arrive after the user has moved to another page stay in the cache but are
            // not drawn.
            if (page != currentPage)
            {
                return;
            }
            UpdateDisplay(textures);
        }

        private SRUResult SortResults(SRUResult result)
        {
            // Returns the result unchanged, so tiles keep the order the service sent.
            return result;
        }

        /// <summary>
        /// Put the textures into item from pool
        /// </summary>
        /// <param name="newGallicaItems"></param>
        private void UpdateDisplay(List<object[]> newGallicaItems)
        {
            // Pool growth example: a pool of 10 with 4 results adds nothing and hides 6 tiles; a
            // pool of 0 with 10 results creates 10.
            int poolQty = gallicaItemPool.Count;
            int newItemsQty = newGallicaItems.Count;
            if (newItemsQty > poolQty)
            {
                for (int i = 0; i < (newItemsQty - poolQty); i++)
                {
                    GallicaItem go = Instantiate(gallicaItemPrefab).GetComponent<GallicaItem>();
                    gallicaItemPool.Add(go);
                    // SetParent keeps world scale by default, so the local scale is reset to 1
                    // after the tile moves under the grid.
                    go.gameObject.transform.SetParent(displayPanel.transform);
                    go.transform.localScale = Vector3.one;
                }
            }

            // Every tile is deactivated first, so tiles beyond the new count stop showing a
            // previous page.
            foreach (GallicaItem o in gallicaItemPool)
            {
                o.gameObject.SetActive(false);
            }

            for (int i = 0; i < newItemsQty; i++)
            {
                gallicaItemPool[i].SetContent(this,
                                                newGallicaItems[i][0] as Texture2D,
                                                newGallicaItems[i][1] as string,
                                                newGallicaItems[i][2] as string,
                                                newGallicaItems[i][3] as string,
                                                newGallicaItems[i][4] as string,
                                                newGallicaItems[i][5] as string);
                gallicaItemPool[i].gameObject.SetActive(true);
            }

            isLoading = false;

            Display();

        }

        private void CleanResults()
        {
        }

        public void ResetSelectedImage()
        {
            // Highlights are removed first because the tiles stay in the pool and may be reused
            // for the next page.
            foreach (GallicaItem item in selectedItems)
            {
                item.SetHighlight(false);
            }
            selectedItems = new List<GallicaItem>();
        }

        public void ResetDisplay()
        {
            // An empty list hides every pooled tile and stops the spinner, but still shows the
            // empty grid in place of the placeholder.
            UpdateDisplay(new List<object[]>());
        }

        public void SelectItem(GallicaItem i)
        {
            if (selectedItems.Contains(i))
            {
                selectedItems.Remove(i);
                i.SetHighlight(false);
            }
            else
            {
                selectedItems.Add(i);
                i.SetHighlight(true);
            }

            // Import is enabled exactly while at least one tile is selected.
            if (selectedItems.Count > 0)
                importButton.interactable = true;
            else
                importButton.interactable = false;
        }

        public void ImportSelectedItems()
        {
            List<object[]> list = new List<object[]>();
            // A negative Slots value skips the limit. For example, Slots 3 with 5 selected shows
            // the alert and imports nothing, while Slots 3 with 2 selected goes ahead.
            if (AssetManager.instance.Slots >= 0 && AssetManager.instance.Slots < selectedItems.Count)
            {
                ToastManager.Toast(GameManager.Instance.GetTextForKey("TO_too_many_images"), ToastManager.ToastStyle.Alert);
                return;
            }

            foreach (GallicaItem i in selectedItems)
            {
                string name = i.itemName;
                Texture2D texture = i.GetTexture();
                // Uses the same object[6] layout as the cache entries: texture first, then name,
                // title, author, url and ark.
                list.Add(new object[6] { texture, name, i.title, i.author, i.url, i.ark });
            }
            // When the import coroutine finishes, the selection and the grid are cleared and the
            // modal is dismissed.
            StartCoroutine(AssetManager.instance.ImportAssetsFromGallica(list, () => { ResetSelectedImage(); ResetDisplay(); ModalManager.DissMissModal(); }));
        }

        private void Display()
        {
            displayGroup.alpha = 1;
            displayGroup.interactable = true;
            displayGroup.blocksRaycasts = true;

            if (placeholder != null)
            {
                placeholder.alpha = 0;
                placeholder.interactable = false;
                placeholder.blocksRaycasts = false;
            }
        }

        private void Hide()
        {
            displayGroup.alpha = 0;
            displayGroup.interactable = false;
            displayGroup.blocksRaycasts = false;

            // While loading, the placeholder is left as it is; LoadingAnimation hides it when it
            // starts.
            if (placeholder != null && !isLoading)
            {
                placeholder.alpha = 1;
                placeholder.interactable = true;
                placeholder.blocksRaycasts = true;
            }
        }

        IEnumerator LoadingAnimation()
        {
            loadingIcon.type = Image.Type.Filled;
            loadingIcon.fillClockwise = true;
            loadingIcon.fillAmount = 0f;


            float t = 0;
            if (placeholder != null)
            {
                placeholder.alpha = 0;
                placeholder.interactable = false;
                placeholder.blocksRaycasts = false;
            }

            yield return null;

            while (isLoading)
            {
                // t climbs at 2 per second, reaching 1 in 0.5 s, and falls at 1.5 per second,
                // taking about 0.67 s. Flipping fillClockwise at each end makes the fill grow one
                // way and shrink the other.
                if (loadingIcon.fillClockwise)
                {
                    t += Time.deltaTime * 2;
                    if (t >= 1f)
                    {
                        loadingIcon.fillClockwise = false;
                    }

                }
                else
                {
                    t -= Time.deltaTime * 1.5f;
                    if (t <= 0)
                    {
                        loadingIcon.fillClockwise = true;
                    }
                }
                // Clamp keeps any overshoot past 0 or 1 out of SmoothStep, which then eases the
                // fill near both ends.
                loadingIcon.fillAmount = Mathf.SmoothStep(0f, 1f, Mathf.Clamp(t, 0, 1));
                yield return null;
            }

            loadingIcon.fillAmount = 0;
            yield return null;
        }
    }
}
