/*
 * Scrolls a ScrollRect on the same object to the top each time the linked LeaderBoardAdapter
 * raises ItemsAdded, and offers Scroll so buttons can jump to either end. The two extension
 * methods set normalizedPosition, where y 1 is the top and y 0 the bottom; both also reset x to 0.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ScrollRectExtensions
{
    public static void ScrollToTop(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(0, 1);
    }

    public static void ScrollToBottom(this ScrollRect scrollRect)
    {
        scrollRect.normalizedPosition = new Vector2(0, 0);
    }
}

public class ScrollViewSupport : MonoBehaviour
{
    private ScrollRect _scrollRect;

    [SerializeField]
    private LeaderBoardAdapter _leaderBoardAdapter;
    private void Awake()
    {
        // Requires a ScrollRect on this object, because the handlers use it without a check.
        _scrollRect = GetComponent<ScrollRect>();
    }

    private void OnEnable()
    {  
        // Removing the handler first prevents a double subscription.
        _leaderBoardAdapter.ItemsAdded -= ScrollViewSupport_ItemsAdded;
        _leaderBoardAdapter.ItemsAdded += ScrollViewSupport_ItemsAdded;
    }

    private void OnDisable()
    {
        _leaderBoardAdapter.ItemsAdded -= ScrollViewSupport_ItemsAdded;
    }

    private void ScrollViewSupport_ItemsAdded()
    {
        _scrollRect.ScrollToTop();
    }

    public void Scroll(bool isToTop)
    {
        if (isToTop)
        {
            _scrollRect.ScrollToTop();
        }
        else
        {
            _scrollRect.ScrollToBottom();
        }
    }
}
