// Stand-in for EasyAR Sense (namespace easyar, camera): a device with no camera behind it; a host or test hands frames in as pixels, and the image renderer shows them in its target texture.
using System;
using UnityEngine;

namespace easyar
{
	public class ARSession : MonoBehaviour
	{
	}

	public class CameraDeviceFrameSource : MonoBehaviour
	{
		bool m_Opened = true;

		public void Open() => m_Opened = true;

		public void Close() => m_Opened = false;

		/// <summary>
		/// Host and test entry: one camera frame, rows bottom-up as in Texture2D.GetPixels32. It goes
		/// to the session's CameraImageRenderer; ignored (false) while the camera is closed or disabled.
		/// </summary>
		public bool HandInFrame(Color32[] pixels, int width, int height)
		{
			if (!m_Opened || !isActiveAndEnabled || pixels == null || pixels.Length < width * height)
			{
				return false;
			}
			var session = GetComponentInParent<ARSession>();
			var renderer = session != null ? session.GetComponentInChildren<CameraImageRenderer>() : null;
			if (renderer == null)
			{
				return false;
			}
			renderer.ShowFrame(pixels, width, height);
			return true;
		}
	}

	public class CameraImageRenderer : MonoBehaviour
	{
		Action<Camera, RenderTexture> m_TargetTextureHandlers;
		Texture2D m_Frame;
		RenderTexture m_Target;

		/// <summary>The handler gets the target texture now if a frame has arrived, else with the first frame, and again whenever the frame size changes.</summary>
		public void RequestTargetTexture(Action<Camera, RenderTexture> targetTextureEventHandler)
		{
			m_TargetTextureHandlers += targetTextureEventHandler;
			if (m_Target != null)
			{
				targetTextureEventHandler?.Invoke(Camera.main, m_Target);
			}
		}

		internal void ShowFrame(Color32[] pixels, int width, int height)
		{
			bool resized = m_Target == null || m_Target.width != width || m_Target.height != height;
			if (resized)
			{
				m_Frame = new Texture2D(width, height, TextureFormat.RGBA32, false);
				m_Target = new RenderTexture(width, height, 0);
			}
			m_Frame.SetPixels32(pixels);
			m_Frame.Apply();
			Graphics.Blit(m_Frame, m_Target);
			if (resized)
			{
				m_TargetTextureHandlers?.Invoke(Camera.main, m_Target);
			}
		}
	}
}
