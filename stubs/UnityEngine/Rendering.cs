// Stand-in for Unity's UnityEngine (cameras and canvases): Camera with an orthographic world-to-screen mapping, Ray, Canvas, CanvasGroup, CanvasRenderer — values held, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>An orthographic mapping between world and screen: screen = (world - camera position) * pixelsPerUnit + screen centre.</summary>
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_All = new List<Camera>();
		public static Camera main { get { foreach (var c in s_All) if (c && c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c; return null; } }
		public static Camera current => main;
		public Camera() { s_All.Add(this); }
		public float depth { get; set; }
		public Color backgroundColor { get; set; } = Color.black;
		public RenderTexture targetTexture { get; set; }
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
		public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
		public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;
		/// <summary>
		/// Fixed in this stub, with no perspective mode; in Unity the orthographic size can be set,
		/// and perspective projection is the default.
		/// </summary>
		const float orthographicSize = 5f;
		float PixelsPerUnit => pixelHeight / (2f * orthographicSize);
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			var l = transform.InverseTransformPoint(p);
			return new Vector3(l.x * PixelsPerUnit + pixelWidth / 2f, l.y * PixelsPerUnit + pixelHeight / 2f, l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s) => transform.TransformPoint(new Vector3((s.x - pixelWidth / 2f) / PixelsPerUnit, (s.y - pixelHeight / 2f) / PixelsPerUnit, s.z));
		public void Render() { }
		internal override void OnDestroyed() { s_All.Remove(this); base.OnDestroyed(); }
	}

	public struct Ray
	{
		Vector3 m_Origin, m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get => m_Origin; set => m_Origin = value; }
		public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }
		public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;
	}

	public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float scaleFactor { get; set; } = 1f;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}

	public sealed class CanvasRenderer : Component
	{
		Color m_Color = Color.white; float m_Alpha = 1f;
		public void SetColor(Color color) => m_Color = color;
		public Color GetColor() => m_Color;
		public void Clear() { }
	}
}
