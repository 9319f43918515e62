/*
 * Shows a summary panel for either the signed-in player or any clicked leaderboard row. It listens
 * to two static events: LeaderBoardAdapter.LoggedUserInfoBuilt fills the name, avatar, rank and
 * both scores, and LeaderBoardItemView.ItemClicked fills the rank, name, avatar and lifetime score
 * text. Its visual objects stay hidden from Start until the first of these events arrives.
 */
using UnityEngine;
using UnityEngine.UI;

public class TopPanelView : MonoBehaviour
{
    [SerializeField]
    private Image _avatarIcon;

    [SerializeField]
    private Text _nameText;

    [SerializeField]
    private Text _rankScoreText;

    [SerializeField]
    private Text _currentScoreText;

    [SerializeField]
    private Text _lifetimeScoreText;

    [SerializeField]
    private GameObject[] _visualObjectsToShowHide;

    [SerializeField]
    private int _maxNameLenght = 22;

  void Start()
    {
        ShowHideVisualElements(false);
    }

    /// <summary>
    /// The events are static, so unsubscribing in OnDisable stops a disabled or destroyed panel
    /// from still being called.
    /// </summary>
    private void OnEnable()
    {       
        LeaderBoardAdapter.LoggedUserInfoBuilt -= LeaderBoardAdapterOnLoggedUserInfoBuilt;
        LeaderBoardAdapter.LoggedUserInfoBuilt += LeaderBoardAdapterOnLoggedUserInfoBuilt;
        LeaderBoardItemView.ItemClicked -= LeaderBoardItemView_ItemClicked;
        LeaderBoardItemView.ItemClicked += LeaderBoardItemView_ItemClicked;
    }

    private void OnDisable()
    {
        LeaderBoardAdapter.LoggedUserInfoBuilt -= LeaderBoardAdapterOnLoggedUserInfoBuilt;
        LeaderBoardItemView.ItemClicked -= LeaderBoardItemView_ItemClicked;
    }

    void LeaderBoardItemView_ItemClicked(LeaderBoardItemModel clickedItem)
    {
        ShowHideVisualElements(true);

        _rankScoreText.text = GetNumberWithSufix(clickedItem.Rank);
        _nameText.text = clickedItem.FullName;
        _avatarIcon.sprite = clickedItem.AvatarSprite;
        // The row's score goes to the lifetime score text whichever list the row comes from, and
        // the current score text keeps its last value; the name is not shortened here.
        _lifetimeScoreText.text = clickedItem.Score.ToString();
    }

    private void LeaderBoardAdapterOnLoggedUserInfoBuilt(LoggedInUserLeaderBoardInfoModel loggedInUserLeaderBoardInfoModel)
    {
        ShowHideVisualElements(true);

        _rankScoreText.text = GetNumberWithSufix(loggedInUserLeaderBoardInfoModel.Rank);
        _nameText.text = loggedInUserLeaderBoardInfoModel.FullName;

        // Same cut as in the row view but at 22: a 30-character name becomes 21 characters and an
        // ellipsis.
        if (_nameText.text.Length > _maxNameLenght)
        {
            _nameText.text = _nameText.text.Substring(0, _maxNameLenght - 1);
            _nameText.text = _nameText.text + "\u2026";
        }

        _avatarIcon.sprite = loggedInUserLeaderBoardInfoModel.AvatarSprite;
        _lifetimeScoreText.text = loggedInUserLeaderBoardInfoModel.LifetimeScore.ToString();
        _currentScoreText.text = loggedInUserLeaderBoardInfoModel.CurentScore.ToString();
    }

    private string GetNumberWithSufix(int number)
    {
        // -1 is the no-rank default of LoggedInUserLeaderBoardInfoModel.
        if (number == -1)
        {
            return "-";
        }

        var numberString = number.ToString();
        string numSufix = string.Empty;

        int ones = number % 10;
        // tens is the second-to-last digit, so 11, 12, 13 and 111 all get th; otherwise the last
        // digit picks the suffix, for example 22 gives 22nd and 103 gives 103rd.
        int tens = (number / 10) % 10;

        if (tens == 1)
        {
            numSufix = "th";
        } 
        else
        {
            switch (ones)
            {
                case 1:
                numSufix = "st";
                break;
                case 2:
                numSufix = "nd";
                break;
                case 3:
                numSufix = "rd";
                break;
                default:
                numSufix = "th";
                break;
            }
        }

        return (numberString + numSufix);
    }

    private void ShowHideVisualElements(bool isShow)
    {
        for (int i = 0; i < _visualObjectsToShowHide.Length; i++)
        {
            _visualObjectsToShowHide[i].SetActive(isShow);
        }
    }
}
