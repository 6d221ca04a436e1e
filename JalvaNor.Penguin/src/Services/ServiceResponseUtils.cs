/*
 * Turns raw service response bytes into a ServiceResult or a ServiceException, and reads a stream
 * fully into a byte array. The reply is expected as UTF-8 XML whose root holds either an exception
 * element with code and message, or a result element. The result's inner text becomes Result. The
 * exception element is checked first, so it wins when both appear. A reply with neither throws
 * UNEXPECTED_ERROR.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace JalvaNor.Penguin.Services
{
    public abstract class ServiceResponseUtils
    {
        public static ServiceResult ProcessXmlResponse(byte[] data)
        {
            if (data == null)
            {
                throw new ServiceException("Service returned no data.", ServiceError.UNEXPECTED_ERROR);
            }

            try
            {
                var stringData = Encoding.UTF8.GetString(data);
                var xmlDoc = new XmlDocument();
                // A null resolver stops the parser from fetching external entities or DTDs that
                // the reply references.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(stringData);
                var exceptionNode = xmlDoc.DocumentElement["exception"];
                var resultNode = xmlDoc.DocumentElement["result"];

                if (exceptionNode != null)
                {
                    // Unknown codes map to UNKNOWN_ERROR_CODE. A missing code or message element
                    // throws NullReferenceException, which the general catch turns into
                    // UNEXPECTED_ERROR.
                    var error = ServiceError.ByCode(exceptionNode["code"].InnerText);
                    var msg = exceptionNode["message"].InnerText;
                    throw new ServiceException(error, msg);
                }

                if (resultNode != null)
                {
                    return new ServiceResult {Result = resultNode.InnerText};
                }
            }
            catch (ServiceException e)
            {
                // Rethrown so that the server's own error is not rewrapped by the general catch
                // below.
                throw e;
            }
            catch (System.Exception e)
            {
                throw new ServiceException(ServiceError.UNEXPECTED_ERROR, e, "Error processing service result.");
            }

            throw new ServiceException("Unknown service result format.", ServiceError.UNEXPECTED_ERROR);
        }

        public static byte[] ReadAllBytes(Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0 at end of stream. The input stream is
            // left open.
            var buffer = new byte[16*1024];
            using (var ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }
    }
}
