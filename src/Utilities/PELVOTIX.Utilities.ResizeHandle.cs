/*
 * Grip on an item outline that resizes the selected item by dragging. A CENTER handle scales the
 * item about its own position using vertical pointer movement. A CORNER handle keeps the opposite
 * corner fixed, and with left Shift held it keeps the aspect ratio. When the outline holds a
 * group, each drag stage is also forwarded to MultipleSelection so the matching handles on every
 * framed item resize in step, and each drag ends by pushing an undo entry.
 */
using PELVOTIX;
using PELVOTIX.Editor;
using PELVOTIX.Editor.Disposition;
using PELVOTIX.Editor.Global;
using PELVOTIX.Mobile.Edition;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Utilities
{
    public class ResizeHandle : OutlineHandle, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        protected enum ResizeType
        {
            CORNER,
            CENTER
        }

        /// <summary>
        /// Chosen in the Inspector; it decides which OnDrag branch runs.
        /// </summary>
        [SerializeField] ResizeType resizeType;
        /// <summary>
        /// Opposite corner, which stays fixed during a corner drag.
        /// </summary>
        private Vector3 anchorPosition;
        /// <summary>
        /// Vector from this handle to the item center at drag start.
        /// </summary>
        private Vector3 initialOffset;
        private Vector3 initialPosition;
        private Vector3 initialScale;

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (outline.GetSelectedItem() is GroupItem)
            {
                
                MultipleSelection.Instance.ResizeItems(this);
                
            }
            // For a group, the framed items are primed first, then this handle is primed for the
            // group itself.
            initDrag(outline.GetItemPosition(), outline.GetItemSize(), this);
        }

        public void initDrag(Vector2 pos, Vector2 size, ResizeHandle corner)
        {
            initialPosition =pos;
            initialScale = size;
            // For example, with the item center at (100,100) and the handle at (150,130), the
            // offset is (-50,-30) and the anchor is (50,70), the corner opposite the handle.
            initialOffset = initialPosition - corner.transform.position;
            anchorPosition = initialPosition + initialOffset;
            if (GameManager.IsMobileVersion) { Bar.Instance.SetState(Bar.BarState.FOLD); }
        }

        /// <summary>
        /// for cornered resize
        /// </summary> 
        public void OnDrag(PointerEventData eventData)
        {
            if (outline.GetSelectedItem() is GroupItem)
            {
                MultipleSelection.Instance.OnResize(eventData.position, eventData.pressPosition);
                
            }

            if (resizeType == ResizeType.CENTER)
            {
                // Only vertical movement counts: with a start height of 80, dragging straight up
                // by 40 gives a factor of 1 + 40/40 = 2, and dragging down shrinks the item. The
                // factor is clamped to at least 0.001 so it cannot reach zero or go negative.
                Vector3 verticalMouseOffset = Vector3.Project(eventData.position - eventData.pressPosition, Vector3.up);
                float scaleFactor = Mathf.Max(0.001f, 1 + Vector3.Dot(Vector3.up, (eventData.position - eventData.pressPosition).normalized) * 
                                    (Vector3.Magnitude(verticalMouseOffset) / (0.5f * (initialScale.y))));
                
                outline.UpdateItemPositionAndScale(initialPosition, initialScale * scaleFactor);
            }

            else if (!Input.GetKey(KeyCode.LeftShift))
            {
                // The size is the pointer's distance from the anchor in the outline's own axes, so
                // rotated items resize along their edges, and Abs allows crossing the anchor. For
                // example, with the anchor at (50,70) and the pointer at (170,150) on an unrotated
                // outline of unit scale, the center becomes (110,110) and the size 120x80 before
                // division by PageRenderZoom.
                Vector3 newOffset = (Vector3)eventData.position - anchorPosition;
                Vector3 newOffsetSelfSpace = outline.transform.InverseTransformVector(newOffset);
                Vector3 newItemScale = new Vector3(Mathf.Abs(newOffsetSelfSpace.x), Mathf.Abs(newOffsetSelfSpace.y), initialScale.z);
                outline.UpdateItemPositionAndScale(anchorPosition + newOffset * 0.5f, newItemScale/PageEditor.PageRenderZoom);
            }
            else
            {
                // Pointer movement is projected onto the center direction, and the coefficient is
                // the ratio of the new to the old corner-to-anchor distance. With the offset
                // (-50,-30) and the pointer moved (50,30) outward, it is |(-150,-90)| /
                // |(-100,-60)| = 1.5, and the center moves to (125,115) while the anchor stays
                // put.
                Vector3 mouseOffset = Vector3.Project(eventData.position - eventData.pressPosition, initialOffset);
                float sizeCoefficient = Vector3.Magnitude(2 * initialOffset - mouseOffset) / Vector3.Magnitude(2 * initialOffset);
                outline.UpdateItemPositionAndScale(anchorPosition - initialOffset * sizeCoefficient, (initialScale * sizeCoefficient)/PageEditor.PageRenderZoom);
                   
            }
        }

        /// <summary>
        /// for item manipulation in multiple selection
        /// </summary>
        public void HandleMultipleDrag(Vector2 pos, Vector2 pressPos)
        {
            // Uses the same proportional rule as the Shift drag, with positions forwarded by
            // MultipleSelection and the state set by initDrag.
            Vector3 mouseOffset = Vector3.Project(pos - pressPos, initialOffset);
            float sizeCoefficient = Vector3.Magnitude(2 * initialOffset - mouseOffset) / Vector3.Magnitude(2 * initialOffset);
            outline.UpdateItemPositionAndScale(anchorPosition - initialOffset * sizeCoefficient, (initialScale * sizeCoefficient)/PageEditor.PageRenderZoom);
            
               
            
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (outline.GetSelectedItem() is GroupItem)
            {
                
                // For a group, undo entries are pushed for every framed item first, then for the
                // group itself.
                MultipleSelection.Instance.EndResize();

            }
            HandleEndDrag(outline.GetSelectedItem(), outline.GetItemPosition(), outline.GetItemSize());
        }

        /// <summary>
        /// end of drag function
        /// </summary>
        public void HandleEndDrag(ItemWrapper item, Vector2 pos, Vector2 size)
        {
            // Start values come from initDrag and end values from the arguments; they are copied
            // into locals that the undo and redo closures capture.
            Vector2 oldPos = initialPosition;
            Vector2 oldScale = initialScale;
            Vector2 newScale = size;
            Vector2 newPos = pos;
            System.Action OnUndo = () =>
            {
                item.GetTransform().position = oldPos;
                item.ApplySize(oldScale);
            };
            ActionStack.Push(() =>
            {
                item.GetTransform().position = newPos;
                item.ApplySize(newScale);
            }, OnUndo, true);

        }
    }
}
