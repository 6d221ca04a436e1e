/*
 * Builds and scrolls the racer game's course. CreateTrack clears the track's children and plans
 * obstacle slots spaced ObstacleDistance apart, at heights drawn from PossibleHeights. It mixes
 * sprite balloons and clouds, sometimes adds an extra cloud to a slot, and then spawns them all as
 * children. Update advances Progress as a fraction of the total length and moves the whole track
 * left, so SetStartPosition and the movement only make sense after CreateTrack has set
 * totalLength. ClearTrack shrinks and removes the spawned children.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Source.Util;
using DG.Tweening;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer {
    public class Track : MonoBehaviour {
        public float[] PossibleHeights;
        [Range(0f, 1f)]
        public float DoubleObstacleOdds = .2f;
        public float ObstacleDistance = 1f;
        public float HeightVariance = 0.1f;
        public float ScaleVariance = 0.1f;
        public float Speed = 1f;
        [FormerlySerializedAs("Running")]
        public bool IsRunning = true;
        [Range(0f,1f)]
        public float Progress;
        [NonSerialized]
        public Vector3 StartPos = Vector3.zero;

        int obstacleCount = 20;
        [SerializeField]
        GameObject cloudPrefab;
        [SerializeField]
        Balloon imagePrefab;

        float totalLength;
        
        void Update() {
            if (!IsRunning) return;
            // Progress counts fractions of totalLength: with 20 slots 1 unit apart and Speed 1, it
            // rises by 0.05 per second and the course passes in 20 seconds.
            Progress += (Speed / totalLength * Time.deltaTime);
            ApplyProgress();
        }

        public void CreateTrack(List<Sprite> imageSprites, int obstacleAmount) {
            obstacleCount = obstacleAmount;
            if (Application.isPlaying) {
                transform.DestroyAllChildren();
            }
            else {
                // Outside play mode, children are destroyed immediately, walking backwards so that
                // each removal does not shift the indices still to be visited.
                for (var i = transform.childCount - 1; i >= 0; i--) {
                    DestroyImmediate(transform.GetChild(i).gameObject);
                }
            }

            var obstacles = new List<Obstacle>();

            if (PossibleHeights.Length == 0) {
                PossibleHeights = new float[] {3f, 5f, 8f};
            }
            var heightRandom = new ManagedRandom(PossibleHeights.Length);
            var obstacleRandom = new ManagedRandom(obstacleCount);
            for(var i = 0; i < obstacleCount; i++) {
                Obstacle o;
                // Draws below the sprite count become balloons showing that sprite: with 5 sprites
                // and 20 slots, draws 0 to 4 give balloons and draws 5 to 19 give clouds.
                var random = obstacleRandom.GetRandom();
                if (random < imageSprites.Count) {
                    o = new ImageObstacle(imageSprites[random], imagePrefab, ObstacleDistance * i, PossibleHeights[heightRandom.GetRandom()]);
                }
                else {
                    o = new GameObjectObstacle(cloudPrefab, ObstacleDistance * i, PossibleHeights[heightRandom.GetRandom()]);
                }
                obstacles.Add(o);

                // The extra cloud shares slot i's distance but takes its own height draw.
                if (UnityEngine.Random.value < DoubleObstacleOdds) {
                    Obstacle o2 = new GameObjectObstacle(cloudPrefab, ObstacleDistance * i, PossibleHeights[heightRandom.GetRandom()]);
                    obstacles.Add(o2);
                }
            }

            totalLength = obstacleCount * ObstacleDistance;

            foreach (var o in obstacles) {
                var spawned = o.Spawn(transform);
                // Every spawned object is shifted in both x and y by up to HeightVariance units.
                spawned.transform.position += (Vector3) UnityEngine.Random.insideUnitCircle * HeightVariance;
            }
        }

        public void ClearTrack() {
            // Destroy is delayed by the same half second as the shrink tween, so each child scales
            // to zero before it is removed, and childCount stays stable during the loop.
            for (var i = 0; i < transform.childCount; i++) {
                var child = transform.GetChild(i);
                Destroy(child.gameObject, .5f);
                child.DOScale(Vector3.zero, .5f).SetEase(Ease.OutBack);
            }
        }

        public void SetStartPosition() {
            // Places the track 2.5 slots to the right of StartPos: with totalLength 20 and spacing
            // 1, Progress becomes -0.125 and the offset is +2.5 units in x.
            Progress = -2.5f * ObstacleDistance / totalLength;
            ApplyProgress();
        }

        void ApplyProgress() {
            transform.position = StartPos + Vector3.left * (totalLength * Progress);
        }

        /// <summary>
        /// Inside Track, this nested recipe hides the Obstacle component type; it only records a
        /// slot's x distance and y height for placement under the parent.
        /// </summary>
        abstract class Obstacle {
            readonly float distance;
            readonly float height;

            public abstract GameObject Spawn(Transform parent);

            protected Obstacle(float distance, float height) {
                this.distance = distance;
                this.height = height;
            }

            protected Vector3 GetLocalPosition() {
                return new Vector3(distance, height);
            }
            
        }

        class GameObjectObstacle : Obstacle {
            readonly GameObject prefab;
            public GameObjectObstacle(GameObject obstaclePrefab, float distance, float height) : base(distance, height) {
                prefab = obstaclePrefab;
            }

            public override GameObject Spawn(Transform parent) {
                var o = Instantiate(prefab, parent);
                o.transform.localPosition = GetLocalPosition();
                return o;
            }
        }

        class ImageObstacle : Obstacle {
            readonly Sprite s;
            readonly Balloon prefab;

            public ImageObstacle(Sprite sprite, Balloon obstaclePrefab, float distance, float height) : base(distance, height) {
                s = sprite;
                prefab = obstaclePrefab;
            }
            
            public override GameObject Spawn(Transform parent) {
                var o = Instantiate(prefab, parent);
                o.transform.localPosition = GetLocalPosition();
                o.SetImage(s);
                return o.gameObject;
            }
        }
    }
}
