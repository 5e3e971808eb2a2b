/*
 * Describes item data exposing its transform, string id, group membership through a Guid, and a
 * lock state.
 */
using System;
using UnityEngine;

namespace PELVOTIX.Serialization {
    public interface IItemData
    {
        TransformData GetTransformData();
        string GetItemId();
        bool IsInGroup();
        void SetGroupId(Guid id);
        Guid GetGroupId();

        void Lock();
        void Unlock();
        bool IsLocked();

    }
}
