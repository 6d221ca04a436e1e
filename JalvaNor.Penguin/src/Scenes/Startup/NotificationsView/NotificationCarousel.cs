/*
 * Lays out notification cards side by side in a horizontal ScrollRectEx, each wrapped in a
 * fixed-size container, followed by a LastCard. The LastCard's mode depends on whether an update
 * is available or required. Next, Previous and drag snapping all end in ScrollToIndex, which
 * tweens the normalized scroll position, scales the current card to 1 and the others down, toggles
 * card activation and updates the arrows. When a drag ends, a coroutine waits for the scroll to
 * slow below a tolerance and then snaps to the child nearest the viewport. LastCard continue and
 * update events are forwarded through the base class events.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.UI.Scripts;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.UI.Controls;
using UnityEngine;
using DG.Tweening;
using JalvaNor.Platypus.Util;

namespace JalvaNor.Penguin.Scenes.Startup.NotificationsView
{
    public class NotificationCarousel : NotificationCarouselBase
    {
        [SerializeField] private Vector2 carouselItemSize = new Vector2(750, 1330); // Size that all the views are stretches to in the carousel.
        [SerializeField] private float inactiveItemScale = 0.9f; // Scale that the inactive ScrollViews are scaled down to.
        /// <summary>
        /// Horizontal scroll speed at or below which a drag counts as settled and snapping begins.
        /// </summary>
        [SerializeField] private float scrollSnapTolerance = 0.1f;
        [SerializeField] private GameObject prefabLastCard;
        [SerializeField] private ScrollRectEx scroll;
        [SerializeField] private PagingControl pagingControl;
        [SerializeField] private UiItemBase arrowPrevious, arrowNext;
        /// <summary>
        /// Containers in display order with the last card at the end; indexes match pagingControl
        /// pages.
        /// </summary>
        private List<RectTransform> carouselItems; // List of the ScrollViews.
        private int currentIndex;
        /// <summary>
        /// The running snap coroutine, kept so a new drag or a scroll can stop it.
        /// </summary>
        private Coroutine snapRoutine;
        /// <summary>
        /// True while the scroll tween runs; SetIndex ignores requests during that time.
        /// </summary>
        private bool animating;
        /// <summary>
        /// The scroll's elasticity as captured in Awake; it is restored after tweens zero it.
        /// </summary>
        private float elasticity;

        private void Awake()
        {
            elasticity = scroll.elasticity;
            // Ending a drag starts snapping; starting a drag cancels any pending snap and any
            // running scroll tween.
            scroll.OnEndScroll.AddListener(ScrollSnap);
            scroll.OnStartScroll.AddListener(CancelScrollSnap);
        }

        public override void SetNotifications(List<NotificationCard> items)
        {
            // Capacity includes one extra slot for the last card.
            carouselItems = new List<RectTransform>(items.Count + 1);
            transform.DestroyAllChildren();

            foreach (NotificationCard view in items)
            {
                RectTransform container = GetContainer();
                view.transform.SetParent(container, false);
                // Cards in this layout get a shadow.
                view.SetShadow(true);
                carouselItems.Add(container);
            }
        
            // Add the last card
            LastCard lastCard = Instantiate(prefabLastCard).GetComponent<LastCard>();
            lastCard.gameObject.SetActive(true);
            lastCard.OnContinue += InvokeOnContinue;
            lastCard.OnUpdate += InvokeOnUpdate;

            // Required update gives RequiredUpdate, optional update gives OptionalUpdate, and no
            // update gives Normal.
            if (App.AppController.Instance.ApplicationInfo.UpdateAvailable)
            {
                lastCard.SetMode(App.AppController.Instance.ApplicationInfo.UpdateRequired
                    ? LastCard.LastCardMode.RequiredUpdate
                    : LastCard.LastCardMode.OptionalUpdate);
            }
            else
            {
                lastCard.SetMode(LastCard.LastCardMode.Normal);
            }

            RectTransform lastCardContainer = GetContainer();
            lastCard.transform.SetParent(lastCardContainer, false);
        
            // One page per notification plus the last card, e.g. 3 notifications give 4 pages.
            pagingControl.Size = items.Count + 1;
            pagingControl.SelectedIndex = 0;
            carouselItems.Add(lastCardContainer);

            // Applies the first card's scale, activation and arrow state.
            SetIndex(0);
        }

        public void Next()
        {
            SetIndex(currentIndex + 1);
        }

        public void Previous()
        {
            SetIndex(currentIndex - 1);
        }

        private void SetIndex(int index)
        {
            if (animating)
            {
                return;
            }
            
            // Clamping keeps Next on the last card and Previous on the first, e.g. with 4 items,
            // index 5 becomes 3.
            index = Mathf.Clamp(index, 0, carouselItems.Count - 1);
            ScrollToIndex(index);
            pagingControl.SelectedIndex = index;
        }

        private void ScrollSnap()
        {
            // With no children there is nothing to snap to.
            if (scroll.content.childCount <= 0)
            {
                return;
            }
            
            // Only one snap routine runs at a time.
            if (snapRoutine != null)
            {
                StopCoroutine(snapRoutine);
            }
            
            snapRoutine = StartCoroutine(WaitForSnapRoutine());
        }

        private IEnumerator WaitForSnapRoutine()
        {
            // Polls once per frame until horizontal speed drops to the tolerance.
            while (Mathf.Abs(scroll.velocity.x) > scrollSnapTolerance)
            {
                yield return null;
            }
            
            int closestIndex = GetClosestIndex();

            // The index is -1 only when content has no children.
            if (closestIndex >= 0)
            {
                ScrollToIndex(closestIndex);
            }
        }

        private int GetClosestIndex()
        {
            int closestIndex = -1;
            // At the right end of the scroll range, the last child is chosen without measuring any
            // distances.
            if (scroll.horizontalNormalizedPosition + float.Epsilon > 1f)
            {
                closestIndex = scroll.content.childCount - 1;
            }
            else
            {
                float closestDistance = float.MaxValue; // Use this as a threshold distance. AKA: If no element is found within this threshold, no element will be used.
                float startPos = scroll.viewport.position.x;
                // Picks the child whose world x is nearest the viewport's x; on equal distances
                // the earlier index wins, because only a strictly smaller distance replaces it.
                for (int i = 0; i < scroll.content.childCount; ++i)
                {
                    float targetPos = scroll.content.GetChild(i).position.x;

                    float distance = Mathf.Abs(startPos - targetPos);
                    if (distance >= closestDistance)
                    {
                        continue;
                    }

                    closestIndex = i;
                    closestDistance = distance;
                }
            }

            return closestIndex;
        }

        private void ScrollToIndex(int index)
        {
            // Stops any snap and any running scroll tween, so the new tween is the only one
            // driving the position.
            CancelScrollSnap();
            currentIndex = index;
            
            // Index maps to a normalized position, e.g. index 2 of 5 children gives 2 / 4 = 0.5.
            // With one child the divisor would be 0, so the position is set to 0 directly.
            float clampedIndex = scroll.content.childCount > 1
                ? Mathf.Clamp01((float)index / (scroll.content.childCount - 1))
                : 0f;
            // 0.8 s sine tween. Elasticity is zeroed while it runs and restored when it completes.
            scroll.DOHorizontalNormalizedPos(clampedIndex, 0.8f)
                    .SetEase(Ease.InOutSine)
                    .OnStart(() => { animating = true; scroll.elasticity = 0f; })
                    .OnComplete(() => { animating = false; scroll.elasticity = elasticity; });
            for (int i = 0; i < carouselItems.Count; i++)
            {
                RectTransform rt = carouselItems[i];
                ICardActivation cardActivation = rt.GetComponentInChildren<ICardActivation>();
                
                // Kills any scale tween still running on this container before starting a new one.
                DOTween.Kill(rt);
            
                if (i == currentIndex) // If this is the new current index
                {
                    rt.DOScale(1f, 0.8f);
                    if (cardActivation != null)
                    {
                        cardActivation.SetActive(true);
                    }
                }
                else // If this is not the new current index
                {
                    rt.DOScale(inactiveItemScale, 0.8f);
                    if (cardActivation != null)
                    {
                        cardActivation.SetActive(false);
                    }
                }
            }
            
            // The previous arrow hides on the first card and the next arrow hides on the last.
            arrowPrevious.SetVisibility(currentIndex != 0);
            arrowNext.SetVisibility(currentIndex != carouselItems.Count - 1);
        }

        private void CancelScrollSnap()
        {
            // A killed tween never reaches OnComplete, so animating and elasticity are reset here.
            animating = false;

            if (snapRoutine != null)
            {
                StopCoroutine(snapRoutine);
            }
            
            // Kill the active tween that controls the scrollview.
            DOTween.Kill(scroll);
            // Restore the elasticity, which may have been altered by DOTween animations.
            scroll.elasticity = elasticity;
        }

        private RectTransform GetContainer()
        {
            // The container has only a RectTransform. It is sized to carouselItemSize and parented
            // under this transform without keeping its world position.
            GameObject newObj = new GameObject("CardContainer", new []{ typeof(RectTransform) });
            RectTransform rt = newObj.GetComponent<RectTransform>();

            rt.sizeDelta = carouselItemSize;
            rt.SetParent(transform, false);
            return rt;
        }
    }
}
