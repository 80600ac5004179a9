/*
 * Reports four ad events (interstitial shown and clicked, rewarded video shown and clicked) to
 * TalkingData analytics as custom events with no parameters.
 */
using UnityEngine;

public class Tracker
{
    /// <summary>
        /// 插屏展示
        /// </summary>
    public static void TrackInterstitialsShown()
    {
        // The event name is the method name, and null attaches no extra key-value parameters; the
        // other three methods follow the same pattern.
        TalkingDataGA.OnEvent("TrackInterstitialsShown", null);
    }


    /// <summary>
    /// 插屏点击
    /// </summary>
    public static void TrackInterstitialsClicked()
    {
        TalkingDataGA.OnEvent("TrackInterstitialsClicked", null);
    }

    /// <summary>
    /// 激励广告展示
    /// </summary>
    public static void TrackRewardedVideoShown()
    {
        TalkingDataGA.OnEvent("TrackRewardedVideoShown", null);
    }

    /// <summary>
    /// 激励广告点击
    /// </summary>
    public static void TrackRewardedVideoClicked()
    {
       TalkingDataGA.OnEvent("TrackRewardedVideoClicked", null);
    }

}
