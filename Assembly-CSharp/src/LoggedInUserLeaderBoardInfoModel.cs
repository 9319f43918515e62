/*
 * Holds the signed-in player's name, avatar and id and, when their leaderboard rows were found,
 * their lifetime and current figures.
 */
using UnityEngine;

public class LoggedInUserLeaderBoardInfoModel
{
    /// <summary>
    /// -1 means no rank; TopPanelView shows it as a dash.
    /// </summary>
    public int Rank { get; set; } = -1;

    public string FullName { get; private set; } = string.Empty;

    public string FacebookId { get; private set; } = "-";

    public Sprite AvatarSprite { get; private set; }

    public int LifetimeScore { get; private set; }

    public int CurentScore { get; private set; }

    public LoggedInUserLeaderBoardInfoModel(string fullName, Sprite avatarSprite, string id, LeaderBoardItemModel lifetimeInfo = null, LeaderBoardItemModel currentInfo = null)
    {      
        FullName = fullName;
        AvatarSprite = avatarSprite;
        FacebookId = id;

        if (lifetimeInfo == null)
        {
            return;
        }

        LifetimeScore = lifetimeInfo.Score;

        // Rank and CurentScore come only from the current row, and only when a lifetime row was
        // also given; otherwise they stay -1 and 0.
        if (currentInfo == null)
        {
            return;
        }

        Rank = currentInfo.Rank;
        CurentScore = currentInfo.Score;
    }
}
