// Stand-in for PaintCraft (PaintCraft.Controllers): undo steps, the back layer's mesh, the pointer input base that draws lines, and the camera that frames the canvas (nothing is rendered).
using System.Collections.Generic;
using PaintCraft.Tools;
using UnityEngine;

namespace PaintCraft.Controllers
{
	/// <summary>Keeps the painting as it was before each line or clear, the last few steps only.</summary>
	public class UndoManager
	{
		const int MaxSteps = 5;
		readonly CanvasController m_Canvas;
		readonly LinkedList<Color32[]> m_Steps = new LinkedList<Color32[]>();

		internal UndoManager(CanvasController canvas)
		{
			m_Canvas = canvas;
		}

		public bool HasUndo() => m_Steps.Count > 0;

		public void Undo()
		{
			if (m_Steps.Count == 0)
			{
				return;
			}
			var pixels = m_Steps.Last.Value;
			m_Steps.RemoveLast();
			m_Canvas.Restore(pixels);
		}

		internal void Record(Color32[] pixels)
		{
			m_Steps.AddLast((Color32[])pixels.Clone());
			if (m_Steps.Count > MaxSteps)
			{
				m_Steps.RemoveFirst();
			}
		}

		internal void Clear() => m_Steps.Clear();
	}

	/// <summary>The page-sized quad the painting lies on, centred on the canvas.</summary>
	public class BackLayerController
	{
		public Mesh Mesh { get; } = new Mesh { name = "BackLayer" };

		internal void Resize(int width, int height)
		{
			float x = width / 2f, y = height / 2f;
			Mesh.vertices = new[] { new Vector3(-x, -y), new Vector3(-x, y), new Vector3(x, y), new Vector3(x, -y) };
			Mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
		}
	}

	/// <summary>Pointer input that paints on the CanvasController of the same object; lines are keyed by pointer id.</summary>
	public abstract class InputController : MonoBehaviour
	{
		CanvasController m_Canvas;

		protected CanvasController canvas => m_Canvas != null ? m_Canvas : (m_Canvas = GetComponent<CanvasController>());

		/// <summary>True refuses a line starting at that point.</summary>
		public abstract bool DontAllowInteraction(Vector2 worldPosition);

		protected void BeginLine(LineConfig lineConfig, int lineId, Vector3 worldPosition, Camera camera)
		{
			if (!DontAllowInteraction(worldPosition))
			{
				canvas.BeginLine(lineId, lineConfig, worldPosition);
			}
		}

		protected void ContinueLine(int lineId, Vector3 worldPosition, Camera camera) => canvas.ContinueLine(lineId, worldPosition);

		protected void EndLine(int lineId, Vector3 worldPosition) => canvas.EndLine(lineId, worldPosition);

		protected void MakeSingleDot(LineConfig lineConfig, int lineId, Vector3 worldPosition, Camera camera)
		{
			BeginLine(lineConfig, lineId, worldPosition, camera);
			EndLine(lineId, worldPosition);
		}
	}

	/// <summary>Screen pixels kept free on each side of the camera's view.</summary>
	public class ViewPortOffset
	{
		public int left, right, top, bottom;
	}

	public class CameraSize
	{
		public ViewPortOffset viewPortOffset = new ViewPortOffset();
		internal Camera camera;

		/// <summary>Fits the camera's viewport to the screen less the offsets.</summary>
		public void ResetSize()
		{
			if (camera == null || Screen.width <= 0 || Screen.height <= 0)
			{
				return;
			}
			float w = Screen.width, h = Screen.height;
			camera.rect = new Rect(viewPortOffset.left / w, viewPortOffset.bottom / h,
				Mathf.Max(0f, w - viewPortOffset.left - viewPortOffset.right) / w,
				Mathf.Max(0f, h - viewPortOffset.top - viewPortOffset.bottom) / h);
		}
	}

	[RequireComponent(typeof(Camera))]
	public class ScreenCameraController : MonoBehaviour
	{
		public CameraSize cameraSize = new CameraSize();
		Camera m_Camera;

		public Camera Camera
		{
			get
			{
				if (m_Camera == null)
				{
					m_Camera = GetComponent<Camera>();
					cameraSize.camera = m_Camera;
				}
				return m_Camera;
			}
		}

		void Awake() => cameraSize.camera = Camera;
	}
}
