/*
 * Builds the two leaderboard lists in the UI from score models and reports the signed-in player's
 * entries. Enabling the component subscribes to DesignScores.UsersListIsBuilt and asks LocalScores
 * to load data through the FacebookSettingsEditor found in the scene. The models that come back go
 * to OnReceivedModels, which rebuilds both lists, raises the static LoggedUserInfoBuilt with the
 * player's rows and then raises ItemsAdded. UpdateItems is a second entry point: it turns name,
 * sprite and score tuples into models on a coroutine and feeds them to the same method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class LeaderBoardAdapter : MonoBehaviour
{
    public RectTransform lifetimeContent;
    public RectTransform currentContent;

    /// <summary>
    /// Cloned once per model; it must carry a LeaderBoardItemView, because the GetComponent result
    /// is used without a check.
    /// </summary>
    [SerializeField] private LeaderBoardItemView _itemPrefab;

    public event Action ItemsAdded;

    /// <summary>
    /// Set by AskForItems; while it is null, OnReceivedModels skips the signed-in player lookup and
    /// does not raise LoggedUserInfoBuilt.
    /// </summary>
    private FacebookSettingsEditor _fbset;

    public static event Action<LoggedInUserLeaderBoardInfoModel> LoggedUserInfoBuilt;

    void OnEnable()
    {
        DesignScores.UsersListIsBuilt -= DesignScores_UsersListIsBuilt;
        DesignScores.UsersListIsBuilt += DesignScores_UsersListIsBuilt;
        AskForItems ();
    }

    private void OnDisable()
    {
        DesignScores.UsersListIsBuilt -= DesignScores_UsersListIsBuilt;
    }

    public void UpdateItems(List<Tuple<string, Sprite, int>> usersInfosList)
    {
        StartCoroutine(GetItems(usersInfosList, OnReceivedModels));
    }

    void OnReceivedModels(List<LeaderBoardItemModel> models)
    {          
        ClearBoard();

        // Each list keeps its own 1-based counter, and ranks follow the order of the models with
        // no sorting: lifetime, current, lifetime gives ranks 1, 1, 2.
        int lifetimeRank = 1;
        int currentRank = 1;

        LeaderBoardItemModel lifetimeLoggedInUser = null;
        LeaderBoardItemModel currentLoggedInUser = null;

        for (int i = 0; i < models.Count; ++i)
        {
            GameObject go = Instantiate(_itemPrefab.gameObject);

            if (models[i].IsLifetime == true)
            {
                go.transform.SetParent(lifetimeContent, false);
                models[i].Rank = lifetimeRank++;
            }         
            else
            {
                go.transform.SetParent(currentContent, false);
                models[i].Rank = currentRank++;
            }          

            LeaderBoardItemView item = go.GetComponent<LeaderBoardItemView>();
            item.Initialize(models[i]);

            if (_fbset)
            {
                if (models[i].FacebookId == _fbset.ogscores.fbuserid)
                {
                    if(models[i].IsLifetime)
                    {
                        lifetimeLoggedInUser = models[i];
                    }
                    else
                    {
                        // The current-list score of the signed-in player is copied into
                        // ScoreManager.playscore.
                        ScoreManager.playscore = models[i].Score;
                        currentLoggedInUser = models[i];
                    }
                }
            }
        }

        if (_fbset)
        {
            var loggedInUserInfoModel = new LoggedInUserLeaderBoardInfoModel
                (_fbset.ogscores.fbusername, _fbset.fbuserImage, _fbset.ogscores.fbuserid, lifetimeLoggedInUser, currentLoggedInUser);

            // The payload is built even when the player was not found; both rows are then null and
            // the model keeps its defaults.
            LoggedUserInfoBuilt?.Invoke(loggedInUserInfoModel);
        }

        ItemsAdded?.Invoke();
    }

    void ClearBoard()
    {
        ClearContent(lifetimeContent);
        ClearContent(currentContent);
    }

    private void ClearContent(RectTransform content)
    {
        int count = content.childCount;
        for (int i = count - 1; i >= 0; i--)
        {
            GameObject child = content.GetChild(i).gameObject;
            Destroy(child);
        }
    }

    IEnumerator GetItems(List<Tuple<string, Sprite, int>> usersInfosList, Action<List<LeaderBoardItemModel>> callback)
    {
        ClearBoard();

        // Destroy takes effect at the end of the frame, so yielding moves model building to a
        // later frame, after the cleared rows are gone.
        yield return new WaitForSeconds(0.0f);

        var results = new List<LeaderBoardItemModel>();

        for (var i = 0; i < usersInfosList.Count; i++)
        {
            // Ranks i + 1 follow list order; OnReceivedModels overwrites them with the same
            // sequence, since tuple models all go to the current list.
            results.Add(new LeaderBoardItemModel(i + 1, usersInfosList[i]));
        }

        callback(results);
    }

    void AskForItems()
    {
        // get access to the scores scripts and load the data from online leaderboard

        var fbsettings = GameObject.Find("FacebookSettingsEditor");
        if (fbsettings == null)
            return;
        // _fbset is assigned before the remaining checks, so it stays set even when one of them
        // returns early.
        _fbset = fbsettings.GetComponent<FacebookSettingsEditor>();
        if (_fbset == null || _fbset.ogscores == null || _fbset.ogscores.designscores == null)
            return;
        DesignScores dscrs = _fbset.ogscores.designscores;
      
        LocalScores lcs = _fbset.ogscores.GetComponent<LocalScores>();
        if (lcs == null)
            return;
        // The single-level flag and both level settings are set to 1 before AskToLoadData, so the
        // load runs with these values in place.
        dscrs.singlelevel = true;
        _fbset.designNoLevels = 1;
        _fbset.designFromLevel = 1;
        lcs.AskToLoadData();
    }

    private void DesignScores_UsersListIsBuilt(List<LeaderBoardItemModel> usersInfosList)
    {
        OnReceivedModels(usersInfosList);
    }
}
