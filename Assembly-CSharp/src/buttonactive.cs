/*
 * Locks or unlocks the menu according to startgam.openpanel, so callers must set that flag before
 * calling clickon.
 */
using UnityEngine;

using UnityEngine.SceneManagement;

using Facebook.Unity;
using UnityEngine.UI;

public class buttonactive : MonoBehaviour {

    public startgamesc startgam;
    public FacebookSettingsEditor fbset;

	void Start () {
	
	}

    public void clickon() {
        // While a panel is open, the communication and login panels are closed and every active
        // button tagged "buttonmenu" is made non-interactive. Otherwise all of them are made
        // interactive again.
        if (startgam.openpanel)
        {

            if (fbset.comPanelOpened == true)
            {
                fbset.comPanelClose();
            }
            if (fbset.loginPanelOpened == true)
            {
                fbset.loginPanelClose();
            }

            GameObject[] objects = GameObject.FindGameObjectsWithTag("buttonmenu");

            for (int i = 0; i < objects.Length; i++)
            {

                objects[i].GetComponent<Button>().interactable = false;

            }
        }
        else
        {
            GameObject[] objects = GameObject.FindGameObjectsWithTag("buttonmenu");

            for (int i = 0; i < objects.Length; i++)
            {

                objects[i].GetComponent<Button>().interactable = true;
            }
        }


    }
}
