/*
 * Singleton that creates and places the editor's outline objects: one handle outline for the
 * current selection, one selection box for drag-to-select, and one plain frame for each item in a
 * multiple selection. Each is instantiated lazily from a prefab and parented under this object.
 * Per-item frames are stored in and looked up from MultipleSelection's item-to-outline dictionary,
 * so that dictionary, not the frame field, records which items are framed.
 */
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
    /// Delimitation lines around asset relative to selection and hovering
    /// </summary>
    public class ItemOutlineManager : MonoBehaviour
    {
        [Tooltip("Outline to manipulate asset, with corners resize handles and rotation handle")]
        [SerializeField] private ItemOutline outlinePrefab;

        [Tooltip("Simple outline without handles for multiple selection")]
        [SerializeField] private ItemOutline selectionPrefab;

        /// <summary>
        /// Set by the first instance to wake; any later instance destroys its own GameObject in
        /// Awake.
        /// </summary>
        public static ItemOutlineManager Instance;

        private ItemOutline outline;
        private ItemOutline selectionBox;

        public ItemOutline SelectionBox { get { return selectionBox; } }

        /// <summary>
        /// Holds the last frame fetched or created; the lasting item-to-frame mapping lives in
        /// MultipleSelection.
        /// </summary>
        private ItemOutline frame;

        private void Awake()
        {
            if (Instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }
            Instance = this;
        }

        private void InitOutline(Vector3 position)
        {
            outline = Instantiate(outlinePrefab);
            // SetParent keeps world values by default, so the local scale is reset to one
            // afterwards to undo any compensation.
            outline.transform.SetParent(transform);
            outline.transform.position = position;
            outline.transform.localScale = Vector3.one;
        }

        private void InitSelection(Vector2 mousePos)
        {
            if (Instance.selectionBox == null)
            {
                selectionBox = Instantiate(selectionPrefab);
                selectionBox.transform.SetParent(transform);
                selectionBox.transform.position = mousePos;
                selectionBox.transform.localScale = Vector3.one;
            }
        }

        private void InitFrame(ItemWrapper it) 
        {
              frame = Instantiate(selectionPrefab);
              frame.transform.SetParent(transform);
              frame.transform.position = it.GetTransform().position;
              frame.transform.localScale = Vector3.one;
              // Registering the frame lets later FrameItem and DeleteFrame calls find it again for
              // the same item.
              MultipleSelection.Instance.SetDictionnarySelection(it, frame);
             
        }

        /// <summary>
        /// Outline given item
        /// </summary>
        public static void SelectItem(ItemWrapper it)
        {
            // The handle outline is created once, on the first non-null selection, and reused
            // afterwards.
            if (Instance.outline == null && it != null)
            {
                Instance.InitOutline(it.GetTransform().position);
            }

             // The lock icon shows only for locked asset items; every other kind of item hides it.
             if (it is AssetItem)
                {
                    AssetItem asset = it as AssetItem;
                    Instance.outline.ActiveLockImage(asset.GetIsLocked());
                }
                else
                {
                    Instance.outline.ActiveLockImage(false);
                }
           
          
            // Moving the outline to the last sibling draws it above the other children of this
            // manager.
            Instance.outline.transform.SetAsLastSibling();
            // Because ChangeSelectedItem toggles, selecting the item that is already selected
            // deselects it.
            Instance.outline.ChangeSelectedItem(it);
           
        }

        /// <summary>
        /// for multiple selection, dragging area outline
        /// </summary>
        public static void DrawSelection(Vector2 mousePos, Vector2 size, Vector2 pos)
        {
            // The selection box is created lazily at the pointer on first use and then resized by
            // every later call.
            if (Instance.selectionBox == null)
            {
                Instance.InitSelection(mousePos);
            }

            Instance.selectionBox.UpdateSelection(size, pos);
        }

        /// <summary>
        /// For frame around each asset in multiple selection 
        /// </summary>
        public void FrameItem(ItemWrapper it)
        {
            if (it == null) return;

            
            // Reuses the item's registered frame or creates one through InitFrame, then points it
            // at the item; since ChangeSelectedItem toggles, calling this for an item its frame
            // already follows hides that frame.
            frame = MultipleSelection.Instance.GetDictionnarySelection(it);
            if (frame == null) { Instance.InitFrame(it); }
            frame.ChangeSelectedItem(it);
        }

        /// <summary>
        /// For frame around each asset in multiple selection 
        /// </summary>
        public void DeleteFrame(ItemWrapper it)
        {
            // Destroys the frame and removes its dictionary entry; items without a frame are
            // ignored.
            frame = MultipleSelection.Instance.GetDictionnarySelection(it);
            if (frame != null)
            {
                Destroy(frame.gameObject);
                MultipleSelection.Instance.RemoveDictionnarySelection(it);
            }


        }

    }
}
