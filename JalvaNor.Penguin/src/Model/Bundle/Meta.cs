using System;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Source.Model;

namespace JalvaNor.Penguin.Model.Bundle {
    /// <summary>
    /// Represents a bundle meta object
    /// </summary>
    public class Meta {
        /// <summary>
        /// Parses an xml node of a meta file to a meta object
        /// </summary>
        /// <param name="node">The node to parse</param>
        /// <returns>The meta object</returns>
        public static Meta FromXmlNode(XmlNode node) {
            Meta meta = new Meta();
            
            // A descriptor without a meta element fails the load.
            if (node == null)
            {
                throw new Exception("meta node is null");
            }
            
            // Index - '//meta/index'
            if (!int.TryParse(node.SelectSingleNode("index")?.InnerText, out meta.index)) {
                // Not found or could be parsed, use maximum integer value
                meta.index = Int32.MaxValue;
            }

            // Locale - '//meta/locale'
            meta.locale = PenguinLocale.Parse(node.SelectSingleNode("locale")?.InnerText);

            // Key - '//meta/key'
            meta.key = node.SelectSingleNode("key")?.InnerText;
                
            // Update key - '//meta/update-key'
            meta.updateKey = node.SelectSingleNode("update-key")?.InnerText;
                
            // Abstract key - '//meta/abstract-key'
            meta.abstractKey = node.SelectSingleNode("abstract-key")?.InnerText;
                
            // Key and update key are required, and an empty value counts as missing. This check
            // runs before any of the optional fields are read.
            if (string.IsNullOrEmpty(meta.key) || string.IsNullOrEmpty(meta.updateKey)) {
                throw new Exception("Bundle key or update key is null!");
            }
                
            // Book version - '//meta/version'
            string bookVersion = node.SelectSingleNode("version")?.InnerText;
            if (bookVersion != null) {
                // An unparseable version leaves the field null without throwing, so Version may be
                // null even when the element is present.
                Version.TryParse(bookVersion, out meta.version);
            }
                
            // Min. app version - '//meta/minimum-app-version'
            string minAppVersion = node.SelectSingleNode("minimum-app-version")?.InnerText;
            if (minAppVersion != null) {
                // As with the book version, an invalid value leaves MinimumAppVersion null instead
                // of failing the load.
                Version.TryParse(minAppVersion, out meta.minimumAppVersion);
            }

            // Title - '//meta/title'
            meta.title = node.SelectSingleNode("title")?.InnerText;
                
            // Summary - '//meta/summary'
            meta.summary = node.SelectSingleNode("summary")?.InnerText;
                
            // Age - '//meta/age'
            meta.age = node.SelectSingleNode("age")?.InnerText;
                
            // Publisher - '//meta/publisher'
            meta.publisher = node.SelectSingleNode("publisher")?.InnerText;
                
            // Cover - '//meta/cover'
            meta.cover = node.SelectSingleNode("cover")?.InnerText;
                
            // Cover Catalog - '//meta/cover-catalog'
            meta.coverCatalog = node.SelectSingleNode("cover-catalog")?.InnerText;
                
            // Cover Scan - '//meta/cover-scan'
            meta.coverScan = node.SelectSingleNode("cover-scan")?.InnerText;
                
            // Type - '//meta/book-type'
            meta.type = node.SelectSingleNode("book-type")?.InnerText;

            // Platform - '//meta/platform'
            meta.platform = node.SelectSingleNode("platform")?.InnerText;

            // ZIZO - '//meta/zizo'
            meta.zizo = node.SelectSingleNode("zizo")?.InnerText;
            
            // Backflip background - '//meta/backflip-background'
            meta.backflipBackground = node.SelectSingleNode("backflip-background")?.InnerText;

            // Authors - '//authors'
            XmlNodeList authors = node.SelectNodes("//author");
            // "//author" searches the whole document, so author elements outside the meta node are
            // collected too. Document order is kept.
            if (authors != null) {
                foreach (XmlNode author in authors) {
                    meta.authors.Add(author.InnerText);
                }
            }

            // Illustrators - '//illustrators'
            XmlNodeList illustrators = node.SelectNodes("//illustrator");
            // This is a whole-document search, like the one for authors.
            if (illustrators != null) {
                foreach (XmlNode illustrator in illustrators) {
                    meta.illustrators.Add(illustrator.InnerText);
                }
            }

            // Keywords - '//keywords'
            XmlNodeList keywords = node.SelectNodes("//keyword");
            // This is a whole-document search, like the one for authors.
            if (keywords != null) {
                foreach (XmlNode keyword in keywords) {
                    meta.keywords.Add(keyword.InnerText);
                }
            }

            // Languages - '//languages'
            XmlNodeList languages = node.SelectNodes("//language");
            // Only the inner text of each language element is stored. The same query would also
            // match language elements outside the meta node.
            if (languages != null) {
                foreach (XmlNode language in languages) {
                    meta.languages.Add(language.InnerText);
                }
            }

            return meta;
        }

        /// <summary>
        /// Gets whether this bundle is for the currently running platform.
        /// </summary>
        public bool IsForCurrentPlatform =>
            platform == null || platform == "osx";

        /// <summary>
        /// Gets the bundle index (for ordering purpose)
        /// </summary>
        public int Index => index;

        /// <summary>
        /// Gets the bundle locale
        /// </summary>
        public PenguinLocale Locale => locale;

        /// <summary>
        /// Gets the book key
        /// </summary>
        public string Key => key;
        
        /// <summary>
        /// Gets the book update key
        /// </summary>
        public string UpdateKey => updateKey;

        /// <summary>
        /// Gets the book abstract key
        /// </summary>
        public string AbstractKey => abstractKey;
        
        /// <summary>
        /// Gets the book version
        /// </summary>
        public Version Version => version;

        /// <summary>
        /// Gets the minimum app version for this book
        /// </summary>
        public Version MinimumAppVersion => minimumAppVersion;

        /// <summary>
        /// Gets the book title
        /// </summary>
        public string Title => title;

        /// <summary>
        /// Gets the book summary
        /// </summary>
        public string Summary => summary;

        /// <summary>
        /// Gets the book suggested age
        /// </summary>
        public string Age => age;

        /// <summary>
        /// Gets the book publisher
        /// </summary>
        public string Publisher => publisher;

        /// <summary>
        /// Gets the book authors list
        /// </summary>
        public List<string> Authors => authors;

        /// <summary>
        /// Gets the book illustrators list
        /// </summary>
        public List<string> Illustrators => illustrators;

        /// <summary>
        /// Gets the book keywords list
        /// </summary>
        public List<string> Keywords => keywords;

        /// <summary>
        /// Gets the book languages list
        /// </summary>
        public List<string> Languages => languages;
        
        /// <summary>
        /// Gets the book cover
        /// </summary>
        public string Cover => cover;
        
        /// <summary>
        /// Gets the book catalogue cover
        /// </summary>
        public string CoverCatalog => coverCatalog;

        /// <summary>
        /// Gets the book scan cover
        /// </summary>
        public string CoverScan => coverScan;
        
        /// <summary>
        /// Gets the platform that this story is made for
        /// </summary>
        public string Platform => platform;
        
        /// <summary>
        /// Gets the book type
        /// </summary>
        public WapitiProduct.WapitiProductBookType BookType => Enum.TryParse(type, true, out WapitiProduct.WapitiProductBookType result) ? result : WapitiProduct.WapitiProductBookType.Unknown;

        /// <summary>
        /// Gets the zizo string for the book
        /// </summary>
        public string Zizo => zizo;
        
        /// <summary>
        /// Gets the background to use with the Backflip layer
        /// </summary>
        public string BackflipBackground => backflipBackground;

        /// <summary>
        /// Holds the index of the bundle (used for sorting on library)
        /// </summary>
        private int index;
        
        /// <summary>
        /// Holds the locale model of the bundle
        /// </summary>
        private PenguinLocale locale;

        /// <summary>
        /// Holds the book key (need to use it to match with wapiti metadata)
        /// </summary>
        private string key;
        
        /// <summary>
        /// Holds the book update key
        /// </summary>
        private string updateKey;
        
        /// <summary>
        /// Holds the book abstract key
        /// </summary>
        private string abstractKey;
        
        /// <summary>
        /// Holds the book version
        /// </summary>
        private Version version;
        
        /// <summary>
        /// Holds the minimum app version
        /// </summary>
        private Version minimumAppVersion;

        /// <summary>
        /// Holds the book title
        /// </summary>
        private string title;

        /// <summary>
        /// Holds the book summary
        /// </summary>
        private string summary;

        /// <summary>
        /// Holds the book suggested age
        /// </summary>
        private string age;

        /// <summary>
        /// Holds the book publisher
        /// </summary>
        private string publisher;

        /// <summary>
        /// Holds a list of authors
        /// </summary>
        private readonly List<string> authors = new List<string>();

        /// <summary>
        /// Holds a list of illustrators
        /// </summary>
        private readonly List<string> illustrators = new List<string>();

        /// <summary>
        /// Holds a list of keywords
        /// </summary>
        private readonly List<string> keywords = new List<string>();

        /// <summary>
        /// Holds a list of languages
        /// </summary>
        private readonly List<string> languages = new List<string>();
        
        /// <summary>
        /// Holds the book cover
        /// </summary>
        private string cover;

        /// <summary>
        /// Holds the book catalogue cover
        /// </summary>
        private string coverCatalog;
        
        /// <summary>
        /// Holds the book cover as seen during scan
        /// </summary>
        private string coverScan;

        /// <summary>
        /// Holds the book platform
        /// </summary>
        private string platform;
        
        /// <summary>
        /// Holds the book type
        /// </summary>
        private string type;

        /// <summary>
        /// Holds the zizo string
        /// </summary>
        private string zizo;
        
        /// <summary>
        /// Holds the background image of the Backflip layer
        /// </summary>
        private string backflipBackground;
    }
}
