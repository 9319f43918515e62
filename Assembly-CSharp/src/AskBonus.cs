/*
 * Sends Facebook app requests asking friends for a bonus, either through the friend picker or to
 * one preset recipient. Each entry point first checks how many bonus kinds exist. With exactly one
 * kind it sends a request for kind 1 at once; otherwise it opens the selection panel and records
 * "ask" or "ask2" in selectBonusAction. The picker path locks the game through the startgam flags
 * and buttonactive.clickon before sending, and unlocks it in every outcome of the request
 * callback. The preset-recipient path changes none of these flags.
 */
using UnityEngine;
using Facebook.Unity;


public class AskBonus : MonoBehaviour {
    public FacebookSettingsEditor facebookset;
    public GiveBonusRend givebonusrend;
    public VelnefenFunc andyfunc;
    public startgamesc startgam;
    public buttonactive buttonactive;

    private string action_type;
    private string requestMessage;
    private string requestData;
    private string requestTitle;
    OGActionType actionTypeBonus;
    public int typebonusInt;
    public GameObject selectbonusCont;
    public selectbonus selectbonusitem;
    string paneltag;
   
    void Start() {

        // These are defaults only; askbonusreqB and askbonusreq2B overwrite all three fields from
        // the chosen bonus before each request.
        requestMessage = "Please, Send Me A Life";
        requestData = "/askbonus/" + (1);
        requestTitle = "Ask Bonus";
    }

    public void askbonusreq()
    {
        // openpanel must be set before clickon, because clickon reads it to decide whether to
        // disable the menu buttons.
        startgam.enemynavmesh = false;
        startgam.openpanel = true;
        buttonactive.clickon();

        // With a single bonus kind there is nothing to choose, so kind 1 is requested directly.
        if (facebookset.bonusNamesDict.Count == 1 )
        {
            typebonusInt = 1;
            askbonusreqB();
        }
        else
        {
            selectbonusitem.designBonusPanel();
            facebookset.selectBonusAction = "ask"; 
        }

     }

    public void askbonusreqB() {

        // ASKFOR is used only when an object id is configured; with an empty id the request falls
        // back to TURN.
        if (!(facebookset.fbObjectID.Length == 0))
        {
            actionTypeBonus = OGActionType.ASKFOR;
        }
        else
        {
            actionTypeBonus = OGActionType.TURN;
        }

        selectbonusitem.closeBonusSelectPanel();


        // typebonusInt is the dictionary key. For kind 2 named "Life", the data is "/askbonus/2",
        // the message "Please, Send Me A Life" and the title "Ask For Life". The data prefix is
        // what appreqBonus later matches to sort incoming requests.
        requestData = "/askbonus/" + (typebonusInt);
        requestMessage = "Please, Send Me A " + facebookset.bonusNamesDict[typebonusInt];
        requestTitle = "Ask For " + facebookset.bonusNamesDict[typebonusInt];

        // A null recipient list leaves the choice of friends to the request dialog.
        FB.AppRequest(message: requestMessage,
                      actionType: actionTypeBonus,
                      objectId: facebookset.fbObjectID,
                      to: null,
                      data: requestData,
                      title: requestTitle,
                      callback: delegate (IAppRequestResult result)
                      {
                          Debug.Log(result.RawResult);

                          // Both cancellation and failure set Error, so the raw JSON text is
                          // inspected to tell them apart. Every branch ends by restoring the game
                          // and re-enabling the menu buttons.
                          if ((result.Error != null) && (result.RawResult.Contains("\"cancelled\":true")))
                          {
                              startgam.enemynavmesh = true;
                              startgam.openpanel = false;
                              buttonactive.clickon();
                          }
                          else if ((result.Error != null) && (result.RawResult.Contains("\"error\"")))
                          {
                              facebookset.comPanelOpen("Connect to internet to post",0);
                              startgam.enemynavmesh = true;
                              startgam.openpanel = false;
                              buttonactive.clickon();
                          }
                          else
                          {
                              startgam.enemynavmesh = true;
                              startgam.openpanel = false;
                              buttonactive.clickon();
                              if ((andyfunc.lengthSplit(result.RawResult, "\"request\"") <= 1) && (result.RawResult.Contains("\"did_complete\":true")))
                              {
                              }
                          }
                      });
    }

    public void askbonusreq2(string tags) {
        // Kept in a field because askbonusreq2B may run later, after the player picks a bonus in
        // the selection panel.
        paneltag = tags;

      
        // Unlike askbonusreq, this path neither pauses the enemies nor disables the menu buttons.
        if (facebookset.bonusNamesDict.Count == 1)
        {
            typebonusInt = 1;
            askbonusreq2B();
        }

        else
        {
            selectbonusitem.designBonusPanel();
            facebookset.selectBonusAction = "ask2";
        }
      

    }

    public void askbonusreq2B() {

        if (!(facebookset.fbObjectID.Length == 0))
        {
            actionTypeBonus = OGActionType.ASKFOR;
        }
        else
        {
            actionTypeBonus = OGActionType.TURN;
        }

        selectbonusitem.closeBonusSelectPanel();

        // The stored tag is the only recipient, so the request goes to that one user.
        string[] toasktags = { paneltag };

        requestData = "/askbonus/" + (typebonusInt);
        requestMessage = "Please, Send Me A " + facebookset.bonusNamesDict[typebonusInt];
        requestTitle = "Ask For " + facebookset.bonusNamesDict[typebonusInt];

        FB.AppRequest(message: requestMessage,
                      actionType: actionTypeBonus,
                      objectId: facebookset.fbObjectID,
                      to: toasktags,
                      data: requestData,
                      title: requestTitle,
                      callback: delegate (IAppRequestResult result)
                      {
                          Debug.Log(result.RawResult);

                          // Only a failure that is not a cancellation gives feedback; no game
                          // state is restored, because this path changed none.
                          if ((result.Error != null) && (result.RawResult.Contains("\"cancelled\":true")))
                          {
                          }
                          else if ((result.Error != null) && (result.RawResult.Contains("\"error\"")))
                          {
                              facebookset.comPanelOpen("Connect to internet to post",0);
                          }
                          else if ((andyfunc.lengthSplit(result.RawResult, "\"request\"") <= 1) && (result.RawResult.Contains("\"did_complete\":true")))
                          {
                          }

                      });

    }

    public void askbonusClose() {

        // Undoes the lock set by askbonusreq when the player leaves the selection panel without
        // sending.
        startgam.enemynavmesh = true;
        startgam.openpanel = false;
        buttonactive.clickon();
        selectbonusitem.closeBonusSelectPanel();
    }

    public void askbonusClose2()
    {
        // The askbonusreq2 path locked nothing, so closing its panel is all that is needed.
        selectbonusitem.closeBonusSelectPanel();
    }



}
