/*
 * Downloads Facebook Graph profile pictures as Sprites and caches them in velnefenList2, which
 * other code reads through getImagefrom. updateVelnefenList2 marks an id in tempImg while its
 * download runs, and downloadImg removes the mark when done, so tempImg.Count is the number of
 * downloads in flight. imagesLoaded and imagesLoaded2 wait on that count before saving the cache
 * with andyfile. The remaining coroutines fetch one picture and pass it straight to a callback
 * instead of caching it. A timeout in imagesLoaded reloads the saved cache and makes downloadImg
 * skip ids already present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// WebClient whose requests time out after 10000 ms (10 seconds).
/// </summary>
class WebClientWithTimeout : WebClient
{
    protected override WebRequest GetWebRequest(Uri address)
    {
        var result = base.GetWebRequest(address);
        result.Timeout = 10000;
        return result;
    }
}

public class fbImagesGet : MonoBehaviour
{
    // variables
    //------------------------*
    public List<object> velnefenList2;
    public VelnefenFunc andyfunc;
    public VelnefenFile andyfile;
    public FacebookSettingsEditor fbset;
    public GameObject progresschall;
    public PostChallenge postchallenge;
    bool imgexists = false;
    /// <summary>
    /// Ids with a download in flight; the value is only a marker.
    /// </summary>
    public Dictionary<string, string> tempImg = new Dictionary<string, string>(); // store downloads in background
    private string imgUrl1;
    private string imgUrl2;
    private string imgUrl2b;
    private string imgUrl3;
    private Image fbImage;
    private Sprite retsprite;
    public Sprite challsprite;
    int counter1;
    bool stoploadingimg = false;
    bool isoffline = false;

    //------------------------*

    // start
    //------------------------*
    void Start()
    {
        velnefenList2 = new List<object>();
        tempImg = new Dictionary<string, string>();
        tempImg.Clear();
        // A picture URL is imgUrl1 + user id + imgUrl2 (100x100) or imgUrl2b (200x200).
        imgUrl1 = "https://graph.facebook.com/"; // redirect=1 is redirect message to the link https://developers.facebook.com/docs/reference/api/    
        imgUrl2 = "/picture?type=square&redirect=1&height=100&width=100&.jpg";
        imgUrl2b = "/picture?type=square&redirect=1&height=200&width=200&.jpg";
    }

    // update velnefenList2    
    public void updateVelnefenList2(string iduser)
    {
        // An id already pending is not requested a second time.
        if (tempImg.ContainsKey(iduser))
        {
        }
        else
        {

            imgexists = false;
            tempImg[iduser] = "exists";


            // imgUrl3 is a shared field; the coroutine started below reads it in its first step,
            // which Unity runs inside StartCoroutine, so the next call's overwrite does not change
            // this request.
            imgUrl3 = imgUrl1 + iduser + imgUrl2;

            // velnefenList2 is read as rows of 2: column 1 is the user id, column 2 its Sprite.
            for (int i = 0; i < andyfunc.noItemsTable(velnefenList2, 2); i++)
            {
                if (andyfunc.getTable(velnefenList2, 2, i, 1) as string == iduser)
                {
                    Debug.Log("EXISTS IMAGE USER:" + andyfunc.getTable(velnefenList2, 2, i, 1) + "   WITH:   " + iduser);
                    imgexists = true;
                    // Already cached: the pending mark is dropped at once so waiters are not held.
                    tempImg.Remove(iduser);
                }
            }

            if (!imgexists)
            {                
                StartCoroutine(downloadImg(iduser, (myReturnValue) => { }));
            }
        }
    }


    bool userExists(string iduser)
    {
        if (isoffline == true)
        {
            Debug.Log("IS OFFLINE checking");
            bool imgexists = false;
            for (int i = 0; i < andyfunc.noItemsTable(velnefenList2, 2); i++)
            {                
                if (andyfunc.getTable(velnefenList2, 2, i, 1) as string == iduser)
                {
                    Debug.Log("EXISTS IMAGE USER:" + andyfunc.getTable(velnefenList2, 2, i, 1) + "   WITH:   " + iduser);
                    imgexists = true;
                    break;
                }
            }
            return imgexists;
        }
        else {
            Debug.Log("IS ONLINE not checking");
            return false;
        }
    }

    IEnumerator downloadImg(string iduser, System.Action<bool> callback)
    {

        WWW www = new WWW(imgUrl3);

        yield return www;

        Texture2D texture = www.texture;
        Sprite fbImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));

        // On a failed request nothing is cached, yet the pending mark is still removed and the
        // callback still runs, so waiters are released either way.
        if (fbImage != null && string.IsNullOrEmpty(www.error))
        {
            // userExists scans the cache only after imagesLoaded has timed out; before that it
            // returns false without scanning.
            if (!stoploadingimg && userExists(iduser) == false) // add images if not loading or in background
            {
                velnefenList2.Add(iduser);
                velnefenList2.Add(fbImage);
                // The cache file is saved after each picture added here.
                andyfile.SaveFBImages();
            }
        }
        tempImg.Remove(iduser);

        callback(true);
    }

    /// <summary>
    /// Like downloadImg but appends with no duplicate check and no save; imagesLoaded2
    /// saves once at the end.
    /// </summary>
    IEnumerator downloadImg2(string iduser, System.Action<bool> callback)
    {

        // Reads imgUrl3 as last set by a URL-building call, as downloadImg does.
        WWW www = new WWW(imgUrl3);

        yield return www;

        print("stoploadingImg: "+stoploadingimg);
        
        Texture2D texture = www.texture;
        Sprite fbImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        if (fbImage != null && string.IsNullOrEmpty(www.error))
        {
            velnefenList2.Add(iduser);
            velnefenList2.Add(fbImage);
        }    
        tempImg.Remove(iduser);

        callback(true);
    }

    public IEnumerator imagesLoaded2(System.Action<bool> callback)
    {

        // Waits until no download is pending, then saves the cache once.
        yield return new WaitUntil(() => tempImg.Count == 0);

        andyfile.SaveFBImages();

        print("** * imagesLoaded velnefenList2: " + velnefenList2.Count);

        callback(true);
    }

    public IEnumerator imagesLoaded(System.Action<bool> callback)
    {

        float timer = 0.0f;
        float timeOut = 15f;
        bool loopcond = true;
        stoploadingimg = false;
        isoffline = false;

        // Polls once a second; timer passes 15 only after the 16th wait, so the timeout comes
        // after about 16 seconds. On timeout the saved cache is loaded and isoffline is set.
        while (loopcond)
        {            
            if (timer > timeOut)
            {
                print("** imagesloaded timeout sec= " + timer);
                andyfile.LoadFBImages();
                stoploadingimg = false;
                isoffline = true;
                loopcond = false;
                timer = 0.0f;
                break;
            }

            if (tempImg.Count == 0)
            {
                loopcond = false;
                print("** imagesloaded sec= "+timer);
                break;
            }

            yield return new WaitForSeconds(1f);
            timer += 1f;

        }        

        // Passes at once after either exit from the loop.
        yield return new WaitUntil(() => tempImg.Count == 0 || loopcond == false);

        // The callback runs before downloads still pending after a timeout finish; those are
        // waited for below, and the cache is saved again when they end.
        callback(true);

        if (tempImg.Count != 0)
        {
            yield return new WaitUntil(() => tempImg.Count == 0);            
            andyfile.SaveFBImages();
            stoploadingimg = false;
            print("** * imagesLoaded in background with timeout velnefenList2: " + velnefenList2.Count);
        } else
        {            
            andyfile.SaveFBImages();
            stoploadingimg = false;
            print("** * imagesLoaded in foreground w/o timeout velnefenList2: " + velnefenList2.Count);
        }
        
    }

    /// <summary>
    /// Scans every row and returns the Sprite of the last row matching userid, or null if none
    /// matches.
    /// </summary>
    public Sprite getImagefrom(string userid)
    {
        retsprite = null;
        for (int i = 0; i < andyfunc.noItemsTable(velnefenList2, 2); i++)
        {
            if (userid == andyfunc.getTable(velnefenList2, 2, i, 1) as string)
            {
                retsprite = andyfunc.getTable(velnefenList2, 2, i, 2) as Sprite;

            }
        }
        return retsprite;
    }

    public IEnumerator downloadChall2(string iduser, System.Action<Sprite> callback)
    {

        if (iduser != null)
        {
            WWW www = null;
            imgUrl3 = imgUrl1 + iduser + imgUrl2b;

            www = new WWW(imgUrl3);

            yield return www;

            // On error the challenge UI is reset, with the progress object hidden and butChallAct
            // cleared so level taps act again, and the callback gets null.
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("error loading img: " + www.error);
                fbset.comPanelOpen("Connect to internet to post");

                progresschall.SetActive(false);
                postchallenge.butChallAct = false;
                callback(null);
            }
            else
            {                
                Texture2D texture = www.texture;
                Sprite fbImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));                
                callback(fbImage);
            }
        }
        else
        {
            callback(null);
        }
    }

    public IEnumerator downloadImgUser2(string iduser, System.Action<Sprite> callback)
    {

        if (iduser != null)
        {            
            imgUrl3 = imgUrl1 + iduser + imgUrl2;
            WWW www = new WWW(imgUrl3);
            yield return www;                        
            Texture2D texture = www.texture;
            Sprite fbImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));            
            // The Sprite is built even on error but passed on only when error is empty.
            callback(string.IsNullOrEmpty(www.error) ? fbImage : null);            
        }
        else
        {
            callback(null);
        }
    }

    public IEnumerator downloadImgUser(string iduser, System.Action<Sprite> callback)
    {

        if (iduser != null)
        {
            imgUrl3 = imgUrl1 + iduser + imgUrl2;

            int timer = 0;
            int timeout = 15;

            WWW www = new WWW(imgUrl3);

            var outoftime = false;

            // Waits up to about 16 seconds, checking once a second; on timeout the request is
            // disposed and the callback gets null.
            while (!www.isDone)
            {

                if (timer > timeout)
                {
                    outoftime = true;
                    www.Dispose();
                    break;
                }
                
                yield return new WaitForSeconds(1f);
                timer++;
            }

            yield return new WaitUntil(() => outoftime || www.isDone);
                        
                if (!outoftime)
                {
                    Debug.Log("***ImageUser done loading");
                    Texture2D texture = www.texture;
                    Sprite fbImage = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
                    callback(fbImage);
                }
                else
                {
                    Debug.Log("***ImageUser outoftime");
                    callback(null);
                }         
                        
        }        
        else
        {
            callback(null);
        }
    }
        

        //------------------------*
    }
