/*
 * Shows the bonus slider value in this object's Text and stores it in LocalScores.playbonus, once
 * in Start and again on each slidebonusset call.
 */
using UnityEngine;
using UnityEngine.UI;

public class slidbonussc : MonoBehaviour
{
    public GameObject sliderbonusto;

    private Text text;          // Reference to the Text component.


    void Start()
    {
        // Set up the reference.
        text = GetComponent<Text>();

        text.text = "bonus " + sliderbonusto.GetComponent<Slider>().value;

        // Convert.ToInt32 rounds a float to the nearest integer, with halves going to even: 2.5
        // gives 2 and 3.5 gives 4.
        LocalScores.playbonus = System.Convert.ToInt32(sliderbonusto.GetComponent<Slider>().value);
    }

    public void slidebonusset()
    {
        text.text = "bonus " + sliderbonusto.GetComponent<Slider>().value;

        LocalScores.playbonus = System.Convert.ToInt32(sliderbonusto.GetComponent<Slider>().value);
    }
}
