/*
 * Toggles a bonus cell's check symbol on tap and writes the new state into column 1 of the
 * matching selectlist row of the parent GiveBonusRend. The row is found by comparing this object's
 * instance ID with column 6, which designBonus filled in when it created the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class fbusertouch : MonoBehaviour, IPointerDownHandler {
    private VelnefenFunc andyfunc;
    private GiveBonusRend givebonusrend2;

    private Image imagefb;
    /// <summary>
    /// Starts false on each new object, so the first tap shows the symbol and sets column 1 true,
    /// whatever the row held.
    /// </summary>
    bool checkfb;

    //-----------------------
    void Start () {
        imagefb = this.gameObject.GetComponent<Image>();
        givebonusrend2 = GetComponentInParent<GiveBonusRend>();

        andyfunc = GameObject.Find("VelnefenFuncs").GetComponent<VelnefenFunc>();

    }

    //-----------------------

    public virtual void OnPointerDown(PointerEventData ped)
    {        
        // The loop covers all itemsAsk rows, not only the current page; only the row whose column
        // 6 holds this object's instance ID is changed.
        if(checkfb == true)
        {
            imagefb.color = new Color32(255, 255, 255, 0);            
            checkfb = false;
            // update selectlist
            for (int j = 0; j < givebonusrend2.itemsAsk; j++)
            {
                print(System.Convert.ToInt32(andyfunc.getTable(givebonusrend2.selectlist, 6, j, 6)));
                if ( this.gameObject.GetInstanceID() == System.Convert.ToInt32(andyfunc.getTable(givebonusrend2.selectlist, 6, j, 6)))
                {                    
                    andyfunc.replaceTable(givebonusrend2.selectlist, 6, j, 1, false);
                }
            }
        }
        else if (checkfb == false)
        {
            imagefb.color = new Color32(255, 255, 255, 255);            
            checkfb = true;
            // update selectlist
            for (int j = 0; j < givebonusrend2.itemsAsk; j++)
            {
                print(System.Convert.ToInt32(andyfunc.getTable(givebonusrend2.selectlist, 6, j, 6)));
                if (this.gameObject.GetInstanceID() == System.Convert.ToInt32(andyfunc.getTable(givebonusrend2.selectlist, 6, j, 6)))
                {                    
                    andyfunc.replaceTable(givebonusrend2.selectlist, 6, j, 1, true);
                }
            }
        }

    }


}
