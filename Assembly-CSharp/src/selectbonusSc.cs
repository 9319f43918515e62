/*
 * Handles presses on one bonus button made by selectbonus. On release it takes the bonus type from
 * the button name and routes to AskBonus, SendBonus or PostChallenge according to
 * fbset.selectBonusAction. With fbset.pressRemoveItemInv on, a hold longer than pressDuration
 * tints SelectBonusCont and, on release, removes that type from the inventory before closing.
 * Start finds its collaborators by GameObject name, so those objects must exist and be active.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class selectbonusSc : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	VelnefenFunc andyfunc;
	AskBonus askbonus;
	SendBonus sendbonus;
	FacebookSettingsEditor fbset;
	PostChallenge postchallenge;
	VelnefenFile andyfile;

	float timePressed;
	bool isPressed;
	GameObject selectbonusContImg;
	IEnumerator coroutine;
	float pressDuration = 3f;


	void Start(){
		andyfunc = GameObject.Find ("VelnefenFuncs").GetComponent<VelnefenFunc> ();
		askbonus = GameObject.Find ("FacebookScripts").GetComponent<AskBonus> ();
		sendbonus = GameObject.Find ("FacebookScripts").GetComponent<SendBonus> ();
		fbset = GameObject.Find ("FacebookSettingsEditor").GetComponent<FacebookSettingsEditor> ();
		postchallenge = GameObject.Find ("FacebookScripts").GetComponent<PostChallenge> ();
		andyfile = GameObject.Find ("FacebookScripts").GetComponent<VelnefenFile> ();
		selectbonusContImg = GameObject.Find ("SelectBonusCont");
	}

	public virtual void OnPointerDown(PointerEventData ped)
	{
		timePressed = Time.time;
		if (fbset.pressRemoveItemInv) {	
			// The callback runs only if the hold lasts pressDuration (3 s); an earlier release
			// stops the coroutine in OnPointerUp first.
			coroutine = pressedElapseTime((string myCallback) =>
			 {
				selectbonusContImg.transform.GetComponent<Image>().color = new Color32(194,50,194,100);
				isPressed = true;
			});
			StartCoroutine(coroutine);
		}
	}
	public virtual void OnPointerUp(PointerEventData eventData)
	{
		if (fbset.pressRemoveItemInv) {	
		StopCoroutine(coroutine);
		}
		Debug.Log("Pressed for : "+ ((Time.time - timePressed)) +" Seconds");
		Debug.Log ("bonusTypepressed: " + gameObject.name);
		// The number comes from getItem on the button name with "-" and 1, so the bonusType-N
		// names set in selectbonus decide it; Convert.ToInt16 throws on a non-numeric result.
		askbonus.typebonusInt = Convert.ToInt16(andyfunc.getItem (gameObject.name, "-",1));
		// && binds tighter than ||, so this is type 0, or a long press in remove mode. A short
		// press on bonusType-0 therefore closes without sending a request.
		if (askbonus.typebonusInt == 0 || ((Time.time - timePressed)) > pressDuration && fbset.pressRemoveItemInv) {
			if (((Time.time - timePressed)) > pressDuration && fbset.pressRemoveItemInv) {
				sendbonus.removeItemInv (new List<int>(){askbonus.typebonusInt});
			}
			if (fbset.selectBonusAction == "ask") {
				askbonus.askbonusClose ();
			} else {
				postchallenge.butChallAct = false;
				askbonus.askbonusClose2 ();
			}
		} else {
			if (fbset.selectBonusAction == "ask") {
				askbonus.askbonusreqB();
			} else {
				postchallenge.butChallAct = false;
				if (fbset.selectBonusAction == "ask2") {
					askbonus.askbonusreq2B ();
				} else {
					sendbonus.sendbonusreq2B ();
				}
			}
		}
		isPressed = false;
	}

	IEnumerator pressedElapseTime(System.Action<string> callback)
	{
		yield return new WaitForSeconds(pressDuration);
		callback(string.Empty);
	}

}
