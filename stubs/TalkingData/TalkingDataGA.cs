// Plain stand-in for the TalkingData analytics SDK (TalkingDataGA, TDGAAccount, AccountType): events are logged and kept.
using System.Collections.Generic;
using UnityEngine;

public static class TalkingDataGA
{
    /// <summary>Every event sent, in order: its id and its data (null when sent without data).</summary>
    public static readonly List<KeyValuePair<string, Dictionary<string, object>>> Events =
        new List<KeyValuePair<string, Dictionary<string, object>>>();

    public static string AppId { get; private set; }
    public static string ChannelId { get; private set; }

    public static void OnStart(string appId, string channelId)
    {
        AppId = appId;
        ChannelId = channelId;
        Debug.Log("TalkingData start: " + appId + " " + channelId);
    }

    public static void OnEvent(string eventId, Dictionary<string, object> eventData)
    {
        string line = "TalkingData event: " + eventId;
        if (eventData != null)
            foreach (KeyValuePair<string, object> pair in eventData)
                line += " " + pair.Key + "=" + pair.Value;
        Debug.Log(line);
        Events.Add(new KeyValuePair<string, Dictionary<string, object>>(eventId, eventData));
    }

    public static string GetDeviceId() => "device-local";
}

public enum AccountType
{
    ANONYMOUS,
    REGISTERED,
}

public class TDGAAccount
{
    /// <summary>The account last set.</summary>
    public static TDGAAccount Current { get; private set; }

    public string AccountId { get; private set; }
    public AccountType Type { get; private set; }

    public static TDGAAccount SetAccount(string accountId)
    {
        Current = new TDGAAccount { AccountId = accountId };
        return Current;
    }

    public void SetAccountType(AccountType type) => Type = type;
}
