/*
 * Hooks the Button on this object so that a click runs localscores.localScoresbutton and then
 * hides sliderpanel; closesliderpanel only hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostButtonsc : MonoBehaviour
{
    public LocalScores localscores;

    public GameObject sliderpanel;

	// Use this for initialization
	void Start ()
	{
		Button btn = this.gameObject.GetComponent<Button>();
        btn.onClick.AddListener(TaskOnClick);
	}

    void TaskOnClick()
    {
        Debug.Log("You have clicked the button!");
        localscores.localScoresbutton();

        sliderpanel.SetActive(false);
    }
   
    public void closesliderpanel()
    {
        sliderpanel.SetActive(false);
    }
}
