// Stand-in for Unity's UnityEngine (UI layout rectangles): RectTransform with anchors, pivot and size relative to its parent rect; RectTransformUtility with plain screen mapping.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_AnchoredPosition, m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);

		Vector2 ParentSize => m_Parent is RectTransform p ? p.rect.size : Vector2.zero;
		Vector2 AnchorReference
		{
			get
			{
				if (!(m_Parent is RectTransform p)) return Vector2.zero;
				var pr = p.rect;
				return new Vector2(pr.xMin + pr.width * Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), pr.yMin + pr.height * Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
			}
		}
		internal override Vector3 GetLocalPosition() { var a = AnchorReference + m_AnchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
		internal override void SetLocalPosition(Vector3 v) { m_LocalPosition = v; m_AnchoredPosition = new Vector2(v.x, v.y) - AnchorReference; }

		public Vector2 anchoredPosition { get => m_AnchoredPosition; set => m_AnchoredPosition = value; }
		public Vector3 anchoredPosition3D { get => new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); set { m_AnchoredPosition = value; m_LocalPosition.z = value.z; } }
		public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }
		public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
		public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
		public Vector2 pivot { get => m_Pivot; set => m_Pivot = value; }
		public Rect rect
		{
			get
			{
				var ps = ParentSize;
				var size = new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}
		public Vector2 offsetMin
		{
			get => m_AnchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
			set { var d = value - offsetMin; m_SizeDelta -= d; m_AnchoredPosition += Vector2.Scale(d, Vector2.one - m_Pivot); }
		}
		public Vector2 offsetMax
		{
			get => m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
			set { var d = value - offsetMax; m_SizeDelta += d; m_AnchoredPosition += Vector2.Scale(d, m_Pivot); }
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis; var sd = m_SizeDelta; sd[i] = size - ParentSize[i] * (m_AnchorMax[i] - m_AnchorMin[i]); m_SizeDelta = sd;
		}
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			var r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin); fourCornersArray[1] = new Vector3(r.xMin, r.yMax);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax); fourCornersArray[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}

	/// <summary>Screen mapping: the stand-in has no cameras, so screen space equals world space (a Screen Space Overlay canvas).</summary>
	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			var w = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
			localPoint = rect.InverseTransformPoint(w);
			// Always true in this stub; Unity returns false when the screen point's ray does not
			// meet the rectangle's plane.
			return true;
		}
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = cam != null ? cam.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
			worldPoint.z = rect.position.z;
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var lp);
			return rect.rect.Contains(lp);
		}
		/// <summary>
		/// Returns the rect unchanged, ignoring the canvas; Unity snaps it to pixels on
		/// pixel-perfect canvases.
		/// </summary>
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) => rectTransform.rect;
	}
}
