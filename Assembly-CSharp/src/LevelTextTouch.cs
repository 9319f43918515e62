/*
 * Turns a tap on a level label into a single-level scores view. A press records its position. A
 * release within 5 pixels of it on both axes, while no challenge post is running, converts the
 * label text to a level string through fbset and reads the level number from it. It then sets the
 * design range to that one level and redraws the scores panel. Start looks up the collaborators by
 * scene object name.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LevelTextTouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    //--------------------------
    VelnefenFunc andyfunc;
    OGScores ogscores;
    DesignScores designscores;
    FacebookSettingsEditor fbset;
    PostChallenge postchallenge;

    Vector2 pressedButt;
    Vector2 releasedButt;
    bool pressedDown;
    //--------------------------

    public void OnPointerDown(PointerEventData ped)
    {                                                
        pressedButt = ped.pressPosition;
        pressedDown = true;

    }

    public void OnPointerUp(PointerEventData ped)
    {
        // While butChallAct is set the release is ignored and pressedDown stays set.
        if (!postchallenge.butChallAct)
        {
            releasedButt = ped.position;
            // Movement of 5 pixels or more on either axis counts as a drag, not a tap; pressedDown
            // keeps a release without a matching press from acting.
            if (Mathf.Abs(releasedButt.y - pressedButt.y) < 5 && Mathf.Abs(releasedButt.x - pressedButt.x) < 5 && pressedDown)
            {
                // The panel's current local position is stored before the panel is redrawn.
                designscores.memPosPanel = designscores.transform.localPosition;                
                pressedDown = false;

                // find out levelname string
                var worldstring = GetComponent<Text>().text.ToString();

                var lstring = fbset.worldTolevels(worldstring);

                print("Single level to design string:" + lstring);
                // Convert.ToInt32 throws if item 1 of lstring, taken with the "Level " separator,
                // is not a number.
                var lint = System.Convert.ToInt32(andyfunc.getItem(lstring, "Level ", 1));
                print("Single level to design int:" + lint);
                designscores.singlelevel = true;

                // One level starting at lint limits the redraw to the tapped level.
                fbset.designNoLevels = 1;
                fbset.designFromLevel = lint;

                designscores.designscorespan();
            }
        }
    }

    //--------------------------
    void Start()
    {
        // GameObject.Find returns null when no object has that name, so these scene objects must
        // exist before the first tap.
        designscores = GameObject.Find("Scorespanel").GetComponent<DesignScores>();
        ogscores = GameObject.Find("FacebookScripts").GetComponent<OGScores>();
        fbset = GameObject.Find("FacebookSettingsEditor").GetComponent<FacebookSettingsEditor>();
        andyfunc = GameObject.Find("VelnefenFuncs").GetComponent<VelnefenFunc>();
        postchallenge = GameObject.Find("FacebookScripts").GetComponent<PostChallenge>();
    }
    //--------------------------
    void changecolor()
    {
        Invoke("changecolorback", 0.15f);
    }

    void changecolorback()
    {
    }
    //-------------------------

    


}
