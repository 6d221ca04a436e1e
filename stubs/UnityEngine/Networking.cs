// Stand-in for Unity's UnityEngine.Networking: UnityWebRequest over real HTTP (HttpWebRequest on a worker thread, completion seen by the frame loop), file:// URLs read from disk, WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	/// <summary>Form fields sent as application/x-www-form-urlencoded.</summary>
	public class WWWForm
	{
		/// <summary>
		/// Imitates Unity's web request classes. SendWebRequest runs the HTTP exchange with
		/// HttpWebRequest on a background thread, or reads file URLs from disk, and the frame loop
		/// polls the returned operation until the worker marks the request done. Form fields are
		/// URL-encoded into a UTF-8 body.
		/// </summary>
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) => m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
		public byte[] data => Encoding.UTF8.GetBytes(Encode(m_Fields));
		internal static string Encode(IEnumerable<KeyValuePair<string, string>> fields) => string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value ?? "")));
	}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class CertificateHandler : IDisposable
	{
		protected internal virtual bool ValidateCertificate(byte[] certificateData) => false;
		public void Dispose() { }
	}

	public class UploadHandler : IDisposable
	{
		internal byte[] m_Data;
		public byte[] data => m_Data;
		public string contentType { get; set; }
		public float progress { get; internal set; }
		public void Dispose() { }
	}
	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { m_Data = data; }
	}

	public class DownloadHandler : IDisposable
	{
		internal volatile byte[] m_Data;
		internal volatile bool m_Done;
		public bool isDone => m_Done;
		public byte[] data => GetData();
		public string text => GetText();
		protected virtual byte[] GetData() => m_Data;
		protected virtual string GetText()
		{
			var d = GetData(); if (d == null) return null;
			int skip = d.Length >= 3 && d[0] == 0xEF && d[1] == 0xBB && d[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(d, skip, d.Length - skip);
		}
		/// <summary>Called on the worker thread with the whole body once it has arrived.</summary>
		internal virtual void Receive(byte[] body) { m_Data = body; }
		public void Dispose() { }
	}
	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
	}
	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		readonly bool m_Readable = true;
		Texture2D m_Texture;
		public DownloadHandlerTexture() { }
		/// <summary>
		/// The readable flag is stored but never applied to the texture, unlike Unity, where
		/// passing false gives a texture whose pixels cannot be read from script.
		/// </summary>
		public DownloadHandlerTexture(bool readable) { m_Readable = readable; }
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null && m_Data != null) { m_Texture = new Texture2D(2, 2); if (!m_Texture.LoadImage(m_Data)) m_Texture = Texture2D.Placeholder("texture"); }
				return m_Texture;
			}
		}
		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		AssetBundle m_Bundle;
		bool m_Tried;
		/// <summary>
		/// The CRC and version arguments are ignored, so no cache is used and no checksum is
		/// checked, unlike Unity, which fails the request when a nonzero CRC does not match the
		/// downloaded bundle.
		/// </summary>
		public DownloadHandlerAssetBundle(string url, uint crc) { }
		public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }
		public AssetBundle assetBundle
		{
			get
			{
				if (!m_Tried && m_Data != null) { m_Tried = true; m_Bundle = AssetBundle.LoadFromMemory(m_Data); }
				return m_Bundle;
			}
		}
		protected override byte[] GetData() => throw new NotSupportedException("Raw data access is not supported for asset bundles");
		protected override string GetText() => throw new NotSupportedException("Raw data access is not supported for asset bundles");
		public static AssetBundle GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle;
	}

	/// <summary>
	/// A web request. SendWebRequest starts a worker thread; isDone and the results become visible when it has finished,
	/// and the returned operation completes in the next frame after that. responseCode is 0 when no HTTP answer arrived.
	/// </summary>
	public class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

		readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> m_ResponseHeaders;
		string m_Url;
		volatile bool m_IsDone, m_Sent;
		volatile Result m_Result;
		volatile string m_Error;
		long m_ResponseCode;
		volatile float m_DownloadProgress, m_UploadProgress;
		long m_Downloaded;
		HttpWebRequest m_Http;
		volatile bool m_Aborted;
		UnityWebRequestAsyncOperation m_Op;

		public UnityWebRequest() { method = kHttpVerbGET; }
		public UnityWebRequest(string url) : this() { this.url = url; }
		public UnityWebRequest(Uri uri) : this() { this.uri = uri; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

		public string url { get => m_Url; set { m_Url = value; uri = Parse(value); } }
		public Uri uri { get; set; }
		public string method { get; set; }
		/// <summary>Seconds; 0 means no timeout.</summary>
		public int timeout { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public CertificateHandler certificateHandler { get; set; }
		public bool isDone => m_IsDone;
		public Result result => m_IsDone ? m_Result : Result.InProgress;
		public bool isNetworkError => m_IsDone && m_Result == Result.ConnectionError;
		public bool isHttpError => m_IsDone && m_Result == Result.ProtocolError;
		public string error => m_Error;
		public long responseCode => Interlocked.Read(ref m_ResponseCode);
		public float downloadProgress => m_IsDone ? 1f : m_Sent ? m_DownloadProgress : -1f;

		static Uri Parse(string url)
		{
			if (string.IsNullOrEmpty(url)) throw new ArgumentException("Cannot parse an empty URL", nameof(url));
			if (Path.IsPathRooted(url) && !url.Contains("://")) return new Uri(Path.GetFullPath(url));
			if (!url.Contains("://")) url = "http://" + url;
			if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) throw new ArgumentException("Invalid URL: " + url, nameof(url));
			return u;
		}

		public void SetRequestHeader(string name, string value)
		{
			if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
			m_RequestHeaders[name] = value;
		}
		public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
		public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
		public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
		public static UnityWebRequest Post(string uri, string postData) => Form(uri, Encoding.UTF8.GetBytes(postData ?? ""));
		public static UnityWebRequest Post(string uri, WWWForm formData) => Form(uri, formData?.data ?? new byte[0]);
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields) => Form(uri, Encoding.UTF8.GetBytes(WWWForm.Encode(formFields ?? new Dictionary<string, string>())));
		static UnityWebRequest Form(string uri, byte[] body)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(body) { contentType = "application/x-www-form-urlencoded" });
			return r;
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent");
			if (uri == null) throw new InvalidOperationException("URL is not set");
			m_Sent = true;
			m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
			double started = EngineHost.RealTime;
			m_Op.Start(o =>
			{
				if (!m_IsDone && timeout > 0 && EngineHost.RealTime - started > timeout) Fail(Result.ConnectionError, "Request timeout", true);
				o.m_Progress = Math.Max(0, m_DownloadProgress);
				return m_IsDone;
			});
			var t = new Thread(Run) { IsBackground = true, Name = "UnityWebRequest " + uri };
			t.Start();
			return m_Op;
		}
		[Obsolete("Use SendWebRequest")] public AsyncOperation Send() => SendWebRequest();

		void Fail(Result r, string error, bool abort)
		{
			lock (m_RequestHeaders)
			{
				if (m_IsDone) return;
				m_Result = r; m_Error = error;
				if (abort) { m_Aborted = true; try { m_Http?.Abort(); } catch { } }
				m_IsDone = true;
			}
		}
		void Succeed(int code, byte[] body, bool httpError)
		{
			try { downloadHandler?.Receive(body ?? new byte[0]); if (downloadHandler != null) downloadHandler.m_Done = true; }
			catch (Exception e) { Fail(Result.DataProcessingError, e.Message, false); return; }
			lock (m_RequestHeaders)
			{
				if (m_IsDone) return;
				Interlocked.Exchange(ref m_ResponseCode, code);
				if (httpError) { m_Result = Result.ProtocolError; m_Error = "HTTP/1.1 " + code + " " + Reason(code); }
				else m_Result = Result.Success;
				m_IsDone = true;
			}
		}
		static string Reason(int code) { var s = ((HttpStatusCode)code).ToString(); return s == code.ToString() ? "Error" : System.Text.RegularExpressions.Regex.Replace(s, "(?<=[a-z])(?=[A-Z])", " "); }

		void Run()
		{
			try
			{
				if (uri.IsFile) { RunFile(); return; }
				var http = (HttpWebRequest)WebRequest.Create(uri);
				m_Http = http;
				http.Method = method;
				int ms = timeout > 0 ? timeout * 1000 : System.Threading.Timeout.Infinite;
				http.Timeout = ms; http.ReadWriteTimeout = ms;
				http.ServicePoint.Expect100Continue = false;
				if (certificateHandler != null)
				{
					var ch = certificateHandler;
					http.ServerCertificateValidationCallback = (s, cert, chain, errors) => cert != null && ch.ValidateCertificate(cert.GetRawCertData());
				}
				foreach (var h in m_RequestHeaders)
				{
					switch (h.Key.ToLowerInvariant())
					{
						case "content-type": http.ContentType = h.Value; break;
						case "user-agent": http.UserAgent = h.Value; break;
						case "accept": http.Accept = h.Value; break;
						default: http.Headers[h.Key] = h.Value; break;
					}
				}
				var body = uploadHandler?.data;
				if (body != null)
				{
					if (http.ContentType == null) http.ContentType = uploadHandler.contentType ?? "application/octet-stream";
					http.ContentLength = body.Length;
					using (var rs = http.GetRequestStream()) rs.Write(body, 0, body.Length);
					m_UploadProgress = 1f;
					if (uploadHandler != null) uploadHandler.progress = 1f;
				}
				HttpWebResponse resp; bool httpError = false;
				try { resp = (HttpWebResponse)http.GetResponse(); }
				catch (WebException we) when (we.Response is HttpWebResponse er) { resp = er; httpError = true; }
				using (resp)
				{
					Interlocked.Exchange(ref m_ResponseCode, (int)resp.StatusCode);
					m_ResponseHeaders = resp.Headers.AllKeys.ToDictionary(k => k, k => resp.Headers[k], StringComparer.OrdinalIgnoreCase);
					httpError |= (int)resp.StatusCode >= 400;
					var data = ReadAll(resp.GetResponseStream(), resp.ContentLength);
					Succeed((int)resp.StatusCode, data, httpError);
				}
			}
			catch (Exception e)
			{
				if (m_Aborted) { Fail(Result.ConnectionError, "Request aborted", false); return; }
				string msg = e is WebException we2 ? Describe(we2) : e.Message;
				Fail(Result.ConnectionError, msg, false);
			}
		}
		static string Describe(WebException e)
		{
			switch (e.Status)
			{
				case WebExceptionStatus.Timeout: return "Request timeout";
				case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
				case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
				case WebExceptionStatus.TrustFailure: case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
				case WebExceptionStatus.RequestCanceled: return "Request aborted";
				default: return e.Message;
			}
		}
		byte[] ReadAll(Stream s, long length)
		{
			var ms = new MemoryStream(); var buf = new byte[65536]; int n;
			while ((n = s.Read(buf, 0, buf.Length)) > 0)
			{
				ms.Write(buf, 0, n);
				Interlocked.Add(ref m_Downloaded, n);
				if (length > 0) m_DownloadProgress = Math.Min(0.99f, (float)ms.Length / length);
				if (m_Aborted) throw new WebException("aborted", WebExceptionStatus.RequestCanceled);
			}
			return ms.ToArray();
		}
		void RunFile()
		{
			var path = uri.LocalPath;
			if (!File.Exists(path)) { Fail(Result.ConnectionError, "Cannot connect to destination host", false); return; }
			byte[] data;
			try { using (var f = File.OpenRead(path)) data = ReadAll(f, f.Length); }
			catch (Exception e) { Fail(Result.ConnectionError, e.Message, false); return; }
			Succeed(200, data, false);
		}

		public void Abort()
		{
			if (!m_Sent || m_IsDone) return;
			Fail(Result.ConnectionError, "Request aborted", true);
		}
		public void Dispose()
		{
			if (m_Sent && !m_IsDone) Abort();
			downloadHandler?.Dispose(); uploadHandler?.Dispose(); certificateHandler?.Dispose();
		}
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri) => GetAssetBundle(uri, 0);
		public static UnityWebRequest GetAssetBundle(string uri, uint crc) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
	}
}
