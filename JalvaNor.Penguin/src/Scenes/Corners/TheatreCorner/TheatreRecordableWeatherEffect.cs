/*
 * Records when a weather effect is switched on or off as a 0/1 curve and exports it to an
 * AnimationClip or to JSON. ClearData must come first; until then every other call does nothing.
 * Prerecord sets the state at time 0, Record samples the object's own active flag at each time,
 * and Postrecord adds a closing key with a given state.
 */
using UnityEngine;
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreRecordableWeatherEffect : MonoBehaviour,
        ITheatreRecordableWeatherEffect
    {
        AnimationCurve enabledCurve;

        private bool recordEnabled = true;

        public const string JSON_ENABLED_CURVE = "enabled_curve";

        protected static JSONObject SerializeCurve(AnimationCurve curve)
        {
            JSONObject json = new JSONObject(JSONObject.Type.ARRAY);
            foreach (Keyframe frame in curve.keys)
            {
                json.Add(frame.time);
                json.Add(frame.value);
            }
            return json;
        }

        void ITheatreRecordableWeatherEffect.Prerecord(bool active)
        {
            // Keys the starting state at 0; a Record also at 0 adds no second key.
            enabledCurve?.AddKey(0, active ? 1 : 0);
        }

        void ITheatreRecordableWeatherEffect.Record(float currentTime)
        {
            // Unlike the audio recorder, no off key is added after the sample; the state holds
            // until a later key or Postrecord changes it.
            enabledCurve?.AddKey(currentTime, gameObject.activeSelf ? 1 : 0);
        }
        
        void ITheatreRecordableWeatherEffect.Postrecord(float time, bool active)
        {
            // Sets the final state, e.g. Postrecord(10, false) switches the effect off at 10
            // seconds; a time that already has a key is ignored.
            enabledCurve?.AddKey(time, active ? 1 : 0);
        }

        void ITheatreRecordableWeatherEffect.SaveData(string path, AnimationClip clip)
        {
            if (enabledCurve != null)
            {
                clip.SetCurve(path + "/" + name, typeof(GameObject), "m_IsActive", enabledCurve);
            }
        }

        void ITheatreRecordableWeatherEffect.ClearData()
        {
            // A new curve drops the previous take; null when recordEnabled is false.
            enabledCurve = recordEnabled ? new AnimationCurve() : null;
        }

        JSONObject ITheatreRecordableWeatherEffect.GetJson()
        {
            JSONObject json = new JSONObject();
            if (enabledCurve != null)
            {
                // The same time/value pair layout and key that TheatrePlayableWeatherEffect reads
                // back.
                json.AddField(JSON_ENABLED_CURVE, SerializeCurve(enabledCurve));
            }
            return json;
        }

        string ITheatreRecordableWeatherEffect.GetName()
        {
            return this.name;
        }

        GameObject ITheatreRecordableWeatherEffect.GetGameObject()
        {
            return this.gameObject;
        }
    }
}
