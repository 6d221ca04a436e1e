/*
 * Startup view that shows notifications in a carousel. Load shows the loading view, takes the
 * startup notifications and downloads each header image in turn. It then builds one card per
 * notification, hands the cards to the carousel and hides the loading view. The carousel's
 * continue event waits for any view transition and resumes the app init chain; its update event
 * opens the update URL. Back presses are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Assets;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.UI.Views;
using JalvaNor.Penguin.Util;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalvaNor.Penguin.Scenes.Startup.NotificationsView
{
    public class NotificationsView : SimpleView
    {
        public const string ARG_SHOW_UPDATE_REQUIRED = "show_update_required";

        [Header("Controls")]
        [SerializeField] private NotificationCarouselBase carousel;
        [SerializeField] private GameObject notificationCardPrefab;

        /// <summary>
        /// Parallel to notifications by index; an entry stays null when there is no image URL or
        /// its load fails.
        /// </summary>
        private Sprite[] images;
        private List<JalvaNor.Penguin.Model.Wapiti.Notification> notifications;

        protected override void Start()
        {
            base.Start();
            // Continue unsubscribes itself, so only the first continue takes effect.
            carousel.OnContinue += Continue;
            carousel.OnUpdate += OpenUpdateUrl;
        }

        protected override IEnumerator Load()
        {
            ViewController.Instance.ShowLoadingView();

            notifications = NotificationManager.Instance.StartupNotifications;
            
            // The carousel is built only after every image has loaded or failed.
            yield return PreloadImages();

            PopulateCarousel();
            
            ViewController.Instance.HideLoadingView();
        }

        private IEnumerator PreloadImages()
        {
            // One slot per notification, so PopulateCarousel can read images by the same index.
            images = new Sprite[notifications.Count];
            for (int i = 0; i < notifications.Count; i++)
            {
                if (notifications[i].ImageUrl != null)
                {
                    AssetLoader loader = AssetManager.LoadImageFromWeb(notifications[i].ImageUrl);
                    yield return loader.LoadAsset();

                    // A failed image is logged and skipped, leaving that card without a header
                    // image.
                    if (loader.Result.Exception != null)
                    {
                        PLog.Exception(loader.Result.Exception);
                        continue;
                    }

                    images[i] = (Sprite)loader.Result.Result;
                }
            }
        }

        private void PopulateCarousel()
        {
            List<NotificationCard> instantiatedViews = new List<NotificationCard>();

            for (int i = 0; i < notifications.Count; i++)
            {
                Notification notification = notifications[i];
                // Created under this view; SetNotifications then moves each card into the
                // carousel.
                NotificationCard notificationCard = Instantiate(notificationCardPrefab, transform, false).GetComponent<NotificationCard>();
                notificationCard.Title = notification.Title;
                notificationCard.Text = notification.Message;
                notificationCard.HeaderImage = images[i];
                notificationCard.InfoLinkUrl = notification.LinkUrl;

                instantiatedViews.Add(notificationCard);
            }

            carousel.SetNotifications(instantiatedViews);
        }

        private static void OpenUpdateUrl()
        {
            Application.OpenURL(App.AppController.Instance.ApplicationInfo.UpdateUrl);
        }

        private void Continue()
        {
            // Unsubscribing first prevents a second press from starting another coroutine.
            carousel.OnContinue -= Continue;
            StartCoroutine(InternalContinue());
        }

        private static IEnumerator InternalContinue()
        {
            // Await the current transition
            ViewController.Instance.ShowLoadingView();
            // Waits each frame until InTransition returns false.
            yield return new WaitWhile(ViewController.Instance.InTransition);
            
            // Continue with the regular init chain
            App.AppInitChain.Continue();
        }

        public override void OnBackPressed() { }
    }
}
