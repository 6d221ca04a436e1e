/*
 * Downloads a URL to a file path in one of two ways. DownloadFileAsync streams the response to
 * disk with HttpWebRequest and reports the result through a callback. DownloadFile is a coroutine
 * using UnityWebRequest, after which the caller reads IsSuccess and Exception. Both ways can
 * report progress as a value from 0 to 1 through the optional callback given at construction. Only
 * the coroutine sets isSuccess and exception. The asynchronous method reports solely through
 * onComplete.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Security;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.Utils;
using JalvaNor.Penguin.App;

namespace JalvaNor.Penguin.Source.Util
{
    public class Downloader
    {
        private readonly string url;
        private readonly string savePath;
        private readonly UnityAction<float> progressCallback;
        private bool isSuccess;
        private Exception exception;

        /// <summary>
        /// The save path is required here, while the URL is not checked until a request is created.
        /// </summary>
        public Downloader(string url, string savePath, UnityAction<float> progressCallback = null)
        {
            if (savePath == null)
            {
                throw new ArgumentNullException("savePath");
            }
					
            this.url = url;
            this.savePath = savePath;
            this.progressCallback = progressCallback;
        }

        /// <summary>
        /// Errors from creating the request are reported synchronously on the calling thread; later
        /// errors and success are reported from the response callback.
        /// </summary>
        public void DownloadFileAsync(Action<Exception, object> onComplete, object tag)
        {
            try
            {
                HttpWebRequest webRequest = WebRequest.CreateHttp(url);

                webRequest.BeginGetResponse(asyncResult =>
                {
                    try
                    {
                        using(HttpWebResponse response = (HttpWebResponse) webRequest.EndGetResponse(asyncResult))
                        {
                            long contentLength = response.ContentLength;
                            long totalReadBytes = 0;
                            int lastProgress = 0;
                            // Data is copied in chunks of 1024 bytes, and each chunk is written
                            // before the next read.
                            int readBuffer = 1024;

                            byte[] buffer = new byte[readBuffer];
                            // Create truncates any existing file at savePath. The stream is
                            // closed even if an exception is thrown.
                            using(FileStream fileStream = File.Create(savePath))
                            {

                            using(Stream inputStream = response.GetResponseStream())
                            {
                                int read = inputStream.Read(buffer, 0, buffer.Length);

                                while(read > 0)
                                {
                                    if(progressCallback != null)
                                    {
                                        totalReadBytes += read;
                                        // For example, with a content length of 2048, the first
                                        // 1024 bytes give 50, which is reported as 0.5; the
                                        // callback fires only when the whole percentage changes.
                                        int newProgress = (int)(1f * totalReadBytes / contentLength * 100);
                                        if(newProgress != lastProgress)
                                        {
                                            lastProgress = newProgress;
                                            // A local copy is captured so the queued lambda
                                            // reports the value from this iteration, not a later
                                            // one.
                                            int progress = lastProgress;
                                            UnityThread.ExecuteInUpdate(() => progressCallback(1f * progress / 100));
                                        }
                                    }

                                    fileStream.Write(buffer, 0, read);

                                    read = inputStream.Read(buffer, 0, buffer.Length);
                                }
                            }

                            fileStream.Flush();
                            fileStream.Close();
                            }
                        }
                        
                        // The callback runs on the thread that completed the response, not the
                        // Unity main thread, and only after the file stream is closed.
                        if (onComplete != null) onComplete(null, tag);
                    }
                    catch (Exception e)
                    {
                        PLog.Exception(String.Format("[Downloader] Exception downloading '{0}' async", webRequest.RequestUri), e);
                        
                        if (onComplete != null) onComplete(e, tag);
                    }
                }, savePath);
            }
            catch(Exception e)
            {
                if (onComplete != null) onComplete(e, tag);
            }
        }

        /// <summary>
        /// Must be run as a coroutine to completion; afterwards, IsSuccess is true only if the file
        /// was saved, and otherwise Exception describes the failure.
        /// </summary>
        public IEnumerator DownloadFile()
        {
            UnityWebRequest request;
            try
            {
                request = UnityWebRequest.Get(url);
            }
            catch (Exception e)
            {
                exception = e;

                yield break;
            }
            
            DateTime start = DateTime.Now;

            // Without a progress callback, the coroutine simply waits for the request; with one,
            // it polls once per frame and reports UnityWebRequest's progress value.
            if(progressCallback == null)
            {
                yield return request.SendWebRequest();
            }
            else
            {
                UnityWebRequestAsyncOperation operation = request.SendWebRequest();

                while (!operation.isDone)
                {
                    progressCallback(operation.progress);

                    yield return new WaitForEndOfFrame();
                }
            }

            DateTime end = DateTime.Now;
            TimeSpan elapsed = end.Subtract(start);
            PLog.Debug(String.Format("Download took {0} milliseconds.", elapsed.TotalMilliseconds));

            if (request.isNetworkError || request.isHttpError)
            {
                // Only the two error flags go into the message; the response code and error text
                // are not included.
                exception = new Exception(String.Format("Webrequest failed with isNetworkError = {0} and isHttpError = {1}", request.isNetworkError, request.isHttpError));
            }
            else
            {
                try
                {
                    // Save file
                    start = DateTime.Now;
                    // The whole body is held in memory and written in one call, unlike the
                    // streaming asynchronous path.
                    StorageManager.SaveFile(savePath, request.downloadHandler.data);
                    isSuccess = true;
                    end = DateTime.Now;
                    elapsed = end.Subtract(start);
                    PLog.Debug(String.Format("Saving took {0} milliseconds.", elapsed.TotalMilliseconds));
                }
                catch (Exception e)
                {
                    exception = new Exception("Failed to save file to '" + savePath + "'", e);
                }
            }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
        }

        public Exception Exception
        {
            get { return exception; }
        }
    }
}
