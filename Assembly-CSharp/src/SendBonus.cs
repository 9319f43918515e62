using System.Collections.Generic;
using UnityEngine;
using Facebook.Unity;


/// <summary>
/// Sends a bonus with an app request to one friend (paneltag), the send side of AskBonus.
/// </summary>
public class SendBonus : MonoBehaviour {
    public FacebookSettingsEditor facebookset;
    public AskBonus askbonus;
    public VelnefenFile andyfile;
    public selectbonus selectbonusitem;

    OGActionType actionTypeBonus;
    string paneltag;

    public void sendbonusreq2(string tags) {
        paneltag = tags;

        if (facebookset.bonusNamesDict.Count == 1)
        {
            askbonus.typebonusInt = 1;
            sendbonusreq2B();
        }
        else
        {
            selectbonusitem.designBonusPanel();
            facebookset.selectBonusAction = "send";
        }
    }

    /// <summary>
    /// Sends the type that the selection stored in askbonus.typebonusInt, as data "/getbonus/<type>".
    /// </summary>
    public void sendbonusreq2B() {

        if (!(facebookset.fbObjectID.Length == 0))
        {
            actionTypeBonus = OGActionType.SEND;
        }
        else
        {
            actionTypeBonus = OGActionType.TURN;
        }

        selectbonusitem.closeBonusSelectPanel();

        string[] tosendtags = { paneltag };

        FB.AppRequest(message: "Here Is A " + facebookset.bonusNamesDict[askbonus.typebonusInt] + " For You",
                      actionType: actionTypeBonus,
                      objectId: facebookset.fbObjectID,
                      to: tosendtags,
                      data: "/getbonus/" + askbonus.typebonusInt,
                      title: "Send " + facebookset.bonusNamesDict[askbonus.typebonusInt],
                      callback: delegate (IAppRequestResult result)
                      {
                          Debug.Log(result.RawResult);

                          if ((result.Error != null) && (result.RawResult.Contains("\"error\"")))
                          {
                              facebookset.comPanelOpen("Connect to internet to post",0);
                          }
                      });
    }

    /// <summary>
    /// Removes one entry of each given type from the inventory and saves it.
    /// </summary>
    public void removeItemInv(List<int> types) {
        foreach (int type in types)
        {
            facebookset.getbonusinventory.Remove(type.ToString());
        }
        andyfile.SaveBonusInventory();
    }
}
