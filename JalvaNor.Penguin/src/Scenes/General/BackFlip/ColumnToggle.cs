/*
 * Shows one of two columns at a time, and lets the user flip between them only when both columns
 * have an active child. Start scans the columns' children, then applies the result instantly. The
 * dot images mark the shown side, and the items in showWhenToggleAllowed are visible only while
 * toggling is allowed.
 */
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.BackFlip
{
	public class ColumnToggle : MonoBehaviour
	{
		[SerializeField] private UiItemBase columnLeft;
		[SerializeField] private UiItemBase columnRight;
		[SerializeField] private UiItemBase[] showWhenToggleAllowed;

		//Controls
		[SerializeField] private Image leftImage;
		[SerializeField] private Image rightImage;
		[SerializeField] private ColorReference dotActiveColor;
		[SerializeField] private ColorReference dotInactiveColor;

		/// <summary>
		/// left is the shown column; leftActive and rightActive are only ever set to true, by
		/// CheckStatus, and are never reset.
		/// </summary>
		private bool left = true;
		private bool leftActive = false;
		private bool rightActive = false;
		private bool allowToggle = false;

		void Start()
		{
			CheckStatus();
			UpdateStatus(true);
		}

		[ContextMenu("Toggle")]
		public void Toggle()
		{
			// allowToggle is false until UpdateVisibility finds both columns populated, so earlier
			// calls do nothing.
			if (!allowToggle)
				return;

			left = !left;
			UpdateVisibility();
		}

		[ContextMenu("Check Status")]
		public void CheckStatus()
		{
			//Check left one
			for (int i = 0; i < this.columnLeft.transform.childCount; i++)
			{
				if (this.columnLeft.transform.GetChild(i).gameObject.activeSelf)
				{
					leftActive = true;
					break;
				}
			}

			//Check right one
			for (int i = 0; i < this.columnRight.transform.childCount; i++)
			{
				if (this.columnRight.transform.GetChild(i).gameObject.activeSelf)
				{
					rightActive = true;
					break;
				}
			}

			// If the shown column has no active child and the other one has, switch to the other
			// column directly.
			if (left && !leftActive && rightActive || !left && !rightActive && leftActive)
				left = !left;

			UpdateStatus();
		}

		public void UpdateStatus(bool instant = false)
		{
			UpdateDots();
			UpdateVisibility(instant);

			// With both columns populated this ends on the right column. For example, when left,
			// leftActive and rightActive are all true, UpdateVisibility sets allowToggle and
			// Toggle sets left to false. With only the left column populated, Toggle returns at
			// once.
			if (leftActive && left)
				Toggle();
		}

		private void UpdateVisibility(bool instant = false)
		{
			if (instant)
			{
				columnLeft.SetInstantVisibility(left);
				columnRight.SetInstantVisibility(!left);
			}
			else
			{
				columnLeft.SetVisibility(left);
				columnRight.SetVisibility(!left);
			}

			// This is recomputed here before the items below read it and before UpdateStatus may
			// call Toggle.
			this.allowToggle = (this.leftActive && this.rightActive);

			if (instant)
			{
				foreach (UiItemBase itemBase in this.showWhenToggleAllowed)
				{
					itemBase.SetInstantVisibility(this.allowToggle);
				}
			}
			else
			{
				foreach (UiItemBase itemBase in this.showWhenToggleAllowed)
				{
					itemBase.SetVisibility(this.allowToggle);
				}
			}

			UpdateDots();
		}

		private void UpdateDots()
		{
			this.leftImage.color = (left ? this.dotActiveColor.Value : this.dotInactiveColor.Value);
			this.rightImage.color = (!left ? this.dotActiveColor.Value : this.dotInactiveColor.Value);
		}
	}
}
