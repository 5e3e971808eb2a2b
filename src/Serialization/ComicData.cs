/*
 * XML project record for a comic: identity, description, script id, creation step, project type
 * and format, character and page ids, layout options, and last-save details.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELVOTIX.Serialization
{
    [Serializable]
    [XmlRoot("Project")]
    public class ComicData
    {
        public enum Format{NONE, MEME,COMIC_STRIP, YON_KOMA, INFINITE_SCROLLER, BD_STRIP, WAFFLE,PORTRAIT_STRIP, FREE, PORTRAIT}
        public enum ProjectType { NONE, SHORT,LONG, FREE,DISCOVER, EXPLORE}

        public string id;
        public String name;
        public string description;
        public int scriptId;
        public int creationStepState;
        public ProjectType projectType;
        public List<Guid> charactersId;
        public List<Guid> pagesId;
        public Format format;
        public bool downloadProject;
        public int caseSize;

        /// <summary>
        /// Pages is left out of the XML and only pagesId is stored, so the page data has to be
        /// loaded and assigned separately.
        /// </summary>
        [XmlIgnore]
        private List<PageData> pages;
        [XmlIgnore]
        public List<PageData> Pages { get { return pages; } set { pages = value; } }
        public bool isOrientationVertical = true;
        public bool isReadingLeftToRigth = true;
        public string lastSaved = "";
        public string profileImagePath = "";
        public float caseRatio = 1;
    }
}
