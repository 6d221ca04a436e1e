/*
 * Decides whether the app has internet access. HasInternet accepts Unity's reachability flag
 * whenever it reports a connection. Only when the flag says NotReachable does it probe the service
 * host with a web request, blocking the calling thread until the request finishes, fails or
 * reaches the poll limit.
 */
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Util;
using System;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace JalvaNor.Penguin.Source.Controllers
{
    public static class ConnectionController
    {
        private const string TAG = "ConnectionController";

        /// <summary>
        /// Serves as the request timeout in seconds and, times 1000, as the poll limit in
        /// milliseconds, so 5 gives 5000 ms, which is 50 sleeps of SLEEPY_TIME.
        /// </summary>
        private const int TIMEOUT = 5;
        private const int SLEEPY_TIME = 100;

        public static bool HasInternet()
        {
            // First, check the internet reachability of the device. If not reachable, fall back to a custom connection check.
            if (Application.internetReachability == NetworkReachability.NotReachable )
            {
                PLog.Info("Application.internetReachability failed, doing custom connection check.");
                return CheckHostConnection();
            }
            return true;
        }

        private static bool CheckHostConnection()
        {
            string host = null;
            try
            {
                // The host comes from ServiceManager only when both Protocol and Host are set;
                // otherwise a built-in address is probed.
                if (ServiceManager.Protocol != null && ServiceManager.Host != null)
                {
                    host = ServiceManager.Protocol + "://" + ServiceManager.Host;
                }
                else
                {
                    host = "https://api-01.service.example";
                }
                UnityWebRequest www = new UnityWebRequest(host);
                www.timeout = TIMEOUT;
                www.SendWebRequest();

                int limit = TIMEOUT * 1000;
                int sleepTime = 0;
                // The loop polls rather than yielding, so the caller waits on this thread.
                // Reaching the limit counts as no connection, even if the request would still have
                // succeeded.
                while (!www.isDone)
                {
                    Thread.Sleep(SLEEPY_TIME);
                    sleepTime = sleepTime + SLEEPY_TIME;
                    if (sleepTime >= limit)
                    {
                        PLog.Warning(TAG, "Reached the sleep limit.", "CheckHostConnection");
                        return false;
                    }
                }
                if (www.isHttpError || www.isNetworkError)
                {
                    PLog.Error(TAG, "Request failed to host '" + host + "': " + "'" + www.error + "'", "CheckHostConnection");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                PLog.Exception(TAG, "Failed to check connection to host '" + host + "'", ex, "CheckHostConnection");
                return false;
            }
        }
    }
}
