using UnityEngine;
using System.Net;
using System;

namespace JalvaNor.Penguin.Services
{
  public class PenguinWebClient : WebClient
  {
    public int Timeout { get; set; }

    /// <summary>
    /// Default request timeout is 30000 milliseconds.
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
      // Every request made by this client gets the current Timeout, so changing it affects later
      // requests only.
      w.Timeout = this.Timeout;
      return w;
    }

    public void DownloadDataAsync(string url, DownloadDataCompleteDelegate complete)
    {
      // Removing before adding keeps exactly one handler attached however often this is called.
      this.DownloadDataCompleted -= new DownloadDataCompletedEventHandler(OnDownloadDataCompleted);
      this.DownloadDataCompleted += new DownloadDataCompletedEventHandler(OnDownloadDataCompleted);
      // The callback rides as the user state and is recovered in the completion handler.
      base.DownloadDataAsync(new System.Uri(url), complete);
    }

    private void OnDownloadDataCompleted(object sender, DownloadDataCompletedEventArgs args)
    {
      byte[] data = null;
      Exception error = null;

      DownloadDataCompleteDelegate callback = args.UserState as DownloadDataCompleteDelegate;

      if (args.Error != null)
      {
        error = args.Error;
      }
      else
      {
        data = args.Result;
      }

      if (callback != null)
      {
        // Exactly one of data or error is set; a callback that is missing is skipped silently.
        callback(data, error);
      }
    }
  }
}
