/*
 * Loads the avatar part catalogue. For each body part it reads GlobalPath/<part>/Cluster.xml into
 * an AvatarClusterSourceData, tags it with the part and initialises every asset against the part's
 * Highres folder. Lookups find the first cluster for a part and search its assets by id, loading
 * everything first if the list is empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PELVOTIX.Serialization;
using Unity.VectorGraphics;
using UnityEngine;

namespace PELVOTIX.Avatar
{    
    public class AvatarSourceDataList:List<AvatarClusterSourceData>
    {
        public void UpdateClusters()
        {
            // Clusters are appended, so calling this on a filled list adds second entries; lookups
            // use the first.
            foreach (AvatarManager.BodyPart avatarElement in Enum.GetValues(typeof(AvatarManager.BodyPart)))
            {
                AddClusterInfo(avatarElement);
            }
        }

        private void AddClusterInfo(AvatarManager.BodyPart avatarElement)
        {
            var directory = new System.IO.DirectoryInfo(AvatarManager.instance.GlobalPath);
            try
            {
                // GetDirectories takes the part name as a search pattern; when no folder matches,
                // indexing throws and the outer catch logs it. A folder without Cluster.xml is
                // skipped silently.
                var subDirectory = directory.GetDirectories(avatarElement.ToString())[0];
                if (System.IO.File.Exists(System.IO.Path.Combine(subDirectory.FullName, "Cluster.xml")))
                {
                    try
                    {
                        SerialisationManager.Load(System.IO.Path.Combine(subDirectory.FullName, "Cluster.xml"), out AvatarClusterSourceData clusterSourceData);

                        clusterSourceData.nameType = avatarElement;
                        // The cluster is added before its assets are initialised, so an Init
                        // failure is logged as invalid XML and leaves the cluster listed with its
                        // remaining assets uninitialised.
                        Add(clusterSourceData);

                        foreach (AvatarClusterAssetData assetData in clusterSourceData.assets)
                        {
                            assetData.Init(System.IO.Path.Combine(AvatarManager.instance.GlobalPath, avatarElement.ToString(), "Highres"));
                        }
                    }
                    catch (Exception)
                    {
                        Debug.Log("Failed to import Corpus, XML not valid");
                    }
                }
            }            
            catch (Exception)
            {
                Debug.Log("Failed to import Corpus, name directory not valid " + directory + "/" + avatarElement.ToString());                
            }
        }

        public List<AvatarClusterAssetData> getListAvatarElement(AvatarManager.BodyPart avatarElement)
        {
            // An empty list triggers a full load, so the first lookup parses every part's files.
            if (this.Count == 0)
                UpdateClusters();
            AvatarClusterSourceData cluster = this.Find(x => x.nameType == avatarElement);
            if (cluster == null)
            {
                Debug.LogError("cluster " + avatarElement.ToString() + " doesn't exist or preaps AvatarManager.GlobalPath() doesn't exist");
                // Returns null, so getAssetById also returns null when the part was not loaded.
                return null;
            }
            else
                return new List<AvatarClusterAssetData>(cluster.assets);
        }


        public AvatarClusterAssetData getAssetById(AvatarManager.BodyPart avatarElement, int id)
        {
            // Null when the part has no cluster or no asset has the id.
            return getListAvatarElement(avatarElement)?.Find(x => x.id == id);
        }
    }

    [Serializable]
    [XmlRoot("Cluster")]
    public class AvatarClusterSourceData
    {      
        [XmlArray("Assets")]
        [XmlArrayItem("Asset")]
        public List<AvatarClusterAssetData> assets;

        /// <summary>
        /// Set from the folder after loading, replacing any value read from the file.
        /// </summary>
        public AvatarManager.BodyPart nameType;
    }
}
