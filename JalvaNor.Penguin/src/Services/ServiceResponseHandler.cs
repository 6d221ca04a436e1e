/*
 * Adapts a WebClient upload-values completion event to a pair of success and error callbacks. A
 * successful, uncancelled reply is parsed into a ServiceResult and passed to the success callback.
 * Any failure, including one thrown by that callback, reaches the error callback as a
 * ServiceException via WrapServiceException.
 */
using System;
using System.Net;

namespace JalvaNor.Penguin.Services
{
    public class ServiceResponseHandler
    {
        private OnSuccessHandler onSuccess;

        private OnErrorHandler onError;

        public ServiceResponseHandler(OnSuccessHandler success, OnErrorHandler error)
        {
            onSuccess = success;
            onError = error;
        }

        public void Complete(object sender, UploadValuesCompletedEventArgs args)
        {
            try
            {
                if (args.Error == null && !args.Cancelled && args.Result != null)
                {
                    var result = ServiceResponseUtils.ProcessXmlResponse(args.Result);

                    try
                    {
                        onSuccess(result);
                    }
                    catch (Exception e)
                    {
                        // Errors thrown by onSuccess are reported here. If onError throws in turn,
                        // the outer catch calls onError again.
                        onError(ServiceException.WrapServiceException(e));
                    }
                }
                else
                {
                    onError(ServiceException.WrapServiceException(args.Error));
                }
            }
            catch (Exception e)
            {
                onError(ServiceException.WrapServiceException(e));
            }
        }
    }
}
