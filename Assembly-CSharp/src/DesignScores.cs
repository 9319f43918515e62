/*
 * Draws the Facebook leaderboard as a scrolling grid of instantiated avatar, score and name
 * objects, with one row per level. It reports the users of level 1 and of the current level
 * through UsersListIsBuilt. designscorespan walks ogscores.listOrderLevel, a flat table with 8
 * columns per row, using one cursor shared across all level rows, so the rows must come in level
 * order. In single-level mode the panel becomes one wide horizontal row that also shows each
 * user's bonus. backButton restores the multi-level settings remembered by the last multi-level
 * draw.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DesignScores : MonoBehaviour
{
    public FacebookSettingsEditor fbset;
    public GameObject fbuser;
    public GameObject leveltext;
    public GameObject scotetextlb;
    public GameObject singleleveltxt;
    public GameObject bonusimg;
    public GameObject bonustext;
    public GameObject nameusertext;
    public VelnefenFunc andyfunc;
    public fbImagesGet fbimagesget;
    public OGScores ogscores;
    public LocalScores localsScpt;
    public GameObject primecontainer;
    public startgamesc startgam;
    public VelnefenFile andyfile;
    public buttonactive buttonactive;
    public GameObject backbutton;
    public GameObject titleleaderb;

    GameObject newfbuser;
    GameObject newleveltext;
    GameObject newscotetextlb;
    GameObject newbonusimg;
    GameObject newbonustext;
    GameObject newnameusertxt;
    Vector2 spawnPos;
    int itemsAsk;
    int pageno = 1;
    int tmax;
    int tfrom;
    int imax;
    int origtmax;
    int origimax;
    int origtfrom;
    public bool singlelevel = false;
    int itemsperpage = 15;
    int rowVelnefenList;
    int countVelnefenList;
    private float x;
    private float y;
    private Sprite retsprite;
    float pivotoffset;
    List<object> scoresListPan = new List<object>();
    Sprite newfbuserImg;
    string scoreDes;
    string bonusDes;
    string nameofuser;
    GameObject newfbuserDes;
    public Vector3 PosPanelScores;
    public Vector3 memPosPanel;
    bool testdesign;
    string worldGame;
    Dictionary<string, string> worldDict = new Dictionary<string, string>();
    Dictionary<string, string> levelDict = new Dictionary<string, string>();
   

    private void Start()
    {
        
        Debug.Log("&&&& Screen.width: " + Screen.width+" Screen Height: "+Screen.height);
        spawnPos = new Vector2((Screen.height + 300), 0);
        // Defaults used by backButton if it runs before any multi-level draw has stored real
        // values.
        origimax = 4;
        origtmax = fbset.totalNoLevels;
        origtfrom = 1;

    }

    /// <summary>
    /// Raised at the end of designscorespan with the level 1 and current-level entries; the null
    /// check below covers the case of no subscribers.
    /// </summary>
    public static event System.Action<List<LeaderBoardItemModel>> UsersListIsBuilt;

    public void designscorespan()
    {
        var leaderboardUsersList = new List<LeaderBoardItemModel>();
        hidebackbut();

        fbset.primecontaineropened = true;

        // Single-level mode overrides the stored panel position; backButton later restores
        // PosPanelScores from memPosPanel.
        transform.localPosition = PosPanelScores;
        if (singlelevel)
        {
            transform.localPosition = new Vector3(0, 200, transform.position.z);
        }
      
        scoresListPan = ogscores.listOrderLevel;

        pageno = 1;

        cleanPanel();

        // itemsAsk is the row count of the 8-column table. With pageno 1 the next line leaves
        // itemsperpage equal to it, so every row may be drawn.
        itemsAsk = andyfunc.noItemsTable(scoresListPan, 8);
        Debug.Log("ITEMS x PAGE:  " + itemsAsk);
      
        itemsperpage = itemsAsk - ((pageno * 15) - 15);

        imax = fbset.lbRowfbusers;
        tmax = fbset.designNoLevels;
        // designFromLevel is 1-based and tfrom is 0-based. For example, 3 gives tfrom 2, and the
        // first row drawn is "Level 3".
        tfrom = fbset.designFromLevel - 1;
        Debug.Log("designNoLevels:  " + tmax);

        var startX = 185;
        var panelTopY = -70;
        var userSpacingX = 135;
        var levelSpacingY = 125;

      
        if (!singlelevel)
        {
            // Only multi-level draws update the values backButton restores, so returning from a
            // single-level view brings back the last multi-level layout.
            origimax = imax;
            origtmax = tmax;
            origtfrom = fbset.designFromLevel;
            pivotoffset = 0f;
            // Height grows with the number of level rows; for example, 5 levels give 125*5+20 =
            // 645.
            gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(700, (levelSpacingY * tmax)+20);
          
        }
        else
        {
            startX = 80; // app width is 700
            pivotoffset = 110f;

            // checks
            int checkimax = 0;

            // Counts the table rows belonging to the shown level, so imax becomes exactly the
            // number of users in the single row and the width fits them. For example, 4 users give
            // 135*4+45 = 585.
            for (int ij = 0; ij < itemsAsk; ij++)
            {
                if ((andyfunc.getTable(scoresListPan, 8, ij, 6) as string) == "level" + (tfrom+1))
                {
                    checkimax++;
                }
            }

            gameObject.transform.GetComponent<RectTransform>().sizeDelta = new Vector2((userSpacingX * checkimax)+45, (levelSpacingY * tmax)+20);
            Debug.Log("SING.LEVEL no Users: " + checkimax + " width:" + gameObject.GetComponent<RectTransform>().rect.width);
            imax = checkimax;
        }

        if (fbset.multileaderboard)
        {
            titleleaderb.GetComponent<Text>().text = fbset.OGscoresID;
        }
       

        singleleveltext();
        // Starts at -1 so the first increment reads row 0. The cursor is not reset per level,
        // because rows are consumed in level order.
        countVelnefenList = -1;

        for (int levelIndex = tfrom; levelIndex < (tfrom + tmax); levelIndex++)
        {
           
            if (!singlelevel)
            {
                newleveltext = Instantiate(leveltext, spawnPos, Quaternion.identity);
                newleveltext.transform.SetParent(gameObject.transform, false);
                // The label sits 35 units above the avatars of its row. For example, the second
                // row drawn (offset 1, pivotoffset 0) is placed at y = -70-35-125 = -230.
                newleveltext.transform.localPosition = new Vector3(80, (panelTopY - 35) - (levelIndex - tfrom) * levelSpacingY - pivotoffset, 0);
                newleveltext.transform.GetComponent<Text>().text = fbset.levelsToWorld("Level " + (levelIndex + 1));
            }

            for (int userIndex = 0; userIndex < imax; userIndex++)
            {

                countVelnefenList = countVelnefenList + 1;

                // Ends the level row once the cursor passes the last table row.
                if ((countVelnefenList + 1 <= itemsperpage))
                {

                    // Facebook Users and Scores

                    rowVelnefenList = ((9) * pageno) - 9 + countVelnefenList;

                    string jsontable = andyfunc.getTable(scoresListPan, 8, rowVelnefenList, 6).ToString();
                    // Column 6 holds JSON carrying the row's level, which decides whether the row
                    // belongs to the level being drawn.
                    int levnumber = System.Convert.ToInt32(andyfunc.getItem(jsontable, "level", 1));

                    if ((levnumber == (levelIndex + 1)))
                    {

                        // For example, the third user (userIndex 2) in multi-level mode lands at x
                        // = 185+2*135 = 455.
                        x = startX + (userIndex * userSpacingX);
                        y = panelTopY - (levelIndex - tfrom) * levelSpacingY - pivotoffset;

                        newfbuserImg = fbimagesget.getImagefrom(andyfunc.getTable(scoresListPan, 8, rowVelnefenList, 1) as string);
                        scoreDes = andyfunc.getTable(scoresListPan, 8, rowVelnefenList, 3).ToString();
                       
                        var fullName = andyfunc.getTable(scoresListPan, 8, rowVelnefenList, 2).ToString();
                        // Only a shortened name is drawn; the full name goes into the leaderboard
                        // model.
                        nameofuser = andyfunc.subStringValnotix(fullName, 0, 7);

                        testdesign = false;
                        designUser(fbuser, newfbuserImg, x, y, scotetextlb, scoreDes, 0.75f, 70, nameusertext, nameofuser);

                        // designUser sets testdesign as its last step; if it is still false, the
                        // rest of this level row is abandoned.
                        if (testdesign == false)
                        {

                            Debug.Log("&&&& BROKE");

                            break;
                          
                        }

                        createButtonId(newfbuserDes);

                        // Only current level and level 1
                        int currentlevel = fbset.GetLevelIndexFromDateTimeNow();

                        if ((levnumber == 1) || (levnumber == currentlevel)) {
                            var userRowId = andyfunc.getTable(scoresListPan, 8, rowVelnefenList, 1).ToString();
                            // Rank is the position within the level.
                            var currentRank = userIndex + 1;
                            // Rank is the column position within the level row, and the final
                            // argument marks level 1 entries.
                            leaderboardUsersList.Add(new LeaderBoardItemModel(currentRank, fullName, newfbuserImg, System.Convert.ToInt32(scoreDes), userRowId, levnumber == 1));
                        }

                        if (singlelevel)
                        {
                            // Moves below the score text to draw the bonus icon and its count from
                            // column 4, without a name.
                            y = y - 70 - 27;
                            bonusDes = andyfunc.getTable(scoresListPan, 8, rowVelnefenList, 4).ToString();

                            designUser(bonusimg, null, x, y, bonustext, bonusDes, 1, 35, null, null);
                        }

                    }
                    else
                    {
                        if ((levnumber > (levelIndex + 1)))
                        {
                            // The row belongs to a later level, so stepping the cursor back lets
                            // the next level row read it again. For example, with imax 4 and two
                            // level 1 rows, row 2 is read at userIndex 2, pushed back, and becomes
                            // the first user of level 2.
                            countVelnefenList = countVelnefenList - 1;
                            break;
                        }
                        else if ((levnumber < (levelIndex + 1)))
                        {
                            // The row belongs to an earlier level, such as one before tfrom. It is
                            // skipped without using up a column slot.
                            userIndex = userIndex - 1;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }

        Debug.Log("FbUsers Images end design*********: " + fbimagesget.velnefenList2.Count / 2);

        if (UsersListIsBuilt != null) {
            UsersListIsBuilt(leaderboardUsersList);
        }

        fbset.OnLoginProcessFinished();
    }
    private void createButtonId(GameObject newfbUsr) {
        // Writes the avatar's instance id into column 7 of the current row, linking the drawn
        // object to its table entry.
        andyfunc.replaceTable(scoresListPan, 8, rowVelnefenList, 7, newfbUsr.GetInstanceID());
    }
    public void cleanPanel()
    {
        // Removes the objects of the previous draw; FindGameObjectsWithTag only finds active
        // objects.
        GameObject[] objects = GameObject.FindGameObjectsWithTag("scorespanel");
        foreach (GameObject obj in objects)
        {
            if (objects.Length != 0)
            {
                Destroy(obj);
            }
        }
        // A single level scrolls sideways along its one wide row, while multiple levels scroll
        // vertically. Without a ScrollRect parent nothing changes.
        if (singlelevel)
        {
            if (!gameObject.GetComponentInParent<ScrollRect>()) {
                return;
            }
            gameObject.GetComponentInParent<ScrollRect>().horizontal = true;
            gameObject.GetComponentInParent<ScrollRect>().vertical = false;
        }
        else
        {
            if (!gameObject.GetComponentInParent<ScrollRect>())
            {
                return;
            }
            gameObject.GetComponentInParent<ScrollRect>().horizontal = false;
            gameObject.GetComponentInParent<ScrollRect>().vertical = true;
        }
    }

    public void closepanscores()
    {

        // Closing is ignored while the bonus selection panel is open.
        if (!fbset.selectBonusOpened) {
            singlelevel = false;
            // openpanel is cleared before clickon so that the menu buttons are re-enabled.
            startgam.openpanel = false;
            buttonactive.clickon();
            startgam.enemynavmesh = true;
            fbset.primecontaineropened = false;
            primecontainer.SetActive(false);

        }

    }

    public void backButton()
    {
        singlelevel = false;
        // Restores the settings remembered by the last multi-level draw and redraws with them.
        fbset.designNoLevels = origtmax;
        fbset.designFromLevel = origtfrom;
        fbset.lbRowfbusers = origimax;
        PosPanelScores = memPosPanel;
        designscorespan();
    }

    void hidebackbut()
    {
        if (singlelevel) { 
        backbutton.SetActive(true);
        }
        else
        {
            backbutton.SetActive(false);
        }
    }

    void singleleveltext()
    {
        if (singlelevel)
        {
            singleleveltxt.SetActive(true);
            singleleveltxt.GetComponent<Text>().text = fbset.levelsToWorld("Level " + (tfrom + 1));
        }
        else
        {
            singleleveltxt.SetActive(false);
        }
    }

     void designUser(GameObject fbuserDes, Sprite fbuserImg, float posUserX, float posUserY, GameObject scoretextDes, string scoreDes, float zoomDes, float offsettxtY, GameObject fbtxtname, string textname)
    {
        
        if (fbuserDes != null)
        {

            // This also updates newfbuserDes, which createButtonId reads right after the call. A
            // call without an avatar template leaves it pointing at the previous avatar.
            newfbuserDes = Instantiate(fbuserDes, spawnPos, Quaternion.identity);
            newfbuserDes.name = "fbuser-" + (countVelnefenList + (9 * pageno) - 9);
            // worldPositionStays is false, so the localPosition set next is relative to the panel.
            newfbuserDes.transform.SetParent(gameObject.transform, false);
            newfbuserDes.transform.localPosition = new Vector3(posUserX, posUserY, 0);
            // A null sprite keeps the template's own image, as happens for the bonus icon.
            if (fbuserImg != null)
            {
           
            newfbuserDes.transform.GetComponent<Image>().sprite = fbuserImg;

            }
            newfbuserDes.transform.localScale = new Vector3(zoomDes, zoomDes, 1);

        }


        // Score Text under Facebook Users
        if (scoretextDes != null)
        {

            newscotetextlb = Instantiate(scoretextDes, spawnPos, Quaternion.identity);
            newscotetextlb.transform.SetParent(gameObject.transform, false);
            // The text is offset below the object: 70 for scores, 35 for bonus counts.
            newscotetextlb.transform.localPosition = new Vector3(posUserX, posUserY - offsettxtY, 0);
            newscotetextlb.transform.GetComponent<Text>().text = scoreDes;

        }

        // Name Text on Facebook Users
        if (fbtxtname != null)
        {
            newnameusertxt = Instantiate(fbtxtname, spawnPos, Quaternion.identity);
            newnameusertxt.transform.SetParent(gameObject.transform, false);
            newnameusertxt.transform.localPosition = new Vector3(posUserX, posUserY + 15, 0);
            newnameusertxt.transform.GetComponent<Text>().text = textname; 

        }
        testdesign = true;
    }

}
