/*
 * Queues product downloads and runs them one at a time. DownloadProduct returns the listed
 * download for a product key if one exists; otherwise it appends a new one and calls DownloadNext.
 * DownloadNext starts the head of the list only while no download is marked active. The Complete
 * and Cancelled handlers remove the finished download, clear the active key if it matched and call
 * DownloadNext again, so the list and downloadingProductKey together hold the queue state.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Penguin.Util;

using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Model.Wapiti;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Source.Download;
using JalvaNor.Penguin.Utils;

namespace JalvaNor.Penguin.Source.Controllers
{
    public static class ProductDownloadController
    {
        private const string TAG = "ProductDownloadController";

        private static readonly List<IDownload> ProductDownloadList = new List<IDownload>();
        /// <summary>
        /// Holds the product key of the running download; null or empty means idle.
        /// </summary>
        private static string downloadingProductKey;

        private static bool IsDownloading { get { return !string.IsNullOrEmpty(downloadingProductKey); } }

        public static IProductDownload DownloadProduct(WapitiActivation activation)
        {
            return DownloadProduct(activation.UserKey, activation.Product.Key, activation.License.Key);
        }

        private static IProductDownload DownloadProduct(string userKey, string productKey, string licenseKey)
        {
            // Asking again for a product that is already queued or running returns that same
            // object instead of starting a second download.
            var existing = GetProductDownload(productKey);
            if (existing != null) { return existing; }

            var download = new ProductDownload(userKey, productKey, licenseKey);
            // We can't let an authentication error show up in front of the catalog...
            // So we'll have to handle all download events as they come in.
            ProductDownloadList.Add(download);
            download.Complete += ProductDownloadOnComplete;
            download.Cancelled += ProductDownloadOnCancelled;
            DownloadNext();
            return download;
        }

        public static IProductDownload GetProductDownload(string productKey)
        {
            return ProductDownloadList.Find((IDownload download) =>
            {
                return download.ProductKey == productKey;
            }) as IProductDownload;
        }

        public static void CancelAllDownloads()
        {
            for (int index = 0; index < ProductDownloadList.Count; index++)
            {
                var download = ProductDownloadList[index];
                var prodDown = download as IProductDownload;
                // A queued download that has not started has no request, so its Abort raises
                // Cancelled at once. Removal from the list happens in the Cancelled handler, not
                // here.
                prodDown?.Abort();
            }
        }

        private static void DownloadNext()
        {
            if (ProductDownloadList.Count <= 0)
            {
                PLog.Info(TAG, "All product downloads complete", "DownloadNext");
                return;
            }

            if (IsDownloading)
            {
                PLog.Info(TAG, "Waiting for the current download to complete", "DownloadNext");
                return;
            }

            // Example: with [A, B, C] and A running, cancelling B removes B but keeps A's key, so
            // nothing new starts. When A completes, the key clears and C starts.
            downloadingProductKey = ProductDownloadList[0].ProductKey;
            ProductDownloadList[0].DownloadFileAsync();

            PLog.Info(TAG, string.Format("Starting one download of the {0} remaining", ProductDownloadList.Count), "DownloadNext");
        }

        private static void ProductDownloadOnCancelled(IProductDownload sender)
        {
            Action cleanUpAndDownloadNextAction = () => { CleanUpDownload(sender); DownloadNext(); };
            // Cleanup and the next start are handed to ExecuteInUpdate instead of running on the
            // thread that raised the event, which in ProductDownload can be a thread-pool
            // callback.
            cleanUpAndDownloadNextAction.ExecuteInUpdate();
        }

        private static void ProductDownloadOnComplete(IProductDownload sender, ServiceException ex)
        {
            //Please keep this on two lines to prevent compiler from calling the wrong ExecuteInUpdate for some reason
            Action cleanUpAndDownloadNextAction = () => { CleanUpDownload(sender); DownloadNext(); };
            cleanUpAndDownloadNextAction.ExecuteInUpdate();
        }

        private static void CleanUpAndDownloadNext(IProductDownload download)
        {
            CleanUpDownload(download);
            DownloadNext();
        }

        private static void CleanUpDownload(IProductDownload download)
        {
            download.Complete -= ProductDownloadOnComplete;
            download.Cancelled -= ProductDownloadOnCancelled;

            var activeDownload = download as IDownload;
            ProductDownloadList.Remove(activeDownload);
            if (activeDownload != null &&
                activeDownload.ProductKey == downloadingProductKey)
            {
                downloadingProductKey = null;
            }
        }
    }
}
