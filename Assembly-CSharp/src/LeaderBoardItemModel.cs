/*
 * Holds one leaderboard row: a rank, name, avatar, score, Facebook id and whether the row belongs
 * to the lifetime list or the current list.
 */
using UnityEngine;

public class LeaderBoardItemModel
{
    /// <summary>
    /// Settable because LeaderBoardAdapter renumbers the rows of each list.
    /// </summary>
    public int Rank { get; set; }

    public string FullName { get; private set; }

    public Sprite AvatarSprite { get; private set; }

    public int Score { get; private set; }

    public string FacebookId { get; private set; }

    public bool IsLifetime { get; private set; }       

    /// <summary>
    /// Tuple form of name, sprite and score; FacebookId stays null and IsLifetime stays false.
    /// </summary>
    public LeaderBoardItemModel(int rank, System.Tuple<string, Sprite, int> info)
    {
        Rank = rank;
        FullName = info.Item1;
        AvatarSprite = info.Item2;
        Score = info.Item3;
    }

    public LeaderBoardItemModel(int rank, string name, Sprite sprite, int score, string id, bool isLifetime)
    {
        Rank = rank;
        FullName = name;
        AvatarSprite = sprite;
        Score = score;
        FacebookId = id;
        IsLifetime = isLifetime;
    }
}
