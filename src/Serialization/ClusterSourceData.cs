/*
 * XML record of a named group of assets that can mirror an online corpus. Its stored version time
 * is used to tell when the online copy is newer.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace PELVOTIX.Serialization {

    [Serializable]
    [XmlRoot("Cluster")]
    public class ClusterSourceData {

        public string name;

        public bool onlineCluster;

        public ApiServices.OnlineCorpus onlineData;

        [XmlArray("Assets"), XmlArrayItem("Asset")]
        public List<ClusterAssetData> assets;


        [XmlIgnore]
        public DateTime? version { get; set; }

        [XmlElement("version")]
        public string versionString {
            // Stored as yyyy-MM-dd HH:mm:ss, and a null version gives null. The setter's
            // DateTime.Parse throws on null or on text it can't parse.
            get { return version?.ToString("yyyy-MM-dd HH:mm:ss"); }
            set { version = DateTime.Parse(value); }
        }

        /// <summary>
        /// Only online clusters can be outdated, and for them onlineData must be set. A missing
        /// version counts as DateTime.MinValue, so any later online time makes the cluster
        /// outdated.
        /// </summary>
        public bool isOutdated() {
            if(onlineCluster)
                return version.GetValueOrDefault().Ticks < onlineData.datetimeVersion.Ticks;
            else
                return false;
        }
    }
}
