/*
 * Downloads one product bundle with an HTTP POST and unpacks it into the product's bundle folder.
 * DownloadFileAsync builds and writes the form body, then starts an asynchronous response with a
 * thread-pool wait that aborts the request if no response arrives within 10 seconds.
 * GetResponseCallback streams the body to a temp file, or to memory when the server answers with
 * XML. It then either unzips the file in OnDownloadComplete or turns the XML into an error.
 * Outcomes are reported through two events: Complete, carrying null or a ServiceException, and
 * Cancelled, for aborts, timeouts and short reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Services;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Source.Download
{
    public class ProductDownload : IProductDownload, IDownload
    {
        private const string InternalTag = "ProductDownload";
        public event DownloadEvent Start;
        public event DownloadProgress Progress;
        public event DownloadComplete Complete;
        public event DownloadEvent Cancelled;

        private readonly string tag;

        private readonly string userKey;
        private readonly string productKey;
        private readonly string licenseKey;
        private readonly string tempSavePath;
        private readonly string bundlePath;

        private HttpWebRequest webRequest;
        /// <summary>
        /// Abort sets this flag before aborting the request. The read loop checks it between reads,
        /// and the end of GetResponseCallback then reports Cancelled instead of Complete.
        /// </summary>
        private bool cancelled;

        public ProductDownload(string userKey, string productKey, string licenseKey)
        {
            this.userKey = userKey;
            this.productKey = productKey;
            this.licenseKey = licenseKey;

            tag = "ProductDownload (" + productKey + ")";
            // Subscribing here keeps Progress non-null when the response arrives. Progress is
            // therefore computed even with no outside listener, and the first positive value
            // raises Start.
            Progress += DetectDownloadStart;

            tempSavePath = Path.Combine(StorageManager.Instance.GetTempDirectory(), productKey);
            bundlePath = StorageManager.Instance.GetBundleDirectory(productKey);
        }

        public void DownloadFileAsync()
        {
            try
            {
                // This assignment is process-wide on ServicePointManager, so it applies to every
                // HttpWebRequest, not just this download.
                ServicePointManager.ServerCertificateValidationCallback = AppController.TrustCertificate;

                // GetPostData runs inside this try. A failure while building the body, such as
                // Dictionary.Add throwing on a key the default parameters already hold, is
                // reported through OnException as Complete with an error.
                byte[] postData = GetPostData();

                webRequest = CreateDownloadRequest(postData);

                // write the data to be posted
                try
                {
                    // GetRequestStream is synchronous and bounded by the request's Timeout. A
                    // failure here ends the attempt before any response is requested.
                    using (var stream = webRequest.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                        stream.Close();
                    }
                }
                catch (Exception ex)
                {
                    PLog.Exception(tag, "Exception writing request data: " + ex.Message, ex, "DownloadFileAsync");
                    OnException(ex);
                    return;
                }

                // start the asynchronous operation
                IAsyncResult responseResult = webRequest.BeginGetResponse(GetResponseCallback, null);

                // Timeout for the asyncoperation
                ThreadPool.RegisterWaitForSingleObject(responseResult.AsyncWaitHandle, TimeoutCallback, webRequest, TimeSpan.FromSeconds(10), true);
            }
            catch (Exception ex)
            {
                PLog.Exception(tag, "Exception during DownloadFileAsync: " + ex.Message, ex, "DownloadFileAsync");
                OnException(ex);
            }
        }

        private static HttpWebRequest CreateDownloadRequest(byte[] postData)
        {
            // Timeout covers synchronous calls such as GetRequestStream, and ReadWriteTimeout
            // covers each read of the response stream. Neither bounds BeginGetResponse; the
            // 10-second wait registered in DownloadFileAsync covers that.
            HttpWebRequest newWebRequest = WebRequest.CreateHttp(ServiceManager.GetDownloadProductUrl());
            // Set values for the request back
            newWebRequest.Method = "POST";
            newWebRequest.ContentType = "application/x-www-form-urlencoded";
            newWebRequest.ContentLength = postData.Length;
            newWebRequest.Timeout = 20000; // 20 seconds
            newWebRequest.ReadWriteTimeout = 20000; // 20 seconds
            return newWebRequest;
        }

        //Do the downloading
        private void GetResponseCallback(IAsyncResult asyncResult)
        {
            // Declared outside the try so the finally block can close whichever stream was opened,
            // on every exit path, including the early returns.
            Stream output = null;
            try
            {
                // get the response
                var webResponse = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);

                PLog.Info(tag, "Response type is " + webResponse.ContentType, "GetResponseCallback");

                // Is this an XML response? We expect a zip file, but if something went wrong
                // it might be a Penguin XML error document instead.
                bool isXmlResponse;
                // An XML body is treated as an error document instead of the expected zip. It is
                // kept in memory for parsing rather than written to the temp file.
                if (webResponse.ContentType.Contains("text/xml"))
                {
                    isXmlResponse = true;
                    output = new MemoryStream();
                }
                else
                {
                    isXmlResponse = false;
                    output = File.Create(tempSavePath);
                }

                // Total bytes to download, if known
                var totalDownloadSize = webResponse.ContentLength;
                long downloaded = 0;
                var signalProgress = (isXmlResponse == false && Progress != null);
                int oldPercentage = 0;

                try
                {
                    var buffer = new byte[4096];

                    PLog.Info(tag, "Start download", "GetResponseCallback");

                    var input = webResponse.GetResponseStream();
                    if (input == null)
                    {
                        throw new Exception("Response stream is null");
                    }

                    var bytesRead = 0;

                    do
                    {
                        // The count is added at the top of the loop, so it trails the last read by
                        // one pass. The final pass reads 0 bytes, so downloaded ends equal to the
                        // bytes written.
                        downloaded += bytesRead;

                        if (signalProgress)
                        {
                            // Example: 4096 of 10000 bytes gives 0.4096, which is 40 percent.
                            // Progress is raised only when the whole percentage changes, so the
                            // first pass, at 0 bytes and 0 percent, raises nothing.
                            var progress = (1f * downloaded / totalDownloadSize);
                            int currentPercentage = (int)(progress * 100f);
                            if (currentPercentage != oldPercentage)
                            {
                                oldPercentage = currentPercentage;
                                Progress?.Invoke(this, progress);
                            }
                        }

                        // Checked before each read, so an Abort stops the loop at the next buffer
                        // and the end of the method reports Cancelled.
                        if (cancelled)
                        {
                            break;
                        }

                        try
                        {
                            bytesRead = input.Read(buffer, 0, buffer.Length);
                        }
                        catch (Exception ex)
                        {
                            PLog.Exception(tag, "~~ Exception with input.Read: " + ex.Message, ex, "GetResponseCallback");
                            OnException(ex);
                            // Returns straight away. OnException reports the error, or Cancelled
                            // if the read failed because the request was aborted, and the finally
                            // block still closes the output.
                            return;
                        }

                        // write the bytes to a local file
                        output.Write(buffer, 0, bytesRead);
                    } while (bytesRead > 0);

                    if (!cancelled)
                    {
                        input.Close();
                    }
                }
                catch (Exception ex)
                {
                    PLog.Exception(tag, "Exception reading response stream: " + ex.Message, ex, "GetResponseCallback");
                    OnException(ex);
                    return;
                }

                output.Flush();

                // A body shorter than the Content-Length, for example 6000 of 10000 bytes when the
                // stream ends early, is reported as cancelled rather than as an error.
                if (cancelled || (downloaded < totalDownloadSize))
                {
                    PLog.Info(tag, "Download cancelled", "GetResponseCallback");
                    Cancelled?.Invoke(this);
                }
                else
                {
                    PLog.Info(tag, "Download complete ", "GetResponseCallback");
                    if (isXmlResponse)
                    {
                        //process the returned file and throw it as a service exception if it is xml.  otherwise just return as is.  In this case - there was
                        //an error and we just want to fire the service exception.
                        try
                        {
                            //read the memory stream
                            var memoryStream = (MemoryStream)output;
                            // The XML is parsed for a ServiceException. XML without one is still
                            // treated as a failure, because a successful download is expected to
                            // be a zip.
                            ServiceResult serviceResult = ServiceResponseUtils.ProcessXmlResponse(memoryStream.ToArray());
                            if (serviceResult.ServiceException != null)
                            {
                                OnException(serviceResult.ServiceException);
                            }
                            else
                            {
                                PLog.Error(tag, "Response was xml, but did not contain a service exception.", "GetResponseCallback");
                                OnException(new ServiceException("Response contained no service exception.", ServiceError.UNEXPECTED_ERROR));
                            }
                        }
                        catch (Exception ex)
                        {
                            PLog.Exception(tag, "Exception processing xml response: " + ex.Message, ex, "GetResponseCallback");
                            OnException(new ServiceException(ServiceError.UNEXPECTED_ERROR, ex, "Error processing service response."));
                        }
                    }
                    else
                    {
                        // The file is closed before unzipping so it is fully written and no longer
                        // held open. Output is set to null so the finally block does not close it
                        // again.
                        output.Close();
                        output = null;

                        // Module file has successfully been downloaded. Decompress to module destination folder.
                        OnDownloadComplete();
                    }
                }
            }
            catch (Exception ex)
            {
                PLog.Exception(tag, "Exception during file download: " + ex.Message, ex, "GetResponseCallback");
                OnException(ex);
            }
            finally
            {
                // Close the filestream
                if (output != null)
                {
                    output.Close();
                }
            }
        }

        private void OnDownloadComplete()
        {
            try
            {
                int[] version = new int[1];
                PLog.Info(tag, "Unzipping file from " + tempSavePath + " to " + bundlePath + " ", "OnDownloadComplete");
                // decompress_File returns 1 for success, -1 when the archive cannot be opened and
                // -2 when extraction fails, as the log lines below name them. Any other value is
                // logged as unknown.
                int result = lzip.decompress_File(tempSavePath, bundlePath, version, null, null, null);
                switch (result)
                {
                    case 1:
                        PLog.Info(tag, "Unzip | success ", "OnDownloadComplete");
                        break;
                    case -1:
                        PLog.Warning(tag, "Unzip | could not initialize zip archive", "OnDownloadComplete");
                        break;
                    case -2:
                        PLog.Warning(tag, "Unzip | failed extraction ", "OnDownloadComplete");
                        break;
                    default:
                        PLog.Warning(tag, string.Format("Unzip | Unknown result: {0}", result), "OnDownloadComplete");
                        break;
                }

                try
                {
                    // The temp file is deleted whatever the unzip result. A failed delete is only
                    // logged and does not change the outcome.
                    File.Delete(tempSavePath);
                }
                catch (Exception ex)
                {
                    PLog.Exception(tag, "Failed to delete temp file: " + ex.Message, ex, "OnDownloadComplete");
                }

                // Only result 1 counts as success. Every other code becomes an UNEXPECTED_ERROR
                // ServiceException carried by Complete.
                var exception = (result == 1) ?
                    null :
                    new ServiceException(string.Format("Failed to unpack data ({0})", result), ServiceError.UNEXPECTED_ERROR);
                InvokeCompleteEvent(exception);
            }
            catch (Exception ex)
            {
                PLog.Exception(tag, "Unzipping bundle file failed: " + ex.Message + " ", ex, "OnDownloadComplete");
                InvokeCompleteEvent(new ServiceException(ServiceError.UNEXPECTED_ERROR, ex, "Error unpacking data."));
            }
        }

        private void InvokeCompleteEvent(ServiceException e)
        {
            PLog.Info(tag, e != null ?
                "Download completed with error: " + e.Message :
                "Download completed successfully", "InvokeCompleteEvent");

            // With no subscribers, the completion, including any error, is only logged.
            if (Complete == null || Complete.GetInvocationList().Length == 0)
            {
                PLog.Warning(tag, "Nobody is listening to the complete event!", "InvokeCompleteEvent");
                return;
            }

            Complete.Invoke(this, e);
        }

        /// <summary>
        /// Call this to cancel an active download.  If there is no download
        /// active, you will still get the download cancelled event.
        /// </summary>
        public void Abort()
        {
            // With a request in flight, this only sets the flag and aborts the request. Cancelled
            // then comes from GetResponseCallback, either through OnException on the
            // RequestCanceled WebException or through the flag check after the read loop. Without
            // a request nothing has started, so Cancelled is raised directly.
            if (webRequest != null)
            {
                try
                {
                    cancelled = true;
                    webRequest.Abort();
                }
                catch (Exception ex)
                {
                    PLog.Exception(tag, "Exception thrown when download was aborted: " + ex.Message, ex, "Abort");
                }
            }
            else
            {
                PLog.Info(tag, "Download cancelled", "Abort");
                Cancelled?.Invoke(this);
            }
        }

        private void OnException(Exception e)
        {
            // An aborted request surfaces as a WebException with status RequestCanceled, whether
            // the abort came from Abort or from TimeoutCallback, so timeouts are also reported as
            // Cancelled. Any other exception goes to Complete, wrapped as a ServiceException.
            var webException = e as WebException;

            //Abort() would've sent an exception which we didn't want to treat as an error if this flag is set
            if (webException != null && webException.Status == WebExceptionStatus.RequestCanceled)
            {
                Cancelled?.Invoke(this);
                return;
            }
            InvokeCompleteEvent(ServiceException.WrapServiceException(e));
        }

        private void DetectDownloadStart(IProductDownload download, float process)
        {
            // Written as !(process > 0f) so that zero, negative values and NaN all return early.
            // The handler removes itself on the first positive value, so Start fires at most once.
            if (!(process > 0f))
            {
                return;
            }
            Progress -= DetectDownloadStart;
            Start?.Invoke(download);
        }

        private byte[] GetPostData()
        {
            var postParams = GetPostParams();
            // Example: the parameters user-key=U and product-key=P give the body
            // user-key=U&product-key=P, which is sent as UTF-8.
            var strPostParams = string.Join("&", postParams);
            return Encoding.UTF8.GetBytes(strPostParams);
        }

        private IEnumerable<string> GetPostParams()
        {
            var result = new List<string>();
            Dictionary<string, string> requestInfo = ServiceManager.GetDefaultParams(false);
            requestInfo.Add("user-key", userKey);
            requestInfo.Add("product-key", productKey);
            requestInfo.Add("license-key", licenseKey);

            foreach (var key in requestInfo.Keys)
            {
                result.Add(key + "=" + requestInfo[key]);
            }
            return result;
        }

        private static void TimeoutCallback(object state, bool timedOut)
        {
            PLog.Info(InternalTag, string.Format("Product Download timeout called with timeout: {0}", timedOut), "TimeoutCallback");
            // timedOut is false when the response handle was signalled first. The wait was
            // registered to run once, so nothing further happens after a response arrives.
            if (!timedOut) { return; }

            var request = state as HttpWebRequest;
            if (request != null)
            {
                request.Abort(); // Abort the request
            }
        }

        public string UserKey
        {
            get { return userKey; }
        }

        public string ProductKey
        {
            get { return productKey; }
        }

        public string LicenseKey
        {
            get { return licenseKey; }
        }

        public string BundlePath
        {
            get { return bundlePath; }
        }
    }

}
