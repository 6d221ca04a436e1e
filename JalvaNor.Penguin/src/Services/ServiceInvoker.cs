/*
 * Sends POST requests to versioned service URLs and turns the HTTP outcome into a ServiceResult.
 * InvokeService is a coroutine, and ServiceResult is valid only after it has run to completion.
 * That property is overwritten by every call on the same instance. A 200 reply is parsed as XML by
 * ServiceResponseUtils, and other status codes map to fixed ServiceErrors. The raw status is
 * always copied into ResponseCode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Util;
using UnityEngine.Networking;

namespace JalvaNor.Penguin.Services
{
    public class ServiceInvoker
    {
        private const string TAG = "ServiceInvoker";

        private readonly string hostName;

        private readonly string protocol;

        private readonly string version;

        public ServiceResult ServiceResult { get; private set; }

        public ServiceInvoker(string hostName, string protocol, string version)
        {
            this.hostName = hostName;
            this.protocol = protocol;
            this.version = version;
        }

        public string GetServiceUrl(string service)
        {
            return protocol + "://" + hostName + "/services/" + version + "/" + service;
        }

        /// <summary>
        /// Produces url?k1=v1&amp;k2=v2 in the dictionary's enumeration order, without URL-encoding
        /// keys or values. An empty dictionary leaves a trailing "?".
        /// </summary>
        private static string BuildGetString(string url, Dictionary<string, string> args)
        {
            var serviceCall = url + "?";

            var i = 0;
            foreach (var key in args.Keys)
            {
                if (i > 0)
                    serviceCall = serviceCall + "&";

                serviceCall = serviceCall + key + "=" + args[key];
                i++;
            }

            return serviceCall;
        }

        /// <summary>
        /// UnityWebRequest reports response code 0 when no HTTP response was received at all.
        /// </summary>
        private const long RESPONSE_CODE_UNREACHABLE = 0;

        private const long RESPONSE_CODE_OK = 200;

        private const long RESPONSE_CODE_GONE = 410;

        private const long RESPONSE_CODE_BAD_GATEWAY = 502;

        private const long RESPONSE_CODE_MAINTENANCE = 503;

        private const long RESPONSE_CODE_TIMEOUT = 504;

        /// <summary>
        /// args are sent as form fields. The certificate callback assigned first is process-wide,
        /// so it applies to every .NET web request, not only this one.
        /// </summary>
        public IEnumerator InvokeService(string name, Dictionary<string, string> args)
        {
            // Let the app controller validate server certificates
            ServicePointManager.ServerCertificateValidationCallback =
                AppController.TrustCertificate;

            var url = GetServiceUrl(name);

            var s = "Calling service '" + url + "'";
            PLog.Debug(TAG, s, "InvokeService");

            var request = UnityWebRequest.Post(url, args);
            // UnityWebRequest timeouts are measured in seconds.
            request.timeout = 20;
            yield return request.SendWebRequest();

            var responseCode = request.responseCode;

            if (responseCode != RESPONSE_CODE_OK)
            {
                PLog.Warning(TAG, $"Service '{name}' finished with response code {responseCode}", "InvokeService");
            }

            switch (responseCode)
            {
                case RESPONSE_CODE_UNREACHABLE:
                    ServiceResult = new ServiceResult
                        {ServiceException = new ServiceException(ServiceError.SERVICE_UNREACHABLE)};
                    break;
                case RESPONSE_CODE_OK:
                    try
                    {
                        // Only ServiceException is caught here. ProcessXmlResponse converts parse
                        // failures and server-reported errors into that type, so both end up
                        // stored on the result instead of thrown.
                        ServiceResult = ServiceResponseUtils.ProcessXmlResponse(request.downloadHandler.data);
                    }
                    catch (ServiceException e)
                    {
                        ServiceResult = new ServiceResult {ServiceException = e};
                    }

                    break;
                case RESPONSE_CODE_GONE:
                    ServiceResult = new ServiceResult {ServiceException = new ServiceException(ServiceError.SERVICE_GONE)};
                    break;
                case RESPONSE_CODE_MAINTENANCE:
                    ServiceResult = new ServiceResult
                        {ServiceException = new ServiceException(ServiceError.SERVICE_MAINTENANCE)};
                    break;
                case RESPONSE_CODE_BAD_GATEWAY:
                // Bad gateway and gateway timeout are both reported as SERVICE_UNAVAILABLE, not as
                // a timeout.
                case RESPONSE_CODE_TIMEOUT:
                    ServiceResult = new ServiceResult
                        {ServiceException = new ServiceException(ServiceError.SERVICE_UNAVAILABLE)};
                    break;
                // Any other code, such as 404 or 500, yields UNEXPECTED_RESPONSE_CODE.
                default:
                    ServiceResult = new ServiceResult
                        {ServiceException = new ServiceException(ServiceError.UNEXPECTED_RESPONSE_CODE)};
                    break;
            }

            // Every branch above assigns ServiceResult, so it is non-null here and always records
            // the raw status.
            ServiceResult.ResponseCode = responseCode;
            request.Dispose();
        }
    }
}
