// Stand-in for the game's web site: scoresojya.php (the scores table), tagojya.php (share pages with
// og: meta tags) and ojyatagimgs/ (the images that the FTP server received), on a loopback port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using FacebookGraph;
using static FacebookGraph.Web;

namespace GameWebSite
{
	public class SiteServer
	{
		public class Row
		{
			public string Id, FbUserId, FirstName, LastName, Email, Scores;
		}

		public class Table
		{
			public long NextId = 1;
			public List<Row> Rows = new List<Row>();
		}

		public class Page
		{
			public string Id, Title, Description, Image, ImageWidth, ImageHeight, Url, FbAppId, ScrapeCode;
		}

		readonly string siteDir, userId, pass, scoresPath, pagesPath;
		readonly Table table;
		readonly List<Page> pages;
		readonly object gate = new object();

		public static IDisposable Start(int port, string siteDir, string userId, string pass)
		{
			var site = new SiteServer(siteDir, userId, pass);
			return new Server(port, site.Handle);
		}

		SiteServer(string siteDir, string userId, string pass)
		{
			this.siteDir = Path.GetFullPath(siteDir);
			this.userId = userId;
			this.pass = pass;
			Directory.CreateDirectory(Path.Combine(this.siteDir, "ojyatagimgs"));
			scoresPath = Path.Combine(this.siteDir, "scores.json");
			pagesPath = Path.Combine(this.siteDir, "pages.json");
			table = Load<Table>(scoresPath);
			pages = Load<List<Page>>(pagesPath);
		}

		Response Handle(Request r)
		{
			string path = string.Join("/", r.Path);
			lock (gate)
			{
				if (path == "scoresojya.php") return Text(Scores(r));
				if (path == "tagojya.php") return Tag(r);
			}
			if (r.Path.Length == 2 && r.Path[0] == "ojyatagimgs") return Image(r.Path[1]);
			return Text("not found", status: 404);
		}

		string Scores(Request r)
		{
			if (r.Get("userid") != userId || r.Get("pass") != pass) return "error : access denied";
			switch (r.Get("action"))
			{
				case "read":
					IEnumerable<Row> rows = table.Rows;
					string filter = r.Get("filterids");
					if (filter == "empty") rows = Enumerable.Empty<Row>();
					else if (filter != null) rows = rows.Where(x => filter.Split(',').Contains(x.FbUserId));
					return Obj(("data", Arr(rows.Select(x =>
						Obj(("id", Str(x.Id)), ("title", Str("userscores")), ("description", Str(x.Scores)))))));
				case "insert":
					var row = new Row {
						Id = (table.NextId++).ToString(), FbUserId = r.Get("fbuserid"), FirstName = r.Get("firstname"),
						LastName = r.Get("lastname"), Email = r.Get("email"), Scores = r.Get("scores") };
					table.Rows.Add(row);
					Save(scoresPath, table);
					return Obj(("id", Str(row.Id)));
				case "update":
					foreach (var x in table.Rows.Where(x => x.FbUserId == r.Get("fbuserid"))) x.Scores = r.Get("scores");
					Save(scoresPath, table);
					return "{\"success\":true}";
				default:
					return "error : unknown action";
			}
		}

		// With only an id: the stored page. With its fields: stores the page.
		Response Tag(Request r)
		{
			string id = r.Get("id");
			if (string.IsNullOrEmpty(id)) return Text("error : missing id");
			if (r.Form.Keys.Any(k => k != "id"))
			{
				pages.RemoveAll(p => p.Id == id);
				pages.Add(new Page {
					Id = id, Title = r.Get("title"), Description = r.Get("description"), Image = r.Get("image"),
					ImageWidth = r.Get("image_width"), ImageHeight = r.Get("image_height"), Url = r.Get("url"),
					FbAppId = r.Get("fbapp_id"), ScrapeCode = r.Get("scrapecode") });
				Save(pagesPath, pages);
				return Text("session:" + id + "<br>", "text/html; charset=utf-8");
			}
			var page = pages.FirstOrDefault(p => p.Id == id);
			if (page == null) return Text("no page " + id, status: 404);
			string Meta(string property, string content) =>
				"<meta property=\"" + property + "\" content=\"" + WebUtility.HtmlEncode(content ?? "") + "\" />\n";
			string html = "<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n"
				+ "<title>" + WebUtility.HtmlEncode(page.Title ?? "") + "</title>\n"
				+ Meta("fb:app_id", page.FbAppId)
				+ Meta("og:url", page.Url + "?id=" + page.Id)
				+ Meta("og:title", page.Title)
				+ Meta("og:description", page.Description)
				+ Meta("og:image", page.Image)
				+ Meta("og:image:width", page.ImageWidth)
				+ Meta("og:image:height", page.ImageHeight)
				+ "</head>\n<body>\n<h1>" + WebUtility.HtmlEncode(page.Title ?? "") + "</h1>\n<p>"
				+ WebUtility.HtmlEncode(page.Description ?? "") + "</p>\n<img src=\"" + WebUtility.HtmlEncode(page.Image ?? "")
				+ "\" />\n</body>\n</html>\n";
			return Text(html, "text/html; charset=utf-8");
		}

		Response Image(string name)
		{
			string file = Path.Combine(siteDir, "ojyatagimgs", Path.GetFileName(name));
			if (!File.Exists(file)) return Text("not found", status: 404);
			string ext = Path.GetExtension(file).ToLowerInvariant();
			string type = ext == ".png" ? "image/png" : ext == ".jpg" || ext == ".jpeg" ? "image/jpeg" : "application/octet-stream";
			return Bytes(File.ReadAllBytes(file), type);
		}
	}
}
