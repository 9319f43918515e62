/*
 * Checks the bonus and challenge features end to end. Each test builds a World, seeds stored
 * scores or incoming requests, opens a player's session with Play and types text commands into
 * Run. It then checks the screen text that Run returns, the session's fields, and the records that
 * World.Graph holds under Requests, Posts or Photos. The Requests helper narrows those records to
 * one sender and receiver. Timed steps are driven through FrameLoop.RunFor and RunUntil, and each
 * World is disposed by using at the end of its test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Jobs 9 to 12 of JOBS.md: asking and sending bonuses, the received requests, challenge and celebrate.
public class BonusJobTests
{
	/// <summary>
	/// Joins Data and ActionType into one string such as "/askbonus/2 TURN", and keeps the graph's
	/// order, so Equal on the array checks that exactly these requests went from sender to
	/// receiver.
	/// </summary>
	static string[] Requests(World w, string from, string to)
	{
		return w.Graph("Requests").Where(r => (string)r["From"] == from && (string)r["To"] == to).Select(r => (string)r["Data"] + " " + (string)r["ActionType"]).ToArray();
	}

	[Fact]
	public void AskSendsTheChosenBonusToTheFriendsOrTheOnlyOneAtOnce()
	{
		using var w = new World();
		var s = w.Play(World.Anna);
		// The picker lists three bonus types, each with a count of 0 for this player.
		Assert.Contains("[SelectBonusCont]\n  <bonusType-1 35x35>\n  0\n  <bonusType-2 35x35>\n  0\n  <bonusType-3 35x35>\n  0\n", s.Run("ask"));
		s.Run("pick 2");
		// One pick sends the same /askbonus/2 TURN request to each of the two friends checked
		// here.
		Assert.Equal(new[] { "/askbonus/2 TURN" }, Requests(w, World.AnnaId, World.BartId));
		Assert.Equal(new[] { "/askbonus/2 TURN" }, Requests(w, World.AnnaId, World.ZeljkoId));

		// With bonusNamesDict holding a single name, ask shows no picker and the request goes out
		// as bonus 1 with ActionType ASKFOR.
		s = w.Play(World.Bart, "bonusNamesDict=Life", "fbObjectID=555000111");
		Assert.DoesNotContain("[SelectBonusCont]", s.Run("ask"));
		Assert.Equal(new[] { "/askbonus/1 ASKFOR" }, Requests(w, World.BartId, World.DanId));
	}

	[Fact]
	public void SendGoesToTheTappedFriendAndHoldingRemovesFromTheInventory()
	{
		using var w = new World();
		// Stored score strings for level 3; the celebrate text in the challenge test shows
		// level3:120 read as level 3 with score 120.
		w.Seed(World.BartId, "level3:300:0:1:");
		w.Seed(World.AnnaId, "level3:120:0:1:");
		var s = w.Play(World.Anna);
		s.Run("show");
		s.Run("tap-level 3");
		Assert.Contains("[Aux]\n  I AM AFTER YOU Bartholomew !\n  OK\n  Cancel\n  Ask bonus\n  Send bonus\n", s.Run("tap-user Barth"));
		Assert.Contains("[SelectBonusCont]", s.Run("aux sendbonus"));
		s.Run("pick 2");
		Assert.Equal(new[] { "/getbonus/2 TURN" }, Requests(w, World.AnnaId, World.BartId));

		// Inventory 1,2,2 holds two of type 2, which the picker shows as its count.
		s = w.Play(World.Zeljko, "pressRemoveItemInv=true", "getbonusinventory=1,2,2");
		Assert.Contains("  <bonusType-2 35x35>\n  2\n", s.Run("ask"));
		// With pressRemoveItemInv on, holding a pick removes one 2 from the inventory and sends
		// nothing, and the fresh session at the end shows that the removal was kept.
		s.Run("pick 2 hold");
		Assert.Equal(new[] { "1", "2" }, s.fbset.getbonusinventory);
		Assert.Empty(Requests(w, World.ZeljkoId, World.AnnaId));
		s = w.Play(World.Zeljko);
		Assert.Equal(new[] { "1", "2" }, s.fbset.getbonusinventory);
	}

	[Fact]
	public void ReceivedRequestsShowTheSendersTilesNineAPage()
	{
		using var w = new World();
		// Ten sends from one friend cycle through bonus types 1, 2, 3 (i % 3 + 1). They sit next
		// to one ask and one request of another kind that fits neither list.
		for (int i = 0; i < 10; i++) w.Request(World.Bart, World.AnnaId, "/getbonus/" + (i % 3 + 1));
		w.Request(World.Zeljko, World.AnnaId, "/askbonus/2");
		w.Request(World.Dan, World.AnnaId, "/other/1");
		var s = w.Play(World.Anna);
		var screen = s.Run("getbonus");
		Assert.Equal(9, screen.Split('\n').Count(l => l.Contains("<fbuser-")));
		Assert.Equal(9, screen.Split('\n').Count(l => l == "  Bartholomew"));
		Assert.Contains("[Bonus]\n  <GetBonusImg 10x10>\n  <RightArrow 10x10>\n  <fbuser-0 100x100>\n  <BonusType(Clone) 35x35>\n  Bartholomew\n", screen);
		// Each request takes six entries in these flat lists, so Count / 6 counts requests: 10
		// received bonuses and 1 ask, with /other/1 in neither.
		Assert.Equal(10, s.appbonus._Glistgetbonus.Count / 6);
		Assert.Equal(1, s.appbonus._Glistaskbonus.Count / 6);

		screen = s.Run("next");
		// The second page holds only the tenth request, fbuser-9, with a left arrow back.
		Assert.Contains("[Bonus]\n  <GetBonusImg 10x10>\n  <LeftArrow 10x10>\n  <fbuser-9 100x100>\n  <BonusType(Clone) 35x35>\n  Bartholomew\n[", screen);
		Assert.Contains("<fbuserCheck-9 10x10>", s.Run("check 1"));
		// Entry 54 is 9 * 6, the first entry of the tenth request's row, which holds its check
		// mark; checking again clears it.
		Assert.Equal(true, s.appbonus._Glistgetbonus[54]);
		Assert.DoesNotContain("<fbuserCheck-9", s.Run("check 1"));
		Assert.Equal(false, s.appbonus._Glistgetbonus[54]);
		Assert.Contains("<RightArrow 10x10>\n  <fbuser-0 100x100>", s.Run("prev"));
		Assert.DoesNotContain("[Bonus]", s.Run("closebonus"));
		// Closed again before the opening's move has ended, the panel still goes all the way up.
		float up = s.bonuspanel.transform.position.y;
		s.bonuspanel.openPanelBonus();
		FrameLoop.RunFor(0.65);
		s.Run("closebonus");
		Assert.Equal(up, s.bonuspanel.transform.position.y, 1f);

		// The give side lists the single ask, from the other friend.
		Assert.Contains("[Bonus]\n  <GiveBonusImg 10x10>\n  <fbuser-0 100x100>\n  <BonusType(Clone) 35x35>\n  Željko\n[", s.Run("givebonus"));
	}

	[Fact]
	public void ChallengeAndCelebrateGoThroughTheWebSiteFtpAndTheFeed()
	{
		using var w = new World(withFtp: true);
		w.Seed(World.BartId, "level3:300:0:1:level5:10:0:1:");
		w.Seed(World.AnnaId, "level3:120:0:1:");
		var s = w.Play(World.Anna);
		s.Run("show");
		s.Run("tap-level 3");
		// Tapping the rival on the board first saves a picture of it.
		Assert.Contains("(picture saved to ", s.Run("tap-user Barth"));
		s.Run("aux ok");
		// The FTP upload runs off the frame loop, so the scene is quiet before the feed post comes: wait for the post.
		FrameLoop.RunUntil(() => w.Graph("Posts").Any(p => (string)p["Target"] == World.BartId), 60);
		var upload = Directory.GetFiles(Path.Combine(w.dir, "site", "ojyatagimgs")).Single();
		// The uploaded file is named after the sender's id, and the feed link must serve a page
		// with the challenge title.
		Assert.StartsWith("chall-" + World.AnnaId + "-", Path.GetFileName(upload));
		var feed = w.Graph("Posts").Single(p => (string)p["Target"] == World.BartId);
		Assert.Equal("I AM AFTER YOU Bartholomew !", (string)feed["Fields"]["name"]);
		Assert.Contains("ValnotixLeaderboard Challenge", new System.Net.Http.HttpClient().GetStringAsync((string)feed["Fields"]["link"]).Result);

		// Tapping one's own name gives the celebrate text for level 3 and score 120 instead of a
		// challenge.
		Assert.Contains("[Aux]\n  ValnotixLeaderboard Celebrate ! / I completed the level 3 with Score 120\n  OK\n  Cancel\n[", s.Run("tap-user Anna"));
		s.Run("aux ok");
		Assert.Contains(w.Graph("Posts"), p => (string)p["Target"] == World.AnnaId && (string)p["Fields"]["name"] == "ValnotixLeaderboard Celebrate !");

		s.Run("tap-user Barth");
		s.Run("aux askbonus");
		s.Run("pick 1");
		// The whole Requests graph holds one record, so the ask from the panel went to the tapped
		// friend only.
		Assert.Equal(new[] { "/askbonus/1 TURN" }, w.Graph("Requests").Select(r => (string)r["Data"] + " " + (string)r["ActionType"]).ToArray());

		s.Run("back");
		s.Run("tap-level 5");
		// The player has no score on level 5, so tapping a friend there shows a progress panel
		// instead of the challenge panel.
		Assert.Contains("[Progress]\n  You have no score on this level\n", s.Run("tap-user Barth"));

		// The board closed under the open panel: the bonus is still asked of Bartholomew alone.
		s.Run("wait 3");
		s.Run("back");
		s.Run("tap-level 3");
		s.Run("tap-user Barth");
		s.Run("close");
		s.Run("aux askbonus");
		s.Run("pick 2");
		// Skip(1) passes over the /askbonus/1 sent earlier to the same friend.
		Assert.Equal(new[] { "/askbonus/2 TURN" }, Requests(w, World.AnnaId, World.BartId).Skip(1));
		Assert.Empty(Requests(w, World.AnnaId, World.ZeljkoId));
	}

	[Fact]
	public void BelowApi3ChallengePostsAPhotoAndCelebrateAStory()
	{
		using var w = new World();
		// Here scores are made with score and post instead of being seeded, and they land on level
		// 1, as the celebrate text shows.
		var b = w.Play(World.Bart, "fbApiVersion=2");
		b.Run("score 300");
		b.Run("post");
		var s = w.Play(World.Anna, "fbApiVersion=2");
		s.Run("score 120");
		s.Run("post");
		Assert.Contains("[Aux]\n  I AM AFTER YOU Bartholomew !\n", s.Run("tap-user Barth"));
		s.Run("aux ok");
		var photo = (string)w.Graph("Photos").Single()["Id"];
		// The challenge uploads one photo and a post that attaches it and tags the rival's id.
		Assert.Contains(w.Graph("Posts"), p => (string)p["Fields"]["object_attachment"] == photo && (string)p["Fields"]["tags"] == World.BartId);

		s.Run("tap-user Anna");
		s.Run("aux ok");
		// Celebrate goes out as a games.celebrate post whose victory field carries the score text.
		Assert.Contains(w.Graph("Posts"), p => (string)p["Kind"] == "games.celebrate" && ((string)p["Fields"]["victory"]).Contains("I completed the level 1 with Score 120"));
	}
}
