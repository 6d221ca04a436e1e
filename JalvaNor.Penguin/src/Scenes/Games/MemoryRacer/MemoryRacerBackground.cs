/*
 * Holds one scenery theme for the racer game as an asset: a background audio key plus three depth
 * rows (close, mid, far), each with its own prefab pool and RowConfig. Callers pass a Rows value
 * to GetObjectPrefab to draw a prefab from that row's pool, and to GetRowConfig to read that row's
 * spawn settings. The per-row ManagedRandom objects are built in OnEnable from the list sizes, so
 * the lists must be filled before the asset is enabled.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer {
    [CreateAssetMenu(menuName = "Games/MemoryRacer/Background")]
    public class MemoryRacerBackground : ScriptableObject {
        public string BackgroundAudio => backgroundAudio;
        [SerializeField,AudioString]
        string backgroundAudio;
        [Header("Close")]
        [SerializeField]
        List<GameObject> closeItems;
        [SerializeField]
        RowConfig closeConfig;
        [Header("Mid")]
        [SerializeField]
        List<GameObject> midItems;
        [SerializeField]
        RowConfig midConfig;
        [Header("Far")]
        [SerializeField]
        List<GameObject> farItems;
        [SerializeField]
        RowConfig farConfig;

        ManagedRandom closeRandom;
        ManagedRandom midRandom;
        ManagedRandom farRandom;

        /// <summary>
        /// Each generator is sized to its list's count at enable time, so items added to a list
        /// afterwards are not covered by the count that generator was built with.
        /// </summary>
        void OnEnable() {
            closeRandom = new ManagedRandom(closeItems.Count);
            midRandom = new ManagedRandom(midItems.Count);
            farRandom = new ManagedRandom(farItems.Count);
        }

        /// <summary>
        /// Indexes the row's list with a value from that row's own generator, so draws on one row
        /// do not disturb the others.
        /// </summary>
        public GameObject GetObjectPrefab(Rows row) {
            switch (row) {
                case Rows.Close:
                    return closeItems[closeRandom.GetRandom()];
                case Rows.Mid:
                    return midItems[midRandom.GetRandom()];
                case Rows.Far:
                    return farItems[farRandom.GetRandom()];
                default:
                    throw new ArgumentOutOfRangeException(nameof(row), row, null);
            }
        }

        public RowConfig GetRowConfig(Rows row) {
            switch (row) {
                case Rows.Close:
                    return closeConfig;
                case Rows.Mid:
                    return midConfig;
                case Rows.Far:
                    return farConfig;
                default:
                    throw new ArgumentOutOfRangeException(nameof(row), row, null);
            }
        }
        
        public enum Rows {
            Close,
            Mid,
            Far
        }

        [Serializable]
        public class RowConfig {
            public float HeightVariation;
            public float SpeedMultiplier = 1f;
            public float MinDistance = 1f;
            public float MaxDistance = 2f;
            public float SpawnOdds = .5f;
        }

    }
}
