/*
 * Merges the player's locally held score rows into the remote score list and posts them, or
 * creates the remote scores record when none exists. postScores matches localsScpt.localScoresList
 * against ogscores.OGlistMeScores row by row and flattens the merged list with listToString. It
 * then saves the result and builds a request for one of three back ends: Open Graph below API 3.0,
 * Open Graph objects from 3.0, or an SQL web script. Each completion callback sets failedToPost,
 * updates the status panel and ends by calling ogscores.OGScoresRead. Start must run first,
 * because it adds the valnotixDllScores component that customloopEnum and the sender choice rely
 * on.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using GaldeNia;


public class OGScoresPost : MonoBehaviour
{
	#region Public Variables
	public VelnefenFunc andyfunc;
	public FacebookSettingsEditor fbset;
	
	public OGScores ogscores;
	
	public LocalScores localsScpt;								// script contianer
	
	public DesignScores designscores;							// Script Container
	
	public GameObject primecontainer;                   // Prime object
	public VelnefenFile andyfile;
	#endregion
	
	#region Private Variables
	
	/// <summary>
	/// Local variabes
	/// </summary>
	private string ogresults;
	private string gamelocal_scores;
	
	private int loopsEnum;
	public bool failedToPost = false;
	
	public GameObject panelButtons;
	public buttonactive buttonactive;
	private List<object> listcreate;

	public startgamesc startgam;
	private bool simultupdatescores;
	private IEnumerator coroutine;

	private GaldeNia.valnotixDllScores ojyadllscores;
	private bool useDllScript;
	private scoreFBupdateDel myscoreFBupdate;
	
	private string allScoresKey;

	#endregion
	
	#region Functions

		/// <summary>
		/// Routes the attempt counter to the added valnotixDllScores component while useDllScript
		/// is true, which Start always sets, so the local loopsEnum is used only if that flag is
		/// cleared.
		/// </summary>
		private int customloopEnum 
	{
		get
		{
			if (!useDllScript)	
			{
				return loopsEnum;	
			}
			else
			{
				return ojyadllscores.loopsEnum;		
			}			
		}
		set
		{
			if (!useDllScript)	
			{
				loopsEnum = value;
			}
			else
			{
				ojyadllscores.loopsEnum = value;		
			}						
		}
	}

	/// <summary>
	/// Shared signature of the three possible senders: the target (a graph id, path or script URL),
	/// the request fields, and a callback that receives the response text or null.
	/// </summary>
	private delegate IEnumerator scoreFBupdateDel(string updateScoresFb, Dictionary<string,string> dictionAction, Action<string> callback );	
		
	private	void Start()
	{
		// add valnotix code
		ojyadllscores = this.gameObject.AddComponent<valnotixDllScores>();
		// From here on, both customloopEnum and the sender choice in postScores and createScores
		// use the component added on the line above.
		useDllScript = true;

		// Field name added to the API 3.0+ requests, paired with ogscores.allScoresValue.
		allScoresKey = valbeDex.ojyafunc.keyValnotix();
	}

	
	/// <summary>
	/// Post scores. This will override any scores on graph of same name.
	/// </summary>
	public void postScores ()
	{
		var actionCreate = new Dictionary<string,string>();
		var objDefine = string.Empty;
		string updateScoresFb;

		// When set, a successful first post is followed by a second post to
		// ogscores.ogscoresIdSecondary.
		if (fbset.panelPermAllGameUsers) 
		{
			simultupdatescores = true;		
		}
		else
		{
			simultupdatescores = false;		
		}

		bool exitfor2loop =false;
		// Both lists are flat: every four consecutive entries form one row, read through columns 1
		// to 4 (level key, score, bonus, timestamp). Each local row is matched against the remote
		// rows by column 1.
		for(int i1 = 0, localCount = andyfunc.noItemsTable(localsScpt.localScoresList,4); i1 < localCount; i1++)
		{
			for(int i2 = 0, ogCount = andyfunc.noItemsTable(ogscores.OGlistMeScores,4); i2 < ogCount;i2++)
			{
				// Reset for each remote row, so after the inner loop the flag is true only if the
				// loop ended on a match, which the break ensures.
				exitfor2loop = false;
				if(andyfunc.getTable(localsScpt.localScoresList,4,i1,1) as string == andyfunc.getTable(ogscores.OGlistMeScores,4,i2,1) as string)
				{

						exitfor2loop = true;
						Debug.Log("Found level"+andyfunc.getTable(localsScpt.localScoresList,4,i1,1)+"  and  "+andyfunc.getTable(ogscores.OGlistMeScores,4,i2,1));
	
						// Two checks.  
						// 1. If timestamp is set, the new timestamp must be later than the current one.
						// 2. If keephighest is set, the new score must be at least the current one.
						
						var new_time = System.Convert.ToInt64(andyfunc.getTable(localsScpt.localScoresList,4,i1,4));
						var OGtime = System.Convert.ToInt64(andyfunc.getTable(ogscores.OGlistMeScores,4,i2,4));
						var new_score = System.Convert.ToInt64(andyfunc.getTable(localsScpt.localScoresList,4,i1,2));
						var OGscore = System.Convert.ToInt64(andyfunc.getTable(ogscores.OGlistMeScores,4,i2,2));

						// Example: with timestamp and keephighest both set, local time 200 against
						// remote 150 passes the time check, but local score 900 against remote
						// 1000 fails the score check, so the remote row stays unchanged. With both
						// flags off, the local row always overwrites.
						if( (new_time > OGtime && localsScpt.timestamp) || (!localsScpt.timestamp) )
						{
							Debug.Log("YEs is greater ****"+new_time+"  and  "+OGtime);
							if( (new_score >= OGscore && localsScpt.keephighest ) || (!localsScpt.keephighest) )
							{
								andyfunc.replaceTable(ogscores.OGlistMeScores,4,i2,2,andyfunc.getTable(localsScpt.localScoresList,4,i1,2)); // Score		
								andyfunc.replaceTable(ogscores.OGlistMeScores,4,i2,3,andyfunc.getTable(localsScpt.localScoresList,4,i1,3)); // bonus								
								andyfunc.replaceTable(ogscores.OGlistMeScores,4,i2,4,andyfunc.getTable(localsScpt.localScoresList,4,i1,4)); // timestamp 
							}
						}
						// Stops at the first matching level, so the flag stays true and later
						// remote rows with the same level are not touched.
						break;
					
				}
			}	

			// No remote row shares this level, so the local row is appended as four flat entries
			// at the end of the remote list.
			if(!exitfor2loop)
			{	// else add localScoresList to OGlistMeScores
				ogscores.OGlistMeScores.Add(andyfunc.getTable(localsScpt.localScoresList,4,i1,1));
				ogscores.OGlistMeScores.Add(andyfunc.getTable(localsScpt.localScoresList,4,i1,2));
				ogscores.OGlistMeScores.Add(andyfunc.getTable(localsScpt.localScoresList,4,i1,3));
				ogscores.OGlistMeScores.Add(andyfunc.getTable(localsScpt.localScoresList,4,i1,4));
			}
		}		
			
		// Built from the merged remote list, so the string carries both the updated rows and the
		// newly appended ones.
		gamelocal_scores = listToString(ogscores.OGlistMeScores,4);	// Changing localScoresList
		// After this assignment both fields refer to the same list object, so later edits through
		// either field are seen by the other.
		localsScpt.localScoresList = ogscores.OGlistMeScores;		// Newly sorted localScoresList

		andyfile.SaveLocalMeScores ();

		Dictionary<string,string> objDefineAction = new Dictionary<string,string>();
		// If using facebook Open Graph then post
		if(fbset.fbApiVersion < 3.0f)
		{
			// Below API 3.0 the flattened scores travel as the object title, and the update
			// targets the existing ogscores.ogscoresId.
			objDefineAction = new Dictionary<string,string>{
				{"fb:app_id",fbset.fbAppID},
				{"og:type",fbset.OGobjectType},
				{"og:title",gamelocal_scores}
			};			
			objDefine = andyfunc.dictToOGobj(objDefineAction);		// Instituted OGbj defiition
			
			actionCreate["no_feed_story"] = "true";	// SET to true, because we don't want a new stroy generated for the update, or it says it updated score for whole time!!!
			
			// With allGameUsers the full object definition is sent; otherwise only the score
			// string is sent, as source_token.
			if(fbset.allGameUsers)
			{				
				actionCreate["object"] = objDefine;	// ALWAYS Overwrites the object regardless PER user score.
			}
			else
			{
				actionCreate["source_token"] 	= gamelocal_scores;
			}			
			
			updateScoresFb = ogscores.ogscoresId;
		}
		else if(fbset.useSQL == false)
		{	
			// From API 3.0 the scores move into og:description with a fixed title, and the object
			// is always sent, together with the allScoresKey field.
			objDefineAction = new Dictionary<string,string>{
				{"fb:app_id",fbset.fbAppID},
				{"og:type",fbset.OGobjectType},
				{"og:description",gamelocal_scores},
				{"og:title","userscores"},
			};			
			
			// Instituted OGbj defiition
			objDefine = andyfunc.dictToOGobj(objDefineAction);
			
			actionCreate["no_feed_story"] = "true";	// SET to true, because we don't want a new stroy generated for the update, or it says it updated score for whole time!!!
			actionCreate["object"] = objDefine;
			
			updateScoresFb = ogscores.ogscoresId;

			actionCreate[this.allScoresKey] = ogscores.allScoresValue;
			Debug.Log("***** ogscoresId: "+updateScoresFb);
		}
		else //  if(fbset.useSQL == true)	
		{ 
			// The SQL path replaces the dictionary with form fields for the web script, with
			// action set to update, and targets the script address instead of a graph id.
			actionCreate = new Dictionary<string,string>{
				{"userid",fbset.phpUsersId},
				{"pass",fbset.phpPass},
				{"servername",fbset.sqlServername},
				{"action","update"},
				{"fbuserid",ogscores.fbuserid},
				{"dbname",fbset.sqlDatabaseName},
				{"tablename",fbset.sqlTableName},
				{"scores",gamelocal_scores}
			};
			updateScoresFb = fbset.webAddress+"/scoresojya.php?";
		}

		// Reset before sending, so the attempt count shown in the success message counts from zero
		// for this post.
		customloopEnum = 0;
		
		// Picks the sender. Without the component it uses the local stub, which returns null and
		// so always takes the failure branch. Otherwise it uses the component's sender for the
		// graph, or fbset.webCallGen for SQL.
		if(!useDllScript)
		{
			myscoreFBupdate = scoreFBupdate;			
		}
		else if (!fbset.useSQL) 
		{
			myscoreFBupdate = ojyadllscores.scoreFBupdate;
		}
		else 
		{
			myscoreFBupdate = fbset.webCallGen;	
		}		

		StartCoroutine(myscoreFBupdate(updateScoresFb, actionCreate, 
			myReturnValue =>{		
			ogresults = myReturnValue;
				// A null response, or any text containing "error", counts as failure. The
				// leaderboard is then reread without clearing scoresToPost, so the scores stay
				// marked as pending.
				if(ogresults == null || ogresults.Contains("error"))
				{
					Debug.Log("Failed Update OGScores: "+ ogresults);
					failedToPost = true;

					fbset.comPanelOpen("Failed to Post Scores",0);
					
					localsScpt.leaderbAction = "get";
					ogscores.OGScoresRead();	// Get data from Facebook first, so that it will have loadermessage ready
						// after reading ogresults will close loader
				}
				else if(simultupdatescores)
				{									
					// Reassigns the captured local, so the second request goes to the secondary
					// id. The same dictionary is reused: in the pre-3.0 case it gains whichever of
					// object or source_token the first post left out, and keeps the entries from
					// the first post.
					updateScoresFb = ogscores.ogscoresIdSecondary;
					if(!fbset.allGameUsers)
					{
						actionCreate["object"] = objDefine;	// ALWAYS Overwrites the object regardless PER user score.
					}
					else
					{
						actionCreate["source_token"] = gamelocal_scores;
					}

					StartCoroutine(myscoreFBupdate(updateScoresFb, actionCreate,
						myReturnValue2 =>{
							ogresults = myReturnValue2;
							if(ogresults == null || ogresults.Contains("error"))
							{
								Debug.Log("Failed Update OGScores: "+ ogresults);
								failedToPost = true;

								fbset.comPanelOpen("Failed to Post Scores",0);

								localsScpt.leaderbAction = "get";
								ogscores.OGScoresRead();
							}
							else
							{
								Debug.Log("Update OGScores: "+ ogresults);
								failedToPost = false;
								fbset.comPanelOpen("Processing ...\nAttempts Post:"+customloopEnum,2);

								localsScpt.leaderbAction = "get";
								ogscores.scoresToPost = false;

								andyfile.SavePostBool();
								ogscores.OGScoresRead();
							}
						}
					));
				}
				else 
				{							
					Debug.Log("Update OGScores: "+ ogresults);
					failedToPost = false;
					fbset.comPanelOpen("Processing ...\nAttempts Post:"+customloopEnum,2);

					localsScpt.leaderbAction = "get";
					// Only a success clears scoresToPost, and SavePostBool persists that flag
					// before the reread.
					ogscores.scoresToPost = false;
								
					andyfile.SavePostBool();
					ogscores.OGScoresRead();
				}
			}
		));
	}


	// Default update: reports back without a result.
	private IEnumerator scoreFBupdate(string updateScoresFb, Dictionary<string,string> dictionAction,Action<string> callback )
	{
				// The yield makes the method an iterator that StartCoroutine can run; the callback
				// then fires one frame later with null.
				yield return null;	// Sets Method to coroutine
		callback(null);		

	}
	
	/// <summary>
	/// Creates the scores record for the player.
	/// </summary>
	public void createScores ()
	{
		string OGscoresName;

		// Search prefix for finding this player's record in the creation response. It matches the
		// title or source_token field, which begins with the leaderboard id and a colon, the same
		// start that listToString gives the score string.
		if(fbset.allGameUsers)
		{
		
			OGscoresName = "\"title\":\""+fbset.OGscoresID+":";
		}
		else
		{
			
			OGscoresName = "\"source_token\":\""+fbset.OGscoresID+":";
		}
		
		// listcreate must already be set by openPanel or CreateScores, and it is read as
		// four-column rows like the lists in postScores.
		gamelocal_scores = listToString(listcreate, 4);
		
		string objDefine; 
		string updateScoresFb;
		var actionCreate = new Dictionary<string,string>();
		Dictionary<string,string> objDefineAction = new Dictionary<string,string>();
		
		if(fbset.fbApiVersion < 3.0f)
		{
			objDefineAction = new Dictionary<string,string>
			{
				{"fb:app_id",fbset.fbAppID},
				{"og:type",fbset.OGobjectType},
				{"og:title",gamelocal_scores}
			};						
			objDefine = andyfunc.dictToOGobj(objDefineAction);
			actionCreate["no_feed_story"] = "true";
			// Below API 3.0, creation posts an action under /me/, with the object keyed by the
			// object type itself.
			actionCreate[fbset.OGobjectType] = objDefine;
			actionCreate["source_token"] = gamelocal_scores;
			
			updateScoresFb = "/me/"+fbset.OGactionType;
		}
		else if(fbset.useSQL == false)
		{		 		objDefineAction = new Dictionary<string,string>{
				{"fb:app_id",fbset.fbAppID},
				{"og:type",fbset.OGobjectType},
				{"og:description",gamelocal_scores},
				{"og:title","userscores"}
			};			
			
			// Instituted OGbj defiition
			objDefine = andyfunc.dictToOGobj(objDefineAction);		
			actionCreate["no_feed_story"] = "true";
			actionCreate["object"] = objDefine;
			
			// From API 3.0, creation makes a new app-owned object of the configured type.
			updateScoresFb = "/app/objects/"+fbset.OGobjectType;

			actionCreate[allScoresKey] = ogscores.allScoresValue;
			Debug.Log("******** create scores:  key and token set");
		}
		else //	if(fbset.useSQL == true)	
		{	
			// The SQL insert also sends the player's name and mail, and lastname is always empty.
			actionCreate = new Dictionary<string,string>{
				{"userid",fbset.phpUsersId},
				{"pass",fbset.phpPass},
				{"servername",fbset.sqlServername},
				{"action","insert"},
				{"fbuserid",ogscores.fbuserid},
				{"firstname",ogscores.fbusername},
				{"lastname",string.Empty},
				{"email",ogscores.fbusermail},
				{"dbname",fbset.sqlDatabaseName},
				{"tablename",fbset.sqlTableName},
				{"scores",gamelocal_scores}
			};
			updateScoresFb = fbset.webAddress+"/scoresojya.php?";			
		}
	
		customloopEnum = 0;

		if(!useDllScript)
		{
			myscoreFBupdate = scoreFBupdate;			
		}
		else if (!fbset.useSQL) 
		{
			myscoreFBupdate = ojyadllscores.scoreFBupdate;
		}
		else 
		{
			myscoreFBupdate = fbset.webCallGen;	
		}	
		StartCoroutine(myscoreFBupdate(updateScoresFb, actionCreate,
			myReturnValue => {					
					ogresults = myReturnValue;
					if(ogresults == null || ogresults.Contains("error"))
					{
						Debug.Log("Failed Update OGScores: "+ogresults);
						failedToPost = true;

						fbset.comPanelOpen("Failed to Post Scores",0);
						
						localsScpt.leaderbAction = "get";
					ogscores.OGScoresRead();	// Get data from Facebook first, so that it will have loadermessage ready from
						// after reading ogresults will close loader
					}
					else
					{

						Debug.Log("Update OGScores: "+ogresults);
						failedToPost = false;
						localsScpt.leaderbAction = "get";
						ogscores.scoresToPost = false;
						andyfile.SavePostBool();
						
						// Ogscores link, different link for true and false.
						if(fbset.allGameUsers)
						{
							// The id found in the response becomes ogscores.ogscoresId, the target
							// of later postScores calls; "backfind" is passed only when
							// allGameUsers is set.
							ogscores.ogscoresId = andyfunc.jsonParseTo(ogresults, "backfind",OGscoresName,1,string.Empty,0,"\"id\"",1);
						}
						else
						{
							ogscores.ogscoresId = andyfunc.jsonParseTo(ogresults , string.Empty ,OGscoresName,1,string.Empty,0,"\"id\"",1);
						}
						
						if(fbset.allGameUsers)
						{
							// Set before the reread only in the allGameUsers case, for
							// OGScoresRead to act on.
							ogscores.regUseridOnRead = true;
							ogscores.OGScoresRead();
						}
						else
						{
							ogscores.OGScoresRead();
						}
					}
			}
		));
	}

	public string listToString(List<object> listConv, int noCols)
	{
		// The output is colon-separated: leaderboard id, mail, user id and name, then four fields
		// per row, each followed by a colon. Example: id "lb", mail "m", user "7", name "n" and
		// one row 1, 50, 5, 100 give "lb:m:7:n:1:50:5:100:".
		string myReturnString = fbset.OGscoresID+":"+ogscores.fbusermail+":"+ogscores.fbuserid+":"+ogscores.fbusername+":";		
		

		for(int i1 = 0; i1 < (andyfunc.noItemsTable(listConv,noCols)); i1++)
		{
			var _gameLevel = andyfunc.getTable(listConv,noCols,i1,1).ToString();
			Debug.Log("gamelevel:"+_gameLevel);
			var _gameScore = andyfunc.getTable(listConv,noCols,i1,2).ToString();
			Debug.Log("gamescore:"+_gameScore);
			var _gameBonus = andyfunc.getTable(listConv,noCols,i1,3).ToString();
			Debug.Log("gamebonus:"+_gameBonus);
			var _gameTime = andyfunc.getTable(listConv,noCols,i1,4).ToString();

			Debug.Log("gametimestamp:"+_gameTime);

			myReturnString = myReturnString+_gameLevel+":"+_gameScore+":"+_gameBonus+":"+_gameTime+":";
		}
		
		return myReturnString;

	}
	
	/// <summary>
	/// Shows the confirm panel when no scores record exists, and stores the rows so that acceptButt
	/// can create the record later.
	/// </summary>
	public void openPanel(List<object> listcreate2)
	{
		fbset.ShowHideLoadingScreen(true);
		panelButtons.GetComponentInChildren<Text>().text = "Data scores not exists\nfor leaderboard "+fbset.OGscoresID+"\ncreate scores";
		panelButtons.SetActive(true);
		startgam.openpanel = true;
		this.buttonactive.clickon ();
		listcreate = listcreate2;
	}

	public void acceptButt()
	{
		// Hides the panel and creates the record from the rows stored by openPanel.
		fbset.ShowHideLoadingScreen(false);		
		panelButtons.SetActive(false);
		createScores();
	}

	public void cancelButt()
	{
		fbset.ShowHideLoadingScreen(false);		
		panelButtons.SetActive(false);
		Debug.Log("Cancel Creating OGScores");
		// Cancelling clears failedToPost and only rereads the leaderboard; no record is created.
		failedToPost = false;
		// Get data from Facebook first, so that it will have loadermessage ready from
		localsScpt.leaderbAction = "get";
		ogscores.OGScoresRead();
	}
	
	/// <summary>
	/// Creates the record directly from the given rows, without showing the confirm panel.
	/// </summary>
	public void CreateScores(List<object> listcreate2)
	{
		listcreate = listcreate2;
		createScores();
	}

	#endregion
}
