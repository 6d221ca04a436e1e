/*
 * Records when a sound object is active as a 0/1 curve and exports it to an AnimationClip or to
 * JSON. ClearData creates the curve, Prerecord sets the starting state at time 0, and each Record
 * adds an on key plus an off key where the clip would end. Data must be set before Record, since
 * its clip length places the off key. GetAudio reports the sound's clip path, or an empty string
 * without Data.
 */
using UnityEngine;
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreRecordableAudio : MonoBehaviour,
        ITheatreRecordableAudio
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

        void ITheatreRecordableAudio.Prerecord(bool active)
        {
            // Keys the state at time 0; a later Record at time 0 adds no second key there.
            enabledCurve?.AddKey(0, active ? 1 : 0);
        }

        void ITheatreRecordableAudio.Record(float currentTime)
        {
            enabledCurve?.AddKey(currentTime, gameObject.activeSelf ? 1 : 0);
            // Playing at 2 seconds with a 1.5 second clip gives keys (2, 1) and (3.5, 0), so the
            // object switches off once the sound is over.
            enabledCurve?.AddKey(currentTime + data.Clip.length, 0);
        }

        void ITheatreRecordableAudio.SaveData(string path, AnimationClip clip)
        {
            if (enabledCurve != null)
            {
                // Binds the curve under path/name to the GameObject's m_IsActive property.
                clip.SetCurve(path + "/" + name, typeof(GameObject), "m_IsActive", enabledCurve);
            }
        }

        void ITheatreRecordableAudio.ClearData()
        {
            enabledCurve = recordEnabled ? new AnimationCurve() : null;
        }

        JSONObject ITheatreRecordableAudio.GetJson()
        {
            JSONObject json = new JSONObject();
            if (enabledCurve != null)
            {
                // Written as the flat time/value array under "enabled_curve", the field the
                // playable classes read.
                json.AddField(JSON_ENABLED_CURVE, SerializeCurve(enabledCurve));
            }
            return json;
        }

        string ITheatreRecordableAudio.GetName()
        {
            return this.name;
        }

        string ITheatreRecordableAudio.GetAudio()
        {
            if (data == null)
                return "";
            return data.ClipPath;
        }

        GameObject ITheatreRecordableAudio.GetGameObject()
        {
            return this.gameObject;
        }

        private TheatreSound data;

        public TheatreSound Data
        {
            get { return data; }
            set
            {
                data = value;
            }
        }
    }
}
