/*
 * Shows the level slider value in this object's Text and stores it in LocalScores.playlevel, in
 * Start and on each slidelevelset call. The label reads "level" and the number or, when
 * FacebookSettingsEditor uses worlds, the text that levelsToWorld returns for that number.
 */
using UnityEngine;
using UnityEngine.UI;


public class slidelevelsc : MonoBehaviour
{
    public GameObject sliderlevelto;
    FacebookSettingsEditor fbset;

    private Text text;          // Reference to the Text component.


    void Start()
    {
        // fbset is looked up only here, so slidelevelset must not run before Start.
        fbset = GameObject.Find("FacebookSettingsEditor").GetComponent<FacebookSettingsEditor>();
        // Set up the reference.
        text = GetComponent<Text>();

        if (fbset.useWorldsLevels == false)
        {
            text.text = "level  " + sliderlevelto.GetComponent<Slider>().value;
        }
        else
        {
            // Concatenating with an empty string turns the float into text, so 3 becomes "3".
            text.text = fbset.levelsToWorld("" + sliderlevelto.GetComponent<Slider>().value);
        }

        LocalScores.playlevel = System.Convert.ToInt32(sliderlevelto.GetComponent<Slider>().value);
    }

    public void slidelevelset()
    {
        if (fbset.useWorldsLevels == false)
        {
            text.text = "level  " + sliderlevelto.GetComponent<Slider>().value;
        }
        else
        {
            text.text = fbset.levelsToWorld("" + sliderlevelto.GetComponent<Slider>().value);
        }
        LocalScores.playlevel = System.Convert.ToInt32(sliderlevelto.GetComponent<Slider>().value);
    }
}
