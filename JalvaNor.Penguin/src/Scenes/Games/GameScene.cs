/*
 * Scene component holding the asset collection, creating the positive particle player on Start and
 * wrapping Instantiate for callers.
 */
using JalvaNor.Penguin.Scenes.Games.Helpers;
using JalvaNor.Penguin.Scenes.Games.View;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games
{
    public class GameScene : MonoBehaviour
    {
        public GameAssetCollection Assets;

        public ParticlePlayer Player { get; private set; }

        void Start()
        {
            // Assets must be assigned before Start, since the prefab is read from it here.
            Player = Instantiate(Assets.PositiveParticlePrefab, transform);
        }

        public Object GetInstance(Object original, Transform parent)
        {
            return Instantiate(original, parent);
        }

        public T GetInstance<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false);
        }
    }
}
