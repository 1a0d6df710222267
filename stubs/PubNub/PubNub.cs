// Stand-in for the PubNub Unity plug-in (PubNub.Tools, UnityPubNub): plain; a subscription receives nothing.
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace PubNub
{
    public static class Tools
    {
        // lower-case hex MD5 of the UTF-8 text
        public static string MD5(string text)
        {
            byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
            var sb = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }
}

public class UnityPubNub : ScriptableObject
{
    public string channel;
    public string publishKey;
    public string subscribeKey;
    private bool subscribed;

    public void Init(string channel)
    {
        Init(channel, "none", "none");
    }

    public void Init(string channel, string publishKey, string subscribeKey)
    {
        this.channel = channel;
        this.publishKey = publishKey;
        this.subscribeKey = subscribeKey;
    }

    // Runs as the game's coroutine until KillSubscription; no message ever arrives here.
    public IEnumerator Subscribe(Func<object, bool> onMessage)
    {
        subscribed = true;
        while (subscribed)
            yield return null;
    }

    public void KillSubscription()
    {
        subscribed = false;
    }
}
