/*
 * Slides a UI panel onto the screen, or off past the top, with SmoothDamp. Enemy navigation is
 * paused while the panel is open, and buttonactive is notified when it closes.
 */
using UnityEngine;

public class Panel : MonoBehaviour {
	
	private Vector3 movement;
	Vector3 destPosition;
	public bool closepanel;		//=false;
	private bool activMove;		//	true;
	
	
	
	Vector3 targetPosition;
	float speed = 1000;
	float smoothTime = 0.15f;
	Vector3 velocity = Vector3.zero;
	public bool panelisopened=false;		//=false;
	public GiveBonusRend givebonusrend;
	private GameObject[] enemiesNav;
	public startgamesc startgam;
	public buttonactive buttonactive;

	public void openPanelBonus() {
		float panelbonheight;
		panelbonheight = this.GetComponent<RectTransform>().rect.height/2;
		
		// The Screen.height/2 terms cancel, so the panel's centre lands at half its height plus
		// 80; a 400-high panel stops at y 280.
		targetPosition = new Vector3( transform.position.x, panelbonheight - Screen.height/2 + Screen.height/2 + 80, transform.position.z);
		
		startgam.enemynavmesh = false;
		boolchange();
	}		
	
	void Update () {
		if(activMove == true)
		{
			this.transform.position = Vector3.SmoothDamp(this.transform.position, targetPosition, ref velocity, smoothTime);
		}
	}
	
	/// <summary>
	/// Movement runs for smoothTime*5 = 0.75 s; cancelling the pending stop first lets a repeated
	/// call restart that window.
	/// </summary>
	private void boolchange()
	{
		activMove = true;
		panelisopened = true;
		CancelInvoke("boolchangefalse");
		Invoke("boolchangefalse",smoothTime*5);
	}
		
	
	public void closepan() {
		// This target puts the panel's bottom edge 60 units above the top of the screen.
		targetPosition = new Vector3( transform.position.x, Screen.height + GetComponent<RectTransform>().rect.height/2 + 60 , transform.position.z);	
		boolchange();
		// Must come after boolchange, which sets panelisopened to true.
		panelisopened = false;
		startgam.enemynavmesh = true;
		startgam.openpanel = false;
		this.buttonactive.clickon ();
	}
	
	private void boolchangefalse()
	{
		activMove = false;
		print("activMove is False: "+this.transform.position);
	}
	
	
	private void closepan2() {
		targetPosition = new Vector3( transform.position.x, Screen.height + GetComponent<RectTransform>().rect.height/2 + 60 , transform.position.z);	
		boolchange();
		panelisopened = false;
		startgam.enemynavmesh = true;
		startgam.openpanel = false;
		this.buttonactive.clickon ();
	}
	
}//end class
