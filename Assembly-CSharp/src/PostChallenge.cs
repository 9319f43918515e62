/*
 * Posts a leaderboard challenge or a level celebration to Facebook for two rows of
 * ogscores.listOrderLevel, with i read as the player's row and t as the opponent's. When both rows
 * hold the same id, it posts a celebration instead of a challenge. postChallenge picks a path from
 * fbset.fbApiVersion: below 3.0 the picture goes up through Graph API calls and is then posted to
 * the feed or as a games.celebrate action; otherwise it is uploaded over FTP, a tag page is
 * created and scraped, and a share dialog opens. Each path chains callbacks (both profile
 * pictures, the composed picture, fbset's panel, then upload and publish), passing text, URLs and
 * server settings through the fields.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Collections.Generic;


using Facebook.Unity;


/// <summary>
/// The methods use andyfunc, ogscores, fbset, fbimageget, mergeimg and progresschall without null
/// checks, so these references must be assigned before any post starts.
/// </summary>
public class PostChallenge : MonoBehaviour
{
    public VelnefenFunc andyfunc;
    public FacebookSettingsEditor fbset;
    public OGScores ogscores;
    public mergeImg mergeimg;
    /// <summary>
    /// progresschall is expected to have a child Text; the flows write their status or error text
    /// into it and show or hide the panel around each network step.
    /// </summary>
    public GameObject progresschall;
    public fbImagesGet fbimageget;
    public DesignScores designscores;
    public AskBonus askbonus;
    public SendBonus sendbonus;
    /// <summary>
    /// Every assignment in this class sets butChallAct to false, at the ends of flows and in
    /// closeprogress and ShareCallback; nothing here sets it true.
    /// </summary>
    public bool butChallAct;

    /// <summary>
    /// background4 holds the picture built in the friend-picture callback, and the later panel,
    /// encode and upload steps of the same flow read it back from this field.
    /// </summary>
    Texture2D background4;
    /// <summary>
    /// message is the short challenge line drawn onto the picture and later used as the share name;
    /// message2 adds the score and becomes the tag page description.
    /// </summary>
    string message;
    string place;
    string tags;
    string link;
    string linkpicture;
    string linkname;
    string linkcaption;
    string linkdescription;
    /// <summary>
    /// object_attachment receives the photo id returned by the /me/photos upload in postChallenge3
    /// and is sent with the feed post so the post carries that photo.
    /// </summary>
    string object_attachment;
    /// <summary>
    /// pathftp, useridftp and passftp are filled from fbset in postChallenge1, and the FTP helpers
    /// below read these fields, so they stay empty until that method has run.
    /// </summary>
    string pathftp = string.Empty;
    string useridftp = string.Empty;
    string passftp = string.Empty;
    /// <summary>
    /// phpUrl is set equal to celebUrl in postChallenge1 and is the base of the tag page address
    /// used for the tag request, the scrape and the shared link.
    /// </summary>
    string phpUrl = string.Empty;
    string message2 = string.Empty;
    string celebUrl;
    string celebTitle;
    string celebDescription;

    Sprite userSpriteTo;
    Sprite friendSpriteTo;
    public Texture2D imgCelebrateOG;
    /// <summary>
    /// Sent unchanged as the scrapecode field of every tag page request in postChallenge1.
    /// </summary>
    string scrapecode = "SCRAPE_CODE_PLACEHOLDER";
    /// <summary>
    /// Address prefixes for uploaded pictures, built as web address, folder, then "chall-" or
    /// "celeb-"; appending "&lt;fbuserid&gt;-&lt;number&gt;.jpg" gives the same name the upload
    /// uses.
    /// </summary>
    String siteLinkImgchall;
    String siteLinkImgceleb;

    /// <summary>
    /// Static, so it is shared by all instances; ftpUpLoadImage clears it and ftpFileSize sets it
    /// after any successful size reply.
    /// </summary>
    static bool uploadfinished;
    string challTitle;
    /// <summary>
    /// Static result slot for the WebClient upload: null means still pending, and a string starting
    /// with "success :" or "error" ends the wait in ftpUpLoadImage.
    /// </summary>
    static string uploadImgResponse;
    string tagojyafile;
    string folderValnotixTags;

    /// <summary>
    /// Keeps the running timeout coroutine so ftpUpLoadImage can stop it once the upload answers.
    /// </summary>
    IEnumerator coroutine;
    /// <summary>
    /// Holds the latest WebClient so the timeout callback can cancel that upload.
    /// </summary>
    WebClient client;

    void Start()
    {

    }

    public void postChallenge2(int t, int i)
    {
        // The values read from column 1 are used as the ids for the picture downloads and for the
        // self-versus-friend test.
        string myfbid = andyfunc.getTable(ogscores.listOrderLevel, 8, i, 1) as string;
        string friendsid = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 1) as string;

            bool starsright = false;
            if (myfbid != friendsid)
            {

                // Convert.ToInt32 turns a null cell into 0 and throws FormatException for text
                // that is not a whole number.
                int nscore = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, i, 3));
                int nscoref = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, t, 3));
                if (nscore > nscoref)
                {
                    message = "I beat you " + andyfunc.getTable(ogscores.listOrderLevel, 8, t, 2) + " my score: " + nscore;
                    starsright = false;
                }
                else
                {
                    message = "I am after you " + andyfunc.getTable(ogscores.listOrderLevel, 8, t, 2) + " my score: " + nscore;
                    starsright = true;
                }

                place = fbset.fbPageID;

                tags = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 1) as string;
                link = "http://www.google.com";
                linkcaption = "Valnotix Leaderboard for Unity";
                linkdescription = "The most complete facebook leaderboard solution.";
                linkname = "Valnotix Leaderboard";
                linkpicture = string.Empty;

                // The friend's picture is requested only inside the first callback, so both
                // sprites are set before AddWatermark2 runs.
                StartCoroutine(fbimageget.downloadChall2(myfbid
                , delegate (Sprite myReturnValue)
                {
                    userSpriteTo = myReturnValue;
                    StartCoroutine(fbimageget.downloadChall2(friendsid
                    , delegate (Sprite myReturnValue2)
                    {

                        friendSpriteTo = myReturnValue2;
                        if (myfbid != friendsid)
                        {
                            background4 = mergeimg.AddWatermark2(message, t, i, starsright, friendSpriteTo, userSpriteTo);
                        }
                        else
                        {
                            background4 = imgCelebrateOG;
                        }
                        // Clears the busy flag once the picture is built; this method shows no
                        // progress panel.
                        butChallAct = false;
                    }));
                }));
            } 
     }
     /// <summary>
     /// Picks the posting path: a version below 3.0, such as 2.12, goes to postChallenge3 (Graph
     /// photo upload), while 3.0 and above go to postChallenge1 (FTP upload, scrape and share
     /// dialog). In both, an i of -1 only shows a "no score" message.
     /// </summary>
     public void postChallenge(int t, int i)
     {
              
        if(fbset.fbApiVersion < 3.0f)
        {
             postChallenge3( t,  i);
        }
        else
        {
            postChallenge1( t,  i);
        }

    }
    /// <summary>
    /// Challenge or celebration through the web server. It captures texts and server settings into
    /// fields, downloads both pictures, composes the image and shows fbset's panel. On "ok" it
    /// creates a tag page entry, uploads the PNG over FTP, asks Facebook to rescrape the tag page
    /// and then opens FeedShare for a challenge or ShareLink for a celebration. Failures show a
    /// message that closeprogress hides after 3 seconds.
    /// </summary>
    private void postChallenge1(int t, int i)
    {
        if (i != -1)
        {

            string myfbid = andyfunc.getTable(ogscores.listOrderLevel, 8, i, 1) as string;
            string friendsid = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 1) as string;

            bool starsright = false;

            int nscore = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, i, 3));
            int nscoref = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, t, 3));
            string istrf = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 2) as string;

            // The level text comes from column 6 through getItem with "level" and index 1, then
            // fbset.levelsToWorld; it appears only in the celebration description.
            string nformatlevel = andyfunc.getItem(andyfunc.getTable(ogscores.listOrderLevel, 8, i, 6).ToString(), "level", 1);
            nformatlevel = fbset.levelsToWorld(nformatlevel);

            challTitle = "ValnotixLeaderboard Challenge";
            // Strict comparison: a tied score takes the "I AM AFTER YOU" branch with starsright
            // true, so the player is drawn as trailing.
            if (nscore > nscoref)
            {
                message = "I BEAT YOU " + andyfunc.getItem(istrf, " ", 0) + " !";
                message2 = "I BEAT YOU " + andyfunc.getItem(istrf, " ", 0) + ", My Score: " + nscore + " !";
                starsright = false;
            }
            else
            {
                message = "I AM AFTER YOU " + andyfunc.getItem(istrf, " ", 0) + " !";
                message2 = "I AM AFTER YOU " + andyfunc.getItem(istrf, " ", 0) + ", My Score: " + nscore + " !";
                starsright = true;
            }

            place = fbset.fbPageID;

            tags = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 1) as string;
            link = "http://leaderboard-games.example";
            linkcaption = "Valnotix Leaderboard for Unity";
            linkdescription = "The most complete facebook leaderboard solution. www.leaderboard-info.example";
            linkname = "Valnotix Leaderboard";
            linkpicture = string.Empty;

            // These server settings are copied here on every call, and the FTP helpers depend on
            // this method having run first.
            celebUrl = fbset.webAddress;
            pathftp = fbset.ftpServer;
            useridftp = fbset.ftpUsersId;
            passftp = fbset.ftpPass;
            phpUrl = celebUrl;
            tagojyafile = "tagojya.php";
            folderValnotixTags = "ojyatagimgs/";

            celebTitle = "ValnotixLeaderboard Celebrate !";
            celebDescription = "I completed the level " + nformatlevel + " with Score " + nscore;

            // These prefixes must match partfile and filetoupload below, or the URLs given to the
            // share calls will not name the uploaded file.
            siteLinkImgchall = celebUrl + "/" + folderValnotixTags + "chall-";
            siteLinkImgceleb = celebUrl + "/" + folderValnotixTags + "celeb-";

            string textPanelAux;
            int typepanel;
            // typepanel 2 with title and description marks a celebration panel, and typepanel 1
            // with the challenge line marks a challenge; both go to genPanelAux.
            if (myfbid == friendsid)
            {
                textPanelAux = celebTitle + "\n" + celebDescription;
                typepanel = 2;
            }
            else
            {
                textPanelAux = message;
                typepanel = 1;
            }
            string fbuserIdUse;
            string fbfriendIdUse;
            // For a celebration both download ids are null, so downloadChall2 is called with null
            // twice and the picture later becomes imgCelebrateOG.
            if (myfbid != friendsid)
            {
                fbuserIdUse = myfbid;
                fbfriendIdUse = friendsid;
                progresschall.GetComponentInChildren<Text>().text = "Posting Challenge...";
            }
            else
            {
                fbuserIdUse = null;
                fbfriendIdUse = null;
                progresschall.GetComponentInChildren<Text>().text = "Posting Celebrate...";
            }

            progresschall.SetActive(true);


            // The steps run strictly in order through nested callbacks: player picture, friend
            // picture, compose, panel, tag page, FTP upload, scrape, share.
            StartCoroutine(fbimageget.downloadChall2(fbuserIdUse
            , delegate (Sprite myReturnValue)
            {

                progresschall.SetActive(false);
                // The null check applies only to a challenge, because fbfriendIdUse is null for a
                // celebration, so a celebration goes on with whatever sprite comes back; a stopped
                // challenge takes no further step in this branch.
                if (myReturnValue == null && fbfriendIdUse != null)
                {
                    //failed to download img
                }
                else
                {
                    userSpriteTo = myReturnValue;
                    StartCoroutine(fbimageget.downloadChall2(fbfriendIdUse
                    , delegate (Sprite myReturnValue2)
                    {
                        friendSpriteTo = myReturnValue2;
                        int image_width = 480;
                        int image_height = 480;
                        string sessionID = string.Empty;
                        string tagDescription = string.Empty;
                        string tagTitle = string.Empty;

                        // partfile is the first part of the uploaded file name and selects which
                        // siteLinkImg prefix matches the upload.
                        string partfile;
                        if (myfbid != friendsid)
                        {
                            background4 = mergeimg.AddWatermark2(message, t, i, starsright, friendSpriteTo, userSpriteTo);
                            partfile = "chall";
                            image_width = background4.width;
                            image_height = background4.height;
                            tagDescription = message2;
                            tagTitle = challTitle;
                        }
                        else
                        {
                            background4 = imgCelebrateOG;
                            partfile = "celeb";
                            image_width = background4.width;
                            image_height = background4.height;
                            tagDescription = celebDescription;
                            tagTitle = celebTitle;
                        }



                        // The int overload of Random.Range excludes the maximum, so this is a
                        // six-digit number from 100000 to 899999 followed by the user id; for
                        // example 482913 and "42" give "48291342".
                        sessionID = UnityEngine.Random.Range(100000, 900000).ToString() + ogscores.fbuserid;


                        // genPanelAux reports "ok" to go on posting, "askbonus" or "sendbonus" to
                        // send a bonus request to the friend instead, and any other string only
                        // clears the busy flag.
                        StartCoroutine(fbset.genPanelAux(typepanel, textPanelAux, background4
                                , delegate (string myReturnValue3)
                                {
                                    if (myReturnValue3 == "ok")
                                    {

                                        if (i != -1)
                                        {

                                            progresschall.SetActive(true);

                                            // The PNG bytes are taken before the nested callbacks,
                                            // so the later upload sends the picture as it was at
                                            // this moment.
                                            byte[] imagePNG = background4.EncodeToPNG();

                                            // Both arguments are ints, so the int overload runs
                                            // and gives a whole number from 1 to 1999, stored as a
                                            // float. For 734 and fbuserid "42" the name is
                                            // "chall-42-734.jpg".
                                            float randomchall = UnityEngine.Random.Range(1, 2000);
                                            string filetoupload = partfile + "-" + ogscores.fbuserid + "-" + randomchall + ".jpg";



                                            // The tag page entry is created before the upload. Its
                                            // "image" value already names the file's future
                                            // address, because filetoupload is fixed above.
                                            StartCoroutine(fbset.webCallGen(phpUrl + "/" + tagojyafile + "?"
                                                , new Dictionary<string, string> {{ "id", sessionID }
                                                                                     ,{"description", tagDescription }
                                                                                     ,{"title", tagTitle }
                                                                                     ,{"image", celebUrl + "/" +folderValnotixTags + filetoupload }
                                                                                     ,{"image_width", image_width.ToString() }
                                                                                     ,{"image_height", image_height.ToString() }
                                                                                     ,{"url", phpUrl+ "/" + tagojyafile }
                                                                                     ,{"fbapp_id", fbset.fbAppID }
                                                                                     ,{"scrapecode", scrapecode }

                                                                      }
                                            , delegate (string myReturnValue7)
                                            {
                                                // The random sessionID is overwritten with the value
                                                // getItem extracts between the "session:" marker and
                                                // the next "<" in the reply, so the scrape and share
                                                // links use the server's id.
                                                sessionID = andyfunc.getItem(andyfunc.getItem(myReturnValue7, "session:", 1), "<", 0);
                                                Debug.Log("New Session ID: " + sessionID);

                                                // With false, ftpDeleteFiles lists and deletes
                                                // nothing, waits one frame and reports false; the
                                                // result is ignored and the upload follows.
                                                StartCoroutine(ftpDeleteFiles(false, delegate (bool myReturnValue6)
                                                {

                                                    // The file goes to pathftp plus the folder, and
                                                    // ftpUpLoadImage gives up after 18 seconds with an
                                                    // "error timeout" result.
                                                    StartCoroutine(ftpUpLoadImage(pathftp + folderValnotixTags, filetoupload, imagePNG
                                                    , delegate (string myReturnValue4)
                                                        {
                                                            // Only a result containing "success" goes on to the
                                                            // scrape; anything else shows the returned text for
                                                            // 3 seconds.
                                                            if (myReturnValue4.Contains("success"))
                                                            {
                                                                // Both candidate URLs are built. For fbuserid "42"
                                                                // and 734 they end in "celeb-42-734.jpg" and
                                                                // "chall-42-734.jpg", and only the one matching
                                                                // partfile names the file just uploaded. photoURL is
                                                                // used by the celebration share.
                                                                string photoURL = siteLinkImgceleb + ogscores.fbuserid + "-" + randomchall + ".jpg";
                                                                linkpicture = siteLinkImgchall + ogscores.fbuserid + "-" + randomchall + ".jpg";
                                                                Debug.Log("photoURL source: " + photoURL + "  linkpicture photolink: " + linkpicture);

                                                                if (myfbid != friendsid)
                                                                {
                                                                    // The tag page is rescraped before sharing so
                                                                    // Facebook reads the metadata for the new session id
                                                                    // rather than a cached copy.
                                                                    StartCoroutine(UpdateScrape(phpUrl + "/" + tagojyafile + "?" + "id=" + sessionID
                                                                 , delegate (string myReturnValue5)
                                                                 {
                                                                     if (myReturnValue5.Contains("success"))
                                                                     {

                                                                         // toId is the friend's column-1 value from row t,
                                                                         // and the link points at the tag page, whose
                                                                         // metadata supplies the picture.
                                                                         FB.FeedShare(
                                                                             toId: tags,
                                                                             link: new Uri(phpUrl + "/" + tagojyafile + "?" + "id=" + sessionID),
                                                                             linkName: message,
                                                                             linkCaption: "",
                                                                             linkDescription: "",
                                                                             picture: null,
                                                                             mediaSource: "",
                                                                             callback: ShareCallback
                                                                         );
                                                                     }
                                                                     else
                                                                     {
                                                                         progresschall.SetActive(true);
                                                                         progresschall.GetComponentInChildren<Text>().text = "Failed to scrape";
                                                                         Invoke("closeprogress", 3.0f);
                                                                     }
                                                                 }));

                                                                }
                                                                else
                                                                {

                                                                    StartCoroutine(UpdateScrape(phpUrl + "/" + tagojyafile + "?" + "id=" + sessionID
                                                                 , delegate (string myReturnValue5)
                                                                 {
                                                                     if (myReturnValue5.Contains("success"))
                                                                     {
                                                                         // The celebration share passes the title, the
                                                                         // description and the uploaded picture's address
                                                                         // directly.
                                                                         FB.ShareLink(
                                                                         new Uri( phpUrl + "/" + tagojyafile + "?" + "id=" + sessionID),
                                                                         celebTitle,
                                                                         celebDescription,
                                                                         new Uri(photoURL),
                                                                         ShareCallback
                                                                     );

                                                                     }
                                                                     else
                                                                     {
                                                                         progresschall.SetActive(true);
                                                                         progresschall.GetComponentInChildren<Text>().text = "Failed to scrape";
                                                                         Invoke("closeprogress", 3.0f);
                                                                     }
                                                                 }));
                                                                }

                                                            }
                                                            else
                                                            {
                                                                // Upload failure: the panel shows the returned error
                                                                // text and closeprogress hides it 3 seconds later.
                                                                progresschall.SetActive(true);
                                                                progresschall.GetComponentInChildren<Text>().text = "Failed to upload img\n" + myReturnValue4;
                                                                Invoke("closeprogress", 3.0f);
                                                            }


                                                        }));
                                                }));
                                            }));
                                        }
                                    }
                                    else if (myReturnValue3 == "askbonus")
                                    {
                                        // The bonus request goes to the friend's id, and the busy
                                        // flag is cleared here only when bonusNamesDict holds
                                        // exactly one entry.
                                        askbonus.askbonusreq2(tags);
                                        if (fbset.bonusNamesDict.Count == 1)
                                        {
                                            butChallAct = false;
                                        }
                                    }
                                    else if (myReturnValue3 == "sendbonus")
                                    {
                                        sendbonus.sendbonusreq2(tags);
                                        if (fbset.bonusNamesDict.Count == 1)
                                        {
                                            butChallAct = false;
                                        }
                                    }
                                    else
                                    {
                                        // Any panel result other than the three handled strings
                                        // ends the flow by clearing the busy flag.
                                        butChallAct = false;
                                    }

                                }));
                    }));

                }
            }));
        }
        else
        {
            // An i of -1 means the player has no row on this level; the message stays for 3
            // seconds before closeprogress hides it.
            progresschall.SetActive(true);
            progresschall.GetComponentInChildren<Text>().text = "You have no score on this level";
            Invoke("closeprogress", 3.0f);
        }
    }
    /// <summary>
    /// Challenge or celebration through Graph API calls only. After the same picture and panel
    /// steps as postChallenge1, it uploads the PNG to /me/photos, reads the new photo's id, then
    /// fetches its source and link. A challenge is then posted to /me/feed tagging the friend with
    /// the photo attached, and a celebration is posted as a games.celebrate action whose og:image
    /// is that photo source.
    /// </summary>
    private void postChallenge3(int t, int i)
    {
              
        if (i != -1)
        {
            string myfbid = andyfunc.getTable(ogscores.listOrderLevel, 8, i, 1) as string;
            string friendsid = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 1) as string;

            bool starsright = false;

            int nscore = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, i, 3));
            int nscoref = System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, t, 3));
            string istrf = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 2) as string;

            string nformatlevel = andyfunc.getItem(andyfunc.getTable(ogscores.listOrderLevel, 8, i, 6).ToString(), "level", 1);
            nformatlevel = fbset.levelsToWorld(nformatlevel);

            if (nscore > nscoref)
            {
                message = "I BEAT YOU " + andyfunc.getItem(istrf, " ", 0) + " !";
                starsright = false;
            }
            else
            {
                message = "I AM AFTER YOU " + andyfunc.getItem(istrf, " ", 0) + " !";
                starsright = true;
            }

            place = fbset.fbPageID;

            tags = andyfunc.getTable(ogscores.listOrderLevel, 8, t, 1) as string;
            link = "http://leaderboard-games.example";
            linkcaption = "Valnotix Leaderboard for Unity";
            linkdescription = "The most complete facebook leaderboard solution. www.leaderboard-info.example";
            linkname = "Valnotix Leaderboard";
            linkpicture = string.Empty;

            // celebUrl is a fixed address on this path and becomes og:url of the celebration
            // object.
            celebUrl = "http://leaderboard-games.example";
            celebTitle = "Valnotix Celebrate Level";
            celebDescription = "I completed the level " + nformatlevel + " with Score " + nscore;

            string textPanelAux;
            int typepanel;

            if (myfbid == friendsid)
            {
                textPanelAux = celebTitle + "\n" + celebDescription;
                typepanel = 2;
            }
            else
            {
                textPanelAux = message;
                typepanel = 1;
            }

            string fbuserIdUse;
            string fbfriendIdUse;


            if (myfbid != friendsid)
            {
                fbuserIdUse = myfbid;
                fbfriendIdUse = friendsid;
                progresschall.GetComponentInChildren<Text>().text = "Posting Challenge...";
            }
            else
            {
                fbuserIdUse = null;
                fbfriendIdUse = null;
                progresschall.GetComponentInChildren<Text>().text = "Posting Celebrate...";
            }



            progresschall.SetActive(true);



            StartCoroutine(fbimageget.downloadChall2(fbuserIdUse
            , delegate (Sprite myReturnValue)
            {

                progresschall.SetActive(false);
                if (myReturnValue == null && fbfriendIdUse != null)
                {
                    //failed to download img
                }
                else
                {
                    userSpriteTo = myReturnValue;
                    StartCoroutine(fbimageget.downloadChall2(fbfriendIdUse
                    , delegate (Sprite myReturnValue2)
                    {

                        friendSpriteTo = myReturnValue2;
                        if (myfbid != friendsid)
                        {
                            background4 = mergeimg.AddWatermark2(message, t, i, starsright, friendSpriteTo, userSpriteTo);

                        }
                        else
                        {
                            background4 = imgCelebrateOG;

                        }

                        StartCoroutine(fbset.genPanelAux(typepanel, textPanelAux, background4
                                , delegate (string myReturnValue3)
                                {
                                    if (myReturnValue3 == "ok")
                                    {

                                        if (i != -1)
                                        {

                                            progresschall.SetActive(true);

                                            // The PNG bytes are sent as multipart form data under
                                            // the "image" field of the photo upload.
                                            byte[] imagePNG = background4.EncodeToPNG();


                                            WWWForm formData = new WWWForm();

                                            formData.AddBinaryData("image", imagePNG, "ojyapost.png");

                                            Dictionary<string, string> queryPhotoDict = new Dictionary<string, string>();
                                            // no_story=true asks Graph not to create its own feed
                                            // story for the upload, leaving the later feed post or
                                            // celebrate action as the visible post.
                                            queryPhotoDict["no_story"] = "true";
                                            queryPhotoDict["user_generated"] = "true";
                                            // dictToString turns the two flags into the query text
                                            // appended to /me/photos.
                                            string queryPhoto = andyfunc.dictToString( queryPhotoDict);


                                            FB.API("/me/photos?" + queryPhoto, HttpMethod.POST
                                                , (IGraphResult result) =>
                                                {
                                                    // On a Graph error the user is told to connect and
                                                    // the flags are cleared, which ends the flow.
                                                    if (result.Error != null && result.RawResult.Contains(string.Empty))
                                                    {

                                                        fbset.comPanelOpen("Connect to internet to post", 0);
                                                        progresschall.SetActive(false);
                                                        butChallAct = false;
                                                    }
                                                    else
                                                    {
                                                        string resultPhoto = result.RawResult;


                                                        Debug.Log("Post PhotoID: " + resultPhoto);

                                                        // The photo id is pulled out of the raw JSON reply
                                                        // by jsonParseTo keyed on "\"id\"" and is kept in
                                                        // object_attachment for the feed post.
                                                        string photoID = andyfunc.jsonParseTo(resultPhoto, string.Empty, string.Empty, 0, string.Empty, 0, "\"id\"", 1);
                                                        object_attachment = photoID;
                                                        Debug.Log("Post PhotoID: " + photoID);

                                                        // A second request reads the photo's source (the
                                                        // image address) and link (the photo page) by id.
                                                        FB.API("/" + photoID + "?fields=source,link", HttpMethod.GET, (IGraphResult result2) =>
                                                        {
                                                            string resultFields = result2.RawResult;
                                                            // Removing backslashes undoes JSON-escaped slashes
                                                            // before parsing, so "a\/b\/c.jpg" becomes
                                                            // "a/b/c.jpg".
                                                            resultFields = resultFields.Replace(@"\", string.Empty);

                                                            string photoSourceURL = andyfunc.jsonParseTo(resultFields, string.Empty, string.Empty, 0, string.Empty, 0, "\"source\"", 1);

                                                            linkpicture = andyfunc.jsonParseTo(resultFields, string.Empty, string.Empty, 0, string.Empty, 0, "\"link\"", 1);
                                                            Debug.Log("photo source: " + photoSourceURL + "  photolink: " + linkpicture);

                                                            if (myfbid != friendsid)
                                                            {
                                                                // A challenge becomes a feed post that tags the
                                                                // friend's id, names fbset.fbPageID as place and
                                                                // attaches the uploaded photo.
                                                                var publishPhotoDict = new Dictionary<string, string>()
                                                                                                {

                                                                                                    { "tags", tags },
                                                                                                    { "place", place },
                                                                                                    { "object_attachment", object_attachment }
                                                                                                };

                                                                FB.API("/me/feed", HttpMethod.POST, delegate (IGraphResult result3)
                                                                {

                                                                    Debug.Log(result3.RawResult);
                                                                    // The busy flag and panel are reset as soon as Graph
                                                                    // answers; a reply containing "\"id\"" is only
                                                                    // logged as success.
                                                                    butChallAct = false;
                                                                    progresschall.SetActive(false);
                                                                    if (result3.RawResult.Contains("\"id\""))
                                                                    {
                                                                        Debug.Log("Contains ID");
                                                                    }
                                                                }, publishPhotoDict
                                                                    );
                                                            }
                                                            else
                                                            {
                                                                // These Open Graph properties describe the
                                                                // celebration object; photoSourceURL from the
                                                                // previous request becomes og:image.
                                                                var publishPhotoDict = new Dictionary<string, string>()
                                                                {
                                                                    { "fb:app_id" , fbset.fbAppID },
                                                                    { "og:type"   , "games.victory" },
                                                                    { "og:url"    , celebUrl },
                                                                    { "og:title"  , celebTitle },
                                                                    { "og:description" , celebDescription },
                                                                    { "og:image"  , photoSourceURL }
                                                                };
                                                                //https://developers.facebook.com/docs/sharing/best-practices#metadata
                                                                var publishPhotoDict2 = new Dictionary<string, string>()
                                                                {
                                                                { "victory" , andyfunc.dictToOGobj(publishPhotoDict)},
                                                                { "fb:explicitly_shared" , "true" }
                                                                };

                                                                Debug.Log("*** POST CHAL Dict: " + andyfunc.dictToOGobj(publishPhotoDict));

                                                                // The properties are serialized by dictToOGobj into
                                                                // the "victory" field and posted with
                                                                // fb:explicitly_shared=true as a games.celebrate
                                                                // action.
                                                                FB.API("/me/games.celebrate", HttpMethod.POST, delegate (IGraphResult result3)
                                                                {

                                                                    Debug.Log(result3.RawResult);
                                                                    butChallAct = false;
                                                                    progresschall.SetActive(false);
                                                                    if (result3.RawResult.Contains("\"id\""))
                                                                    {
                                                                        Debug.Log("Contains ID");
                                                                    }
                                                                }, publishPhotoDict2
                                                                    );

                                                            }


                                                        });
                                                    }



                                                }
                                                , formData
                                                );



                                        }
                                    }
                                    else if (myReturnValue3 == "askbonus")
                                    {
                                        // The bonus request goes to the friend's id; the flag is
                                        // cleared only when bonusNamesDict holds exactly one
                                        // entry.
                                        askbonus.askbonusreq2(tags);
                                        if (fbset.bonusNamesDict.Count == 1)
                                        {
                                            butChallAct = false;
                                        }
                                    }
                                    else if (myReturnValue3 == "sendbonus")
                                    {
                                        sendbonus.sendbonusreq2(tags);
                                        if (fbset.bonusNamesDict.Count == 1)
                                        {
                                            butChallAct = false;
                                        }
                                    }
                                    else
                                    {
                                        butChallAct = false;
                                    }

                                }));
                    }));

                }
            }));


        }
        else
        {
            // An i of -1 means no row for the player on this level; the message stays 3 seconds.
            progresschall.SetActive(true);
            progresschall.GetComponentInChildren<Text>().text = "You have no score on this level";
            Invoke("closeprogress", 3.0f);
        }
    }


    /// <summary>
    /// Called by name through Invoke 3 seconds after an error message, which keeps the message
    /// visible that long; renaming it breaks those Invoke strings.
    /// </summary>
    void closeprogress()
    {
        butChallAct = false;
        progresschall.SetActive(false);
    }
    /// <summary>
    /// Runs when the share dialog closes. The flag and panel are reset before looking at the
    /// result, so every outcome ends the flow; it then logs a cancel or error, a post id, or plain
    /// success.
    /// </summary>
    void ShareCallback(IShareResult result)
    {
        butChallAct = false;
        progresschall.SetActive(false);
           if (result.Cancelled || !String.IsNullOrEmpty(result.Error))
            {
                Debug.Log("ShareLink Error: " + result.Error);
            }
            else if (!String.IsNullOrEmpty(result.PostId))
            {
                // Print post identifier of the shared content
                Debug.Log(result.PostId);
            }
            else
            {
                // Share succeeded without postID
                Debug.Log("ShareLink success!");
            }
     
    }
    /// <summary>
    /// Writes the whole file to the FTP request stream, then keeps the stream open until the server
    /// reports more than 250000 bytes for the target and 2 more seconds have passed. Only after
    /// that is the stream closed and true reported.
    /// </summary>
    IEnumerator ftpUpLoadImage2(byte[] fileData, string target, Action<bool> callback)
    {

        FtpWebRequest req = (FtpWebRequest)WebRequest.Create(pathftp + target);

        req.UseBinary = true;
        req.Method = WebRequestMethods.Ftp.UploadFile;
        req.Credentials = new NetworkCredential(useridftp, passftp);
        req.ContentLength = fileData.Length;

        Stream reqStream = req.GetRequestStream();
        reqStream.Write(fileData, 0, fileData.Length);


        // WaitUntil evaluates the condition once per frame, and each check sends a new synchronous
        // SIZE request through ftpFileSize.
        yield return new WaitUntil(() => (ftpFileSize(pathftp + target, useridftp, passftp) > 250000));
        yield return new WaitForSeconds(2);

        reqStream.Close();

        callback(true);
    }

    /// <summary>
    /// Synchronous FTP SIZE request for a full address. Any exception is logged and returns 1,
    /// which keeps a "&gt; 250000" wait going.
    /// </summary>
    long ftpFileSize(string FTPFullFileName, string UserName, string Password)
    {
        try
        {
            UnityEngine.Debug.Log("Checking ftpFileSize Yield");
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create(FTPFullFileName);
            req.Method = WebRequestMethods.Ftp.GetFileSize;
            req.UseBinary = true;
            req.Credentials = new NetworkCredential(UserName, Password);

            FtpWebResponse response = (FtpWebResponse)req.GetResponse();

            Stream responseStream = response.GetResponseStream();
            long size = response.ContentLength;

            // Set after any successful size reply, whatever the size.
            uploadfinished = true;
            responseStream.Close();
            response.Close();
            return size;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log("** error exception filesize:" + e.Message);
            return 1;
        }
    }

    /// <summary>
    /// Posts the current access token to the Graph root with scrape=true for the given address, so
    /// Facebook rereads that page's metadata. It then waits 2 seconds and reports "success :" plus
    /// the reply, or "error :" plus the error; callers test for "success".
    /// </summary>
    IEnumerator UpdateScrape(String idurl, Action<String> callback)
    {
        WWWForm formData = new WWWForm();
        // Needs a logged-in Facebook session, because CurrentAccessToken is dereferenced without a
        // check.
        formData.AddField("access_token", AccessToken.CurrentAccessToken.TokenString);
        // EscapeUriString encodes characters such as spaces but leaves '?' and '=' as they are, so
        // the tag page's own "?id=" part is kept as written inside the id value.
        string pathstring = "https://graph.facebook.com/?id=" + Uri.EscapeUriString(idurl) + "&scrape=true";

        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(pathstring, formData);
        yield return www.Send();

        string response;
        // Both network and HTTP errors count as failure, and each outcome is also shown through
        // fbset.comPanelOpen.
        if (www.isNetworkError || www.isHttpError)
        {
            UnityEngine.Debug.Log(www.error);
            response = "error :" + www.error;
            fbset.comPanelOpen("error:" + www.error, 0);
        }
        else
        {
            UnityEngine.Debug.Log("UpdateScrape resp: " + www.downloadHandler.text);
            fbset.comPanelOpen("scraped success", 0);
            response = "success :" + www.downloadHandler.text;
        }

        // The 2-second pause runs on both outcomes, before the caller's share or error step.
        yield return new WaitForSeconds(2);
        callback(response);
    }




    /// <summary>
    /// Synchronous FTP delete; target is appended directly to pathftp, so it must be relative to
    /// that address.
    /// </summary>
    void deleteFile(string target)
    {



        FtpWebRequest req2 = (FtpWebRequest)WebRequest.Create(pathftp + target);
        req2.UseBinary = true;
        req2.Method = WebRequestMethods.Ftp.DeleteFile;
        req2.Credentials = new NetworkCredential(useridftp, passftp);


        FtpWebResponse response2 = (FtpWebResponse)req2.GetResponse();

        Stream responseStream = response2.GetResponseStream();
        StreamReader reader = new StreamReader(responseStream);
        UnityEngine.Debug.Log("ftpDeleresponse: " + reader);




    }

    /// <summary>
    /// When exec is true, it lists the pathftp directory, deletes each entry whose name contains
    /// the current fbuserid, then reports true. When exec is false it lists and deletes nothing,
    /// waits one frame and reports false.
    /// </summary>
    IEnumerator ftpDeleteFiles(bool exec, Action<bool> callback)
    {
        if (exec)
        {

            bool finished = false;

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(pathftp);
            request.Method = WebRequestMethods.Ftp.ListDirectory;
            request.Credentials = new NetworkCredential(useridftp, passftp);

            FtpWebResponse response = (FtpWebResponse)request.GetResponse();

            Stream responseStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(responseStream);

            List<string> directories = new List<string>();
            string line = reader.ReadLine();
            // Reading stops at the end of the listing or at the first empty line, whichever comes
            // first.
            while (!string.IsNullOrEmpty(line))
            {
                directories.Add(line);
                line = reader.ReadLine();
            }
            reader.Close();


            for (int i = 0; i <= directories.Count - 1; i++)
            {
                if (directories[i].Contains(ogscores.fbuserid))
                {
                    // The text up to and including the first '/' is removed, so
                    // "dir/chall-42-7.jpg" becomes "chall-42-7.jpg"; a name without '/' gives
                    // IndexOf -1, removes nothing and stays as it is.
                    string temp0 = directories[i].Remove(0, directories[i].IndexOf("/") + 1);
                    UnityEngine.Debug.Log("filenames in FTP: " + temp0);
                    deleteFile(temp0);
                    if (i == directories.Count)
                    {
                        finished = true;
                    }
                }
            }

            finished = true;
            response.Close();

            // The listing and the deletes run synchronously within this frame, before the
            // callback.
            yield return new WaitUntil(() => (finished == true));
            callback(true);
        }
        else
        {
            // The one-frame wait means the caller's callback always runs in a later frame, never
            // during StartCoroutine.
            yield return null;
            callback(false);
        }







    }
    /// <summary>
    /// Starts an asynchronous FTP STOR of the bytes to the full address and stores the WebClient in
    /// client so the timeout can cancel it. The outcome arrives only through the static
    /// UploadDataCallback writing uploadImgResponse.
    /// </summary>
    void UploadFileInBackground(string address, string fileName, byte[] imagechall)
    {
        UnityEngine.Debug.Log("uploading file to: " + address + " userid:" + useridftp);
        client = new WebClient();
        Uri uri = new Uri(address);
        string method = "STOR";


        client.Credentials = new NetworkCredential(useridftp, passftp);
        // The handler is static and reports through the static uploadImgResponse, so only one
        // upload can be tracked at a time.
        client.UploadDataCompleted += new UploadDataCompletedEventHandler(UploadDataCallback);
        client.UploadDataAsync(uri, method, imagechall);

    }
    /// <summary>
    /// Expects an AutoResetEvent as UserState and sets it in finally, so a thread waiting on it is
    /// released even when reading e.Result throws for a failed upload; afterwards it records
    /// "success :" without the reply text.
    /// </summary>
    private void UploadDataCallback2(object sender, UploadDataCompletedEventArgs e)
    {
        UnityEngine.Debug.Log("File upload is complete response");

        System.Threading.AutoResetEvent waiter = (System.Threading.AutoResetEvent)e.UserState;

        try
        {

            string response = System.Text.Encoding.UTF8.GetString(e.Result);
            UnityEngine.Debug.Log("File upload is complete response" + response);

        }
        finally
        {
            waiter.Set();
        }
        uploadImgResponse = "success :";
    }

    /// <summary>
    /// Turns the completion event into the "error :" or "success :" string that ftpUpLoadImage
    /// waits for.
    /// </summary>
    private static void UploadDataCallback(object sender, UploadDataCompletedEventArgs e)
    {
        if (e.Error != null)
        {
            UnityEngine.Debug.Log("UploadData Error: " + e.Error);
            uploadImgResponse = "error :" + e.Error;
        }
        else
        {
            string response = System.Text.Encoding.UTF8.GetString(e.Result);
            UnityEngine.Debug.Log("UploadData Success: " + response);
            uploadImgResponse = "success :" + response;
        }
    }
    /// <summary>
    /// Logs progress with UserState read as a string; a null UserState prints as empty text.
    /// </summary>
    private void UploadProgressCallback(System.Object sender, UploadProgressChangedEventArgs e)
    {
        UnityEngine.Debug.Log((string)e.UserState + " uploaded " + e.BytesSent + " of " + e.TotalBytesToSend
            + " bytes." + e.ProgressPercentage + " % completed");
    }

    /// <summary>
    /// Clears the shared result, starts the background STOR and an 18-second timeout, waits at
    /// least one second, then waits until uploadImgResponse is set by the completion handler or the
    /// timeout, and hands that string to the callback.
    /// </summary>
    IEnumerator ftpUpLoadImage(string address, string fileName, byte[] image, Action<string> callback)
    {

        UnityEngine.Debug.Log("Image to upload address: " + address + fileName + "  userid: " + useridftp);
        // The result is cleared before the upload starts, so the wait below cannot end on a
        // previous upload's answer.
        uploadfinished = false;
        uploadImgResponse = null;
        UploadFileInBackground(address + fileName, fileName, image);

        float waitTime = 18;
        coroutine = TimeoutUnblock(string.Empty, waitTime, delegate (string myCallback) {
            UnityEngine.Debug.Log("TimeoutUnlock in-COROUTINE after " + waitTime + " sec");
            if (myCallback == "cancel")
            {
                uploadImgResponse = "error timeout";
                // The timeout writes "error timeout" and cancels the WebClient held in client.
                client.CancelAsync();
            }
        });

        StartCoroutine(coroutine);
        yield return new WaitForSeconds(1);

            yield return new WaitUntil(() => (uploadImgResponse != null));



        UnityEngine.Debug.Log("File upload is complete.:" + uploadImgResponse);
        // Stopping the timeout keeps it from firing later and cancelling whatever WebClient client
        // holds by then.
        StopCoroutine(coroutine);
        callback(uploadImgResponse);
    }

    /// <summary>
    /// Waits the given seconds, then calls back with "cancel"; graphPath is not read.
    /// </summary>
    IEnumerator TimeoutUnblock(string graphPath, float waitTime, Action<string> callback)
    {
        yield return new WaitForSeconds(waitTime);
        UnityEngine.Debug.Log("TimeoutUnlock yield " + waitTime + " sec");
        callback("cancel");
    }
    /// <summary>
    /// Uploads with UnityWebRequest.Put to an ftp address built from the stored user and password.
    /// The result goes into uploadImgResponse and the callback, after at least one second and once
    /// the request is done.
    /// </summary>
    IEnumerator ftpUpLoadImage2(string address, string fileName, byte[] image, Action<string> callback)
    {

        address = andyfunc.getItem(address, "ftp://", 1);

        // fullpath carries the user and password inside the URL; shownpath names the same place
        // without them and is the only form written to the log and panel.
        string fullpath = "ftp://" + useridftp + ":" + passftp + "@" + address + fileName;
        string shownpath = "ftp://" + address + fileName;
        UnityEngine.Debug.Log("ftpUpLoadImage: " + shownpath);
        UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Put(fullpath, image);

        yield return www.Send();
        // Only a network error counts as failure here; any other reply is recorded with the
        // "success :" prefix.
        if (www.isNetworkError)

        {
            UnityEngine.Debug.Log(www.error);
            uploadImgResponse = "error :" + www.error;
            progresschall.GetComponentInChildren<Text>().text = "Failed to Upload img\n" + www.error + "\n" + shownpath;
        }
        else
        {
            UnityEngine.Debug.Log("webCallGen Upload success: " + www.downloadHandler.text);
            uploadImgResponse = "success :" + www.downloadHandler.text;
        }

        yield return new WaitForSeconds(1);
        yield return new WaitUntil(() => (www.isDone));
        callback(uploadImgResponse);
    }


    /// <summary>
    /// Returns Base64 of "username:password" encoded as ISO-8859-1, the value form of HTTP Basic
    /// authentication without the "Basic " prefix; "a" and "b" give "a:b", bytes 61 3A 62, and so
    /// "YTpi".
    /// </summary>
    string authenticate(string username, string password)
    {
        //credentials
        string svcCredentials = username + ":" + password;
        svcCredentials = System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(svcCredentials));
        return svcCredentials;
    }
}
