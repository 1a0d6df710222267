// The player's friends keyed by their id. The web page sends them as "id,name,pictureUrl;id,name,pictureUrl;..." (see CarnageConfig).
using System.Collections;
using System.Collections.Generic;

public class PlayerFacebookFriendList : IEnumerable<PlayerFacebookFriend>
{
    /// <summary>
    /// Keyed by facebookId across all sources, so there is at most one entry per id; AddEntry
    /// overwrites an entry with the same id.
    /// </summary>
    protected Dictionary<string, PlayerFacebookFriend> friends = new Dictionary<string, PlayerFacebookFriend>();

    public bool Initialized { get; set; }

    public int Count
    {
        get { return friends.Count; }
    }

    // replaces the friends of this source with the ones in fbdata (null removes them); returns whether the list changed
    public bool Add(string fbdata, PlayerFacebookFriend.FriendSource source)
    {
        bool changed = false;
        // Maps id to name. A duplicate id in fbdata keeps the last name given for it.
        Dictionary<string, string> newFriends = new Dictionary<string, string>();

        if (fbdata != null)
        {
            // Example: "1,Ann,url;;2" gives id 1 named "Ann" and id 2 with an empty name. The
            // empty entry between ";;" has an empty id and is skipped. Names are not trimmed, and
            // the picture field is ignored.
            string[] entries = fbdata.Split(new char[] { ';' });
            foreach (string entry in entries)
            {
                string[] fields = entry.Split(new char[] { ',' });
                string id = fields[0].Trim();
                if (id.Length == 0)
                {
                    continue;
                }
                newFriends[id] = fields.Length > 1 ? fields[1] : string.Empty;
            }
        }

        // Ids are collected first because removing from the dictionary while enumerating its
        // values would throw.
        List<string> removedIds = new List<string>();
        foreach (PlayerFacebookFriend friend in friends.Values)
        {
            // Only friends of the given source are removed; friends from other sources stay even
            // when fbdata does not list them.
            if (friend.source == source && !newFriends.ContainsKey(friend.facebookId))
            {
                removedIds.Add(friend.facebookId);
            }
        }
        foreach (string id in removedIds)
        {
            friends.Remove(id);
            changed = true;
        }

        foreach (KeyValuePair<string, string> newFriend in newFriends)
        {
            PlayerFacebookFriend friend;
            // An id that is already present, even under another source, only has its name updated;
            // its source is left unchanged.
            if (friends.TryGetValue(newFriend.Key, out friend))
            {
                if (friend.name != newFriend.Value)
                {
                    friend.name = newFriend.Value;
                    changed = true;
                }
            }
            else
            {
                friends.Add(newFriend.Key, new PlayerFacebookFriend(newFriend.Key, newFriend.Value, source));
                changed = true;
            }
        }

        // Set even when fbdata is null or nothing changed.
        Initialized = true;
        return changed;
    }

    public void AddEntry(PlayerFacebookFriend friend)
    {
        friends[friend.facebookId] = friend;
    }

    public void RemoveEntry(PlayerFacebookFriend friend)
    {
        friends.Remove(friend.facebookId);
    }

    public void Clear()
    {
        friends.Clear();
    }

    public bool ContainsKey(string id)
    {
        // A null id gives false instead of the exception Dictionary throws on a null key.
        return id != null && friends.ContainsKey(id);
    }

    public bool TryGetValue(string id, out PlayerFacebookFriend friend)
    {
        if (id == null)
        {
            friend = null;
            return false;
        }
        return friends.TryGetValue(id, out friend);
    }

    public int CountRecentPlayers()
    {
        int count = 0;
        foreach (PlayerFacebookFriend friend in friends.Values)
        {
            if (friend.recentlyPlayed)
            {
                count++;
            }
        }
        return count;
    }

    public List<PlayerFacebookFriend> ToList()
    {
        return new List<PlayerFacebookFriend>(friends.Values);
    }

    public IEnumerator<PlayerFacebookFriend> GetEnumerator()
    {
        // Enumerates the live dictionary, so changing the list during a loop throws; iterate over
        // ToList's new list instead.
        return friends.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
