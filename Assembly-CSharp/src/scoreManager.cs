using UnityEngine;
using UnityEngine.UI;

public class ScoreManager : MonoBehaviour
{
    public static int playscore;
    public static int playlevel;
    public static int playbonus;
    public static int enemiesdead;

    private Text text;      // Reference to the Text component.


    /// <summary>
    /// The static score is reset each time this component wakes.
    /// </summary>
    void Awake ()
    {
        // Set up the reference.
        text = GetComponent <Text> ();

        // Reset the score.
        playscore = 0;
    }


    void Update ()
    {
        // Set the displayed text to be the word "Score" followed by the score value.
        text.text = "Score: " + playscore;
    }
}
