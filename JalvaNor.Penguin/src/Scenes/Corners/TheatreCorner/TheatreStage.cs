/*
 * Gives the theatre corner one place to reach its scene parts. It holds serialized references to
 * the background view, the recorder and its recordable roots, the player and its playable roots,
 * the camera, the weather-effect root and the object sorter, and exposes them as read-only
 * properties. TheatrePlayer, for example, builds props under Playables and audio under
 * PlayablesAudio, and looks up effects by name under WeatherEffects.
 */
using JalvaNor.Penguin.Scenes.Corners.TheatreCorner.Scripts.Model;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreStage: MonoBehaviour
    {
        [Header ("Background")]
        [SerializeField] private TheatreBackgroundView backgroundRenderer;

        [Header ("Recording")]
        [SerializeField] private TheatreRecorder recorder;
        [SerializeField] private Transform recordables;
        [SerializeField] private Transform recordablesAudio;

        [Header ("Playing")]
        [SerializeField] private TheatrePlayer player;
        [SerializeField] private Transform playables;
        [SerializeField] private Transform playablesAudio;

        [Header ("Camera")]
        [SerializeField] private TheatreCamera theatreCamera;
        
        [Header ("Weather")]
        [SerializeField] private Transform weatherEffects;

        [Header ("Sorting")]
        [SerializeField] private ObjectSorter objectSorter;

        

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable means the recorder calls
        /// OnRecorderStateChanged only while the stage is enabled. recorder must be assigned, or
        /// both methods throw.
        /// </summary>
        private void OnEnable()
        {
            recorder.OnStateChanged += OnRecorderStateChanged;
        }

        private void OnDisable()
        {
            recorder.OnStateChanged -= OnRecorderStateChanged;
        }


        private void OnRecorderStateChanged(TheatreRecorder.State oldState, TheatreRecorder.State newState)
        {
            switch (oldState)
            {
                case TheatreRecorder.State.Recording:
                    break;
            }
        }

        public TheatreBackgroundView BackgroundRenderer => backgroundRenderer;
        public TheatreRecorder Recorder => recorder;
        public Transform Recordables => recordables;
        public Transform RecordablesAudio => recordablesAudio;
        public TheatrePlayer Player => player;
        /// <summary>
        /// These are the roots that TheatrePlayer fills on load and searches in UpdatePlayables.
        /// </summary>
        public Transform Playables => playables;
        public Transform PlayablesAudio => playablesAudio;
        public TheatreCamera TheatreCamera => theatreCamera;
        public Transform WeatherEffects => weatherEffects;
        public ObjectSorter ObjectSorter => objectSorter;
    }
}
