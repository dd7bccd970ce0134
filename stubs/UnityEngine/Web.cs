// Stands in for the Unity engine: UnityWebRequest, download handlers and WWW, handing on to HttpClient; the game polls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal MemoryStream buffer = new MemoryStream();
		internal virtual Stream Open() => buffer;
		internal virtual void Close(bool aborted) { }
		public string text => System.Text.Encoding.UTF8.GetString(buffer.ToArray());
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler { }

	/// <summary>Writes the body to a file (appending when asked); on abort the file is removed if removeFileOnAbort.</summary>
	public sealed class DownloadHandlerFile : DownloadHandler
	{
		readonly string path; readonly bool append; FileStream file;
		public bool removeFileOnAbort { get; set; }
		public DownloadHandlerFile(string path) : this(path, false) { }
		public DownloadHandlerFile(string path, bool append) { this.path = path; this.append = append; }
		internal override Stream Open() { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))); return file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write); }
		internal override void Close(bool aborted) { file?.Dispose(); file = null; if (aborted && removeFileOnAbort && File.Exists(path)) File.Delete(path); }
	}

	public sealed class UnityWebRequestAsyncOperation : AsyncOperation
	{
		internal UnityWebRequest webRequest;
		public override bool isDone { get => webRequest.isDone; internal set { } }
	}

	public class UnityWebRequest : IDisposable
	{
		/// <summary>
		/// Unity's Result enum also has DataProcessingError; this stub has no such value and never
		/// reports it.
		/// </summary>
		public enum Result { InProgress, Success, ConnectionError, ProtocolError }
		public const string kHttpVerbGET = "GET";
		readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		readonly string method;
		long received;
		volatile bool done, aborted;
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };
		public string url { get; set; }
		public int timeout { get; set; }
		public int redirectLimit { get; set; } = 32;
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone => done;
		public Result result { get; private set; }
		public string error { get; private set; }
		public long responseCode { get; private set; }
		public ulong downloadedBytes => (ulong)Interlocked.Read(ref received);
		public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
		public string GetResponseHeader(string name) { lock (responseHeaders) return responseHeaders.TryGetValue(name, out string v) ? v : null; }

		/// <summary>
		/// A second call on the same request starts another run in this stub, whereas Unity throws
		/// an InvalidOperationException when a request that was already sent is sent again.
		/// </summary>
		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			result = Result.InProgress;
			if (timeout > 0) cancel.CancelAfter(timeout * 1000);
			Task.Run(Run);
			return new UnityWebRequestAsyncOperation { webRequest = this };
		}

		async Task Run()
		{
			Stream sink = null;
			try
			{
				using (HttpClientHandler handler = new HttpClientHandler { AllowAutoRedirect = redirectLimit > 0, MaxAutomaticRedirections = Math.Max(1, redirectLimit) })
				using (HttpClient client = new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan })
				using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), url))
				{
					foreach (KeyValuePair<string, string> h in requestHeaders) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
					{
						responseCode = (long)resp.StatusCode;
						lock (responseHeaders)
						{
							foreach (var h in resp.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
							foreach (var h in resp.Content.Headers) responseHeaders[h.Key] = string.Join(", ", h.Value);
						}
						if (responseCode >= 300 && responseCode < 400) { Finish(Result.ConnectionError, "Redirect limit exceeded"); return; }
						if (downloadHandler != null)
						{
							sink = downloadHandler.Open();
							using (Stream body = await resp.Content.ReadAsStreamAsync(cancel.Token))
							{
								byte[] buf = new byte[81920]; int n;
								while ((n = await body.ReadAsync(buf, 0, buf.Length, cancel.Token)) > 0) { sink.Write(buf, 0, n); Interlocked.Add(ref received, n); }
							}
							downloadHandler.Close(false); sink = null;
						}
						Finish(responseCode >= 400 ? Result.ProtocolError : Result.Success, responseCode >= 400 ? "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase : null);
					}
				}
			}
			catch (Exception e)
			{
				if (sink != null) downloadHandler.Close(true);
				Finish(Result.ConnectionError, aborted ? "Request aborted" : cancel.IsCancellationRequested ? "Request timeout" : e.GetBaseException().Message);
			}
		}

		void Finish(Result r, string err)
		{
			lock (cancel) { if (done) return; result = r; error = err; done = true; }
		}

		public void Abort()
		{
			if (done) return;
			aborted = true; cancel.Cancel();
			SpinWait.SpinUntil(() => done, 2000);
			Finish(Result.ConnectionError, "Request aborted");
		}

		public void Dispose() { if (!done) Abort(); }
	}
}

namespace UnityEngine
{
	using UnityEngine.Networking;

	/// <summary>The older request class: a GET started at once; error is null on success.</summary>
	public sealed class WWW
	{
		readonly UnityWebRequest request;
		public WWW(string url) { request = UnityWebRequest.Get(url); request.SendWebRequest(); }
		public bool isDone => request.isDone;
		public string error => !request.isDone || request.result == UnityWebRequest.Result.Success ? null : request.error;
		public string text => request.isDone ? request.downloadHandler.text : "";
	}
}
