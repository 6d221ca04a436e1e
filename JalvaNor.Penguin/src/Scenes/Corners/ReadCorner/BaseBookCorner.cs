/*
 * Base for a book-reading screen loaded from an asset bundle. Subclasses supply the page-list
 * attribute names, the first pages for the arrows and the reset, the settings setup and the
 * routines that switch between the book and settings views. From the index XML it reads and sorts
 * languages, sizes the book container, creates an even number of empty pages and later loads page
 * textures into them. The arrows and other controls fade out after five seconds without input, and
 * background taps, idle-reset buttons and page changes restart or toggle that countdown. During
 * arrow and view animations the GraphicRaycaster is turned off so taps can't land mid-transition,
 * and keepRaycasterDisabled holds it off for the whole arrow sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Model.Bundle;
using JalvaNor.Penguin.Scenes.Corners.NarrationCorner;
using JalvaNor.Penguin.Scenes.Corners.Shared;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.ReadCorner
{
	public abstract class BaseBookCorner : AssetBundleView
	{
		[Header("Buttons")]
		[Tooltip("Button on the background object to detect stray taps. These will cause the controls to fade back in.")]
		[SerializeField]
		protected ClickZone clickZoneBackground;

		/// <summary>
		/// Start gives each of these buttons a ResetUITimer listener, so tapping one pushes back
		/// the idle fade of the controls.
		/// </summary>
		[Tooltip("These buttons will reset the control fading timer")]
		[SerializeField]
		private Button[] btnsIdleReset;

		[SerializeField]
		protected Button btnCloseCorner;

		[SerializeField]
		public Button btnShowSettings;

		[SerializeField]
		protected Button btnCloseSettings;

		[Header("Views")]
		[SerializeField]
		protected UiItemBase content;

		[SerializeField]
		protected CornerLoader loader;

		[SerializeField]
		protected UiItemBase bookView;

		[SerializeField]
		protected BookView bookViewComponent;

		[SerializeField]
		protected UiItemBase settingsView;

		[Header("Book view components")]
		[SerializeField]
		protected BookViewAudio audioComponent;

		public UnityAction BeginFadingInControls;

		/// <summary>
		/// Alpha given to a toggle's linked CanvasGroups while the toggle is off; those groups are
		/// also made non-interactable.
		/// </summary>
		private const float DISABLED_PENGUIN_TOGGLE_TRANSPARENCY = 0.5f;

		/// <summary>
		/// Filled by SetLanguageList, which appends without clearing and then sorts with
		/// LanguageComparer.
		/// </summary>
		protected List<Language> languageList = new List<Language>();

		[Header("Controls")]
		[SerializeField]
		protected UiItemBase controlsUi;

		public GraphicRaycaster GraphicRaycaster;

		/// <summary>
		/// True while ToggleArrowsRoutine runs; WaitForUIAnimation and StopExistingArrowRoutine
		/// check it before touching the raycaster, so they don't re-enable input mid-sequence.
		/// </summary>
		private bool keepRaycasterDisabled;

		/// <summary>
		/// Seconds without input before Idle fades the controls out.
		/// </summary>
		private const float FADE_CONTROLS_DELAY = 5f;

		/// <summary>
		/// Seconds of frame time counted by Idle; ResetUITimer sets it back to zero, which also
		/// lengthens an Idle loop already running, since the loop reads this shared field.
		/// </summary>
		private float fadeTimer;

		protected List<BookPage> pages = new List<BookPage>();
		/// <summary>
		/// Page image elements from GetPageImageNodeList; a page index past its end gives null in
		/// LoadAndSetPageSprite, so placeholder pages beyond the image count stay blank.
		/// </summary>
		protected XmlNodeList pageImageNodeList;

		/// <summary>
		/// Names of the page-list attributes that SetContainerSize parses as integers.
		/// </summary>
		protected abstract string ReferenceWidth { get; }

		protected abstract string ReferenceHeight { get; }

		/// <summary>
		/// The left arrow is hidden while CurrentPage is at or below this value.
		/// </summary>
		protected abstract int FirstPageForUIArrows { get; }

		/// <summary>
		/// Page that the replay arrow flips back to.
		/// </summary>
		protected abstract int FirstPageForResetButton { get; }

		[Space(5f)]
		[Header("UI Arrows")]
		[SerializeField]
		private UiItem leftArrow;

		[SerializeField]
		private ClickZone leftArrowClickZone;

		[SerializeField]
		private UiItem rightArrow;

		[SerializeField]
		private ClickZone rightArrowClickZone;

		[SerializeField]
		private UiItem replayArrow;

		[SerializeField]
		private ClickZone replayArrowClickZone;

		/// <summary>
		/// Holds the Idle coroutine started by ResetUIIdle, so SafeStopHideRoutine can stop it
		/// before a new one starts.
		/// </summary>
		[Space(5f)]
		private Coroutine hideUiRoutine;

		private Coroutine arrowRoutine;

		public bool KeepRaycasterDisabled
		{
			get
			{
				return this.keepRaycasterDisabled;
			}
		}

		/// <summary>
		/// Index of the last page; an empty PageList gives -1, so every page counts as the last.
		/// </summary>
		private int LastPageForUIArrows
		{
			get
			{
				return this.bookViewComponent.PageList.Count - 1;
			}
		}

		protected abstract void InitializeSettings();

		/// <summary>
		/// Content and loader start hidden at once; the optional buttons are wired only when
		/// assigned, while the arrow click zones and leftArrow must be set.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			this.content.SetInstantVisibility(false);
			this.loader.SetInstantVisibility(false);
			if (this.btnCloseCorner != null)
			{
				this.btnCloseCorner.onClick.AddListener(new UnityAction(this.OnBackPressed));
			}
			if (this.btnShowSettings != null)
			{
				this.btnShowSettings.onClick.AddListener(new UnityAction(this.ShowSettingsView));
			}
			if (this.btnCloseSettings != null)
			{
				this.btnCloseSettings.onClick.AddListener(new UnityAction(this.ShowBookView));
			}
			this.leftArrowClickZone.OnClick.AddListener(new UnityAction(this.bookViewComponent.FlipLeftPage));
			this.rightArrowClickZone.OnClick.AddListener(new UnityAction(this.bookViewComponent.FlipRightPage));
			// Replay flips back to FirstPageForResetButton rather than to page zero.
			this.replayArrowClickZone.OnClick.AddListener(delegate()
			{
				this.bookViewComponent.FlipLeftPageBackToStart(FirstPageForResetButton);
			});
			// ToggleUIArrowVisibility shows the left arrow later, once CurrentPage passes
			// FirstPageForUIArrows.
			this.leftArrow.gameObject.SetActive(false);
		}

		protected override void Start()
		{
			base.Start();
			// InitializeSettings runs before the first idle countdown starts.
			this.InitializeSettings();
			// This first countdown is not stored in hideUiRoutine; it is pushed back only by
			// resets of fadeTimer.
			base.StartCoroutine(this.Idle());
			if (this.clickZoneBackground != null)
			{
				this.clickZoneBackground.OnClick.AddListener(new UnityAction(this.BackgroundTapped));
			}
			Button[] idleResetButtons = this.btnsIdleReset;
			for (int i = 0; i < idleResetButtons.Length; i++)
			{
				idleResetButtons[i].onClick.AddListener(new UnityAction(this.ResetUITimer));
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Lets assets loaded for this corner that nothing references any more be freed.
			Resources.UnloadUnusedAssets();
		}

		protected void ShowBookView()
		{
			base.StartCoroutine(this.ShowBookViewRoutine());
		}

		private void ShowSettingsView()
		{
			base.StartCoroutine(this.ShowSettingsViewRoutine());
		}

		protected override void ShowLoadingState(bool loading)
		{
			this.loader.SetVisibility(loading);
		}

		protected abstract IEnumerator ShowBookViewRoutine();

		protected abstract IEnumerator ShowSettingsViewRoutine();

		/// <summary>
		/// Input is blocked for the animation plus 0.2 seconds, and restored only if the arrow
		/// sequence isn't holding it off.
		/// </summary>
		private IEnumerator WaitForUIAnimation(UiItemBase item)
		{
			this.GraphicRaycaster.enabled = false;
			yield return new UiItemBase.WaitForAnimationToComplete(item);
			yield return new WaitForSeconds(0.2f);
			if (!this.KeepRaycasterDisabled)
			{
				this.GraphicRaycaster.enabled = true;
			}
			yield break;
		}

		/// <summary>
		/// Does nothing, and never calls isDone, when the item is already in the requested state.
		/// </summary>
		protected IEnumerator ShowAndWaitForAnimation(bool show, UiItemBase item, UnityAction isDone = null)
		{
			if (item.Visible == show)
			{
				yield break;
			}
			item.SetVisibility(show);
			yield return this.WaitForUIAnimation(item);
			if (isDone != null)
			{
				isDone();
			}
			yield break;
		}

		/// <summary>
		/// The listeners are invoked once with the initial value at the end, so addAction and the
		/// CanvasGroup dimming take effect at once; for example initValue false leaves each group
		/// non-interactable at alpha 0.5.
		/// </summary>
		protected PenguinToggle SetupPenguinToggle(UIPenguinToggleAnchor anchor, bool initValue, UnityAction<bool> addAction = null, CanvasGroup[] groups = null)
		{
			PenguinToggle penguinToggle = anchor.GetPrefabObject<PenguinToggle>();
			penguinToggle.isOn = initValue;
			if (addAction != null)
			{
				penguinToggle.onValueChanged.AddListener(addAction);
			}
			if (groups != null && groups.Length > 0)
			{
				penguinToggle.onValueChanged.AddListener(delegate(bool isOn)
				{
					foreach (CanvasGroup canvasGroup in groups)
					{
						canvasGroup.interactable = isOn;
						canvasGroup.alpha = (!isOn) ? DISABLED_PENGUIN_TOGGLE_TRANSPARENCY : 1f;
					}
				});
			}
			penguinToggle.onValueChanged.Invoke(penguinToggle.isOn);
			return penguinToggle;
		}

		protected void SetLanguageList(XmlDocument indexDoc)
		{
			// "//language" matches language elements anywhere in the document.
			XmlNodeList languageNodes = indexDoc.SelectNodes("//language");
			if (languageNodes != null)
			{
				for (int i = 0; i < languageNodes.Count; i++)
				{
					Language language = Language.ParseFromXmlNode(languageNodes[i]);
					this.languageList.Add(language);
				}
			}
			// The sort runs on every call, even when no nodes were found.
			this.languageList.Sort(new LanguageComparer());
		}

		/// <summary>
		/// Orders nulls first, then locales not in localeOrder, then known locales in array order;
		/// for example LOCALE_NL_NL (index 1) sorts before LOCALE_TR_TR (index 3). List.Sort is not
		/// stable, so unknown locales may land in any order among themselves.
		/// </summary>
		private class LanguageComparer : IComparer<Language>
		{
			private static readonly string[] localeOrder = new string[]
			{
				AppConstants.LOCALE_NL_BE.ToString(),
				AppConstants.LOCALE_NL_NL.ToString(),
				AppConstants.LOCALE_FR_BE.ToString(),
				AppConstants.LOCALE_TR_TR.ToString()
			};

			public int Compare(Language x, Language y)
			{
				if (x == null && y == null)
				{
					return 0;
				}
				if (x == null)
				{
					return -1;
				}
				if (y == null)
				{
					return 1;
				}
				// Locales are matched as strings against the ToString form of the AppConstants
				// values.
				int xIndex = Array.IndexOf<string>(LanguageComparer.localeOrder, x.Locale);
				int yIndex = Array.IndexOf<string>(LanguageComparer.localeOrder, y.Locale);
				if (xIndex < 0 && yIndex < 0)
				{
					return 0;
				}
				if (xIndex < 0)
				{
					return -1;
				}
				if (yIndex < 0)
				{
					return 1;
				}
				return xIndex.CompareTo(yIndex);
			}
		}

		protected IEnumerator SetImageNodeList(XmlNode pageListNode)
		{
			if (pageListNode.Attributes != null)
			{
				// A missing attribute comes back null, and the exception this raises in
				// SetContainerSize is caught and logged, leaving the container size unchanged.
				yield return this.SetContainerSize(pageListNode.Attributes[this.ReferenceWidth], pageListNode.Attributes[this.ReferenceHeight]);
			}
			this.pageImageNodeList = this.GetPageImageNodeList(pageListNode);
			yield break;
		}

		/// <summary>
		/// Only appends to pages, so a second call adds a second set.
		/// </summary>
		protected void CreatePlaceholderPages(bool startsUneven)
		{
			// evenTotal is true when the image count, plus one for a book that starts uneven, is even.
			bool evenTotal = (this.pageImageNodeList.Count + ((!startsUneven) ? 0 : 1)) % 2 == 0;
			int parityAdjustment = 0;
			if (startsUneven && evenTotal)
			{
				parityAdjustment = -1;
			}
			else if (!startsUneven && !evenTotal)
			{
				parityAdjustment = 1;
			}
			// Two extra pages are added, with a one-page adjustment so the total has the right
			// parity. Example: 5 images, not uneven: evenTotal is false, parityAdjustment is 1, so
			// 8 pages.
			int pageCount = this.pageImageNodeList.Count + 2 + parityAdjustment;
			// pageCount is even in every case: 4 images with startsUneven gives 6, 5 images with
			// startsUneven gives 5 + 2 - 1 = 6.
			for (int i = 0; i < pageCount; i++)
			{
				GameObject pageObject = this.bookViewComponent.CreateEmptyPage();
				this.pages.Add(pageObject.GetComponent<BookPage>());
			}
			// The total is odd for an odd image count without startsUneven or an even count with
			// it; with 5 images and 8 pages, the page at index 6 is tinted.
			if (!evenTotal)
			{
				this.pages[this.pages.Count - 2].Image.color = Color.black;
			}
		}

		protected IEnumerator LoadAndSetPageSprite(int index, BookPage bookPage)
		{
			// Pages that already have a sprite are skipped, so repeated calls don't reload them.
			if (bookPage.HasSprite)
			{
				yield break;
			}
			// XmlNodeList's indexer returns null for an index past the end, so placeholder pages
			// end the routine here.
			XmlNode pageNode = this.pageImageNodeList[index];
			if (pageNode == null)
			{
				yield break;
			}
			// The node's inner text is used as the asset name within the bundle.
			AssetBundleRequest imageLoader = this.assetBundle.LoadAssetAsync(pageNode.InnerText, typeof(Texture2D));
			yield return imageLoader;
			Texture2D texture = imageLoader.asset as Texture2D;
			// Sprite pivot is the bottom-left corner. A failed load gives a null texture, and
			// texture.width then throws.
			Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, (float)texture.width, (float)texture.height), new Vector2(0f, 0f));
			bookPage.SetSprite(sprite);
			yield break;
		}

		/// <summary>
		/// Both values are parsed before either is applied, so a bad width or height leaves the
		/// book container untouched.
		/// </summary>
		private IEnumerator SetContainerSize(XmlAttribute width, XmlAttribute height)
		{
			int containerHeight;
			int containerWidth;
			try
			{
				containerHeight = int.Parse(height.Value);
				containerWidth = int.Parse(width.Value);
			}
			catch (Exception)
			{
				PLog.Error("Failed to parse the reference-width or reference-height attribute of the page-list element.");
				yield break;
			}
			this.bookViewComponent.SetContainerSize(containerWidth, containerHeight);
			yield break;
		}

		protected virtual XmlNodeList GetPageImageNodeList(XmlNode pageListNode)
		{
			// "//page" starts from the document root, so it matches page elements anywhere in the
			// document, not only under pageListNode; subclasses can override it.
			return pageListNode.SelectNodes("//page");
		}

		/// <summary>
		/// With controls hidden and not on the last page, replay is marked hidden and no animation
		/// runs. On the last page the controls are forced visible and the stored idle hide is
		/// stopped; otherwise the idle countdown restarts.
		/// </summary>
		protected void ToggleUIArrowVisibility()
		{
			// The IgnoreInSequence flags tell the next arrow sequence which arrows to hide.
			bool onLastPage = this.bookViewComponent.CurrentPage >= this.LastPageForUIArrows;
			this.leftArrow.IgnoreInSequence = (this.bookViewComponent.CurrentPage <= this.FirstPageForUIArrows);
			this.rightArrow.IgnoreInSequence = onLastPage;
			if (!this.controlsUi.Visible)
			{
				if (onLastPage)
				{
					this.controlsUi.SetVisibility(true);
				}
				else
				{
					this.replayArrow.IgnoreInSequence = true;
					return;
				}
			}
			else if (onLastPage)
			{
				this.SafeStopHideRoutine();
				this.controlsUi.SetVisibility(true);
			}
			else
			{
				this.ResetUIIdle();
			}
			this.replayArrow.IgnoreInSequence = !onLastPage;
			// A running sequence is stopped first, so two sequences never animate the same arrows
			// at once.
			this.StopExistingArrowRoutine();
			this.arrowRoutine = base.StartCoroutine(this.ToggleArrowsRoutine());
		}

		/// <summary>
		/// Called just before a new sequence starts, and that sequence turns the raycaster off
		/// again and clears the flag when done.
		/// </summary>
		private void StopExistingArrowRoutine()
		{
			if (this.arrowRoutine == null)
			{
				return;
			}
			base.StopCoroutine(this.arrowRoutine);
			this.arrowRoutine = null;
			if (!this.KeepRaycasterDisabled)
			{
				this.GraphicRaycaster.enabled = false;
			}
		}

		/// <summary>
		/// The left arrow animates in parallel, while right and replay swap in order, one hidden
		/// before the other is shown, after which both are snapped to their final state.
		/// </summary>
		private IEnumerator ToggleArrowsRoutine()
		{
			this.GraphicRaycaster.enabled = false;
			// Set so that a WaitForUIAnimation finishing meanwhile doesn't turn input back on.
			this.keepRaycasterDisabled = true;
			base.StartCoroutine(this.SetArrowVisibility(this.leftArrow, null));
			if (this.rightArrow.IgnoreInSequence)
			{
				yield return this.SetArrowVisibility(this.rightArrow, new bool?(false));
				yield return this.SetArrowVisibility(this.replayArrow, new bool?(true));
				this.rightArrow.SetInstantVisibility(false);
				this.replayArrow.SetInstantVisibility(true);
			}
			else
			{
				yield return this.SetArrowVisibility(this.replayArrow, new bool?(false));
				yield return this.SetArrowVisibility(this.rightArrow, new bool?(true));
				this.replayArrow.SetInstantVisibility(false);
				this.rightArrow.SetInstantVisibility(true);
			}
			this.keepRaycasterDisabled = false;
			// The flag was just cleared, so this re-enables the raycaster.
			if (!this.KeepRaycasterDisabled)
			{
				this.GraphicRaycaster.enabled = true;
			}
			yield break;
		}

		/// <summary>
		/// With null visibility the item is toggled only when Visible equals IgnoreInSequence; for
		/// example IgnoreInSequence true and Visible true toggles it hidden, while a shown arrow
		/// that isn't ignored is left alone.
		/// </summary>
		private IEnumerator SetArrowVisibility(UiItem uiItem, bool? visibility = null)
		{
			if (visibility != null)
			{
				uiItem.SetVisibility(visibility.Value);
				yield return new WaitWhile(() => uiItem.Animating);
			}
			else
			{
				if (uiItem.IgnoreInSequence != !uiItem.Visible)
				{
					uiItem.SetVisibility(!uiItem.Visible);
				}
				yield return new WaitWhile(() => uiItem.Animating);
			}
			yield break;
		}

		/// <summary>
		/// Counts frame time up to FADE_CONTROLS_DELAY, about 300 frames at 60 fps, and each
		/// ResetUITimer call restarts the count.
		/// </summary>
		private IEnumerator Idle()
		{
			while (this.fadeTimer < FADE_CONTROLS_DELAY)
			{
				this.fadeTimer += Time.deltaTime;
				yield return null;
			}
			this.SafeStopHideRoutine();
			this.controlsUi.SetVisibility(false);
			yield break;
		}

		private void SafeStopHideRoutine()
		{
			if (this.hideUiRoutine != null)
			{
				base.StopCoroutine(this.hideUiRoutine);
			}
		}

		/// <summary>
		/// Showing the controls starts a fresh idle countdown; hiding them stops the stored one.
		/// </summary>
		protected void BackgroundTapped()
		{
			bool showControls = !this.controlsUi.Visible;
			this.controlsUi.SetVisibility(showControls);
			if (showControls)
			{
				this.ResetUIIdle();
			}
			else
			{
				this.SafeStopHideRoutine();
			}
		}

		public void ResetUITimer()
		{
			this.fadeTimer = 0f;
		}

		protected void ResetUIIdle()
		{
			this.ResetUITimer();
			this.SafeStopHideRoutine();
			this.hideUiRoutine = base.StartCoroutine(this.Idle());
		}

		/// <summary>
		/// Adds the action beside the flip listeners that Awake put on both arrow click zones; the
		/// replay zone is left out.
		/// </summary>
		protected void ArrowOnClickAddListener(UnityAction action)
		{
			this.leftArrowClickZone.OnClick.AddListener(action);
			this.rightArrowClickZone.OnClick.AddListener(action);
		}

		protected void CatchError(string formattableString)
		{
			PLog.Error(formattableString);
			AppController.Instance.ShowExceptionDialog(null);
		}
	}
}
