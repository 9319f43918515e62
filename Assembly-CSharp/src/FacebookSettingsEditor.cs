/*
 * Holds the plug-in's Inspector settings and shared UI state, and signs the player in at start.
 * The chain runs Start, then OnInitComplete, then AuthCallback, then a profile Graph call, then
 * the picture download. Only after all of these does it save the user info, load the bonus
 * inventory and, if enabled, create the data ids. A failed login or a failed profile call goes to
 * loginFailed instead. Other components, such as SendBonus, open the com and aux panels through
 * this class and use its level/world conversions and webCallGen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;

using Facebook.Unity;

/// <summary>
/// The plug-in's settings, as the Inspector holds them, and the home of its panels, its sign-in
/// and its web calls.
/// </summary>
public class FacebookSettingsEditor : MonoBehaviour {

	public string fbAppID = "";
	public string fbObjectID = "";
	public string fbPageID = "";
	public float fbApiVersion = 3f;
	public string OGscoresID = "restaurant1";
	public string OGobjectType = "leaderboardtest:scores";
	public string OGactionType = "leaderboardtest:post";
	public string OGobjectIDs = "game.achievement";
	public string OGallUsersID = "allusers";
	/// <summary>
	/// With the default of 10, GetLevelIndexFromDateTimeNow rotates over levels 2..10, which is 9
	/// weekly levels.
	/// </summary>
	public int totalNoLevels = 10;
	public int designNoLevels = 10;
	public int designFromLevel = 1;
	public int lbRowfbusers = 4;
	public bool keepTheHighestScore = true;
	public bool multileaderboard;
	public bool allGameUsers;
	public bool fbFriendsOnly;
	public bool incorpemail = true;
	public bool updateFromApi2;
	public bool panelPermAllGameUsers;
	public bool useSQL;
	public string webAddress = "";
	public string phpUsersId = "";
	public string phpPass = "";
	public string sqlServername = "localhost";
	public string sqlDatabaseName = "leaderboard";
	public string sqlTableName = "userscores";
	public string ftpServer = "";
	public string ftpUsersId = "";
	public string ftpPass = "";
	public bool useWorldsLevels;
	public bool pressRemoveItemInv;
	public bool createOGObject;
	/// <summary>
	/// Keys are bonus types counted from 1; SendBonus looks names up by askbonus.typebonusInt and
	/// skips the selection panel when there is a single entry. Scene.Apply rebuilds it with keys
	/// 1..count.
	/// </summary>
	public Dictionary<int, string> bonusNamesDict = new Dictionary<int, string>() { { 1, "Life" }, { 2, "Coin" }, { 3, "Key" } };
	public Dictionary<int, Sprite> bonusImgsDict = new Dictionary<int, Sprite>();
	/// <summary>
	/// Each entry is one bonus held, written as its type number; SendBonus.removeItemInv removes
	/// one entry per listed type.
	/// </summary>
	public List<string> getbonusinventory = new List<string>();

	public OGScores ogscores;
	public VelnefenFunc andyfunc;
	public VelnefenFile andyfile;
	public fbImagesGet fbimagesget;
	public GameObject comPanel;
	public GameObject comCloseButton;
	public GameObject comProgress;
	public GameObject loginPanel;
	public GameObject loadingScreen;
	public GameObject auxPanel;
	public GameObject auxBonusButtons;

	public Sprite fbuserImage;
	/// <summary>
	/// Set only when the profile call succeeds, not when the login itself succeeds.
	/// </summary>
	public DateTime lastLoginTime;
	public bool grantedPerm;
	public bool primecontaineropened;
	public bool selectBonusOpened;
	/// <summary>
	/// SendBonus sets "send" here before opening the selection panel, so the selection knows which
	/// action to finish.
	/// </summary>
	public string selectBonusAction;
	public bool comPanelOpened;
	public bool loginPanelOpened;

	/// <summary>
	/// Both levelsToWorld and worldTolevels use this width, so the two stay inverse to each other.
	/// </summary>
	const int levelsPerWorld = 5;
	/// <summary>
	/// Stays null while genPanelAux waits; any non-null value ends the wait.
	/// </summary>
	string auxAnswer;

	void Start () {
		// Sign-in must wait for the init callback; asking for permissions before FB.Init completes
		// is not done here.
		FB.Init (OnInitComplete);
	}

	void OnInitComplete () {
		FB.LogInWithReadPermissions (new List<string> () { "public_profile", "email", "user_friends" }, AuthCallback);
	}

	void AuthCallback (ILoginResult result) {
		// A cancelled or failed login arrives here too, and it is told apart only by
		// FB.IsLoggedIn.
		if (!FB.IsLoggedIn) {
			loginFailed ();
			return;
		}
		FB.API ("/me?fields=id,name,email", HttpMethod.GET, (IGraphResult me) => {
			if (me.Error != null) {
				loginFailed ();
				return;
			}
			// The three values land on ogscores before the picture download starts; name and mail
			// also go through unicodeDec.
			ogscores.fbuserid = andyfunc.jsonParseTo (me.RawResult, string.Empty, string.Empty, 0, string.Empty, 0, "\"id\"", 1);
			ogscores.fbusername = andyfunc.unicodeDec (andyfunc.jsonParseTo (me.RawResult, string.Empty, string.Empty, 0, string.Empty, 0, "\"name\"", 1));
			ogscores.fbusermail = andyfunc.unicodeDec (andyfunc.jsonParseTo (me.RawResult, string.Empty, string.Empty, 0, string.Empty, 0, "\"email\"", 1));
			lastLoginTime = DateTime.Now;
			// Saving, inventory loading and data-id creation run inside the picture callback,
			// after fbuserImage is set, so none of them happen if the download never calls back.
			StartCoroutine (fbimagesget.downloadImgUser (ogscores.fbuserid, (Sprite image) => {
				fbuserImage = image;
				andyfile.SaveFBUserInfo ();
				andyfile.LoadBonusInventory ();
				if (createOGObject) {
					ogscores.createDataIds (OGobjectIDs);
				}
			}));
		});
	}

	// A saved player goes on offline; the login panel asks for a sign-in.
	void loginFailed () {
		// Loads any saved user info before showing the panel.
		andyfile.LoadFBUserinfo ();
		loginPanel.SetActive (true);
		loginPanelOpened = true;
	}

	public void loginPanelClose () {
		loginPanel.SetActive (false);
		loginPanelOpened = false;
	}

	/// <summary>
	/// type 0: a message the player closes; 1: a message that code closes; 2: progress.
	/// </summary>
	public void comPanelOpen (string text, int type = 0) {
		comPanel.SetActive (true);
		// GetComponentInChildren takes the first Text in depth-first order, so the message label
		// must come before the close and progress labels.
		comPanel.GetComponentInChildren<Text> ().text = text;
		// Type 1 shows neither the close button nor the progress mark, so the panel stays up until
		// comPanelClose is called.
		comCloseButton.SetActive (type == 0);
		comProgress.SetActive (type == 2);
		comPanelOpened = true;
	}

	public void comPanelClose () {
		comPanel.SetActive (false);
		comPanelOpened = false;
	}

	public void ShowHideLoadingScreen (bool show) {
		loadingScreen.SetActive (show);
	}

	public void OnLoginProcessFinished () {
		ShowHideLoadingScreen (false);
	}

	/// <summary>
	/// Shows the aux panel and waits for one of its buttons: type 1 (challenge) "ok", "askbonus",
	/// "sendbonus", "cancel"; type 2 (celebrate) "ok", "cancel".
	/// </summary>
	public IEnumerator genPanelAux (int type, string text, Texture2D image, Action<string> callback) {
		// Cleared first so that an answer left over from the last panel cannot end this wait at
		// once.
		auxAnswer = null;
		auxPanel.SetActive (true);
		auxPanel.GetComponentInChildren<Text> ().text = text;
		auxPanel.GetComponentInChildren<RawImage> ().texture = image;
		auxBonusButtons.SetActive (type == 1);
		// Checked every frame; the coroutine resumes only after auxPanelAnswer stores an answer.
		yield return new WaitUntil (() => auxAnswer != null);
		auxPanel.SetActive (false);
		// The panel is hidden before the callback runs, so the callback may open it again.
		callback (auxAnswer);
	}

	// The aux panel's buttons hand on their answer.
	public void auxPanelAnswer (string answer) {
		auxAnswer = answer;
	}

	/// <summary>
	/// "Level N" or "N" becomes "World W-K" with worlds of 5 levels; without worlds the text stays.
	/// </summary>
	public string levelsToWorld (string level) {
		if (!useWorldsLevels) {
			return level;
		}
		// "Level 7" gives n = 7, so (7-1)/5+1 = 2 and (7-1)%5+1 = 2, which makes "World 2-2";
		// "Level 5" gives "World 1-5". A text that is not a number makes Convert throw.
		int n = Convert.ToInt32 (level.Replace ("Level ", string.Empty));
		return "World " + ((n - 1) / levelsPerWorld + 1) + "-" + ((n - 1) % levelsPerWorld + 1);
	}

	public string worldTolevels (string world) {
		if (!world.StartsWith ("World ")) {
			return world;
		}
		// Keyed on the prefix, not on useWorldsLevels: "World 2-2" gives "2-2", then (2-1)*5+2 =
		// 7, so "Level 7".
		string[] parts = world.Substring (6).Split ('-');
		return "Level " + ((Convert.ToInt32 (parts [0]) - 1) * levelsPerWorld + Convert.ToInt32 (parts [1]));
	}

	/// <summary>
	/// The level of this week: a weekly rotation over levels 2..totalNoLevels (level 1 is the
	/// lifetime board).
	/// </summary>
	public int GetLevelIndexFromDateTimeNow () {
		// Weeks are counted from DateTime's day zero in local time, so the result changes at every
		// seventh local midnight. With totalNoLevels 10, week % 9 falls in 0..8, giving levels
		// 2..10.
		long week = DateTime.Now.Ticks / TimeSpan.TicksPerDay / 7;
		return 2 + (int)(week % (totalNoLevels - 1));
	}

	public IEnumerator webCallGen (string url, Dictionary<string, string> form, Action<string> callback) {
		// The form goes into the URL of a GET request, not into a body.
		UnityWebRequest www = UnityWebRequest.Get (url + andyfunc.dictToString (form));
		yield return www.Send ();
		// Only network failures get the "error : " prefix; an HTTP error status still hands its
		// response body to the callback as a normal reply.
		if (www.isNetworkError) {
			callback ("error : " + www.error);
		} else {
			callback (www.downloadHandler.text);
		}
	}
}
