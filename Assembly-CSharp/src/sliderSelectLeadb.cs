using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows and hides the leaderboard selection panel.
/// </summary>
public class SliderSelectLeadb : MonoBehaviour
{
    public GameObject sliderselectleaderb;
   
    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void selectLeaderbOpen()
    {
        sliderselectleaderb.SetActive(true);
    }

    public void selectLeaderbClose()
    {
        sliderselectleaderb.SetActive(false);
    }
}
