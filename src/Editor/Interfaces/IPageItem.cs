/*
 * Page item contract that adds reading and replacing the page's serializable PageData.
 */
using PELVOTIX.Serialization;
using UnityEngine;
using ItemWrapper = global::ItemWrapper;

namespace PELVOTIX.Editor.Interfaces
{
    public interface IPageItem : IDefaultItem
    {
        PageData GetData();
        void SetData( PageData data );
    }
}
