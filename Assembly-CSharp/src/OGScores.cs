/*
 * Reads the player's own scores and those of friends or of all game users, either from Facebook
 * Graph app objects or through fbset.webCallGen when fbset.useSQL is set, then ranks them per
 * level for DesignScores to draw. OGScoresRead fetches the player's entry. Depending on
 * leaderbAction, it then creates or posts scores through OGScoresPost, or continues to
 * OGFriendsScore, which gathers other players' entries for parseFriendsScore. Both paths end in
 * getLevelLoop, which builds listOrderLevel, and in finishedLoad, which shows the panel. A reply
 * containing error switches to data loaded through VelnefenFile and marks the session offline. The
 * Graph request loops share the loopsEnum counter and the coroutine timeout field, and each new
 * request chain resets or replaces them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Facebook.Unity;


/// <summary>
/// Unity adds any of these components that are missing when this script is added to a GameObject.
/// </summary>
[RequireComponent(typeof(VelnefenFile), typeof(OGScoresPost), typeof(DesignScores), typeof(fbImagesGet))]
[RequireComponent(typeof(LocalScores))]

public class OGScores : MonoBehaviour {

	public FacebookSettingsEditor fbset;
	public VelnefenFunc andyfunc;
	public OGScoresPost ogscorespost;
	public LocalScores localsScpt;
	public DesignScores designscores;
	public fbImagesGet fbimagesget;

	public GameObject primecontainer;
	public VelnefenFile andyfile;
	/// <summary>
	/// Raw reply of the latest read; each request chain overwrites it, and a test for the text
	/// error chooses the offline path.
	/// </summary>
	private string ogresults;
	private string ogfriendsres;
	
	public string fbuserid;
	public string fbusername;
	public string fblevel_score;
	public string fbusermail;	
	/// <summary>
	/// The player's own scores, four items per level: level name, points, coins and time.
	/// </summary>
	public List<System.Object> OGlistMeScores;

	/// <summary>
	/// Rows of four items per user: id, name, raw score string and mail. getLevel reads it as a
	/// table of width 4.
	/// </summary>
	public List<System.Object> listfriendsSc;
	/// <summary>
	/// Rows of eight items: id, name, points, coins, time, level name, a 0 and mail. Rows are
	/// grouped level by level and ordered by points within each level.
	/// </summary>
	public List<System.Object> listOrderLevel;
	/// <summary>
	/// Set true in getLevelLoop once a ranking has been built; nothing here sets it back to false.
	/// </summary>
	public bool gotScores;	
	
	/// <summary>
	/// Graph id of the player's score entry. regUserId adds it to or removes it from the all-users
	/// list, and only does so when it has more than 6 characters.
	/// </summary>
	public string ogscoresId;
	public string ogscoresIdSecondary;
	
	/// <summary>
	/// Decides whether the player's own row is appended after the other users' rows, both online
	/// and offline.
	/// </summary>
	private bool fbscoresexists;
	
	public bool offlinegame;
	/// <summary>
	/// When true, ogMeScores leaves localsScpt.localScoresList as it is instead of replacing it
	/// with the parsed scores.
	/// </summary>
	public bool scoresToPost;
	
	/// <summary>
	/// Attempt counter shared by the Graph request loops. Several methods reset it to 0, and the
	/// retry limits and the processing panel text read it.
	/// </summary>
	private int loopsEnum;
	/// <summary>
	/// Marker text that precedes each score entry in a raw reply. OGScoresRead builds it, and the
	/// reading, counting and splitting of entries all rely on it.
	/// </summary>
	private string OGscoresName;
	/// <summary>
	/// Name of an extra request parameter that carries allScoresValue in the API 3 reads and in
	/// every post made here.
	/// </summary>
	public string allScoresKey;
	public string allScoresValue;
	/// <summary>
	/// When true and allGameUsers is set, a get-read registers the player's id through regUserId
	/// before friends are read; regUserId sets it back to false.
	/// </summary>
	public bool regUseridOnRead;
	/// <summary>
	/// Timeout coroutine of the current attempt, replaced on every attempt. The Graph callback
	/// stops it so that a reply arriving in time is not overwritten by the timeout.
	/// </summary>
	private IEnumerator coroutine;
	/// <summary>
	/// Quoted action key that jsonParseTo searches below API 3 to find the player's id, name and
	/// mail.
	/// </summary>
	private string OGactionTypeJson;

	/// <summary>
	/// Both delegates have the same signature as fbset.webCallGen, so Start can point them either
	/// at the SQL web call or at the Graph coroutines of this class.
	/// </summary>
	private delegate IEnumerator callFBMeDel(string callFBMePath, System.Collections.Generic.Dictionary<string, string> callFBMeDict , Action<string> callback);
	private delegate IEnumerator callFBFriendsDel(string callFBFriendsPath, System.Collections.Generic.Dictionary<string, string> callFBFriendsDict, Action<string> callback);
	private callFBMeDel mycallFBMeDel;
	private callFBFriendsDel mycallFBFriendsDel;

	/// <summary>
	/// True while a read runs through the API 2 fallback started in OGScoresRead; cleared once the
	/// result of that read has been handled.
	/// </summary>
	private bool checkBothServers = false;
	/// <summary>
	/// Allows at most one fallback read per session. Start sets it to true, which disables the
	/// fallback, unless fbset.updateFromApi2 is on.
	/// </summary>
	private bool bothServersIsChecked;
	/// <summary>
	/// Comma-separated friend ids from me/friends. parseFriendsScore filters entries by it, and SQL
	/// reads send it as filterids.
	/// </summary>
	private string filterFbIds = string.Empty;

	/// <summary>
	/// Chooses the request routines once. OGScoresRead and ogMeScores later swap mycallFBMeDel to
	/// callsFBMe for the fallback and put it back afterwards.
	/// </summary>
	void Start()
	{
		listfriendsSc = new List<System.Object>();
		allScoresKey = valbeDex.ojyafunc.keyValnotix();

		if (fbset.useSQL) {
			mycallFBMeDel = fbset.webCallGen;
			mycallFBFriendsDel = fbset.webCallGen;
		} else {
			mycallFBMeDel = callsFBMe;
			mycallFBFriendsDel = callsFBFriends;
		}

		if (fbset.updateFromApi2) {
			bothServersIsChecked = false;
		} else {
			bothServersIsChecked = true;
		}
	}

	// Go to  Facebook and get Top score results
	public void OGScoresRead()
	{
        // Entry point of a load. The prefix built below decides which field of each entry holds
        // the score text: title when all game users are read, source_token below API 3,
        // description otherwise. All later splitting uses it.
        Debug.Log("AllGameUsers START: " + fbset.allGameUsers);

		if (fbset.allGameUsers) {
			OGscoresName = "\"title\":\"" + fbset.OGscoresID + ":";
            	} else if (fbset.fbApiVersion < 3f) {
                	OGscoresName = "\"source_token\":\"" + fbset.OGscoresID + ":";
			} else {
                	OGscoresName = "\"description\":\"" + fbset.OGscoresID + ":";
            	}

        	if (fbset.fbApiVersion < 3f) {
			OGactionTypeJson= "\""+fbset.OGactionType+"\":";
		} else {
			OGactionTypeJson= "\"userscores\"";
		}

        	// The mode 1 panel opens only when the counter is 0 on entry. A re-read started from
        	// inside the callback arrives with the counter already raised by the previous request,
        	// so it skips this panel.
        	if (loopsEnum == 0){        	
                	fbset.comPanelOpen("Processing ...",1);
        	}

		loopsEnum=0;
        	offlinegame = false;
		ogresults = null;

		Dictionary<string, string> callFBMeDict = null;
		string pathftp;

		// For SQL reads, the credentials and table go in the request dictionary and the path
		// points at the PHP script. callsFBMe ignores both arguments.
		if (fbset.useSQL) {
			callFBMeDict = new Dictionary<string, string>();
			callFBMeDict.Add("userid", fbset.phpUsersId);
			callFBMeDict.Add("pass", fbset.phpPass);
			callFBMeDict.Add("servername", fbset.sqlServername);
			callFBMeDict.Add("dbname", fbset.sqlDatabaseName);
			callFBMeDict.Add("tablename", fbset.sqlTableName);
			callFBMeDict.Add("action", "read");
			pathftp = fbset.webAddress + "/scoresojya.php?";
		} else {
			pathftp = string.Empty;
		}

        	fbset.comPanelOpen("Processing ...",2);

		// Everything after the request runs in this callback; OGScoresRead itself returns as soon
		// as the coroutine has started.
		StartCoroutine(mycallFBMeDel(pathftp, callFBMeDict , (myReturnValue) => {
			ogresults = myReturnValue;
                	// callsFBMe reports failures and timeouts as text starting with error :, but
                	// any reply that contains the word takes this branch.
                	if (ogresults.Contains("error")){
                    		offlinegame = true;
                    		Debug.Log("***************************************error result: "+ogresults);
				// Offline path: cached user info, scores and images are loaded. The player's own
				// row is added only when local scores exist, packed as four items to match the
				// rows of listfriendsSc.
				andyfile.LoadFBUserinfo();
                    		andyfile.LoadAllScores();
                    		andyfile.LoadLocalMeScores();
				andyfile.LoadFBImages();
				if (localsScpt.localScoresList.Count!=0 || listfriendsSc.Count !=0){
                        		if (localsScpt.localScoresList.Count > 0){
                            			 fblevel_score = ogscorespost.listToString(localsScpt.localScoresList,4);
						listfriendsSc.Add(fbuserid);
                           			listfriendsSc.Add(fbusername);
                           			listfriendsSc.Add(fblevel_score);
                           			listfriendsSc.Add(fbusermail);
                        		}
                        		getLevelLoop();
                    		}else {
                        		fbset.comPanelClose();
                        		fbset.comPanelOpen("No data found. Login to facebook",0);
                        		designscores.closepanscores();
                        		return;
                    		}
                	}else {
				fbset.comPanelOpen("Processing ...\nAttempts user: "+loopsEnum,2);
				offlinegame = false;
				Debug.Log(ogresults);
				Debug.Log("Leght actiontype:" + andyfunc.lengthSplit(ogresults,OGscoresName));

				bool tmpResults = false;
				int founduseritem=0;
				// Under API 3 the reply holds entries of many users, so the loop looks for the
				// entry whose second colon field equals fbuserid, and founduseritem keeps its
				// index for ogMeScores. Index 0, the text before the first marker, is skipped.
				if (fbset.fbApiVersion >= 3f && !checkBothServers) {
					for (int k = 1; k <= andyfunc.lengthSplit (ogresults, OGscoresName)-1; k++) {
					    fblevel_score = andyfunc.unicodeDec (andyfunc.getItem (andyfunc.getItem (ogresults, OGscoresName, k), "\"", 0));
					    if (andyfunc.getItem (fblevel_score, ":", 1) == fbuserid) {
						Debug.Log ("*** found fbuser: index: " + k);
						tmpResults = true;
					        founduseritem=k;    
			            	    	    break;
					    }
					}
                	    	    	    // If no entry is found under API 3 and a fallback is still
                	    	    	    // allowed, the read is repeated once through callsFBMe
                	    	    	    // with API 2 settings, and checkBothServers marks that
                	    	    	    // run.
                	    	    	    if (!tmpResults && !bothServersIsChecked) {
		            	                    	bothServersIsChecked = true;
		                            	    	checkBothServers = true;
						mycallFBMeDel = callsFBMe;
		                            	    	fbset.fbApiVersion = 2f;
		                            	    	OGScoresRead ();
						return;
				    	    }
                	    	} else {
                    	    		tmpResults= ogresults.Contains (OGscoresName);
                		}

                        	// No entry while posting: a fallback run first restores the API 3
                        	// request settings and reads again. That read cannot fall back again,
                        	// because bothServersIsChecked is now true, so it reaches
                        	// CreateScores.
                        	if (!tmpResults && localsScpt.leaderbAction == "post") {
                            		//create or update the scores
					if (checkBothServers) {
				    		checkBothServers = false;
						if (fbset.useSQL) {
							mycallFBMeDel = fbset.webCallGen;
						} else {
							mycallFBMeDel = callsFBMe;
						}
		                        	fbset.fbApiVersion = 3f;
                                		OGScoresRead();
                                		return;
					}
                            		fbscoresexists = false;
                            		ogscorespost.CreateScores (localsScpt.localScoresList);
                        	} else if (!tmpResults && localsScpt.leaderbAction == "get") {
					if (checkBothServers) {
				    		checkBothServers = false;
						if (fbset.useSQL) {
							mycallFBMeDel = fbset.webCallGen;
						} else {
							mycallFBMeDel = callsFBMe;
						}
		                        	fbset.fbApiVersion = 3f;
                                		OGScoresRead();
                                		return;
					}
					if (localsScpt.localScoresList.Count > 0) {
                            			fblevel_score = ogscorespost.listToString (localsScpt.localScoresList, 4);   
                            			fbscoresexists = true;
					} else {
                            			fbscoresexists = false;
                            			Debug.Log ("*** fbscoresexists = false");
					}
                            		OGFriendsScore();
                        	} else {
                            		// The entry was found, so ogMeScores parses it, using
                            		// founduseritem under API 3.
                            		fbscoresexists = true;
                            		ogMeScores (ogresults,founduseritem);
                        	}
			}            
            		// This runs right after the branches above start their own coroutines, so the
            		// panel closes before those finish; later steps reopen it.
            		fbset.comPanelClose();
		}));
	}

	/// <summary>
	/// Parses the player's own entry into the user fields, the score list and the score object ids,
	/// saves them through andyfile, and then takes the step chosen by leaderbAction.
	/// </summary>
	private void ogMeScores (string ogmeresult, int indexuser) 
	{
		OGlistMeScores = new List<System.Object>();
		// Placeholder mail, replaced only when incorpemail is on and the parsed value contains @.
		fbusermail="nonsupported@tfbnw.net";

		// Below API 3 the first entry is taken as the player's; under API 3, indexuser, found by
		// OGScoresRead, selects it.
		if (fbset.fbApiVersion < 3f) {
			fblevel_score = andyfunc.unicodeDec (andyfunc.getItem (andyfunc.getItem (ogmeresult, OGscoresName, 1), "\"", 0));
		} else {
			fblevel_score = andyfunc.unicodeDec (andyfunc.getItem (andyfunc.getItem (ogmeresult, OGscoresName, indexuser), "\"", 0));
		}

		// Under API 3 the mail is the first colon field of the score text; below API 3 it is
		// looked up in the JSON around the action key.
		if (fbset.incorpemail) {
			if (fbset.fbApiVersion < 3f) {
            			fbusermail = andyfunc.unicodeDec(andyfunc.jsonParseTo(ogmeresult, "backfind", OGactionTypeJson, 1, string.Empty, 0, "\"email\"", 1));
			} else {
				fbusermail = andyfunc.unicodeDec (andyfunc.getItem (fblevel_score, ":", 0));
			}
			if (!fbusermail.Contains("@")) {
				fbusermail = "nonsupported@tfbnw.net";
			}
		}

		// Under API 3, id and name are the second and third colon fields of the score text, so
		// fblevel_score must begin with mail:id:name before the level data.
		if (fbset.fbApiVersion < 3f) { 
			fbuserid = andyfunc.jsonParseTo(ogmeresult, "backfind", OGactionTypeJson, 1, string.Empty, 0, "\"id\"", 1);
			fbusername = andyfunc.unicodeDec(andyfunc.jsonParseTo(ogmeresult, "backfind", OGactionTypeJson, 1, string.Empty, 0, "\"name\"", 1));
		} else {
			fbuserid = andyfunc.getItem (fblevel_score, ":", 1);
			fbusername = andyfunc.unicodeDec (andyfunc.getItem (fblevel_score, ":", 2));
		}
		
		// The primary and secondary ids are taken with the search direction swapped between the
		// all-users case and the below-API-3 case. Under API 3 only the primary id is set, taken
		// from the indexuser entry.
		if (fbset.allGameUsers) {
            		ogscoresId = andyfunc.jsonParseTo(ogmeresult, "backfind", OGscoresName, 1, string.Empty, 0, "\"id\"", 1);
            		ogscoresIdSecondary = andyfunc.jsonParseTo(ogmeresult, string.Empty, OGscoresName, 1, string.Empty, 0, "\"id\"", 1);
		} else if (fbset.fbApiVersion < 3f) {
            		ogscoresId = andyfunc.jsonParseTo(ogmeresult, string.Empty, OGscoresName, 1, string.Empty, 0, "\"id\"", 1);
            		ogscoresIdSecondary = andyfunc.jsonParseTo(ogmeresult, "backfind", OGscoresName, 1, string.Empty, 0, "\"id\"", 1);
		} else {
            		ogscoresId = andyfunc.jsonParseTo(ogmeresult, "backfind", OGscoresName, indexuser, string.Empty, 0, "\"id\"", 1);
		}

        	Debug.Log("ogmeresult: " + ogmeresult);
        	Debug.Log("fbusermail:"+fbusermail+" fbuserid:"+fbuserid+"  nameuser:  "+fbusername);
        	Debug.Log("fblevel_score:"+fblevel_score);
        	Debug.Log("OGMeScoresID:" + ogscoresId);

		andyfile.SaveFBUserInfo ();
		
		// Each piece after a level marker is read as number:points:coins:time. Example: a piece
		// 3:80:2:900 yields level3, 80, 2 and 900. Convert throws on a field that is not numeric.
		for (int i = 1; i <= andyfunc.lengthSplit(fblevel_score,"level")-1; i++) {
			string levelN = "level" + andyfunc.getItem(andyfunc.getItem(fblevel_score,"level", i),":",0);
			int pointsN = Convert.ToInt32(andyfunc.getItem(andyfunc.getItem(fblevel_score,"level", i),":",1));
			int coinsN = Convert.ToInt32(andyfunc.getItem(andyfunc.getItem(fblevel_score,"level", i),":",2));
			long timeN = Convert.ToInt64(andyfunc.getItem(andyfunc.getItem(fblevel_score,"level", i),":",3));
			
			OGlistMeScores.Add(levelN);
			OGlistMeScores.Add(pointsN);
			OGlistMeScores.Add(coinsN);
			OGlistMeScores.Add(timeN);
		}

		// A normal read replaces the local scores and saves them. A fallback read replaces them in
		// memory only, and only when the action is not post.
		if (!scoresToPost && !checkBothServers ) {
			localsScpt.localScoresList = OGlistMeScores;
			andyfile.SaveLocalMeScores();
		} else if (checkBothServers && !scoresToPost && localsScpt.leaderbAction != "post") {
                      	localsScpt.localScoresList = OGlistMeScores;
		}

		// A fallback run that found the entry writes it back under the restored API 3 settings: it
		// switches the action to post, calls CreateScores, and skips the get or post step below.
		if (checkBothServers) {
			localsScpt.leaderbAction = "post";
                        checkBothServers = false;
			if (fbset.useSQL) {
				mycallFBMeDel = fbset.webCallGen;
			} else {
				mycallFBMeDel = callsFBMe;
			}
                        fbset.fbApiVersion = 3f;
			ogscorespost.CreateScores (localsScpt.localScoresList);
			return;

		}

		// get either registers the player's id first, and regUserId then goes on to
		// OGFriendsScore, or reads friends directly. post sends the scores through OGScoresPost.
		if (localsScpt.leaderbAction == "get") {
			if (fbset.allGameUsers && regUseridOnRead) {
				regUserId (true);
			} else {
				OGFriendsScore ();
			}
		}else if (localsScpt.leaderbAction == "post") {
			ogscorespost.postScores ();
		}
	}

	/// <summary>
	/// Reads other players' entries: friends through mycallFBFriendsDel, or every registered user
	/// through getAllIds and callsFBFriends when allGameUsers is set. Each path ends in
	/// parseFriendsScore, or in getLevelLoop with cached data on failure.
	/// </summary>
	public void OGFriendsScore () 
	{
		loopsEnum=0;
        	offlinegame = false;
		ogresults = null;

		if(!fbset.allGameUsers) {
			Dictionary<string, string> callFBMeDict;
			string pathftp;
			if (fbset.useSQL) {
				callFBMeDict = new Dictionary<string, string>();
				callFBMeDict.Add("userid", fbset.phpUsersId);
				callFBMeDict.Add("pass", fbset.phpPass);
				callFBMeDict.Add("servername", fbset.sqlServername);
				callFBMeDict.Add("dbname", fbset.sqlDatabaseName);
				callFBMeDict.Add("tablename", fbset.sqlTableName);
				callFBMeDict.Add("action", "read");
				pathftp = fbset.webAddress + "/scoresojya.php?";
			} else {
				callFBMeDict = null;
				pathftp = string.Empty;
			}

			string graphPath;
			if(fbset.fbFriendsOnly && fbset.fbApiVersion >= 3f) {
				graphPath = "me/friends";
			} else {
				// "bypass" makes genGraphValnotix skip the request, so only the friends-only API 3
				// path fetches the friend list.
				graphPath = "bypass";
			}

        		// The friends request runs inside this callback, so it always waits for the friend
        		// list or for the immediate bypass reply.
        		StartCoroutine(genGraphValnotix(graphPath,null,HttpMethod.GET,"id", (myReturnValue2) => {

				if (fbset.fbFriendsOnly && fbset.fbApiVersion >= 3f) {

		    			// noIds is one less than lengthSplit of the reply on id. Each id is put in
		    			// front of the list with a comma after it, then the last comma is removed.
		    			// Example: ids 11 and then 22 give 22,11.
		    			int noIds = andyfunc.lengthSplit (myReturnValue2, "id")-1;
		    			Debug.Log ("friends noIds= " + noIds);
		    			filterFbIds = string.Empty;
		    			if (noIds > 0) {
						for (int k = 1 ; k <= noIds  ; k++) {
                        				// Loop the ids of the game users.
                        				filterFbIds = andyfunc.jsonParseTo (myReturnValue2, string.Empty, string.Empty, 0, string.Empty, 0, "\"id\"", k) + "," + filterFbIds;
						}
                        			// remove the last comma from the returning string. Join them together so you can send them to getfriendsscores
                        			filterFbIds = filterFbIds.Remove (filterFbIds.Length - 1);
		    			}

					// SQL reads get the filter, and when there are no friends the literal value
					// empty is sent. callFBMeDict is non-null only when useSQL is set, which both
					// conditions test first.
					if (fbset.useSQL && noIds > 0) {
						callFBMeDict["filterids"] = filterFbIds;
					} else if (fbset.useSQL && noIds <= 0) {
						callFBMeDict["filterids"] = "empty";
					}
	      
                    			Debug.Log("filter ids: "+filterFbIds);
				}

			StartCoroutine(mycallFBFriendsDel(pathftp, callFBMeDict , (myReturnValue) => {

                        	ogresults = myReturnValue;
                        	// A failed read falls back to cached scores and images; the player's
                        	// own row is added only when fbscoresexists is true.
                        	if (ogresults.Contains("error")){
					andyfile.LoadAllScores();
					andyfile.LoadFBImages();
					if (fbscoresexists) {
						listfriendsSc.Add(fbuserid);
                            			listfriendsSc.Add(fbusername);
                            			listfriendsSc.Add(fblevel_score);
                            			listfriendsSc.Add(fbusermail);

                        		}
					getLevelLoop();
				}else {
                            			offlinegame = false;
                            			ogfriendsres = ogresults;
                            			Debug.Log("**** Call BACK FRIENDS scores: " + ogfriendsres);
                            			parseFriendsScore(ogfriendsres);
                        	} 
				return;
			}));

            	}));
		} else {

			// All-users path: getAllIds returns the raw reply holding the registered id list, or
			// null on failure.
			StartCoroutine (getAllIds ((callBackIds) => {
			    
               			    ogresults = callBackIds;
                		    if (ogresults == null) {
                    			andyfile.LoadAllScores ();
                    			andyfile.LoadFBImages ();

                    			if (fbscoresexists) {
                        			listfriendsSc.Add (fbuserid);
                        			listfriendsSc.Add (fbusername);
                        			listfriendsSc.Add (fblevel_score);
                        			listfriendsSc.Add (fbusermail);

					}
                    			getLevelLoop ();

                		    } else {

			    	    	offlinegame = false;

					//remove also the key of the OGID_USERS:"title":"facebookid,allusersids"
					string xxremOgIdPlusText = "\"" + fbset.OGallUsersID + ",";
					string xxremOgidFirstComm = string.Empty;
                    			// Takes the text after the list marker up to the next quote and
                    			// drops its last character, the trailing comma. Example: 11,22,
                    			// after the marker becomes 11,22.
                    			xxremOgidFirstComm = andyfunc.getItem(andyfunc.getItem(ogresults,xxremOgIdPlusText, 1),"\"",0);
                    			if (xxremOgidFirstComm.Length > 0) {xxremOgidFirstComm = xxremOgidFirstComm.Remove(xxremOgidFirstComm.Length-1);}

					int xxnoIds = andyfunc.lengthSplit(xxremOgidFirstComm,",");
					Debug.Log("**** Call String ALL IDs No.IDS: "+xxnoIds + " **IDS:"+ xxremOgidFirstComm);

					// Reset so that the batch reads count their attempts from zero.
					loopsEnum=0;

			    	// The id list goes in the first parameter, and callsFBFriends splits it into
			    	// batches of 25.
			    	StartCoroutine(callsFBFriends((xxremOgidFirstComm), null, (myReturnValue) => {
                        
						ogresults = myReturnValue;

                        	        	if (ogresults.Contains("error")){
                            				andyfile.LoadAllScores();
                            				andyfile.LoadFBImages();

							if (fbscoresexists) {
						   		listfriendsSc.Add(fbuserid);
                                				listfriendsSc.Add(fbusername);
                                				listfriendsSc.Add(fblevel_score);
                                				listfriendsSc.Add(fbusermail);

                        	        		}
                            				getLevelLoop();
						}else { 
                            					offlinegame = false;
                            					ogfriendsres = ogresults;
                            					Debug.Log("**** Call BACK ALL Users scores: " + andyfunc.unicodeDec(ogfriendsres));
                            					parseFriendsScore(ogfriendsres);
						}
					return;

					}));
                		}
			return;
			}));
		}
	}

	/// <summary>
	/// Turns a raw reply into rows of listfriendsSc, skipping the player's own id and ids already
	/// in the list. It then saves the rows, adds the player's own row and ranks everything.
	/// </summary>
	private void parseFriendsScore(string ogfriends)
	{
        	listfriendsSc = new List<System.Object>();
        	string fbid;
        	string fbname;
        	string levelpointsfb;
        	string searchcond = OGscoresName;

        	// Entries are visited from index 1, the text after each occurrence of OGscoresName;
        	// the text before the first occurrence is skipped.
        	for (int i = 1; i <= andyfunc.lengthSplit(ogfriends,searchcond)-1; i++) {
        		
			Debug.Log("parseFriends loop t: " + i);
			string userfbmail = "notsupported@tfbnw.net";
            		// Mail is the first colon field of the entry; a value without @ keeps the
            		// placeholder.
            		if (fbset.incorpemail) {
                		userfbmail=andyfunc.unicodeDec(
					andyfunc.getItem(
					andyfunc.getItem(ogfriends,searchcond,i),":",0)
					);
                		if (!userfbmail.Contains("@")) {
                    			userfbmail = "notsupported@tfbnw.net";
                		}
            		}
            
            		// userfbmail, id, name

            		if (fbset.allGameUsers) {
                		// All-users entries hold mail:id:name before the level data, and the score
                		// string runs up to the next quote.
                		fbid = andyfunc.getItem(andyfunc.getItem(ogfriends,searchcond,i),":",1);
                		fbname = andyfunc.unicodeDec(andyfunc.getItem(andyfunc.getItem(ogfriends,searchcond,i),":",2));
				levelpointsfb = andyfunc.unicodeDec(andyfunc.getItem(andyfunc.getItem(ogfriends,searchcond,i),"\"",0));
			}else{
				Debug.Log("start FRParse FriendsOnlyGame"); 
                		// Below API 3 the name comes from the JSON around the entry; under API 3
                		// the id and name are colon fields of the score string.
                		if (fbset.fbApiVersion < 3f) {
					fbid = andyfunc.getItem(andyfunc.getItem(ogfriends,searchcond,i),":",1);
					fbname = andyfunc.unicodeDec(andyfunc.jsonParseTo(ogfriends, "backfind", searchcond, i, string.Empty, 0, "\"name\"", 1));
					levelpointsfb = andyfunc.getItem(andyfunc.getItem(ogfriends,searchcond,i),"\"",0);
				} else {
					levelpointsfb = andyfunc.getItem(andyfunc.getItem(ogfriends,searchcond,i),"\"",0);
					fbid = andyfunc.getItem(levelpointsfb,":",1);
					fbname = andyfunc.unicodeDec(andyfunc.getItem(levelpointsfb,":",2));
				}
			}
				
			// For Graph friends reads under API 3, only entries whose id appears in filterFbIds
			// are added; SQL replies are expected to be filtered by the server.
			if (fbset.fbFriendsOnly && !fbset.useSQL && fbset.fbApiVersion >= 3f) {

				int noIds = andyfunc.lengthSplit (filterFbIds, ",");

				for (int k = 0; k < noIds; k++) {
				    string itemIdk = andyfunc.getItem (filterFbIds, ",", k);
				    // Contains checks every item of the list, so an id equal to a stored name,
				    // score string or mail also counts as already present.
				    if (fbid != fbuserid
                                		&& !listfriendsSc.Contains(fbid)
						&& fbid == itemIdk) {
                    			    listfriendsSc.Add(fbid);
                    			    listfriendsSc.Add(fbname);
                    			    listfriendsSc.Add(levelpointsfb);
                    			    listfriendsSc.Add(userfbmail);
                		    	}
				}
			} else {
                		if (fbid != fbuserid
                               			&& !listfriendsSc.Contains(fbid)) {
                    			listfriendsSc.Add(fbid);
                    			listfriendsSc.Add(fbname);
                    			listfriendsSc.Add(levelpointsfb);
                    			listfriendsSc.Add(userfbmail);
                		}
			}
		}

		// The save is called before the player's own row is appended.
		andyfile.SaveAllScores();

		if (fbscoresexists) {
			listfriendsSc.Add(fbuserid);
                    	listfriendsSc.Add(fbusername);
                    	listfriendsSc.Add(fblevel_score);
                    	listfriendsSc.Add(fbusermail);

                }
		
		getLevelLoop();
	}

	/// <summary>
	/// Builds listOrderLevel by ranking every level from 1 to fbset.totalNoLevels, requests the
	/// image of each ranked user while online, and then schedules finishedLoad.
	/// </summary>
	private	void getLevelLoop()
	{
		fbset.comPanelOpen("Processing ...",2);

		gotScores = true;
		
		listOrderLevel = new List<System.Object>();			// the final list
		
		for (int i = 1; i <= fbset.totalNoLevels; i++){
			getLevel("level"+i, listfriendsSc);
		}
		
		// A user appears once for each level they have scores in, so the image request can repeat
		// for the same id.
		for (int i = 0; i < andyfunc.noItemsTable(listOrderLevel,8); i++)
		{
			Debug.Log("userdid: "+andyfunc.getTable(listOrderLevel,8,i,1)+" name: "+andyfunc.getTable(listOrderLevel,8,i,2)+" SCORE: "+andyfunc.getTable(listOrderLevel,8,i,3)+" email: "+andyfunc.getTable(listOrderLevel,8,i,8));

			if (!offlinegame)
			{
			 	Debug.Log("Designscores IS ONLINE");
				fbimagesget.updateVelnefenList2(andyfunc.getTable(listOrderLevel,8,i,1)as string);
			} else { Debug.Log("Designscores IS OFFLINE"); }

		}
		fbset.comPanelClose();
		fbset.comPanelOpen("Processing ...",2);
		// finishedLoad is called by name through Invoke, so renaming it breaks this call without
		// any compiler error.
		Invoke ("finishedLoad", 0f);
		
	}

	/// <summary>
	/// Extracts one level's points, coins and time for every user and appends those users to
	/// listOrderLevel, sorted by points with the highest first.
	/// </summary>
	private void getLevel(string levelTo, List<System.Object> listfrall)
	{
		List<System.Object> temporarylist = new List<System.Object>();
		for (int i = 0; i < andyfunc.noItemsTable(listfrall,4); i++)
		{
			int tmpInspointsfb = 0;
			int tmincoinsfb = 0;
			long tmptfbtime = 0;
			
			string tmpId =andyfunc.getTable(listfrall,4,i,1) as string;
			string tmpName =andyfunc.getTable(listfrall,4,i,2)as string;
			string tmpscoresString =andyfunc.getTable(listfrall,4,i,3)as string;
			string tmpUsermail =andyfunc.getTable(listfrall,4,i,4)as string;
			
			//find the particular string of level ?:
			if (andyfunc.getItem(tmpscoresString,levelTo+":",1) != "NULL"){

				tmpInspointsfb = Convert.ToInt32(andyfunc.getItem(andyfunc.getItem(tmpscoresString,levelTo+":",1),":",0));
				tmincoinsfb = Convert.ToInt32(andyfunc.getItem(andyfunc.getItem(tmpscoresString,levelTo+":",1),":",1));
				tmptfbtime = Convert.ToInt64(andyfunc.getItem(andyfunc.getItem(tmpscoresString,levelTo+":",1),":",2));
				
				temporarylist.Add(tmpId);
				temporarylist.Add(tmpName);
				temporarylist.Add(tmpInspointsfb);
				temporarylist.Add(tmincoinsfb);
				temporarylist.Add(tmptfbtime);
				temporarylist.Add(tmpUsermail);
			}
			
		}
	
		// Selection sort: each pass picks the row with the most points, appends it and removes it,
		// and with <= a tie goes to the later row. Example: points 50, 90, 90 append the third
		// row, then the second, and the block below appends 50.
		int ixPointLevel=0;
		int t=0;
		int ix = andyfunc.noItemsTable(temporarylist,6);
		int tmax = ix;
		
		Debug.Log("LEVEL: "+levelTo+" no of Users: "+ix);
		while (t < tmax-1) {
			ixPointLevel=0;
			for (int i = 0; i < ix-1; i++)
			{
				if (Convert.ToInt32(andyfunc.getTable(temporarylist,6,ixPointLevel,3))<=Convert.ToInt32(andyfunc.getTable(temporarylist,6,i+1,3))) {
					ixPointLevel=i+1;}
			}
			
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,1));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,2));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,3));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,4));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,5));
			// Column 7 is always 0 in the rows built here.
			listOrderLevel.Add(levelTo);
			listOrderLevel.Add(0);
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,6));
			
			andyfunc.removeTable(temporarylist,6,ixPointLevel);
			ix = andyfunc.noItemsTable(temporarylist,6);
			t++;
			
		}
		
		// The loop above stops one row short, so this block appends the single row that remains;
		// with no rows at all, nothing is appended.
		if (andyfunc.noItemsTable(temporarylist,6) != 0)
		{
			ixPointLevel=0;
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,1));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,2));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,3));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,4));
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,5));
			listOrderLevel.Add(levelTo);
			listOrderLevel.Add(0);
			listOrderLevel.Add(andyfunc.getTable(temporarylist,6,ixPointLevel,6));		
		}
	}
	
	/// <summary>
	/// Closes the processing panel and draws the scores, waiting first for fbimagesget.imagesLoaded
	/// when online. In single-level mode only one level is drawn, starting at
	/// LocalScores.playlevel.
	/// </summary>
	private void finishedLoad(){

		loopsEnum=0;
		if (!offlinegame) {			
            		StartCoroutine(fbimagesget.imagesLoaded((myReturnValue) => {
                		Debug.Log("ENUMARATOR ScoresGet Images:  " + myReturnValue);

		    		fbset.comPanelClose();
		    		designscores.PosPanelScores = new Vector3(0f,200f,designscores.transform.position.z);
				if (designscores.singlelevel) {
					designscores.memPosPanel = new Vector3(0f,200f,designscores.transform.position.z);
		        		designscores.singlelevel = true;
                			fbset.designNoLevels = 1;
                			fbset.designFromLevel = LocalScores.playlevel;

				}

		   		designscores.designscorespan();
            		}));
        	} else {
			Debug.Log("***** LOADED IMAGES FOR OFFLINE");

		    	fbset.comPanelClose();
		    	designscores.PosPanelScores = new Vector3(0f,200f,designscores.transform.position.z);
			if (designscores.singlelevel) {
				designscores.memPosPanel = new Vector3(0f,200f,designscores.transform.position.z);
		        	designscores.singlelevel = true;
                		fbset.designNoLevels = 1;
                		fbset.designFromLevel = LocalScores.playlevel;
			}

		   	designscores.designscorespan();
       		}
	} 

        /// <summary>
        /// Requests the player's score data from the Graph API, pausing one second between
        /// attempts. It passes the raw reply to callback, or text starting with error : on failure
        /// or timeout. Its path and dictionary parameters are unused and exist only to match the
        /// delegate signature.
        /// </summary>
        private IEnumerator callsFBMe(string callFBMePath, System.Collections.Generic.Dictionary<string, string> callFBMeDict, System.Action<string> callback) {
            
            	string condNoScore;
			    
		string resulterror = null;
		string resultCall = null;

            	bool loopFb = true;

            	// condNoScore is the key that, from the 4th attempt on, shows that a reply without
            	// any score entry is complete.
            	if (fbset.fbApiVersion < 3f) {
                	condNoScore = "\"name\"";
            	} else {
                	condNoScore = "\"data\"";
            	}

            	var actionCreate= new Dictionary<string, string> ();

            	string graphMe;
            	// Below API 3 the request reads /me with the action field; from API 3 on it reads
            	// the app objects of OGobjectType and adds the extra key.
            	if (fbset.fbApiVersion < 3f) {
                	actionCreate ["fields"] = "email,id,name," + fbset.OGactionType;
                	graphMe= "/me";
            	} else {
                	graphMe= "/app/objects/"+fbset.OGobjectType;
                	actionCreate ["fields"] = "email,id,name,title,description";
                	actionCreate [allScoresKey] = allScoresValue;
                	Debug.Log("apptoken set for key: "+allScoresKey);
            	}

            	while (loopFb)
            	{

                // ** means no reply yet; the WaitUntil below ends when either the callback or the
                // timeout replaces it.
                resulterror = "**";
                resultCall = "**";

                FB.API(graphMe, HttpMethod.GET,
	        	delegate(IGraphResult result)
	        	{

					resulterror = result.Error;
					resultCall = result.RawResult;


                    loopsEnum=loopsEnum+1;

					// A reply with the marker ends the loop, and so does any error. From the 4th
					// attempt a reply holding condNoScore also ends it; any other reply is
					// retried.
					if (resultCall.Contains(OGscoresName))
					{
						Debug.Log("LOOPS ENUM User Online"+loopsEnum+ " resultCall: "+resultCall+"resulterror: "+resulterror);
						loopFb =false;
					}
                    	else if (resulterror != null)
                    	{
						Debug.Log("LOOPS ENUM User Offline"+loopsEnum+ " resultCall: "+resultCall+"resulterror: "+resulterror);

						resultCall = "error : "+resulterror;
						loopFb =false;
                    	}

					#region connectionProblemNoFriends
                    else if (loopsEnum >= 4 && !resultCall.Contains(OGscoresName)  && resultCall.Contains(condNoScore))
                    {
						Debug.Log("LOOPS ENUM User NO scores Found"+loopsEnum+ " resultCall: "+resultCall+"resulterror: "+resulterror);
						loopFb =false;

                    }
					#endregion

					StopCoroutine(coroutine);

	        	}, actionCreate);

		    	// If no reply arrives within 10 seconds, the timeout ends the loop with error :
		    	// outoftime.
		    	float waitTime = 10.0f;
		
		    	coroutine = TimeoutUnblock(graphMe,waitTime, (myCallback) => {
				    Debug.Log("TimeoutUnlock in-COROUTINE after "+waitTime+" sec");
                		    if (myCallback == "cancel")
					{
				    	loopFb= false;
				    	resultCall="error : outoftime";
					}
			});	
		    	StartCoroutine(coroutine);
                
				
                yield return new WaitUntil(() =>    
					resulterror != "**" 
					|| resultCall != "**");
                
                yield return new WaitForSeconds(1.0f); 
            	}
        

		yield return null;

		callback(resultCall);
        }

        /// <summary>
        /// Reads other players' entries. For all game users it requests the ids in batches of 25,
        /// joins the replies, then also reads /me/friends and returns everything joined. Otherwise
        /// it makes a single request for up to 100 results, retried until it holds an entry, fails
        /// or times out.
        /// </summary>
        private IEnumerator callsFBFriends(string allIds,System.Collections.Generic.Dictionary<string, string> dictionAction, System.Action<string> callback) {

		string resulterror = null;
		string resultCall = null;
        
		bool loopFb = true;
        	bool friendsloop = false;
		
		string graphGetFriends;

		
		var actionCreate = new Dictionary<string, string>();
		if (fbset.allGameUsers) {
				actionCreate[allScoresKey] = allScoresValue;
				graphGetFriends = "/";
				Debug.Log("**** OGallUsersID:" + fbset.OGallUsersID + "  allIds:" + allIds);
		} else {
			if (fbset.fbApiVersion < 3f) {
				graphGetFriends = "/me/friends";
				actionCreate["fields"] = "id,name," + fbset.OGactionType;
				actionCreate["limit"] = "100";
			} else {
				graphGetFriends = "/app/objects/" + fbset.OGobjectType; 
				actionCreate["fields"] = "email,id,name,title,description";
				actionCreate["limit"] = "100";
				actionCreate[allScoresKey] = allScoresValue;
                

			}
		}
				

		// itemsids is lengthSplit of the id list on commas, which the batch arithmetic below
		// treats as the id count.
		int itemsids = andyfunc.lengthSplit (allIds, ",");
		int tmpIndex=0;
		int idx = 0;
		string resultCall2 = string.Empty;
		int indexstart = 0;
		int indexfin = 0;
		int maxCalls = 25;
		int lenghtpart = 0;
		bool takenext = true;
		bool lastPartid = false;

		while (loopFb) {

			resulterror = null;
			resultCall = null;

			if (fbset.allGameUsers && takenext) {
				loopsEnum = 0;
				tmpIndex++;
		    		// Example with 60 ids: batch 1 covers ids 0 to 24, its length stopping before
		    		// the comma in front of id 25; batch 2 covers 25 to 49; batch 3 is last
		    		// because 3 times 25 is not below 60, and it runs to the end of the string.
		    		indexstart = allIds.IndexOf (andyfunc.getItem (allIds, ",", (tmpIndex - 1) * maxCalls));
				if ((tmpIndex) * maxCalls < itemsids) {
		    			lastPartid = false;
		    			idx = (tmpIndex) * maxCalls;
		    			indexfin = allIds.IndexOf (andyfunc.getItem (allIds, ",", idx));
		    			lenghtpart = indexfin - indexstart - 1;
				} else {
		    			lastPartid = true;
		    			idx = (tmpIndex) * maxCalls - 1;
		    			indexfin = allIds.IndexOf (andyfunc.getItem (allIds, ",", idx));
		    			lenghtpart = allIds.Length - indexstart;
				}
		            
                		Debug.Log("****allIDS: "+allIds);
		    		Debug.Log("***** ItemdIDS"+itemsids+" Indexstart:"+indexstart+" Indexend:"+indexfin);
				string partIds = allIds.Substring (indexstart, lenghtpart);
		    		Debug.Log("*** partIds: " + partIds);
                		actionCreate["ids"] = partIds;

			}

                resulterror = "**";
                resultCall = "**";
                FB.API(graphGetFriends, HttpMethod.GET,
	        	      delegate (IGraphResult resultfr) {
						resulterror = resultfr.Error;
						resultCall = resultfr.RawResult;
                        		Debug.Log("*** resultCall FriendsScore .AllGameUsers: "+fbset.allGameUsers+"  Result:"+resultCall);

                    		loopsEnum=loopsEnum+1;


                    		// In all-users mode every reply with entries is appended after a
                    		// comma, and takenext moves on to the next batch.
                    		if (resultCall.Contains(OGscoresName))
                    		{
					if (fbset.allGameUsers) {
						resultCall2 = resultCall2+","+resultCall;
						takenext = true;
		            			// After the last batch, the loop switches to a /me/friends read.
		            			// Once friendsloop is set, a reply with entries ends the loop,
		            			// returning every collected reply joined together.
		            			if (lastPartid) {
		                			// Ready to save and load the information
		                			if (friendsloop == true) {
		                    				resultCall = resultCall2;
		                    				loopFb = false;
                                    
                            				}
                            				takenext = false;
                            				friendsloop = true;
                            				actionCreate = new Dictionary<string, string>();
                            				graphGetFriends = "/me/friends";
                            				actionCreate["fields"] = "id,name,"+fbset.OGactionType;
                            				actionCreate["limit"] = "100";
              					}

					} else {
		            			loopFb = false;
					}
                    		}

                    		else if (resulterror != null)
                    		{
                        		// Any error ends the loop, even in the middle of the batches, and
                        		// the replies collected so far are dropped.
                        		Debug.Log("********** ERROR ON APPTOKEN, or OFF LINE******");
                        		resultCall = "error : "+resulterror;
			    			loopFb =false;
                    		}

		    		else if (loopsEnum >= 4 && !resultCall.Contains(OGscoresName) && resultCall.Contains("\"data\"")) 
		    		{
					// From the 4th attempt, a data reply without entries ends the loop with that
					// reply.
					Debug.Log("*** Not Friends found ***");
			    		loopFb =false;
		    
		    		} else if (loopsEnum >= 3 && !resultCall.Contains(OGscoresName) && fbset.allGameUsers) {
					// An all-users batch that still has no entries after 3 attempts is skipped,
					// and after the last batch the collected text is returned. Before the 3rd
					// attempt, takenext stays false and the same batch is retried.
					takenext = true;
		    			if (lastPartid) {
						resultCall = resultCall2;
						loopFb = false;
					}
		    		} else if (loopsEnum < 3 && !resultCall.Contains(OGscoresName) && fbset.allGameUsers) {
					takenext = false;
				}

					StopCoroutine(coroutine);
	        	      }, actionCreate);
    
		    	// A 15 second timeout ends the loop with error : outoftime.
		    	float waitTime = 15.0f;
		    	coroutine = TimeoutUnblock(graphGetFriends,waitTime, (myCallback) => {
				    Debug.Log("TimeoutUnlock in-COROUTINE after "+waitTime+" sec");
                		    if (myCallback == "cancel")
					{
				    	loopFb= false;
				    	resultCall="error : outoftime";
					}
			});
		    	StartCoroutine(coroutine);
				
                yield return new WaitUntil(() =>    
					resulterror != "**" 
					|| resultCall != "**");
                // Pause of 0.4 seconds between attempts and batches.
                yield return new WaitForSeconds(0.4f);    
		    Debug.Log("** LOOPS ENUM Friends"+loopsEnum+" API calls:"+tmpIndex);
           	}
        
       		yield return null;

	callback(resultCall);

        }


        /// <summary>
        /// Reads the app objects of type OGobjectIDs until one of them holds the all-users marker,
        /// and passes the raw reply to callback. It passes null instead on error, on timeout, or on
        /// a data reply without the marker from the 3rd attempt on.
        /// </summary>
        public IEnumerator getAllIds(System.Action<string> callback ) {

		bool callarrived;
		string resulterror = null;
		string resultCall = null;
		bool loopFb = true;
		string ogallusers = "\"" + fbset.OGallUsersID + ",";
		loopsEnum = 0;
        
		var actionCreate = new Dictionary<string, string>();
		string graphGetFriends=  "/app/objects/" + fbset.OGobjectIDs; 
		actionCreate[allScoresKey] = allScoresValue;
		actionCreate["fields"] =  "title,description,type";

		while (loopFb) {

		    resulterror = null;
		    resultCall = null;
		    // callarrived is set both by the reply and by the timeout, so the wait below ends in
		    // either case.
		    callarrived=false;

                FB.API(graphGetFriends, HttpMethod.GET,
			delegate (IGraphResult resultfr) {
						resulterror = resultfr.Error;
						resultCall = resultfr.RawResult;

                    		loopsEnum = loopsEnum+1;

                    		if (resultCall.Contains(ogallusers))
                    		{
                        		loopFb =false;
                    		}
                   		else if (resulterror != null)
                    		{
                        		Debug.Log("********** ERROR ON getAllIds **************");
                        		resultCall = null;
			    			loopFb =false;
                    		} else if (loopsEnum >= 3 && !resultCall.Contains(ogallusers) && resultCall.Contains("\"data\"")) 
		    		{
			    			resultCall = null;
			    			loopFb =false;
		    
		    		}
				callarrived=true;
				StopCoroutine(coroutine);
	        	  }, actionCreate);

		    	float waitTime = 10.0f;
		    	coroutine = TimeoutUnblock(graphGetFriends,waitTime, (myCallback) => {
				    Debug.Log("TimeoutUnlock in-COROUTINE after "+waitTime+" sec");
                		    if (myCallback == "cancel")
					{
				    	loopFb= false;
				    	resultCall=null;
					callarrived=true;
					}
			});
		    	StartCoroutine(coroutine);
				
                yield return new WaitUntil(() => callarrived);
                yield return new WaitForSeconds(1.0f);

		    	Debug.Log("LOOPS ENUM getAllIds"+loopsEnum);
           	}
        
       		yield return null;
		callback(resultCall);
        }

        /// <summary>
        /// Brings the all-users list in line with allGameUsers. It adds the player's score id when
        /// the id is missing and allGameUsers is on, removes it when it is present and the setting
        /// is off, and otherwise only saves the flags. With readmescores it then reads friends
        /// without waiting for the post.
        /// </summary>
        public void regUserId (bool readmescores)
        {

		fbset.comPanelOpen("Register credentials", 1);
		regUseridOnRead=false;
		string ogallusers = "\"" + fbset.OGallUsersID + ",";
                StartCoroutine(getAllIds((callBackIds) => {

                    	ogresults = callBackIds; 
				if (ogresults == null) {
						fbset.comPanelOpen("Failed to register credentials\nCheck connection", 0);
				} else {
					    	offlinegame = false;

						Debug.Log("***** regUserID executing *******");
        		            		// allscoresid is the id of the object holding the list.
        		            		// ogallusersText is the list after the marker up to the next
        		            		// quote, still ending in a comma, so appending id and comma
        		            		// keeps that form.
        		            		string allscoresid = andyfunc.jsonParseTo(ogresults, string.Empty, ogallusers, 1, string.Empty, 0, "\"id\"", 1);
        		            		string ogallusersText = andyfunc.getItem(andyfunc.getItem(ogresults, ogallusers, 1), "\"", 0);
				    		bool ogallusersTestid = ogallusersText.Contains(ogscoresId);
				    		Debug.Log("***** AllGameUsers my ID is registered: " + ogallusersTestid + " object achievement ID:" + allscoresid);
				    		// Nothing is posted unless ogscoresId has more than 6 characters.
				    		if (!ogallusersTestid && fbset.allGameUsers && ogscoresId.Length > 6) {

							// ADD THE FACEBOOK ID to the list
							string gamepoints= "900";
							string payloadOG;
		    		    			// For game.achievement objects the list is written as the
		    		    			// title, with a fixed 900 points. Other types keep a fixed
		    		    			// title and carry the list in the description.
		    		    			if (fbset.OGobjectIDs == "game.achievement") {
								string payloadOGtitle = fbset.OGallUsersID + "," + ogallusersText + ogscoresId +",";
								string payloadOGtitle2 = "Valnotix-allUsersIds";
				    		    		payloadOG = "{\"fb:app_id\":\""+ fbset.fbAppID + "\",\"og:type\":\""+fbset.OGobjectIDs+"\",\"og:title\":\""+payloadOGtitle+"\",\"game:points\":\""+gamepoints+"\"}";
		    		    			} else {
								string payloadOGtitle2 = "Valnotix-allUsersIds";
								string payloadOGdescription2 = fbset.OGallUsersID + "," + ogallusersText + ogscoresId +",";
				    		    		payloadOG = "{\"fb:app_id\":\""+ fbset.fbAppID + "\",\"og:type\":\""+fbset.OGobjectIDs+"\",\"og:title\":\""+payloadOGtitle2+"\",\"og:description\":\"" + payloadOGdescription2 + "\"}";
							}
		
                            					Dictionary<string, string> payloadOGDict = new Dictionary<string, string>();
                			    			payloadOGDict["no_feed_story"] = "true";
                        		    			payloadOGDict["object"] = payloadOG;
                        		    			payloadOGDict[allScoresKey] = allScoresValue;
                            
                            					StartCoroutine(postMyId(allscoresid, payloadOGDict, (myCallback) =>
                                				{
                                    				// The permission flags are saved only when the post
                                    				// reports success; the panel closes either way.
                                    				if (myCallback != null)
                                    				{
                                        				Debug.Log("ID was missing and updated");
									    	andyfile.SaveAllScoresBool();
									    	fbset.grantedPerm=true;
									    	andyfile.SaveGrantedPermBool();
                                    				}
                                		        fbset.comPanelClose();
						    
                            					}));

                        		} else if (ogallusersTestid && !fbset.allGameUsers && ogscoresId.Length > 6) {

							// REMOVE FACEBOOK ID FROM THE LIST
							string gamepoints= "900";
							// Example: the list 11,22,33, with id 22 becomes 11,33,.
							ogallusersText = ogallusersText.Replace(ogscoresId + ",", string.Empty);
							Debug.Log("******REPLACED STRING" + ogallusersText + " replace:," + ogscoresId);

		    		    			string payloadOG;
		    		    			if (fbset.OGobjectIDs == "game.achievement") {
								string payloadOGtitle = fbset.OGallUsersID + ","+ ogallusersText;
								string payloadOGtitle2 = "Valnotix-allUsersIds";
				    		    		payloadOG = "{\"fb:app_id\":\"" + fbset.fbAppID + "\",\"og:type\":\"" + fbset.OGobjectIDs + "\",\"og:title\":\"" + payloadOGtitle + "\",\"game:points\":\"" + gamepoints + "\"}";
							} else {
								string payloadOGtitle2 = "Valnotix-allUsersIds";
								string payloadOGdescription2 = fbset.OGallUsersID + "," + ogallusersText;
				    		    		payloadOG = "{\"fb:app_id\":\"" + fbset.fbAppID + "\",\"og:type\":\"" + fbset.OGobjectIDs + "\",\"og:title\":\"" + payloadOGtitle2 + "\",\"og:description\":\"" + payloadOGdescription2 + "\"}";
							}
                            					Dictionary<string, string> payloadOGDict = new Dictionary<string, string>();
                            					payloadOGDict["no_feed_story"] = "true";
                            					payloadOGDict["object"] = payloadOG;
                            					payloadOGDict[allScoresKey] = allScoresValue;
									    	
                            					StartCoroutine(postMyId(allscoresid, payloadOGDict, (myCallback) =>
                                				{
                                    					if (myCallback != null) 
                                    					{
                                        					Debug.Log("ID IS REMOVED FROM DATABASE");
									    		andyfile.SaveAllScoresBool();
									    		fbset.grantedPerm=true;
									    		andyfile.SaveGrantedPermBool();
                                    					}
                                		        fbset.comPanelClose();
                            					}));
						} else {
								// the id is added or already parssed 
									    	andyfile.SaveAllScoresBool();
									    	fbset.grantedPerm=true;
									    	andyfile.SaveGrantedPermBool();
										fbset.comPanelClose();
						}

						if (readmescores) {OGFriendsScore();}					   
				}
				return;
		}));
        }


        
        /// <summary>
        /// Posts dictionAction to objID in up to four attempts and passes the raw reply on success,
        /// or null on failure or timeout.
        /// </summary>
        private IEnumerator postMyId(string objID, Dictionary<string, string> dictionAction, Action<string> callback)
        {
        		
		bool callarrived;

		string resulterror = null;
		string resultCall = null;
		bool loopFb=true;
        	bool postsuccess=false;
		// This local hides the field, so posts do not change the shared attempt counter, and the
		// timeout coroutine is local as well.
		int loopsEnum = 0;
		IEnumerator coroutine = null;
        
		while (loopFb) {

             	resulterror = null;
             	resultCall = null;
		    callarrived=false;

                FB.API(objID, HttpMethod.POST,
                		delegate (IGraphResult result) {
						resulterror = result.Error;
						resultCall = result.RawResult;

                    		loopsEnum = loopsEnum+1;

                    		// Success needs an "id" or "success":true in the reply and no error. Other
                    		// replies are retried until the 4th attempt, which gives null.
                    		if ((resultCall.Contains("\"id\"") || resultCall.Contains("\"success\":true")) && resulterror == null)
                    		{
                        		postsuccess=true;
                        		loopFb =false;
                    		}
                   		else if (loopsEnum >= 4)
                    		{
                        		postsuccess=false;
                        		resultCall = null;
			    			loopFb =false;
                    		}
				callarrived=true;
				StopCoroutine(coroutine);
                
				}, dictionAction);
		    	// After 10 seconds without a reply, the timeout ends the loop and passes null.
		    	float waitTime = 10.0f;
		    	coroutine = TimeoutUnblock(objID,waitTime, (myCallback) => {
				    Debug.Log("TimeoutUnlock in-COROUTINE after "+waitTime+" sec");
                		    if (myCallback == "cancel")
					{
				    	loopFb= false;
				    	resultCall=null;
						callarrived=true;
					}
			});
		    	StartCoroutine(coroutine);
				
                yield return new WaitUntil(() => callarrived);
                yield return new WaitForSeconds(1.0f);
		    	Debug.Log("LOOPS ENUM postMyID "+loopsEnum+" resultok:"+resultCall+ " errorresult: "+resulterror);
           	}
        
       		yield return null;
		callback(resultCall);
        }

        /// <summary>
        /// Creates a new app object of the given type with an initial payload, and shows its id in
        /// the panel. gamepoints defaults to 900 and is used only for game.achievement.
        /// </summary>
        public void createDataIds (string valnotixTypeObject, string gamepoints = "") {
        	string graphOG = "/app/objects/" + valnotixTypeObject;
        	if (gamepoints == string.Empty) {gamepoints = "900";}

        	string  payloadOG;
        	// game.achievement starts the id list in its title, object starts it in its
        	// description, and any other type gets a fixed title and description.
        	if (valnotixTypeObject == "game.achievement") {
			string payloadOGtitle =fbset.OGallUsersID +",";
			string payloadOGtitle2 = "Valnotix-allUsersIds";
			var dictionOG = new Dictionary<string, string>() 
                		{
                    		{"fb:app_id", fbset.fbAppID},
				{"og:type", valnotixTypeObject},
                    		{"og:title", payloadOGtitle},
                    		{"game:points", gamepoints}
                		};
        	    	payloadOG=andyfunc.dictToOGobj(dictionOG);
		} else if (valnotixTypeObject == "object") {
			string payloadOGtitle2 = "Valnotix-allUsersIds";
			string payloadOGdescription2 = fbset.OGallUsersID +",";
			var dictionOG = new Dictionary<string, string>() 
                		{
                    		{"fb:app_id", fbset.fbAppID},
				{"og:type", valnotixTypeObject},
                    		{"og:title", payloadOGtitle2},
                    		{"og:description", payloadOGdescription2}
                		};
        	    	payloadOG=andyfunc.dictToOGobj(dictionOG);
		} else {
			var dictionOG = new Dictionary<string, string>() 
                		{
                    		{"fb:app_id", fbset.fbAppID},
				{"og:type", valnotixTypeObject},
                    		{"og:title", "ValnotixLifes"},
                    		{"og:description", "ShareLifes"}
                		};
			payloadOG=andyfunc.dictToOGobj(dictionOG);
		}

        	Dictionary<string, string> payloadOGDict = new Dictionary<string, string>();
                
        	payloadOGDict["no_feed_story"] = "true";
        	payloadOGDict["object"] = payloadOG;// external object graph
        	payloadOGDict[allScoresKey] = allScoresValue;
                

        	StartCoroutine(postMyId(graphOG, payloadOGDict, (myCallback) => {
			Debug.Log("*** OBJECT CREATED FOR FIRST TIME - BY DEVELOPER: " +myCallback);
			// The id shown is parsed from the reply that postMyId passes back.
			fbset.comPanelOpen("Created app Object with ID: " + andyfunc.jsonParseTo(myCallback, string.Empty, string.Empty, 1, string.Empty, 0, "\"id\"", 1) + "\nNow stop the game\nand deactivate the method", 1 );

		}));
        }


	/// <summary>
	/// Runs a generic Graph request until the reply contains condition without an error, then
	/// passes the raw reply to callback. Otherwise it passes error : plus the error from the 2nd
	/// failing attempt on, error : notfoundcond after 4 attempts without condition, or error :
	/// outoftime on timeout. When graphPath is bypass, it sends no request and passes bypass.
	/// </summary>
	public IEnumerator genGraphValnotix (string graphPath, Dictionary<string, string> dictionAction, HttpMethod httpmethod, string condition, Action<string> callback)
        {
        		
		var callarrived =false;
		string resulterror = null;
		string resultCall = null;
		bool loopFb = true;

		// Resets the shared counter, which later request loops in the same chain can keep counting
		// from.
		loopsEnum = 0;
        
		if (graphPath != "bypass") {
				
			while (loopFb) {

             			resulterror = null;
             			resultCall = null;

					callarrived=false;

                		FB.API(graphPath, httpmethod, 
                		     delegate (IGraphResult result) {
						resulterror = result.Error;
						resultCall = result.RawResult;


					loopsEnum=loopsEnum +1;

                   			if (resultCall.Contains(condition) && resulterror == null)
                    			{
						loopFb=false;
                    			} else if (loopsEnum >= 2 && resulterror != null) {

		            			resultCall = "error : "+resulterror;
						loopFb = false;

		    			} else if (loopsEnum >= 4 && !resultCall.Contains(condition)  && resultCall != null) {
						resultCall = "error : notfoundcond";
                        		    			loopFb = false;	
			    			
                        		} 
						callarrived=true;
				  		StopCoroutine(coroutine);
                                    
					    }, dictionAction);
		    		float waitTime = 10.0f;
		    		coroutine = TimeoutUnblock(graphPath,waitTime, (myCallback) => {
				    	Debug.Log("TimeoutUnlock in-COROUTINE after "+waitTime+" sec");
                		    	if (myCallback == "cancel")
					{
				    		loopFb= false;
				    		resultCall="error : outoftime";
						callarrived=true;
					}
			});	
		    		StartCoroutine(coroutine);
				
                	// Waits for a reply or the timeout, then one second before the next attempt.
                	yield return new WaitUntil(()=>callarrived); 
                	yield return new WaitForSeconds(1.0f);    

                    	Debug.Log("*** Attempts ***");
				
           		}
        } else {resultCall = "bypass";}

        yield return null;
        callback(resultCall);
        Debug.Log("LOOPS ENUM genGraphValnotix "+loopsEnum+" resultok:"+resultCall+ " errorresult: "+resulterror);
	}

        /// <summary>
        /// Waits waitTime seconds and then reports cancel; the request callbacks stop it first when
        /// a reply comes in. graphPath is passed in but not used.
        /// </summary>
        private IEnumerator TimeoutUnblock(string graphPath, float waitTime, System.Action<string> callback) {
        
            yield return new WaitForSeconds(waitTime);

            Debug.Log("TimeoutUnlock yield "+waitTime+" sec");

            callback("cancel");
      
	}

}
