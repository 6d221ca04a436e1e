/*
 * Rain effect controlled through IWeatherEffect. Play starts the particle system on the same
 * GameObject and plays the rain clip on its AudioSource, and Pause pauses both. Each method
 * fetches and caches the components the first time they are needed. A missing component is
 * skipped, so the effect works with particles only, sound only, or neither.
 */
using JalvaNor.Penguin.Audio;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class RainWeatherEffect: MonoBehaviour, IWeatherEffect
    {
        private ParticleSystem particles;
        private AudioSource audioSource;

        /// <summary>
        /// Either method may be called first, so both fetch the components when they are not yet
        /// cached.
        /// </summary>
        void IWeatherEffect.Play()
        {
            if (particles == null)
            {
                particles = GetComponent<ParticleSystem>();    
            }
            
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();    
            }
            
            if (particles != null)
            {
                particles.Play ();
            }


            if (audioSource != null)
            {
                audioSource.clip = Sounds.Instance.WeatherRain;
                audioSource.enabled = true;
                audioSource.Play();
            }
        }

        /// <summary>
        /// Pausing keeps the particles in place and keeps the audio position, rather than clearing
        /// or rewinding them.
        /// </summary>
        void IWeatherEffect.Pause()
        {
            if (particles == null)
            {
                particles = GetComponent<ParticleSystem>();    
            }
            
            if (audioSource == null)
            {
                audioSource = GetComponent<AudioSource>();    
            }   
            
            if (particles != null)
            {
                particles.Pause();
            }
            
            if (audioSource != null)
            {
                audioSource.Pause();
            }
        }
    }
}
