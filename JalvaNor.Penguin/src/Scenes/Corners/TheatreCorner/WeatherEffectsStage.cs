/*
 * Creates one instance of each listed weather effect prefab as an inactive child. The local
 * position, rotation and scale of each are reset, so every instance sits at this object's origin.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class WeatherEffectsStage : MonoBehaviour
    {
        [SerializeField]
        List<WeatherEffect> weatherEffectPrefabs = new List<WeatherEffect>();

        void Awake()
        {
            foreach(var effect in weatherEffectPrefabs) {
                var e = Instantiate(effect);
                e.gameObject.SetActive(false);
                // SetParent keeps the world placement by default, so the local values are reset
                // after it.
                e.transform.SetParent(transform);
                e.transform.localPosition = Vector3.zero;
                e.transform.localScale = Vector3.one;
                e.transform.localRotation = Quaternion.identity;
            }
        }
    }

}
