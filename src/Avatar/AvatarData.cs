/*
 * Holds one saved avatar project: its identity, active body part, skin color, and the chosen
 * cluster index and shape colors for each body part. The per-part map is stored as two parallel
 * lists because serializers that cannot handle a Dictionary can still store lists. SetAnatomyData
 * fills the lists, and GetAnatomyData pairs them back up by index.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace PELVOTIX.Avatar
{
    [Serializable, XmlRoot("Project")]
    public class AvatarData
    {
        public AvatarManager.BodyPart bodyPartModeActif;
        public string id;
        public string name;
        public bool downloadProject;

        public Color skinColor;

        // Representation of the dictionnary
        public List<AvatarManager.BodyPart> bodyItems;
        /// <summary>
        /// Entry i describes bodyItems[i], so both lists must always have the same length.
        /// </summary>
        public List<AnatomyElementData> itemAnatomyData;

        public string lastSaved = "";

        [Serializable]
        public struct AnatomyElementData
        {
            public int indexClusterSVG;
            public List<Color> colorsShape;
        }

        public Dictionary<AvatarManager.BodyPart, AnatomyElementData> GetAnatomyData()
        {
            var anatomyData = new Dictionary<AvatarManager.BodyPart, AnatomyElementData>();
            // If the lengths differ, an empty map is returned rather than one with mispaired
            // entries. A body part repeated in bodyItems makes Add throw.
            if (bodyItems.Count == itemAnatomyData.Count)
            {
                for (int i = 0; i < bodyItems.Count; i++)
                {
                    anatomyData.Add(bodyItems[i], itemAnatomyData[i]);
                }
            }
            else
            {
                Debug.LogError("bodyItems.Count != itemAnatomyData.Count error in the serelization");
            }
            return anatomyData;
        }

        public void SetAnatomyData(Dictionary<AvatarManager.BodyPart, AnatomyElementData> anatomyData)
        {
            bodyItems = new List<AvatarManager.BodyPart>();
            itemAnatomyData = new List<AnatomyElementData>();
            foreach (var data in anatomyData)
            {
                bodyItems.Add(data.Key);
                itemAnatomyData.Add(data.Value);
            }
        }

        /// <summary>
        /// The lastSaved stamp is set to the current time, not copied. The anatomy lists are new,
        /// but each colorsShape list is shared with the source, because copying the struct copies
        /// the list reference.
        /// </summary>
        public AvatarData(AvatarData avatarData)
        {
            bodyPartModeActif = avatarData.bodyPartModeActif;
            id = avatarData.id;
            name = avatarData.name;
            downloadProject = avatarData.downloadProject;
            lastSaved = DateTime.Now.ToString();
            skinColor = avatarData.skinColor;
            SetAnatomyData(avatarData.GetAnatomyData());
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances.
        /// </summary>
        public AvatarData()
        {
        }
    }
}
