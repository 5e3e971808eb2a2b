/*
 * Represents a group of page items that acts as one item, holding its GroupData, its member
 * wrappers, a lock flag and a selected flag. Ordering, mirroring and rotation change only the
 * group's own transform; each runs once and then pushes a do/undo pair onto ActionStack. Selection
 * raises static events that the case display uses to highlight member rows, SetIsLocked passes the
 * lock state down to members that are Items, and Delete deletes every member before clearing the
 * case selector. Copy stores a deep copy of the group data with its items emptied, plus copies of
 * whatever MultipleSelection currently holds.
 */
using System;
using System.Linq;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Interfaces;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Rendering;
using Microsoft.Win32;

namespace PELVOTIX.Editor
{
    public class GroupItem : MonoBehaviour, ItemWrapper, IPointerDownHandler, IAssetItem, IDefaultItem
    {
        public delegate void GroupItemEvent(GroupItem asset);
        public static event GroupItemEvent OnAssetDeleted;
        public static event GroupItemEvent OnGroupSelected;
        /// <summary>
        /// OnGroupDeselected is a plain delegate field, unlike the two events above, so code
        /// outside the class can also assign or invoke it.
        /// </summary>
        public static GroupItemEvent OnGroupDeselected;

        [SerializeField] 
        private int constraint = 400;

        private bool isLocked;
        private GroupData content;

        private List<ItemWrapper> m_items;

        private bool isSelected = false;

        public void ApplySize(Vector2 scale)
        {
            GetComponent<RectTransform>().sizeDelta = scale; ;
        }
        public Vector2 GetRectSize()
        {
            // Returns the size in page render space: a 100x50 rect at a zoom of 2 returns 200x100.
            return GetComponent<RectTransform>().sizeDelta * PageEditor.PageRenderZoom;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        /// <summary>
        /// add an item to m_items, content included here should be already existing on the app, simply re organizing how they are saved
        /// </summary>
        /// <param name="items"></param>
        public void AddItemsContent(ItemWrapper items)
        {
            if (m_items == null)
            {
                m_items = new List<ItemWrapper>();
            }
            // Members are not checked for duplicates; a wrapper added twice is held twice.
            m_items.Add(items);
        }

        public void SetContent(object obj)
        {
            if (obj is GroupData grp)
            {
                // A group whose id is unset gets a fresh Guid before it is stored, and an existing
                // id is kept; objects that are not GroupData are ignored.
                if (grp.groupId == default(Guid))
                {
                    grp.groupId = Guid.NewGuid();

                }
                content = grp;
            }
        }

        public GroupData GetData()
        {
            // Transform and depth are read from the live RectTransform and sibling index on each
            // call, so the returned data reflects the current layout.
            content.transform = new TransformData(GetComponent<RectTransform>());
            content.depth = transform.GetSiblingIndex();

            return content;
        }

        /// <summary>
        /// //unused since we aren't linking an item to this class
        /// required by the interface
        /// </summary>
        /// <returns></returns>
        public string GetItemId()
        {
            return null;
        }

        /// <summary>
        /// used to get every item/asset possessed by this item
        /// </summary>
        /// <returns></returns>
        public List<ItemWrapper> GetItemsContent()
        {
            return m_items;
        }

        public void Select(bool b)
        {
            isSelected=b;
            // ItemOutlineManager is called for both selecting and deselecting; the flag decides
            // which event fires.
            ItemOutlineManager.SelectItem(this);
            // Raises the selected event when b is true and the deselect delegate otherwise.
            if (b) OnGroupSelected?.Invoke(this); else OnGroupDeselected?.Invoke(this);
        }
        public void Delete()
        {
            if(isSelected)
            {
                ItemOutlineManager.SelectItem(this);
            }
            // Members are deleted one by one after the group leaves the multiple selection, and
            // the member list is then cleared; this method does not destroy the group object
            // itself.
            MultipleSelection.Instance.DeselectGroup(this);

            foreach (ItemWrapper item in m_items)
            {
                item.Delete();
            }
            m_items.Clear();
            CaseSelector.Instance.CurrentItem = null;
        }


        /// <summary>
        /// Event when the source asset display is it's panel
        /// </summary>
        /// <param name="eventData"></param>
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        private Action UndoIndexAction()
        {
            // Captures the index now, before the action runs, so undo restores the position the
            // group had when the command was issued.
            int index = transform.GetSiblingIndex();
            return delegate {
                transform.SetSiblingIndex(index);
            };
        }

        public void Copy()
        {
            // The copied group data carries no items; members are copied separately through their
            // own copy methods.
            GroupData content = Utils.DeepCopy(GetData());
            content.items.Clear();
            PageEditor.instance.CopiedElement = content;
            PageEditor.instance.dictionaryCopiedDepth = new Dictionary<string, int>();
            // Iterates the current MultipleSelection, not m_items, and records each copy's depth
            // under the id that the copy returns; Dictionary.Add throws if two copies return the
            // same id.
            foreach (ItemWrapper selected in MultipleSelection.Instance.AssetSelected)
            {
                if(selected is AssetItem asset)
                {
                    string savId = asset.CopyAsset();
                    if(MultipleSelection.Instance.dictionnaryAssetsDepth.TryGetValue(asset, out int d))
                    {
                        PageEditor.instance.dictionaryCopiedDepth.Add(savId, d);
                    }
                }
                else if(selected is TextItem textItem)
                {
                    string savId = textItem.CopyText();
                    if (MultipleSelection.Instance.dictionnaryAssetsDepth.TryGetValue(textItem, out int d))
                    {
                        PageEditor.instance.dictionaryCopiedDepth.Add(savId, d);
                    }
                }
            }
        }

        public void MoveLast()
        {
            Action action = delegate {
                // Unity UI draws index 0 first, so this puts the group behind its siblings.
                transform.SetAsFirstSibling();
            };
            Action reverseAction = UndoIndexAction();

            action.Invoke();
            ActionStack.Push(action, reverseAction, true);
        }

        public void MoveBack()
        {
            Action action = delegate {
                // Clamped at 0: a group already at index 0 stays there.
                int newIndex = Mathf.Max(transform.GetSiblingIndex() - 1, 0);
                transform.SetSiblingIndex(newIndex);
            };
            Action reverseAction = UndoIndexAction();

            action.Invoke();
            ActionStack.Push(action, reverseAction, true);
        }

        public void MoveFront()
        {
            Action action = delegate {
                int maxIndex = transform.parent.childCount - 1;
                // Clamped at the last index: with three siblings, a group at index 2 stays at 2.
                int newIndex = Mathf.Min(transform.GetSiblingIndex() + 1, maxIndex);
                transform.SetSiblingIndex(newIndex);
            };
            Action reverseAction = UndoIndexAction();

            action.Invoke();
            ActionStack.Push(action, reverseAction, true);
        }

        public void MoveFirst()
        {
            Action action = delegate {
                // The last sibling is drawn on top of the others.
                transform.SetAsLastSibling();
            };
            Action reverseAction = UndoIndexAction();

            action.Invoke();
            ActionStack.Push(action, reverseAction, true);
        }

        public void MirrorX()
        {
            Action action = delegate {
                Vector3 scale = transform.localScale;
                transform.localScale = Vector3.Scale(new Vector3(-1, 1, 1), scale);
            };
            action.Invoke();
            // Flipping the sign twice restores the scale, so the same action serves as its own
            // undo.
            ActionStack.Push(action, action, true);
        }

        public void MirrorY()
        {
            Action action = delegate {
                Vector3 scale = transform.localScale;
                transform.localScale = Vector3.Scale(new Vector3(1, -1, 1), scale);
            };
            action.Invoke();
            ActionStack.Push(action, action, true);
        }

        public void RotateLeft()
        {
            Action action = delegate {
                // Rotates 90 degrees about the z axis; the undo rotates back by the same amount.
                transform.Rotate(Vector3.forward, 90);
            };
            Action reverseAction = delegate {
                transform.Rotate(Vector3.forward, -90);
            };

            action.Invoke();
            ActionStack.Push(action, reverseAction, true);
        }

        public void RotateRight()
        {
            Action action = delegate {
                transform.Rotate(Vector3.forward, -90);
            };
            Action reverseAction = delegate {
                transform.Rotate(Vector3.forward, 90);
            };

            action.Invoke();
            ActionStack.Push(action, reverseAction, true);
        }

        public void Lock()
        {
            // Toggles only the group's flag; members keep their own lock state, unlike with
            // SetIsLocked.
            isLocked = !isLocked;
        }

        public bool GetIsLocked()
        {
            return isLocked;
        }

        public void SetIsLocked(bool newBool)
        {
            isLocked = newBool;
            foreach(ItemWrapper iw in m_items)
            {
                if (iw is Item item)
                {
                    // Only members that are Items receive the new state.
                    item.SetIsLocked(isLocked);
                }
            }
        }

        public void RefreshDepth()
        {
            if (content != null)
            {
                // Restores the saved depth as the sibling index, so SetContent must have run
                // first.
                transform.SetSiblingIndex(content.depth);
            }
            else
            {
                Debug.Log("Content is null on this AssetItem, it shouldn't be.");
            }
        }
        public int GetDepth()
        {
            if (content != null)
            {
                // Returns 0 when no content has been set.
                return content.depth;
            }
            return 0;
        }

        public void RefreshContent()
        {
        }

        public Bounds GetBounds()
        {
            // An empty Bounds centered at the origin with zero size.
            return new Bounds();
        }
    }
}
