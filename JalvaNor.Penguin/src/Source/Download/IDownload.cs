using System;
using JalvaNor.Penguin.Services;

namespace JalvaNor.Penguin.Source.Download
{
    /// <summary>
    /// Callback of happening on product download completion
    /// </summary>
    /// <param name="download">Object which started the download</param>
    /// <param name="exception">Exception if Complete was due to failure</param>
    public delegate void DownloadComplete(IProductDownload download, ServiceException exception);

    /// <summary>
    /// Callback of a happening on product download start
    /// </summary>
    /// <param name="download">Object which started the download</param>
    public delegate void DownloadEvent(IProductDownload download);

    /// <summary>
    /// Callback of a happening on product download progress
    /// </summary>
    /// <param name="download">Object which started the download</param>
    /// <param name="progress">Value of progress</param>
    public delegate void DownloadProgress(IProductDownload download, float progress);

    /// <summary>
    /// This interface provdes abstraction to launch assets downloads
    /// </summary>
    public interface IDownload
    {
        /// <summary>
        /// The product identifier of the gamekit product that is being downloaded
        /// </summary>
        string ProductKey { get; }

        /// <summary>
        /// Downloads the product asynchronously.
        /// </summary>
        void DownloadFileAsync();
    }

    /// <summary>
    /// Internal interface that provides interactions with single product download request (batch downloads might be implemented in the future using the same nomenclature)
    /// </summary>
    public interface IProductDownload
    {
        /// <summary>
        /// Callback for the Start of this product's download
        /// </summary>
        event DownloadEvent Start;

        /// <summary>
        /// Callback for the progress of this product's download
        /// </summary>
        event DownloadProgress Progress;

        /// <summary>
        /// Callback for the completion of this product's download
        /// </summary>
        event DownloadComplete Complete;

        /// <summary>
        /// Callback for the cancellation of this product's download
        /// </summary>
        event DownloadEvent Cancelled;

        /// <summary>
        /// Abort the download of this product
        /// </summary>
        void Abort();
    }
}
