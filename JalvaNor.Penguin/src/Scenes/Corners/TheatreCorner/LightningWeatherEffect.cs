/*
 * Runs a repeating lightning storm on a stage background. A coroutine started on enable flashes
 * the overlay, shows a random bolt sprite at a random x, and waits random spans between strikes
 * and between groups of strikes. Play and Pause can be reached only through IWeatherEffect,
 * because they are explicit interface members. They set or clear the shared paused flag and start
 * or pause the storm sound. The coroutine reads that flag only after each wait, so a pause takes
 * hold at the next checkpoint rather than in the middle of a wait.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Platypus.Util;
using System;
using System.Collections;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class LightningWeatherEffect: MonoBehaviour, IWeatherEffect
    {
        [Header("Background")]
        [SerializeField] private SpriteRenderer overlay;

        [Header("Background colors")]
        [SerializeField] private Color overlayColorDefault = Color.black;
        [SerializeField] private Color overlayColorLightningBurst = Color.white;

        [Header("Lightning")]
        [SerializeField] private SpriteCollection lightningSpriteCollection;
        [SerializeField] private SpriteRenderer lightning;
         
        [Header("Settings")]
        [SerializeField] private float firstLightningDelay = 2.0f;
        /// <summary>
        /// Each Vector2 setting is a min/max pair, with x as the lower and y as the upper bound of
        /// a random draw.
        /// </summary>
        [SerializeField] private Vector2 timeBetweenLightningBursts = Vector2.one;
        [SerializeField] private Vector2 timeBetweenLightningStrikes = Vector2.one;
        [SerializeField] private float lightningStrikeDuration = 1.0f;
        /// <summary>
        /// The number of strikes per group. Both ends are cut to int, and the upper end is made
        /// inclusive in the loop below.
        /// </summary>
        [SerializeField] private Vector2 lightningBurstAmount = Vector2.one;
        [SerializeField] private Vector2 lightningMinMaxX = Vector2.zero;
        
        private AudioSource audioSource;
        
        /// <summary>
        /// Pause sets this flag and Play clears it. PauseRoutine reads it to hold the pattern
        /// between steps.
        /// </summary>
        private bool paused;

        private void OnEnable()
        {
            // Deactivating the GameObject stops this coroutine. Each activation therefore restarts
            // the pattern from the dark overlay and the first delay.
            StartCoroutine(PatternCoroutine());
        }

        private void OnDisable()
        {
        }

        private IEnumerator PatternCoroutine()
        {
            // The scene starts dark with no bolt shown, so it stays calm during
            // firstLightningDelay.
            overlay.color = overlayColorDefault;

            lightning.enabled = false;

            yield return new WaitForSeconds (firstLightningDelay);

            while (true)
            {
                // The int overload of Random.Range excludes its upper bound, hence the +1: with
                // lightningBurstAmount (2, 4) the draw is 2, 3 or 4. The condition runs before
                // every pass, so a new bound is drawn each time i is compared.
                for (var i = 0; i < UnityEngine.Random.Range((int)lightningBurstAmount.x,
                                                       (int)lightningBurstAmount.y + 1); i++)
                {
                    yield return LightningBurst();
                    // This is a pause checkpoint: the pattern holds here for as long as paused
                    // stays true.
                    yield return PauseRoutine();
                    
                    // The float overload of Random.Range includes both ends, so the gap between
                    // strikes lies within timeBetweenLightningStrikes.
                    yield return new WaitForSeconds (UnityEngine.Random.Range(
                                                        timeBetweenLightningStrikes.x, 
                                                        timeBetweenLightningStrikes.y));
                    yield return PauseRoutine();
                }

                // A longer gap follows the whole group before the next group of strikes begins.
                yield return new WaitForSeconds (UnityEngine.Random.Range(
                                                    timeBetweenLightningBursts.x, 
                                                    timeBetweenLightningBursts.y));
                yield return PauseRoutine();
            }
        }

        /// <summary>
        /// Runs one strike: it lights the overlay, shows a random bolt, holds for
        /// lightningStrikeDuration, then restores the dark overlay and hides the bolt.
        /// </summary>
        private IEnumerator LightningBurst()
        {
            overlay.color = overlayColorLightningBurst;

            lightning.sprite = lightningSpriteCollection.Items.GetRandom();

            // Range(0, 2) yields 0 or 1, so the bolt is mirrored half of the time.
            lightning.flipX = UnityEngine.Random.Range(0, 2) == 0;

            // x is drawn from lightningMinMaxX, y is fixed at 5 and the current z is kept, so only
            // the horizontal placement varies.
            lightning.transform.localPosition = Vector3Extensions.Set(Vector3.zero, UnityEngine.Random.Range(lightningMinMaxX.x, lightningMinMaxX.y), 5f, lightning.transform.localPosition.z);

            lightning.enabled = true;

            yield return new WaitForSeconds (lightningStrikeDuration);
            // If the effect is paused during a strike, the flash stays lit until play resumes.
            yield return PauseRoutine();

            overlay.color = overlayColorDefault;

            lightning.enabled = false;
        }
        
        /// <summary>
        /// Yields one frame at a time while paused, and returns at once when not paused.
        /// </summary>
        private IEnumerator PauseRoutine()
        {
            while (paused)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Clearing paused lets the coroutine go on from its current checkpoint. The AudioSource is
        /// looked up once and cached; without one, the effect runs silently.
        /// </summary>
        void IWeatherEffect.Play()
        {
            paused = false;
            
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();    
            }

            if (audioSource != null)
            {
                audioSource.clip = Sounds.Instance.WeatherStorm;
                audioSource.enabled = true;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Sets paused and pauses the sound. The coroutine keeps running until it reaches its next
        /// PauseRoutine checkpoint.
        /// </summary>
        void IWeatherEffect.Pause()
        {
            paused = true;

            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();    
            }
            
            if (audioSource != null)
            {
                audioSource.Pause();
            }
        }
    }
}
