/*
 * Starts a challenge when a player's picture on the leaderboard is tapped. A press stores its
 * position. A release within 5 pixels on both axes, with no challenge running, finds the tapped
 * row and the player's own row on that level, then calls postchallenge.postChallenge with both.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class fbuserpictouch : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    //--------------------------
    VelnefenFunc andyfunc;
    /// <summary>
    /// These references are looked up by object name in Start, not set in the Inspector.
    /// </summary>
    OGScores ogscores;
    PostChallenge postchallenge;

    Vector2 pressedButt;
    Vector2 releasedButt;
    /// <summary>
    /// Cleared when a tap is taken, so one press starts at most one challenge.
    /// </summary>
    bool pressedDown;
    //--------------------------

    public void OnPointerDown(PointerEventData ped)
    {
        pressedButt = ped.pressPosition;
        pressedDown = true;
    }

    /// <summary>
    /// A tap finds the tapped row t by the picture's instance id (column 7) and the signed-in
    /// player's row i on the same level (-1 when the player has none there).
    /// </summary>
    public void OnPointerUp(PointerEventData ped)
    {
        // butChallAct is set just before postChallenge, so later taps are ignored for as long as
        // it stays true.
        if (!postchallenge.butChallAct)
        {
            releasedButt = ped.position;
            // A press at (10,10) and a release at (14,10) count as a tap; a release at (15,10)
            // does not.
            if (Mathf.Abs(releasedButt.y - pressedButt.y) < 5 && Mathf.Abs(releasedButt.x - pressedButt.x) < 5 && pressedDown)
            {
                pressedDown = false;
                int t = -1;
                int i = -1;
                int rows = andyfunc.noItemsTable(ogscores.listOrderLevel, 8);
                for (int k = 0; k < rows; k++)
                {
                    if (System.Convert.ToInt32(andyfunc.getTable(ogscores.listOrderLevel, 8, k, 7)) == gameObject.GetInstanceID())
                    {
                        t = k;
                    }
                }
                // A picture that is not in the table starts nothing, but pressedDown has already
                // been cleared.
                if (t == -1)
                {
                    return;
                }
                for (int k = 0; k < rows; k++)
                {
                    // The `as string` casts give null for any cell that is not a string, so such
                    // cells never match. In both loops the last matching row wins.
                    if (andyfunc.getTable(ogscores.listOrderLevel, 8, k, 1) as string == ogscores.fbuserid
                        && andyfunc.getTable(ogscores.listOrderLevel, 8, k, 6) as string == andyfunc.getTable(ogscores.listOrderLevel, 8, t, 6) as string)
                    {
                        i = k;
                    }
                }
                postchallenge.butChallAct = true;
                postchallenge.postChallenge(t, i);
            }
        }
    }

    //--------------------------
    void Start()
    {
        // Scene.Make creates objects with exactly these names.
        ogscores = GameObject.Find("FacebookScripts").GetComponent<OGScores>();
        andyfunc = GameObject.Find("VelnefenFuncs").GetComponent<VelnefenFunc>();
        postchallenge = GameObject.Find("FacebookScripts").GetComponent<PostChallenge>();
    }
}
