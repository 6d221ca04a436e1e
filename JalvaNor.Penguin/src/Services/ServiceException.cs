/*
 * Carries a ServiceError alongside the usual exception message and inner exception, plus optional
 * extra text. WrapServiceException maps any exception into this type. Existing ServiceExceptions
 * pass through unchanged, and web timeouts become SERVICE_TIMEOUT. Other web failures become
 * SERVICE_UNREACHABLE, full-disk errors DISK_FULL, and everything else UNEXPECTED_ERROR. Message
 * puts the error's ToString text in front of the base message.
 */
using System;
using System.Net;
using JalvaNor.Penguin.Managers;
using JalvaNor.Penguin.Util;

namespace JalvaNor.Penguin.Services
{
    public class ServiceException : Exception
    {
        private string extraInfo;

        public ServiceException(ServiceError error)
            : base("")
        {
            Error = error;
        }

        /// <summary>
        /// This text becomes both the base message and ExtraInfo. The (error, message) overload
        /// sets only the base message.
        /// </summary>
        public ServiceException(string extraInfo, ServiceError error)
            : base(extraInfo)
        {
            Error = error;
            this.extraInfo = extraInfo;
        }

        public ServiceException(ServiceError error, string message)
            : base(message)
        {
            Error = error;
        }

        /// <summary>
        /// x must not be null, because its Message is read in the base call.
        /// </summary>
        public ServiceException(ServiceError error, Exception x)
            : base(x.Message, x)
        {
            Error = error;
        }

        public ServiceException(ServiceError error, Exception x, string extraInfo)
            : base(x.Message, x)
        {
            Error = error;
            this.extraInfo = extraInfo;
        }

        public static ServiceException WrapServiceException(Exception e)
        {
            if (e is ServiceException exc)
                return exc;

            if (e is WebException web)
            {
                if (web.Status == WebExceptionStatus.Timeout)
                {
                    return new ServiceException(ServiceError.SERVICE_TIMEOUT, web);
                }

                // For example, a NameResolutionFailure status gives "NameResolutionFailure (1)",
                // which is kept as ExtraInfo.
                var status = $"{web.Status} ({(int)web.Status})";
                PLog.Info("ServiceException", "WebException with status '" + status + "', wrapped to SERVICE_UNREACHABLE",
                    "WrapServiceException");
                return new ServiceException(ServiceError.SERVICE_UNREACHABLE, web, status);
            }

            if (StorageManager.IsDiskFull(e))
            {
                return new ServiceException(ServiceError.DISK_FULL, e);
            }

            PLog.Info("ServiceException", "Unknown error '" + e.Message + "', wrapped to UNEXPECTED_ERROR",
                "WrapServiceException");
            return new ServiceException(ServiceError.UNEXPECTED_ERROR, e, e.Message);
        }

        /// <summary>
        /// Trim drops the trailing space when the base message is empty, so new
        /// ServiceException(error) yields just the error's ToString text.
        /// </summary>
        public override string Message => $"{Error} {base.Message}".Trim();

        public ServiceError Error { get; }

        public string DefaultErrorMessage => Error.Message;

        public string ExtraInfo => extraInfo;
    }
}
