using System;
using System.Xml;

namespace JalvaNor.Penguin.Model.Bundle {
    /// <summary>
    /// Represents a subtitle part
    /// </summary>
    public class SubtitlePart {
        public static SubtitlePart ParseFromXmlNode(XmlNode node) {
            SubtitlePart subtitlePart = new SubtitlePart();
            
            // The start, end, page and text child elements are all read unconditionally.
            string start = node["start"].InnerText;
            string end = node["end"].InnerText;
            string page = node["page"].InnerText;
            string text = node["text"].InnerText;
            
            // Times use TimeSpan text format and are stored as float seconds. For example,
            // "00:01:02.5" becomes 62.5.
            subtitlePart.start = (float) TimeSpan.Parse(start).TotalSeconds;
            subtitlePart.end = (float) TimeSpan.Parse(end).TotalSeconds;
            // int.Parse throws on a non-numeric page, which fails the whole subtitle load.
            subtitlePart.page = int.Parse(page);
            subtitlePart.text = text;

            return subtitlePart;
        }
        
        /// <summary>
        /// Holds the start time of the subtitle
        /// </summary>
        private float start;
        
        /// <summary>
        /// Holds the end time of the subtitle
        /// </summary>
        private float end;

        /// <summary>
        /// Holds the page the subtitle is on
        /// </summary>
        private int page;

        /// <summary>
        /// Holds the subtitle text
        /// </summary>
        private string text;
        
        /// <summary>
        /// Gets the start time of the subtitle part
        /// </summary>
        public float Start => start;

        /// <summary>
        /// Gets the end time of the subtitle part
        /// </summary>
        public float End => end;

        /// <summary>
        /// Gets the page the subtitle part is on
        /// </summary>
        public int Page => page;

        /// <summary>
        /// Gets the subtitle text
        /// </summary>
        public string Text => text;
    }
}
