/*
 * Abstract base for page items that can be linked, so that a change to one is replayed on the
 * others. Each frame, a moved transform notifies every active linked item. By default, ordering
 * notifications call the receiver's own move methods, while mirror, rotate and transform
 * notifications do nothing unless a subclass overrides them. A static registry shared by all items
 * keeps items waiting under a string key until a caller claims them. Linking an item also stores a
 * snapshot of this item's transform in the other item, under this item's id.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Utilities;

namespace PELVOTIX.Editor
{
    public abstract class Item : MonoBehaviour, IAssetItem
    {

        protected string itemId;
        public string ItemId { get => itemId; }

        #region Linking Properties
        protected List<Item> linkedItems = new List<Item>();
        /// <summary>
        /// Keyed by the id of the item that linked to this one and holding that item's transform at
        /// link time; filled by the other item's AddLinkedItem.
        /// </summary>
        protected Dictionary<string, TransformCopy> previousTransforms = new Dictionary<string, TransformCopy>();
        public Dictionary<string, TransformCopy> PreviousTransforms { get => previousTransforms; set => previousTransforms = value; }

        #endregion

        public enum NotificationType
        {
            MoveLast,
            MoveBack,
            MoveFront,
            MoveFirst,
            MirrorX,
            MirrorY,
            RotateLeft,
            RotateRight,
            UpdateTransform,
            Copy,
            Delete
        }

        #region Linking Methods

        /// <summary>
        /// Shared by every Item; a key stays in the dictionary even after its list is emptied.
        /// </summary>
        private static Dictionary<string, List<Item>> itemsWaitingToBeLinked = new Dictionary<string, List<Item>>();

        public static void AddItemWaitingToBeLinked(string key, Item item)
        {
            if (!itemsWaitingToBeLinked.ContainsKey(key))
            {
                itemsWaitingToBeLinked.Add(key, new List<Item>());
            }
            itemsWaitingToBeLinked[key].Add(item);
        }

        public static void RemoveItemWaitingToBeLinked(string key, Item item)
        {
            if (itemsWaitingToBeLinked.ContainsKey(key))
            {
                itemsWaitingToBeLinked[key].Remove(item);
            }
        }

        public static List<Item> GetItemsWaitingToBeLinked(string key)
        {
            if (itemsWaitingToBeLinked.ContainsKey(key))
            {
                // Works on a copy so entries can be removed while looping; the caller receives the
                // items and the key's list is emptied. Returns null only when the key was never
                // added.
                List<Item> listToReturn = new List<Item>(itemsWaitingToBeLinked[key]);
                foreach (Item item in listToReturn)
                {
                    RemoveItemWaitingToBeLinked(key, item);
                }

                return listToReturn;
            }
            return null;
        }

        public static Vector3 RotateAround(Vector3 point, Vector3 pivot, Quaternion angle)
        {
            // Rotates the offset from the pivot and adds the pivot back: point (1,0,0) around the
            // origin with 90 degrees about z gives (0,1,0).
            return (angle * (point - pivot)) + pivot;
        }

        protected virtual void Update()
        {
            // hasChanged is cleared after notifying, so the next frame notifies only if the
            // transform changed again.
            if (transform.hasChanged)
            {
                NotifyLinkedItems(NotificationType.UpdateTransform);
                transform.hasChanged = false;
            }
        }
        protected void CheckLinkedItems()
        {
            List<int> indexesToRemove = new List<int>();
            foreach (Item item in linkedItems)
            {
                if (!item.gameObject.activeSelf)
                {
                    // Indexes are only collected here, because removing during the foreach would
                    // break the enumeration.
                    indexesToRemove.Add(linkedItems.IndexOf(item));
                }
            }
            // Removing from the highest index down keeps the lower indexes valid; the Count check
            // skips any index already out of range.
            indexesToRemove.Reverse();
            foreach (int i in indexesToRemove)
            {
                if (linkedItems.Count > i)
                {
                    linkedItems.RemoveAt(i);
                }
            }
        }
        public string[] GetIds()
        {
            // Ids come in linking order, one per linked item, including items not yet pruned.
            string[] linkedIds = new string[linkedItems.Count];
            for (int i = 0; i < linkedIds.Length; i++)
            {
                linkedIds[i] = linkedItems[i].ItemId;
            }
            return linkedIds;
        }
        public void NotifyLinkedItems(NotificationType notification)
        {
            // Inactive linked items are dropped before every notification.
            CheckLinkedItems();
            foreach (Item linkedItem in linkedItems)
            {
                // NotificationType.Copy has no case here, so notifying with it reaches no linked
                // item.
                switch (notification)
                {
                    case NotificationType.MoveLast:
                        linkedItem.OnLinkedItemMoveLast(this);
                        break;

                    case NotificationType.MoveBack:
                        linkedItem.OnLinkedItemMoveBack(this);
                        break;

                    case NotificationType.MoveFront:
                        linkedItem.OnLinkedItemMoveFront(this);
                        break;

                    case NotificationType.MoveFirst:
                        linkedItem.OnLinkedItemMoveFirst(this);
                        break;

                    case NotificationType.MirrorX:
                        linkedItem.OnLinkedItemMirrorX(this);
                        break;

                    case NotificationType.MirrorY:
                        linkedItem.OnLinkedItemMirrorY(this);
                        break;

                    case NotificationType.RotateLeft:
                        linkedItem.OnLinkedItemRotateLeft(this);
                        break;

                    case NotificationType.RotateRight:
                        linkedItem.OnLinkedItemRotateRight(this);
                        break;

                    case NotificationType.UpdateTransform:
                        linkedItem.OnLinkedItemUpdateTransform(this);
                        break;

                    case NotificationType.Delete:
                        linkedItem.OnLinkedItemDeleted(this);
                        break;

                }

            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller affect linking
        /// directly.
        /// </summary>
        public List<Item> GetItemsLinked()
        {
            return linkedItems;
        }

        public void AddLinkedItem(Item item)
        {
            // Through this method a given item is linked at most once.
            if (!linkedItems.Contains(item))
            {
                linkedItems.Add(item);
            }
            // The snapshot is stored on the other item under this item's id and is overwritten
            // when the item is linked again.
            if (item.PreviousTransforms.ContainsKey(ItemId))
            {
                item.PreviousTransforms[ItemId] = TransformCopy.FromTransform(transform);
            }
            else
            {
                item.PreviousTransforms.Add(ItemId, TransformCopy.FromTransform(transform));
            }
        }

        public void RemoveLinkedItem(Item item)
        {
            linkedItems.Remove(item);
            Debug.Log("Item " + item.itemId + " is NO LONGER linked to " + itemId);
            // Removes the snapshot that the unlinked item stored here under its own id.
            PreviousTransforms.Remove(item.ItemId);
        }

        public void ClearLinkedItems()
        {
            linkedItems.Clear();
            PreviousTransforms.Clear();
        }

        /// <summary>
        /// Each subclass decides how to react when a linked item is deleted.
        /// </summary>
        public abstract void OnLinkedItemDeleted(Item item);

        public virtual void OnLinkedItemMoveLast(Item item)
        {
            // The default reaction repeats the same reorder on this item.
            MoveLast();
        }

        public virtual void OnLinkedItemMoveBack(Item item)
        {
            MoveBack();
        }

        public virtual void OnLinkedItemMoveFront(Item item)
        {
            MoveFront();
        }

        public virtual void OnLinkedItemMoveFirst(Item item)
        {
            MoveFirst();
        }

        public virtual void OnLinkedItemMirrorX(Item item) { }

        public virtual void OnLinkedItemMirrorY(Item item) { }

        public virtual void OnLinkedItemRotateLeft(Item item) { }

        public virtual void OnLinkedItemRotateRight(Item item) { }

        public virtual void OnLinkedItemUpdateTransform(Item item) { }

        #endregion
        public abstract void MoveLast();

        public abstract void MoveBack();

        public abstract void MoveFront();

        public abstract void MoveFirst();

        public abstract void MirrorX();

        public abstract void MirrorY();

        public abstract void RotateLeft();

        public abstract void RotateRight();

        public abstract void RefreshDepth();

        public abstract void Lock();
        public abstract bool GetIsLocked();
        public abstract void SetIsLocked(bool newBool);
        public abstract void Copy();

        public abstract Bounds GetBounds();

        public struct TransformCopy
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 localScale;


            public static TransformCopy FromTransform(Transform original)
            {
                TransformCopy copy;
                // Position and rotation are taken in world space, while scale is local.
                copy.position = original.position;
                copy.rotation = original.rotation;
                copy.localScale = original.localScale;

                return copy;
            }
        }

        public abstract void Select(bool b);
        public abstract void Delete();
    }
}
