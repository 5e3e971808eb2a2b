/*
 * Serializable text item with its content, font and styling, colours, alignment, depth, ids, links
 * to other items, area, centre and transform. As an IItemData it never reports a group or a lock.
 * The group id is Guid.Empty, IsInGroup and IsLocked return false, and Lock, Unlock and SetGroupId
 * do nothing.
 */
using System;
using PELVOTIX.Avatar;
using UnityEngine;

namespace PELVOTIX.Serialization
{
    [Serializable]
    public class TextData:IItemData
    {
        public string text="";
        public string font="";
        public int fontSize = 20;
        public bool bold;
        public bool emphasized;
        public bool italic;
        public ColorData fontcolor = new ColorData(Color.black);
        public ColorData backgroundColor = new ColorData(Color.clear);
        public int textAlign = 1;
        public int depth;
        public string itemId;
        public string[] linkedItemsIds;
        public TextArea area;
        public float centerX;
        public float centerY;
        public TransformData transform;

        public TextData()
        {
            text = "";
            font = "ScottMcCloud";
            // The font size is 36 on the mobile version and 20 otherwise.
            fontSize = GameManager.IsMobileVersion ? 36 : 20;
            bold = false;
            emphasized = false;
            italic = false;
            fontcolor = new ColorData(Color.black);
            backgroundColor = new ColorData(Color.clear);
            textAlign = 1;
        }
        //copy of a TextData
        public TextData(TextData data)
        {
            // Copies styling, links and centre but starts with empty text; itemId, depth, area and
            // transform are left unset. The two ColorData objects and the linkedItemsIds array are
            // shared with the source, not duplicated.
            text = "";
            font = data.font;
            bold = data.bold;
            emphasized = data.emphasized;
            italic = data.italic;
            fontSize = data.fontSize;
            fontcolor = data.fontcolor;
            backgroundColor = data.backgroundColor;
            textAlign = data.textAlign;
            linkedItemsIds = data.linkedItemsIds;
            centerX = data.centerX;
            centerY = data.centerY;
        }

        public string GetItemId()
        {
            return itemId;
        }

        Guid IItemData.GetGroupId()
        {
            return Guid.Empty;
        }

        TransformData IItemData.GetTransformData()
        {
            return transform;
        }

        bool IItemData.IsInGroup()
        {
            return false;
        }

        bool IItemData.IsLocked()
        {
            return false;
        }

        void IItemData.Lock()
        {
        }

        void IItemData.SetGroupId(Guid id)
        {
        }

        void IItemData.Unlock()
        {
        }
    }
}
