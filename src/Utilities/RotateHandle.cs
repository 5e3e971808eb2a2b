/*
 * Rotates the selected item as a handle on its outline is dragged, and records the change in
 * ActionStack so it can be undone. At drag start it stores the handle's direction from the item,
 * the item's position and its starting Z angle. Each drag frame then adds the signed angle between
 * that first direction and the pointer's direction to the starting angle. On mobile the bar is
 * folded at drag start.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using PELVOTIX.Mobile.Edition;

namespace PELVOTIX.Utilities
{
    public class RotateHandle : OutlineHandle, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        Vector2 initialDirection, itemPosition;
        float initialZAngle;

        public void OnBeginDrag(PointerEventData eventData)
        {
            initialDirection = (transform.position - outline.GetItemPosition()).normalized;
            itemPosition = outline.GetItemPosition();
            initialZAngle = outline.GetItemRotation().z;
            if(GameManager.IsMobileVersion)
            {
                Bar.Instance.SetState(Bar.BarState.FOLD);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            Vector2 direction = (eventData.position - itemPosition).normalized;
            // Counter-clockwise is positive: starting above the item and moving to its left gives
            // 90, so a starting angle of 10 becomes 100.
            float angle = Vector2.SignedAngle(initialDirection, direction);
            outline.UpdateItemRotation(angle + initialZAngle);
        }

        public void OnEndDrag(PointerEventData eventData)
        {   
            // Copied into a local so the undo delegate keeps this value even after the next drag
            // overwrites the field.
            float angle = initialZAngle;
            float finalAngle = outline.GetItemRotation().z;
            ItemWrapper item = outline.GetSelectedItem();
            Action undo = delegate { item.GetTransform().rotation = Quaternion.Euler(Vector3.forward * angle);};
            // Push also saves a snapshot of the page, after the rotation is already applied.
            ActionStack.Push(delegate { item.GetTransform().rotation = Quaternion.Euler(Vector3.forward * finalAngle);},undo);
        }
    }
}
