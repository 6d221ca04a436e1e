// Stand-in for Unity's UnityEngine.UI (auto layout): layout groups, LayoutElement, fitters, LayoutUtility sizes; values are held, the rebuild pass is not run.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		[SerializeField] protected RectOffset m_Padding = new RectOffset();

		public RectOffset padding { get => m_Padding; set => m_Padding = value; }

		/// <summary>Min or preferred size along an axis, from the children (see LayoutUtility).</summary>
		internal abstract float CalculateSize(int axis, bool preferred);
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		[SerializeField] protected float m_Spacing;

		public float spacing { get => m_Spacing; set => m_Spacing = value; }

		internal abstract bool isVertical { get; }

		/// <summary>Along the group's axis: children + spacing between them; across: the largest child.</summary>
		internal override float CalculateSize(int axis, bool preferred)
		{
			float total = 0, largest = 0;
			int count = 0;
			foreach (Transform child in transform)
			{
				if (!(child is RectTransform rect) || !child.gameObject.activeInHierarchy) continue;
				float size = preferred ? LayoutUtility.GetPreferredSize(rect, axis) : LayoutUtility.GetMinSize(rect, axis);
				total += size;
				largest = Mathf.Max(largest, size);
				count++;
			}
			bool along = (axis == 1) == isVertical;
			float pad = axis == 0 ? padding.horizontal : padding.vertical;
			return pad + (along ? total + spacing * Mathf.Max(0, count - 1) : largest);
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal override bool isVertical => false;
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
		internal override bool isVertical => true;
	}

	public class GridLayoutGroup : LayoutGroup
	{
		[SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
		[SerializeField] protected Vector2 m_Spacing = Vector2.zero;
		[SerializeField] protected int m_ConstraintCount = 2;

		public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
		public Vector2 spacing { get => m_Spacing; set => m_Spacing = value; }
		public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }

		/// <summary>One cell (Unity's flexible constraint reports the same minimum).</summary>
		internal override float CalculateSize(int axis, bool preferred) => m_CellSize[axis];
	}

	/// <summary>Overrides the sizes a layout reads for its object; -1 means not set.</summary>
	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : UIBehaviour
	{
		[SerializeField] private float m_MinWidth = -1;
		[SerializeField] private float m_MinHeight = -1;
		[SerializeField] private float m_PreferredWidth = -1;
		[SerializeField] private float m_PreferredHeight = -1;

		public virtual float minWidth { get => m_MinWidth; set => m_MinWidth = value; }
		public virtual float minHeight { get => m_MinHeight; set => m_MinHeight = value; }
		public virtual float preferredWidth { get => m_PreferredWidth; set => m_PreferredWidth = value; }
		public virtual float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
	}

	/// <summary>Sizes its own rect to the layout's min or preferred size when the layout pass asks it to.</summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour
	{
		public enum FitMode { Unconstrained, MinSize, PreferredSize }

		[SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
		[SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

		public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
		public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }

		private void HandleSelfFittingAlongAxis(int axis)
		{
			FitMode fitting = axis == 0 ? horizontalFit : verticalFit;
			if (fitting == FitMode.Unconstrained) return;
			var rect = (RectTransform)transform;
			rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis,
				fitting == FitMode.MinSize ? LayoutUtility.GetMinSize(rect, axis) : LayoutUtility.GetPreferredSize(rect, axis));
		}

		public virtual void SetLayoutHorizontal() => HandleSelfFittingAlongAxis(0);
		public virtual void SetLayoutVertical() => HandleSelfFittingAlongAxis(1);
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	public class AspectRatioFitter : UIBehaviour
	{
		[SerializeField] private float m_AspectRatio = 1;

		public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
	}

	/// <summary>Rebuilds layouts in Unity; the stand-in runs no layout pass, so both calls are plain.</summary>
	public class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}

	/// <summary>Layout sizes of a rect: its enabled LayoutElement's value when set, else what its layout group computes, else 0.</summary>
	public static class LayoutUtility
	{
		public static float GetMinSize(RectTransform rect, int axis) => GetSize(rect, axis, false);
		public static float GetPreferredSize(RectTransform rect, int axis) => Mathf.Max(GetSize(rect, axis, false), GetSize(rect, axis, true));

		private static float GetSize(RectTransform rect, int axis, bool preferred)
		{
			if (rect == null) return 0;
			var element = rect.GetComponent<LayoutElement>();
			if (element != null && element.isActiveAndEnabled)
			{
				float value = preferred ? (axis == 0 ? element.preferredWidth : element.preferredHeight)
					: (axis == 0 ? element.minWidth : element.minHeight);
				if (value >= 0) return value;
			}
			var group = rect.GetComponent<LayoutGroup>();
			return group != null && group.isActiveAndEnabled ? group.CalculateSize(axis, preferred) : 0;
		}
	}
}
