/*
 * Describes items that stay linked to one another. Each item exposes events for stacking changes,
 * mirroring, rotation, transform updates and deletion. It keeps its links through add, remove and
 * clear. For each event it has an OnLinkedItem handler that receives the item that raised the
 * change.
 */
using UnityEngine;
using ItemWrapper = global::ItemWrapper;

namespace PELVOTIX.Editor.Interfaces
{
    public interface ILinkedItem
    {
        event LinkedItem.LinkedItemEvent OnMoveLast;
        event LinkedItem.LinkedItemEvent OnMoveBack;
        event LinkedItem.LinkedItemEvent OnMoveFront;
        event LinkedItem.LinkedItemEvent OnMoveFirst;

        event LinkedItem.LinkedItemEvent OnMirrorX;
        event LinkedItem.LinkedItemEvent OnMirrorY;

        event LinkedItem.LinkedItemEvent OnRotateLeft;
        event LinkedItem.LinkedItemEvent OnRotateRight;
        event LinkedItem.LinkedItemEvent OnTransformUpdate;
        event LinkedItem.LinkedItemEvent OnDelete;

        void AddLinkedItem( ILinkedItem item );
        void RemoveLinkedItem( ILinkedItem item );
        void ClearLinkedItems();

        /// <summary>
        /// The handlers pair one to one with the events above: OnLinkedItemUpdateTransform answers
        /// OnTransformUpdate and OnLinkedItemDeleted answers OnDelete.
        /// </summary>
        void OnLinkedItemMoveLast( ILinkedItem item );
        void OnLinkedItemMoveBack( ILinkedItem item );
        void OnLinkedItemMoveFront( ILinkedItem item );
        void OnLinkedItemMoveFirst( ILinkedItem item );

        void OnLinkedItemMirrorX( ILinkedItem item );
        void OnLinkedItemMirrorY( ILinkedItem item );

        void OnLinkedItemRotateLeft( ILinkedItem item );
        void OnLinkedItemRotateRight( ILinkedItem item );
        void OnLinkedItemUpdateTransform( ILinkedItem item );
        void OnLinkedItemDeleted( ILinkedItem item );
    }
}
