using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class rigthArrow : MonoBehaviour, IPointerDownHandler
{
    public GiveBonusRend givebonusrend;
    public leftArrow leftarrow;
    Image imagearrow;

    //--------------------------------
    void Start () {

        imagearrow = transform.GetComponent<Image>();

    }

    //--------------------------------
    public virtual void OnPointerDown(PointerEventData ped)
    {
        // Pages hold 9 rows; a tap on the last page does nothing.
        if (givebonusrend.pageno * 9 < givebonusrend.itemsAsk)
        {
            givebonusrend.pageno += 1;
            checkarrowright();

            // The left arrow is updated too, because leaving the first page shows it.
            leftarrow.checkarrowleft();

            givebonusrend.designBonus();
        }

    }



    //--------------------------------
    public void checkarrowright()
    {
        // The arrow is hidden with alpha 0 on the last page and shown otherwise.
        if (givebonusrend.pageno * 9 >= givebonusrend.itemsAsk)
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
