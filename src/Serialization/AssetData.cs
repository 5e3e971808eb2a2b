/*
 * Holds the saved state of one placed asset and serves it through IItemData. The group id and
 * linked ids carry OptionalField with version 2, so older serialized data without them still loads
 * and leaves them at their defaults.
 */
using System;
using UnityEngine;

namespace PELVOTIX.Serialization {
    [Serializable]
    public class AssetData : IItemData {

        public Guid sourceId;

        [System.Runtime.Serialization.OptionalField(VersionAdded = 2)]
        public Guid groupId;

        [System.Runtime.Serialization.OptionalField(VersionAdded = 2)]
        public string[] linkedItemsIds;

        public TransformData transform;

        public int depth;
        public string itemId;


        public Guid GetGroupId() {
            return groupId;
        }

        public string GetItemId() {
            return itemId;
        }

        public void SetGroupId( Guid id ) {
            groupId = id;
        }

        /// <summary>
        /// An empty Guid means no group, so SetGroupId(default) takes the asset out of its group.
        /// </summary>
        public bool IsInGroup() {
            return groupId != default;
        }

        TransformData IItemData.GetTransformData()
        {
            return transform;
        }

        /// <summary>
        /// Assets can't be locked: IsLocked always reports false, and Lock and Unlock do nothing.
        /// </summary>
        bool IItemData.IsLocked()
        {
            return false;
        }

        void IItemData.Lock()
        {
        }

        void IItemData.Unlock()
        {
        }
    }
}
