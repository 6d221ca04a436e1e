/*
 * Acts as a static event hub. Code that changes subscription, catalog, download, offline,
 * fullscreen or window settings calls the matching method, which raises that event to every
 * subscriber.
 */
using System;

namespace JalvaNor.Penguin.Source.Controllers
{
    public static class EventController
    {
        public static event Action OnSubscriptionActivated;

        public static event Action OnCatalogNeedsRefresh;

        public static event Action<bool> OnContentManagementDownloading;

        public static event Action OnOfflineModeChanged;

        public static event Action OnFullscreenChanged;

        public static event Action OnWindowUISettingChanged;

       /// <summary>
       /// Each raise method uses ?., so raising with no subscribers does nothing. Because the
       /// events are static, a subscriber stays referenced until it unsubscribes.
       /// </summary>
       public static void SubscriptionActivated()
       {
            OnSubscriptionActivated?.Invoke();
       }

        public static void RefreshCatalog()
        {
            OnCatalogNeedsRefresh?.Invoke();
        }

        public static void ContentManagementDownload(bool downloading)
        {
            OnContentManagementDownloading?.Invoke(downloading);
        }

        public static void OfflineModeChanged()
        {
            OnOfflineModeChanged?.Invoke();
        }
        public static void FullscreenChanged()
        {
            OnFullscreenChanged?.Invoke();
        }
        
        public static void WindowUISettingChanged()
        {
            OnWindowUISettingChanged?.Invoke();
        }

    }
}
