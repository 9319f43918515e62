/*
 * Loads the player's pending Facebook app requests and sorts them into ask-bonus and get-bonus
 * lists for GiveBonusRend's bonus dialog. fbgetbonus and fbgivebonus lock the menu, record the
 * action in givebonusrend.actionBonus and start the Graph request. On success, creatListsBonus
 * parses the raw JSON and queues each sender's picture through fbimagesget. A second later, it
 * waits for the pictures before calling designBonus.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using Facebook.Unity;
using UnityEngine.SceneManagement;

public class appreqBonus : MonoBehaviour {

    public VelnefenFunc andyfunc;
    public GiveBonusRend givebonusrend;
    public fbImagesGet fbimagesget;
    public startgamesc startgam;
    public buttonactive buttonactive;
    public Sprite imgtest;
    public FacebookSettingsEditor fbset;
  
    //--------------------------
    string _requestslist;
    /// <summary>
    /// Each list is flat, with 6 entries per request: a false flag, request id, data, sender id,
    /// sender name and 0. The request count is therefore Count / 6.
    /// </summary>
    public List<object> _Glistaskbonus = new List<object>();
    public List<object> _Glistgetbonus = new List<object>();
    int _numberrequests;

    public void fbgetbonus() {

        startgam.openpanel = true;
        buttonactive.clickon();
        givebonusrend.actionBonus = "get";

        fbappreqs();
      
    }
    public void fbgivebonus()
    {

        startgam.openpanel = true;
        buttonactive.clickon();
        givebonusrend.actionBonus = "give";
        fbappreqs();
    
    }
 
    void fbappreqs() {

       
        // Fetches at most 60 pending requests.
        FB.API("/me/apprequests?limit=60", HttpMethod.GET, delegate (IGraphResult result)
        {

            if ((result.Error != null))
            {

              
                fbset.comPanelOpen("Connect to internet to post",0);
                // On failure the menu is unlocked again; openpanel must be cleared before clickon.
                startgam.openpanel = false;
                buttonactive.clickon();
            }
            else
            {

                _requestslist = result.RawResult;
                creatListsBonus();
            }

        });
    
    }

    private void creatListsBonus() {
        // Both lists are replaced on every load, so entries from an earlier load are dropped.
        _Glistaskbonus = new List<object>();
        _Glistgetbonus = new List<object>();
      
        // Each request in the raw JSON carries one "namespace" key, so splitting on it gives one
        // more piece than there are requests. For example, 3 requests give 4 pieces and a count of
        // 3.
        _numberrequests = andyfunc.lengthSplit(_requestslist, "\"namespace\"")-1;

        Debug.Log("NO.REQUEST: " + _numberrequests);
        string _IDbonus = "";
        string _data = "";
        string _UserIDbonus = "";
        string _username = "";

        int askbonusindex = -1;
        int getbonusindex = -1;

        for (int i = 1; i < _numberrequests+1; i++)
        {

            // i selects the request's segment, and the last argument selects which occurrence of
            // the key is read. That is why the request id and the sender id come from different
            // "id" occurrences.
            _IDbonus = andyfunc.jsonParseTo(_requestslist, " ", "\"namespace\"", i, string.Empty, 0, "\"id\"", 4);
            _data = andyfunc.jsonParseTo(_requestslist, " ", "\"namespace\"", i, string.Empty, 0, "\"data\"", 1);
            _UserIDbonus = andyfunc.jsonParseTo(_requestslist, " ", "\"namespace\"", i, string.Empty, 0, "\"id\"", 2);
            _username = andyfunc.unicodeDec(andyfunc.jsonParseTo(_requestslist, " ", "\"namespace\"", i, string.Empty, 0, "\"name\"", 1));

            Debug.Log(_UserIDbonus + "name: " + _username + " IDbonus: " + _IDbonus + " DATA:" + _data);

            // The match is against the escaped form \/askbonus\/ as it appears in the raw JSON
            // text; requests matching neither prefix are ignored.
            if (_data.Contains(@"\/askbonus\/"))
            {
              
                askbonusindex++;

                _Glistaskbonus.Add(false);
                _Glistaskbonus.Add(_IDbonus);
                _Glistaskbonus.Add(_data);
                _Glistaskbonus.Add(_UserIDbonus);
                _Glistaskbonus.Add(_username);
                _Glistaskbonus.Add(0);


                fbimagesget.updateVelnefenList2(_UserIDbonus);

            }



            if (_data.Contains(@"\/getbonus\/")) {

                getbonusindex++;

                _Glistgetbonus.Add(false);
                _Glistgetbonus.Add(_IDbonus);
                _Glistgetbonus.Add(_data);
                _Glistgetbonus.Add(_UserIDbonus);
                _Glistgetbonus.Add(_username);
                _Glistgetbonus.Add(0);

                fbimagesget.updateVelnefenList2(_UserIDbonus);
            }
        }

        Debug.Log("Length ASKBONUS:  " + _Glistaskbonus.Count / 6);
        Debug.Log("Length GETBONUS:  " + _Glistgetbonus.Count / 6);
        Debug.Log("Length ANDYLIST2:  " + fbimagesget.velnefenList2.Count / 2);

        // Waits one second so image downloads started by updateVelnefenList2 have time to begin
        // before imagesLoaded is polled.
        Invoke("designbonusdialog", 1);
    }

    void designbonusdialog()
    {
        // designBonus runs once imagesLoaded invokes this callback.
        StartCoroutine(fbimagesget.imagesLoaded((myReturnValue) => {

            Debug.Log("ENUMARATOOOOOOOR OPEN PANEL:  " + myReturnValue);
           
            givebonusrend.designBonus();
        }));
      
    }

   }
