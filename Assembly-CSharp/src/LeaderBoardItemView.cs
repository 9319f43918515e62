/*
 * Shows one leaderboard row from a model and, on OnClick, raises the static ItemClicked with that
 * same model.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardItemView : MonoBehaviour
{
    [SerializeField]
    private Text _rankText;

    [SerializeField]
    private Text _scoreText;

    [SerializeField]
    private Image _iconImage;

    [SerializeField]
    private Text _nameText;

    private LeaderBoardItemModel _boardItemViewModel;

    [SerializeField]
    private int _maxNameLenght = 13;

    /// <summary>
    /// Static, so a single listener hears clicks from every row.
    /// </summary>
    public static event Action<LeaderBoardItemModel> ItemClicked;

    public void Initialize(
        LeaderBoardItemModel boardItemViewModel)
    {
        _boardItemViewModel = boardItemViewModel;
        _rankText.text = boardItemViewModel.Rank.ToString();
        _nameText.text = boardItemViewModel.FullName;

        // A name longer than _maxNameLenght is cut to one character less, plus an ellipsis: with
        // 13, a 20-character name becomes 12 characters and the ellipsis, 13 in all.
        if (_nameText.text.Length > _maxNameLenght)
        {
            _nameText.text = _nameText.text.Substring(0, _maxNameLenght - 1);
            _nameText.text = _nameText.text + "\u2026";
        }

        _iconImage.sprite = boardItemViewModel.AvatarSprite;
        _scoreText.text = boardItemViewModel.Score.ToString();
    }

    public void OnClick()
    {
        ItemClicked?.Invoke(_boardItemViewModel);
    }
}
