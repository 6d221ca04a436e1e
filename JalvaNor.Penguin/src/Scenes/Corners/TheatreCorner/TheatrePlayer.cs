/*
 * Plays back a saved theatre recording. Load reads a save's JSON, loads the background, prop
 * sprites and audio clips from an asset bundle, and attaches animation data to the new objects and
 * to matching weather effects. UpdatePlayables then gathers every playable under the stage and
 * bakes their data into one legacy AnimationClip. The Prepare, Play, Pause, Stop and Skip methods
 * drive that clip through the Animation component and keep the recorded audio track and the
 * weather effects in step with it. Update reports progress each frame through OnTimeUpdate.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [RequireComponent(typeof(Animation))]
    public class TheatrePlayer: MonoBehaviour
    {
        [SerializeField] private TheatreStage theatreStage;
        [SerializeField] private Animation anim;
        [SerializeField] private AudioSource audioSource;

        /// <summary>
        /// These sets are refilled from the stage hierarchy on each UpdatePlayables call, and a
        /// component found twice is kept only once.
        /// </summary>
        private HashSet<ITheatrePlayable> playables = new HashSet<ITheatrePlayable>();
        private HashSet<ITheatrePlayableAudio> playableAudioClips = new HashSet<ITheatrePlayableAudio>();
        private HashSet<ITheatrePlayableWeatherEffect> playableWeatherEffects = new HashSet<ITheatrePlayableWeatherEffect>();

        /// <summary>
        /// Built by UpdatePlayables. PrepareRecord or PlayRecord adds it to anim under
        /// ANIMATION_CLIP_NAME when no clip is stored there yet.
        /// </summary>
        private AnimationClip clip;
        
        /// <summary>
        /// Receives the current time and the clip length in seconds every frame, once the clip is
        /// on the Animation.
        /// </summary>
        public Action<float, float> OnTimeUpdate;
        /// <summary>
        /// Raised through the animation event placed at the end of the clip.
        /// </summary>
        public Action OnLoopPointReached;

        /// <summary>
        /// The key under which the clip is stored in the Animation component. Every clip lookup in
        /// this class uses it.
        /// </summary>
        private const string ANIMATION_CLIP_NAME = "animation_clip";

        /// <summary>
        /// This is a coroutine: it must be run with StartCoroutine, and it waits on each asset
        /// bundle request in turn. An empty JsonData ends it at once, before any clip is built. The
        /// JSON is read through the keys background, props, audio and weather_effects.
        /// </summary>
        public IEnumerator Load(AssetBundle assetBundle, TheatreSaveFile theatreSaveFile)
        {
            if (string.IsNullOrEmpty(theatreSaveFile.JsonData)) yield break;

            var save = new JSONObject(theatreSaveFile.JsonData);
            
            var backgroundRequest = assetBundle.LoadAssetAsync<Texture2D>(save["background"].str);
            yield return backgroundRequest;

            // Only the background texture is set. The cast yields null if the loaded asset is not
            // a Texture2D.
            theatreStage.BackgroundRenderer.Data = new TheatreBackground
            {
                Background = backgroundRequest.asset as Texture2D
            };
            

            foreach (var l in save["props"].list)
            {
                JSONObject objectData = l;
            
                // Each prop gets a parent object under Playables and a child named child that
                // carries the sprite renderer.
                var theatreObject = new GameObject(objectData["name"].str);
                theatreObject.transform.SetParent(theatreStage.Playables);
                theatreObject.transform.localScale = Vector3.one;

                var child = new GameObject("child");
                child.transform.SetParent(theatreObject.transform);
                child.transform.ResetTransform();

                var theatreObjectRequest = assetBundle.LoadAssetAsync<Texture2D>(objectData["sprite"].str);
                yield return theatreObjectRequest;
                
                var spriteTexture = theatreObjectRequest.asset as Texture2D;
    
                var renderer = child.GetComponent<SpriteRenderer>(true);
                // The pivot sits at the centre (0.5, 0.5) and there are 153.6 pixels per unit, so
                // a texture 307.2 pixels wide spans two world units.
                renderer.sprite = Sprite.Create(spriteTexture, 
                    new Rect(0f, 0f, spriteTexture.width, spriteTexture.height), Vector2.one/2, 153.6f);
                renderer.flipX = objectData["flip_x"].b;
                renderer.flipY = objectData["flip_y"].b;

                // The prop's animation JSON is handed to its playable, which later writes it into
                // the baked clip.
                theatreObject.GetComponent<TheatrePlayable>(true).GetComponent<ITheatrePlayable>().FromJson(objectData["animation"]);
            }

            foreach (var l in save["audio"].list)
            {
                JSONObject objectData = l;
            
                var audioObject = new GameObject(objectData["name"].str);
                // Created inactive, so the clip does not sound until something activates the
                // object. UpdatePlayables searches this branch with inactive objects included.
                audioObject.SetActive(false);
                audioObject.transform.SetParent(theatreStage.PlayablesAudio);
                audioObject.transform.localPosition = Vector3.zero;

                var theatreObjectRequest = assetBundle.LoadAssetAsync<AudioClip>(objectData["clip"].str);
                yield return theatreObjectRequest;
                
                var audioClip = theatreObjectRequest.asset as AudioClip;
                
                var audiSource = audioObject.GetComponent<AudioSource>(true);
                audiSource.clip = audioClip;

                audioObject.GetComponent<TheatrePlayableAudio>(true).GetComponent<ITheatrePlayableAudio>().FromJson(objectData["animation"]);
            }

            foreach (JSONObject l in save["weather_effects"].list)
            {
                // No weather effects are created here. The name must match an existing child of
                // WeatherEffects, and names with no match are skipped.
                var weatherEffect = theatreStage.WeatherEffects.Find(l["name"].str);
                if (weatherEffect != null)
                {
                    weatherEffect.GetComponent<TheatrePlayableWeatherEffect>(true).GetComponent<ITheatrePlayableWeatherEffect>().FromJson(l["animation"]);
                }
            }


            // The recorded audio track lies beside the save, not in the bundle. Temp picks the
            // directory that the relative AudioPath is joined to, which matches where SaveFile
            // wrote it.
            if (!string.IsNullOrEmpty(theatreSaveFile.AudioPath))
            {
                if (theatreSaveFile.Temp)
                {
                    audioSource.clip = WavUtility.ToAudioClip(System.IO.Path.Combine(TheatreSaveFiles.TheatreTempDirectory, theatreSaveFile.AudioPath));
                }
                else
                {
                    audioSource.clip = WavUtility.ToAudioClip(System.IO.Path.Combine(TheatreSaveFiles.TheatreDirectory, theatreSaveFile.AudioPath));
                }
            }

            // Rebuilds the playable sets and the clip so that they include the objects just
            // created.
            UpdatePlayables();
        }

        private void Update()
        {
            // Null until PrepareRecord or PlayRecord has added the clip, so no progress is
            // reported before then.
            var status = anim[ANIMATION_CLIP_NAME];
            if (status != null)
            {
                OnTimeUpdate?.Invoke(status.time, status.length);
            }
        }

        public void UpdatePlayables()
        {
            if (theatreStage != null)
            {
                // Props are searched without inactive children, unlike the audio and weather
                // branches below, so inactive props are left out of the clip.
                playables.Clear();

                var components = theatreStage.Playables.GetComponentsInChildren<ITheatrePlayable>();
                foreach (var playable in components)
                {
                    playables.Add(playable);
                }

                playableAudioClips.Clear();

                var audioComponents = theatreStage.PlayablesAudio.GetComponentsInChildren<ITheatrePlayableAudio>(true);
                foreach (var playable in audioComponents)
                {
                    playableAudioClips.Add(playable);
                }

                playableWeatherEffects.Clear();
                var weatherComponents = theatreStage.WeatherEffects.GetComponentsInChildren<ITheatrePlayableWeatherEffect>(true);
                foreach (var playable in weatherComponents)
                {
                    playableWeatherEffects.Add(playable);
                }
                
                clip = CreateClipFromData();

                // An animation event calls the named method on the scripts of the GameObject that
                // plays the clip, so LoopPointReached fires when playback reaches clip.length.
                var animationEvent = new AnimationEvent();
                animationEvent.time = clip.length;
                animationEvent.functionName = "LoopPointReached";
                
                clip.AddEvent(animationEvent);
            }
            else
            {
                PLog.Error ("[TheatrePlayer] Couldn't find the theatre stage");
            }
        }

        private AnimationClip CreateClipFromData()
        {
            // The legacy Animation component needs legacy clips. Each group of playables writes
            // its data into the clip under its own label: objects first, then audio, then weather
            // effects.
            var newClip = new AnimationClip { name = ANIMATION_CLIP_NAME, legacy = true};
            
            foreach (var playable in playables)
            {
                playable.SaveData("objects", newClip);
            }

            foreach (var playable in playableAudioClips)
            {
                playable.SaveData("audio", newClip);
            }

            foreach (var playable in playableWeatherEffects)
            {
                playable.SaveData("weather effects", newClip);
            }
            
            return newClip;
        }
        
        /// <summary>
        /// Leaves the clip loaded and frozen. An existing clip state gets speed 0; otherwise the
        /// clip is added. PauseRecord then freezes the clip, pauses the audio track and pauses
        /// every weather effect.
        /// </summary>
        public void PrepareRecord()
        {
            var status = anim[ANIMATION_CLIP_NAME];
            if (status != null)
            {
                status.speed = 0;
            }
            else
            {
                anim.AddClip(clip,ANIMATION_CLIP_NAME);       
            }
            PauseRecord();
        }

        public void PlayRecord()
        {
            var status = anim[ANIMATION_CLIP_NAME];
            if (status != null)
            {
                status.speed = 1;
            }
            else
            {
                anim.AddClip(clip,ANIMATION_CLIP_NAME);       
            }
            
            // Play continues the clip from its current time, and all weather effects are started
            // along with it.
            anim.Play(ANIMATION_CLIP_NAME);
            
            if (audioSource.clip != null)
            {
                audioSource.Play();
                // The audio time follows the animation but is capped at the audio length: with the
                // animation at 12 s and a 10 s track, the audio is set to 10 s.
                audioSource.time = Mathf.Min(anim[ANIMATION_CLIP_NAME].time, audioSource.clip.length);
            }


            foreach (var playable in playableWeatherEffects)
            {
                playable.GetGameObject().GetComponent<WeatherEffect>().Play();
            }
        }

        /// <summary>
        /// True only while the clip is loaded and running at a positive speed. PrepareRecord and
        /// PauseRecord set the speed to 0.
        /// </summary>
        public bool isPlaying => anim[ANIMATION_CLIP_NAME] != null && anim[ANIMATION_CLIP_NAME].speed > 0;
        
        /// <summary>
        /// Does nothing until the clip has been added, since pausing needs its animation state.
        /// </summary>
        public void PauseRecord()
        {
            var status = anim[ANIMATION_CLIP_NAME];
            if (status != null)
            {
                status.speed = 0;

                if (audioSource.clip != null)
                {
                    audioSource.Pause();
                }
                
                foreach (var playable in playableWeatherEffects)
                {
                    playable.GetGameObject().GetComponent<WeatherEffect>().Pause();
                }
            }
        }

        /// <summary>
        /// Stops instead of freezing. The animation is stopped, the audio stops, and every weather
        /// effect's GameObject is deactivated, which also halts coroutines such as the lightning
        /// pattern.
        /// </summary>
        public void StopRecord()
        {
            anim.Stop(ANIMATION_CLIP_NAME);
            
            if (audioSource.clip != null)
            {
                audioSource.Stop();
            }
            
            foreach (var playable in playableWeatherEffects)
            {
                playable.GetGameObject().SetActive(false);
            }
        }

        /// <summary>
        /// percentage is a fraction from 0 to 1 of each track's own length. For example, 0.5 puts
        /// the clip at its midpoint and a 30 s audio track at 15 s.
        /// </summary>
        public void RequestSkip(float percentage)
        {
            var status = anim[ANIMATION_CLIP_NAME];
            if (status != null)
            {
                status.normalizedTime = percentage;
                
                if (audioSource.clip != null)
                {
                    audioSource.time = audioSource.clip.length * percentage;
                }
            }
        }

        /// <summary>
        /// Called by name from the animation event added in UpdatePlayables, so this name must
        /// match its functionName.
        /// </summary>
        public void LoopPointReached()
        {
            OnLoopPointReached?.Invoke();
        }
    }
}
