/*
 * Drives the game scene through World, which gives every test fresh local servers and a device
 * folder per player token, and checks five features by running text commands on a Scene and
 * comparing the screen text, the site's scores file or the Graph state file. Every test builds its
 * World in a using statement, so its servers and temporary folder are dropped when the test ends.
 * Some tests put extra entries in front of w.urlMap to send one Graph address to a port where
 * nothing listens, or to one that never answers. Play copies urlMap into the environment, so such
 * a change reaches only scenes started after it.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Jobs 13 to 17 of JOBS.md: the web database, the all-players list, ads, the scene scripts, the libraries.
public class GameJobTests
{
	[Fact]
	public void WebDatabaseKeepsAndShowsTheScores()
	{
		using var w = new World();
		// Two players each post one level 2 score through the web database path, so the board read
		// afterwards has two rows to rank.
		foreach (var (player, score) in new[] { (World.Anna, 55), (World.Bart, 66) })
		{
			var p = w.Play(player, "useSQL=true");
			p.Run("score " + score);
			p.Run("level 2");
			p.Run("post");
		}
		// The higher score, 66, comes above 55, and both names are cut to seven characters before
		// the next level's label follows.
		Assert.Contains("  Level 2\n  <fbuser-0 100x100>\n  66\n  Barthol\n  <fbuser-1 100x100>\n  55\n  Anna Be\n  Level 3\n", w.Play(World.Anna, "useSQL=true").Run("show"));
		var rows = File.ReadAllText(Path.Combine(w.dir, "site", "scores.json"));
		// The site file keeps the full name, then level, score and a bonus of 0, separated by
		// colons.
		Assert.Contains("Anna Berg:level2:55:0:", rows);
		Assert.Contains("Bartholomew Fitzgeraldson:level2:66:0:", rows);
		// With useSQL on, the Graph holds no score objects at all.
		Assert.Empty(w.Graph("Objects"));

		// A wrong phpPass makes the site refuse the read, so the screen falls back to the login
		// prompt and the scene log records the refusal.
		Assert.Contains("No data found. Login to facebook", w.Play(World.Zeljko, "useSQL=true", "phpPass=wrong").Run("show"));
		Assert.Contains("error : access denied", Scene.log.ToString());
	}

	[Fact]
	public void AllPlayersListGetsAndLosesThePlayersScoreObject()
	{
		using var w = new World();
		var created = w.Play(World.Dan, "createOGObject=true").Screen();
		var list = w.Graph("Objects").Single();
		Assert.Contains("Created app Object with ID: " + (string)list["Id"] + " / ", created);
		// A new list's title holds only its prefix and a trailing comma; each player's object id
		// is later added with its own comma.
		Assert.Equal("allusers,", (string)list["Fields"]["title"]);

		// The list cannot be written: nothing is saved as if the player were registered.
		var urlMap = w.urlMap;
		// Requests for the list object go to a freed port where nothing listens; the usual map
		// follows after the semicolon.
		w.urlMap = "https://graph.facebook.com/" + (string)list["Id"] + "=http://127.0.0.1:" + World.FreePort() + "/;" + urlMap;
		var b = w.Play(World.Bart, "fbApiVersion=2", "allGameUsers=true");
		b.Run("score 66");
		b.Run("post");
		// The missing grantedperm file shows that the failed list write did not count this player
		// as registered.
		Assert.False(File.Exists(Path.Combine(w.Device(World.Bart), "grantedperm-" + World.BartId + ".dat")));
		// Restoring urlMap only matters for later Play calls, because each Play copies it into the
		// environment.
		w.urlMap = urlMap;

		var s = w.Play(World.Zeljko, "fbApiVersion=2", "allGameUsers=true");
		s.Run("score 77");
		s.Run("post");
		list = w.Graph("Objects").First();
		// The player's own score object is found by its id in the title, and the list title must
		// then carry that object's id.
		var mine = w.Graph("Objects").Single(o => ((string)o["Fields"]["title"]).Contains(World.ZeljkoId));
		Assert.Equal("allusers," + (string)mine["Id"] + ",", (string)list["Fields"]["title"]);

		// Turning allGameUsers off and registering again takes the player's id back out of the
		// list title.
		s.Run("allGameUsers=false");
		s.Run("register");
		Assert.Equal("allusers,", (string)w.Graph("Objects").First()["Fields"]["title"]);
	}

	[Fact]
	public void AdsLoadShowAndLoadAgainAfterTheClose()
	{
		using var w = new World();
		var s = w.Play(null);
		Assert.Contains("[Ads]\n  MobileAds initialized: YOUR_ADMOB_APP_ID\n", s.Run("ads init"));
		// After the ad is shown it closes and a new one loads, so the log must end with opened,
		// closed and loaded in that order.
		Assert.EndsWith("[Ads]\n  HandleAdOpened event received\n  HandleAdClosed event received\n  HandleAdLoaded event received\n", s.Run("ads show"));
		Assert.EndsWith("[Ads]\n  Banner 320x50 shown at the bottom\n", s.Run("ads banner"));
	}

	[Fact]
	public void SceneScriptsOpenAndClosePanelsAndScrollTheListUp()
	{
		using var w = new World();
		w.Seed(World.AnnaId, "level1:50:0:1:");
		var s = w.Play(World.Anna, "multileaderboard=true");
		// Closing the sliders before they are open must draw nothing.
		Assert.DoesNotContain("[Sliders]", s.Run("sliders-close"));
		Assert.Contains("[Sliders]\n  Leaderboard restaurant1\n  score 0\n", s.Run("sliders"));
		Assert.Contains("[Boards]\n  restaurant1\n", s.Run("boards"));
		Assert.DoesNotContain("[Boards]", s.Run("boards-close"));
		// A scene started without multileaderboard has no leaderboard line in its sliders.
		Assert.DoesNotContain("Leaderboard restaurant1", w.Play(World.Anna).Run("sliders"));

		s = w.Play(World.Anna);
		var scroll = s.listPanel.GetComponentInChildren<ScrollRect>();
		// The list is moved to the bottom (y 0), so the list command must scroll it back to the
		// top (y 1).
		scroll.normalizedPosition = new Vector2(0, 0);
		s.Run("list");
		Assert.Equal(1f, scroll.normalizedPosition.y);
	}

	[Fact]
	public void LibrariesRetryThenGiveUp()
	{
		using var w = new World();
		w.Seed(World.AnnaId, "level3:120:0:1:");

		// Updates of the score object (ids 3...) find no server; reads still work.
		var dead = new TcpListener(IPAddress.Loopback, 0);
		dead.Start();
		int deadPort = ((IPEndPoint)dead.LocalEndpoint).Port;
		dead.Stop();
		// Only URLs for object 3 are sent to that port; other Graph calls keep their usual
		// address, so reads still succeed.
		w.urlMap = "https://graph.facebook.com/3=http://127.0.0.1:" + deadPort + "/3;" + w.urlMap;
		var s = w.Play(World.Anna);
		s.Run("score 150");
		s.Run("level 3");
		// The board still shows the old 120, because updating to 150 failed.
		Assert.Contains("  120\n  Anna Be\n", s.Run("post"));
		var lib = s.ogscores.GetComponent<GaldeNia.valnotixDllScores>();
		// The library's loop counter stops at 4, and the post is flagged as failed.
		Assert.Equal(4, lib.loopsEnum);
		Assert.True(s.ogscores.ogscorespost.failedToPost);

		// A Graph that never answers: callsFBMe gives up after its time-out.
		var hang = new TcpListener(IPAddress.Loopback, 0);
		// The listener is started but never accepts a connection, so requests are not answered.
		hang.Start();
		w.urlMap = "https://graph.facebook.com=http://127.0.0.1:" + ((IPEndPoint)hang.LocalEndpoint).Port;
		s = w.Play(null);
		string result = null;
		lib = s.root.GetComponentInChildren<GaldeNia.valnotixDllScores>();
		lib.StartCoroutine(lib.callsFBMe("leaderboardtest:post", "\"source_token\"", r => result = r));
		// Frames are run until the callback sets result or the given limit is reached.
		FrameLoop.RunUntil(() => result != null, 20);
		Assert.Equal("error : outoftime", result);
		// The listener is stopped only after the time-out result has arrived.
		hang.Stop();
	}
}
