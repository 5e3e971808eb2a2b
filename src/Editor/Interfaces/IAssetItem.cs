/*
 * Declares what an editor asset can do besides deletion and selection: change its stacking order,
 * mirror, rotate, lock, copy itself and report its bounds.
 */
using UnityEngine;
using ItemWrapper = global::ItemWrapper;

namespace PELVOTIX.Editor.Interfaces
{
    public interface IAssetItem : IDefaultItem
    {
        void MoveLast();
        void MoveBack();
        void MoveFront();
        void MoveFirst();
        void MirrorX();
        void MirrorY();
        void RotateLeft();
        void RotateRight();
        void Lock();
        bool GetIsLocked();
        void SetIsLocked( bool newBool );
        void Copy();
        Bounds GetBounds();
    }
}
