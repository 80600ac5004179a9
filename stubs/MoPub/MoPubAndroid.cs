// Plain stand-in for the MoPub SDK's MoPubAndroid: a local ad network that always fills and answers at once through MoPubManager's events.
using System.Collections.Generic;

public class MoPubAndroid : MoPubBase
{
    static readonly HashSet<string> Banners = new HashSet<string>();

    // Consent values; settable so a host or test can stand in for the user's choice.
    public static bool CanCollectPersonalInfo { get; set; } = true;
    public static Consent.Status CurrentConsentStatus { get; set; } = Consent.Status.Unknown;
    public static bool ShouldShowConsentDialog { get; set; }
    public static bool? IsGdprApplicable { get; set; } = false;

    public static bool IsSdkInitialized { get; private set; }

    public static void InitializeSdk(SdkConfiguration config)
    {
        IsSdkInitialized = true;
        MoPubManager.RaiseSdkInitialized(config.AdUnitId);
    }

    public static void RequestInterstitialAd(string adUnitId, string keywords = "", string userDataKeywords = "") =>
        MoPubManager.RaiseInterstitialLoaded(adUnitId);

    /// <summary>The ad is shown and closed at once.</summary>
    public static void ShowInterstitialAd(string adUnitId)
    {
        MoPubManager.RaiseInterstitialShown(adUnitId);
        MoPubManager.RaiseInterstitialDismissed(adUnitId);
    }

    public static void RequestRewardedVideo(string adUnitId) => MoPubManager.RaiseRewardedVideoLoaded(adUnitId);

    /// <summary>The video is shown, rewards 1 "reward" and closes at once.</summary>
    public static void ShowRewardedVideo(string adUnitId)
    {
        MoPubManager.RaiseRewardedVideoShown(adUnitId);
        MoPubManager.RaiseRewardedVideoReceivedReward(adUnitId, "reward", 1f);
        MoPubManager.RaiseRewardedVideoClosed(adUnitId);
    }

    /// <summary>A 50-unit high banner loads at once.</summary>
    public static void CreateBanner(string adUnitId)
    {
        Banners.Add(adUnitId);
        MoPubManager.RaiseAdLoaded(adUnitId, 50f);
    }

    public static void DestroyBanner(string adUnitId) => Banners.Remove(adUnitId);

    /// <summary>True between CreateBanner and DestroyBanner.</summary>
    public static bool HasBanner(string adUnitId) => Banners.Contains(adUnitId);
}
