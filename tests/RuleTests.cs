/*
 * Checks the rules behind the score features by calling the scene's components directly: keeping
 * local scores, merging them on post, the score string, moving scores between API stores, ranking
 * and layout, device files, the challenge picture and ordinal ranks. Score lists are flat
 * List<object> values with four entries per level (name, score, bonus, ticks), and the ranked list
 * listOrderLevel uses eight entries per row. Every test builds its own World and scene, then sets
 * fields on components before calling the method under test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules that the jobs rest on, through the scene's own components.
public class RuleTests
{
	/// <summary>
	/// Skips row*4 entries and takes three, leaving out the ticks; row 1 of { "level2", 100, 1, t,
	/// "level3", 100, 1, t } gives { "level3", 100, 1 }.
	/// </summary>
	static object[] Row(List<object> table, int row) { return table.Skip(row * 4).Take(3).ToArray(); }

	[Fact]
	public void LocalScoresKeepTheHighestAndTheLatest()
	{
		using var w = new World();
		var l = w.Play(World.Anna).localscores;
		long day = TimeSpan.TicksPerDay;
		// The level2 row's ticks are a day in the past; the level3 row's ticks are a day ahead.
		l.localScoresList = new List<object> { "level2", 100, 1, DateTime.Now.Ticks - day, "level3", 100, 1, DateTime.Now.Ticks + day };
		l.keephighest = true;
		// With keephighest on, 90 is below the stored 100, so the row stays as it was.
		l.localScPost("level2", 90, 3);
		Assert.Equal(new object[] { "level2", 100, 1 }, Row(l.localScoresList, 0));
		// An equal score replaces the row, so the bonus goes from 1 to 4.
		l.localScPost("level2", 100, 4);
		Assert.Equal(new object[] { "level2", 100, 4 }, Row(l.localScoresList, 0));
		// The row stays at 100 even though 500 is higher; the only difference from level2 is its
		// ticks lying a day ahead.
		l.localScPost("level3", 500, 5);
		Assert.Equal(new object[] { "level3", 100, 1 }, Row(l.localScoresList, 1));

		l.keephighest = false;
		l.timestamp = false;
		// With keephighest and timestamp both off, the lower 50 overwrites the stored score.
		l.localScPost("level3", 50, 6);
		Assert.Equal(new object[] { "level3", 50, 6 }, Row(l.localScoresList, 1));
		// Both named levels get 70 with bonus 0; level7 has no row yet, so it is added as a third
		// row.
		l.PostScoresToLocalAndFb("level2", "level7", 70);
		Assert.Equal(new object[] { "level2", 70, 0, "level3", 50, 6, "level7", 70, 0 }, new[] { 0, 1, 2 }.SelectMany(r => Row(l.localScoresList, r)));
	}

	[Fact]
	public void PostMergesLocalScoresIntoTheStoredOnes()
	{
		using var w = new World();
		var s = w.Play(World.Anna);
		foreach (var keephighest in new[] { true, false })
		{
			// The stored list and the local list share levels 1 to 3, and level4 exists only
			// locally.
			s.ogscores.OGlistMeScores = new List<object> { "level1", 100, 1, 10L, "level2", 200, 2, 10L, "level3", 50, 0, 10L };
			s.localscores.localScoresList = new List<object> { "level1", 150, 5, 20L, "level2", 100, 9, 20L, "level3", 80, 0, 5L, "level4", 10, 1, 20L };
			s.localscores.keephighest = keephighest;
			s.ogscores.ogscorespost.postScores();
			// level1 takes the newer, higher local 150. level2 keeps the stored 200 only when
			// keephighest is on. level3 keeps the stored 50, because the local 80 has older ticks
			// (5 against 10). The local-only level4 is added.
			Assert.Equal(new object[] { "level1", 150, 5, 20L, "level2", keephighest ? 200 : 100, keephighest ? 2 : 9, keephighest ? 10L : 20L, "level3", 50, 0, 10L, "level4", 10, 1, 20L }, s.ogscores.OGlistMeScores);
			// After the post, both components hold the same list object, so a later change to one
			// shows in the other.
			Assert.Same(s.ogscores.OGlistMeScores, s.localscores.localScoresList);
		}
	}

	[Fact]
	public void TheScoreStringGoesOutAndComesBackAsTheSameList()
	{
		using var w = new World();
		var s = w.Play(World.Anna);
		var list = new List<object> { "level3", 120, 5, 42L, "level1", 9, 0, 43L };
		// The string starts with the board and the player's three fields, then every list entry in
		// turn, each followed by a colon.
		Assert.Equal("restaurant1:anna@example.com:100000000000001:Anna Berg:level3:120:5:42:level1:9:0:43:", s.ogscores.ogscorespost.listToString(list, 4));
		w.Seed(World.AnnaId, "level3:120:5:42:level1:9:0:43:");
		s.Run("show");
		// Seeding the same tail and showing it parses the entries back with their types, including
		// ticks as long values, so the lists compare equal.
		Assert.Equal(list, s.ogscores.OGlistMeScores);
	}

	[Fact]
	public void ScoresFoundOnlyOnTheApi2StoreMoveToTheApi3One()
	{
		using var w = new World();
		var s = w.Play(World.Bart, "fbApiVersion=2");
		s.Run("score 300");
		s.Run("post");
		// A post on API 2 leaves no object with a description.
		Assert.DoesNotContain(w.Graph("Objects"), o => o["Fields"]["description"] != null);
		// updateFromApi2 still shows the API 2 score on the board.
		Assert.Contains("  300\n  Barthol\n", w.Play(World.Bart, "updateFromApi2=true").Run("show"));
		// After that read, an API 3 object carries the score in its description.
		Assert.Contains(w.Graph("Objects"), o => ((string)o["Fields"]["description"] ?? "").Contains("Bartholomew Fitzgeraldson:level1:300:0:"));
	}

	[Fact]
	public void LevelsRankByPointsAndRowsSitUnderTheirLevel()
	{
		using var w = new World();
		w.Seed(World.BartId, "level3:300:0:1:");
		w.Seed(World.ZeljkoId, "level3:300:0:1:");
		// Two players tie at 300 on level3, while the third has 100 on level3 and a single level1
		// row.
		w.Seed(World.DanId, "level3:100:0:1:level1:5:0:1:");
		var s = w.Play(World.Anna);
		s.Run("show");
		var rows = s.ogscores.listOrderLevel;
		// Entry 1 of each eight-entry row is the name and entry 5 the level. level1 comes first,
		// then level3 by points, and the two tied scores come out in the reverse of their seeding
		// order.
		Assert.Equal(new[] { "Dan Ode level1", "Željko Čačić level3", "Bartholomew Fitzgeraldson level3", "Dan Ode level3" },
			Enumerable.Range(0, rows.Count / 8).Select(r => rows[r * 8 + 1] + " " + rows[r * 8 + 5]));

		var panel = (RectTransform)s.designscores.transform;
		Func<string, Vector3> at = name => GameObject.Find(name).transform.localPosition;
		// The full board panel is 700 by 1270; after tapping one level it shrinks to 450 by 145
		// and the fourth picture moves.
		Assert.Equal(new Vector2(700, 1270), panel.sizeDelta);
		Assert.Equal(new Vector3(185, -70, 0), at("fbuser-0"));
		Assert.Equal(new Vector3(455, -320, 0), at("fbuser-3"));
		s.Run("tap-level 3");
		Assert.Equal(new Vector2(450, 145), panel.sizeDelta);
		Assert.Equal(new Vector3(350, -180, 0), at("fbuser-3"));
	}

	[Fact]
	public void DeviceFilesRoundTripPerLeaderboard()
	{
		using var w = new World();
		var s = w.Play(null);
		var file = s.ogscores.andyfile;
		// The user id is set by hand so the file names below contain it.
		s.ogscores.fbuserid = "1234567";
		var list = new List<object> { "level1", 5, 1, 99L };
		// A single board's file name holds only the user id; with multileaderboard the board id is
		// added.
		foreach (var (multi, name) in new[] { (false, "localMeScores-1234567.dat"), (true, "localMeScores-1234567-restaurant3.dat") })
		{
			s.fbset.multileaderboard = multi;
			s.fbset.OGscoresID = "restaurant3";
			s.localscores.localScoresList = list;
			file.SaveLocalMeScores();
			Assert.True(File.Exists(Path.Combine(w.Device(null), name)));
			s.localscores.localScoresList = new List<object>();
			file.LoadLocalMeScores();
			Assert.Equal(list, s.localscores.localScoresList);
			s.fbset.OGscoresID = "restaurant4";
			s.localscores.localScoresList = new List<object>();
			file.LoadLocalMeScores();
			// Under another board id, the single-board file still loads the same list, while
			// multileaderboard finds no file and the list stays empty.
			Assert.Equal(multi ? new List<object>() : list, s.localscores.localScoresList);
		}
	}

	[Fact]
	public void TheChallengePictureHasTheFriendRightAndTheStarsUnderTheLeader()
	{
		using var w = new World();
		var s = w.Play(null);
		// Two eight-entry rows on level3: one with 120, the other with 300.
		s.ogscores.listOrderLevel = new List<object> { "1", "Me", 120, 0, 0L, "level3", 0, "m", "2", "Friend", 300, 0, 0L, "level3", 0, "f" };
		Func<Color, Sprite> picture = c =>
		{
			// Solid 200 by 200 pictures let one pixel show which picture was drawn where.
			var t = new Texture2D(200, 200);
			t.SetPixels(Enumerable.Repeat(c, 40000).ToArray());
			return Sprite.Create(t, new Rect(0, 0, 200, 200), new Vector2(0, 0));
		};
		Color red = new Color(1, 0, 0, 1), green = new Color(0, 1, 0, 1);
		foreach (var starsright in new[] { true, false })
		{
			var tex = s.mergeimg.AddWatermark2("msg", 1, 0, starsright, picture(green), picture(red));
			// GetPixel counts y from the bottom, so the helper flips y to count from the top.
			Func<int, int, Color> pixel = (x, y) => tex.GetPixel(x, tex.height - 1 - y);
			// The second picture lands at x 232 and the first at x 715, whichever way the stars
			// go.
			Assert.Equal(red, pixel(232, 200));
			Assert.Equal(green, pixel(715, 200));
			// The stars sit at x 590 when starsright is true and at x 100 otherwise, and the
			// background shows at the other spot.
			Assert.Equal(s.mergeimg.chall3stars.GetPixel(0, 0), pixel(starsright ? 590 : 100, 340));
			Assert.Equal(s.mergeimg.background.GetPixel(0, 0), pixel(starsright ? 100 : 590, 340));
		}
	}

	[Fact]
	public void TheHeaderRankIsAnOrdinal()
	{
		using var w = new World();
		var s = w.Play(null);
		s.listPanel.SetActive(true);
		// Twenty-one rows, P1 to P21, with scores from 99 down to 79.
		s.listPanel.GetComponent<LeaderBoardAdapter>().UpdateItems(Enumerable.Range(1, 21).Select(k => Tuple.Create("P" + k, (Sprite)null, 100 - k)).ToList());
		// Frames run until the adapter settles, so the header is built before the screen is read.
		FrameLoop.RunUntilQuiet(5);
		// Before any row is chosen, the header rank shows a dash.
		Assert.Contains("[List]\n  -\n", s.Screen());
		// 11, 12 and 13 take "th" although they end in 1, 2 and 3, while 21 takes "st".
		foreach (var (row, ordinal) in new[] { (1, "1st"), (2, "2nd"), (3, "3rd"), (11, "11th"), (12, "12th"), (13, "13th"), (21, "21st") })
			Assert.Contains("[List]\n  P" + row + "\n  " + ordinal + "\n", s.Run("row " + row));
	}
}
