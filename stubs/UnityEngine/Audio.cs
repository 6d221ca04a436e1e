// Stand-in for Unity's UnityEngine (audio): AudioClip with real sample data and length, AudioSource that "plays" for the clip's length on the engine clock, Microphone recording silence.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float[] m_Data;
		public int samples { get; private set; }
		public int channels { get; private set; } = 1;
		public int frequency { get; private set; } = 44100;
		public float length => frequency > 0 ? (float)samples / frequency : 0f;
		AudioClip() { }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = Math.Max(1, channels), frequency = Math.Max(1, frequency), m_Data = new float[Math.Max(0, lengthSamples) * Math.Max(1, channels)] };
		}
		/// <summary>A silent placeholder clip of the given length in seconds.</summary>
		internal static AudioClip Placeholder(string name, float seconds = 1f) => Create(name, (int)(seconds * 8000), 1, 8000, false);
		public bool GetData(float[] data, int offsetSamples)
		{
			if (data == null) return false;
			for (int i = 0; i < data.Length; i++) { int k = offsetSamples * channels + i; data[i] = k < m_Data.Length ? m_Data[k] : 0f; }
			return true;
		}
		public bool SetData(float[] data, int offsetSamples)
		{
			if (data == null) return false;
			for (int i = 0; i < data.Length && offsetSamples * channels + i < m_Data.Length; i++) m_Data[offsetSamples * channels + i] = data[i];
			return true;
		}
	}

	/// <summary>Plays nothing audible: isPlaying stays true while engine time runs through the clip (forever when looping).</summary>
	public sealed class AudioSource : Behaviour
	{
		[NonSerialized] bool m_Playing, m_Paused, m_Ticking;
		[NonSerialized] float m_Time;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float maxDistance { get; set; } = 500f;
		public int priority { get; set; } = 128;
		public bool isPlaying => m_Playing && !m_Paused && enabled;
		public float time { get => m_Time; set => m_Time = clip == null ? 0 : Mathf.Clamp(value, 0, clip.length); }
		public int timeSamples { get => clip == null ? 0 : (int)(m_Time * clip.frequency); set => time = clip == null ? 0 : (float)value / clip.frequency; }

		internal override void OnActivated() { if (playOnAwake && clip != null && !m_Playing && enabled) Play(); }
		internal override void OnDeactivated() { Stop(); }
		internal override void OnDestroyed() { Stop(); base.OnDestroyed(); }

		void Tick()
		{
			if (m_Destroyed || !m_Playing) { StopTicking(); return; }
			if (m_Paused || !enabled) return;
			m_Time += Time.unscaledDeltaTime * Math.Abs(pitch);
			float len = clip != null ? clip.length : 0f;
			if (m_Time >= len)
			{
				if (loop && len > 0) m_Time %= len;
				else { m_Playing = false; m_Time = 0; StopTicking(); }
			}
		}
		void StartTicking() { if (!m_Ticking) { m_Ticking = true; EngineHost.s_Tickers.Add(Tick); } }
		void StopTicking() { if (m_Ticking) { m_Ticking = false; EngineHost.s_Tickers.Remove(Tick); } }

		public void Play()
		{
			if (clip == null) return;
			if (!m_Paused) m_Time = 0;
			m_Playing = true; m_Paused = false;
			StartTicking();
		}
		/// <summary>
		/// The delay is ignored and playback starts at once. In Unity the delay postpones the start
		/// by that many samples at 44.1 kHz.
		/// </summary>
		public void Play(ulong delay) => Play();
		/// <summary>
		/// One-shots do nothing here. Unity plays the given clip once, scaled by volumeScale.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Pause() { if (m_Playing) m_Paused = true; }
		public void Stop() { m_Playing = false; m_Paused = false; m_Time = 0; StopTicking(); }
	}

	/// <summary>No recording device: Start returns a silent clip whose write position follows real time.</summary>
	public static class Microphone
	{
		static AudioClip s_Clip; static float s_Start; static bool s_Loop;
		public static string[] devices => new[] { "Stand-in Microphone" };
		/// <summary>
		/// The deviceName is ignored and the clip stays silent. Unity records from the named
		/// device, or the default device for null.
		/// </summary>
		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			s_Clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			s_Start = Time.realtimeSinceStartup; s_Loop = loop;
			return s_Clip;
		}
		public static int GetPosition(string deviceName)
		{
			if (s_Clip == null) return 0;
			int p = (int)((Time.realtimeSinceStartup - s_Start) * s_Clip.frequency);
			return s_Loop ? p % Math.Max(1, s_Clip.samples) : Math.Min(p, s_Clip.samples);
		}
		public static void End(string deviceName) { s_Clip = null; }
	}
}
