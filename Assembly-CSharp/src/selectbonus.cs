/*
 * Shows a panel of bonus buttons, one per entry in fbset.bonusNamesDict plus a trailing
 * bonusType-0 button. Each numbered button is labelled with how many entries of
 * fbset.getbonusinventory match its number. Buttons are found by name, so reopening the panel only
 * refreshes the counts, and closeBonusSelectPanel hides it and clears fbset.selectBonusOpened.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using System.Linq;

public class selectbonus : MonoBehaviour {

	public GameObject BonusButton;
	GameObject newBonusButton;
	GameObject newbonustxt;
	private Vector2 spawnPos;
	public FacebookSettingsEditor fbset;

	bool createdpanel;

	void Start(){
		createdpanel = true;
	}

	public void designBonusPanel() {

		gameObject.SetActive(true);
		fbset.selectBonusOpened = true;
		// Example: five entries plus the extra button give (6/6)*950 = 950 wide.
		float itemsWidth = (((float)fbset.bonusNamesDict.Count + 1) / 6f) * 950f;
		transform.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2 (itemsWidth, 200);
		transform.gameObject.GetComponent<Image>().color = new Color32(194,194,194,173);

		Debug.Log ("width items panel: " + itemsWidth + "  dict count: " + fbset.bonusNamesDict.Count);
		for (int i = 1; i <= fbset.bonusNamesDict.Count; i++) {
		// GameObject.Find sees only active objects, so this check must run after the panel is
		// activated above.
		if (!GameObject.Find ("bonusType-" + i)) {
				// Buttons sit 150 apart: i=1 at x 100, i=2 at x 250.
				spawnPos = new Vector2 (-50 + (i * 150), 0);
				newBonusButton = Instantiate (BonusButton, spawnPos, Quaternion.identity);
				newBonusButton.transform.SetParent(transform.gameObject.transform, false);
				newBonusButton.name = "bonusType-" + i;
				newBonusButton.transform.GetComponent<Image>().sprite = fbset.bonusImgsDict [i];
		}
			int bonusCount = 0;
			for (int j = 0; j < fbset.getbonusinventory.Count; j++) {
				// Convert.ToInt32 throws FormatException on a non-numeric inventory entry.
				if (i == Convert.ToInt32 (fbset.getbonusinventory [j])) {
					bonusCount++;
				}
			}
				GameObject.Find ("bonusType-" + i).GetComponentInChildren<Text>().text = bonusCount.ToString ();
		}
		if (!GameObject.Find ("bonusType-0")) {
			// The bonusType-0 button takes the slot after the last numbered one.
			int i2 = fbset.bonusNamesDict.Count + 1;
			spawnPos = new Vector2 (-50 + (i2 * 150), 0);
			newBonusButton = Instantiate (BonusButton, spawnPos, Quaternion.identity);
			newBonusButton.transform.SetParent(transform.gameObject.transform, false);
			newBonusButton.name = "bonusType-0";
			newBonusButton.transform.GetComponent<Image>().sprite = Resources.Load<Sprite>("ElementsUI/no-button");
		}
	}
	public void closeBonusSelectPanel() {
		gameObject.SetActive(false);
		fbset.selectBonusOpened = false;
	}
}
