// Plain stand-in for the MoPub SDK's MoPubManager: the ad events, raised by the local network (MoPubAndroid) or by a test.
using System;

/// <summary>
/// Static here, with Raise methods that a caller invokes by hand. In the MoPub SDK, MoPubManager is
/// a MonoBehaviour whose events fire from native callbacks.
/// </summary>
public static class MoPubManager
{
    public static event Action<string> OnSdkInitializedEvent;
    public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
    /// <summary>
    /// Events that have no Raise method below can never fire in this stub.
    /// </summary>
    public static event Action OnConsentDialogLoadedEvent;
    public static event Action<string> OnConsentDialogFailedEvent;
    public static event Action OnConsentDialogShownEvent;
    public static event Action<string, float> OnAdLoadedEvent;
    public static event Action<string, string> OnAdFailedEvent;
    public static event Action<string> OnAdClickedEvent;
    public static event Action<string> OnAdExpandedEvent;
    public static event Action<string> OnAdCollapsedEvent;
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string, string> OnInterstitialFailedEvent;
    public static event Action<string> OnInterstitialShownEvent;
    public static event Action<string> OnInterstitialClickedEvent;
    public static event Action<string> OnInterstitialDismissedEvent;
    public static event Action<string> OnInterstitialExpiredEvent;
    public static event Action<string> OnRewardedVideoLoadedEvent;
    public static event Action<string, string> OnRewardedVideoFailedEvent;
    public static event Action<string> OnRewardedVideoExpiredEvent;
    public static event Action<string> OnRewardedVideoShownEvent;
    public static event Action<string> OnRewardedVideoClickedEvent;
    public static event Action<string, string> OnRewardedVideoFailedToPlayEvent;
    public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static event Action<string> OnRewardedVideoClosedEvent;
    public static event Action<string> OnRewardedVideoLeavingApplicationEvent;

    public static void RaiseSdkInitialized(string adUnitId) => OnSdkInitializedEvent?.Invoke(adUnitId);
    public static void RaiseConsentStatusChanged(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollectPersonalInfo) => OnConsentStatusChangedEvent?.Invoke(oldStatus, newStatus, canCollectPersonalInfo);
    public static void RaiseAdLoaded(string adUnitId, float height) => OnAdLoadedEvent?.Invoke(adUnitId, height);
    public static void RaiseAdFailed(string adUnitId, string error) => OnAdFailedEvent?.Invoke(adUnitId, error);
    public static void RaiseInterstitialLoaded(string adUnitId) => OnInterstitialLoadedEvent?.Invoke(adUnitId);
    public static void RaiseInterstitialShown(string adUnitId) => OnInterstitialShownEvent?.Invoke(adUnitId);
    public static void RaiseInterstitialClicked(string adUnitId) => OnInterstitialClickedEvent?.Invoke(adUnitId);
    public static void RaiseInterstitialDismissed(string adUnitId) => OnInterstitialDismissedEvent?.Invoke(adUnitId);
    public static void RaiseRewardedVideoLoaded(string adUnitId) => OnRewardedVideoLoadedEvent?.Invoke(adUnitId);
    public static void RaiseRewardedVideoShown(string adUnitId) => OnRewardedVideoShownEvent?.Invoke(adUnitId);
    public static void RaiseRewardedVideoClicked(string adUnitId) => OnRewardedVideoClickedEvent?.Invoke(adUnitId);
    public static void RaiseRewardedVideoReceivedReward(string adUnitId, string label, float amount) => OnRewardedVideoReceivedRewardEvent?.Invoke(adUnitId, label, amount);
    public static void RaiseRewardedVideoClosed(string adUnitId) => OnRewardedVideoClosedEvent?.Invoke(adUnitId);
}
