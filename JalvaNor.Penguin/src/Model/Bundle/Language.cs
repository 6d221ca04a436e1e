using System.Xml;

namespace JalvaNor.Penguin.Model.Bundle {
    /// <summary>
    /// Represents the available language model for bundles
    /// </summary>
    public class Language {
        public static Language ParseFromXmlNode(XmlNode xmlNode) {
            Language language = new Language();
            language.locale = xmlNode.Attributes["locale"].Value;
            // Without an audio element, AudioPath stays null.
            language.audioPath = xmlNode["audio"]?.InnerText;
            // Track parsing is optional
            XmlNode trackNode = xmlNode["audiotrack"];
            // Without an audiotrack element or its index attribute, the index stays -1, which
            // selects the default track.
            if (trackNode != null) {
                XmlNode indexNode = trackNode.Attributes?.GetNamedItem("index");
                if (indexNode != null) {
                    // int.Parse throws on a non-numeric index, which fails parsing of this
                    // language.
                    language.audioTrackIndex = int.Parse(indexNode.Value);
                }
            }
            // Without a subtitle element, SubtitlePath stays null.
            language.subtitlePath = xmlNode["subtitle"]?.InnerText;
            return language;
        }

        /// <summary>
        /// Holds the locale of the language
        /// </summary>
        private string locale;

        /// <summary>
        /// Holds the audio xml path which points to the actual audio xml file inside the bundle
        /// </summary>
        private string audioPath;

        /// <summary>
        /// Holds the 0-based index of the audiotrack encoded within the audio resource.
        /// </summary>
        private int audioTrackIndex = -1;
        
        /// <summary>
        /// Holds the subtitle xml path which points to the actual audio subtitles file inside the bundle
        /// </summary>
        private string subtitlePath;

        /// <summary>
        /// Gets or sets the locale of the language
        /// </summary>
        public string Locale {
            get => locale;
            set => locale = value;
        }

        /// <summary>
        /// Gets or sets the audio path of the language
        /// </summary>
        public string AudioPath {
            get => audioPath;
            set => audioPath = value;
        }

        /// <summary>
        /// Gets or sets the audio track index of the language. -1 means the default track will be used.
        /// </summary>
        public int AudioTrackIndex {
            get => audioTrackIndex;
            set => audioTrackIndex = value;
        }

        /// <summary>
        /// Gets or sets the subtitle path of the language
        /// </summary>
        public string SubtitlePath {
            get => subtitlePath;
            set => subtitlePath = value;
        }
    }
}
