/*
 * Keeps the player's own scores per level in localScoresList, merges new results into it, saves it
 * through andyfile and then asks ogscores to read scores. Each public entry point first requires
 * an fbuserid longer than 6 characters; otherwise it shows a login message, except PostMyScores,
 * which does nothing. The entry points set fbset's design range and leaderbAction, and the post
 * paths also set and save ogscores.scoresToPost. playscore, playlevel and playbonus are static,
 * shared by every instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalScores : MonoBehaviour {

    public VelnefenFunc andyfunc;
    public OGScores ogscores;
    public OGScoresPost ogscorespost;
    public FacebookSettingsEditor fbset;
    
    public bool keephighest;
    public bool timestamp;    

    /// <summary>
    /// Rows of 4 as the save methods write them: level name, score, bonus, DateTime ticks.
    /// </summary>
    public List<object> localScoresList; // name1,score1,ts1   name2,score2,ts2

    // normal
    public string leaderbAction;    
    public startgamesc startgam;

    public VelnefenFile andyfile;
    public buttonactive buttonactive;
    public DesignScores designscores;

    public static int playscore;
    public static int playlevel;
    public static int playbonus;

    //variables
    bool developerRandomScores = false;
    

    //------------------------------
    void Start () {

        localScoresList = new List<object>();

        // timestamp is set true here and is not changed anywhere in this class.
        keephighest = fbset.keepTheHighestScore;
        timestamp = true;
    }

    //----normal
    public void localScoresbutton()
    {
        if (ogscores.fbuserid.Length > 6)
        {

            // The design range covers every level, starting from level 1.
            fbset.designNoLevels = fbset.totalNoLevels;
            fbset.designFromLevel = 1;
            fbset.lbRowfbusers = 4;
            designscores.singlelevel = true;

            startgam.openpanel = true;
            buttonactive.clickon();
            // Saved scores are loaded before the merge, and scoresToPost is saved as true, so a
            // later get call still takes the post path.
            andyfile.LoadLocalMeScores();
            leaderbAction = "post";

            ogscores.scoresToPost = true;
            andyfile.SavePostBool();

            localScPost("level" + playlevel , playscore, playbonus);

            print("Posting to level: " + playlevel + " Score: " + playscore + " Bonus: " + playbonus);            

            startgam.enemynavmesh = false;
        }
        else
        {
            fbset.comPanelOpen("Unknown User \nLogin to Facebook");            
        }
    }

    public void localScoresbuttonGet()
    {
        if (ogscores.fbuserid.Length > 6)
        {
            fbset.designNoLevels = fbset.totalNoLevels;
            fbset.designFromLevel = 1;
            fbset.lbRowfbusers = 4;
            designscores.singlelevel = false;

            startgam.openpanel = true;
            buttonactive.clickon();

            leaderbAction = "get";
            // When a saved post flag is pending, local scores are loaded and the action becomes
            // post instead of get.
            andyfile.LoadPostBool();
            if (ogscores.scoresToPost)
            {
                andyfile.LoadLocalMeScores();
            leaderbAction = "post";
            }
            startgam.enemynavmesh = false;
            ogscores.OGScoresRead();
        }
        else
        {
            fbset.comPanelOpen("Unknown User \nLogin to Facebook");            
        }
    }
    //-----

    public void AskToLoadData()
    {
        
        if (ogscores.fbuserid.Length > 6)
        {            
            // Same as localScoresbuttonGet but with 40 rows per user list and playlevel reset to
            // 1, and without opening the panel or touching enemynavmesh.
            fbset.designNoLevels = fbset.totalNoLevels;
            fbset.designFromLevel = 1;
            playlevel = 1;
            fbset.lbRowfbusers = 40;
            designscores.singlelevel = false;

            
            buttonactive.clickon();

            leaderbAction = "get";
            andyfile.LoadPostBool();
            if (ogscores.scoresToPost)
            {
                andyfile.LoadLocalMeScores();
                leaderbAction = "post";
            }            
            ogscores.OGScoresRead();
        }
        else
        {
            fbset.comPanelOpen("Unknown User \nLogin to Facebook");
            
        }
    }

    //-----

    public void PostMyScores()
    {
        if (ogscores.fbuserid.Length > 6)
        {
            fbset.designNoLevels = fbset.totalNoLevels;
            fbset.designFromLevel = 1;
            fbset.lbRowfbusers = 4;
            designscores.singlelevel = true;

            startgam.openpanel = true;

            andyfile.LoadLocalMeScores();
            leaderbAction = "post";
            ogscores.scoresToPost = true;
            andyfile.SavePostBool();

            // The score goes under two level names, the played level and one computed from the
            // current date and time; both rows get bonus 0.
            PostScoresToLocalAndFb("level" + playlevel, "level" + fbset.GetLevelIndexFromDateTimeNow(), playscore);

            print("Posting to level: " + playlevel + " Score: " + playscore + " Bonus: " + playbonus);            
        }
        else
        {
            //------------
        }
    }

    public void PostScoresToLocalAndFb(string level1, string level2, int localscore)
    {                
        SaveScoreToFile(level1, localscore);
        SaveScoreToFile(level2, localscore);

        ogscores.OGScoresRead(); 
    }

    //-----
    private void SaveScoreToFile(string levelName, int localscore)
    {
        
        var levelExist = false;
        var timestampticksnow = System.DateTime.Now.Ticks;

        // Every row whose column 1 equals levelName is updated in place, so duplicate names are
        // all changed. With keephighest, stored 500 and new 400 keeps 500; new 500 replaces it and
        // refreshes the ticks.
        for (int i = 0; i < andyfunc.noItemsTable(localScoresList, 4); i++)
        {

            // Column 4 is converted for every row before the name check, so a non-numeric column 4
            // throws even in a row for another level.
            long timestampInList = System.Convert.ToInt64(andyfunc.getTable(localScoresList, 4, i, 4));

            if (levelName == andyfunc.getTable(localScoresList, 4, i, 1) as string)
            {                
                levelExist = true;

                // && binds tighter than ||, so this reads (timestamp and now >= stored) or not
                // timestamp.
                if (timestamp && timestampticksnow >= timestampInList || !timestamp)
                {
                    int scoreInList = System.Convert.ToInt32(andyfunc.getTable(localScoresList, 4, i, 2));

                    if (keephighest && localscore >= scoreInList || !keephighest)
                    {
                        andyfunc.replaceTable(localScoresList, 4, i, 2, localscore);
                        // This path always writes bonus 0.
                        andyfunc.replaceTable(localScoresList, 4, i, 3, 0);
                        andyfunc.replaceTable(localScoresList, 4, i, 4, timestampticksnow);
                    }
                }

            }
        }
        // With no matching row, a new row of 4 is appended.
        if (!levelExist)
        {
            localScoresList.Add(levelName);
            localScoresList.Add(localscore);
            localScoresList.Add(0);
            localScoresList.Add(timestampticksnow);
        }
        
        // The file is written on each call, so PostScoresToLocalAndFb writes it twice.
        andyfile.SaveLocalMeScores();

        
    }

    //-----
    public void localScPost(string locallevel, int localscore, int localbonus)
    {        
        var levelExist = false;

        var timestampticks = System.DateTime.Now.Ticks.ToString();

        Debug.Log("timestamp score:  " + timestampticks);

        var timestampticksnow = System.DateTime.Now.Ticks;

        // developerRandomScores is false here; when on, it appends 59 rows, level1 to level59,
        // with random scores and bonuses before the merge.
        if (developerRandomScores)
        {
            for (int i = 1; i < 60; i++)
            {
                localScoresList.Add("level" + i);
                localScoresList.Add(UnityEngine.Random.Range(70, 1200));
                localScoresList.Add(UnityEngine.Random.Range(10, 120));
                localScoresList.Add(timestampticksnow + i);
            }
        }        

        for (int i = 0; i < andyfunc.noItemsTable(localScoresList, 4); i++)
        {
            long timestampInList = System.Convert.ToInt64(andyfunc.getTable(localScoresList, 4, i, 4));

            if (locallevel == andyfunc.getTable(localScoresList, 4, i, 1) as string)
            {
                levelExist = true;                

                if (timestamp && timestampticksnow >= timestampInList || !timestamp)
                {
                    int scoreInList = System.Convert.ToInt32(andyfunc.getTable(localScoresList, 4, i, 2));

                    if (keephighest && localscore >= scoreInList || !keephighest)
                    {
                        andyfunc.replaceTable(localScoresList, 4, i, 2, localscore);
                        andyfunc.replaceTable(localScoresList, 4, i, 3, localbonus);
                        andyfunc.replaceTable(localScoresList, 4, i, 4, timestampticksnow);
                    }
                }
            }
        }

        if (!levelExist)
        {
            localScoresList.Add(locallevel);
            localScoresList.Add(localscore);
            localScoresList.Add(localbonus);
            localScoresList.Add(timestampticksnow);
            
        }
        andyfile.SaveLocalMeScores();

        // Unlike SaveScoreToFile, this triggers ogscores.OGScoresRead itself after saving.
        ogscores.OGScoresRead();
        
    }
    //-----

    //-----
    

}
