/*
 * Records a transform's local position, z rotation and x/y scale into keyframed curves over time,
 * then exports them either as curves in an AnimationClip or as JSON. The expected order is
 * ClearData to start a take with fresh curves, Record once per sampled time, then SaveData or
 * GetJson. Until ClearData runs, every curve is null, so Record, SaveData and GetJson silently
 * skip them. Data links the object to its TheatreObject, whose path GetSprite reports alongside
 * the name, world position and sprite flips.
 */
using UnityEngine;
using JalvaNor.Platypus;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class TheatreRecordable : MonoBehaviour,
        ITheatreRecordable
    {
        /// <summary>
        /// A null curve means that channel is not being recorded; every method here checks for null
        /// before using one.
        /// </summary>
        AnimationCurve xPositionCurve;
        AnimationCurve yPositionCurve;
        AnimationCurve zPositionCurve;
        /// <summary>
        /// Only the z and w parts of the rotation quaternion are kept, which is enough for rotation
        /// about the z axis alone, where x and y stay zero.
        /// </summary>
        AnimationCurve rotationCurveZ;
        AnimationCurve rotationCurveW;
        AnimationCurve xScaleCurve;
        AnimationCurve yScaleCurve;

		/// <summary>
		/// ClearData reads these flags to decide which curves to create; rotation controls both
		/// quaternion curves and scale controls both scale curves.
		/// </summary>
		private bool recordX = true;
		private bool recordY = true;
		private bool recordZ = true;
		private bool recordRotation = true;
		private bool recordScale = true;

		/// <summary>
		/// GetJson stores each curve under one of these keys.
		/// </summary>
		public const string JSON_X_POSITION_CURVE = "x_position_curve";
        public const string JSON_Y_POSITION_CURVE = "y_position_curve";
        public const string JSON_Z_POSITION_CURVE = "z_position_curve";
        public const string JSON_Z_ROTATION_CURVE = "z_rotation_curve";
        public const string JSON_W_ROTATION_CURVE = "w_rotation_curve";
        public const string JSON_X_SCALE_CURVE = "x_scale_curve";
        public const string JSON_Y_SCALE_CURVE = "y_scale_curve";

        /// <summary>
        /// Flattens keys into [time0, value0, time1, value1, ...]; tangents are dropped. Keys (0,
        /// 1) and (0.5, 2) become [0, 1, 0.5, 2], the pair layout the playable classes read back.
        /// </summary>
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

        /// <summary>
        /// AddKey does not add a second key at a time that already has one, so sampling twice at
        /// the same currentTime keeps the first value.
        /// </summary>
        void ITheatreRecordable.Record(float currentTime)
        {
            // Position is captured in the parent's space, matching the localPosition it is saved as.
            xPositionCurve?.AddKey(currentTime, transform.localPosition.x);
            yPositionCurve?.AddKey(currentTime, transform.localPosition.y);
            zPositionCurve?.AddKey(currentTime, transform.localPosition.z);
            // Rotation keys get zero tangents, flattening the curve at every sample, while the
            // other channels take AddKey's automatically smoothed tangents.
            rotationCurveZ?.AddKey(new Keyframe(currentTime, transform.localRotation.z, 0, 0));
            rotationCurveW?.AddKey(new Keyframe(currentTime, transform.localRotation.w, 0, 0));
            xScaleCurve?.AddKey(currentTime, transform.localScale.x);
            yScaleCurve?.AddKey(currentTime, transform.localScale.y);
        }

        /// <summary>
        /// Each existing curve is bound under path/name to the matching Transform property; skipped
        /// channels leave that property unanimated in the clip.
        /// </summary>
        void ITheatreRecordable.SaveData(string path, AnimationClip clip)
        {
            if (xPositionCurve != null) 
            { 
                clip.SetCurve(path + "/" + name, typeof(Transform), "localPosition.x", xPositionCurve);
            }
            if (yPositionCurve != null)
            {
                clip.SetCurve(path + "/" + name, typeof(Transform), "localPosition.y", yPositionCurve);
            }
            if (zPositionCurve != null)
            {
                clip.SetCurve(path + "/" + name, typeof(Transform), "localPosition.z", zPositionCurve);
            }
            if (rotationCurveZ != null)
            {
                clip.SetCurve(path + "/" + name, typeof(Transform), "localRotation.z", rotationCurveZ);
            }
            if (rotationCurveW != null)
            {
                clip.SetCurve(path + "/" + name, typeof(Transform), "localRotation.w", rotationCurveW);
            }
            if (xScaleCurve != null)
            {
                clip.SetCurve(path + "/" + name, typeof(Transform), "localScale.x", xScaleCurve);
            }
            if (yScaleCurve != null)
            {
                clip.SetCurve(path + "/" + name, typeof(Transform), "localScale.y", yScaleCurve);
            }
        }

        /// <summary>
        /// Discards any previous take; each call creates new empty curves, or null for channels
        /// whose flag is off.
        /// </summary>
        void ITheatreRecordable.ClearData()
        {
            xPositionCurve = recordX ? new AnimationCurve() : null;
            yPositionCurve = recordY ? new AnimationCurve() : null;
            zPositionCurve = recordZ ? new AnimationCurve() : null;
            rotationCurveZ = recordRotation ? new AnimationCurve() : null;
            rotationCurveW = recordRotation ? new AnimationCurve() : null;
            xScaleCurve = recordScale ? new AnimationCurve() : null;
            yScaleCurve = recordScale ? new AnimationCurve() : null;
        }

        /// <summary>
        /// Only recorded channels appear, so the result can be an empty object when nothing is
        /// recorded.
        /// </summary>
        JSONObject ITheatreRecordable.GetJson()
        {
            JSONObject json = new JSONObject();
            if (xPositionCurve != null)
            {
                json.AddField(JSON_X_POSITION_CURVE, SerializeCurve(xPositionCurve));
            }
            if (yPositionCurve != null)
            {
                json.AddField(JSON_Y_POSITION_CURVE, SerializeCurve(yPositionCurve));
            }
            if (zPositionCurve != null)
            {
                json.AddField(JSON_Z_POSITION_CURVE, SerializeCurve(zPositionCurve));
            }
            if (rotationCurveZ != null)
            {
                json.AddField(JSON_Z_ROTATION_CURVE, SerializeCurve(rotationCurveZ));
            }
            if (rotationCurveW != null)
            {
                json.AddField(JSON_W_ROTATION_CURVE, SerializeCurve(rotationCurveW));
            }
            if (xScaleCurve != null)
            {
                json.AddField(JSON_X_SCALE_CURVE, SerializeCurve(xScaleCurve));
            }
            if (yScaleCurve != null)
            {
                json.AddField(JSON_Y_SCALE_CURVE, SerializeCurve(yScaleCurve));
            }
            return json;
        }

        string ITheatreRecordable.GetName()
        {
            return this.name;
        }

        /// <summary>
        /// World position, unlike the local values the curves record.
        /// </summary>
        Vector3 ITheatreRecordable.GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// False when the object has no SpriteRenderer, and likewise in GetFlipY.
        /// </summary>
        bool ITheatreRecordable.GetFlipX()
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            return sr != null && sr.flipX;
        }

        bool ITheatreRecordable.GetFlipY()
        {
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            return sr != null && sr.flipY;
        }

        /// <summary>
        /// An empty string when Data has not been assigned.
        /// </summary>
        string ITheatreRecordable.GetSprite()
        {
            if (data == null)
                return "";
            return data.ObjectPath;
        }

        GameObject ITheatreRecordable.GetGameObject()
        {
            return this.gameObject;
        }

        private TheatreObject data;

        public TheatreObject Data
        {
            get { return data; }
            set
            {
                data = value;
            }
        }
    }
}
