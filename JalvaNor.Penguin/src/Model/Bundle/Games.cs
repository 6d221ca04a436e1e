using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Model.Bundle {
    /// <summary>
    /// Represents a list of games
    /// </summary>
    public class Games {
        /// <summary>
        /// Holds the list of games
        /// </summary>
        private readonly List<Game> gameList = new List<Game>();

        /// <summary>
        /// Loads games from a node
        /// </summary>
        /// <param name="node">The node to load from</param>
        public void Load(XmlNode node) {
            // Cleared first so that reloading replaces the list instead of appending to it.
            gameList.Clear();

            // Retrieve nodes
            XmlNodeList nodes = node.SelectNodes("//game");
            if (nodes != null) {
                // "//game" matches game elements anywhere in the owner document, not only under
                // this node.
                foreach (XmlNode n in nodes) {
                    string type = n.Attributes["type"].Value;
                    // A missing type or difficulty attribute, or a non-numeric difficulty, throws
                    // here. Games added before that point stay in the list.
                    int difficulty = int.Parse(n.Attributes["difficulty"].Value);
                    string xmlPath = n.InnerText;
                    // Only one slash is removed, so "//a.xml" becomes "/a.xml".
                    if (xmlPath.StartsWith("/")) {
                        xmlPath = xmlPath.Substring(1);
                    }

                    Game game = new Game() {
                        Type = type,
                        Difficulty = difficulty,
                        XmlPath = xmlPath,
                        AssetBundlePath = null
                    };
                    gameList.Add(game);
                }
            } else {
                PLog.Warning("[Games] Load: No game nodes found!");
            }
        }

        /// <summary>
        /// Retrieves a list of all available gametypes
        /// </summary>
        /// <returns>A list of gametype strings</returns>
        public List<string> GetGameTypes() {
            // Types are kept in order of first appearance, without duplicates.
            List<string> gameTypeList = new List<string>();
            foreach (Game game in gameList) {
                if (!gameTypeList.Contains(game.Type)) {
                    gameTypeList.Add(game.Type);
                }
            }

            return gameTypeList;
        }

        /// <summary>
        /// Returns a list of available and unique difficulties
        /// </summary>
        /// <returns>A list with difficulties</returns>
        public List<int> GetDifficultyList() {
            List<int> difficulties = new List<int>();
            foreach (Game game in gameList) {
                if (!difficulties.Contains(game.Difficulty)) {
                    difficulties.Add(game.Difficulty);
                }
            }

            return difficulties;
        }

        /// <summary>
        /// Returns a list of available and unique gametypes for a given difficulty
        /// </summary>
        /// <param name="difficulty">The difficulty which should filter the game types list</param>
        /// <returns>A list of game types</returns>
        public List<string> GetGameTypes(int difficulty) {
            List<string> gameTypes = new List<string>();
            foreach (Game game in gameList) {
                if (game.Difficulty == difficulty && !gameTypes.Contains(game.Type)) {
                    gameTypes.Add(game.Type);
                }
            }

            return gameTypes;
        }

        /// <summary>
        /// Retrieves a certain game from the list given the difficulty and gametype
        /// </summary>
        /// <param name="difficulty">The games difficulty</param>
        /// <param name="gameType">The type of the game</param>
        /// <returns>The game</returns>
        public Game GetGame(int difficulty, string gameType) {
            // The first match wins, so later games with the same difficulty and type are never
            // returned.
            foreach (Game game in gameList) {
                // The comparison is ordinal and case-sensitive.
                if (game.Difficulty == difficulty && game.Type.Equals(gameType)) {
                    return game;
                }
            }

            return null;
        }
    }
}
