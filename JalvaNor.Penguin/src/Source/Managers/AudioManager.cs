using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Managers
{
    /// <summary>
    /// Owns one persistent GameObject carrying a dedicated looping background AudioSource plus a
    /// growable pool of effect AudioSources. Pooled sources are reused only when idle, public, not
    /// delayed and without a pending stop callback.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        // Singleton instance of the AudioManager.
        private static AudioManager instance;

        // Static bool to signal whether we're shutting down.
        // Used to guard against accessing AudioManager.Instance while shutting down.
        private static bool sShuttingDown;

        // List of all audio objects.
        private readonly List<AudioObject> audioObjects = new List<AudioManager.AudioObject>();

        // The background player (that is typically meant to loop indefinitely)
        private AudioSource backgroundPlayer;

        private bool mute;

        // The running fade-stop of the background player, if any.
        private Coroutine fadeStopRoutine;

        // Singleton-like
        public static AudioManager Instance
        {
            get
            {
                // Once any AudioManager has been destroyed this stays true, so callers get null
                // and must handle it instead of spawning a fresh manager during teardown.
                if (sShuttingDown)
                {
                    PLog.Warning("Getting Audiomanager instance while shutting down! - Ignore this while stopping play mode in editor");
                    return null;
                }

                // Created lazily on first access. The background source is non-spatial and looping
                // from the start, so PlayBackgroundAudio and the crossfade can rely on it
                // existing.
                if (instance == null)
                {
                    GameObject go = new GameObject("AudioManager");
                    instance = go.AddComponent<AudioManager>();
                    instance.backgroundPlayer = go.AddComponent(typeof(AudioSource)) as AudioSource;
                    if (instance.backgroundPlayer != null)
                    {
                        instance.backgroundPlayer.spatialBlend = 0;
                        instance.backgroundPlayer.loop = true;
                    }

                    // Keeps the manager and every pooled source alive across scene loads.
                    // Otherwise the static instance would point at a destroyed object.
                    DontDestroyOnLoad(go);
                }

                return instance;
            }
        }

        // Accessor for the current background player (in case we wish to e.g. crossfade an audio track)
        public AudioSource BackgroundPlayer
        {
            get { return backgroundPlayer; }
        }

        public string CurrentBackgroundClip
        {
            get
            {
                // Returns an empty string rather than null when nothing is playing or the player
                // is only paused, so callers can compare names without a null check.
                if (BackgroundPlayer.clip != null && BackgroundPlayer.isPlaying)
                {
                    return BackgroundPlayer.clip.name;
                }

                return "";
            }
        }

        public bool Mute
        {
            get { return mute; }
            // Applies to the background player and every pooled source now. Later sources pick up
            // the flag through SetNewClip, which copies it on each reuse.
            set
            {
                mute = value;

                backgroundPlayer.mute = mute;
                foreach (AudioObject obj in audioObjects)
                {
                    obj.Source.mute = mute;
                }
            }
        }

        private AudioManager()
        {
        }

        // Play AudioClip.
        public AudioSource PlayAudio(AudioClip clip, float delay = 0)
        {
            return PlayAudio(clip, (System.Action<AudioSource>) null, delay);
        }

        // Play AudioClip.
        public AudioSource PlayAudio(AudioClip clip, System.Action<AudioSource> onStoppedPlaying, float delay = 0)
        {
            return InternPlayAudio(clip, false, onStoppedPlaying, delay);
        }

        // Stops all AudioSources in the pool that are playing the specified clip.
        public void StopAudio(AudioClip clip)
        {
            for (int i = 0; i < audioObjects.Count; i++)
            {
                AudioObject audioObject = audioObjects[i];
                // Matches by reference, so a clip loaded separately but with the same name is not
                // stopped. Passing null stops every pooled source with no clip assigned.
                if (audioObject.Source.clip == (clip))
                {
                    StopAudio(audioObject.Source);
                }
            }
        }

        // Stops the specific audioSource.
        public void StopAudio(AudioSource source)
        {
            if (source == null)
            {
                return;
            }

            // Stopping first and then clearing the callbacks means a pending UpdateAudioObject
            // loop ends without invoking them. Any stop done through this method is silent to the
            // caller.
            source.Stop();

            // Don't call any possible callbacks.
            List<AudioObject> list = audioObjects.FindAll(audioObject => audioObject.Source == source);
            foreach (AudioObject audioObject in list)
            {
                audioObject.OnStoppedPlaying = null;
                if (audioObject.DelayRoutine != null)
                {
                    StopCoroutine(audioObject.DelayRoutine);
                    audioObject.DelayRoutine = null;
                }
                audioObject.IsDelayed = false;
            }
        }

        // Stops all AudioSources from playing audio.
        public void StopAudio()
        {
            foreach (AudioObject audioObject in audioObjects)
            {
                StopAudio(audioObject.Source);
            }
        }

        // Stops all non-private audio (i.e. not effects)
        public void StopAudioPublic()
        {
            foreach (AudioObject audioObject in audioObjects)
            {
                if (!audioObject.IsPrivate)
                {
                    StopAudio(audioObject.Source);
                }
            }
        }

        // Removes an audio source from the pool and destroys it.
        public void RemoveAudioSource(AudioSource source)
        {
            if (source == null)
            {
                return;
            }

            // Remove from list.
            audioObjects.RemoveAll(audioObject => audioObject.Source == source);

            // Destroy.
            Destroy(source);
        }

        // Plays the background audio.
        public AudioSource PlayBackgroundAudio(AudioClip clip)
        {
            if (clip == null)
            {
                return null;
            }

            // Any fade-stop coroutine already running is cancelled, so it cannot stop or change
            // the volume of this new clip.
            if (fadeStopRoutine != null)
            {
                StopCoroutine(fadeStopRoutine);
                fadeStopRoutine = null;
            }
            StopBackgroundAudio();

            // SetNewClip resets volume to 1 and loop to false, so loop must be set again
            // afterwards to keep background music repeating.
            SetNewClip(backgroundPlayer, clip);
            backgroundPlayer.loop = true;
            backgroundPlayer.Play();

            return backgroundPlayer;
        }

        // Stops the background audio.
        public void StopBackgroundAudio(float duration = 0)
        {
            if (duration > 0)
            {
                // Stops after fading over the given number of seconds. The volume is then
                // restored, so the next Play starts at the original level.
                fadeStopRoutine = StartCoroutine(FadeStopBackgroundAudio(duration));
            }
            else
            {
                backgroundPlayer.Stop();
            }
        }

        // Pause the background audio.
        public void PauseBackgroundAudio()
        {
            backgroundPlayer.Pause();
        }

        // Resume the background audio.
        public void ResumeBackgroundAudio()
        {
            // A paused source reports isPlaying as false, so this resumes from the paused
            // position. A stopped source restarts from the beginning.
            if (!backgroundPlayer.isPlaying)
            {
                backgroundPlayer.Play();
            }
        }

        // Cross-fade an audio clip from one resource to another.
        // If the duration is 0, the fade happens immediately (so no crossfade but a cut to the new track)
        public void CrossFadeBackgroundAudioFromResource(string audioPath, float duration)
        {
            CrossFadeBackgroundAudio(GetAudioClipFromResource(audioPath), duration);
        }

        // Cross-fade an audio clip from one resource to another.
        // If the duration is 0, the fade happens immediately (so no crossfade but a cut to the new track)
        public void CrossFadeBackgroundAudio(AudioClip clip, float duration)
        {
            if (clip != null)
            {
                // The new source is added to the manager's own GameObject and kept out of the
                // pool, so effect playback never picks it up.
                AudioSource newBackGroundPlayer = instance.gameObject.AddComponent(typeof(AudioSource)) as AudioSource;
                SetNewClip(newBackGroundPlayer, clip);
                if (newBackGroundPlayer != null)
                {
                    newBackGroundPlayer.loop = true;
                    newBackGroundPlayer.Play();
                    StartCoroutine(CrossFadeBackGround(newBackGroundPlayer, duration));
                }
            }
        }

        #region Coroutine methods

        // Cross-fade two background audio sources over 'duration' seconds
        private IEnumerator CrossFadeBackGround(AudioSource newBackGroundPlayer, float duration)
        {
            // The old player's volume becomes the target for the new one. For example, with old
            // volume 0.6 over 2 s, at 0.5 s the new player is at 0.15 and the old one at 0.45.
            float currentVolume = backgroundPlayer.volume;

            // With a duration of 0 or less the loop never runs, so the swap below happens at once
            // as a hard cut.
            for (float currentTime = 0; currentTime < duration; currentTime += Time.deltaTime)
            {
                newBackGroundPlayer.volume = Mathf.Lerp(0, currentVolume, currentTime / duration);
                backgroundPlayer.volume = Mathf.Lerp(currentVolume, 0, currentTime / duration);
                yield return null;
            }

            newBackGroundPlayer.volume = currentVolume;
            // Only the component is destroyed; the GameObject and the pool stay. From here on,
            // BackgroundPlayer returns the new source, so references taken earlier go stale.
            Destroy(backgroundPlayer);
            backgroundPlayer = newBackGroundPlayer;
        }

        private IEnumerator FadeStopBackgroundAudio(float duration)
        {
            float currentVolume = backgroundPlayer.volume;

            for (float currentTime = 0; currentTime < duration; currentTime += Time.deltaTime)
            {
                backgroundPlayer.volume = Mathf.Lerp(currentVolume, 0, currentTime / duration);
                yield return null;
            }

            // Forces silence in case the last frame stopped the lerp just short of 0. Then the
            // original volume is restored only after the stop, so nothing is heard.
            backgroundPlayer.volume = 0;
            StopBackgroundAudio(0);
            backgroundPlayer.volume = currentVolume;
        }

        #endregion Coroutine methods

        // Play an exclusive AudioClip, which will not be stopped when other clips are stopped.
        public AudioSource PlayPrivateAudio(AudioClip clip, float delay = 0)
        {
            return InternPlayAudio(clip, true, null, delay);
        }

        // Release an audiosource so it can be reused (i.e. mark it private = false, delay = false) and stop it from playing
        public void ReleaseAudioSource(AudioSource source)
        {
            if (source == null)
            {
                return;
            }

            List<AudioObject> list = audioObjects.FindAll(audioObject => audioObject.Source == source);
            foreach (AudioObject audioObject in list)
            {
                // Release clears the private and delayed flags, stops the source and drops its
                // callback, so the next InternPlayAudio can take it from the pool.
                audioObject.Release();
            }
        }

        // Plays a random AudioClip from the specified folder
        public AudioSource PlayRandomAudioFromFolder(string folder)
        {
            AudioClip[] clips = GetAudioClipsFromResourceFolder(folder);
            if (clips == null || clips.Length == 0)
            {
                return null;
            }

            // Random.Range with int arguments excludes the upper bound, so every index from 0 to
            // Length - 1 can be picked.
            AudioClip clip = clips[Random.Range(0, clips.Length)];
            return InternPlayAudio(clip, false, null);
        }

        // Plays a random AudioClip with a private AudioSource from the specified folder (specified as relative
        // from the Resources folder, for instance "sounds/effects"
        public AudioSource PlayPrivateRandomAudioFromFolder(string folder)
        {
            AudioClip[] clips = GetAudioClipsFromResourceFolder(folder);
            if (clips == null || clips.Length == 0)
            {
                return null;
            }

            AudioClip clip = clips[Random.Range(0, clips.Length)];
            return InternPlayAudio(clip, true, null);
        }

        // Plays an AudioClip as loaded from the specified resource path, played with the default audio source
        public AudioSource PlayAudioFromResource(string audioPath)
        {
            return PlayAudioFromResource(audioPath, null);
        }

        // Plays an AudioClip as loaded from the specified resource path, played with the default audio source
        public AudioSource PlayAudioFromResource(string audioPath, System.Action<AudioSource> onStoppedPlaying)
        {
            AudioClip clip = GetAudioClipFromResource(audioPath);

            return clip == null ? null : PlayAudio(clip, onStoppedPlaying);
        }

        // Plays an AudioClip as loaded from the specified resource path, with a private, unique audio source
        public AudioSource PlayPrivateAudioFromResource(string audioPath)
        {
            AudioClip clip = GetAudioClipFromResource(audioPath);

            return clip == null ? null : PlayPrivateAudio(clip);
        }

        // Plays an AudioClip as loaded from the specified resource path, with a private, unique audio source, and fade it in
        // over the specified duration.
        public AudioSource FadeInAudioFromResource(string audioPath, float fadeDuration)
        {
            AudioClip clip = GetAudioClipFromResource(audioPath);

            if (clip == null)
            {
                return null;
            }

            // The source is marked private so the pool cannot hand it out while it fades. It stays
            // private until ReleaseAudioSource is called.
            AudioSource source = InternPlayAudio(clip, true, null);
            // FadeInRoutine reads the source volume one frame later as its end volume, so this
            // fixes the fade target at full volume.
            source.volume = 1f;
            StartCoroutine(FadeInRoutine(source, fadeDuration));
            return source;
        }

        /********* Background sound convenience methods ***********/

        // Plays an AudioClip as loaded from the specified resource path, played with the background audio source
        public AudioSource PlayBackgroundAudioFromResource(string audioPath)
        {
            AudioClip clip = GetAudioClipFromResource(audioPath);
            return PlayBackgroundAudio(clip);
        }
        
        // Allows to fade in
        public AudioSource FadeInAudio(AudioSource source, float duration)
        {
            if (source == null)
            {
                return null;
            }

            // Pausing keeps the clip silent until FadeInRoutine starts it at volume 0 on the next
            // frame.
            source.Pause();
            // While paused, a pooled source is kept waiting like a delayed one, so its stop
            // callback does not fire and it is not reused.
            AudioObject pausedObj = audioObjects.Find(audioObject => audioObject.Source == source);
            if (pausedObj != null)
            {
                pausedObj.IsDelayed = true;
            }
            StartCoroutine(FadeInRoutine(source, duration));
            return source;
        }

        // Coroutine that fades in the audio source
        private IEnumerator FadeInRoutine(AudioSource source, float duration)
        {
            // Waits one frame so the caller can still change the volume, which then becomes the
            // end volume of the fade.
            yield return null;
            float endVolume = source.volume;
            source.Play();
            AudioObject playingObj = audioObjects.Find(audioObject => audioObject.Source == source);
            if (playingObj != null)
            {
                playingObj.IsDelayed = false;
            }
            float progress = 0;
            // Runs while progress is at most 1, so the last frame may land just below the end
            // volume; the assignment after the loop settles it. A duration of 0 makes progress
            // infinite after one frame.
            while (progress <= 1f)
            {
                // The source may be destroyed during the fade, for example by RemoveAudioSource.
                // Unity's destroyed-object null check skips the writes then.
                if (source != null)
                {
                    source.volume = Mathf.Lerp(0, endVolume, progress);
                }

                yield return null;
                progress += Time.deltaTime / duration;
            }

            if (source != null)
            {
                source.volume = endVolume;
            }
        }
        
        // Fades out an audio source over a given duration, then removes it from the pool and destroys it.
        // Returns the source at the call.
        public AudioSource FadeOutAudio(AudioSource source, float duration)
        {
            if (source == null)
            {
                return null;
            }

            StartCoroutine(FadeOutRoutine(source, duration));
            return source;
        }
        
        // Coroutine that fades out the audio source
        private IEnumerator FadeOutRoutine(AudioSource source, float duration)
        {
            float originalVolume = source.volume;
            float progress = 0;
            while (progress <= 1f)
            {
                source.volume = Mathf.Lerp(originalVolume, 0, progress);

                yield return null;
                progress += Time.deltaTime / duration;
            }

            // The fade-out removes the source from the pool and destroys it, so the returned
            // reference must not be reused after the fade.
            audioObjects.RemoveAll(audioObject => audioObject.Source == source);

            Destroy(source);
        }
        
        // Fades the audio from its current volume to the target volume, over the given duration.
        public void FadeAudioVolume(AudioSource source, float targetVolume, float duration)
        {
            StartCoroutine(FadeRoutine(source, targetVolume, duration));
        }
        
        // Coroutine that fades the audio from its current volume to the target volume, over the given duration.
        private IEnumerator FadeRoutine(AudioSource source, float targetVolume, float duration)
        {
            float originalVolume = source.volume;
            float progress = 0;
            // Unlike the fade-in, no final assignment follows, so the source can end slightly
            // short of targetVolume. It also keeps playing at that volume.
            while (progress <= 1f)
            {
                source.volume = Mathf.Lerp(originalVolume, targetVolume, progress);

                yield return null;
                progress += Time.deltaTime / duration;
            }
        }

        // Internal method used by PlayAudio and PlayPrivateAudio.
        private AudioSource InternPlayAudio(AudioClip clip, bool privateSource, System.Action<AudioSource> onStoppedPlaying,
            float delay = 0)
        {
            // Get an AudioSource from the pool.
            AudioObject audioObj = audioObjects.Find(audioObject => audioObject.CanBeReused);
            if (audioObj == null)
            {
                // Uses the static instance, not this, so calling on a manager other than the
                // singleton still adds the source to the singleton's GameObject.
                audioObj = new AudioObject(instance.gameObject.AddComponent(typeof(AudioSource)) as AudioSource);
                audioObjects.Add(audioObj);
            }

            SetNewClip(audioObj.Source, clip);
            audioObj.IsPrivate = privateSource;
            // IsDelayed keeps the not-yet-playing source out of reuse and keeps UpdateAudioObject
            // waiting until playback has actually started.
            audioObj.IsDelayed = delay > 0;
            audioObj.OnStoppedPlaying = onStoppedPlaying;

            if (delay > 0)
            {
                audioObj.DelayRoutine = StartCoroutine(InternPlayDelayedAudio(audioObj, delay));
            }
            else
            {
                // Play AudioClip.
                audioObj.Source.Play();
            }

            if (onStoppedPlaying != null)
            {
                // Callbacks are watched only when given. Without one, nothing tracks when the clip
                // ends; the source becomes reusable as soon as it stops.
                StartCoroutine(UpdateAudioObject(audioObj));
            }

            return audioObj.Source;
        }

        // Coroutine that waits a while before playing an audio.
        private IEnumerator InternPlayDelayedAudio(AudioObject audioObj, float delay)
        {
            yield return new WaitForSeconds(delay);
            audioObj.Source.Play();
            audioObj.IsDelayed = false;
        }

        // Coroutine that waits until the AudioClip is done playing and then calls the OnStoppedPlaying event (if one exists).
        private IEnumerator UpdateAudioObject(AudioObject audioObj)
        {
            // Polls once per frame. A source stopped by StopAudio has its callback cleared first,
            // so the invoke below does nothing.
            while (audioObj.Source.isPlaying || audioObj.IsDelayed)
            {
                yield return null;
            }

            audioObj.OnStoppedPlaying?.Invoke(audioObj.Source);

            // Clearing the callback is what makes the source reusable again, through CanBeReused.
            audioObj.OnStoppedPlaying = null;
        }

        // Utility function used to load a single audio clip from resources.
        private AudioClip GetAudioClipFromResource(string audioPath)
        {
            if (string.IsNullOrEmpty(audioPath))
            {
                Debug.LogWarning("AudioManager::PlayAudioFromResource - parameter audioPath is null or empty.");
                return null;
            }

            AudioClip theClip = Resources.Load(audioPath) as AudioClip;
            if (theClip == null)
            {
                Debug.LogWarning("AudioManager::PlayAudioFromResource - audio resource '" + audioPath + "' not found.");
            }

            return theClip;
        }

        // Utility function used by PlayRandomAudio to load audio from resources.
        private AudioClip[] GetAudioClipsFromResourceFolder(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                Debug.LogWarning("AudioManager::PlayRandomAudioFromFolder - parameter folder is null or empty.");
                return null;
            }

            AudioClip[] theClips = Resources.LoadAll<AudioClip>(folder);
            // LoadAll returns an empty array rather than null when nothing matches, so this turns
            // "nothing found" into null for callers.
            if (theClips.Length == 0)
            {
                Debug.LogWarning("AudioManager::PlayRandomAudioFromFolder - no audio resources found in folder '" + folder + "'.");
                return null;
            }

            return theClips;
        }

        // Utility function used to reinitialize an audiosource with a clip.
        private void SetNewClip(AudioSource audioSource, AudioClip clip)
        {
            // Every reuse starts from a known state: full volume, current mute, no looping and 2D
            // sound. This overrides changes callers made during earlier playback.
            audioSource.volume = 1f;
            audioSource.mute = mute;
            audioSource.loop = false;
            audioSource.spatialBlend = 0;
            audioSource.clip = clip;
        }

        #region Private subclass for handling audio objects.

        // Private class to encapsulate an audio source and various settings.
        private class AudioObject
        {
            // The audio source;
            private readonly AudioSource source;

            public bool IsPrivate;
            public bool IsDelayed;
            public Coroutine DelayRoutine;
            public System.Action<AudioSource> OnStoppedPlaying;

            public AudioSource Source
            {
                get { return source; }
            }

            public bool CanBeReused
            {
                // All four conditions must hold. A pooled source that is paused counts as not
                // playing and can be taken over by another clip.
                get { return OnStoppedPlaying == null && !source.isPlaying && !IsPrivate && !IsDelayed; }
            }

            // Constructor.
            public AudioObject(AudioSource src)
            {
                source = src;
                if (source == null)
                {
                    throw new System.Exception("source for AudioObject can't be null");
                }
            }

            public void Release()
            {
                IsPrivate = false;
                IsDelayed = false;
                // Goes through Instance, which returns null once shutdown has begun. Releasing
                // during teardown would then throw.
                Instance.StopAudio(source);
            }
        }

        #endregion Private subclass for handling audio objects.

        private void OnDestroy()
        {
            // Set by any AudioManager being destroyed, and never reset, so Instance stays null for
            // the rest of the run.
            sShuttingDown = true;
        }
    }
}
