/*
 * XML record for one cluster asset: a Guid id, a nested Bubble element, and file name, title,
 * author and link strings that default to empty.
 */
using System;
using System.Xml.Serialization;

namespace PELVOTIX.Serialization
{
    [Serializable]
    [XmlRoot("ClusterAsset")]
    public class ClusterAssetData
    {
        public Guid id;
        [XmlElement("Bubble")]
        public BubbleSourceData bubbleData;
        public string filename = "";
        public string title = "";
        public string author = "";
        public  string  arkLink = "";
    }
}
