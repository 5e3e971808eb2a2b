/*
 * Serializable page record: id, colour, number, size, gutter, frames, margins, and a page graph
 * that starts as null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PELVOTIX.Serialization
{
    [Serializable]
    public class PageData
    {
        public Guid id;
        public ColorData pageColor;
        public int pageNumber;
        public float height;
        public float width;
        public int gutterWidth;
        public List<FrameData> frames;
        public int marginLeft;
        public int marginRight;
        public int marginTop;
        public int marginBottom;
        public Editor.Graph.PageGraph graph=null;
    }
}
