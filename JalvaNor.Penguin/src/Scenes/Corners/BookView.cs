/*
 * Lays out and drives a two-page book on top of BookPro. SetPages pairs BookPage objects into
 * Paper sheets, and SetContainerSize fits the book into its container while keeping a reference
 * aspect ratio. Flips go through PageFlipper with a fixed one-second duration. While a flip runs,
 * the book's own input and the graphic raycaster are switched off, and isPageFlipping blocks
 * further flips. Initialize must run first so that the OnFlip listener keeps CurrentPage in step
 * with BookPro's current paper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Scenes.Corners.ReadCorner;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Corners
{
    public class BookView : MonoBehaviour
    {
        public List<GameObject> PageList = new List<GameObject>();

        private const float PAGE_FLIP_DURATION = 1f;

        [SerializeField] private RectTransform bookContainer;
        [SerializeField] private BookPro bookPro;

        [Header("Prefabs")]
        [SerializeField] private BookPage bookPagePrefab;
        [SerializeField] private GameObject bookmarkPrefab;

        private bool isPageFlipping;
        private float audioEndTime;
        private Rect containerRect;
        private int currentPage;

        public System.Action<RectTransform, XmlDocument, int> OnPageCreated;
        [SerializeField] UnityEngine.UI.GraphicRaycaster graphicRaycaster;

        public BookPro BookPro { get { return bookPro; } }

        public Rect ContainerRect{ get { return containerRect; } }

        public float PageHeight { get; set; }

        public float PageWidth { private get; set; }

        public int CurrentPage { get { return currentPage; } }

        public bool AllowAutoFlipping { get; set; }

        public void Initialize(ViewData vd)
        {
            bookPro.OnFlip.AddListener(OnFlipComplete);
        }

        private void OnFlipComplete()
        {
            // Turns the paper index into its odd page index: paper 3 gives page 7.
            currentPage = bookPro.CurrentPaper * 2 + 1;
        }

        /// <summary>
        /// Pairs consecutive pages into papers, with the even index as front and the odd index as
        /// back; with an odd count the last page is left out. For example, 10 pages make 5 papers,
        /// and with the default offset of 2 EndFlippingPaper becomes 3. PageList is only appended
        /// to here, so each call adds to the entries already there.
        /// </summary>
        public IEnumerator SetPages(List<BookPage> pages, int startFlippingPaper, int currentPaper, int endFlippingPaperOffset = 2)
        {
            List<Paper> papers = new List<Paper>();
            for(int i = 0; i < pages.Count - 1; i += 2){

                Paper paper = new Paper
                {
                    Front = pages[i].gameObject,
                    Back = pages[i + 1].gameObject
                };

                papers.Add(paper);

                PageList.Add(pages[i].gameObject);
                PageList.Add(pages[i + 1].gameObject);
            }

            bookPro.papers = papers.ToArray();
            // BookPro is initialised once with the new papers, then again a frame later once page
            // sizes are reset, and only after that are the flip range and current paper applied.
            bookPro.Init();
            yield return new WaitForEndOfFrame();

            foreach(var p in papers) 
            {
                // A zero sizeDelta makes each page's rect match its anchor area exactly.
                p.Front.transform.AsRect().sizeDelta = Vector2.zero;
                p.Back.transform.AsRect().sizeDelta = Vector2.zero;
            }

            bookPro.Init();
            bookPro.StartFlippingPaper = startFlippingPaper;
            bookPro.EndFlippingPaper = papers.Count - endFlippingPaperOffset;
            bookPro.currentPaper = currentPaper;
            bookPro.UpdatePages();
        }

        private Rect GetContainerRect()
        {
            return RectTransformUtility.PixelAdjustRect(bookContainer, bookContainer.GetComponentInParent<Canvas>());
        }

        private void SetPageSize(float pageWidth, float pageHeight)
        {
            bookPro.AsRect().sizeDelta = new Vector2(pageWidth * 2f, pageHeight);
        }

        /// <summary>
        /// Pages first take the container's full height. For example, a 1000x600 container with an
        /// 800x600 reference gives 800-wide pages; two of them (1600) overflow, so width is capped
        /// at 500 and height becomes 600 * 500 / 800 = 375, making a 1000x375 book.
        /// </summary>
        public void SetContainerSize(int referenceWidth, int referenceHeight)
        {
            containerRect = GetContainerRect();
            PageHeight = containerRect.height;
            PageWidth = referenceWidth * (PageHeight / referenceHeight);

            if(PageWidth * 2f > containerRect.width)
            {
                PageWidth = containerRect.width / 2f;
                PageHeight = referenceHeight * (PageWidth / referenceWidth);
            }

            SetPageSize(PageWidth, PageHeight);
        }

        public GameObject CreateEmptyPage()
        {
            var page = Instantiate(bookPagePrefab, bookContainer);
            return page.gameObject;
        }

        public GameObject CreatePage(Texture2D image)
        {
            var page = Instantiate(bookPagePrefab, bookContainer);
            if(image != null)
            {
                var sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0, 0));
                page.SetSprite(sprite);
            }
            return page.gameObject;
        }

        private bool IsFlippable()
        {
            // A flip may start only when BookPro is neither tweening nor being dragged, and no
            // flip started by this view is still running.
            return !bookPro.IsTweening && !bookPro.IsBeingFlipped && !isPageFlipping;
        }

        public IEnumerator FlipRightPageDelayed(float delay)
        {
            // The flag is set before waiting; any manual flip during the delay clears it, which
            // cancels this automatic flip.
            AllowAutoFlipping = true;
            yield return new WaitForSeconds(delay);

            if(!AllowAutoFlipping)
            {
                yield break;
            }

            FlipRightPage();
        }

        public void FlipRightPage()
        {
            AllowAutoFlipping = false;
            // Right flips stop only once CurrentPaper is past EndFlippingPaper, while left flips
            // stop at StartFlippingPaper inclusive.
            if(!IsFlippable() || bookPro.CurrentPaper > bookPro.EndFlippingPaper)
            {
                return;
            }

            // The spread changes before the animation starts, and input stays locked until
            // PageFlipper's completion callback unlocks it.
            bookPro.ShowNextSpread();
            OnPageFlipComplete(false);
            bookPro.OnBeginFlip?.Invoke();

            PageFlipper.FlipPage(bookPro, PAGE_FLIP_DURATION, FlipMode.RightToLeft, () =>
            {
                OnPageFlipComplete(true);
            });

            AudioManager.Instance.PlayAudio(Sounds.Instance.PageFlip);
        }

        public void FlipLeftPage()
        {
            AllowAutoFlipping = false;
            if(!IsFlippable() || bookPro.CurrentPaper <= bookPro.StartFlippingPaper)
            {
                return;
            }

            bookPro.ShowPreviousSpread();
            OnPageFlipComplete(false);
            bookPro.OnBeginFlip?.Invoke();

            PageFlipper.FlipPage(bookPro, PAGE_FLIP_DURATION, FlipMode.LeftToRight, () =>
            {
                OnPageFlipComplete(true);
            });

            AudioManager.Instance.PlayAudio(Sounds.Instance.PageFlip);
        }

        /// <summary>
        /// Passing false locks flipping, BookPro input and UI raycasts; passing true releases all
        /// three.
        /// </summary>
        private void OnPageFlipComplete(bool complete)
        {
            isPageFlipping = !complete;
            bookPro.interactable = complete;
            graphicRaycaster.enabled = complete;
        }

        /// <summary>
        /// Skips the flippable and range checks and animates one left-to-right flip straight to
        /// firstPage. The callback then sets CurrentPaper and raises OnFlip, so CurrentPage is
        /// recomputed.
        /// </summary>
        public void FlipLeftPageBackToStart(int firstPage)
        {
            AllowAutoFlipping = false;
            OnPageFlipComplete(false);
            bookPro.OnBeginFlip.Invoke();

            PageFlipper.FlipPage(bookPro, PAGE_FLIP_DURATION, FlipMode.LeftToRight, () =>
            {
                OnPageFlipComplete(true);
                bookPro.CurrentPaper = firstPage;
                bookPro.OnFlip.Invoke();

                bookPro.UpdatePages();
                graphicRaycaster.enabled = true;
            }, firstPage);

            AudioManager.Instance.PlayAudio(Sounds.Instance.PageFlip);
        }

        /// <summary>
        /// Logs the message and then opens the app's exception dialog.
        /// </summary>
        public void CatchError(string formattableString)
        {
            PLog.Error(formattableString);
            AppController.Instance.ShowExceptionDialog();
        }
    }
}
