// Stand-in for the app's content server (the Wapiti web services, HTTP + XML): listens on 127.0.0.1 and answers POST /services/{version}/{service} from what it was sent and what it stores.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ContentServerStandIn
{
    /// <summary>
    /// A refusal or error that the app's ServiceError knows, answered as an &lt;exception&gt; element.
    /// </summary>
    public class ServiceFault : Exception
    {
        private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>
        {
            { "INTERNAL_ERROR", "E95382" }, { "UNEXPECTED_ERROR", "E45370" },
            { "USER_NOT_FOUND", "E12308" }, { "USER_NOT_AUTHENTICATED", "E53370" }, { "USER_NOT_VERIFIED", "E22905" },
            { "USER_DUPLICATE_EMAIL", "E82931" }, { "PASSWORD_NOT_COMPLIANT", "E76677" },
            { "TOKEN_CONSTRAINT_VIOLATED", "E68249" }, { "TOKEN_EVROVO_QR_UNKNOWN", "E24308" },
            { "SELMEREX_USER_NOT_FOUND", "E25221" }, { "SELMEREX_USER_NOT_AUTHENTICATED", "E49229" },
            { "SELMEREX_NO_PROVISIONING", "E99205" }, { "SELMEREX_NO_SUBSCRIPTION", "E66302" },
            { "APPLE_PURCHASE_FAILED", "E83162" }, { "GOOGLE_PURCHASE_FAILED", "E78295" },
        };

        public ServiceFault(string error, string detail) : base(detail)
        {
            Error = error;
            Code = Codes[error];
        }

        public string Error { get; }

        public string Code { get; }
    }

    /// <summary>
    /// The server: an HttpListener on 127.0.0.1 (and localhost) at one port, one request per pool
    /// thread, all stored state guarded by one lock. The services themselves are in Services.cs.
    /// </summary>
    public partial class ContentServer
    {
        private readonly string dataFolder;
        private readonly object sync = new object();
        private HttpListener listener;

        public ContentServer(string dataFolder)
        {
            this.dataFolder = Path.GetFullPath(dataFolder);
            LoadData();
        }

        public int Port { get; private set; }

        /// <summary>"http://127.0.0.1:{port}/"; the app's services host is "127.0.0.1:{port}", protocol "http".</summary>
        public string BaseUrl { get; private set; }

        /// <summary>Starts listening; port 0 picks a free loopback port. Returns the port used.</summary>
        public int Start(int port)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            Port = port;
            BaseUrl = $"http://127.0.0.1:{port}/";
            var running = listener;
            new Thread(() => Listen(running)) { IsBackground = true, Name = "ContentServer" }.Start();
            return port;
        }

        public void Stop()
        {
            var running = listener;
            listener = null;
            running?.Close();
        }

        private void Listen(HttpListener running)
        {
            while (running.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = running.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                var segments = request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (segments.Length > 0 && segments[0] == "services")
                    HandleService(request, response, segments);
                else if (segments.Length > 1 && segments[0] == "files")
                    SendFile(response, string.Join("/", segments.Skip(1)));
                else if (segments.Length == 2 && segments[0] == "selmerex" && segments[1] == "login")
                    HandleLibraryLogin(request, response);
                else if (segments.Length == 0)
                    Send(response, 200, "text/plain; charset=utf-8", "Content-server stand-in: POST /services/{version}/{service}\n");
                else
                    Send(response, 404, "text/plain; charset=utf-8", "Not found\n");
            }
            catch (Exception e)
            {
                try { Send(response, 500, "text/plain; charset=utf-8", e.Message); } catch (Exception) { }
            }
        }

        private void HandleService(HttpListenerRequest request, HttpListenerResponse response, string[] segments)
        {
            if (request.HttpMethod != "POST")
            {
                Send(response, 405, "text/plain; charset=utf-8", "Services take POST only\n");
                return;
            }
            var version = segments.Length == 3 ? segments[1] : "";
            var service = segments.Length == 3 ? segments[2] : "";
            var form = ParseForm(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
            XElement answer;
            try
            {
                if (service.Length == 0)
                    throw Malformed("Expected /services/{version}/{service}.");
                Require(form, "application-key");
                if (service == "download_product")
                {
                    byte[] zip;
                    lock (sync) zip = DownloadProduct(form);
                    Send(response, 200, "application/zip", zip);
                    return;
                }
                XElement result;
                lock (sync) result = Invoke(service, form);
                answer = new XElement("result", result.ToString(SaveOptions.DisableFormatting));
            }
            catch (ServiceFault fault)
            {
                answer = ExceptionElement(fault);
            }
            catch (Exception e)
            {
                answer = ExceptionElement(new ServiceFault("INTERNAL_ERROR", e.Message));
            }
            var document = new XElement("service-response", new XAttribute("service", service), new XAttribute("version", version), answer);
            Send(response, 200, "text/xml; charset=utf-8", "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + document.ToString(SaveOptions.DisableFormatting));
        }

        private static XElement ExceptionElement(ServiceFault fault)
        {
            return new XElement("exception", new XElement("code", fault.Code), new XElement("message", fault.Error + ": " + fault.Message));
        }

        /// <summary>The library (Selmerex) login page: a form, answered by a redirect to evrovo://access/{token} or evrovo://invalid.</summary>
        private void HandleLibraryLogin(HttpListenerRequest request, HttpListenerResponse response)
        {
            var form = request.HttpMethod == "POST"
                ? ParseForm(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd())
                : ParseForm(request.Url.Query.TrimStart('?'));
            if (!form.ContainsKey("username"))
            {
                Send(response, 200, "text/html; charset=utf-8",
                    "<html><body><h1>Bibliotheek (stand-in)</h1><form method=\"post\">" +
                    "<input name=\"username\"/><input name=\"password\" type=\"password\"/><button>Inloggen</button></form></body></html>");
                return;
            }
            string target;
            lock (sync) target = LibraryLogin(form["username"], form.TryGetValue("password", out var password) ? password : null);
            response.StatusCode = 302;
            response.AddHeader("Location", target);
            response.Close();
        }

        private void SendFile(HttpListenerResponse response, string relativePath)
        {
            var root = Path.Combine(dataFolder, "files");
            var path = Path.GetFullPath(Path.Combine(root, relativePath));
            if (!path.StartsWith(root + Path.DirectorySeparatorChar) || !File.Exists(path))
            {
                Send(response, 404, "text/plain; charset=utf-8", "Not found\n");
                return;
            }
            var type = path.EndsWith(".txt") ? "text/plain; charset=utf-8" : path.EndsWith(".xml") ? "text/xml; charset=utf-8" : path.EndsWith(".png") ? "image/png" : "application/octet-stream";
            Send(response, 200, type, File.ReadAllBytes(path));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, string body)
        {
            Send(response, status, contentType, new UTF8Encoding(false).GetBytes(body));
        }

        private static void Send(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>application/x-www-form-urlencoded; empty values count as absent.</summary>
        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (var pair in body.Split('&'))
            {
                var eq = pair.IndexOf('=');
                if (eq <= 0 || eq == pair.Length - 1) continue;
                form[Decode(pair.Substring(0, eq))] = Decode(pair.Substring(eq + 1));
            }
            return form;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static string Require(Dictionary<string, string> form, string field)
        {
            if (form.TryGetValue(field, out var value) && value.Trim().Length > 0) return value.Trim();
            throw Malformed($"Missing field '{field}'.");
        }

        private static ServiceFault Malformed(string detail)
        {
            return new ServiceFault("UNEXPECTED_ERROR", detail);
        }

        /// <summary>A zip archive of the given entries (name → content), in the given order.</summary>
        private static byte[] Zip(IEnumerable<KeyValuePair<string, byte[]>> entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var entry in entries)
                    {
                        using (var output = archive.CreateEntry(entry.Key).Open())
                            output.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>Files under a folder, keyed by their '/'-separated path relative to it.</summary>
        private static List<KeyValuePair<string, byte[]>> FilesOf(string folder)
        {
            if (!Directory.Exists(folder)) return new List<KeyValuePair<string, byte[]>>();
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => new KeyValuePair<string, byte[]>(p.Substring(folder.Length + 1).Replace('\\', '/'), File.ReadAllBytes(p)))
                .ToList();
        }
    }
}
