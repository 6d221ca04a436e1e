// Stand-in for Unity's UnityEngine (2D physics): colliders with real axis-aligned bounds from their transforms, point/ray queries over them; rigidbodies hold values and do not simulate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		/// <summary>
		/// A zero-size box at the transform position in this stub; Unity gives the world-space
		/// bounding box of the collider's shape.
		/// </summary>
		public Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}
	public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } }

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		/// <summary>The shape's extent in local space, before offset.</summary>
		internal virtual Rect LocalShape => new Rect(0, 0, 0, 0);
		public Bounds bounds
		{
			get
			{
				var r = LocalShape; r.position += offset;
				var corners = new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMax, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax) }.Select(c => transform.TransformPoint(c)).ToList();
				var b = new Bounds(corners[0], Vector3.zero);
				foreach (var c in corners) b.Encapsulate(c);
				return b;
			}
		}
		public virtual bool OverlapPoint(Vector2 point)
		{
			var l = transform.InverseTransformPoint(point);
			var r = LocalShape; r.position += offset;
			return l.x >= r.xMin && l.x <= r.xMax && l.y >= r.yMin && l.y <= r.yMax;
		}
	}
	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		internal override Rect LocalShape => new Rect(-size.x / 2, -size.y / 2, size.x, size.y);
	}
	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		internal override Rect LocalShape => new Rect(-radius, -radius, radius * 2, radius * 2);
		public override bool OverlapPoint(Vector2 point) { var l = (Vector2)transform.InverseTransformPoint(point) - offset; return l.sqrMagnitude <= radius * radius; }
	}
	public class PolygonCollider2D : Collider2D
	{
		Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };
		public Vector2[] points { get => m_Points; set => m_Points = value ?? new Vector2[0]; }
		internal override Rect LocalShape
		{
			get
			{
				if (m_Points.Length == 0) return new Rect();
				float x0 = m_Points.Min(p => p.x), y0 = m_Points.Min(p => p.y);
				return Rect.MinMaxRect(x0, y0, m_Points.Max(p => p.x), m_Points.Max(p => p.y));
			}
		}
		public override bool OverlapPoint(Vector2 point)
		{
			var l = (Vector2)transform.InverseTransformPoint(point) - offset; bool inside = false;
			for (int i = 0, j = m_Points.Length - 1; i < m_Points.Length; j = i++)
				if ((m_Points[i].y > l.y) != (m_Points[j].y > l.y) && l.x < (m_Points[j].x - m_Points[i].x) * (l.y - m_Points[i].y) / (m_Points[j].y - m_Points[i].y) + m_Points[i].x) inside = !inside;
			return inside;
		}
	}

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity { get; set; }
		public float drag { get; set; }
		public bool simulated { get; set; } = true;
		public Vector2 position { get => transform.position; set => transform.position = value; }
		public float rotation { get => transform.eulerAngles.z; set => transform.eulerAngles = new Vector3(0, 0, value); }
		/// <summary>
		/// Does nothing in this stub; in Unity it puts the body to sleep.
		/// </summary>
		public void Sleep() { }
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public GameObject gameObject => collider?.gameObject;
		public Transform transform => collider?.transform;
	}

	public struct RaycastHit2D
	{
		public Collider2D collider { get; set; }
		public Vector2 point { get; set; }
		public Vector2 normal { get; set; }
		public float distance { get; set; }
		public float fraction { get; set; }
		public Transform transform => collider?.transform;
		public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
	}

	/// <summary>
	/// Queries over enabled 2D colliders in active objects (no simulation). A ray is treated as the point where it meets the collider's plane.
	/// A collider scaled to nothing has no shape, so no query meets it.
	/// </summary>
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = -5;
		static IEnumerable<Collider2D> All(int layerMask) => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0
			&& c.transform.lossyScale.x != 0 && c.transform.lossyScale.y != 0);
		static RaycastHit2D Hit(Collider2D c, Vector2 p) => new RaycastHit2D { collider = c, point = p, distance = 0 };

		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray) => GetRayIntersectionAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance) => GetRayIntersectionAll(ray, distance, DefaultRaycastLayers);
		public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask)
		{
			var hits = new List<RaycastHit2D>();
			foreach (var c in All(layerMask))
			{
				float z = c.transform.position.z;
				float t = Math.Abs(ray.direction.z) > 1e-6f ? (z - ray.origin.z) / ray.direction.z : 0;
				if (t < 0 || t > distance) continue;
				var p = ray.GetPoint(t);
				if (c.OverlapPoint(p)) hits.Add(new RaycastHit2D { collider = c, point = p, distance = t });
			}
			return hits.OrderBy(h => h.distance).ToArray();
		}
		public static RaycastHit2D GetRayIntersection(Ray ray) => GetRayIntersectionAll(ray).FirstOrDefault();
		public static RaycastHit2D GetRayIntersection(Ray ray, float distance) => GetRayIntersectionAll(ray, distance).FirstOrDefault();
		public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, DefaultRaycastLayers);
		public static Collider2D OverlapPoint(Vector2 point, int layerMask) => All(layerMask).FirstOrDefault(c => c.OverlapPoint(point));
		/// <summary>
		/// Unlike Unity's analytic cast, this stub samples points 0.01 apart and returns the first
		/// collider that contains one, so thin colliders can be missed. An infinite distance is
		/// capped at 100, and the normal is always left at zero, where Unity gives the surface
		/// normal.
		/// </summary>
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			direction = direction.normalized;
			float step = 0.01f, max = float.IsInfinity(distance) ? 100f : distance;
			for (float d = 0; d <= max; d += step) { var p = origin + direction * d; var c = OverlapPoint(p, layerMask); if (c != null) return new RaycastHit2D { collider = c, point = p, distance = d, fraction = max > 0 ? d / max : 0 }; }
			return default(RaycastHit2D);
		}
	}
}
