/*
 * Fits a RectTransform to the screen's safe area and can leave chosen edges unclipped. It applies
 * once in Awake, and again in Update whenever the safe area, screen size or canvas scale factor
 * differs from the values stored at the last apply. Percentage mode sets anchors to the safe
 * area's fraction of the screen with zero offsets. Otherwise the anchors stretch fully and the
 * insets become offsets divided by the canvas scale factor.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Source.Util
{
	public class SafeArea : MonoBehaviour
	{
		[SerializeField] private bool usePercentage;
		[SerializeField] private bool ignoreTop;
		[SerializeField] private bool ignoreBottom;
		[SerializeField] private bool ignoreLeft;
		[SerializeField] private bool ignoreRight;

		/// <summary>
		/// Snapshot from the last apply that Update compares against, so the layout is rewritten
		/// only after a change.
		/// </summary>
		private Rect _lastSafeArea = Rect.zero;
		private Vector2 _lastScreenDimensions = Vector2.zero;
		private float _lastScaleFactor = 1f;

		// Internals
		private Canvas _canvas;
		private RectTransform _rectTransform;
		
		private void Awake()
		{
			_canvas = GetComponentInParent<Canvas>();
			_rectTransform = GetComponent<RectTransform>();
			ApplySafeArea(Screen.safeArea);
		}

		void Update()
		{
			if (_lastSafeArea != Screen.safeArea ||
			    _lastScreenDimensions != new Vector2(Screen.width, Screen.height) ||
			    System.Math.Abs(_lastScaleFactor - _canvas.scaleFactor) > Mathf.Epsilon)
			{
				ApplySafeArea(Screen.safeArea);
			}
		}

		public void ForceUpdate()
		{
			ApplySafeArea(Screen.safeArea);
		}

		private void ApplySafeArea(Rect safeArea)
		{
			_lastSafeArea = safeArea;
			_lastScreenDimensions = new Vector2(Screen.width, Screen.height);
			_lastScaleFactor = _canvas.scaleFactor;

			Vector2 anchorMin;
			Vector2 anchorMax;
			
			if (usePercentage)
			{
				anchorMin = safeArea.position;
				anchorMax = safeArea.position + safeArea.size;
				// Example: on a 1080x2400 screen with a safe area from y=100 to y=2300,
				// anchorMin.y is about 0.042 and anchorMax.y about 0.958.
				anchorMin.x /= Screen.width;
				anchorMin.y /= Screen.height;
				anchorMax.x /= Screen.width;
				anchorMax.y /= Screen.height;

				if (ignoreTop)
				{
					anchorMax.y = 1f;
				}

				if (ignoreBottom)
				{
					anchorMin.y = 0f;
				}

				if (ignoreLeft)
				{
					anchorMin.x = 0f;
				}
				
				if (ignoreRight)
				{
					anchorMax.x = 1f;
				}
				
				_rectTransform.offsetMin = Vector2.zero;
				_rectTransform.offsetMax = Vector2.zero;
				_rectTransform.anchorMin = anchorMin;
				_rectTransform.anchorMax = anchorMax;
				return;
			}

			float scaleFactor = _canvas.scaleFactor;
			// Pixels are divided by the scale factor to get canvas units. offsetMax is negated
			// because it is measured inward from the top-right corner. For example, a 90-pixel top
			// inset at scale 1.5 gives offsetMax.y = -60.
			Vector2 offsetMin = safeArea.position / scaleFactor;
			Vector2 offsetMax =
				(new Vector2(Screen.width, Screen.height) - (safeArea.position + safeArea.size)) / scaleFactor * -1f;

			if (ignoreTop)
			{
				offsetMax.y = 0f;
			}

			if (ignoreBottom)
			{
				offsetMin.y = 0f;
			}

			if (ignoreLeft)
			{
				offsetMin.x = 0f;
			}
				
			if (ignoreRight)
			{
				offsetMax.x = 0f;
			}
			
			_rectTransform.anchorMin = Vector2.zero;
			_rectTransform.anchorMax = Vector2.one;
			_rectTransform.offsetMin = offsetMin;
			_rectTransform.offsetMax = offsetMax;
		}
	}
}
