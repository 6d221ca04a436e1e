/*
 * Phone carousel that shows one card at a time. Notification cards are parented directly, followed
 * by either an update card set up for a required or optional update, or a normal LastCard.
 * SetIndex slides the outgoing card out and the incoming card in from the opposite side over 0.5
 * s. It deactivates every other card and keeps pagingControl in sync.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using JalvaNor.Penguin.UI.Controls;

namespace JalvaNor.Penguin.Scenes.Startup.NotificationsView
{
    public class NotificationCarouselPhone : NotificationCarouselBase
    {
        [SerializeField] private GameObject updateNotificationCardPrefab;
        [SerializeField] private GameObject prefabLastCard;
        [SerializeField] private PagingControl pagingControl;

        private List<RectTransform> carouselItems;
        /// <summary>
        /// -1 means no card is shown yet, so the first SetIndex(0) is never skipped as unchanged.
        /// </summary>
        private int currentIndex = -1;

        public override void SetNotifications(List<NotificationCard> items)
        {
            carouselItems = new List<RectTransform>(items.Count);
        
            foreach (NotificationCard view in items)
            {
                carouselItems.Add(view.transform as RectTransform);
                view.transform.SetParent(transform, false);
                // Cards in this layout have no shadow.
                view.SetShadow(false);
            }

            // When an update is available, the update card takes the place of the LastCard.
            if (App.AppController.Instance.ApplicationInfo.UpdateAvailable)
            {
                GameObject updateCardGo = Instantiate(updateNotificationCardPrefab);
                updateCardGo.SetActive(true);
                NotificationCard updateCard = updateCardGo.GetComponent<NotificationCard>();

                // Required: a single button that raises OnUpdate, with no way to skip. Optional:
                // skip raises OnContinue and update raises OnUpdate.
                if (App.AppController.Instance.ApplicationInfo.UpdateRequired)
                {
                    updateCard.Title =
                        Platypus.Localisation.LanguageManager.Instance.GetLocalisedString("notification.update_required");
                    updateCard.Text = App.AppController.Instance.ApplicationInfo.UpdateText;
                    updateCard.SetupFullButton(
                        Platypus.Localisation.LanguageManager.Instance.GetLocalisedString(
                            "notification.button.update"), InvokeOnUpdate);
                }
                else
                {
                    updateCard.Title = Platypus.Localisation.LanguageManager.Instance.GetLocalisedString(
                        "notification.update_not_required");
                    updateCard.Text = App.AppController.Instance.ApplicationInfo.UpdateText;

                    updateCard.SetupLeftButton(
                        Platypus.Localisation.LanguageManager.Instance.GetLocalisedString("notification.button.skip"),
                        InvokeOnContinue);
                    updateCard.SetupRightButton(
                        Platypus.Localisation.LanguageManager.Instance.GetLocalisedString(
                            "notification.button.update"), InvokeOnUpdate);
                }

                updateCardGo.transform.SetParent(transform, false);
                carouselItems.Add(updateCardGo.transform as RectTransform);
            }
            else
            {
                // Add the last card
                LastCard lastCard = Object.Instantiate(prefabLastCard, transform, false).GetComponent<LastCard>();
                lastCard.gameObject.SetActive(true);
                lastCard.OnContinue += InvokeOnContinue;
                lastCard.OnUpdate += InvokeOnUpdate;
                lastCard.SetMode(LastCard.LastCardMode.Normal);
                carouselItems.Add(lastCard.transform as RectTransform);
            }
            
            // The paging control is hidden for a single card, but its size is still set.
            pagingControl.gameObject.SetActive(carouselItems.Count > 1);
            pagingControl.Size = carouselItems.Count;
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

        public void SetIndex(int index)
        {
            // Clamping plus the equality check make Next on the last card a no-op, e.g. with 3
            // cards at index 2, Next clamps 3 to 2 and returns.
            index = Mathf.Clamp(index, 0, carouselItems.Count - 1);
            if (currentIndex == index)
            {
                return;
            }
        
            // Moving to a higher index sends the old card left and brings the new one in from the
            // right. On the first call currentIndex is -1, so card 0 slides in from the right.
            bool isMovingRight = currentIndex < index;
            for (int i = 0; i < carouselItems.Count; i++)
            {
                if (i == currentIndex) // If this is the current index
                {
                    // Tweens to the absolute local position of one card width left or right of
                    // center.
                    carouselItems[i].DOLocalMove((isMovingRight ? Vector3.left : Vector3.right) * carouselItems[i].rect.width, 0.5f);
                }
                else if (i == index) // If this is the new index
                {
                    carouselItems[i].gameObject.SetActive(true);
                    // The card is centered first; From() then animates it from one width to the
                    // side back to center.
                    carouselItems[i].localPosition = Vector3.zero;
                    carouselItems[i].DOLocalMove((isMovingRight ? Vector3.right : Vector3.left) * carouselItems[i].rect.width, 0.5f).From();
                }
                else // If this is any other index
                {
                    // Only the outgoing and incoming cards stay active; the outgoing card remains
                    // at its moved position until a later call deactivates it.
                    carouselItems[i].gameObject.SetActive(false);
                }
            }

            currentIndex = index;
            pagingControl.SelectedIndex = index;
        }
    }
}
