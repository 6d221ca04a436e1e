/*
 * Shows one theatre sound as a clickable button: assigning Data puts the sound's icon on the
 * preview image and its clip on the preview AudioSource. Each click plays that preview. Once a
 * TheatreStage is found in the scene, the click also spawns a new object under the stage's
 * RecordablesAudio that carries the clip. It hands that object to the stage's recorder through
 * AddAudio and sends a "theatre_select_sound" analytics event. The click listener is attached only
 * while the component is enabled.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [RequireComponent(typeof(Button))]
    public class SoundboardUIItem : MonoBehaviour
    {
        [SerializeField]
        private RawImage preview;
        [SerializeField]
        private AudioSource audioPreview;

        private TheatreStage theatreStage;
        private TheatreSound data;

        /// <summary>
        /// Setting Data refreshes the preview at once, so callers don't need to call UpdateData
        /// themselves.
        /// </summary>
        public TheatreSound Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
                UpdateData();
            }
        }

        public Button.ButtonClickedEvent onClick => GetComponent<Button>().onClick;

        private void OnEnable()
        {
            onClick.AddListener(PlayAudioPreview);
        }

        private void OnDisable()
        {
            onClick.RemoveListener(PlayAudioPreview);
        }

        public void UpdateData()
        {
            // With null data only the texture is cleared; the previous clip stays on audioPreview,
            // so a click would still play it.
            if (data != null)
            {
                preview.texture = data.Icon;
                preview.GetComponent<AspectRatioFitter>().aspectRatio = data.Icon.AspectRatio();
                audioPreview.clip = data.Clip;
            }
            else
            {
                preview.texture = null;
            }
        }

        private void PlayAudioPreview()
        {
            audioPreview.Play();

            // The stage lookup searches the whole scene, so a found stage is kept and the search
            // is repeated on each click only while none has been found.
            if (theatreStage == null)
            {
                theatreStage = FindObjectOfType<TheatreStage>();
            }

            if (theatreStage != null && data != null)
            {
                // A new Guid gives each spawned audio object a distinct name.
                var newAudio = new GameObject(Guid.NewGuid().ToString());
                newAudio.transform.SetParent(theatreStage.RecordablesAudio);
                newAudio.transform.localPosition = Vector3.zero;
                var audioSource = newAudio.GetComponent<AudioSource>(true);
                // With playOnAwake off, the spawned source stays silent until something plays it.
                audioSource.playOnAwake = false;
                audioSource.clip = data.Clip;
                var newAudioClip = newAudio.GetComponent<TheatreRecordableAudio>(true);
                // TheatreRecorder.AddAudio ignores the object unless the recorder already holds an
                // animation clip; otherwise it stamps it at the recorder's current time.
                newAudioClip.Data = data;
                theatreStage.Recorder.AddAudio(newAudioClip);

                // Each bundle field is null when there is no current bundle or no meta.
                PenguinAnalytics.Custom("theatre_select_sound", new System.Collections.Generic.Dictionary<string, object>
                {
                    { "title", AppController.Instance.CurrentBundle?.Meta?.Title },
                    { "update_key", AppController.Instance.CurrentBundle?.Meta?.UpdateKey },
                    { "abstract_key", AppController.Instance.CurrentBundle?.Meta?.AbstractKey },
                    { "product_key", AppController.Instance.CurrentBundle?.Meta?.Key },
                    { "version", AppController.Instance.CurrentBundle?.Meta?.Version?.ToString() },
                    { "name", data.Clip.name }
                });
            }
        }
    }
}
