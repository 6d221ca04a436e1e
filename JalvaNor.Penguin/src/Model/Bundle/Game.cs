namespace JalvaNor.Penguin.Model.Bundle {
    /// <summary>
    /// Holds the type, difficulty and asset bundle path of a game
    /// </summary>
    public class Game {
        /// <summary>
        /// Gets or sets the type of the game
        /// </summary>
        public string Type
        {
            get => type;
            set => type = value;
        }

        /// <summary>
        /// Gets or sets the difficulty of the game
        /// </summary>
        public int Difficulty
        {
            get => difficulty;
            set => difficulty = value;
        }

        /// <summary>
        /// Gets or sets the asset bundle path of the game
        /// </summary>
        public string AssetBundlePath
        {
            // Games.Load sets this to null, so it has to be assigned separately before use.
            get => assetBundlePath;
            set => assetBundlePath = value;
        }

        /// <summary>
        /// Gets or sets the asset bundle path of the games xml
        /// </summary>
        public string XmlPath
        {
            // Games.Load removes one leading slash, so this is relative. For example, "/g/a.xml"
            // is stored as "g/a.xml".
            get => xmlPath;
            set => xmlPath = value;
        }

        /// <summary>
        /// Holds the type of the game
        /// </summary>
        private string type;

        /// <summary>
        /// Holds the difficulty ID of the game
        /// </summary>
        private int difficulty;

        /// <summary>
        /// Holds the asset bundle path of the game
        /// </summary>
        private string assetBundlePath;

        /// <summary>
        /// Holds the asset bundle path of the games xml
        /// </summary>
        private string xmlPath;
    }
}
