// Stand-in for EasyAR Sense (namespace easyar, image tracking): a tracker and image targets that are never found unless a test says so.
using System;
using UnityEngine;

namespace easyar
{
	public enum PathType
	{
		Absolute,
		StreamingAssets,
		None
	}

	public class ImageFileSourceData
	{
		public PathType PathType;
		public string Path;
		public string Name;
	}

	public class ImageTrackerFrameFilter : MonoBehaviour
	{
	}

	public class ImageTargetController : MonoBehaviour
	{
		bool m_Found;

		public event Action TargetFound;
		public event Action TargetLost;

		public ImageTrackerFrameFilter Tracker { get; set; }
		public ImageFileSourceData Source { get; set; }

		/// <summary>
		/// Test hook: the tracker sees (true) or loses (false) this target. A target is found only
		/// while its tracker is enabled; each change raises TargetFound or TargetLost once.
		/// </summary>
		public void TestSetFound(bool found)
		{
			if (found == m_Found || (found && (Tracker == null || !Tracker.isActiveAndEnabled)))
			{
				return;
			}
			m_Found = found;
			(found ? TargetFound : TargetLost)?.Invoke();
		}
	}
}
