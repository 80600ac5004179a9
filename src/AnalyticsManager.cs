/*
 * Reports game events to TalkingData. Awake publishes this component as the static instance and
 * starts the SDK, which registers the device ID as an anonymous account. Win and lose reports look
 * up the level by ID and encode its obstacle IDs into an underscore-delimited string sent as the
 * "mapID" event parameter. No event is sent when the level lookup returns null. The free-gold
 * report sends an event with no parameters.
 */
using System.Collections.Generic;
using UnityEngine;
using DataScripts;

// Analytics manager sends data to Talkingdata analytics server
// Initialized Talkingdata analytics as soon as the game start


public class AnalyticsManager : MonoBehaviour
{
    public static AnalyticsManager instance;

    private const string TalkingdataAppID = "YOUR_TALKINGDATA_APP_ID";
    private const string TalkingdataChannelID = "TalkingData";
    
    public bool IsTalkingdataAnalyticsInited { get; private set; }

    private void Awake()
    {
        // Each Awake overwrites the static reference, so the most recently awakened manager is the
        // one callers reach.
        instance = this;
        InitTalkingdataAnalytics();
    }

    // Send events to Talkingdata
    public void SendWinEvent(int mapID)
    {
        Level level = GameManager.Instance.GetLevelWithID(mapID);
        string mapTemplateText = "_";
        if (level != null)
        {
            for (int i = 0; i < level.obstacleIds.Count; i++)
            {
                mapTemplateText = i != (level.obstacleIds.Count - 1) ? mapTemplateText + level.obstacleIds[i] + "_" : mapTemplateText + level.obstacleIds[i];
            }
            mapTemplateText += "_";
            Debug.Log("Analytic Game Win Map " + mapTemplateText);
            var eventData = new Dictionary<string, object>();
            eventData.Add("mapID", mapTemplateText);
            TalkingDataGA.OnEvent("Win Map", eventData);
        }
    }
    public void SendLoseEvent(int mapID)
    {
        Level level = GameManager.Instance.GetLevelWithID(mapID);

        string mapTemplateText = "_";
        if (level != null)
        {
            for (int i = 0; i < level.obstacleIds.Count; i++)
            {
                // Same encoding as the win event, so win and lose reports for one level carry
                // identical mapID strings.
                mapTemplateText = i != (level.obstacleIds.Count - 1) ? mapTemplateText + level.obstacleIds[i] + "_" : mapTemplateText + level.obstacleIds[i];
            }
            mapTemplateText += "_";
            Debug.Log("Analytic Game Lose Map " + mapTemplateText);
            var eventData = new Dictionary<string, object>();
            eventData.Add("mapID", mapTemplateText);
            TalkingDataGA.OnEvent("Lose Map", eventData);
        }
    }

    public void FreeGoldButtonCompleted()
    {
        Debug.Log("Analytic FreeGoldButtonCompleted");
        TalkingDataGA.OnEvent("FreeGoldButtonCompleted", null);
    }

    public void InitTalkingdataAnalytics()
    {
        // The flag is set before the SDK starts, so repeated calls skip both the start and the
        // account setup.
        if (!IsTalkingdataAnalyticsInited)
        {
            IsTalkingdataAnalyticsInited = true;
            TalkingDataGA.OnStart(TalkingdataAppID, TalkingdataChannelID);
            TDGAAccount.SetAccount(TalkingDataGA.GetDeviceId()).SetAccountType(AccountType.ANONYMOUS);
        }
    }
}
