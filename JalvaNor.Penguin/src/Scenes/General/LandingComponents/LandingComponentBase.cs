/*
 * Shows and hides a landing panel, either through an attached UiItemBase animation or, when there
 * is none, by toggling the GameObject. It also forwards the item's show-complete event. Subclasses
 * use SetItemActive to move child items in or out of the animated sequence, and use the layout
 * helpers to rebuild the RectTransform after content changes.
 */
using System;
using System.Collections;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Platypus.Util;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.General.LandingComponents
{
	public abstract class LandingComponentBase : MonoBehaviour
	{
		[SerializeField] private InlineLoader loaderPrefab = null;
		/// <summary>
		/// If nothing is assigned here, Awake falls back to a UiItemBase on the same GameObject.
		/// </summary>
		[SerializeField] [FormerlySerializedAs("uiSequence")] private UiItemBase uiItem = null;

		public Action OnShowComplete;

		protected InlineLoader LoaderPrefab => loaderPrefab;

		[Serializable]
		public class UiItemConfiguration
		{
			public UiItemBase UiItem;
			public bool Enabled = true;
		}

		private void Awake()
		{
			if (uiItem == null)
				uiItem = GetComponent<UiItemBase>();

			// The lambda reads OnShowComplete when it fires, so listeners added after Awake still
			// receive the relay.
			if (uiItem != null)
				uiItem.OnShowComplete += () => OnShowComplete?.Invoke();
		}

		public virtual void SetupVisual()
		{
			var layoutGroup = GetComponent<LayoutGroup>();
			if (layoutGroup != null)
				layoutGroup.enabled = true;

			var contentSizeFitter = GetComponent<ContentSizeFitter>();
			if (contentSizeFitter != null)
				contentSizeFitter.enabled = true;

			// The rebuild runs right after the layout components are enabled, so sizes are correct
			// in the same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
		}

		[ContextMenu("Show")]
		public void Show()
		{
			// Resetting to hidden first makes the show animation start from the hidden state, even
			// if the item was already visible.
			if (uiItem != null)
				uiItem.SetInstantVisibility(false);
			
			if (uiItem != null)
				uiItem.SetVisibility(true);
			else
				gameObject.SetActive(true);
		}

		[ContextMenu("Hide")]
		private void TestHide()
		{
			Hide(null);
		}

		public void Hide(Action<LandingComponentBase> onHideComplete)
		{
			if (uiItem != null)
			{
				// The handler removes itself when it runs, so each callback is invoked only once.
				Action handler = null;
				handler = () =>
				{
					uiItem.OnHideComplete -= handler;
					onHideComplete?.Invoke(this);
				};
				uiItem.OnHideComplete += handler;
				uiItem.SetVisibility(false);
			}
			else
			{
				// Without a UiItem, the hide waits one frame via CallLater, so onHideComplete is
				// never invoked synchronously from inside Hide.
				StartCoroutine(CallLater(() =>
				{
					gameObject.SetActive(false);

					onHideComplete?.Invoke(this);
				}));
			}
		}

		private IEnumerator CallLater(Action call)
		{
			yield return null;
			call?.Invoke();
		}

		public void RedoLayout()
		{
			LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
		}

		public void SetItemActive(UiItemBase item, bool active, bool animate = true)
		{
			if (item == null)
				return;

			// Inactive items are flagged to be skipped by the sequence. With animate false,
			// activating only clears the flag and leaves visibility unchanged, while deactivating
			// hides at once.
			item.IgnoreInSequence = !active;
			if (animate)
				item.SetVisibility(active);
			else
			{
				if (!active)
					item.SetInstantVisibility(active);
			}
		}
		
		public void SetInteractionEnabled(bool interactable)
		{
			gameObject.GetComponent<CanvasGroup>(true).interactable = interactable;
		}

		protected virtual void EnableView(bool isEnabled)
		{
			gameObject.GetComponent<CanvasGroup>(true).blocksRaycasts = isEnabled;
		}
	}
}
