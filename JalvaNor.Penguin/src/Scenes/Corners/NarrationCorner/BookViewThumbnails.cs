    /*
     * Builds a horizontally scrolling strip of two-page spread thumbnails from an XML list of page
     * image paths, and lets a tap on a thumbnail jump the book straight to that spread. Initialize
     * hooks the book's flip event and the corner's control fade-in so that both re-highlight the
     * current spread and scroll it into view, and Load then creates one thumbnail per pair of
     * paths. The page number a thumbnail carries, the book's page numbering and the thumbnail list
     * index are kept in step by fixed arithmetic in SetPage and GetCurrentPage. The file also
     * holds a word that restarts narration audio when clicked in help mode, a colour toggle that
     * sets the text highlight colour, and a parser for a narration XML node.
     */
    using System;
    using JalvaNor.Penguin.Audio;
    using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
    using JalvaNor.Penguin.Source.Managers;
    using JalvaNor.Penguin.UI.Scripts.Components;
    using JalvaNor.Penguin.Util;
    using System.Collections;
    using System.Collections.Generic;
    using System.Xml;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    namespace JalvaNor.Penguin.Scenes.Corners.NarrationCorner
    {
        public class BookViewThumbnails : BookViewComponent
        {
            [SerializeField] private ScrollRectWithCulling scrollRect;
            public XmlNodeList ThumbnailPaths;

            [SerializeField] private GameObject    thumbnailPrefab;
            [SerializeField] private ToggleGroup   toggleGroup;
            [SerializeField] private NarrationCornerView corner;
            public ScrollRectWithCulling CulledScrollRect => scrollRect;

            public static Toggle CurrentActiveToggle { get; set; }

            private void Start()
            {
                // While the user drags, the strip may move past its ends, and the elastic bounds
                // are restored only once the fling has slowed down.
                var beginDragEvent = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
                beginDragEvent.callback.AddListener(
                    (eventData) => { scrollRect.movementType = ScrollRect.MovementType.Unrestricted; });

                var endDragEvent = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
                endDragEvent.callback.AddListener(
                    (eventData) =>
                    {
                        StartCoroutine(WaitForVelocityToSettleDown(
                            () => { scrollRect.movementType = ScrollRect.MovementType.Elastic; }));
                    });

                // The scroll rect's GameObject must already carry an EventTrigger, or adding the
                // two entries fails.
                var trigger = scrollRect.gameObject.GetComponent<EventTrigger>();
                trigger.triggers.Add(beginDragEvent);
                trigger.triggers.Add(endDragEvent);

                if (scrollRect.content.childCount <= 0)
                    return;

                // Destroy takes effect at the end of the frame, so the children keep their
                // positions and stepping through them by index reaches every one.
                for (var i = 0; i < scrollRect.content.childCount; i++)
                    Destroy(scrollRect.content.GetChild(i).gameObject);
            }

            /// <summary>
            /// Polls every quarter second until the horizontal speed drops below 0.125, then runs
            /// the callback once.
            /// </summary>
            private IEnumerator WaitForVelocityToSettleDown(Action isDone)
            {
                while (Math.Abs(scrollRect.velocity.x) >= 0.125f)
                    yield return new WaitForSeconds(.25f);

                isDone?.Invoke();
            }


            public override void Initialize()
            {
                // OnFlip fires both for real flips and for the jumps made in SetPage, so every
                // page change reaches OnFlipComplete.
                bookViewComponent.BookPro.OnFlip.AddListener(OnFlipComplete);
                corner.BeginFadingInControls += Restart;
            }

            private void Restart()
            {
                HighlightCurrentPage();
            }

            public override IEnumerator Load(AssetBundle assetBundle, XmlDocument doc)
            {
                yield return base.Load(assetBundle, doc);

                // Each odd path index i closes a pair of paths (i-1, i), and pageIndex counts
                // spreads from 1. With 5 paths, i=1 gives page 1 (paths 0 and 1) and i=3 gives
                // page 2 (paths 2 and 3).
                for (var i = 1; i < ThumbnailPaths.Count; i += 2)
                {
                    var pageIndex = (i + 1) / 2;
                   var pageObject = CreateSpreadThumbnail(pageIndex);

                   thumbnails.Add(pageObject);
                   // The texture routine is stored on the thumbnail and not started here. Its
                   // index is the 0-based position in the thumbnails list.
                   pageObject.LoadTextureRoutine = LoadThumbnailTexture(assetBundle, thumbnails.Count - 1);
                }

                // An odd path count leaves one page without a partner. With 5 paths this makes
                // page 3 from path 4 alone, with its right half painted black and no right texture
                // loaded.
                if (ThumbnailPaths.Count % 2 != 0)
                {
                    var pageIndex = (ThumbnailPaths.Count + 1) / 2;
                    var spreadObject = CreateSpreadThumbnail(pageIndex);

                    thumbnails.Add(spreadObject);
                    spreadObject.LoadTextureRoutine = LoadThumbnailTexture(assetBundle, thumbnails.Count - 1, true);
                    spreadObject.RightPage.color = Color.black;
                }

                // Waiting until the end of the frame lets the new children be laid out before the
                // strip is reset to its left end.
                yield return new WaitForEndOfFrame();
                scrollRect.horizontalNormalizedPosition = 0;
            }

            private readonly List<SpreadThumbnail> thumbnails = new List<SpreadThumbnail>();

            private SpreadThumbnail CreateSpreadThumbnail(int pageIndex)
            {
                var                             go       = Instantiate(thumbnailPrefab);
                var thumbnail = go.GetComponent<SpreadThumbnail>();
                // The closure keeps this thumbnail's 1-based spread number, so a tap always jumps
                // to the same spread.
                thumbnail.Set(toggleGroup, () =>
                {
                    StartCoroutine(SetPage(pageIndex));
                    AudioManager.Instance.PlayAudio(Sounds.Instance.ButtonTap);
                });

                var pageTransform = go.transform;
                pageTransform.SetParent(scrollRect.content);
                pageTransform.localScale = Vector3.one;
                // The thumbnail is registered for culling under its RectTransform's instance ID.
                // The cast requires the prefab root to be a RectTransform.
                CulledScrollRect.Cullables.Add(((RectTransform) pageTransform).GetInstanceID(), thumbnail);

                return thumbnail;
            }


            private System.Collections.IEnumerator SetPage(int pageIndex)
            {
                // A thumbnail tap turns automatic flipping off, even when the jump below is then
                // skipped because the book is still moving.
                bookViewComponent.AllowAutoFlipping = false;

                if (bookViewComponent.BookPro.IsTweening || bookViewComponent.BookPro.IsBeingFlipped)
                    yield break;

                // Raycasts stay off while the spread loads, so no other UI can be used in the
                // meantime. The first page of spread n is 2n-2, so spread 1 gives page 0 and
                // spread 3 gives page 4.
                corner.GraphicRaycaster.enabled = false;
                yield return corner.LoadAndSetSpreadSpritesAndText(pageIndex * 2 - 2);


                // Setting the paper and then invoking OnFlip runs the same listeners as a real
                // flip, which also re-highlights the thumbnail.
                bookViewComponent.BookPro.CurrentPaper = pageIndex;
                bookViewComponent.BookPro.OnFlip.Invoke();
                bookViewComponent.BookPro.UpdatePages();

                corner.ResetUITimer();

                // Input is restored only if the corner has not asked for raycasts to stay off.
                if (!corner.KeepRaycasterDisabled)
                    corner.GraphicRaycaster.enabled = true;
            }

            private static Sprite ConvertToSprite(Texture2D tex)
            {
                // Uses the whole texture, with the pivot at the bottom-left corner.
                return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
            }

            protected override void OnBeginFlip()
            {
            }

            protected override void OnTween(float progress)
            {
            }

            protected override void OnCancelFlip()
            {
            }

            public override void OnFlipComplete()
            {
                HighlightCurrentPage();
            }

            private void HighlightCurrentPage()
            {
                // The range check drops page numbers that fall outside the strip, such as
                // CurrentPage 0, which maps to -1.
                var currPage = GetCurrentPage();
                if (currPage < 0 || currPage >= thumbnails.Count) return;
                thumbnails[currPage].Highlight();

                SetScrollRectToThumbnailIndex(currPage);
            }

            private int GetCurrentPage()
            {
                // Integer division maps book pages to thumbnail indices. Pages 2 and 3 give 0, and
                // pages 4 and 5 give 1.
                return (bookViewComponent.CurrentPage - 2) / 2;
            }

            /// <summary>
            /// Moves the thumbnail strip so that the given thumbnail comes into view
            /// </summary>
            private void SetScrollRectToThumbnailIndex(int thumbnailIndex)
            {
                // This is the thumbnail's offset from the content origin in the scroll rect's
                // space. If the thumbnail sits 400 units right of the origin, the content moves to
                // x = -400.
                var normalizedPosition = (Vector2) scrollRect.transform.InverseTransformPoint(scrollRect.content.position)
                                         - (Vector2) scrollRect.transform.InverseTransformPoint(thumbnails[thumbnailIndex].gameObject.transform.position);
                // Multiplying by Vector2.right keeps only the x offset and sets the content's
                // anchored y to 0.
                scrollRect.content.anchoredPosition = normalizedPosition * Vector2.right;
            }

            private IEnumerator LoadThumbnailTexture(AssetBundle bundle, int index, bool ignoreLastRight = false)
            {
                // Thumbnail index n reads paths 2n and 2n+1. Index 2 reads paths 4 and 5.
                var pageIndex = index * 2;

                var imageRequestLeftPage = bundle.LoadAssetAsync<Texture2D>(ThumbnailPaths[pageIndex].InnerText);
                yield return imageRequestLeftPage;

                AssetBundleRequest imageRequestRightPage = null;

                // For the unpaired last page there is no path at pageIndex + 1, so the right
                // request is skipped and a null right sprite is passed.
                if (!ignoreLastRight)
                {
                    imageRequestRightPage = bundle.LoadAssetAsync<Texture2D>(ThumbnailPaths[pageIndex + 1].InnerText);
                    yield return imageRequestRightPage;
                }

                var leftPage = ConvertToSprite(imageRequestLeftPage.asset as Texture2D);
                var rightPage = ignoreLastRight ? null : ConvertToSprite(imageRequestRightPage.asset as Texture2D);

                thumbnails[index].SetThumbnail(leftPage, rightPage);
            }
        }

        /// <summary>
        /// A word on the page that, when clicked, starts narration audio from that word. Its
        /// indices are set by whoever creates it, because the getters are private.
        /// </summary>
        public class ClickableWord : MonoBehaviour, IPointerClickHandler
        {
            [SerializeField] private ClickZone clickZone;
            [SerializeField] private RectTransform rectTransform;
            [SerializeField] private TMPro.TextMeshProUGUI text;
            public RectTransform RectTransform => rectTransform;
            public TMPro.TextMeshProUGUI Label => text;
            public ClickZone ClickZone => clickZone;
            public BookViewText TextComponent {private get; set;}
            public int PageListIndex {private get; set;}
            public int WordIndex {private get; set;}

            public void OnPointerClick(PointerEventData eventData)
            {
                // Clicks are ignored unless the text component is in its DIY-with-help mode.
                if (!TextComponent.InDIYWithHelpMode)
                    return;
                TextComponent.StartAudioFromWord(PageListIndex, WordIndex);
            }
        }

        /// <summary>
        /// A swatch in a toggle group that, when clicked, makes its colour the text highlight
        /// colour and refreshes the highlight.
        /// </summary>
        public class ColorToggle : MonoBehaviour
        {
            [SerializeField] private Image imageColorFill;
            [SerializeField] private ClickZone clickZone;
            [SerializeField] private Toggle toggle;
            public BookViewText TextComponent {private get; set;}

            private Color highlightColor;

            /// <summary>
            /// TextComponent must be assigned before this call, because a listener is bound to it
            /// here. Each call adds the listeners again.
            /// </summary>
            public void SetColorToggle(Color color, ToggleGroup group)
            {
                highlightColor = color;
                imageColorFill.color = color;
                toggle.group = group;
                // SetAsCurrentColor is added first, so the new colour is in place before the
                // highlight refresh runs.
                AddListener(SetAsCurrentColor);
                AddListener(TextComponent.UpdateCurrentNarrativeHighlight);
                toggle.isOn = false;
            }

            public void AddListener(UnityEngine.Events.UnityAction action)
            {
                clickZone.OnClick.AddListener(action);
            }

            public void SetAsCurrentColor()
            {
                TextComponent.HighlightColor = highlightColor;
                // Within a ToggleGroup, switching this toggle on switches the other swatches off.
                toggle.isOn                  = true;
            }
        }
        /// <summary>
        /// Holds a narration's speed, its audio and subtitle paths, and for multipart narrations
        /// matching lists of part paths.
        /// </summary>
        public class Narration
        {
            public List<string> AudioPartsList { get; } = new List<string>();
            public List<string> SubtitlePartsList { get; } = new List<string>();

            public int Speed => speed;
            public string AudioPath => audioPath;
            public string SubtitlePath => subtitlePath;
            public bool UseMultiPart = false;

            private int speed;
            private string audioPath;
            private string subtitlePath;

            public static Narration ParseFromXmlNode(XmlNode xmlNode)
            {
                var narration = new Narration();

                // The speed attribute is required. A missing attribute or a non-integer value
                // throws out of this method, since it is outside the try block.
                var speedAttribute = xmlNode.Attributes["speed"].Value;
                narration.speed = int.Parse(speedAttribute);

                // Audio and subtitle paths are null when the child element is absent.
                narration.audioPath    = xmlNode["audio"]?.InnerText;
                narration.subtitlePath = xmlNode["subtitle"]?.InnerText;
                
                
                var multipart = xmlNode.Attributes["multipart"];
                // Boolean.Parse accepts only "true" or "false", in any case, and throws on other
                // text such as "1".
                narration.UseMultiPart = multipart != null && Boolean.Parse(multipart.Value);

                if (!narration.UseMultiPart) return narration;

                try

                {
                    XmlNodeList multipartNodes = xmlNode["narration-part-list"]?.ChildNodes;
                    
                    for (var i = 0;
                        i < multipartNodes.Count;
                        i++)

                    {
                        // Each part adds one entry to both lists, null where a child is missing,
                        // so the same index gives a part's audio and subtitle.
                        narration.AudioPartsList.Add(multipartNodes[i]["audio"]?.InnerText);
                        narration.SubtitlePartsList.Add(multipartNodes[i]["subtitle"]?.InnerText);
                    }
                }
                catch (Exception e)
                {
                    // If the part list is missing, the error is logged and shown, and the
                    // narration is still returned with any parts already read.
                    PLog.Exception(e);
                    App.AppController.Instance.ShowExceptionDialog(e);
                }

                return narration;
            }
        }
    }
