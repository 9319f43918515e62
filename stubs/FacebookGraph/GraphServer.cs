// Stand-in for the Facebook Graph API server: answers, on a loopback port, the Graph calls that the
// leaderboard and the Facebook SDK stand-in make, with JSON laid out the way the code splits it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;
using StbImageWriteSharp;
using static FacebookGraph.Web;

namespace FacebookGraph
{
	public class GraphException : Exception
	{
		public readonly int Code;
		public GraphException(int code, string message) : base(message) { Code = code; }
	}

	public class GraphServer
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		static readonly string[] UserFields = { "id", "name" };

		readonly int port;
		readonly string statePath, photoDir;
		readonly GraphData data;
		readonly GraphState state;
		readonly object gate = new object();

		public static IDisposable Start(int port, string statePath)
		{
			var graph = new GraphServer(port, statePath);
			return new Server(port, graph.Handle);
		}

		GraphServer(int port, string statePath)
		{
			this.port = port;
			this.statePath = Path.GetFullPath(statePath);
			photoDir = Path.Combine(Path.GetDirectoryName(this.statePath), "photos");
			Directory.CreateDirectory(photoDir);
			data = JsonSerializer.Deserialize<GraphData>(
				File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "graphdata.json")), FileJson);
			state = Load<GraphState>(this.statePath);
		}

		static GraphException Fail(int code, string message)
		{
			return new GraphException(code, message);
		}

		Response Handle(Request r)
		{
			try
			{
				string[] s = r.Path;
				// Pictures and stored photos are answered before any token check, and a picture is
				// a PNG filled with one colour hashed from the id, unlike the Graph API, which
				// sends the user's profile picture, normally by redirect.
				if (r.Method == "GET" && s.Length == 2 && s[1] == "picture") return Picture(s[0], r);
				if (r.Method == "GET" && s.Length == 2 && s[0] == "photos") return PhotoFile(s[1]);

				string token = r.Get("access_token");
				if (string.IsNullOrEmpty(token))
					throw Fail(190, "An active access token must be used to query information about the current user.");
				bool app = token == data.App.Id + "|" + data.App.Secret;
				GraphUser me = app ? null : data.Users.FirstOrDefault(u => u.Token == token);
				if (!app && me == null) throw Fail(190, "Invalid OAuth access token.");

				if (s.Length == 0 && r.Method == "POST" && r.Get("scrape") != null) return Scrape(r);
				lock (gate) return Route(r, s, app, me);
			}
			catch (GraphException e)
			{
				// Every error here is typed OAuthException and sent with status 400 whatever its
				// code, unlike the Graph API, where type and status depend on the error.
				var error = Obj(("message", Str(e.Message)), ("type", Str("OAuthException")), ("code", e.Code.ToString()));
				return Json(Obj(("error", error)), 400);
			}
		}

		Response Route(Request r, string[] s, bool app, GraphUser me)
		{
			bool get = r.Method == "GET", post = r.Method == "POST";
			if (s.Length == 0 && get && r.Get("ids") != null) return Json(Ids(r));
			if (s.Length == 3 && s[0] == "app" && s[1] == "objects")
			{
				if (!app) throw Fail(200, "(#200) An app access token is required for /app/objects.");
				if (get) return Json(AppObjects(s[2], r));
				if (post) return Json(CreateObject(s[2], r));
			}
			if (s.Length == 0 || s.Length > 2 || !(get || post))
				throw Fail(100, "Unsupported " + r.Method + " request: /" + string.Join("/", s));

			string node = s[0];
			if (node == "me")
			{
				if (me == null) throw Fail(2500, "An active access token must be used to query information about the current user.");
				node = me.Id;
			}
			if (s.Length == 1) return Json(get ? Node(node, r) : Update(node, r));

			string edge = s[1];
			if (get && edge == "friends") return Json(Friends(node, r));
			if (get && edge == "apprequests") return Json(Requests(node, r));
			if (post && edge == "apprequests") return Json(CreateRequest(node, me, r));
			if (post && edge == "photos") return Json(CreatePhoto(me, r));
			if (post && (edge == "feed" || edge == "games.celebrate")) return Json(CreatePost(edge, node, me, r));
			if (post && me != null && node == me.Id) return Json(CreateAction(edge, me, r));
			throw Fail(100, "Unknown path components: /" + edge);
		}

		// ---- reading ----

		static List<string> Fields(Request r, IEnumerable<string> defaults)
		{
			string f = r.Get("fields");
			if (string.IsNullOrEmpty(f)) return defaults.ToList();
			return f.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToList();
		}

		static int Limit(Request r)
		{
			// Lists come back without the paging object the Graph API adds, and with no positive
			// limit every item is returned instead of one default-sized page.
			return int.TryParse(r.Get("limit"), out int n) && n > 0 ? n : int.MaxValue;
		}

		// The fields asked for, in that order, unknown ones left out; "id" last if not asked.
		static string Pick(List<string> fields, string id, Func<string, string> value)
		{
			var pairs = new List<(string, string)>();
			foreach (string f in fields)
			{
				string v = f == "id" ? Str(id) : value(f);
				// A field the node does not have is dropped here, unlike the Graph API, which
				// rejects a request naming a nonexistent field with error 100.
				if (v != null) pairs.Add((f, v));
			}
			if (!fields.Contains("id")) pairs.Add(("id", Str(id)));
			return Obj(pairs);
		}

		string Node(string id, Request r)
		{
			var user = data.Users.FirstOrDefault(u => u.Id == id);
			if (user != null) return UserJson(user, Fields(r, UserFields));
			var o = state.Objects.FirstOrDefault(x => x.Id == id);
			if (o != null) return ObjectJson(o, r.Get("fields") == null ? null : Fields(r, null));
			var a = state.Actions.FirstOrDefault(x => x.Id == id);
			if (a != null) return ActionJson(a);
			var p = state.Photos.FirstOrDefault(x => x.Id == id);
			if (p != null) return PhotoJson(p, Fields(r, new[] { "source", "link" }));
			var post = state.Posts.FirstOrDefault(x => x.Id == id);
			if (post != null) return Pick(Fields(r, post.Fields.Keys), post.Id, f => post.Fields.TryGetValue(f, out var v) ? Str(v) : null);
			throw Fail(100, "Unsupported get request. Object with ID '" + id + "' does not exist.");
		}

		string UserJson(GraphUser u, List<string> fields)
		{
			return Pick(fields, u.Id, f =>
			{
				if (f == "name") return Str(u.Name);
				if (f == "email") return Str(u.Email);
				// any other field is read as a legacy action type
				var actions = state.Actions.Where(a => a.From == u.Id && a.Type == f).Select(ActionJson).ToList();
				return actions.Count == 0 ? null : Obj(("data", Arr(actions)));
			});
		}

		// fields null: id, then every field the object has
		string ObjectJson(OgObject o, List<string> fields)
		{
			fields ??= new[] { "id" }.Concat(o.Fields.Keys).ToList();
			return Pick(fields, o.Id, f => o.Fields.TryGetValue(f, out var v) ? Str(v) : null);
		}

		// The objects made from its parameters first, then the posted fields, its own id last.
		string ActionJson(OgAction a)
		{
			var pairs = new List<(string, string)>();
			if (a.Data.Count > 0)
				pairs.Add(("data", Obj(a.Data.Select(d => (d.Key, ObjectJson(state.Objects.First(o => o.Id == d.Value), null))))));
			pairs.AddRange(a.Fields.Select(f => (f.Key, Str(f.Value))));
			pairs.Add(("id", Str(a.Id)));
			return Obj(pairs);
		}

		string PhotoJson(Photo p, List<string> fields)
		{
			return Pick(fields, p.Id, f =>
			{
				// source points at this server's own loopback port and photos folder rather than a
				// Facebook CDN; CreatePhoto stored the upload there as .png whatever its format.
				if (f == "source") return Str("http://127.0.0.1:" + port + "/photos/" + p.Id + ".png");
				if (f == "link") return Str("https://www.facebook.com/photo.php?fbid=" + p.Id);
				return null;
			});
		}

		string Friends(string userId, Request r)
		{
			var user = data.Users.FirstOrDefault(u => u.Id == userId) ?? throw Fail(100, "Unknown user " + userId);
			var fields = Fields(r, UserFields);
			var friends = user.Friends.Select(id => data.Users.FirstOrDefault(u => u.Id == id)).Where(u => u != null);
			// friends lists every friend in the data file with no summary, unlike the Graph API,
			// which returns only friends who use the app plus a total_count summary.
			return Obj(("data", Arr(friends.Take(Limit(r)).Select(u => UserJson(u, fields)))));
		}

		string AppObjects(string type, Request r)
		{
			var fields = r.Get("fields") == null ? null : Fields(r, null);
			var list = state.Objects.Where(o => o.Fields.TryGetValue("type", out var t) && t == type);
			return Obj(("data", Arr(list.Take(Limit(r)).Select(o => ObjectJson(o, fields)))));
		}

		// GET /?ids=a,b: each known node keyed by its id.
		string Ids(Request r)
		{
			var pairs = new List<(string, string)>();
			foreach (string id in r.Get("ids").Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Distinct())
			{
				try { pairs.Add((id, Node(id, r))); }
				catch (GraphException) { }
			}
			return Obj(pairs);
		}

		string Requests(string userId, Request r)
		{
			var list = state.Requests.Where(q => q.To == userId).Reverse().Take(Limit(r));
			return Obj(("data", Arr(list.Select(q => Obj(
				("application", Obj(("name", Str(data.App.Name)), ("namespace", Str(data.App.Namespace)), ("id", Str(data.App.Id)))),
				("created_time", Str(q.CreatedTime)),
				("data", Str(q.Data ?? "")),
				("from", Obj(("name", Str(NameOf(q.From))), ("id", Str(q.From)))),
				("message", Str(q.Message ?? "")),
				("to", Obj(("name", Str(NameOf(q.To))), ("id", Str(q.To)))),
				("id", Str(q.Id)))))));
		}

		string NameOf(string userId)
		{
			if (userId == data.App.Id) return data.App.Name;
			return data.Users.FirstOrDefault(u => u.Id == userId)?.Name ?? "";
		}

		// ---- writing ----

		void Save()
		{
			Web.Save(statePath, state);
		}

		static string IdJson(string id)
		{
			return Obj(("id", Str(id)));
		}

		// An og-object JSON text such as {"fb:app_id":"..","og:type":"..","og:title":".."}: its og: fields
		// without the prefix, or null if the text is not one.
		static Dictionary<string, string> OgFields(string text)
		{
			if (text == null || !text.TrimStart().StartsWith("{")) return null;
			var pairs = new List<(string Key, string Value)>();
			try
			{
				using var doc = JsonDocument.Parse(text);
				foreach (var p in doc.RootElement.EnumerateObject())
					pairs.Add((p.Name, p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()));
			}
			catch (JsonException)
			{
				// the code writes these by hand, without escaping quotes in values
				foreach (Match m in Regex.Matches(text, "\"([^\"]*)\"\\s*:\\s*\"([^\"]*)\""))
					pairs.Add((m.Groups[1].Value, m.Groups[2].Value));
			}
			if (!pairs.Any(p => p.Key == "og:type")) return null;
			var fields = new Dictionary<string, string>();
			foreach (var p in pairs.Where(p => p.Key.StartsWith("og:")))
				fields[p.Key.Substring(3)] = p.Value;
			return fields;
		}

		OgObject NewObject(Dictionary<string, string> fields, string creator)
		{
			var o = new OgObject { Id = state.NewId(), Creator = creator, Fields = fields };
			state.Objects.Add(o);
			return o;
		}

		string CreateObject(string type, Request r)
		{
			var fields = OgFields(r.Get("object")) ?? throw Fail(100, "(#100) The parameter object is required and must be an og object.");
			if (!fields.ContainsKey("type")) fields["type"] = type;
			var o = NewObject(fields, data.App.Id);
			Save();
			return IdJson(o.Id);
		}

		// POST /{id}: object= updates an object's og fields; other fields update a legacy action.
		string Update(string id, Request r)
		{
			var o = state.Objects.FirstOrDefault(x => x.Id == id);
			if (o != null)
			{
				var fields = OgFields(r.Get("object"));
				if (fields != null)
					foreach (var f in fields) o.Fields[f.Key] = f.Value;
				Save();
				return IdJson(o.Id);
			}
			var a = state.Actions.FirstOrDefault(x => x.Id == id);
			if (a != null)
			{
				foreach (var f in r.Form.Where(f => f.Key != "access_token" && f.Key != "object"))
					a.Fields[f.Key] = f.Value;
				Save();
				return "{\"success\":true}";
			}
			throw Fail(100, "Unsupported post request. Object with ID '" + id + "' does not exist.");
		}

		// POST /me/{action type}: parameters holding og-object JSON become objects under "data".
		string CreateAction(string type, GraphUser me, Request r)
		{
			var a = new OgAction { Type = type, From = me.Id };
			var objects = new List<(string, Dictionary<string, string>)>();
			foreach (var f in r.Form.Where(f => f.Key != "access_token"))
			{
				var og = OgFields(f.Value);
				if (og != null) objects.Add((f.Key, og));
				else a.Fields[f.Key] = f.Value;
			}
			if (objects.Count == 0) throw Fail(100, "(#100) Action " + type + " requires at least one og object parameter.");
			foreach (var (param, og) in objects) a.Data[param] = NewObject(og, me.Id).Id;
			a.Id = state.NewId();
			state.Actions.Add(a);
			Save();
			return IdJson(a.Id);
		}

		// POST /me/apprequests (the request dialog's stand-in): one request per recipient.
		string CreateRequest(string from, GraphUser me, Request r)
		{
			if (me == null) throw Fail(2500, "An active access token must be used to send app requests.");
			string to = r.Get("to");
			var recipients = string.IsNullOrWhiteSpace(to)
				? me.Friends
				: to.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToList();
			string request = state.NewId();
			string time = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+0000'", CultureInfo.InvariantCulture);
			foreach (string id in recipients)
				state.Requests.Add(new AppRequest {
					Id = request + "_" + id, Request = request, From = from, To = id, Message = r.Get("message"),
					Data = r.Get("data"), Title = r.Get("title"), ActionType = r.Get("action_type"),
					ObjectId = r.Get("object_id"), CreatedTime = time });
			Save();
			return Obj(("request", Str(request)), ("to", Arr(recipients.Select(Str))));
		}

		string CreatePhoto(GraphUser me, Request r)
		{
			byte[] image = r.Files.TryGetValue("image", out var b) ? b : r.Files.Values.FirstOrDefault();
			if (image == null) throw Fail(324, "(#324) Requires upload file");
			var p = new Photo { Id = state.NewId(), From = me?.Id ?? data.App.Id };
			File.WriteAllBytes(Path.Combine(photoDir, p.Id + ".png"), image);
			state.Photos.Add(p);
			Save();
			return IdJson(p.Id);
		}

		string CreatePost(string kind, string target, GraphUser me, Request r)
		{
			var p = new Post { Id = state.NewId(), Kind = kind, From = me?.Id ?? data.App.Id, Target = target };
			foreach (var f in r.Form.Where(f => f.Key != "access_token")) p.Fields[f.Key] = f.Value;
			state.Posts.Add(p);
			Save();
			return IdJson(p.Id);
		}

		// ---- pictures, photos and scrape ----

		Response Picture(string id, Request r)
		{
			int w = int.TryParse(r.Get("width"), out int x) ? Math.Clamp(x, 1, 2000) : 50;
			int h = int.TryParse(r.Get("height"), out int y) ? Math.Clamp(y, 1, 2000) : w;
			uint hash = 2166136261;
			foreach (char c in id) hash = (hash ^ c) * 16777619;
			var pixels = new byte[w * h * 3];
			for (int i = 0; i < pixels.Length; i += 3)
			{
				pixels[i] = (byte)(hash >> 16);
				pixels[i + 1] = (byte)(hash >> 8);
				pixels[i + 2] = (byte)hash;
			}
			using var png = new MemoryStream();
			new ImageWriter().WritePng(pixels, w, h, ColorComponents.RedGreenBlue, png);
			return Bytes(png.ToArray(), "image/png");
		}

		Response PhotoFile(string name)
		{
			string file = Path.Combine(photoDir, Path.GetFileName(name));
			if (!File.Exists(file)) return Text("not found", status: 404);
			return Bytes(File.ReadAllBytes(file), "image/png");
		}

		// POST /?id=URL&scrape=true: the URL is everything between "id=" and "&scrape", as callers
		// leave its own '?' unescaped.
		Response Scrape(Request r)
		{
			string url = r.Get("id");
			string q = r.RawQuery;
			int start = q.StartsWith("id=") ? 3 : q.IndexOf("&id=") + 4;
			int end = q.LastIndexOf("&scrape");
			if (start >= 3 && end > start) url = Decode(q.Substring(start, end - start));
			if (string.IsNullOrEmpty(url)) throw Fail(100, "(#100) The parameter id is required");

			string html;
			// The page is fetched here and only og:title and og:image come back, while the Graph
			// API's scrape reply carries more of the object's fields.
			try { html = http.GetStringAsync(url).Result; }
			catch (Exception e) { throw Fail(1611058, "Could not scrape " + url + ": " + e.GetBaseException().Message); }
			string title = Meta(html, "og:title"), image = Meta(html, "og:image");
			return Json(Obj(("id", Str(url)), ("title", Str(title)), ("image", Arr(new[] { Obj(("url", Str(image))) }))));
		}

		static string Meta(string html, string property)
		{
			var m = Regex.Match(html, "<meta[^>]*property=\"" + Regex.Escape(property) + "\"[^>]*content=\"([^\"]*)\"");
			return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : "";
		}
	}
}
