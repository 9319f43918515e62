/*
 * Opens the slider panel and sets its title from FacebookSettingsEditor's leaderboard id, or
 * blanks the title when multiple leaderboards are off.
 */
using UnityEngine;
using UnityEngine.UI;

    public class SlidersPanelsc : MonoBehaviour
    {
        public GameObject sliderpanel;

    FacebookSettingsEditor fbset;
    GameObject slidertitletext;

    void Start()
    {
        fbset = GameObject.Find("FacebookSettingsEditor").GetComponent<FacebookSettingsEditor>();
    }

    public void sliderspanelopen()
        {
            sliderpanel.SetActive(true);
        // GameObject.Find skips inactive objects, so if the title sits under the panel it can only
        // be found after the activation above.
        slidertitletext = GameObject.Find("SliderTitleText");
        if (fbset.multileaderboard == true)
        {
            slidertitletext.GetComponent<Text>().text = "Leaderboard " + fbset.OGscoresID;
        }
        else
        {
            slidertitletext.GetComponent<Text>().text = "";
        }
    }
}
