/*
 * Rebuilds the list of rows for one case's contents whenever the properties panel changes mode or
 * a caller raises the static list-changed event through CallRefresh. A rebuild destroys every
 * existing row, creates one row per asset and then one per text, parents them under the layout
 * panel, and switches between the empty-state and list objects. GetCaseContent resolves whatever
 * the case selector currently holds into the case that owns it. Group selection events are
 * mirrored by selecting or unselecting the rows whose referenced Item belongs to the group.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using Guirao.UltimateTextDamage;
using UnityEngine.Networking;
using PELVOTIX.Editor.Global;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Navigation;
using PELVOTIX.UI;
using PELVOTIX.Utilities;


namespace PELVOTIX.Editor
{
    public class CaseAssetDisplay : MonoBehaviour
    {
        #region Public Variables

        public delegate void ListCaseEvent(CaseContent caseContent);
        /// <summary>
        /// Static, so CallRefresh rebuilds every subscribed display with the same case content.
        /// </summary>
        public static event ListCaseEvent listCaseChanged;


        [SerializeField]
        private AssetCaseItemList assetPrefab;

        [SerializeField]
        private List<AssetCaseItemList> assetPool;

        [Tooltip("show if the case is empty")]
        [SerializeField]
        private GameObject emptyState;

        [Tooltip("show if the case is not empty will contain case item and scroll bar")]
        [SerializeField]
        private GameObject assetDisplay;

        [Tooltip("contain case item")]
        [SerializeField]
        private LayoutGroup assetPanel;

        [SerializeField]
        private RectTransform assetContent;

        [SerializeField]
        private AssetSourceItem selectedAsset;

        [SerializeField]
        private SideBarDropdown sidBarDropdown;

        #endregion
        #region Private Variables

        private bool isInitiated = false;

        #endregion

        #region MonoBehaviour
        void Awake()
        {
            assetPool = new List<AssetCaseItemList>();
            // All four subscriptions are removed in OnDestroy; any subscription added here needs a
            // matching removal there.
            PropertiesPanel.OnModeChanged += Refresh;

            GroupItem.OnGroupSelected += SelectGroup;
            GroupItem.OnGroupDeselected += UnSelectGroup;
            listCaseChanged += Refresh;
        }

        
        protected void OnDestroy()
        {
            PropertiesPanel.OnModeChanged -= Refresh;

            GroupItem.OnGroupSelected -= SelectGroup;
            GroupItem.OnGroupDeselected -= UnSelectGroup;
            listCaseChanged -= Refresh;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// destroy all existing object on the case
        /// </summary>
        private void EmptyAllAsset()
        {
            // Removes index 0 until the pool is empty; Unity defers the actual Destroy to the end
            // of the frame, but the rows leave the pool at once.
            while (assetPool.Count > 0)
            {
                Destroy(assetPool[0].gameObject);
                assetPool.Remove(assetPool[0]);
            }
        }
        /// <summary>
        /// add on asset existing on the case
        /// </summary>
        /// <param name="asset"></param>
        private void AddAsset(AssetItem asset)
        {
            // Rows are created without a parent; Refresh attaches them to the panel afterwards.
            AssetCaseItemList node = Instantiate(assetPrefab);
            assetPool.Add(node);
            node.SetImage(asset.gameObject.name,asset.GetTexture());
            node.SetImage(asset.gameObject.name,asset.GetTexture());
            node.SetAssetReference(asset);
        }
        /// <summary>
        /// same as add asset but for texts
        /// </summary>
        /// <param name="text"></param>
        private void AddText(TextItem text)
        {
            AssetCaseItemList node = Instantiate(assetPrefab);
            assetPool.Add(node);
            // Text rows get no sprite, only the text marker.
            node.SetActiveTextImage();
            node.SetAssetReference(text);
        }
        #endregion

        #region Public Methods

        public static CaseContent GetCaseContent(IDefaultItem currentItem)
        {
            if (currentItem == null)
            {
                return null;
            }

            // Resolution order: a WCase is used directly, an Item is used as is, and a group falls
            // back to its first member. For an Item, the WCase is searched from the item's
            // grandparent transform upward, because GetComponentInParent also checks that
            // transform itself.
            WCase wcase = currentItem as WCase;
            if (wcase == null)
            {
                Item item = currentItem as Item;
                if (item == null)
                {
                    GroupItem gp = currentItem as GroupItem;
                    // A selection that is neither a case, an item nor a group, or a group with no
                    // members, gives null.
                    if (gp == null || gp.GetItemsContent().Count==0)
                    {   //aucun asset dans le groupe ou pas de groupe sélectionné
                        return null;
                    }
                    item = gp.GetItemsContent()[0] as Item;
                }
                // Reached with null when the group's first member is not an Item.
                if (item == null)
                {
                    return null;
                }

                Transform wcaseTransform = item.transform.parent.transform.parent;
                if (wcaseTransform == null)
                {
                    return null;
                }
                wcase = wcaseTransform.GetComponentInParent<WCase>();
                if (wcase == null)
                {
                    return null; 
                }
            }
            return wcase.CaseContent;
        }
        public static void CallRefresh(CaseContent caseContent)
        {
            listCaseChanged?.Invoke(caseContent);
        }
        private void Refresh(PropertiesPanel.PropertiesMode newMode)
        {
            // The new mode is not read; the case is recomputed from the selector's current item.
            Refresh(GetCaseContent(CaseSelector.Instance.CurrentItem));
        }
        private void Refresh(CaseContent caseContent)
        {
            // Old rows are always cleared first, so a null or empty case leaves no rows and shows
            // the empty state.
            EmptyAllAsset();
            if (caseContent != null && (caseContent.AssetList.Count != 0 || caseContent.TextList.Count != 0))
            {

                foreach (AssetItem asset in caseContent.AssetList)
                {
                    AddAsset(asset);
                }
                foreach (TextItem text in caseContent.TextList)
                {
                    AddText(text);
                }
                int depth = 0;
                foreach (AssetCaseItemList item in assetPool)
                {
                    // Each row is deactivated while its lock icon, parent, scale and cell width
                    // are set, then reactivated.
                    item.gameObject.SetActive(false);
                    

                    item.RefershLockImage();
                    item.transform.SetParent(assetPanel.transform);
                    
                    // SetParent keeps world scale by default, so the local scale is reset to one
                    // to match the panel.
                    item.transform.localScale = Vector3.one;
                    if (assetPanel is GridLayoutGroup)
                        item.displayConstraint = ((GridLayoutGroup)assetPanel).cellSize.x;
                    item.gameObject.SetActive(true);
                    item.transform.SetParent(assetPanel.transform);

                    depth += 1;
                }
                assetPanel.gameObject.SetActive(true);

                if (emptyState != null)
                {
                    emptyState.SetActive(false);
                }
                if (assetDisplay != null)
                {
                    assetDisplay.SetActive(true);
                }
            }
            else
            {
                if (emptyState != null)
                {
                    emptyState.SetActive(true);
                }
                if (assetDisplay != null)
                {
                    assetDisplay.SetActive(false);
                }
            }
            // Layouts are marked for rebuild in both branches, so the panel resizes to the new row
            // count.
            LayoutRebuilder.MarkLayoutForRebuild(assetContent);
            if (assetPanel != null)
            {
                LayoutRebuilder.MarkLayoutForRebuild(assetPanel.GetComponent<RectTransform>());
            }
            if(sidBarDropdown != null)
            {
                sidBarDropdown.Refresh();
            }
        }

        private void SelectGroup(GroupItem grp)
        {
            foreach(ItemWrapper iw in grp.GetItemsContent())
            {
                if(iw is Item item)
                {
                    // Rows are matched to the Item by reference; members with no row in this
                    // display are skipped.
                    AssetCaseItemList acil = assetPool.Find(x => x.GetAssetReference() == item);
                    if(acil != null)
                    {
                        // Select on the row also raises OnAssetSelected for it.
                        acil.Select();
                    }
                }
            }
        }

        private void UnSelectGroup(GroupItem grp)
        {
            foreach (ItemWrapper iw in grp.GetItemsContent())
            {
                if (iw is Item item)
                {
                    AssetCaseItemList acil = assetPool.Find(x => x.GetAssetReference() == item);
                    if (acil != null)
                    {
                        acil.UnSelect();
                    }
                }
            }
        }

        #endregion
    }
}
