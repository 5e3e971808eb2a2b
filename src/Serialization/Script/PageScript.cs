/*
 * Script records read from XML. A page script lists numbered frame scripts, and each frame script
 * has a description and numbered bubbles holding text and a character Guid.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELVOTIX.Serialization.Script
{
    [Serializable]
    [XmlRoot("PageScript")]
    public class PageScript
    {
        public int number;
        [XmlArray("Frames")]
        [XmlArrayItem("Frame")]
        public List<FrameScript> frameScripts;
    }

    [Serializable]
    [XmlRoot("FrameScript")]
    public class FrameScript
    {
        public int number;
        public String description;
        [XmlArray("Bubbles")]
        [XmlArrayItem("Bubble")]
        public List<BubbleScript> bubbleScripts;
    }
    [Serializable]
    public class BubbleScript
    {
        public int number;
        public String text;
        public Guid idCharacter;
    }
}
