/*
 * Draws one page of a bonus list as a grid of up to nine cells (three rows of three) on this
 * panel. Each cell is made of a user picture, a bonus-type image, a name label and a check symbol.
 * designBonus picks the list from actionBonus, clears earlier cells and works out how many rows
 * this page needs. For each cell it reads one 6-column row of selectlist through andyfunc and
 * writes the check object's instance ID back into that row, which is how fbusertouch later finds
 * the row to toggle. pageno is shared with the arrow scripts, which change it and call designBonus
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GiveBonusRend :  MonoBehaviour  {

    //-----------------------
    public GameObject fbuser;
    public GameObject fbuserCheck;
    public GameObject bonusNames;

    public appreqBonus appbonus;
    public VelnefenFunc andyfunc;
    public FacebookSettingsEditor fbset;
    public fbImagesGet fbimagesget;
    public Panel panel;
    public leftArrow leftarrow;
    public rigthArrow rigtharrow;

    public GameObject givebonusimg;
    public GameObject getbonusimg;
    public GameObject bonusTypeImg;

    private GameObject newfbuser;
    private GameObject newfbuserCheck;
    private GameObject newbonusNames;
    private GameObject newbonusTypeImg;

    Vector2 spawnPos;
    GameObject parentobj;
    UnityEngine.UI.Image imagefb;
    float x;
    UnityEngine.UI.Image imagetestlist;

    /// <summary>
    /// Number of 6-column rows in selectlist, recomputed on each designBonus; fbusertouch uses it
    /// as its loop bound.
    /// </summary>
    public int itemsAsk;
    /// <summary>
    /// 1-based page; page p shows list rows from 9*(p-1) onward.
    /// </summary>
    public int pageno;
    int tmax;
    int imax;
    int itemsperpage;
    int rowVelnefenList;
    int countVelnefenList;
    
    Sprite retsprite;
    /// <summary>
    /// Flat list read as rows of 6 columns: column 1 the check state, 3 a "/"-separated field whose
    /// item 2 is the bonus type, 4 the user id for the picture, 5 the name text, 6 the check
    /// object's instance ID.
    /// </summary>
    public List<object> selectlist;
    public string actionBonus;

    //-----------------------
    void Start () {

        pageno = 1;        

    }

    //-----------------------
    public void designBonus()
    {
        //--------------
        if (panel.panelisopened == false)
        {
            // A fresh opening starts on page 1; while the panel is open the page set by the arrows
            // is kept.
            pageno = 1;
        }
        //--
        
        if (actionBonus == "give")
        {
            // Any other actionBonus leaves selectlist as it was from the previous call.
            selectlist = appbonus._Glistaskbonus;
        } else if (actionBonus == "get")
        {
            selectlist = appbonus._Glistgetbonus;
        } 

        Debug.Log("actionBonus is *****:" + actionBonus);

        changepanelImage();

        cleanPanel();                

        itemsAsk = andyfunc.noItemsTable(selectlist, 6);

        // Rows left from this page's first row on. Example: 20 rows on page 3 gives 20 - 18 = 2,
        // so one grid row; on page 2 it gives 11, which is capped to 9 below.
        itemsperpage = itemsAsk - (pageno * 9 - 9);

        // Grid rows: 1-3 items need one, 4-6 two, 7-9 three. At zero or below no branch sets tmax,
        // so it keeps its last value, but every cell then fails the itemsperpage check and nothing
        // is drawn.
        if (itemsperpage >= 1 && itemsperpage <= 3)
        {
            tmax = 1;

        } else if  (itemsperpage >= 4 && itemsperpage <= 6)
        {
            tmax = 2;
        } else if (itemsperpage >= 7 && itemsperpage <= 9)
        {
            tmax = 3;

        } else if (itemsperpage > 9)
        {
            tmax = 3;
            itemsperpage = 9;
        }
        //----

        imax = 3;

        //---
        countVelnefenList = -1;
        //---

        for (int i = 0; i < tmax; i++)
        {
            
            for (int j = 0; j < imax; j++)
            {
                countVelnefenList++;

                // countVelnefenList numbers cells across rows (0-8) and maps to the list row as
                // 9*pageno - 9 + count, e.g. page 2, cell 4 is row 13. Once the count reaches
                // itemsperpage the inner loop breaks, and each later grid row breaks on its first
                // cell.
                if (countVelnefenList + 1 <= itemsperpage)
                {
                    // scores--------------
                    rowVelnefenList = 9 * pageno - 9 + countVelnefenList;
                    
                    // spawnPos only feeds Instantiate; each piece is reparented with
                    // worldPositionStays false and then given a localPosition, which sets where it
                    // ends up.
                    spawnPos = new Vector2(100 + (j * 400), 1010);

                    float panelh = GetComponent<RectTransform>().rect.height / 2;

                    newfbuser = Instantiate(fbuser, spawnPos, Quaternion.identity);
                    newfbuser.name = "fbuser-" + (countVelnefenList + 9 * pageno - 9);

                    newfbuser.transform.SetParent(this.gameObject.transform, false);


                    // x is 120 + 280*j moved left by half the panel width; y is 350 - 115*i moved
                    // down by half the panel height.
                    x = (120 + (j * 280)) - (GetComponent<RectTransform>().rect.width / 2);
                    newfbuser.transform.localPosition = new Vector3(x, 350 - (i * 115) - panelh, 0f);

                    // The picture is the cached sprite for column 4's user id; getImagefrom gives
                    // null when that id is not cached.
                    newfbuser.transform.GetComponent<UnityEngine.UI.Image>().sprite = fbimagesget.getImagefrom(andyfunc.getTable(selectlist, 6, rowVelnefenList, 4) as string);

                    // get type of bonus image+text------------

                    newbonusTypeImg = Instantiate(bonusTypeImg, spawnPos, Quaternion.identity);
                    newbonusTypeImg.transform.SetParent(this.gameObject.transform, false);

                    x = (120 + (j * 280)) - (GetComponent<RectTransform>().rect.width / 2);
                    // The bonus-type image sits 40 right and 30 down from the picture.
                    newbonusTypeImg.transform.localPosition = new Vector3(x+40f, 350 - (i * 115) - panelh -30f, 0f);

                    // Convert.ToInt16 throws if item 2 of column 3 is not numeric, which stops
                    // drawing the rest of the page.
                    int typeofBonus = System.Convert.ToInt16(andyfunc.getItem(andyfunc.getTable(selectlist, 6, rowVelnefenList, 3) as string, "/", 2));
                    Debug.Log("typeofBonus: " + typeofBonus);

                    newbonusTypeImg.transform.GetComponent<UnityEngine.UI.Image>().sprite = fbset.bonusImgsDict[typeofBonus];
                    

                    // get text bonus------------

                    newbonusNames = Instantiate(bonusNames, spawnPos, Quaternion.identity);
                    newbonusNames.transform.SetParent(this.gameObject.transform, false);
                    
                    x = (120 + (j * 280)) - (GetComponent<RectTransform>().rect.width / 2);
                    newbonusNames.transform.localPosition = new Vector3(x+65f, 350 - (i * 115) - panelh, 0f);

                    // Only the text before the first space of column 5 is shown.
                    string namesofBonus = andyfunc.getItem(andyfunc.getTable(selectlist, 6, rowVelnefenList, 5) as string, " ", 0);

                    newbonusNames.transform.GetComponent<UnityEngine.UI.Text>().text = namesofBonus;


                    // get symbol on fb user check-------------

                    newfbuserCheck = Instantiate(fbuserCheck, spawnPos, Quaternion.identity);
                    // Cell names carry the absolute row index, e.g. fbuserCheck-13 for page 2,
                    // cell 4.
                    newfbuserCheck.name = "fbuserCheck-" + (countVelnefenList + 9 * pageno - 9);
                    newfbuserCheck.transform.SetParent(this.gameObject.transform, false);

                    x = (120 + (j * 280)) - (GetComponent<RectTransform>().rect.width / 2);
                    newfbuserCheck.transform.localPosition = new Vector3(x, 350 - (i * 115) - panelh, 0f);
                    //--------------

                    imagefb = newfbuserCheck.GetComponent<UnityEngine.UI.Image>();

                    dictCreate(newfbuserCheck);
                    // Uses imagefb and rowVelnefenList from this iteration, so the two calls must
                    // stay after both are set.
                    fbchecksymbol();

                }
                else
                {
                    break;
                }
            }
        }

        openPanelIfClosed();
    }

    void dictCreate(GameObject newfbCheck)
    {        
        // Column 6 of the current row gets this check object's instance ID; fbusertouch compares
        // its own ID with this column to know which row a tap changes.
        andyfunc.replaceTable(selectlist, 6, rowVelnefenList, 6, newfbCheck.GetInstanceID());
    }

    void openPanelIfClosed()
    {        

        // Arrows are refreshed and the panel opened only on first display; page turns arrive with
        // the panel already open, and leftArrow refreshes the arrows itself.
        if (panel.panelisopened == false)
        {
            leftarrow.checkarrowleft();
            rigtharrow.checkarrowright();

            panel.openPanelBonus();
        }

        
        
    }
        

    void cleanPanel()
    {
        // Destroys every object in the scene tagged fbuserpanel or fbcheckpanel, not only children
        // of this panel.
        GameObject[] panels = GameObject.FindGameObjectsWithTag("fbuserpanel");
        foreach (GameObject _panels in panels)
        {
            if (panels.Length != 0)
            {
                Destroy(_panels);
            }
        }

        GameObject[] panels2 = GameObject.FindGameObjectsWithTag("fbcheckpanel");
        foreach (GameObject _panels in panels2)
        {
            if (panels2.Length != 0)
            {
                Destroy(_panels);
            }
        }
    }

    

    //-------------------------------
    void fbchecksymbol()
    {        
        // Column 1 true gives an opaque check, false a fully transparent one (alpha 0), so an
        // unchecked cell shows no symbol but keeps an object to tap.
        if (System.Convert.ToBoolean(andyfunc.getTable(selectlist, 6, rowVelnefenList, 1)))
        {
            imagefb.color = new Color32(255, 255, 255, 255);
        }
        if (System.Convert.ToBoolean(andyfunc.getTable(selectlist, 6, rowVelnefenList, 1)) == false)
        {
            imagefb.color = new Color32(255, 255, 255, 0);
        }

    }
    //-------------------------------
    void changepanelImage()
    {
        // Only "get" shows the get header; "give" or any other value shows the give header.
        if (actionBonus == "get")
        {
            getbonusimg.GetComponent<UnityEngine.UI.Image>().enabled = true;
            givebonusimg.GetComponent<UnityEngine.UI.Image>().enabled = false;
        } else
        {
            givebonusimg.GetComponent<UnityEngine.UI.Image>().enabled = true;
            getbonusimg.GetComponent<UnityEngine.UI.Image>().enabled = false;
        }
        
    }

}
