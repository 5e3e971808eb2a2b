/*
 * Serializable group of items with an id, a transform and a depth; Add creates the item list on
 * first use, and GetSize reports 0 while that list is null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELVOTIX.Serialization
{
    [Serializable]
    public class GroupData
    {
        public Guid groupId;
        public List<IItemData> items;
        public TransformData transform;
        public int depth;
        public void Add(IItemData item)
        {
            if (items == null)
                items = new List<IItemData>();
            items.Add(item);
        }
        public int GetSize()
        {
            if (items != null)
                return items.Count;
            return 0;
        }
    }
}
