// Stand-in for the Unity engine: WWW, WWWForm and UnityWebRequest over HttpClient. Every URL goes
// through UNITY_URL_MAP ("prefix=replacement;..."); completions are seen on the frame loop's thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		internal readonly List<Tuple<string, byte[], string>> files = new List<Tuple<string, byte[], string>>();

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType = null)
		{
			// The mimeType argument is dropped in this stub, so the file part goes out with no
			// content type of its own, whereas Unity sends the given type or
			// application/octet-stream.
			files.Add(Tuple.Create(fieldName, contents, fileName));
		}

		internal HttpContent Content()
		{
			if (files.Count == 0) return new FormUrlEncodedContent(fields);
			var multipart = new MultipartFormDataContent();
			foreach (var f in fields) multipart.Add(new StringContent(f.Value ?? ""), f.Key);
			foreach (var f in files) multipart.Add(new ByteArrayContent(f.Item2), f.Item1, f.Item3);
			return multipart;
		}
	}

	// One request on the network; its outcome is handed to the frame loop when it ends.
	internal class Fetch
	{
		/// <summary>
		/// Requests here fail after 60 seconds, while Unity's web requests have a default timeout
		/// of 0, which never ends them.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		public bool done, networkError;
		public int status;
		public byte[] body = new byte[0];
		public string error;

		internal static string Map(string url)
		{
			var map = Environment.GetEnvironmentVariable("UNITY_URL_MAP") ?? "";
			foreach (var pair in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0 && url.StartsWith(pair.Substring(0, eq))) return pair.Substring(eq + 1) + url.Substring(eq);
			}
			return url;
		}

		readonly int generation = FrameLoop.generation;

		public Fetch(HttpMethod method, string url, HttpContent content)
		{
			FrameLoop.inFlight++;
			Task.Run(async () =>
			{
				try
				{
					var request = new HttpRequestMessage(method, Map(url)) { Content = content };
					var response = await client.SendAsync(request, cancel.Token);
					var bytes = await response.Content.ReadAsByteArrayAsync();
					Finish(false, (int)response.StatusCode, bytes, response.IsSuccessStatusCode ? null : "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase);
				}
				catch (Exception e) { Finish(true, 0, new byte[0], e is OperationCanceledException ? "Request aborted" : "Cannot connect to destination host"); }
			});
		}

		void Finish(bool failed, int code, byte[] bytes, string message)
		{
			FrameLoop.Post(() => { networkError = failed; status = code; body = bytes; error = message; done = true; if (generation == FrameLoop.generation) FrameLoop.inFlight--; });
		}

		public void Cancel() { cancel.Cancel(); }
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly Fetch fetch;
		public WWW(string url) { fetch = new Fetch(HttpMethod.Get, url, null); }

		public bool isDone { get { return fetch.done; } }
		public override bool keepWaiting { get { return !fetch.done; } }
		public string error { get { return fetch.error; } }

		// Like the engine, a body that is no picture gives a small blank texture, not null.
		public Texture2D texture
		{
			get
			{
				var tex = new Texture2D(8, 8);
				if (!tex.LoadImage(fetch.body)) tex.Resize(8, 8);
				return tex;
			}
		}

		public void Dispose() { fetch.Cancel(); }
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal Fetch fetch;
		public string text { get { return System.Text.Encoding.UTF8.GetString(fetch.body); } }
	}

	public class UnityWebRequest
	{
		HttpMethod method;
		string url;
		HttpContent content;
		Fetch fetch;
		public DownloadHandler downloadHandler = new DownloadHandler();

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest { method = HttpMethod.Get, url = uri }; }

		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			return new UnityWebRequest { method = HttpMethod.Post, url = uri, content = formData.Content() };
		}

		public static UnityWebRequest Put(string uri, byte[] bodyData)
		{
			return new UnityWebRequest { method = HttpMethod.Put, url = uri, content = new ByteArrayContent(bodyData) };
		}

		public AsyncOperation Send()
		{
			fetch = new Fetch(method, url, content);
			downloadHandler.fetch = fetch;
			return new AsyncOperation { done = () => isDone };
		}

		public bool isDone { get { return fetch != null && fetch.done; } }
		public bool isNetworkError { get { return fetch.networkError; } }
		public bool isHttpError { get { return fetch.status >= 400; } }
		public string error { get { return fetch.error; } }
		public long responseCode { get { return fetch.status; } }
	}
}
