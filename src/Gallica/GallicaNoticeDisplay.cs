/*
 * Lists every Gallica asset held by AssetManager as pooled GallicaNoticeItem entries under an
 * anchor. Initialise first returns all shown items to a stack of inactive ones. It then walks the
 * local asset dictionary and, for each entry flagged isGallica, takes an item from that stack or
 * makes a new prefab instance. Items move between the active list and the pool only through
 * GetEmptyItem and DumpItem.
 */
using System.Collections;
using System.Collections.Generic;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace PELVOTIX.Gallica
{
    public class GallicaNoticeDisplay : MonoBehaviour
    {
        private List<GallicaNoticeItem> currentNoticeItems;
        private Stack<GallicaNoticeItem> availableNoticeItems;

        [SerializeField] private GallicaNoticeItem gallicaItemPrefab;
        [SerializeField] private Transform anchor;
        [SerializeField] private CanvasGroup warningCanvas;

        private void Awake()
        {
            currentNoticeItems = new List<GallicaNoticeItem>();
            availableNoticeItems = new Stack<GallicaNoticeItem>();
        }
        
        /// <summary>
        /// Start runs once per component, so once OnDisable has cleared the list it stays empty
        /// until Initialise is called again.
        /// </summary>
        private void Start()
        {
            Initialise();
        }

        private void OnDisable()
        {
            Clear();
        }

        /// <summary>
        /// Initialise Gallica Notice page
        /// </summary>
        public void Initialise()
        {
            Clear();
            // The warning is shown up front and hidden as soon as one Gallica item is placed, so
            // it stays visible only when none were placed.
            if (warningCanvas != null)
            {
                warningCanvas.alpha = 1;
            }
            
            foreach(var content in AssetManager.instance.localAssetsDictionary) {
                AssetSourceData data = content.Value;
                if (data.isGallica)
                {
                    GallicaNoticeItem tmpItem = GetEmptyItem();
                    if (tmpItem != null)
                    {
                        tmpItem.gameObject.SetActive(true);
                        tmpItem.SetContent(data);
                            
                        tmpItem.transform.SetParent(anchor);
                        // SetParent keeps the world transform by default, so the local scale is
                        // reset to undo any change that reparenting under the anchor made.
                        tmpItem.transform.localScale = Vector3.one;
                            
                        currentNoticeItems.Add(tmpItem);

                        if (warningCanvas != null)
                        {
                            warningCanvas.alpha = 0;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or Instantiates an available Item
        /// </summary>
        public GallicaNoticeItem GetEmptyItem()
        {
            GallicaNoticeItem tmp = null;
            // Returns null when the pool is empty and no prefab is assigned; Initialise then skips
            // that asset.
            if (availableNoticeItems.Count > 0)
                tmp = availableNoticeItems.Pop();
            else if (gallicaItemPrefab != null)
                tmp = Instantiate(gallicaItemPrefab);
            return tmp;
        }
        
        /// <summary>
        /// Adds the item in the unused item list
        /// </summary>
        public void DumpItem(GallicaNoticeItem Item)
        {
            Item.gameObject.SetActive(false);
            availableNoticeItems.Push(Item);
        }
        
        /// <summary>
        /// Resets the Display
        /// </summary>
        public void Clear()
        {
            // Walks backwards so RemoveAt never shifts an entry not yet visited; DumpItem
            // deactivates each one and pushes it onto the pool.
            for (int i = currentNoticeItems.Count - 1; i >= 0; i--)
            {
                DumpItem(currentNoticeItems[i]);
                currentNoticeItems.RemoveAt(i);
            }
        }
    }
}
