/*
 * Relays the VideoPlayer's started and loop-point events through UnityEvents and reports playback
 * progress as a 0..1 fraction every frame. Subscriptions are added in Awake and removed in
 * OnDestroy.
 */
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace JalvaNor.Penguin.Scenes.Corners.MovieCorner {

    [RequireComponent(typeof(VideoPlayer))]
    public class VideoPlayerController : MonoBehaviour {

        public UnityEvent OnVideoStarted = new UnityEvent();
        public UnityEvent OnVideoLoopPointReached = new UnityEvent();

        public UnityEventFloat OnVideoProgress = new UnityEventFloat();

        private VideoPlayer player;

        private void Awake() {
            player = GetComponent<VideoPlayer>();
            player.started += OnStarted;
            player.loopPointReached += OnLoopPointReached;
        }

        private void OnDestroy() {
            player.started -= OnStarted;
            player.loopPointReached -= OnLoopPointReached;
        }

        private void Update() {
            // A player with no frames yet reports 0, which avoids dividing by zero.
            if (player.frameCount == 0) {
                OnVideoProgress?.Invoke(0);
            } else {
                // The 1f forces float division; for example, frame 150 of 300 reports 0.5.
                OnVideoProgress?.Invoke(1f * player.frame / player.frameCount);
            }
        }

        private void OnStarted(VideoPlayer source) {
            OnVideoStarted?.Invoke();
        }

        private void OnLoopPointReached(VideoPlayer source) {
            OnVideoLoopPointReached?.Invoke();
        }

    }

}
