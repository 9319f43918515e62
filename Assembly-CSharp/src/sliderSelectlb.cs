/*
 * Maps the leaderboard slider's position, 1 to 7, to a leaderboard name, shows that name in this
 * object's Text and sets it as FacebookSettingsEditor.OGscoresID. Moving the slider also empties
 * LocalScores.localScoresList and clears OGScores.scoresToPost; Start only sets the name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class sliderSelectlb : MonoBehaviour
{
    public GameObject sliderleadbto;
    public FacebookSettingsEditor fbset;
    public LocalScores localsScpt;
    public OGScores ogscores;

    private Text text;          // Reference to the Text component.

    private Dictionary<string, string> leaderbnames;

    void Start()
    {
        leaderbnames = new Dictionary<string, string>()
        {
           { "1","restaurant1"},
           { "2","restaurant2"},
           { "3","restaurant3"},
           { "4","restaurant4"},
           { "5","restaurant5"},
           { "6","restaurant6"},
           { "7","restaurant7"}

        };

        sliderleadbto.GetComponent<Slider>().maxValue = leaderbnames.Count;

        // Set up the reference.
        text = GetComponent<Text>();

        // The key is the slider value as text, so the value must be a whole number from 1 to 7: 3
        // gives "3", while 0 or 2.5 find no key and throw KeyNotFoundException.
        text.text = leaderbnames[sliderleadbto.GetComponent<Slider>().value.ToString()];
        fbset.OGscoresID = leaderbnames[sliderleadbto.GetComponent<Slider>().value.ToString()];
    }

    public void slideleaderbset()
    {
        text.text = leaderbnames[sliderleadbto.GetComponent<Slider>().value.ToString()];
        fbset.OGscoresID = leaderbnames[sliderleadbto.GetComponent<Slider>().value.ToString()];
        localsScpt.localScoresList = new List<object>();
        ogscores.scoresToPost = false;
    }
}
