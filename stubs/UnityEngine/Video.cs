// Stand-in for Unity's UnityEngine.Video: VideoClip with a length, VideoPlayer that prepares, advances on the engine clock and reaches its end (loopPointReached) — nothing is shown.
using System;

namespace UnityEngine.Video
{
	public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }

	public sealed class VideoClip : Object
	{
		internal VideoClip(string name, string path, double length) { this.name = name; originalPath = path; this.length = length; }
		public string originalPath { get; }
		public double length { get; }
		/// <summary>
		/// Frame rate, width, height and audio track count are fixed values in this stub; Unity
		/// reports those of the actual clip.
		/// </summary>
		public double frameRate => 25.0;
		public ulong frameCount => (ulong)Math.Round(length * frameRate);
		public uint width => 1280;
		public uint height => 720;
		public ushort audioTrackCount => 1;
		public uint pixelAspectRatioNumerator => 1;
		public uint pixelAspectRatioDenominator => 1;
	}

	public sealed class VideoPlayer : Behaviour
	{
		public delegate void EventHandler(VideoPlayer source);
		public delegate void ErrorEventHandler(VideoPlayer source, string message);

		public event EventHandler prepareCompleted, loopPointReached, started, seekCompleted;
		public event ErrorEventHandler errorReceived;

		[NonSerialized] bool m_Prepared, m_Preparing, m_Playing, m_Paused, m_Ticking;
		[NonSerialized] double m_Time;
		[NonSerialized] AudioSource[] m_Targets = new AudioSource[1];
		[NonSerialized] bool[] m_TrackEnabled = { true };

		public VideoClip clip { get; set; }
		public string url { get; set; }
		public bool playOnAwake { get; set; } = true;
		public RenderTexture targetTexture { get; set; }
		public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
		public ushort controlledAudioTrackCount { get; set; } = 1;
		public ushort audioTrackCount => Clip != null ? Clip.audioTrackCount : (ushort)0;
		public string GetAudioLanguageCode(ushort trackIndex) => "";
		public bool isPrepared => m_Prepared;
		public bool isPlaying => m_Playing && !m_Paused;
		public bool isPaused => m_Paused;
		public Texture texture => targetTexture;
		[NonSerialized] VideoClip m_UrlClip;
		VideoClip Clip => clip != null ? clip : m_UrlClip;
		double Length => Clip != null ? Clip.length : 0;
		public double length => Length;
		public double frameRate => Clip?.frameRate ?? 0;
		public ulong frameCount => m_Prepared && Clip != null ? Clip.frameCount : 0;
		/// <summary>
		/// seekCompleted is raised synchronously inside the setter; in Unity the seek finishes
		/// later and the event follows it.
		/// </summary>
		public double time { get => m_Time; set { m_Time = Math.Max(0, Math.Min(value, Length)); Raise(seekCompleted); } }
		public long frame { get => m_Prepared ? (long)(m_Time * frameRate) : -1; set => time = frameRate > 0 ? value / frameRate : 0; }

		public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { if (trackIndex < m_Targets.Length) m_Targets[trackIndex] = source; }
		public void EnableAudioTrack(ushort trackIndex, bool enabled) { if (trackIndex < m_TrackEnabled.Length) m_TrackEnabled[trackIndex] = enabled; }

		void Raise(EventHandler h) { try { h?.Invoke(this); } catch (Exception e) { Debug.LogException(e); } }

		internal override void OnActivated() { if (playOnAwake && enabled && (clip != null || !string.IsNullOrEmpty(url))) Play(); }
		internal override void OnDeactivated() { Stop(); }
		internal override void OnDestroyed() { StopTicking(); base.OnDestroyed(); }

		public void Prepare()
		{
			if (m_Prepared || m_Preparing) return;
			if (clip == null && !string.IsNullOrEmpty(url))
			{
				// a URL naming a local file plays for the file's length
				string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
				m_UrlClip = !url.Contains("://") || url.StartsWith("file://") ? (System.IO.File.Exists(path) ? (VideoClip)AssetFactory.Make(path, typeof(VideoClip), () => System.IO.File.ReadAllBytes(path)) : null) : null;
			}
			if (Clip == null)
			{
				string msg = string.IsNullOrEmpty(url) ? "No video clip or URL set" : "Cannot read file " + url;
				try { errorReceived?.Invoke(this, msg); } catch (Exception e) { Debug.LogException(e); }
				return;
			}
			m_Preparing = true;
			StartTicking();
		}
		public void Play()
		{
			m_Paused = false;
			if (m_Playing) return;
			m_Playing = true;
			if (!m_Prepared) Prepare();
			if (!m_Prepared && !m_Preparing) { m_Playing = false; return; }
			StartTicking();
		}
		public void Pause() { if (!m_Prepared) Prepare(); m_Paused = true; }
		public void Stop() { m_Playing = m_Paused = false; m_Prepared = m_Preparing = false; m_Time = 0; StopTicking(); }

		void StartTicking() { if (!m_Ticking) { m_Ticking = true; EngineHost.s_Tickers.Add(Tick); } }
		void StopTicking() { if (m_Ticking) { m_Ticking = false; EngineHost.s_Tickers.Remove(Tick); } }
		void Tick()
		{
			if (m_Destroyed) { StopTicking(); return; }
			if (m_Preparing)
			{
				// Preparation always completes on the first engine tick after Prepare, so
				// prepareCompleted, and started when Play asked for it, arrive one frame later
				// rather than after Unity's asynchronous load.
				m_Preparing = false; m_Prepared = true;
				Raise(prepareCompleted);
				if (m_Playing) Raise(started);
				return;
			}
			if (!m_Playing || m_Paused || !enabled) return;
			m_Time += Time.deltaTime;
			if (m_Time >= Length)
			{
				m_Time = Length; m_Playing = false; StopTicking(); Raise(loopPointReached);
			}
		}
	}
}
