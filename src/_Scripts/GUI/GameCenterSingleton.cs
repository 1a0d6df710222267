// Game Center through Unity's Social API: achievements and leaderboard scores are reported only while a user is signed in; scores wait until then.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class GameCenterSingleton
{
    private static GameCenterSingleton instance = null;

    public ILeaderboard lastLoadedLeaderboard = null;

    /// <summary>
    /// Holds the latest score per leaderboard or race name: a new report for the same key replaces
    /// the unsent one. Entries are removed only by an upload made while signed in.
    /// </summary>
    protected Dictionary<string, long> pendingScores = new Dictionary<string, long>();

    public static GameCenterSingleton Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameCenterSingleton();
            }
            return instance;
        }
    }

    public static bool Exists()
    {
        return instance != null;
    }

    public bool IsUserAuthenticated()
    {
        return Social.localUser.authenticated;
    }

    public void ReportAchievementProgress(string achievementId, double progress, double target, bool showBanner)
    {
        if (!IsUserAuthenticated())
        {
            return;
        }

        // Progress becomes a percentage capped at 100: 3 of 4 gives 75, and 6 of 4 gives 100. A
        // target of 0 or less reports 0.
        double percent = target > 0 ? Mathf.Min(100f, (float)(progress * 100.0 / target)) : 0;
        GameCenterPlatform.ShowDefaultAchievementCompletionBanner(showBanner);
        Social.ReportProgress(achievementId, percent, ReportCallback);
    }

    public void ReportLeaderboardScore(string leaderboardId, int score)
    {
        pendingScores[leaderboardId] = score;
        UploadScores();
    }

    // race times are kept in hundredths of a second
    public void ReportLeaderboardTime(string raceName, float time)
    {
        // Truncated, not rounded: 61.237 seconds becomes 6123.
        pendingScores[raceName] = (long)(time * 100);
        UploadScores();
    }

    public void UploadScores()
    {
        if (!IsUserAuthenticated())
        {
            return;
        }

        // Each score is sent once; a failed report is only logged by ReportCallback, since the
        // entry is cleared right after.
        foreach (KeyValuePair<string, long> score in pendingScores)
        {
            Social.ReportScore(score.Value, score.Key, ReportCallback);
        }
        pendingScores.Clear();
    }

    private void ReportCallback(bool success)
    {
        if (!success)
        {
            Debug.Log("GameCenter report failed");
        }
    }
}
