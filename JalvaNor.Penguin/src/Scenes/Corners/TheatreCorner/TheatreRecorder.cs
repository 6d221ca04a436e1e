/*
 * Records a theatre scene and saves it. StartRecord runs a 3-2-1 clapper countdown; the recorder
 * then samples each registered recordable object and weather effect about 24 times per second from
 * Update while the microphone fills a 120-second buffer. StopRecord is called by a caller or by
 * CounterRoutine at the time limit. It turns the gathered data into a legacy AnimationClip, trims
 * the microphone audio, and saves JSON, a camera thumbnail and the audio as a TheatreSaveFile.
 * State moves Ready, Prepared, Recording, Finished and back to Ready through ResetState, and each
 * public step returns early outside its expected state.
 */
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [RequireComponent(typeof(Animation))]
    public class TheatreRecorder : MonoBehaviour
    {
        /// <summary>
        /// Ready is the enum's default value, so a new recorder starts Ready.
        /// </summary>
        public enum State { Ready, Prepared, Recording, Finished }

        [SerializeField]
        private TheatreStage theatreStage;
        [SerializeField]
        private Animation anim;
        /// <summary>
        /// Animation built from the current recordable data; AddAudio writes into it, and
        /// UpdateRecordables and StopRecord rebuild it.
        /// </summary>
        private AnimationClip clip;

        /// <summary>
        /// Sets keep each item once even if it is found or added twice; UpdateRecordables refills
        /// them from the stage's children.
        /// </summary>
        private HashSet<ITheatreRecordable> recordables = new HashSet<ITheatreRecordable>();
        private HashSet<ITheatreRecordableAudio> recordableAudioClips = new HashSet<ITheatreRecordableAudio>();
        private HashSet<ITheatreRecordableWeatherEffect> recordableWeatherEffects = new HashSet<ITheatreRecordableWeatherEffect>();

        private State recordingState;
        public State RecordingState => recordingState;

        /// <summary>
        /// About 0.0417 s, the sampling interval used by Record.
        /// </summary>
        private float frameDuration = 1f / 24f;

        private const int MaxDuration = 120; // MAX DURATION IN SECONDS
        private const int Frequency = 44100;

        /// <summary>
        /// Receives the previous and the new state; ChangeState fires it only on a real change.
        /// </summary>
        public Action<State, State> OnStateChanged;
        /// <summary>
        /// Receives the elapsed recording time and MaxDuration, once per frame from CounterRoutine.
        /// </summary>
        public Action<float, float> OnTimeUpdate;

        public Action OnStartRecording;
        public Action OnPrepareRecording;
        public Action OnStopRecording;

        public Action<TheatreSaveFile> OnRecordingSaved;

        /// <summary>
        /// timer counts down to the next sample; currentTime is the elapsed take time stamped onto
        /// each sample.
        /// </summary>
        private float timer;
        private float currentTime;

        /// <summary>
        /// recordClip is the raw microphone buffer; finalClip is the trimmed copy that gets saved,
        /// or null.
        /// </summary>
        private AudioClip recordClip;
        private AudioClip finalClip;

        [Header("Countdown")]
        [SerializeField] private SpriteRenderer countdownCircleImage;
        [SerializeField] private TextMeshPro countdownText;
        [SerializeField] private Transform slateBottom, slateTop;

        private Coroutine counterRoutine;

        /// <summary>
        /// The countdown circle stays hidden until StartCountdownCoroutine shows it.
        /// </summary>
        private void Awake()
        {
            countdownCircleImage.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (RecordingState == State.Recording)
            {
                Record();
            }
        }

        private void Record()
        {
            // At most one sample is taken per frame: timer drops by the frame time, a sample is
            // taken once it falls below zero, and it is then raised by frameDuration. At 60 fps
            // timer goes 0, -0.017 (sample, back to 0.025), 0.008, -0.008 (sample), so samples
            // land about every 2.5 frames, roughly 24 per second. Below 24 fps timer stays
            // negative and every frame samples.
            if ((timer -= Time.deltaTime) < 0)
            {
                // Audio items are not sampled here; they are stamped when added through AddAudio
                // and at the start of the take.
                foreach (ITheatreRecordable item in recordables)
                {
                    item.Record(currentTime);
                }

                foreach (ITheatreRecordableWeatherEffect item in recordableWeatherEffects)
                {
                    item.Record(currentTime);
                }

                timer += frameDuration;
            }

            // currentTime grows after sampling, so a sample carries the time accumulated before
            // this frame.
            currentTime += Time.deltaTime;
        }

        /// <summary>
        /// Adds an audio item during a scene. Its old data is cleared, it is written into the
        /// current clip under "audio", Prerecord(false) is applied, and it is stamped at
        /// currentTime, so a sound added two seconds into a take is recorded at 2. Nothing happens
        /// while clip is null, that is before UpdateRecordables or StopRecord has built one.
        /// </summary>
        public void AddAudio(ITheatreRecordableAudio recordableAudio)
        {
            if (clip != null)
            {
                recordableAudioClips.Add(recordableAudio);

                recordableAudio.ClearData();

                recordableAudio.SaveData("audio", clip);
                recordableAudio.Prerecord(false);
                recordableAudio.Record(currentTime);
            }
        }

        #region JSON recording / saving

        [ContextMenu("Reset recording")]
        public void ResetState()
        {
            // Only a finished take can be reset; other states are left untouched.
            if (RecordingState != State.Finished)
            {
                return;
            }

            ChangeState(State.Ready);
        }

        [ContextMenu("Start recording")]
        public void StartRecord()
        {
            // Ignored unless Ready, so a second call during the countdown or a take starts
            // nothing.
            if (RecordingState != State.Ready)
            {
                return;
            }

            OnPrepareRecording?.Invoke();
            StartCoroutine(StartCountdownCoroutine());
        }

        private IEnumerator StartCountdownCoroutine()
        {
            // Prepared is set at once, which blocks further StartRecord calls while the countdown
            // runs.
            ChangeState(State.Prepared);

            // The slate top is rotated shut for the clap and set back to this rotation at the end.
            Quaternion slateTopRotation = slateTop.localRotation;

            // Setup countdown UI
            countdownCircleImage.gameObject.SetActive(true);
            countdownCircleImage.transform.localScale = Vector3.one * .15f;

            slateBottom.gameObject.SetActive(false);
            countdownText.gameObject.SetActive(true);

            // 3
            AudioManager.Instance.PlayAudio(Sounds.Instance.CountDown, 0); // AUDIO Countdown UI
            countdownCircleImage.color = new Color32(120, 45, 136, 255);
            countdownText.text = "3";
            countdownCircleImage.transform.DOPunchScale(Vector3.one, 1f, 0, 1);

            // Each of the three beats holds a number, colour and punch for one second; with the
            // clapper steps the countdown lasts about 3.6 seconds.
            yield return new WaitForSeconds(1f);

            // 2
            AudioManager.Instance.PlayAudio(Sounds.Instance.CountDown, 0); // AUDIO Countdown UI
            countdownCircleImage.color = new Color32(242, 144, 0, 255);
            countdownText.text = "2";
            countdownCircleImage.transform.DOPunchScale(Vector3.one, 1f, 0, 1);

            yield return new WaitForSeconds(1f);

            // 1
            AudioManager.Instance.PlayAudio(Sounds.Instance.CountDown, 0); // AUDIO Countdown UI
            countdownCircleImage.color = new Color32(0, 162, 237, 255);
            countdownText.text = "1";
            countdownCircleImage.transform.DOPunchScale(Vector3.one, 1f, 0, 1);

            yield return new WaitForSeconds(1f);

            // Clapper
            AudioManager.Instance.PlayAudio(Sounds.Instance.CountDownClapper, 0); // AUDIO Countdown Clapper Effect
            countdownCircleImage.color = new Color32(138, 189, 30, 255);
            countdownText.gameObject.SetActive(false);
            slateBottom.gameObject.SetActive(true);
            countdownCircleImage.transform.DOPunchScale(Vector3.one, 1f, 0, 1);

            yield return new WaitForSeconds(0.2f);

            // The slate top closes over 0.2 s, and the 0.4 s wait that follows outlasts it before
            // the countdown UI is hidden.
            slateTop.DOLocalRotate(Vector3.zero, 0.2f);

            yield return new WaitForSeconds(0.4f);

            countdownCircleImage.gameObject.SetActive(false);
            slateTop.localRotation = slateTopRotation;

            // Start recording
            StartInternalRecord();
        }

        /// <summary>
        /// Returns unless still Prepared, in case the state changed while the countdown ran.
        /// </summary>
        private void StartInternalRecord()
        {
            if (RecordingState != State.Prepared)
            {
                return;
            }

            PLog.Debug($"[TheatreRecorder] Start recording");

            // Refreshes the item sets from the stage so items added or removed since the last take
            // are picked up.
            UpdateRecordables();
            currentTime = 0f;
            ChangeState(State.Recording);

            OnStartRecording?.Invoke();

            // Each item is cleared and sampled at time 0, and those samples become the "start"
            // clip. The data is then cleared again so the take itself begins empty, which leaves
            // the "start" clip holding the stage as it stood at the beginning; StopRecord plays
            // it.
            foreach (ITheatreRecordable item in recordables)
            {
                item.ClearData();
                item.Record(0f);
            }

            foreach (ITheatreRecordableAudio item in recordableAudioClips)
            {
                item.ClearData();
                item.Record(0f);
            }

            foreach (ITheatreRecordableWeatherEffect item in recordableWeatherEffects)
            {
                item.ClearData();
                item.Record(0f);
            }

            if (anim.GetClip("start") != null)
            {
                anim.RemoveClip("start");
            }

            anim.AddClip(CreateClipFromData(), "start");

            foreach (ITheatreRecordable item in recordables)
            {
                item.ClearData();
            }

            foreach (ITheatreRecordableAudio item in recordableAudioClips)
            {
                item.ClearData();
            }

            foreach (ITheatreRecordableWeatherEffect item in recordableWeatherEffects)
            {
                item.ClearData();
            }

            PLog.Info($"Recordables: {recordables.Count}; Recordable AudioClips: {recordableAudioClips.Count}; Recordable WeatherEffects: {recordableWeatherEffects.Count}");

            // Non-looping buffer of MaxDuration seconds, so it cannot wrap before
            // the counter stops the show.
            recordClip = Microphone.Start(null, false, MaxDuration, Frequency);

            // CounterRoutine runs alongside Update, reporting time each frame and ending the take
            // at MaxDuration.
            counterRoutine = StartCoroutine(CounterRoutine());
            PenguinAnalytics.Custom("theatre_record_start", null);
        }

        [ContextMenu("Stop recording")]
        public void StopRecord()
        {
            // Only a running take can be stopped; a call during the countdown is ignored.
            if (RecordingState != State.Recording)
            {
                return;
            }

            PLog.Debug($"[TheatreRecorder] Stop recording");

            // Stopping the counter keeps it from calling StopRecord a second time; when the
            // counter itself calls in, it has already cleared counterRoutine.
            if (counterRoutine != null)
            {
                StopCoroutine(counterRoutine);
                counterRoutine = null;
            }

            // The clip is built from the samples gathered during the take; finalClip is reset so a
            // failed microphone read leaves null instead of an earlier take's audio.
            clip = CreateClipFromData();
            finalClip = null;

            try
            {
                // Position is the number of samples written into the non-looping buffer, which
                // holds at most 120 × 44100 = 5,292,000. A 10-second take gives about 441,000, and
                // the saved clip is cut to that length at 44100 Hz with one channel.
                int position = Microphone.GetPosition(null);
                Microphone.End(null);
                if (recordClip != null)
                {
                    var samples = new float[recordClip.samples];
                    var trimmedSamples = new float[position];
                    recordClip.GetData(samples, 0);

                    Array.Copy(samples, trimmedSamples, trimmedSamples.Length - 1);

                    finalClip = AudioClip.Create("clip", trimmedSamples.Length, 1, Frequency, false);
                    finalClip.SetData(trimmedSamples, 0);
                }
            }
            catch (Exception)
            {
                // A failure while reading the microphone is only logged; the take still finishes
                // with finalClip left null.
                PLog.Warning($"[TheatreRecorder] Something went wrong during the saving of the audio clip");
            }

            // Plays the time-zero clip built when the take began.
            if (anim.GetClip("start") != null)
            {
                anim.Play("start");
            }

            ChangeState(State.Finished);
            OnStopRecording?.Invoke();

            // Saving runs as a coroutine, so OnRecordingSaved may fire in a later frame than
            // OnStopRecording.
            SaveRecord(theatreSaveFile =>
            {
                OnRecordingSaved?.Invoke(theatreSaveFile);
            });

            // Analytics
            PenguinAnalytics.Custom("theatre_record_stop", new Dictionary<string, object>
            {
                { "time_in_seconds", clip.length }
            });
        }

        /// <summary>
        /// The do-while reports the time at least once, then once per frame until currentTime
        /// reaches 120 seconds.
        /// </summary>
        private IEnumerator CounterRoutine()
        {
            do
            {
                OnTimeUpdate?.Invoke(currentTime, MaxDuration);
                yield return null;
            }
            while (currentTime < MaxDuration);

            // Cleared before StopRecord so StopRecord doesn't try to stop this coroutine.
            counterRoutine = null;
            StopRecord();
        }

        #endregion

        #region Saving Theatre files

        /// <summary>
        /// Props are gathered only from active children, while audio items and weather effects
        /// include inactive ones. The clip is then rebuilt from whatever data those items hold.
        /// With no stage, nothing changes apart from an error log.
        /// </summary>
        public void UpdateRecordables()
        {
            if (theatreStage != null)
            {
                recordables.Clear();
                foreach (var item in theatreStage.Recordables.GetComponentsInChildren<ITheatreRecordable>())
                {
                    recordables.Add(item);
                }
                recordableAudioClips.Clear();
                foreach (var item in theatreStage.RecordablesAudio.GetComponentsInChildren<ITheatreRecordableAudio>(true))
                {
                    recordableAudioClips.Add(item);
                }
                recordableWeatherEffects.Clear();
                foreach (var item in theatreStage.WeatherEffects.GetComponentsInChildren<ITheatreRecordableWeatherEffect>(true))
                {
                    recordableWeatherEffects.Add(item);
                }

                clip = CreateClipFromData();
            }
            else
            {
                PLog.Error($"[TheatreRecorder] Couldn't find the theatre stage");
            }
        }

        /// <summary>
        /// Clears recorded data on every registered item without touching the sets or the stage
        /// objects.
        /// </summary>
        public void Clear()
        {
            foreach (var item in recordables)
            {
                item.ClearData();
            }
            foreach (var item in recordableAudioClips)
            {
                item.ClearData();
            }
            foreach (var item in recordableWeatherEffects)
            {
                item.ClearData();
            }
        }

        public void ClearStage(bool clearObjects)
        {
            // Recording isn't allowed
            if (RecordingState != State.Ready && RecordingState != State.Finished)
                return;

            // Prop objects are destroyed only when asked; audio objects found under
            // RecordablesAudio are always destroyed, and weather effects are only deactivated.
            if (clearObjects)
            {
                foreach (ITheatreRecordable child in theatreStage.Recordables.GetComponentsInChildren<ITheatreRecordable>())
                {
                    Destroy(child.GetGameObject());
                }
            }

            foreach (ITheatreRecordableAudio child in theatreStage.RecordablesAudio.GetComponentsInChildren<ITheatreRecordableAudio>())
            {
                Destroy(child.GetGameObject());
            }

            foreach (ITheatreRecordableWeatherEffect item in recordableWeatherEffects)
            {
                item.GetGameObject().SetActive(false);
            }

            // The sets are gathered again from the stage and the clip rebuilt after these changes.
            UpdateRecordables();
        }

        /// <summary>
        /// Builds a fresh clip by letting each item add its own data under a category name. legacy
        /// is set because the clip is played through the legacy Animation component.
        /// </summary>
        private AnimationClip CreateClipFromData()
        {
            var newClip = new AnimationClip
            {
                name = "animation_clip",
                legacy = true,
            };

            foreach (var item in recordables)
            {
                item.SaveData("objects", newClip);
            }
            foreach (var item in recordableAudioClips)
            {
                item.SaveData("audio", newClip);
            }
            foreach (var item in recordableWeatherEffects)
            {
                item.SaveData("weather effects", newClip);
            }

            return newClip;
        }

        private void ChangeState(State newState)
        {
            // Repeated moves to the same state are dropped, so listeners see each change once.
            if (recordingState == newState)
                return;

            var prevState = recordingState;
            recordingState = newState;

            OnStateChanged?.Invoke(prevState, newState);
        }

        public void SaveRecord(Action<TheatreSaveFile> onComplete = null)
        {
            StartCoroutine(SaveRecordCoroutine(onComplete));
        }

        private IEnumerator SaveRecordCoroutine(Action<TheatreSaveFile> onComplete)
        {

            // The save JSON holds the app version, the background path, and the arrays "props",
            // "audio" and "weather_effects", one object per registered item with its name and
            // recorded animation JSON; props also store sprite, flips and position as text.
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);

            json.AddField("version", (AppController.Instance.AppVersion).ToString());
            json.AddField("background", theatreStage.BackgroundRenderer.Data.BackgroundPath);

            JSONObject props = new JSONObject(JSONObject.Type.ARRAY);
            json.AddField("props", props);

            foreach (ITheatreRecordable recordable in recordables)
            {
                JSONObject item = new JSONObject(JSONObject.Type.OBJECT);
                item.AddField("name", recordable.GetName());
                item.AddField("sprite", recordable.GetSprite());
                item.AddField("flip_x", recordable.GetFlipX());
                item.AddField("flip_y", recordable.GetFlipY());
                item.AddField("position", recordable.GetPosition().ToString());
                item.AddField("animation", recordable.GetJson());

                props.Add(item);
            }

            JSONObject audio = new JSONObject(JSONObject.Type.ARRAY);
            json.AddField("audio", audio);

            foreach (ITheatreRecordableAudio recordable in recordableAudioClips)
            {
                JSONObject item = new JSONObject(JSONObject.Type.OBJECT);
                item.AddField("name", recordable.GetName());
                item.AddField("clip", recordable.GetAudio());
                item.AddField("animation", recordable.GetJson());

                audio.Add(item);
            }

            JSONObject weather_effects = new JSONObject(JSONObject.Type.ARRAY);
            json.AddField("weather_effects", weather_effects);

            foreach (ITheatreRecordableWeatherEffect recordable in recordableWeatherEffects)
            {
                JSONObject item = new JSONObject(JSONObject.Type.OBJECT);
                item.AddField("name", recordable.GetName());
                item.AddField("animation", recordable.GetJson());

                weather_effects.Add(item);
            }

            Texture2D thumbnail = null;

            if (theatreStage.TheatreCamera != null)
            {
                // The thumbnail is 225 pixels high and as wide as the main camera's aspect gives:
                // 16:9 yields (int)(225 × 1.778) = 400.
                var resHeight = 225;
                var resWidth = (int)(resHeight * Camera.main.aspect);

                var cam = theatreStage.TheatreCamera.GetComponent<Camera>();
                // Rendering and reading pixels happen only after the current frame has finished
                // rendering.
                yield return new WaitForEndOfFrame();

                var rendTex = new RenderTexture(resWidth, resHeight, 24);
                cam.targetTexture = rendTex;

                thumbnail = new Texture2D(resWidth, resHeight, TextureFormat.RGB24, false);
                // The camera renders once into the texture, which is made active so ReadPixels
                // copies from it; the camera target and the active texture are then reset, and the
                // texture is destroyed.
                cam.Render();

                RenderTexture.active = rendTex;
                thumbnail.ReadPixels(new Rect(0, 0, resWidth, resHeight), 0, 0);

                cam.targetTexture = null;
                RenderTexture.active = null;

                Destroy(rendTex);
            }
            else
            {
                // Without the camera the thumbnail stays null and is passed on as null.
                PLog.Error($"[TheatreRecorder] Trying to create a thumbnail but camera of type '{nameof(TheatreCamera)}' wasn't found.");
            }

            // finalClip may still be null if capturing the microphone failed.
            var saveFile = TheatreSaveFiles.SaveFile(json.ToString(), thumbnail, finalClip);

            // onComplete receives whatever TheatreSaveFiles.SaveFile returned.
            onComplete?.Invoke(saveFile);
        }

        #endregion
    }
}
