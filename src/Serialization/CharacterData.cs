/*
 * Serializable character sheet written to XML under the Character root. It holds an identity, four
 * numeric traits, free-text background fields and the ids of linked assets, plus an in-memory
 * portrait and a helper that builds the portrait's file path.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using PELVOTIX.Navigation;

namespace PELVOTIX.Serialization {

    [System.Serializable]
    [XmlRoot("Character")]
    public class CharacterData
    {

        /// <summary>
        /// Each new instance draws a fresh Guid, which the stored id replaces when a character is
        /// loaded.
        /// </summary>
        public Guid id = System.Guid.NewGuid();
        public string name;
        public string familyName;

        public int meaniness = 7;
        public int intelligence = 7;
        public int bravitude = 7;
        public int selfishness = 7;

        public string strength;
        public string weakPoint;

        public string history;
        public string evolution;

        public string like;
        public string dislike;
        public string passion;

        public string relation;
        // EXTRA CHARACTER OPTION
        public string charPhysique;
        public string age;
        public string gender;
        public string charTrait;
        public string past;
        public string future;

        [XmlArray("AssetsId")]
        public List<Guid> idAssetList;

        public string GetProfilePath() {
            if ( UserManager.Instance.IsUserSelected )
                return System.IO.Path.Combine( CharacterManager.Instance.characterPath, id.ToString("N") + ".png" );
            return "";
        }


        /// <summary>
        /// The portrait lives only in memory and must be set again after loading.
        /// </summary>
        [NonSerialized] Texture2D picture;
        public Texture2D GetPicture() => picture;
        public void SetPicture( Texture2D value ) { picture = value; }

    }
}
