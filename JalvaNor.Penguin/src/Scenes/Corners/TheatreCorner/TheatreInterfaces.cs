using JalvaNor.Platypus.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    /// <summary>
    /// An element that can be played back.
    /// </summary>
    public interface ITheatrePlayable
    {
        /// <summary>
        /// Playables share SaveData and FromJson. Only the weather-effect playable also exposes its
        /// GameObject.
        /// </summary>
        void SaveData(string path, AnimationClip clip);
        void FromJson(JSONObject data);
    }

    /// <summary>
    /// An audio element that can be played back.
    /// </summary>
    public interface ITheatrePlayableAudio
    {
        void SaveData(string path, AnimationClip clip);
        void FromJson(JSONObject data);
    }

    /// <summary>
    /// A weather effect that can be played back.
    /// </summary>
    public interface ITheatrePlayableWeatherEffect
    {
        void SaveData(string path, AnimationClip clip);
        void FromJson(JSONObject data);
        GameObject GetGameObject();
    }

    /// <summary>
    /// An element that can be recorded.
    /// </summary>
    public interface ITheatreRecordable
    {
        void Record(float currentTime);
        void SaveData(string path, AnimationClip clip);
        /// <summary>
        /// Produces the JSON form of the recorded element. The playable interfaces take JSONObject
        /// back in through FromJson.
        /// </summary>
        JSONObject GetJson();
        void ClearData();
        string GetName();
        /// <summary>
        /// Visual elements expose position, sprite name and X/Y flip. The audio recordable exposes
        /// GetAudio instead.
        /// </summary>
        Vector3 GetPosition();
        string GetSprite();
        bool GetFlipX();
        bool GetFlipY();
        GameObject GetGameObject();
    }

    /// <summary>
    /// An audio element that can be recorded.
    /// </summary>
    public interface ITheatreRecordableAudio
    {
        void Prerecord(bool active);
        void Record(float currentTime);
        void SaveData(string path, AnimationClip clip);
        JSONObject GetJson();
        void ClearData();
        string GetName();
        string GetAudio();
        GameObject GetGameObject();
    }

    /// <summary>
    /// A weather effect that can be recorded.
    /// </summary>
    public interface ITheatreRecordableWeatherEffect
    {
        void Prerecord(bool active);
        void Record(float currentTime);
        /// <summary>
        /// Only weather effects get Postrecord. It takes a time and an active flag, whereas
        /// Prerecord takes only the flag.
        /// </summary>
        void Postrecord(float time, bool active);
        void SaveData(string path, AnimationClip clip);
        JSONObject GetJson();
        void ClearData();
        string GetName();
        GameObject GetGameObject();
    }

    /// <summary>
    /// A weather effect.
    /// </summary>
    public interface IWeatherEffect
    {
        /// <summary>
        /// Offers only Play and Pause. There is no stop or reset member.
        /// </summary>
        void Play();
        void Pause();
    }
}
