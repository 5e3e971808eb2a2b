/*
 * XML record for one frame: colours, border, padding, its assets, texts and groups, a frame number
 * and a node id, plus a map from group id to group.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PELVOTIX.Editor.Disposition;

namespace PELVOTIX.Serialization
{
    [Serializable]
    [XmlRoot("Frame")]
    public class FrameData
    {
        public ColorData backgroundColor;
        public ColorData borderColor;
        public int borderWidth = 1;
        public int paddingLeft;
        public int paddingRight;
        public int paddingBottom;
        public int paddingTop;
        [XmlArray("Assets")]
        [XmlArrayItem("Asset")]
        public List<AssetData> assets;
        [XmlArray("Texts")]
        [XmlArrayItem("Text")]
        public List<TextData> texts;

        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public List<GroupData> groups;
        [NonSerialized]
        public Dictionary<Guid, GroupData> dictionnary;
        public int frameNumber;
        public Guid nodeId;
        /// <summary>
        /// The constructor reads PageEditor.instance.DefaultSettings, so a PageEditor instance must
        /// exist whenever a frame is built, including when the XML serializer builds one. nodeId
        /// starts as Guid.Empty.
        /// </summary>
        public FrameData()
        {
            frameNumber = 0;
            backgroundColor = new ColorData(PageEditor.instance.DefaultSettings.caseColor);
            borderColor = new ColorData(PageEditor.instance.DefaultSettings.borderColor);
            borderWidth = PageEditor.instance.DefaultSettings.borderWidth;
            assets = new List<AssetData>();
            texts = new List<TextData>();
            groups = new List<GroupData>();
            dictionnary = new Dictionary<Guid, GroupData>();
            nodeId = new Guid();
            paddingBottom = PageEditor.instance.DefaultSettings.paddingBottom;
            paddingLeft = PageEditor.instance.DefaultSettings.paddingLeft;
            paddingRight = PageEditor.instance.DefaultSettings.paddingRight;
            paddingTop = PageEditor.instance.DefaultSettings.paddingTop;
        }

        public void FillDictionnary()
        {
            // Rebuilds the map from groups, which is the only place it is filled; two groups with
            // the same id make Dictionary.Add throw.
            dictionnary.Clear();
            foreach (GroupData group in groups)
            {
                dictionnary.Add(group.groupId, group);
            }
            foreach (AssetData asset in assets)
            {
                // Calls IsInGroup on every asset; the result is not used here.
                asset.IsInGroup();
            }
        }

    }
}
