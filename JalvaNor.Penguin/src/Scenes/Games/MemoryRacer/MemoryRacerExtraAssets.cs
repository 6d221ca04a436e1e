/*
 * Bundles the racer game's scene objects (racer, track, progress bar) with a pool of background
 * themes as an asset; GetRandomBackgroundData draws one theme from that list through the GetRandom
 * list extension.
 */
using System.Collections.Generic;
using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer {
    [CreateAssetMenu(menuName = "Games/MemoryRacer/Assets")]
    public class MemoryRacerExtraAssets : GameExtraAssetCollection {
        public Racer Racer => racer;
        [SerializeField] Racer racer;
        public Track Track => track;
        [SerializeField] Track track;
        public MemoryRacerProgressBar ProgressBar => progressBar;
        [SerializeField] MemoryRacerProgressBar progressBar;
        
        public Background Background;
       
        [SerializeField] List<MemoryRacerBackground> backgrounds;
        
        
        public MemoryRacerBackground GetRandomBackgroundData() {
            return backgrounds.GetRandom();
        }
    }
}
