/*
 * XML root for a script: an int id and a storyboard of page scripts, which the constructor creates
 * empty so a newly built script starts with a list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PELVOTIX.Serialization.Script;

namespace PELVOTIX.Serialization
{
    [Serializable]
    [XmlRoot("Script")]
    public class ScriptData
    {
        public int id;
        [XmlArray("Pages")]
        [XmlArrayItem("Page")]
        public List<PageScript> storyboard;

        public ScriptData()
        {
            storyboard = new List<PageScript>();
        }
    }
}
