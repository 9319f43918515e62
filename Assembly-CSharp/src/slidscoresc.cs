/*
 * Shows the score slider value in this object's Text and stores it in LocalScores.playscore, in
 * Start and on each slidescoreset call.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
public class slidscoresc : MonoBehaviour
{
    public GameObject sliderscoreto;

    private Text text;          // Reference to the Text component.


    void Start()
    {
        // Set up the reference.
        text = GetComponent<Text>();

        text.text = "score " + sliderscoreto.GetComponent<Slider>().value;

        // This sets LocalScores.playscore, which is separate from ScoreManager.playscore;
        // Convert.ToInt32 rounds halves to even.
        LocalScores.playscore = Convert.ToInt32(sliderscoreto.GetComponent<Slider>().value);
    }

    public void slidescoreset()
    {
        text.text = "score " + sliderscoreto.GetComponent<Slider>().value;

        LocalScores.playscore = Convert.ToInt32(sliderscoreto.GetComponent<Slider>().value);
    }
}
