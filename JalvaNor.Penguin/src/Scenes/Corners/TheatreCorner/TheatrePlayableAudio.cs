/*
 * Rebuilds an on/off curve from saved JSON and writes it into an AnimationClip as this
 * GameObject's active flag. FromJson must run before SaveData: until then the curve is null and
 * SaveData writes nothing.
 */
using UnityEngine;
using JalvaNor.Penguin;
using JalvaNor.Penguin.Audio;
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatrePlayableAudio : MonoBehaviour, 
        ITheatrePlayableAudio
    {
        AnimationCurve enabledCurve;

        /// <summary>
        /// The JSON is a flat array of time/value pairs, e.g. [0, 1, 2.5, 0] gives keys (0, 1) and
        /// (2.5, 0), so it must hold an even count. A null argument leaves the curve null.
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
                // Infinite in and out tangents make the curve stepped, so the value holds until
                // the next key instead of blending.
                curve.AddKey(new Keyframe(key.f, val.f, float.PositiveInfinity, float.PositiveInfinity, 0, 0));
            }
        }

        void ITheatrePlayableAudio.SaveData(string path, AnimationClip clip)
        {
            if (enabledCurve != null)
            {
                // The binding path is the given path plus this object's name, targeting the
                // GameObject's m_IsActive property.
                clip.SetCurve(path + "/" + name, typeof(GameObject), "m_IsActive", enabledCurve);
            }
        }

        void ITheatrePlayableAudio.FromJson(JSONObject data)
        {
            PopulateCurve(out this.enabledCurve, data["enabled_curve"]);
        }
    }
}
