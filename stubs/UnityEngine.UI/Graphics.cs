// Stand-in for Unity's UnityEngine.UI (graphics): Graphic, MaskableGraphic, Image, RawImage, Text, GraphicRaycaster, CanvasScaler; values are held, nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>Base of every UI visual: holds colour, material and the raycast flag; no mesh is built.</summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_RaycastTarget = true;
		[SerializeField] protected Material m_Material;
		private RectTransform m_RectTransform;
		private static Material s_DefaultMaterial;

		public virtual Color color { get => m_Color; set => m_Color = value; }
		public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
		/// <summary>The assigned material, else the shared default UI material (as in Unity).</summary>
		public virtual Material material
		{
			get => m_Material != null ? m_Material : s_DefaultMaterial != null ? s_DefaultMaterial : (s_DefaultMaterial = new Material(Shader.Find("UI/Default")));
			set => m_Material = value;
		}
		public RectTransform rectTransform => m_RectTransform != null ? m_RectTransform : (m_RectTransform = GetComponent<RectTransform>());

		/// <summary>Builds the mesh in Unity; here there is no renderer, so nothing calls it.</summary>
		protected virtual void UpdateGeometry() { }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }

		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Type m_Type = Type.Simple;
		[SerializeField] private bool m_FillCenter = true;
		[SerializeField] private float m_FillAmount = 1f;

		public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
		public Type type { get => m_Type; set => m_Type = value; }
		public bool fillCenter { get => m_FillCenter; set => m_FillCenter = value; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField] private Texture m_Texture;
		[SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

		public Texture texture { get => m_Texture; set => m_Texture = value; }
		public Rect uvRect { get => m_UVRect; set => m_UVRect = value; }
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;

		public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
	}

	/// <summary>Raycaster of a Canvas; the camera follows the canvas's render mode. Casting is not simulated.</summary>
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : BaseRaycaster
	{
		public override Camera eventCamera
		{
			get
			{
				var canvas = GetComponent<Canvas>();
				if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
				if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null) return null;
				return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
			}
		}
	}

	/// <summary>Scales a canvas to the screen in Unity; here present so it can be looked up.</summary>
	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour { }
}
