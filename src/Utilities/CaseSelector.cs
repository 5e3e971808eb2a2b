/*
 * Turns mouse clicks on the editor canvas into a selection of items. On a press it raycasts the UI
 * under the pointer and builds a stack of the selectable items hit. A fresh click selects the
 * first item in that stack; quick repeated clicks at the same spot cycle deeper through it. A
 * press over an outline handle only records a pending target, and the release decides whether to
 * switch to it. Holding the button past a short delay, when multiple selection is possible, draws
 * a selection rectangle and selects the resulting group on release. Every change of CurrentItem is
 * forwarded to the editor manager.
 */
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Global;
using PELVOTIX.Editor.Interfaces;
using PELVOTIX.Navigation;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PELVOTIX.Utilities
{
    public class CaseSelector : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; any later copy destroys itself in Awake.
        /// </summary>
        public static CaseSelector Instance;

        IDefaultItem currentItem;

        /// <summary>
        /// Item found under a press that began over an outline handle, applied on release; null
        /// when it was already the current item.
        /// </summary>
        IDefaultItem pendingTarget;

        /// <summary>
        /// Counts consecutive clicks and is used as the index into currentItemStack when cycling
        /// through overlapping items.
        /// </summary>
        int nbClick;
        float clickTime;
        /// <summary>
        /// Seconds allowed between clicks for the next one to count as a repeat.
        /// </summary>
        float clickDelay = 0.3f;

        Vector3 previousPosition;

        /// <summary>
        /// A release within 0.2 s of the press counts as a click on a handle; holding longer starts
        /// the selection rectangle.
        /// </summary>
        float dragDelay = 0.2f;
        float dragTime;
        Vector3 dragPos;

        bool isdragging = false;

        /// <summary>
        /// Both flags are recomputed by each raycast in GetItemUnderneath.
        /// </summary>
        bool overHandle = false;

        bool behindModal = false;

        public static bool SelectionEnable = true;

        /// <summary>
        /// Cleared at every press, then set during the raycast when a "SelectionStarter" object is
        /// hit while the current item is a case item.
        /// </summary>
        bool multipleSelectEnable = false;


        /// <summary>
        /// Selectable items hit by the last full raycast, in raycast order, with locked assets left
        /// out.
        /// </summary>
        List<IDefaultItem> currentItemStack;

        public IDefaultItem CurrentItem {
            get { return currentItem; }
            // Every assignment, including those from SwitchSelectedItem and HandleClick, notifies
            // the editor manager when it exists.
            set {
                currentItem = value;
                if (global::PELVOTIX.Editor.Global.EditorManager.Instance != null)
                {
                    global::PELVOTIX.Editor.Global.EditorManager.Instance.FocusItem(value);
                }
            }
        }

        void Awake()
        {
            if (Instance != null)
            {
                // Only this component is destroyed, not its GameObject.
                Destroy(this);
                return;
            }
            Instance = this;
        }

        void Start()
        {
            // Closing the active project clears the selection through the parameterless overload.
            ProjectManager.OnCloseActiveProject += LooseFocus;
        }

        void OnDestroy()
        {
            ProjectManager.OnCloseActiveProject -= LooseFocus;
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0) && SelectionEnable)
            {
                // Reset before HandleClick, so only this press's raycast can turn it on.
                multipleSelectEnable = false;
                HandleClick(Input.mousePosition);
                dragPos = Input.mousePosition;
                dragTime = Time.time;

                // Multiple selection is prepared only when a selection starter was hit and the
                // current item is not an asset.
                if (!(currentItem is IAssetItem) && multipleSelectEnable)
                {
                    MultipleSelection.Instance.InitMultipleSelection();
                }
                else
                {
                    MultipleSelection.Instance.IsMultipleSelectionPossible =
                        false;
                }
            }

            if (SelectionEnable && Input.GetMouseButtonUp(0))
            {
                // A release counts as a handle click when it comes within 0.2 s and 20 px of the
                // press, over a handle and not behind an overlay. For example, press at (100,100)
                // and release at (110,105) after 0.1 s gives a distance of about 11.2.
                if (Time.time-dragTime<dragDelay
                    && Vector3.Distance(dragPos, Input.mousePosition) < 20
                    && overHandle && !behindModal)
                {
                    ITextItem t = CurrentItem as ITextItem;
                    // A text item that handles selection itself and is still first in the stack
                    // receives the click, instead of the selection changing.
                    if (t != null && t.IsHandlingSelection() &&
                    currentItemStack[0]==CurrentItem)
                    {
                        t.HandleSelection();
                    }
                    else
                    {
                        if (t != null)
                        {
                            t.Unselect();
                        }
                        SwitchSelectedItem(pendingTarget);
                        // A null pending target means the press was on the already selected item,
                        // so it counts toward cycling.
                        if (pendingTarget == null)
                        {
                            nbClick++;
                        }
                    }
                }
            }

            // Holding the button longer than the drag delay turns on dragging.
            if (Input.GetMouseButton(0) &&
                MultipleSelection.Instance.IsMultipleSelectionPossible &&
                (Time.time - dragTime > dragDelay))
            {
                isdragging = true;
                MultipleSelection.Instance.CheckSelectedItems();
            }
            if (isdragging)
            {
                // The size is converted from screen pixels to canvas units, and the position is
                // the midpoint. Press at (100,100), pointer at (300,200), scale 2: size (100,50),
                // position (200,150).
                float scaleCoeff = GetComponentInParent<Canvas>().rootCanvas.scaleFactor;
                float deltaX = Input.mousePosition.x - dragPos.x;
                float deltaY = Input.mousePosition.y - dragPos.y;

                Vector2 size = new Vector2(Mathf.Abs(deltaX), Mathf.Abs(deltaY)) / scaleCoeff;
                Vector2 position = (Vector2)dragPos + new Vector2(deltaX / 2f, deltaY / 2f);

                ItemOutlineManager.DrawSelection(dragPos, size, position);
            }
            // Releasing ends the drag and selects the group, if one was built.
            if (MultipleSelection.Instance.IsMultipleSelectionPossible
                && Input.GetMouseButtonUp(0) && isdragging)
            {
                isdragging = false;
                GroupItem g = MultipleSelection.Instance.HandleMultipleSelection();
                if (g != null)
                {
                    SwitchSelectedItem(g.GetComponent<IDefaultItem>());
                }
            }
        }
        /// <summary>
        /// The parameterless form lets this be used as an event handler.
        /// </summary>
        public void LooseFocus()
        {
            LooseFocus(false);
        }

        /// <summary>
        /// With looseItemOnly false, the desktop version also clears the selected case, while on
        /// mobile a case item stays selected. With true, only an asset item is dropped.
        /// </summary>
        public void LooseFocus(bool looseItemOnly=false)
        {
            if (!looseItemOnly)
            {
                if (!GameManager.IsMobileVersion)
                {
                    PageEditor.instance.SelectCase(null);
                    CurrentItem?.Select(false);
                    CurrentItem = null;
                }
                else if (!(currentItem is ICaseItem))
                {
                    CurrentItem?.Select(false);
                    CurrentItem = null;
                }
            }else if(CurrentItem != null && CurrentItem is IAssetItem)
            {
                CurrentItem?.Select(false);
                CurrentItem = null;

            }
        }

        /// <summary>
        /// Reselection is skipped when the item is already current, unless it is forced.
        /// </summary>
        public void FocusItem(IDefaultItem item,bool forceRefocus = false)
        {
            if (currentItem != item || forceRefocus)
            {
                SwitchSelectedItem(item);
            }
        }
        /// <summary>
        /// The old item is deselected, then assigned (which notifies the editor manager), then the
        /// new one is selected; passing null clears the selection.
        /// </summary>
        public void SwitchSelectedItem(IDefaultItem item)
        {
            CurrentItem?.Select(false);
            CurrentItem = item;
            CurrentItem?.Select(true);
        }

        /// <summary>
        /// A case returns itself, and anything that is not an Item returns null.
        /// </summary>
        public global::PELVOTIX.Editor.Global.WCase GetParentCase(IDefaultItem itemToGetParent)
        {
            WCase parentCase = itemToGetParent as WCase;
            if (parentCase != null) return parentCase;

            global::PELVOTIX.Editor.Item item = itemToGetParent as global::PELVOTIX.Editor.Item;
            if (item == null) return null;

            // The search starts at the item's grandparent and walks upward, so the item itself and
            // its direct parent are not checked.
            parentCase = item.transform.parent.transform.parent.GetComponentInParent<WCase>();
            return parentCase;
        }

        /// <summary>
        /// The local currentItem hides the field; this.currentItem is the previous selection.
        /// </summary>
        public void HandleClick(Vector3 position)
        {
            IDefaultItem currentItem = null;

            // A click is fresh when there was no prior click, when more than 0.3 s have passed, or
            // when the pointer moved over 30 px. A fresh click resets the count and raycasts
            // again.
            if (nbClick == 0 || (nbClick > 0
                && (Time.time - clickTime > clickDelay
                || Vector3.Distance(position, previousPosition) > 30f
                )))
            {
                nbClick = 0;
                currentItem = GetItemUnderneath();
                clickTime = Time.time;

                // When nothing selectable was hit and the press is neither behind an overlay nor
                // over a handle, the selection stays as it is and the click is not counted.
                if (currentItem == null && !behindModal && !overHandle)
                {
                    return;
                }

                if (behindModal)
                {
                    return;
                }

                // Over a handle, the choice is deferred to the release handled in Update.
                if (overHandle)
                {
                    pendingTarget = currentItem;
                    if (currentItem == CurrentItem)
                    {
                        pendingTarget = null;
                    }
                    return;
                }
            }

            // A repeat click reuses the stored stack. With 3 stacked items, clicks pick indices 0,
            // 1, 2 and then 0 again, because the index wraps.
            if(nbClick>0 && Time.time-clickTime<clickDelay)
            {
                clickTime = Time.time;
                currentItem = GetItemUnderneath(nbClick);
            }

            previousPosition = position;
                nbClick++;

            // The old selection loses its highlight only if a different item was picked.
            if (this.currentItem != currentItem)
            {
                this.currentItem?.Select(false);
            }

            // Page items become current without being visually selected.
            if (!(currentItem is IPageItem))
            {
                ITextItem t = currentItem as ITextItem;
                if (t != null && t.IsHandlingSelection() &&
                currentItemStack[0] == currentItem)
                {
                    currentItem?.Select(true);
                    t.HandleSelection();
                }
                else
                {
                    if (t != null)
                    {
                        t.Unselect();
                    }
                    currentItem?.Select(true);
                }
            }
            // Assigning through the property notifies the editor manager.
            CurrentItem = currentItem;
        }
        

        public void HandleDoubleClick(WCase c)
        {
            PageEditor.instance.SelectCase(c);
        }

        /// <summary>
        /// Rebuilds currentItemStack and the overHandle and behindModal flags from a raycast at the
        /// mouse, and returns the first stacked item or null.
        /// </summary>
        public IDefaultItem GetItemUnderneath()
        {
            PointerEventData d = new PointerEventData(EventSystem.current);
            d.pointerId = -1;
            d.position = Input.mousePosition;
            currentItemStack = new List<IDefaultItem>();

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(d, results);
            behindModal = false;
            overHandle = false;
            foreach (RaycastResult r in results)
            {
                if (r.gameObject.tag == "Overlay")
                {
                    behindModal = true;
                }

                if (!overHandle &&
                    r.gameObject.GetComponent<OutlineHandle>() != null)
                {
                    overHandle = true;
                }

                // currentItem here is the field, meaning the selection from before this press.
                if (r.gameObject.tag == "SelectionStarter" && currentItem is ICaseItem)
                {
                    multipleSelectEnable = true;
                }

               

                IDefaultItem i = r.gameObject.GetComponent<IDefaultItem>();
                if (i != null)
                {
                    IAssetItem asset = i as IAssetItem;
                    // Locked assets are left out so they cannot be picked.
                    if (asset == null || !asset.GetIsLocked())
                    {
                        currentItemStack.Add(i);
                    }
                }
            }
                if (currentItemStack.Count > 0)
                {
                    return currentItemStack[0];
                }

            return null;
        }

        /// <summary>
        /// Does no raycast; it reuses the stored stack, wraps the index, and clears the flags and
        /// the pending target.
        /// </summary>
        public IDefaultItem GetItemUnderneath(int i)
        {
            overHandle = false;
            behindModal = false;
            pendingTarget = null;
            return currentItemStack[i % currentItemStack.Count];
        }


        /// <summary>
        /// Walks the raycast results from the end, so the last WCase in raycast order is returned.
        /// </summary>
        public static WCase GetCaseUnderneath()
        {
            PointerEventData d = new PointerEventData(EventSystem.current);
            d.pointerId = -1;
            d.position = Input.mousePosition;

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(d, results);

            for (int i = results.Count - 1; i >= 0; i--)
            {
                WCase c = results[i].gameObject.GetComponent<WCase>();
                if (c != null)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as above, at a given screen position instead of the mouse.
        /// </summary>
        public static WCase GetCaseUnderneath(Vector3 position)
        {
            PointerEventData d = new PointerEventData(EventSystem.current);
            d.pointerId = -1;
            d.position = position;

            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(d, results);

            for (int i = results.Count - 1; i >= 0; i--)
            {
                WCase c = results[i].gameObject.GetComponent<WCase>();
                if (c != null)
                {
                    return c;
                }
            }

            return null;
        }
    }
}
