using System.Collections.Generic;
using System.Xml;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Model.Bundle {
    /// <summary>
    /// Stores all available subtitles for a bundle
    /// </summary>
    public class Subtitle {
        /// <summary>
        /// A list of subtitle parts
        /// </summary>
        private List<SubtitlePart> subtitleParts = new List<SubtitlePart>();

        /// <summary>
        /// Loads subtitles from a given xml (string)
        /// </summary>
        /// <param name="xml">The xml</param>
        public void Load(string xml) {
            // Create a new xml doc and load the source into it
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the subtitle file are not
            // fetched.
            xDoc.XmlResolver = null;
            xDoc.LoadXml(xml);
            XmlNodeList parts = xDoc.SelectNodes("//subtitle");

            // The old parts are cleared only after the XML has parsed. If a single part then
            // fails, the list is left holding only the parts added before it.
            subtitleParts.Clear();
            for (int i = 0; i < parts.Count; i++) {
                // Parse each subtitle part
                SubtitlePart subtitlePart = SubtitlePart.ParseFromXmlNode(parts[i]);
                subtitleParts.Add(subtitlePart);
            }
        }

        /// <summary>
        /// Gets the subtitle part list
        /// </summary>
        public List<SubtitlePart> SubtitleParts => subtitleParts;

        /// <summary>
        /// Gets a filtered subtitle list for a page
        /// </summary>
        /// <param name="page">The page to filter for</param>
        /// <returns>A list of subtitle parts that are on the same page</returns>
        public List<SubtitlePart> GetSubtitleParts(int page) {
            // Parts keep their document order, and a page with no subtitles gives an empty list.
            List<SubtitlePart> partList = new List<SubtitlePart>();
            foreach (var part in subtitleParts) {
                if (part.Page == page) {
                    partList.Add(part);
                }
            }
            
            return partList;
        }

        /// <summary>
        /// Returns the first part in document order whose range contains the time, so overlapping
        /// parts resolve to the earlier one. Returns null when none matches.
        /// </summary>
        public SubtitlePart GetSubtitlePart(float time) {
            foreach (var part in subtitleParts) {
                if (time.IsBetweenII(part.Start, part.End)) {
                    return part;
                }
            }

            return null;
        }
    }
}
