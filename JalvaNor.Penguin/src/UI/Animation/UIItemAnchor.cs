/*
 * Makes an anchored prefab act as this object's UI item: visibility calls are forwarded to the
 * UiItemBase found on the anchor's spawned object, its show and hide notifications are re-raised
 * as this object's own, and this object is activated on show and optionally deactivated when
 * hiding completes.
 */
using JalvaNor.Penguin.UI.Controls;

using UnityEngine;

namespace JalvaNor.Penguin.UI.Animation
{
	[RequireComponent(typeof(UIAnchor))]
	public class UIItemAnchor : UiItemBase
	{
		[SerializeField]
		bool deactivateOnHide = true;

		UIAnchor anchor;
		UIAnchor Anchor
		{
			get
			{
				if (anchor != null)
				{
					return anchor;
				}
				else
				{
					return anchor = GetComponent<UIAnchor>();
				}
			}
		}

		UiItemBase uiItem;
		UiItemBase UiItem
		{
			get
			{
				// Resolved on first use; handlers are attached only when a new item is resolved,
				// so repeated reads do not subscribe twice.
				if (uiItem == null)
				{
					uiItem = Anchor.GetPrefabObject<UiItemBase>();

					if (uiItem == null)
					{
						// With no UiItemBase on the prefab, a UiItem is added and pointed at the
						// prefab's RectTransform; with no animation assigned it falls back to
						// UiAnimationNull.
						RectTransform canvasTarget = Anchor.GetPrefabObject<RectTransform>();
						UiItem uiAnimator = canvasTarget.gameObject.AddComponent<UiItem>();

						uiAnimator.Target = canvasTarget;
						uiItem = uiAnimator;
					}

					uiItem.OnShow += Show;
					uiItem.OnShowComplete += ShowComplete;
					uiItem.OnHide += Hide;
					uiItem.OnHideComplete += HideComplete;
				}

				return uiItem;
			}
		}

		public override bool Visible
		{
			get { return UiItem.Visible; }
			// The setter is empty: Visible always reflects the wrapped item.
			protected set { }
		}

		protected override void SetVisibility(bool visibility, bool instant)
		{
			if (visibility == true)
			{
				// Hiding leaves this object active; it is deactivated only in HideComplete, and
				// only when deactivateOnHide is set.
				gameObject.SetActive(true);
			}

			if (UiItem == null)
			{
				Debug.LogWarning("No UI item found on anchored object", this);
			}

			if (instant == true)
			{
				UiItem.SetInstantVisibility(visibility);
			}
			else
			{
				UiItem.SetVisibility(visibility);
			}
		}

		void Hide()
		{
			OnHide?.Invoke();
		}

		void Show()
		{
			gameObject.SetActive(true);

			OnShow?.Invoke();
		}

		void HideComplete()
		{
			// Deactivation waits for the wrapped item to finish hiding, so its hide animation can
			// play out.
			if (deactivateOnHide == true)
			{
				gameObject.SetActive(false);
			}

			OnHideComplete?.Invoke();
		}

		void ShowComplete()
		{
			OnShowComplete?.Invoke();
		}

		protected override void Reset()
		{
			//do nothing
		}
	}
}
