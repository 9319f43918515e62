// Stand-in for the Facebook Graph API server and the game's web site: the HTTP, form and JSON
// plumbing that both stand-in servers share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace FacebookGraph
{
	public class Request
	{
		public string Method;
		public string[] Path;		// path segments, repeated slashes collapsed
		public string RawQuery = "";
		public Dictionary<string, string> Form = new Dictionary<string, string>();	// query and body
		public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

		public string Get(string key)
		{
			return Form.TryGetValue(key, out var v) ? v : null;
		}
	}

	public class Response
	{
		public int Status = 200;
		public string Type;
		public byte[] Body;
	}

	// One HttpListener on 127.0.0.1:port; each request is handled on the thread pool.
	public sealed class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly Func<Request, Response> handle;

		public Server(int port, Func<Request, Response> handle)
		{
			this.handle = handle;
			// Listens over plain HTTP on the loopback address only, whereas the real Graph API is
			// served over HTTPS on a public host.
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(Loop);
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch { break; }
				_ = Task.Run(() => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			Response r;
			// Any exception thrown while reading or handling a request becomes a plain-text 500
			// reply. The real Graph API instead answers errors with a JSON object under an "error"
			// key.
			try { r = handle(Web.Read(context.Request)); }
			catch (Exception e) { r = Web.Text("error : " + e.Message, status: 500); }
			try
			{
				context.Response.StatusCode = r.Status;
				context.Response.ContentType = r.Type;
				context.Response.ContentLength64 = r.Body.Length;
				context.Response.OutputStream.Write(r.Body, 0, r.Body.Length);
				context.Response.Close();
			}
			catch { }
		}

		public void Dispose()
		{
			try { listener.Close(); } catch { }
		}
	}

	public static class Web
	{
		public static readonly JsonSerializerOptions FileJson = new JsonSerializerOptions
			{ IncludeFields = true, WriteIndented = true, PropertyNameCaseInsensitive = true };

		public static Response Text(string s, string type = "text/plain; charset=utf-8", int status = 200)
		{
			return new Response { Status = status, Type = type, Body = Encoding.UTF8.GetBytes(s) };
		}

		public static Response Json(string s, int status = 200)
		{
			return Text(s, "application/json; charset=UTF-8", status);
		}

		public static Response Bytes(byte[] body, string type)
		{
			return new Response { Type = type, Body = body };
		}

		// JSON written the way Graph writes it: no spaces, "/" as "\/", anything past '~' as \uXXXX.
		public static string Str(string s)
		{
			var b = new StringBuilder("\"");
			foreach (char c in s ?? "")
			{
				if (c == '"') b.Append("\\\"");
				else if (c == '\\') b.Append("\\\\");
				else if (c == '/') b.Append("\\/");
				else if (c == '\n') b.Append("\\n");
				else if (c == '\r') b.Append("\\r");
				else if (c == '\t') b.Append("\\t");
				else if (c < 32 || c > 126) b.Append("\\u").Append(((int)c).ToString("x4"));
				else b.Append(c);
			}
			return b.Append('"').ToString();
		}

		// pairs hold raw JSON values
		public static string Obj(IEnumerable<(string Key, string Value)> pairs)
		{
			return "{" + string.Join(",", pairs.Select(p => Str(p.Key) + ":" + p.Value)) + "}";
		}

		public static string Obj(params (string Key, string Value)[] pairs)
		{
			return Obj((IEnumerable<(string, string)>)pairs);
		}

		public static string Arr(IEnumerable<string> items)
		{
			return "[" + string.Join(",", items) + "]";
		}

		public static Request Read(HttpListenerRequest http)
		{
			var r = new Request { Method = http.HttpMethod.ToUpperInvariant() };
			string raw = http.RawUrl ?? "/";
			int q = raw.IndexOf('?');
			string path = q < 0 ? raw : raw.Substring(0, q);
			if (q >= 0) r.RawQuery = raw.Substring(q + 1);
			r.Path = path.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
			ParseQuery(r.RawQuery, r.Form);

			byte[] body;
			using (var ms = new MemoryStream())
			{
				http.InputStream.CopyTo(ms);
				body = ms.ToArray();
			}
			if (body.Length == 0) return r;
			string type = http.ContentType ?? "";
			var boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
			if (type.StartsWith("multipart/form-data") && boundary.Success)
				ParseMultipart(body, boundary.Groups[1].Value, r);
			else
				ParseQuery(Encoding.UTF8.GetString(body), r.Form);
			return r;
		}

		// Lenient: split on '&', each pair on its first '='; values may be raw or %-escaped.
		public static void ParseQuery(string raw, Dictionary<string, string> into)
		{
			foreach (string pair in raw.Split('&'))
			{
				if (pair.Length == 0) continue;
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? "" : pair.Substring(eq + 1);
				into[Decode(key)] = Decode(value);
			}
		}

		public static string Decode(string s)
		{
			var bytes = new List<byte>();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '+') bytes.Add(32);
				else if (c == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
				{
					bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16));
					i += 2;
				}
				else if (char.IsHighSurrogate(c) && i + 1 < s.Length)
				{
					bytes.AddRange(Encoding.UTF8.GetBytes(s.Substring(i, 2)));
					i++;
				}
				else bytes.AddRange(Encoding.UTF8.GetBytes(c.ToString()));
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		static void ParseMultipart(byte[] body, string boundary, Request r)
		{
			byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
			byte[] headEnd = Encoding.ASCII.GetBytes("\r\n\r\n");
			int pos = IndexOf(body, delimiter, 0);
			while (pos >= 0)
			{
				int start = pos + delimiter.Length + 2;	// skip CRLF (or the closing "--")
				int next = IndexOf(body, delimiter, start);
				int head = IndexOf(body, headEnd, start);
				if (next < 0 || head < 0 || head > next) break;
				string headers = Encoding.UTF8.GetString(body, start, head - start);
				byte[] data = body[(head + 4)..Math.Max(head + 4, next - 2)];
				string name = HeaderParam(headers, "name");
				if (name != null)
				{
					if (HeaderParam(headers, "filename") != null) r.Files[name] = data;
					else r.Form[name] = Encoding.UTF8.GetString(data);
				}
				pos = next;
			}
		}

		static string HeaderParam(string headers, string key)
		{
			var m = Regex.Match(headers, "[;\\s]" + key + "=\"?([^\";\r\n]*)\"?");
			return m.Success ? m.Groups[1].Value : null;
		}

		static int IndexOf(byte[] hay, byte[] needle, int from)
		{
			for (int i = Math.Max(from, 0); i <= hay.Length - needle.Length; i++)
			{
				int k = 0;
				while (k < needle.Length && hay[i + k] == needle[k]) k++;
				if (k == needle.Length) return i;
			}
			return -1;
		}

		public static T Load<T>(string path) where T : new()
		{
			if (!File.Exists(path)) return new T();
			return JsonSerializer.Deserialize<T>(File.ReadAllText(path), FileJson) ?? new T();
		}

		public static void Save<T>(string path, T value)
		{
			string tmp = path + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(value, FileJson));
			File.Move(tmp, path, true);
		}
	}
}
