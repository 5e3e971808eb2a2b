/*
 * Drag handle that moves the outline's selected item with the pointer and records the move for
 * undo. The offset between the handle and the pointer, taken at drag start, keeps the item from
 * jumping to the cursor. The end-of-drag step pushes a redo and undo pair onto ActionStack.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace PELVOTIX.Utilities
{
    public class MoveHandle : OutlineHandle, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        private Vector3 MouseOffset;
        private Vector3 position;

        public void OnBeginDrag(PointerEventData eventData)
        {
            // For example, a handle at (300,200) pressed at (310,190) stores the offset (-10,10).
            MouseOffset = transform.position - new Vector3(eventData.position.x, eventData.position.y, 0);
            // The handle's position at drag start becomes the undo target.
            position = transform.position;
        }
        public void OnDrag(PointerEventData eventData)
        {

            Vector3 mouseDragPos = new Vector3(eventData.position.x, eventData.position.y, 0) + MouseOffset;
            outline.UpdateItemPosition(mouseDragPos);
        }
        public void OnEndDrag(PointerEventData eventData)
        {
            Vector3 FinalPosition = new Vector3(eventData.position.x, eventData.position.y, 0) + MouseOffset;
            Vector3 InitialPosition = position;
            ItemWrapper currentItem = outline.GetSelectedItem();
            // Positions and the item are copied into locals, so each closure keeps the values of
            // this drag rather than those of later drags.
            System.Action OnUndo = () => 
            {
                currentItem.GetTransform().position = InitialPosition;
            };
            ActionStack.Push(() => 
            {
                currentItem.GetTransform().position = FinalPosition;
            }, OnUndo, true);
            
        }


    }
}
