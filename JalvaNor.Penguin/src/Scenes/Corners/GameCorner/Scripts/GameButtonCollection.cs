/*
 * Stores, as a Unity asset, the button image, colour and info audio for each game type by name.
 * FindButtonData returns the first entry whose name equals the given one, falling back to
 * defaultData when none matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.GameCorner.Scripts {

    [CreateAssetMenu]
    public class GameButtonCollection : ScriptableObject {

        [SerializeField] private GameButtonData defaultData;
        [SerializeField] private List<GameButtonData> buttonDataList;

        public GameButtonData FindButtonData(string gameName) {
            return buttonDataList.Find(data => data.GameName.Equals(gameName)) ?? defaultData;
        }

    }

    [Serializable]
    public class GameButtonData {

        [SerializeField] private string gameName;

        [SerializeField] private Sprite image;

        /// <summary>
        /// White unless set in the inspector; used as the game's background colour.
        /// </summary>
        [SerializeField] private Color gameColor = Color.white;

        [SerializeField] private AudioClip gameInfo;

        public string GameName => gameName;

        public Sprite Image => image;

        public Color GameColor => gameColor;

        public AudioClip GameInfo => gameInfo;

    }

}
