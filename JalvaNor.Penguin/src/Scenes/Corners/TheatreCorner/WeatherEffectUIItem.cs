/*
 * Binds a Toggle to one weather effect. While this component is enabled, the toggle's value
 * switches the stage instance whose Uuid equals the linked prefab's, and each selection sends an
 * analytics event. Enabling applies the toggle's current state, and disabling forces the effect
 * off. The stage is found by type on first use and then cached.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    [RequireComponent(typeof(Toggle))]
    public class WeatherEffectUIItem : MonoBehaviour
    {
        [SerializeField]
        private WeatherEffect weatherEffectPrefab;

        TheatreStage theatreStage;

        public string EffectName { get { return weatherEffectPrefab.WeatherName;}}

        private void OnEnable() {
            onValueChanged.AddListener(new UnityAction<bool>(OnWeatherEffectEnabled));
            // Applying isOn right away brings the effect in line with a toggle that was already on
            // before this component was enabled.
            OnWeatherEffectEnabled(GetComponent<Toggle>().isOn);
        }

        private void OnDisable() {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the listener added in OnEnable.
            onValueChanged.RemoveListener(new UnityAction<bool>(OnWeatherEffectEnabled));
            OnWeatherEffectEnabled(false);
        }

        private void OnWeatherEffectEnabled(bool enabled)
        {
            // If no TheatreStage exists yet, the lookup is retried on the next call and nothing
            // changes now.
            if(theatreStage == null) {
                theatreStage = FindObjectOfType<TheatreStage>();
            }

            if(theatreStage != null) {
                // Inactive children are included because the instances stay inactive until they
                // are selected.
                foreach(var component in theatreStage.WeatherEffects.GetComponentsInChildren<WeatherEffect>(true)) {
                    if(component.Uuid.Equals(weatherEffectPrefab.Uuid)) {
                        // Activating first runs the effect's own OnEnable before Play is called.
                        component.Active(enabled);
                        component.GetComponent<WeatherEffect>().Play();
                        if(enabled) {
                            string analyticsEvent = "theatre_select_weather";
                            PenguinAnalytics.Custom(analyticsEvent, new Dictionary<string, object>(){{"type", component.WeatherName}});
                        }
                        // Only the first instance with a matching id is handled.
                        break;
                    }
                }
            }
        }

        public Toggle.ToggleEvent onValueChanged { 
            get {return GetComponent<Toggle>().onValueChanged;}
        }
    }
}
