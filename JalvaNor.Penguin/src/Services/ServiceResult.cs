/*
 * Plain holder for the outcome of one service call: the result text or a ServiceException, the
 * HTTP response code, and optional name, version and tag fields for the caller. ServiceInvoker
 * sets ResponseCode on every call and sets either Result or ServiceException. Check
 * ServiceException first, since Result stays null whenever it is set.
 */
namespace JalvaNor.Penguin.Services
{
    public class ServiceResult
    {
        private string serviceName;

        private string serviceVersion;

        private string result;

        private long responseCode;

        private ServiceException serviceException;

        private object tag;

        public string ServiceName
        {
            get { return serviceName; }
            set { serviceName = value; }
        }

        public string ServiceVersion
        {
            get { return serviceVersion; }
            set { serviceVersion = value; }
        }

        public string Result
        {
            get { return result; }
            set { result = value; }
        }

        public ServiceException ServiceException
        {
            get { return serviceException; }
            set { serviceException = value; }
        }

        public long ResponseCode
        {
            get { return responseCode; }
            set { responseCode = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }
    }
}
