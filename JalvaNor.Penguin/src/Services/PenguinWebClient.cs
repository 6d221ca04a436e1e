/*
 * Wraps WebClient so that every request it creates gets a millisecond timeout, and enforces that
 * same timeout on asynchronous downloads with a one-shot timer that cancels them.
 * DownloadDataAsync passes the caller's delegate as the user state. The completed handler disposes
 * the timer, turns a cancellation into a WebException with Timeout status, and hands either data
 * or error to that delegate. Only one timer is held, so starting a second download replaces the
 * first download's timer.
 */
using UnityEngine;
using System.Net;
using System;

namespace JalvaNor.Penguin.Services
{
  public class PenguinWebClient : WebClient
  {
    public int Timeout { get; set; }

    private System.Threading.Timer asyncTimeoutTimer;

    /// <summary>
    /// The default timeout is 30000 ms (30 seconds).
    /// </summary>
    public PenguinWebClient() : this(30000)
    {
    }

    public PenguinWebClient(int timeout)
    {
      this.Timeout = timeout;
    }

    public delegate void DownloadDataCompleteDelegate(byte[] data, Exception e);

    protected override WebRequest GetWebRequest(System.Uri uri)
    {
      WebRequest w = base.GetWebRequest(uri);
      w.Timeout = this.Timeout;
      return w;
    }

    public void DownloadDataAsync(string url, DownloadDataCompleteDelegate complete)
    {
      // Removing before adding keeps the handler attached once, even when this method is called
      // repeatedly on the same client.
      this.DownloadDataCompleted -= new DownloadDataCompletedEventHandler(OnDownloadDataCompleted);
      this.DownloadDataCompleted += new DownloadDataCompletedEventHandler(OnDownloadDataCompleted);
      base.DownloadDataAsync(new System.Uri(url), complete);
      // Asynchronous requests ignore the request Timeout, so the download is cancelled when it elapses.
      if (asyncTimeoutTimer != null)
      {
        asyncTimeoutTimer.Dispose();
      }
      // The due time is Timeout ms and the period is Infinite, so the timer fires once.
      asyncTimeoutTimer = new System.Threading.Timer(state => this.CancelAsync(), null, this.Timeout, System.Threading.Timeout.Infinite);
    }

    private void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs args)
    {
      byte[] data = null;
      Exception error = null;

      DownloadDataCompleteDelegate callback = args.UserState as DownloadDataCompleteDelegate;

      if (asyncTimeoutTimer != null)
      {
        asyncTimeoutTimer.Dispose();
        asyncTimeoutTimer = null;
      }

      if (args.Error != null || args.Cancelled)
      {
        // A cancelled download carries no Error, so any cancellation is reported as a timeout,
        // whatever triggered it.
        error = args.Error ?? new WebException("The request was cancelled.", WebExceptionStatus.Timeout);
      }
      else
      {
        data = args.Result;
      }

      if (callback != null)
      {
        // On success error is null; otherwise data is null.
        callback(data, error);
      }
    }
  }
}
