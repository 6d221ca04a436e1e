/*
 * Adds wind to each child of the stage's Recordables. Enabling collects a Wind component from each
 * child, and disabling destroys those components. Play and Pause switch the winds and the wind
 * sound on or off. The paused flag carries the last Play or Pause over to components collected on
 * a later enable.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class WindWeatherEffect : MonoBehaviour, IWeatherEffect
    {
        List<Wind> appliedEffect = new List<Wind>();
        TheatreStage theatreStage;
        AudioSource audioSource;
        bool paused = false;

        private void OnEnable() {

            if(theatreStage == null) {
                theatreStage = FindObjectOfType<TheatreStage>();
            }

            if(theatreStage != null) {
                // If no TheatreStage is found, no Wind is collected and Play and Pause affect only
                // the sound.
                for(int i = 0; i < theatreStage.Recordables.childCount; i++) 
                {
                    var wind = theatreStage.Recordables.GetChild(i).gameObject.GetComponent<Wind>(true);
                    // Disabling a Wind runs its OnDisable, which eases its sprite back to zero
                    // rotation.
                    wind.enabled = !paused;
                    appliedEffect.Add(wind);
                }
            }
        }

        private void OnDisable() {
	        for(int i = 0; i < appliedEffect.Count; i++)
	        {
	            // Destroys the collected Wind components, not their objects, and clears the list
	            // so the next enable starts empty.
	            Destroy(appliedEffect[i]);
	        }
	        appliedEffect.Clear();
        }

        void IWeatherEffect.Play() {
            paused = false;
            foreach(Wind wind in appliedEffect) {
                wind.enabled = true;
            }

            // The AudioSource is fetched lazily; without one, only the Wind components are
            // switched.
            if(audioSource == null) {
                audioSource = gameObject.GetComponent<AudioSource>();
            }

            if(audioSource != null) {
                audioSource.clip = Sounds.Instance.WeatherWind;
                audioSource.enabled = true;
                audioSource.Play();
            }
        }

        void IWeatherEffect.Pause() {
            paused = true;
            foreach(var wind in appliedEffect) {
                // Each Wind returns its sprite to rest here through its own OnDisable.
                wind.enabled = false;
            }

            if(audioSource == null) {
                audioSource = gameObject.GetComponent<AudioSource>();
            }

            if(audioSource != null) {
                audioSource.Pause();
            }
        }
    }

}
