/*
 * Steps the bonus list back one page on tap and shows this arrow only when an earlier page exists.
 * A tap on page 1 does nothing; otherwise the tap lowers givebonusrend.pageno, refreshes both
 * arrows and redraws the page with designBonus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class leftArrow : MonoBehaviour, IPointerDownHandler
{
    public GiveBonusRend givebonusrend;
    public rigthArrow rigtharrow;
    Image imagearrow;
    float itemslist;

    //--------------------------------
    void Start () {

        imagearrow = transform.GetComponent<Image>();

    }

    //--------------------------------
    public virtual void OnPointerDown(PointerEventData ped)
    {
        itemslist = givebonusrend.itemsAsk;
        if (givebonusrend.pageno > 1)
        {
            givebonusrend.pageno -= 1;
            // Arrows are refreshed here because designBonus refreshes them only when the panel is
            // closed.
            rigtharrow.checkarrowright();
            
            checkarrowleft();
                      
            givebonusrend.designBonus();
        }

    }



    //--------------------------------
    public void checkarrowleft()
    {               
        // On page 1 the arrow is made fully transparent rather than disabled, so it still receives
        // taps, which the pageno > 1 check ignores.
        if (givebonusrend.pageno == 1)
        {
            imagearrow.color = new Color32(255, 255, 255, 0);
        }
        else
        {
            imagearrow.color = new Color32(255, 255, 255, 255);
        }

    }
    //--------------------------------


}
