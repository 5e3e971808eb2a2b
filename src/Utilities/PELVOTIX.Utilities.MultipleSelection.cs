/*
 * Singleton that runs box selection over the current case and turns the chosen items into a
 * temporary group. InitMultipleSelection collects the items that may be picked. CheckSelectedItems
 * then adds or removes items as the selection box overlaps them and has ItemOutlineManager frame
 * or unframe them. HandleMultipleSelection, which needs the case captured by
 * InitMultipleSelection, records the depth of every item and builds a GroupItem parent for the
 * chosen ones. DeselectGroup reverses this: it destroys the frames, moves the children out of the
 * group and restores sibling order from the recorded depths. While frames exist, corner drags and
 * two-finger touches resize every framed item together.
 */
using System.Collections.Generic;
using System.Linq;
using PELVOTIX;
using PELVOTIX.Editor;
using PELVOTIX.Editor.Global;
using PELVOTIX.Serialization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PELVOTIX.Utilities
{

    /// <summary>
    /// multiple selection during editing
    /// 
    /// </summary> 
    public class MultipleSelection : MonoBehaviour
    {
        public static MultipleSelection Instance;

        /// <summary>
        /// Case captured by InitMultipleSelection and reused by HandleMultipleSelection.
        /// </summary>
        private WCase caseTarget;
        /// <summary>
        /// Items the selection box may pick, rebuilt on each InitMultipleSelection call.
        /// </summary>
        private List<ItemWrapper> selectableUnits;
        private List<ItemWrapper> assetsSelected;
        /// <summary>
        /// Per-item frame outlines, written by ItemOutlineManager through the Set, Get and Remove
        /// methods; the resize code works on the items in this dictionary.
        /// </summary>
        private Dictionary<ItemWrapper, ItemOutline> dictionnaryAssetsOutlines;
        /// <summary>
        /// Item-to-depth record taken just before grouping; DeselectGroup uses it to restore
        /// sibling order and then clears it.
        /// </summary>
        public Dictionary<ItemWrapper, int> dictionnaryAssetsDepth;

        /// <summary>
        /// Resize handles, one per frame, that follow the current corner drag.
        /// </summary>
        private List<ResizeHandle> handle;
        /// <summary>
        /// Touch resize panels that take part in the current two-finger gesture.
        /// </summary>
        private List<TouchResize> panels;

        /// <summary>
        /// items currently inside the selection box
        /// </summary>
        public List<ItemWrapper> AssetSelected { get { return assetsSelected; } }

        private bool _isMultipleSelectionPossible;

        public bool IsMultipleSelectionPossible { get { return _isMultipleSelectionPossible; } set {
                _isMultipleSelectionPossible = value;
            } }

        private void Awake()
        {
            if (Instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }
            Instance = this;
        }

        void Start()
        {
            dictionnaryAssetsOutlines = new Dictionary<ItemWrapper, ItemOutline>();
            dictionnaryAssetsDepth = new Dictionary<ItemWrapper, int>();
            selectableUnits = new List<ItemWrapper>();
            assetsSelected = new List<ItemWrapper>();
            handle = new List<ResizeHandle>();
            panels = new List<TouchResize>();
            _isMultipleSelectionPossible = false;
        }

        /// <summary>
        /// Two fingers on the selection: a second touch beginning over a selected item starts the
        /// touch resize, which then follows both touches while they move.
        /// </summary>
        void Update()
        {
            // A gesture needs at least two touches and at least one frame, and only the Began
            // phase of the second touch can start it.
            if (Input.touchCount < 2 || dictionnaryAssetsOutlines.Count == 0) return;
            Touch second = Input.GetTouch(1);
            if (second.phase == TouchPhase.Began)
            {
                // Panels are cleared first, so a second touch that lands outside every frame
                // leaves nothing for later moves to resize.
                panels.Clear();
                // A null camera makes RectangleContainsScreenPoint treat the rects as a
                // screen-space overlay.
                if (dictionnaryAssetsOutlines.Values.Any(o => RectTransformUtility.RectangleContainsScreenPoint(o.RectTransform, second.position, null)))
                    InitMultipleResizeTouch();
            }
            else if (second.phase == TouchPhase.Moved || Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                // After the gesture starts, a move of either finger updates every panel.
                MultipleResizeTouch();
            }
        }

        /// <summary>
        /// set dictionarry selection frame
        /// </summary>
        public void SetDictionnarySelection(ItemWrapper key, ItemOutline value)
        {

            // An existing frame is replaced instead of Add throwing on a duplicate key.
            if (dictionnaryAssetsOutlines.ContainsKey(key))
            {
                dictionnaryAssetsOutlines[key] = value;
            }
            else
            {
                dictionnaryAssetsOutlines.Add(key, value);
            }
        }

        /// <summary>
        /// remove dictionarry selection frame
        /// </summary>
        public void RemoveDictionnarySelection(ItemWrapper key)
        {

            if (dictionnaryAssetsOutlines.ContainsKey(key))
            {
                dictionnaryAssetsOutlines.Remove(key);
            }
        }

        /// <summary>
        /// GET dictionarry selection frame
        /// </summary>
        public ItemOutline GetDictionnarySelection(ItemWrapper key)
        {
            // Returns null for items with no frame, which FrameItem uses to decide to create one.
            ItemOutline selectionItem = null;
            if (dictionnaryAssetsOutlines.ContainsKey(key))
            {
                selectionItem = dictionnaryAssetsOutlines[key];
            }

            return selectionItem;
        }

        /// <summary>
        /// MULTIPLE SELECTION
        /// </summary>//
        public void InitMultipleSelection()
        {
            caseTarget = Editor.Global.EditorManager.Instance.GetCurrentCase() as WCase;
            // Only a WCase supports box selection; for any other current case the method returns
            // before changing anything.
            if (caseTarget == null) { return; }
            _isMultipleSelectionPossible = true;
            selectableUnits.Clear();
            assetsSelected.Clear();
            List<Item> collectedItems = new List<Item>();
            // Linked items of each asset are gathered so that texts tied to an asset are not
            // selectable on their own; locked assets are skipped, but their linked items still
            // count.
            foreach (ItemWrapper it in caseTarget.CaseContent.AssetList)
            {
                AssetItem asset = it as AssetItem;
                if (asset != null)
                {
                    collectedItems.AddRange(asset.GetItemsLinked());
                    if (!asset.GetIsLocked())
                    {
                        selectableUnits.Add(it);
                    }
                }
            }
            
            foreach (ItemWrapper it in caseTarget.CaseContent.TextList)
            {
                TextItem text = it as TextItem;
                // A text is selectable only if it is unlocked and not linked to any asset in the
                // case.
                if (text != null && !collectedItems.Contains(text) && !text.GetIsLocked())
                {
                    selectableUnits.Add(it);
                }
            }
            return;
        }

        public void CheckSelectedItems()
        {
            ItemOutline SelectionBox = ItemOutlineManager.Instance.SelectionBox;
            // Works only while the selection box exists and is visible.
            if (SelectionBox == null || !SelectionBox.gameObject.activeSelf) return;

            // Every selectable item is tested against the box on each call: items that newly
            // overlap are added and framed, and items that stop overlapping are removed and
            // unframed, so the selection follows the box as it is dragged.
            foreach (ItemWrapper item in selectableUnits)
            {
                if (Utils.Instance.OverlapAsset(SelectionBox.RectTransform, item.GetTransform().GetComponent<RectTransform>()))
                {
                    if (!assetsSelected.Contains(item))
                    {
                        assetsSelected.Add(item);
                        ItemOutlineManager.Instance.FrameItem(item);
                    }
                }
                else if (assetsSelected.Contains(item))
                {
                    assetsSelected.Remove(item);
                    ItemOutlineManager.Instance.DeleteFrame(item);
                }
            }
        }

        /// <summary>
        ///FUNCTION FOR GROUP OF ARTICLES SELECTED
        /// </summary>//
        public GroupItem HandleMultipleSelection()
        {
            // While the box is visible, the zero size hides it.
            ItemOutlineManager.Instance.SelectionBox.UpdateSelection(Vector2.zero, Vector2.zero);
            _isMultipleSelectionPossible = false;
            // Returns null when nothing was picked, leaving the depth record untouched.
            if (assetsSelected.Count == 0) { return null; } // No assets are selected

            // Depths are recorded for every asset and text in the case, not only the selected
            // ones. Foreach casts each entry, so the lists must hold only AssetItem and TextItem,
            // and Add throws on a key left over from an earlier grouping.
            foreach(AssetItem asset in caseTarget.CaseContent.AssetList)
            {
                asset.SyncDepth();
                dictionnaryAssetsDepth.Add(asset, asset.GetDepth());
            }
            foreach (TextItem txt in caseTarget.CaseContent.TextList)
            {
                txt.SyncDepth();
                dictionnaryAssetsDepth.Add(txt, txt.GetDepth());
            }
            return CreateGroupGameObject();
        }

        /// <summary>
        /// FUNCTION FOR MULTIPLE SELECTION
        /// </summary>//
        public GroupItem CreateGroupGameObject()
        {
            // The group is created under the first selected item's parent, so at least one item
            // must be selected.
            Transform parent = assetsSelected[0].GetTransform().parent;

            GameObject groupItem = new GameObject("MultiSelection");
            RectTransform groupRect = groupItem.AddComponent<RectTransform>();
            groupRect.SetParent(parent);
            groupRect.localScale = Vector3.one;
            // Size and position are reset first, then set to the selected items' bounding rect
            // from Utils.GetGroupRect, with the rect's center as the local position.
            groupRect.sizeDelta = Vector2.zero;
            groupRect.anchoredPosition = Vector2.zero;

            Rect r = Utils.Instance.GetGroupRect(assetsSelected);
            groupRect.transform.localPosition = r.center;
            groupRect.sizeDelta = r.size;
            GroupItem group = groupItem.AddComponent<GroupItem>();

            GroupData gd = new GroupData();
            foreach (ItemWrapper item in assetsSelected)
            {
                AssetItem currentAsset = item as AssetItem;
                if (currentAsset != null)
                {
                    gd.Add(currentAsset.GetData());
                }
                TextItem txtItem = item as TextItem;
                if (txtItem != null)
                {
                    gd.Add(txtItem.GetData());
                }
                group.AddItemsContent(item);
                // SetParent keeps the world position by default, so items stay where they were on
                // screen.
                item.GetTransform().SetParent(groupRect);
            }
            group.SetContent(gd);
            return group;
        }

        /// <summary>
        /// DESELECTION OF ITEM (FOR MULTIPLE SELECTION)
        /// </summary>
        public void DeselectGroup(GroupItem it)
        {
            // Listeners are notified first, while the group still holds its children.
            GroupItem.OnGroupDeselected?.Invoke(it);
            //DESTROY ALL OUTLINES
            foreach (KeyValuePair<ItemWrapper, ItemOutline> entry in dictionnaryAssetsOutlines)
            {
                // Every per-item frame is destroyed and the dictionary is emptied afterwards, not
                // inside the loop.
                Destroy(entry.Value.gameObject);
            }
            dictionnaryAssetsOutlines.Clear();

            //DESTROY GROUP
            Transform parent = it.transform.parent;
            // GetComponentsInChildren also returns the group's own transform and its
            // grandchildren, so only direct children are moved back to the group's former parent.
            foreach (Transform t in it.GetComponentsInChildren<Transform>())
            {
                if (t.parent == it.transform)
                {
                    t.SetParent(parent);
                }
            }
            // Destroy takes effect at the end of the frame, and the children have already been
            // moved out so they survive it.
            Destroy(it.gameObject);

            //REFRESH DEPTH
            for (int i = 0; i < dictionnaryAssetsDepth.Count; i++)
            {
                KeyValuePair<ItemWrapper, int> myKey = dictionnaryAssetsDepth.FirstOrDefault(x => x.Value == i);

                if (myKey.Key != null)
                {
                    AssetItem assetInKey = myKey.Key as AssetItem;
                    if (assetInKey != null)
                    {
                        assetInKey.transform.SetSiblingIndex(myKey.Value);
                    }
                    else
                    {
                        TextItem textInKey = myKey.Key as TextItem;
                        if (textInKey != null)
                        {
                            textInKey.transform.SetSiblingIndex(myKey.Value);
                        }
                    }
                }

            }
            // Cleared so that the next HandleMultipleSelection can Add without duplicate keys.
            dictionnaryAssetsDepth.Clear();
        }

        /// <summary>
        /// DRAG FUNCTION FOR ITEM (FOR MULTIPLE SELECTION)
        /// </summary>
        //CORNER RESIZE__________________________
        public void ResizeItems(ResizeHandle cornerName)//ITEMS
        {
            // On each frame, finds the handle whose name matches the dragged one, so dragging one
            // corner drives the same corner on every framed item. Each handle is primed with its
            // own item's position and size, but initDrag measures the offset from the dragged
            // handle, cornerName.
            handle.Clear();
            foreach (KeyValuePair<ItemWrapper, ItemOutline> entry in dictionnaryAssetsOutlines)
            {
                Transform child = Utils.Instance.RecursiveFindChild(entry.Value.transform, cornerName.name);
                if (child != null)
                {
                    // A matching child without a ResizeHandle ends the scan, and any handles found
                    // before it stay in the list.
                    if (child.GetComponent<ResizeHandle>() == null) { return; }
                    Vector2 pos = entry.Key.GetTransform().position;
                    Vector2 size = entry.Key.GetRectSize();
                    child.GetComponent<ResizeHandle>().initDrag(pos, size, cornerName);
                    handle.Add(child.GetComponent<ResizeHandle>());
                }

            }

        }
        public void OnResize(Vector2 pos, Vector2 pressPos)
        {
            foreach (ResizeHandle r in handle)
            {
                // Every primed handle gets the same pointer and press positions, so they scale by
                // the same proportional rule.
                r.HandleMultipleDrag(pos, pressPos);
            }
        }

        public void EndResize()
        {
            ResizeHandle r;
            for (int i = 0; i < handle.Count; i++)
            {
                r = handle[i];
                ItemOutline line = r.GetComponentInParent<ItemOutline>();
                // Each handle's frame is mapped back to its item by searching the dictionary by
                // value, and then an undo entry is pushed for that item.
                ItemWrapper item = dictionnaryAssetsOutlines.FirstOrDefault(x => x.Value == line).Key;
                r.HandleEndDrag(item, item.GetTransform().position, item.GetRectSize());
            }
        }

        /// <summary>
        /// TOUCH RESIZE FOR MOBILE (FOR MULTIPLE SELECTION)
        /// </summary>
        public void InitMultipleResizeTouch()
        {
            panels.Clear();
            // Every frame that has a TouchResize child starts resizing and joins the gesture.
            foreach (KeyValuePair<ItemWrapper, ItemOutline> entry in dictionnaryAssetsOutlines)
            {
                TouchResize touchResize = entry.Value.GetComponentInChildren<TouchResize>();
                if (touchResize != null)
                {
                    touchResize.StartResize();
                    panels.Add(touchResize);
                }
            }
        }

        /// <summary>
        /// DRAG FUNCTION FOR ITEM (FOR MULTIPLE SELECTION)
        /// </summary>
        public void MultipleResizeTouch()
        {
            TouchResize touchResize;
            // Each panel in the current gesture reads the touches and resizes its own item.
            for (int i = 0; i < panels.Count; i++)
            {
                touchResize = panels[i];
                touchResize.ResizeOnTouch();
            }
        }
    }
}
