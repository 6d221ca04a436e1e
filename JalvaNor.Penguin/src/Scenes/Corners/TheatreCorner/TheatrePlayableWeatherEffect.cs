/*
 * Loads a weather effect's on/off timeline from JSON and writes it into an AnimationClip, where it
 * switches the effect's GameObject on and off. FromJson fills the curve from the "enabled_curve"
 * field, SaveData binds it under path/name to m_IsActive, and GetGameObject hands out the object
 * being toggled. SaveData does nothing until FromJson has produced a curve.
 */
using UnityEngine;
using JalvaNor.Penguin;
using JalvaNor.Penguin.Audio;
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatrePlayableWeatherEffect : MonoBehaviour, 
        ITheatrePlayableWeatherEffect
    {
        AnimationCurve enabledCurve;

        /// <summary>
        /// Pairs are read as time then value, two entries at a time; keys get infinite tangents,
        /// which hold each value as a step.
        /// </summary>
        protected static void PopulateCurve(out AnimationCurve curve, JSONObject json)
        {
            if (json == null)
            {
                curve = null;
                return;
            }
            curve = new AnimationCurve();
            for (int i = 0; i < json.list.Count; i += 2)
            {
                JSONObject key = json.list[i];
                JSONObject val = json.list[i + 1];
                curve.AddKey(new Keyframe(key.f, val.f, float.PositiveInfinity, float.PositiveInfinity, 0, 0));
            }
        }

        void ITheatrePlayableWeatherEffect.SaveData(string path, AnimationClip clip)
        {
            if (enabledCurve != null)
            {
                clip.SetCurve(path + "/" + name, typeof(GameObject), "m_IsActive", enabledCurve);
            }
        }

        void ITheatrePlayableWeatherEffect.FromJson(JSONObject data)
        {
            PopulateCurve(out this.enabledCurve, data["enabled_curve"]);
        }

        GameObject ITheatrePlayableWeatherEffect.GetGameObject()
        {
            return this.gameObject;
        }
    }
}
