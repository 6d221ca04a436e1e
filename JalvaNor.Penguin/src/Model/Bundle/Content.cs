using System;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Model.Bundle {
    /// <summary>
    /// Represents the content of a bundle
    /// </summary>
    public class Content {

        /// <summary>
        /// Holds the game type and difficulty level
        /// </summary>
        public class ContentGame
        {
            public int difficulty;
            public string type;
        }
        
        /// <summary>
        /// Parses a content XML node from a meta.xml
        /// </summary>
        /// <param name="node">The node to parse</param>
        /// <returns>The Content model object</returns>
        public static Content FromXmlNode(XmlNode node) {
            
            // A descriptor without a content element fails the whole load instead of producing
            // empty content.
            if (node == null)
            {
                throw new Exception("content node is null");
            }
            
            Content content = new Content();
            
            // Parse corners
            XmlNodeList corners = node.SelectNodes("//corner-list/corner");
            if (corners == null) {
                throw new Exception("No 'corner' elements found in corner-list!");
            }
            // Queries starting with "//" search the whole owner document, not just this node. An
            // empty corner-list yields no corners and raises no error.
            foreach (XmlNode corner in corners) {
                string cornerType = corner.Attributes?["type"].Value;
                string cornerSrc = corner["source"]?.InnerText;
                if (cornerType == null || cornerSrc == null) {
                    throw new Exception("Attributes 'type' or 'src' in corner element are missing.");
                }
                
                // Dictionary.Add throws on a second corner with the same type, which aborts the
                // load.
                content.corners.Add(cornerType, cornerSrc);
            }
            
            // Additional: thumbnail only used for video corner
            XmlNode thumbnail = node.SelectSingleNode("//corner[@type='video']/thumbnail");
            // Only the first video corner's thumbnail is kept. When there is none, videoThumbnail
            // stays null.
            if (thumbnail != null) {
                content.videoThumbnail = thumbnail.InnerText;
            }

            // Parse games
            XmlNodeList games = node.SelectNodes("//game-list/game");
            if (games != null) {
                foreach (XmlNode game in games) {
                    string gameType = game.Attributes?["type"].Value;
                    string gameDifficulty = game.Attributes?["difficulty"].Value;
                    if (gameType == null || gameDifficulty == null) {
                        throw new Exception("Attributes 'type' or 'difficulty' in game element are missing.");
                    }
                    
                    ContentGame cGame = new ContentGame();
                    // int.Parse throws FormatException for a non-numeric difficulty, which fails
                    // the whole content parse.
                    cGame.difficulty = int.Parse(gameDifficulty);
                    cGame.type = gameType;
                    content.games.Add(cGame);
                }
            }

            // Parse colorplates
            XmlNodeList colorplates = node.SelectNodes("//colorplate-list/colorplate");
            if (colorplates != null) {
                foreach (XmlNode colorplate in colorplates) {
                    string colorplateId = colorplate.Attributes?["id"].Value;
                    // The text is stored as-is, so an empty element gives an empty path rather
                    // than null.
                    string colorplateSrc = colorplate.InnerText;
                    if (colorplateId == null) {
                        throw new Exception("Attribute 'id' in colorplate element is missing.");
                    }
                    
                    // A duplicate colorplate id throws from Dictionary.Add and aborts the load.
                    content.colorplateThumbnails.Add(colorplateId, colorplateSrc);
                }
            }

            return content;
        }

        /// <summary>
        /// Holds the dictionary of available corners of this content, from type to bundle path
        /// </summary>
        private readonly Dictionary<string, string> corners = new Dictionary<string, string>();

        /// <summary>
        /// Holds the list of available and parsed games in this content
        /// </summary>
        private readonly List<ContentGame> games = new List<ContentGame>();

        /// <summary>
        /// Holds the list of available and parsed colorplates in this content
        /// </summary>
        private readonly Dictionary<String, String> colorplateThumbnails = new Dictionary<string, string>();
        
        /// <summary>
        /// Holds the relative path to the video corner thumbnail xml
        /// </summary>
        private string videoThumbnail;


        /// <summary>
        /// Returns whether a given corner type is present
        /// </summary>
        /// <param name="type">The corner type</param>
        /// <returns>True if bundle contains the corner type, false otherwise</returns>
        public bool HasCorner(CornerType type) {
            return corners.ContainsKey(type.ToString());
        }

        /// <summary>
        /// Gets a dictionary containing all corners as relative bundle asset paths
        /// </summary>
        public Dictionary<string, string> Corners => corners;

        /// <summary>
        /// Gets the video corner thumbnail xml path (url-style)
        /// </summary>
        public string VideoThumbnail => videoThumbnail;

        /// <summary>
        /// Returns distinct difficulties in the order they first appear. For example, games with
        /// difficulties 2, 1, 2 give [2, 1].
        /// </summary>
        public List<int> GetDifficulties() {
            List<int> difficulties = new List<int>();
            foreach (ContentGame game in games) {
                if (!difficulties.Contains(game.difficulty)) {
                    difficulties.Add(game.difficulty);
                }
            }

            return difficulties;
        }

        /// <summary>
        /// Returns an empty list for a difficulty that no game has. Types are kept in order of
        /// first appearance.
        /// </summary>
        public List<string> GetGameTypes(int difficulty) {
            List<string> gameTypes = new List<string>();
            foreach (ContentGame game in games) {
                if (game.difficulty == difficulty && !gameTypes.Contains(game.type)) {
                    gameTypes.Add(game.type);
                }
            }

            return gameTypes;
        }

        /// <summary>
        /// Retrieves a colorplate thumbnail for a given id
        /// </summary>
        /// <param name="id">The colorplate id</param>
        /// <returns>The colorplate per id, if found, otherwise null</returns>
        public string GetColorplateThumbnail(string id) {
            // Returns null for an unknown id. A null id throws ArgumentNullException from
            // ContainsKey.
            return !colorplateThumbnails.ContainsKey(id) ? null : colorplateThumbnails[id];
        }

        /// <summary>
        /// Returns a random colorplate thumbnail path from the content's list
        /// </summary>
        /// <returns>A random colorplate thumbnail path</returns>
        public string GetRandomColorplateThumbnail() {
            // Only the thumbnail paths are drawn from; the ids are not returned.
            return colorplateThumbnails.Values.GetRandom();
        }
    }
}
