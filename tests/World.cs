using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using UnityEngine;

// One Facebook (the Graph stand-in), one game web site and, when asked, one FTP server, on free
// loopback ports with their state in a new folder; players start the example's scene against them.
public sealed class World : IDisposable
{
	public const string Anna = "TOKEN_ANNA", Bart = "TOKEN_BART", Zeljko = "TOKEN_ZELJKO", Dan = "TOKEN_DAN";
	public const string AnnaId = "100000000000001", BartId = "100000000000002", ZeljkoId = "100000000000003", DanId = "100000000000004";
	public const string AppToken = "1234567890123456|standinsecret";
	static readonly Dictionary<string, string> names = new Dictionary<string, string> {
		{ AnnaId, "anna@example.com:" + AnnaId + ":Anna Berg" }, { BartId, "bart@example.com:" + BartId + ":Bartholomew Fitzgeraldson" },
		{ ZeljkoId, "zeljko@example.com:" + ZeljkoId + ":Željko Čačić" }, { DanId, "dan@example.com:" + DanId + ":Dan Ode" } };
	static readonly HttpClient http = new HttpClient();

	public readonly string dir = Path.Combine(Path.GetTempPath(), "leaderboard-" + Guid.NewGuid().ToString("N"));
	public readonly int graphPort = FreePort(), sitePort = FreePort(), ftpPort = FreePort();
	public string urlMap;
	IDisposable graph, site;
	Process ftp;

	public World(bool withFtp = false)
	{
		Directory.CreateDirectory(Path.Combine(dir, "site", "ojyatagimgs"));
		urlMap = "https://graph.facebook.com=http://127.0.0.1:" + graphPort;
		StartGraph();
		site = GameWebSite.SiteServer.Start(sitePort, Path.Combine(dir, "site"), "web", "webpass");
		if (!withFtp) return;
		ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + ftpPort + " -w -d " + Path.Combine(dir, "site") + " -u ftpuser -P ftppass") { RedirectStandardError = true, RedirectStandardOutput = true });
		for (int i = 0; i < 100; i++)
		{
			try { new TcpClient("127.0.0.1", ftpPort).Dispose(); return; }
			catch (SocketException) { System.Threading.Thread.Sleep(100); }
		}
	}

	public static int FreePort()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	public void StartGraph() { graph = FacebookGraph.GraphServer.Start(graphPort, Path.Combine(dir, "graph-state.json")); }
	public void StopGraph() { graph.Dispose(); graph = null; }

	// A player (its token, or null for none) starts the game on its own device, as the example does.
	public Scene Play(string token, params string[] settings)
	{
		FrameLoop.Clear();
		Environment.SetEnvironmentVariable("FACEBOOK_ACCESS_TOKEN", token);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Device(token));
		Environment.SetEnvironmentVariable("UNITY_URL_MAP", urlMap);
		var scene = Scene.Build(new[] { "webAddress=http://127.0.0.1:" + sitePort, "ftpServer=ftp://127.0.0.1:" + ftpPort + "/" }.Concat(settings));
		FrameLoop.RunUntilQuiet(60);
		return scene;
	}

	public string Device(string token) { return Path.Combine(dir, "device-" + (token ?? "nobody")); }

	// What the Graph stand-in keeps: "Objects", "Actions", "Requests", "Posts", "Photos".
	public JsonArray Graph(string part)
	{
		var file = Path.Combine(dir, "graph-state.json");
		return File.Exists(file) ? (JsonArray)JsonNode.Parse(File.ReadAllText(file))[part] : new JsonArray();
	}

	public static string Post(string url, Dictionary<string, string> form)
	{
		return http.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
	}

	// A player's score object on the app's store (API 3), as createScores leaves it: "level3:300:7:1:...".
	public void Seed(string id, string levels, string board = "restaurant1")
	{
		var scores = board + ":" + names[id] + ":" + levels;
		Post("http://127.0.0.1:" + graphPort + "/app/objects/leaderboardtest:scores", new Dictionary<string, string> {
			{ "object", "{\"og:type\":\"leaderboardtest:scores\",\"og:description\":\"" + scores + "\",\"og:title\":\"userscores\"}" },
			{ "access_token", AppToken } });
	}

	// An app request from one player to another, as the request dialog sends it.
	public void Request(string fromToken, string toId, string data)
	{
		Post("http://127.0.0.1:" + graphPort + "/me/apprequests", new Dictionary<string, string> {
			{ "message", "m" }, { "data", data }, { "title", "t" }, { "to", toId }, { "access_token", fromToken } });
	}

	public void Dispose()
	{
		FrameLoop.Clear();
		if (graph != null) graph.Dispose();
		site.Dispose();
		if (ftp != null) ftp.Kill();
		try { Directory.Delete(dir, true); } catch (IOException) { }
	}
}
