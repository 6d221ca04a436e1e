/*
 * Tags a weather effect with a GUID assigned in the editor. Play and Pause are passed on to each
 * IWeatherEffect component found on this object or its children.
 */
using UnityEngine;
using DG.Tweening;
using System;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{

    public class WeatherEffect : MonoBehaviour
    {
        [SerializeField, Disabled(DisabledAttribute.DisabledAttributeFlag.ReadOnly)]
        private string uuid = "";
       
        [SerializeField]
        private string weatherName = "";

        public string Uuid { get { return uuid;}}
        public string WeatherName {get { return weatherName;}}

        /// <summary>
        /// Unity calls Reset when the component is added or reset, so each new effect gets a fresh
        /// id. Instances cloned from a prefab keep the prefab's id, and that is how the UI matches
        /// them.
        /// </summary>
        private void Reset() {
            uuid = Guid.NewGuid().ToString();
        }

        public void Active(bool active) {
            gameObject.SetActive(active);
        }

        private void Awake() {
            name = uuid;
        }

        public void Play() {
            // Without includeInactive, components on inactive child objects are skipped.
            foreach(var iWeatherEffect in GetComponentsInChildren<IWeatherEffect>()) {
                iWeatherEffect.Play();
            }
        }

        public void Pause() {
            foreach(var iWeatherEffect in GetComponentsInChildren<IWeatherEffect>()) {
                iWeatherEffect.Pause();
            }
        }

    }

}
