/*
 * Runs the score features the way a player would: World.Play starts the scene for a token, and
 * commands such as score, level, post, show, tap-level and list return the screen text, which is
 * checked against expected blocks. Other players' score objects are seeded on the Graph before a
 * scene starts, and the tests read the Graph state file back through w.Graph. Scores picks one
 * player's stored score string, and Level cuts one level's lines out of a screen.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Jobs 1 to 8 of JOBS.md, each run from the example's scene as a player would.
public class ScoreJobTests
{
	static string Scores(World w, string id)
	{
		// Single throws when no object or more than one object holds ":id:", so each test keeps
		// one score object per player. A missing description counts as empty.
		var o = w.Graph("Objects").Single(x => ((string)x["Fields"]["description"] ?? "").Contains(":" + id + ":"));
		return (string)o["Fields"]["description"];
	}

	// The lines of one level on the board, up to the next level's label.
	static string Level(string screen, int level)
	{
		// The block runs from this level's label to the next one's; for level 3 it stops before "
		// Level 4". A missing label gives -1 here, and Substring then throws.
		int from = screen.IndexOf("  Level " + level + "\n");
		int to = screen.IndexOf("  Level " + (level + 1) + "\n");
		return screen.Substring(from, (to < 0 ? screen.Length : to) - from);
	}

	[Fact]
	public void SignInGivesThePlayerOrTheLoginPanel()
	{
		using var w = new World();
		var s = w.Play(World.Anna);
		Assert.Equal(new[] { World.AnnaId, "Anna Berg", "anna@example.com" }, new[] { s.ogscores.fbuserid, s.ogscores.fbusername, s.ogscores.fbusermail });
		Assert.Equal(100, s.fbset.fbuserImage.texture.width);
		// Signing in saves the player's info file on that player's device.
		Assert.True(File.Exists(Path.Combine(w.Device(World.Anna), "fbuserinfo.dat")));
		Assert.DoesNotContain("[Login]", s.Screen());

		s = w.Play(null);
		Assert.Contains("[Login]\n  Login to Facebook", s.Screen());
		// Without a token, both the start screen and show lead to the login prompt.
		Assert.Contains("Unknown User  / Login to Facebook", s.Run("show"));
	}

	[Fact]
	public void PostCreatesTheScoreObjectThenUpdatesIt()
	{
		using var w = new World();
		var s = w.Play(World.Anna);
		s.Run("score 120");
		s.Run("level 3");
		s.Run("bonus 5");
		// After a post the board shows the level with Back and Close, then the 100x100 picture,
		// score and short name, then a 35x35 picture with the bonus.
		Assert.Contains("  Level 3\n  Back\n  Close\n  <fbuser-0 100x100>\n  120\n  Anna Be\n  <fbuser-0 35x35>\n  5\n", s.Run("post"));
		Assert.Matches(":Anna Berg:level3:120:5:[0-9]+:$", Scores(w, World.AnnaId));
		// The score object's Creator matches the id at the start of World.AppToken.
		Assert.Equal("1234567890123456", (string)w.Graph("Objects").Single()["Creator"]);

		s.Run("score 150");
		Assert.Contains("  150\n  Anna Be\n", s.Run("post"));
		Assert.Matches(":Anna Berg:level3:150:5:[0-9]+:$", Scores(w, World.AnnaId));
		// The second post updates the same object instead of creating another one.
		Assert.Single(w.Graph("Objects"));
	}

	[Fact]
	public void FinishPostsToThePlayedLevelAndThisPeriodsLevel()
	{
		using var w = new World();
		var s = w.Play(World.Anna);
		int current = s.fbset.GetLevelIndexFromDateTimeNow();
		// The played level must differ from this period's level: 4, or 5 when the current level is
		// 4.
		int played = current == 4 ? 5 : 4;
		s.Run("score 200");
		s.Run("level " + played);
		s.Run("finish");
		Assert.Contains(":level" + played + ":200:0:", Scores(w, World.AnnaId));
		Assert.Contains(":level" + current + ":200:0:", Scores(w, World.AnnaId));
	}

	[Fact]
	public void ShowRanksEveryLevelsPlayersFriendsOnlyWhenAsked()
	{
		using var w = new World();
		w.Seed(World.BartId, "level3:300:7:1:level1:90:0:1:");
		w.Seed(World.ZeljkoId, "level3:250:0:1:");
		w.Seed(World.DanId, "level3:500:0:1:");
		w.Seed(World.AnnaId, "level3:120:0:1:");
		var level3 = Level(w.Play(World.Anna).Run("show"), 3);
		// Rows are ranked 500, 300, 250, 120; the third row is drawn in bold italic.
		Assert.Equal("  Level 3\n  <fbuser-1 100x100>\n  500\n  Dan Ode\n  <fbuser-2 100x100>\n  300\n  Barthol\n"
			+ "  <fbuser-3 100x100>\n  250\n  Željko  (bold italic)\n  <fbuser-4 100x100>\n  120\n  Anna Be\n", level3);

		// fbFriendsOnly drops the 500 row but keeps the 300 one.
		level3 = Level(w.Play(World.Anna, "fbFriendsOnly=true").Run("show"), 3);
		Assert.DoesNotContain("Dan Ode", level3);
		Assert.Contains("300\n  Barthol\n", level3);

		// A picture that failed to come is not kept: the next board fetches it.
		var urlMap = w.urlMap;
		// Only this player's picture request goes to a port where nothing listens, so the first
		// board lacks that picture.
		w.urlMap = "https://graph.facebook.com/" + World.BartId + "/picture=http://127.0.0.1:" + World.FreePort() + "/;" + urlMap;
		var s = w.Play(World.Anna);
		s.Run("show");
		// The environment is set directly because the running scene is reused, so the second show
		// can fetch the picture.
		Environment.SetEnvironmentVariable("UNITY_URL_MAP", urlMap);
		Assert.Contains(" 100x100>\n  300\n  Barthol\n", Level(s.Run("show"), 3));
	}

	[Fact]
	public void TapLevelShowsOneLevelBackRestoresCloseHides()
	{
		using var w = new World();
		w.Seed(World.BartId, "level3:300:7:1:level1:90:0:1:");
		var s = w.Play(World.Anna);
		s.Run("show");
		// Tapping a level shows only that level, with Back, Close and the bonus row.
		Assert.Contains("[Scores]\n  Leaderboard\n  Level 3\n  Back\n  Close\n  <fbuser-1 100x100>\n  300\n  Barthol\n  <fbuser-1 35x35>\n  7\n[", s.Run("tap-level 3"));
		var all = s.Run("back");
		// Back brings all levels back, up to Level 10.
		Assert.Contains("  Level 10\n", all);
		Assert.DoesNotContain("Back", all);
		Assert.DoesNotContain("[Scores]", s.Run("close"));
	}

	[Fact]
	public void ListShowsLifetimeAndCurrentWithTheHeader()
	{
		using var w = new World();
		var s = w.Play(World.Anna);
		int current = s.fbset.GetLevelIndexFromDateTimeNow();
		// level1 holds the lifetime scores, and the current period's level holds the current ones.
		w.Seed(World.BartId, "level1:90:0:1:level" + current + ":80:0:1:");
		w.Seed(World.ZeljkoId, "level1:70:0:1:");
		w.Seed(World.AnnaId, "level1:50:0:1:level" + current + ":100:0:1:");
		var screen = s.Run("list");
		// The header shows the chosen player, ranked 1st, with 100 and 50. Lifetime rows sort 90,
		// 70, 50, the current rows 100, 80, and a long name ends in an ellipsis.
		Assert.Contains("[List]\n  <Avatar 100x100>\n  Anna Berg\n  1st\n  100\n  50\n  Lifetime\n"
			+ "  1\n  <Icon 100x100>\n  Bartholomew …\n  90\n  2\n  <Icon 100x100>\n  Željko Čačić\n  70\n  3\n  <Icon 100x100>\n  Anna Berg\n  50\n"
			+ "  Current\n  1\n  <Icon 100x100>\n  Anna Berg\n  100\n  2\n  <Icon 100x100>\n  Bartholomew …\n  80\n", screen);
		Assert.Contains("[Game]\n  Score: 100\n", screen);
		// Choosing row 2 moves the header to that lifetime row, ranked 2nd.
		Assert.Contains("[List]\n  <Avatar 100x100>\n  Željko Čačić\n  2nd\n  100\n  70\n", s.Run("row 2"));
	}

	[Fact]
	public void OfflineDrawsTheSavedBoardOrAsksForALogin()
	{
		using var w = new World();
		w.Seed(World.BartId, "level3:300:7:1:");
		w.Seed(World.AnnaId, "level3:120:0:1:");
		w.Play(World.Anna).Run("show");
		w.Play(World.Dan);
		// One player's show saves a board on that device, the other only signs in, and then the
		// Graph stops.
		w.StopGraph();

		var s = w.Play(World.Anna);
		Assert.Contains("[Login]", s.Screen());
		// Offline, the saved board is drawn from the device.
		Assert.Contains("  Level 3\n  <fbuser-0 100x100>\n  300\n  Barthol\n  <fbuser-1 100x100>\n  120\n  Anna Be\n", s.Run("show"));
		s.Run("tap-level 3");
		// Tapping a user offline asks for an internet connection.
		Assert.Contains("[Com]\n  Connect to internet to post", s.Run("tap-user Barth"));

		// A player who never saved a board gets the login message instead.
		Assert.Contains("[Com]\n  No data found. Login to facebook", w.Play(World.Dan).Run("show"));
	}

	[Fact]
	public void SeveralLeaderboardsKeepTheirOwnScoresAndFiles()
	{
		using var w = new World();
		w.Seed(World.BartId, "level2:900:0:1:", "restaurant1");
		var s = w.Play(World.Anna, "multileaderboard=true");
		// board 2 switches to restaurant2, where the score seeded on restaurant1 must not show.
		s.Run("board 2");
		s.Run("score 30");
		s.Run("level 2");
		var screen = s.Run("post");
		Assert.Contains("[Scores]\n  restaurant2\n  Level 2\n", screen);
		Assert.DoesNotContain("Barthol", screen);
		Assert.StartsWith("restaurant2:anna@example.com:", Scores(w, World.AnnaId));
		// Each board keeps its own device file, named with the board id.
		Assert.True(File.Exists(Path.Combine(w.Device(World.Anna), "localMeScores-" + World.AnnaId + "-restaurant2.dat")));
		Assert.Contains("[Sliders]\n  Leaderboard restaurant2\n", s.Run("sliders"));
	}
}
