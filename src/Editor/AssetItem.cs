/*
 * Places an image from a local asset source on a page and carries its AssetData: source id, depth
 * as sibling index, transform, item id and linked item ids. SetContent stores the data, and
 * RefreshContent sizes the picture from the source texture. GetData writes the live transform and
 * depth back into that same data object. Each editing command runs at once, pushes a redo and undo
 * pair onto ActionStack, then notifies linked items; their handlers replay the same command on
 * their side. While enabled, the item listens for source deletion and deletes itself when its own
 * source goes; disabling drops that subscription and the links.
 */
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Navigation;
using PELVOTIX.Serialization;
using PELVOTIX.Utilities;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PELVOTIX.Editor
{
    public class AssetItem : Item, ItemWrapper, IPointerDownHandler
    {
        [SerializeField]
        private Image assetPicture;
        /// <summary>
        /// Upper bound, in texture pixels, for the longer side of the picture before the zoom
        /// division.
        /// </summary>
        [SerializeField]
        private int constraint = 400;

        /// <summary>
        /// Null until SetContent and again after FactoryClear; RefreshDepth and the depth methods
        /// check for that.
        /// </summary>
        private AssetData content;

        public static event AssetItemEvent OnAssetDeleted;
        public delegate void AssetItemEvent(AssetItem asset);

        private Vector2 dragOffset = Vector2.zero;

        public Transform ItemTransform => transform;

        private bool isSelected;
        private bool isLocked;

        private void Start()
        {
            if (assetPicture != null)
            {
                // Aspect preservation is off because RefreshContent already sets a size with the
                // texture's proportions.
                assetPicture.preserveAspect = false;

            }
        }

        private void OnEnable()
        {
            AssetSourceItem.OnAssetDeleted += HandleSourceDelete;
        }

        public void SetTexture(Texture2D tex)
        {
            // A pivot of Vector2.zero puts the sprite's origin at its bottom-left corner.
            assetPicture.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
        }

        public Sprite GetTexture()
        {
            return assetPicture.sprite;
        }

        /// <summary>
        /// refresh the displayed content from database
        /// </summary>
        public void RefreshContent()
        {
            //get the texture from database
            AssetSourceData asd;
            // A sourceId missing from the dictionary leaves nothing to display, so the refresh
            // stops here.
            if (!AssetManager.instance.localAssetsDictionary.TryGetValue(content.sourceId, out asd))
            {
                return;
            }
            // The texture is read only for its size; the picture shows the source's own Sprite.
            Texture2D tex = asd.Texture;

            RectTransform rt = assetPicture.rectTransform;

            //Size
            float ratio = (float)tex.width / (float)tex.height;
            int targetWidth, targetHeight;
            if (ratio >= 1.0f)
            {
                targetWidth = Mathf.Min(tex.width, constraint);
                targetHeight = (int)(targetWidth / ratio);
            }
            else
            {
                targetHeight = Mathf.Min(tex.height, constraint);
                targetWidth = (int)(targetHeight * ratio);
            }

            assetPicture.sprite = asd.Sprite;
            // The size is divided by PageEditor.PageRenderZoom, which GetRectSize multiplies back,
            // so sizes read there are in texture pixels.
            rt.sizeDelta = new Vector2(targetWidth / PageEditor.PageRenderZoom, targetHeight / PageEditor.PageRenderZoom);
            // Restores the stacking order saved in content.depth.
            transform.SetSiblingIndex(content.depth);
        }

        public void ApplySize(Vector2 scale)
        {
            // Sets sizeDelta as given, without the zoom division applied in RefreshContent.
            assetPicture.rectTransform.sizeDelta = scale;
        }

        public Vector2 GetRectSize()
        {
            return assetPicture.rectTransform.sizeDelta * PageEditor.PageRenderZoom;
        }

        public Transform GetTransform()
        {
            return transform;
        }

        public void FactoryClear()
        {
            // Drops the id and data so the next SetContent starts from nothing; GetData needs a
            // SetContent before it is used again.
            itemId = null;
            content = null;
        }

        /// <summary>
        /// Refresh the path of the item, and update display
        /// </summary>
        public void SetContent(object content)
        {
            // Anything other than AssetData is ignored and leaves the current content unchanged.
            if (!(content is AssetData))
            {
                return;
            }
            AssetData assetContent = (AssetData)content;

            if (string.IsNullOrEmpty(assetContent.itemId))
            {
                // The new id is written into the passed object as well, so the caller's data and
                // this item share it.
                assetContent.itemId = Guid.NewGuid().ToString();
            }
            itemId = assetContent.itemId;
            this.content = assetContent;
            RefreshContent();
        }

        public AssetData GetData()
        {
            // Updates and returns the stored object itself, not a copy; CopyAsset deep-copies the
            // result before changing it.
            content.transform = new TransformData(GetComponent<RectTransform>());
            content.depth = transform.GetSiblingIndex();
            if (itemId == null)
            {
                itemId = Guid.NewGuid().ToString();
            }
            content.itemId = itemId;
            content.linkedItemsIds = GetIds();
            return content;
        }

        public override void Delete()
        {

            // The case is resolved from CaseSelector's current item, so this must happen before
            // CurrentItem is set to null below.
            CaseContent cc = CaseAssetDisplay.GetCaseContent(CaseSelector.Instance.CurrentItem);
            // Linked items are notified before ClearLinkedItems runs, while the links still exist.
            NotifyLinkedItems(NotificationType.Delete);
            OnAssetDeleted?.Invoke(this);
            CaseSelector.Instance.CurrentItem = null;
            if (isSelected)
            {
                ItemOutlineManager.SelectItem(this);
            }

            ClearLinkedItems();
            CaseAssetDisplay.CallRefresh(cc);
        }

        public void HandleSourceDelete(AssetSourceItem source)
        {
            // Only an item showing the deleted source removes itself; an item with no content
            // ignores the event.
            if (content != null && content.sourceId == source.sourceId)
            {
                Delete();
            }
        }

        public override void Select(bool b)
        {
            isSelected = b;
            ItemOutlineManager.SelectItem(this);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }
        #region Actions

        /// <summary>
        /// return a lambda action to move item back in his depth
        /// </summary>
        /// <returns></returns>
        private Action UndoIndexAction()
        {
            // The index is captured at call time, so each command calls this before running its
            // move; called afterwards, it would record the new index.
            int index = transform.GetSiblingIndex();
            return () =>
            {
                transform.SetSiblingIndex(index);
            };
        }

        /// <summary>
        /// Move into the background
        /// </summary>
        public override void MoveLast()
        {
            Action move = () =>
            {
                // SetAsFirstSibling sends the item to the back because a UI canvas draws earlier
                // siblings first.
                transform.SetAsFirstSibling();
            };
            Action undo = UndoIndexAction();
            move();

            // Redo replays the lambda, which computes its target from the index at that moment,
            // while undo restores the absolute index captured beforehand.
            ActionStack.Push(move, undo);
            NotifyLinkedItems(NotificationType.MoveLast);
        }

        /// <summary>
        /// Lower the depth, closer to the background
        /// </summary>
        public override void MoveBack()
        {
            Action move = () =>
            {
                int actualIndex = transform.GetSiblingIndex();
                // Clamped at 0, so an item already at the back stays there but still pushes an
                // undo entry.
                int nextIndex = Mathf.Max(actualIndex - 1, 0);
                transform.SetSiblingIndex(nextIndex);
            };
            Action undo = UndoIndexAction();
            move();

            ActionStack.Push(move, undo);
            NotifyLinkedItems(NotificationType.MoveBack);
        }

        /// <summary>
        /// Upper the depth, closer to the front
        /// </summary>
        public override void MoveFront()
        {
            Action move = () =>
            {
                // Clamped to the last sibling index: with 5 siblings, an item at index 4 stays at
                // 4.
                int depthMax = transform.parent.childCount - 1;
                int actualIndex = transform.GetSiblingIndex();
                int nextIndex = Mathf.Min(actualIndex + 1, depthMax);
                transform.SetSiblingIndex(nextIndex);
            };
            Action undo = UndoIndexAction();
            move();

            ActionStack.Push(move, undo);
            NotifyLinkedItems(NotificationType.MoveFront);
        }

        /// <summary>
        /// Move into the foreground
        /// </summary>
        public override void MoveFirst()
        {
            Action move = () =>
            {
                transform.SetAsLastSibling();
            };
            Action undo = UndoIndexAction();
            move();

            ActionStack.Push(move, undo);
            NotifyLinkedItems(NotificationType.MoveFirst);
        }

        /// <summary>
        /// Flip the item on the X axis
        /// </summary>
        public override void MirrorX()
        {
            Action mirror = () =>
            {
                var actualScale = transform.localScale;
                // Negating the X scale flips the item about its pivot.
                transform.localScale = Vector3.Scale(new Vector3(-1, 1, 1), actualScale);
            };
            mirror();
            //calling mirror twice will return the same state, to avoid code duplication
            ActionStack.Push(mirror, mirror);
            NotifyLinkedItems(NotificationType.MirrorX);
        }

        /// <summary>
        /// Flip the item on the Y axis
        /// </summary>
        public override void MirrorY()
        {
            Action mirror = () =>
            {
                var actualScale = transform.localScale;
                // Same as MirrorX, applied to the Y scale.
                transform.localScale = Vector3.Scale(new Vector3(1, -1, 1), actualScale);
            };
            mirror();
            //calling mirror twice will return the same state, to avoid code duplication
            ActionStack.Push(mirror, mirror);
            NotifyLinkedItems(NotificationType.MirrorY);
        }

        /// <summary>
        /// Rotate 90° to the left
        /// </summary>
        public override void RotateLeft()
        {
            Action rotate = () =>
            {
                // A positive angle around the forward axis turns the item counter-clockwise on
                // screen, hence left.
                transform.Rotate(Vector3.forward, 90f);
            };
            Action undo = () =>
            {
                // Undo turns by the opposite angle rather than restoring a saved rotation.
                transform.Rotate(Vector3.forward, -90);
            };
            rotate();
            ActionStack.Push(rotate, undo);
            NotifyLinkedItems(NotificationType.RotateLeft);

        }

        /// <summary>
        /// Rotate 90° to the right
        /// </summary>
        public override void RotateRight()
        {
            Action rotate = () =>
            {
                transform.Rotate(Vector3.forward, -90);
            };
            Action undo = () =>
            {
                transform.Rotate(Vector3.forward, 90f);
            };
            rotate();
            ActionStack.Push(rotate, undo);
            NotifyLinkedItems(NotificationType.RotateRight);
        }

        #endregion

        public override void RefreshDepth()
        {
            if (content != null)
            {
                // Uses the depth saved in the data, which can differ from the current sibling
                // index until SyncDepth or GetData runs.
                transform.SetSiblingIndex(content.depth);
                return;
            }

            Debug.Log($"Content is null on this {nameof(AssetItem)}, it shouldn't be.");
        }

        public override void Lock()
        {
            // Each call flips the lock state; SetIsLocked sets it directly.
            isLocked = !isLocked;
        }

        public override bool GetIsLocked()
        {
            return isLocked;
        }

        public override void SetIsLocked(bool newBool)
        {
            isLocked = newBool;
        }
        #region LinkedItem

        public override void Copy()
        {
            // A new group replaces any earlier copy and the depth dictionary is reset, so this
            // asset and its linked texts become the whole copied element.
            PageEditor.instance.CopiedElement = new GroupData();
            PageEditor.instance.dictionaryCopiedDepth = null;
            CopyAsset();
        }


        /// <summary>
        /// Copy this Asset and the linked items, return the id of the copied asset
        /// </summary>
        /// <returns></returns>
        public string CopyAsset()
        {
            // Deep copy, so the new id and link list do not alter this item's own data.
            AssetData assetData = Utils.DeepCopy<AssetData>(GetData());
            assetData.itemId = Guid.NewGuid().ToString();
            // One slot per link; only TextItem links get a copied id, and the other slots stay
            // null.
            assetData.linkedItemsIds = new string[linkedItems.Count];
            for (int i = 0; i < linkedItems.Count; i++)
            {
                if (linkedItems[i] is TextItem ti)
                {
                    string textId = ti.CopyText();
                    assetData.linkedItemsIds[i] = textId;
                }
            }

            // CopiedElement must already exist, as Copy creates it before calling this.
            PageEditor.instance.CopiedElement.Add(assetData);

            return assetData.itemId;
        }
        #endregion


        private void OnDisable()
        {
            AssetSourceItem.OnAssetDeleted -= HandleSourceDelete;
            // Links are dropped whenever the item is disabled, not only when it is deleted.
            ClearLinkedItems();
        }

        public override Bounds GetBounds()
        {
            // Returns an empty Bounds centred at the origin with zero size.
            return new Bounds();
        }

        public override void OnLinkedItemUpdateTransform(Item item)
        {
            if (item is ItemWrapper iw)
            {
                // PreviousTransforms holds the linked item's last seen transform; without that
                // snapshot no delta can be formed.
                if (PreviousTransforms.ContainsKey(item.ItemId))
                {
                    TransformCopy previousTransform = PreviousTransforms[item.ItemId];

                    Transform t = iw.GetTransform();

                    // Deltas from the snapshot are added to this item: if the linked item moves
                    // from x 10 to 15, this one moves 5 as well, and a linked scale change from 1
                    // to 1.5 adds 0.5 to this item's scale.
                    Vector3 deltaPosition = t.position - previousTransform.position;
                    Quaternion deltaRotation = t.rotation * Quaternion.Inverse(previousTransform.rotation);
                    Vector3 deltaScale = t.localScale - previousTransform.localScale;

                    transform.position += deltaPosition;
                    transform.rotation *= deltaRotation;
                    transform.localScale += deltaScale;

                    // The snapshot is refreshed so the next call measures from the new state and
                    // the same change is not applied twice.
                    PreviousTransforms[item.ItemId] = TransformCopy.FromTransform(t);
                }
                else
                {
                    Debug.LogError($"Key \"{item.ItemId}\" not found");
                }

            }
        }

        /// <summary>
        /// Each linked handler replays the command on this item, which pushes its own undo entry
        /// and notifies this item's own links.
        /// </summary>
        public override void OnLinkedItemMoveLast(Item item)
        {
            MoveLast();
        }

        public override void OnLinkedItemMoveBack(Item item)
        {
            MoveBack();
        }

        public override void OnLinkedItemMoveFront(Item item)
        {
            MoveFront();
        }

        public override void OnLinkedItemMoveFirst(Item item)
        {
            MoveFirst();
        }

        public override void OnLinkedItemMirrorX(Item item)
        {
            MirrorX();
        }

        public override void OnLinkedItemMirrorY(Item item)
        {
            MirrorY();
        }

        public override void OnLinkedItemRotateLeft(Item item)
        {
            RotateLeft();
        }

        public override void OnLinkedItemRotateRight(Item item)
        {
            RotateRight();
        }

        public override void OnLinkedItemDeleted(Item item)
        {
        }

        #region Depth
        /// <summary>
        /// Update depth field in content data
        /// </summary>
        public void SyncDepth()
        {
            if (content != null)
            {
                // Stores only the depth; GetData records it together with the transform.
                content.depth = transform.GetSiblingIndex();
            }
        }

        /// <summary>
        /// Return the depth of the item (0 if not defined)
        /// </summary>
        /// <returns></returns>
        public int GetDepth()
        {
            if (content != null)
            {
                return content.depth;
            }
            else return 0;
        }
        #endregion
    }
}
