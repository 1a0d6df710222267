// Race and challenge leaderboards read from the game server (GetLeaderboard command), kept per query until ClearQueryCache.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;

public class LeaderboardData : MonoBehaviour
{
    public enum LeaderboardTableType
    {
        FRIENDS,
        TOP,
        YOU,
        CHALLENGE,
    }

    public delegate void RequestCompletedDelegate(LeaderboardTimeList leaderboardTimeList, object data);

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class LeaderboardTime
    {
        public string name;
        public string userId;
        public string userImageUrl;
        public float score;
        public int rank;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    public class LeaderboardTimeList
    {
        public LeaderboardTime[] times;
    }

    /// <summary>
    /// Response and ResponseArray mirror the server's JSON: an array of responses whose first
    /// Leaderboard carries the times, or an error.
    /// </summary>
    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class Response
    {
        public LeaderboardTimeList Leaderboard;
    }

    [System.Reflection.ObfuscationAttribute(Exclude = true)]
    private class ResponseArray
    {
        public Response[] responses;
        public ResponseError error;
    }

    private PlayerProfileData playerProfileData;
    /// <summary>
    /// Keyed by table, race, page and count, so each distinct query is fetched once until the cache
    /// is cleared.
    /// </summary>
    private Dictionary<string, LeaderboardTimeList> queryCache = new Dictionary<string, LeaderboardTimeList>();

    public void Init(PlayerProfileData ppd)
    {
        playerProfileData = ppd;
        // Setting a new profile drops the results cached for the previous one.
        ClearQueryCache();
    }

    public void ClearQueryCache()
    {
        queryCache.Clear();
    }

    public bool BelongsToPlayer(LeaderboardTime time)
    {
        if (time == null || time.userId == null || playerProfileData == null)
        {
            return false;
        }
        // A time is the player's when its userId matches either the primary or the secondary id.
        return time.userId == playerProfileData.PrimaryUserId || time.userId == playerProfileData.SecondaryUserId;
    }

    // raceName is the race asset name, or the challenge id for CHALLENGE
    public IEnumerator StartRequest(LeaderboardTableType tableType, string raceName, int page, int count, RequestCompletedDelegate callback, object data = null)
    {
        // The enum's name is printed into the key: TOP, race "x", page 0 and count 10 give
        // "TOP|x|0|10".
        string queryKey = tableType + "|" + raceName + "|" + page + "|" + count;
        LeaderboardTimeList timeList;
        if (queryCache.TryGetValue(queryKey, out timeList))
        {
            if (callback != null)
            {
                // A cached query calls back at once and ends without sending a request.
                callback(timeList, data);
            }
            yield break;
        }

        string commandString = "[{\"command\":\"GetLeaderboard\",\"id\":\"" + playerProfileData.PrimaryUserId +
            "\",\"table\":\"" + tableType + "\",\"race\":\"" + raceName + "\"," +
            (tableType == LeaderboardTableType.FRIENDS ? "\"friends\":\"" + playerProfileData.GetFacebookFriendsToString(true) + "\"," : string.Empty) +
            "\"page\":" + page + ",\"count\":" + count + "}]";

        WWW request = playerProfileData.WWWPostSignedJson(commandString, true, string.Empty);
        yield return request;

        // On a request error the coroutine ends without calling back, so the caller gets no
        // result.
        if (request.error != null)
        {
            Debug.Log("[WWW] request error: " + request.error);
            request.Dispose();
            request = null;
            yield break;
        }

        if (OOB.environment != OOB.Environment.PROD)
        {
            Debug.Log("[WWW] returned data" + request.text);
        }

        // The reply text goes to the reader before the request is disposed, since the request is
        // not used after that.
        JsonReader reader = new JsonReader(request.text);
        request.Dispose();
        request = null;

        ResponseArray responseArray = null;
        try
        {
            responseArray = (ResponseArray)reader.Deserialize(typeof(ResponseArray));
        }
        catch (System.Exception ex)
        {
            Logger.AddMessage("LeaderboardData.StartRequest deserialize exception " + ex.ToString(), Logger_Message.ePriority.HIGH, Logger_Message.eRemoteLog.YES);
        }

        // Only a reply with no error and a non-null first response, leaderboard and times array is
        // cached and passed on, and only responses[0] is read. Any other reply, or a failed parse,
        // ends without calling back.
        if (responseArray != null && responseArray.error == null && responseArray.responses != null && responseArray.responses.Length > 0 &&
            responseArray.responses[0] != null && responseArray.responses[0].Leaderboard != null && responseArray.responses[0].Leaderboard.times != null)
        {
            timeList = responseArray.responses[0].Leaderboard;
            queryCache[queryKey] = timeList;
            if (callback != null)
            {
                callback(timeList, data);
            }
        }
    }
}
