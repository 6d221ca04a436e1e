/*
 * Runs the narration reading corner: it loads a book from an asset bundle, lets the reader pick a
 * reading mode, and shows the book with text, audio and thumbnails. Load reads index.xml to learn
 * which modes exist, shows only the matching setup buttons, and then builds pages, fonts, text,
 * thumbnails and audio in a fixed order before revealing the setup view. Choosing a mode
 * configures the pause/play button, the settings button and the slow-narration toggle, then
 * switches to the book view. Page sprites and text are loaded lazily: pages 0 to 3 during Load,
 * then the spreads two pages ahead and behind on each flip. Moving between the setup, settings and
 * book views pauses the text component and records whether audio was playing, so it can be resumed
 * on return.
 */
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Anchors;
using JalvaNor.Penguin.UI.Scripts.Components;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.NarrationCorner
{
    public class NarrationCornerView : BaseBookCorner
    {
        public enum ReadMode
        {
            Narrate,
            DIYWithHelp,
            DIY,
            /// <summary>
            /// DIYNoHelp is an alias with the same value as DIY, so any check against DIY also
            /// matches it.
            /// </summary>
            DIYNoHelp = DIY
        }

        [SerializeField] private BookViewText textComponent;

        [Header("Setup")]
        [SerializeField] private UiItemBase setupView;
        [Space(5)]
        [SerializeField] private Button narrateButton;
        [SerializeField] private Button diyWithHelpButton;
        [SerializeField] private Button diyButton;
        [SerializeField] private UiItemSequence setupControlsSequence;

        [Header("Settings")]
        [SerializeField] private UIPenguinToggleAnchor slowReadAnchor;
        [SerializeField] private GameObject[] slowReadAndDivider;
        [SerializeField] private RectTransform colorToggleGroup;
        [SerializeField] private Platypus.Util.ColorReference[] highlightColors;

        private XmlDocument indexDoc;

        [SerializeField] private Button btnReturnToSetupView;
        [SerializeField] private Button btnCloseBookView;
        [SerializeField] private BookViewThumbnails thumbnailComponent;
        [SerializeField] private GameObject colorTogglePrefab;

        [Space(5)]
        [SerializeField] private UIAnchor leftPageBookmarkAnchor;
        [SerializeField] private UIAnchor rightPageBookmarkAnchor;

        /// <summary>
        /// This is set when the settings view opens and read when the book view is shown again, to
        /// decide whether to resume narration.
        /// </summary>
        private bool previousPlayState;

        [SerializeField] private Camera renderCamera;
        [SerializeField] private RectTransform renderCanvasTransform;
        /// <summary>
        /// Rendered page sprites are keyed by page index; RenderAndCachePage returns early for an
        /// index that is already present.
        /// </summary>
        private Dictionary<int, Sprite> renders = new Dictionary<int, Sprite>();

        public ReadMode CurrentReadMode { get; private set; }

        private int CurrentLeftPage
        {
            get
            {
                // Converts BookPro's paper counter to the left page index of the open spread:
                // paper 1 gives 0, and paper 3 gives 4.
                return (bookViewComponent.BookPro.currentPaper * 2) - 2;
            }
        }

        protected override string ReferenceWidth { get; } = "reference-page-width";
        protected override string ReferenceHeight { get; } = "reference-page-height";
        protected override int FirstPageForUIArrows { get; } = 3;
        protected override int FirstPageForResetButton { get; } = 1;

        protected override void Awake()
        {
            base.Awake();

            // All mode buttons start hidden; Load activates only those whose mode is listed in
            // index.xml.
            narrateButton.gameObject.SetActive(false);
            diyWithHelpButton.gameObject.SetActive(false);
            diyButton.gameObject.SetActive(false);
        }

        public override void Initialize(UI.Views.ViewData vd)
        {
            base.Initialize(vd);

            bookViewComponent.Initialize(vd);
            audioComponent.Initialize();
            textComponent.Initialize();
            thumbnailComponent.Initialize();

            btnReturnToSetupView.onClick.AddListener(new UnityEngine.Events.UnityAction(ShowSetupView));
            btnCloseBookView.onClick.AddListener(new UnityEngine.Events.UnityAction(OnBackPressed));
            // Scrolling the thumbnail strip counts as activity and resets the UI idle timer.
            thumbnailComponent.CulledScrollRect.onValueChanged.AddListener(new UnityEngine.Events.UnityAction<Vector2>((Vector2 nope) => { ResetUITimer(); }));

            var leftEmptyPage = bookViewComponent.CreateEmptyPage();
            var rightEmptyPage = bookViewComponent.CreateEmptyPage();
            leftEmptyPage.SetActive(false);
            rightEmptyPage.SetActive(false);

            var book = bookViewComponent.BookPro;
            // Each flip loads the spread two pages ahead and the spread two pages behind the new
            // left page. CurrentLeftPage is read when the flip fires, so a left page of 4 loads
            // pages 6 and 7, and 2 and 3.
            book.OnFlip.AddListener(() => StartCoroutine(LoadAndSetSpreadSpritesAndText(CurrentLeftPage + 2)));
            book.OnFlip.AddListener(() => StartCoroutine(LoadAndSetSpreadSpritesAndText(CurrentLeftPage - 2)));
            book.OnFlip.AddListener(ToggleUIArrowVisibility);

            // Every item revealed by the setup sequence plays a pop sound.
            setupControlsSequence.OnEachShowInSequence += () => AudioManager.Instance.PlayAudio(Sounds.Instance.PopIn);

            leftPageBookmarkAnchor.gameObject.SetActive(false);
            rightPageBookmarkAnchor.gameObject.SetActive(false);
        }

        private void ShowSetupView()
        {
            StartCoroutine(ShowSetupViewRoutine());
        }

        private IEnumerator ShowSetupViewRoutine()
        {
            textComponent.Pause();
            yield return ShowAndWaitForAnimation(true, setupView);
            bookView.SetInstantVisibility(false);
        }

        public override void OnBackPressed()
        {
            // Back is ignored while the loader is shown or animating, so the corner cannot be left
            // in the middle of loading.
            if (loader.Visible || loader.Animating)
            {
                return;
            }

            base.OnBackPressed();
        }

        protected override IEnumerator Load()
        {
            // Wait until the Show animation is done
            ShowLoadingState(true);
            // The loading overlay's show animation must finish before the content is made visible
            // and loading starts.
            yield return new WaitWhile(() => loader.Animating);

            content.SetInstantVisibility(true);
            // base.Load runs before assetBundle is read below.
            yield return base.Load();

            var indexXmlReq = assetBundle.LoadAssetAsync<TextAsset>("index.xml");
            yield return indexXmlReq;

            var indexXml = indexXmlReq.asset as TextAsset;
            indexDoc = new XmlDocument();
            indexDoc.LoadXml(indexXml.text);
            XmlNodeList modeNodes = indexDoc.SelectNodes("//mode");

            // An index with no mode elements gives an empty list, so the loop does nothing and
            // every mode button stays hidden.
            if (modeNodes == null)
            {
                CatchError("Failed to load modes from index.xml.");
                yield break;
            }


            bool containsNarration = false;
            bool containsDiyWithHelp = false;

            for (int i = 0; i < modeNodes.Count; i++)
            {
                var attributes = modeNodes[i].Attributes;

                if (attributes != null)
                {
                    // Any type value other than narrate, diy_withhelp or diy is ignored.
                    var typeAttribute = attributes["type"];

                    if (typeAttribute.Value.Equals("narrate"))
                    {
                        SetupButton(narrateButton, ReadMode.Narrate);
                        containsNarration = true;
                    }
                    else if (typeAttribute.Value.Equals("diy_withhelp"))
                    {
                        SetupButton(diyWithHelpButton, ReadMode.DIYWithHelp);
                        containsDiyWithHelp = true;
                    }
                    else if (typeAttribute.Value.Equals("diy"))
                    {
                        SetupButton(diyButton, ReadMode.DIY);
                    }
                }
            }

            // This is true only when narration exists without a help mode. For example, narrate
            // plus diy gives true, while narrate plus diy_withhelp gives false.
            textComponent.NarrationAudioExistsWithoutData = containsNarration && !containsDiyWithHelp;

            // The buttons are hidden at once so the sequence can animate them in at the end of
            // Load.
            setupControlsSequence.SetInstantVisibility(false);

            yield return textComponent.LoadFonts(assetBundle, indexDoc);

            XmlNode pagesNode = indexDoc.SelectSingleNode("//pages");

            if (pagesNode == null)
            {
                CatchError("The narration corner's index.xml did not contain a pages element");
                yield break;
            }

            // The text of the pages element is the asset path of a second XML document that lists
            // the pages.
            var pagesXmlRequest = assetBundle.LoadAssetAsync<TextAsset>(pagesNode.InnerText);
            yield return pagesXmlRequest;

            if (pagesXmlRequest.asset == null)
            {
                CatchError("Failed to load " + pagesNode.InnerText + " element");
                yield break;
            }

            var pagesXml = pagesXmlRequest.asset as TextAsset;
            var pagesXmlDoc = new XmlDocument();
            pagesXmlDoc.LoadXml(pagesXml.text);
            var pageListNode = pagesXmlDoc.SelectSingleNode("//pages");

            // The image nodes come from GetPageImageNodeList, which this class overrides.
            yield return SetImageNodeList(pageListNode);

            CreatePlaceholderPages(false);

            yield return bookViewComponent.SetPages(pages, 1, 1, 2);

            yield return textComponent.Load(assetBundle, indexDoc);

            // The "//thumbnail" path starts at the document root, so it collects every thumbnail
            // in the pages document, not only those under pageListNode.
            var thumbnailPathNodeList = pageListNode.SelectNodes("//thumbnail");
            thumbnailComponent.ThumbnailPaths = thumbnailPathNodeList;
            yield return thumbnailComponent.Load(assetBundle, indexDoc);

            yield return textComponent.LoadAudio(assetBundle);

            // Only the first two spreads (indices 0 to 3) are filled during Load; other pages are
            // filled by the flip listeners.
            for (int i = 0; i <= 3; i++)
            {
                yield return LoadAndSetPageSpriteAndText(i);
            }

            ToggleUIArrowVisibility();
            content.SetVisibility(true);
            bookView.SetInstantVisibility(false);
            setupView.SetInstantVisibility(true);
            ShowLoadingState(false);

            // Waiting for the loader's hide animation lets the setup buttons animate in only after
            // the overlay is gone.
            yield return new WaitWhile(() => loader.Animating);
            setupControlsSequence.SetVisibility(true);
        }

        private void SetupButton(Button btn, ReadMode mode)
        {
            btn.gameObject.SetActive(true);
            // Only buttons enabled here take part in the setup sequence animation.
            btn.GetComponent<UiItem>().IgnoreInSequence = false;

            btn.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
            {
                // The view switch starts first; the analytics event then records the chosen mode
                // under a fixed label.
                StartCoroutine(SetReadModeAndShowBookView(mode));

                switch (mode)
                {
                    case ReadMode.DIY:
                        Util.PenguinAnalytics.Custom(
                            "read_avi_mode", new Dictionary<string, object>() { { "mode", "read" } });
                        break;

                    case ReadMode.DIYWithHelp:
                        Util.PenguinAnalytics.Custom(
                            "read_avi_mode", new Dictionary<string, object>() { { "mode", "read_with_help" } });
                        break;

                    case ReadMode.Narrate:
                        Util.PenguinAnalytics.Custom(
                            "read_avi_mode", new Dictionary<string, object>() { { "mode", "narrate" } });
                        break;

                    default:
                        Util.PenguinAnalytics.Custom(
                            "read_avi_mode", new Dictionary<string, object>() { { "mode", "other" } });
                        break;
                }
            }));
        }

        private IEnumerator SetReadModeAndShowBookView(ReadMode mode)
        {
            CurrentReadMode = mode;

            // The pause/play button exists only in Narrate mode, and it is dropped from the show
            // sequence whenever it is inactive.
            audioComponent.ButtonPausePlay.gameObject.SetActive(mode == ReadMode.Narrate);
            audioComponent.ButtonPausePlay.GetComponent<UiItem>().IgnoreInSequence = !audioComponent.ButtonPausePlay.gameObject.activeSelf;

            // Settings view is not available in diy mode
            btnShowSettings.gameObject.SetActive(!(mode == ReadMode.DIY));
            btnShowSettings.GetComponent<UiItem>().IgnoreInSequence = !btnShowSettings.gameObject.activeSelf;

            // Possibly toggle off narrate slowly setting toggle
            for (int i = 0; i < slowReadAndDivider.Length; i++)
            {
                // The slow-narration toggle and its divider appear only in Narrate mode, and only
                // when both narration speeds are available.
                slowReadAndDivider[i].gameObject.SetActive((mode == ReadMode.Narrate) && textComponent.BothNarrationModesExists);
            }

            bookViewComponent.BookPro.UpdatePages();

            BackgroundTapped();
            yield return ShowBookViewRoutine();
            // This runs only after the book view has finished showing, so the current page's text
            // state is set up with the view visible.
            textComponent.OnFlipComplete();
        }

        protected override IEnumerator ShowBookViewRoutine()
        {
            controlsUi.SetInstantVisibility(true);
            ResetUIIdle();

            // The transition depends on where the user is coming from: the settings overlay or the
            // setup screen.
            if (settingsView.gameObject.activeSelf)
            {
                bookView.SetInstantVisibility(true);
                yield return ShowAndWaitForAnimation(false, settingsView);
            }
            else if (setupView.gameObject.activeSelf)
            {
                bookView.SetInstantVisibility(true);
                settingsView.SetInstantVisibility(false);
                yield return ShowAndWaitForAnimation(false, setupView);

                // Words become clickable only in DIY-with-help mode. This is applied only when
                // coming from setup, because the mode can change only there.
                textComponent.ForAllText(delegate (ClickableWord word)
                {
                    word.ClickZone.Interactable = textComponent.InDIYWithHelpMode;
                });
            }

            // The icon shows play if narration was paused before. To resume, the button is first
            // marked paused, and then its click is invoked so the button's own handler starts
            // playback.
            audioComponent.SetPlaySprite(!previousPlayState);
            if (previousPlayState) // if previous state was to play, start playing audio again
            {
                audioComponent.SetPauseButton(true);
                audioComponent.ButtonPausePlay.onClick.Invoke();
            }
        }

        protected override IEnumerator ShowSettingsViewRoutine()
        {
            // The play state is captured before pausing; otherwise it would always read as paused.
            previousPlayState = !BookViewSettings.IsPaused;
            textComponent.Pause();
            yield return ShowAndWaitForAnimation(true, settingsView);

            bookView.SetInstantVisibility(false);
        }

        protected override void InitializeSettings()
        {
            SetupPenguinToggle(slowReadAnchor, BookViewSettings.Narration.UseSlowNarration, (isOn) =>
            {
                // Current narration stops before the speed setting changes.
                textComponent.Stop();
                BookViewSettings.Narration.UseSlowNarration = isOn;
            });

            var colorToggleGroupComponent = colorToggleGroup.GetComponent<ToggleGroup>();
            for (int i = 0; i < highlightColors.Length; i++)
            {
                var colorToggleGameobject = Instantiate(colorTogglePrefab, colorToggleGroup);


                var color = (Color)highlightColors[i];
                var colorToggle = colorToggleGameobject.GetComponent<ColorToggle>();
                colorToggle.TextComponent = textComponent;
                colorToggle.SetColorToggle(color, colorToggleGroupComponent);
                // The loop index is copied because the lambda would otherwise capture the shared
                // loop variable and see its final value.
                var childIndex = i;

                colorToggle.AddListener(() =>
                {
                    // The selection sound plays only when the chosen colour actually changes.
                    if (BookViewSettings.Narration.HighlightColor != childIndex)
                    {
                        AudioManager.Instance.PlayAudio(Audio.Sounds.Instance.SelectColour);
                    }

                    BookViewSettings.Narration.HighlightColor = childIndex;
                });
            }

            // Toggles are instantiated in the same order as highlightColors, so the saved colour
            // index is also the child index of its toggle.
            var toggle = colorToggleGroup.GetChild(BookViewSettings.Narration.HighlightColor).GetComponent<ColorToggle>();
            toggle.SetAsCurrentColor();
        }

        protected override XmlNodeList GetPageImageNodeList(XmlNode pageListNode)
        {
            // The "//image" path starts at the document root and collects every image element in
            // the pages document.
            return pageListNode.SelectNodes("//image");
        }

        public IEnumerator LoadAndSetSpreadSpritesAndText(int page)
        {
            yield return LoadAndSetPageSpriteAndText(page);
            yield return LoadAndSetPageSpriteAndText(page + 1);
        }

        private IEnumerator LoadAndSetPageSpriteAndText(int index)
        {
            // Indices are skipped if they are negative or if the page one beyond them would not
            // exist. For example, with 10 pages only indices 0 to 7 are loaded.
            if (index + 2 >= pages.Count || index < 0) yield break;

            // Book pages are offset by one from text page indices, so text page 0 is shown on
            // pages[1].
            var sprite = pages[index + 1];
            yield return LoadAndSetPageSprite(index, sprite);
            SetPageText(index, sprite);
        }

        private void SetPageText(int index, BookPage page)
        {
            if (index >= textComponent.PageList.Count)
            {
                return;
            }

            // The page's child count includes its image, which is subtracted here.
            int textLength = page.transform.childCount - 1; // subtract one to remove page image gameobject in count

            int narratedTextCount = textComponent.PageList[index].WordDatas.Count(data => data.Narrate);
            int numIconsOnPage = 2;

            // Words are rebuilt only for a narrated page that has at least as many narrated words
            // as its existing text children plus two icons. For example, a page with 3 children
            // (textLength 2) needs at least 4 narrated words.
            if (textComponent.PageList[index].Narrate && narratedTextCount >= textLength + numIconsOnPage)
            {
                // Clean the dictionary if we're creating text
                if (textComponent.PageDictionary.ContainsKey(index))
                {
                    textComponent.PageDictionary.Remove(index);
                }

                for (int i = 0; i < textComponent.PageList[index].WordDatas.Count; i++)
                {
                    var textPanel = page.transform as RectTransform;
                    textComponent.SetWord(textPanel, textComponent.PageList[index].Size, textComponent.PageList[index].WordDatas[i], index);
                }
            }
            // Nothing to narrate here
            else
            {
                // On a page with nothing to narrate, existing clickable words are moved to the
                // back of the list instead of being rebuilt.
                if (textComponent.PageDictionary.ContainsKey(index))
                {
                    foreach (var entry in textComponent.PageDictionary[index].Values)
                    {
                        textComponent.MoveClickableWordToBackOfList(entry.ClickableWord);
                    }
                }
            }
        }

        private void RenderAndCachePage(int index)
        {
            if (renders.ContainsKey(index))
            {
                return;
            }

            var bookViewRect = (bookView.transform as RectTransform).rect;
            // The off-screen render canvas is sized to match the book view, so a page rendered
            // there keeps its on-screen dimensions.
            renderCanvasTransform.sizeDelta = new Vector2(bookViewRect.width, bookViewRect.height);
            renderCanvasTransform.localScale = Vector2.one;
            renderCanvasTransform.localPosition = Vector2.one;

            var targetRenderPage = bookViewComponent.PageList[index].transform as RectTransform;

            StartCoroutine(RenderPage(targetRenderPage, index));
        }

        private IEnumerator RenderPage(RectTransform targetRect, int index)
        {
            // The page's parent, scale, position and offsets are saved so the page can be put back
            // exactly after rendering.
            var viewParent = targetRect.parent as RectTransform;
            var viewSpaceScale = targetRect.localScale;
            var viewSpacePosition = targetRect.localPosition;
            var offsetMinInit = targetRect.offsetMin;
            var offsetMaxInit = targetRect.offsetMax;

            // The temporary render target matches the page rect in whole pixels and has no depth
            // buffer.
            RenderTexture tempRT = new RenderTexture((int)targetRect.rect.width, (int)targetRect.rect.height, 0, RenderTextureFormat.ARGB32);
            renderCamera.targetTexture = tempRT;

            // Rendering and pixel reads happen at the end of the frame, after the frame's UI has
            // been laid out.
            yield return new WaitForEndOfFrame();

            RenderTexture.active = tempRT;

            targetRect.SetParent(renderCanvasTransform);
            targetRect.gameObject.SetActive(true);

            targetRect.localScale = Vector3.one;

            // After reparenting, the page is centred and both offsets are shifted left by half its
            // width.
            var offsetVector = new Vector2(-targetRect.rect.width / 2, 0);

            targetRect.localPosition = Vector3.zero;

            targetRect.offsetMin = offsetVector;
            targetRect.offsetMax = offsetVector;

            renderCamera.Render();

            Texture2D tex = new Texture2D(tempRT.width, tempRT.height, TextureFormat.RGB24, false);
            // ReadPixels copies from RenderTexture.active, which was set to tempRT above.
            tex.ReadPixels(targetRect.rect, 0, 0);
            tex.Apply(false);

            var sprite = Sprite.Create(tex, new Rect(0, 0, tempRT.width, tempRT.height), Vector2.zero);

            // Add throws on a duplicate key; RenderAndCachePage checks the cache before starting
            // this routine.
            renders.Add(index, sprite);

            // The page returns to its original parent inactive, and its saved transform values are
            // restored.
            targetRect.SetParent(viewParent);
            targetRect.gameObject.SetActive(false);

            targetRect.localScale = viewSpaceScale;
            targetRect.localPosition = viewSpacePosition;

            targetRect.offsetMin = offsetMinInit;
            targetRect.offsetMax = offsetMaxInit;

            // The camera and the active render target are cleared before the temporary texture is
            // destroyed.
            renderCamera.targetTexture = null;
            RenderTexture.active = null;
            DestroyImmediate(tempRT);
        }
    }
}
