/*
 * xUnit tests for AdManager, the vendor ad manager and the exit script, run against the simulated
 * engine and the SDK members brought in with using static. The Raise… calls fire SDK callbacks by
 * ad unit id, and the consent properties act as values reported by the SDK. Each test builds an
 * AdManager with Ads and advances the clock with Engine.Run. It reads results from AdManager's
 * static availability flags, from TalkingDataGA.Events, and, through reflection, from private
 * consent fields. The constructor clears these statics because they outlive each test instance,
 * and tests that change other statics put them back at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MoPubAndroid;
using static MoPubBase.Consent;
using static MoPubManager;

public class AdTests
{
    /// <summary>
    /// Unit ids that the tests pass to the Raise… callbacks and to HasBanner; the tests assume
    /// AdManager registers the same ids.
    /// </summary>
    const string Banner = "YOUR_BANNER_AD_UNIT_ID", Inter = "YOUR_INTERSTITIAL_AD_UNIT_ID", Rewarded = "YOUR_REWARDED_VIDEO_AD_UNIT_ID";

    public AdTests()
    {
        // AdManager.instance, both availability flags and adIntervalChange are static and so are
        // reset here. Otherwise one test's loaded ads or cooldown change would carry into the
        // next.
        Engine.Reset();
        TalkingDataGA.Events.Clear();
        AdManager.instance = null;
        AdManager._interstitialAvailable = AdManager._rewardedAvailable = false;
        AdManager.adIntervalChange = 0;
    }

    // Runs past the SDK's delayed init, which sends the first requests.
    static AdManager Ads(float seconds = 0.2f)
    {
        var go = new GameObject("ads");
        // The object is built inactive, so the FirebaseController, the AdManager and the hidden
        // banner backdrop are all in place before activation starts them.
        go.SetActive(false);
        go.AddComponent<FirebaseController>();
        var ads = go.AddComponent<AdManager>();
        var bg = new GameObject("bg");
        bg.transform.SetParent(go.transform);
        ads.bannerBackgroundGo = bg.AddComponent<Image>();
        bg.SetActive(false);
        go.SetActive(true);
        Engine.Run(seconds);
        return ads;
    }

    /// <summary>
    /// Counts the tracked events with the given id.
    /// </summary>
    static int Count(string id) => TalkingDataGA.Events.Count(e => e.Key == id);

    /// <summary>
    /// Reads four private instance fields by name and joins their values with commas, for example
    /// "False,Denied,True,True". If a field is renamed, GetField returns null and the GetValue call
    /// throws.
    /// </summary>
    static string Consent(AdManager a) => string.Join(",", new[] { "_canCollectPersonalInfo", "_currentConsentStatus", "_shouldShowConsentDialog", "_isGdprApplicable" }
        .Select(n => typeof(AdManager).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a)));

    [Fact]
    public void InterstitialWaitsForCooldownThenShowsAndRestartsIt()
    {
        // With a 5 s cooldown stored before start, the first show comes too early: the close
        // callback runs at once and nothing is tracked as shown.
        PlayerPrefs.SetInt("InterstitialCooldown", 5);
        var ads = Ads();
        int closed = 0, shownBeforeClose = 0;
        ads.showInterstitial(() => closed++);
        Assert.Equal((1, 0), (closed, Count("TrackInterstitialsShown")));
        // After 5 s the show goes through. Reading the count inside the close callback proves the
        // shown event is logged before close runs. The dismissal leaves an interstitial available
        // but restarts the cooldown.
        Engine.Run(5);
        ads.showInterstitial(() => { closed++; shownBeforeClose = Count("TrackInterstitialsShown"); });
        RaiseInterstitialDismissed(Inter);
        Assert.Equal((2, 1), (closed, shownBeforeClose));
        Assert.True(AdManager._interstitialAvailable);
        Assert.False(ads.canShowInterstitialAd());
    }

    [Fact]
    public void OfflineRequestsRetryAfter10sAndUnloadedAdClosesAtOnce()
    {
        // Offline for the first 40.2 s, so showing just runs the close callback. Back online,
        // nothing has loaded after 9.5 s, but the interstitial, the rewarded ad and the banner
        // backdrop are all in by 10.2 s.
        Application.internetReachability = NetworkReachability.NotReachable;
        var ads = Ads(40.2f);
        int closed = 0;
        ads.showInterstitial(() => closed++);
        Assert.Equal((1, 0), (closed, Count("TrackInterstitialsShown")));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        var loaded = () => (AdManager._interstitialAvailable, AdManager._rewardedAvailable, ads.bannerBackgroundGo.gameObject.activeSelf);
        Engine.Run(9.5f);
        Assert.Equal((false, false, false), loaded());
        Engine.Run(0.7f);
        Assert.Equal((true, true, true), loaded());
    }

    [Fact]
    public void ShownAdLengthensCooldownAndRewardRestartsIt()
    {
        // With adIntervalChange at 10, a shown ad leaves no interstitial allowed 35 s later and
        // one allowed 40.2 s later. A reward then blocks it again. The static is set back to 0 at
        // the end.
        AdManager.adIntervalChange = 10;
        var ads = Ads(30.2f);
        ads.showInterstitial();
        Engine.Run(35);
        Assert.False(ads.canShowInterstitialAd());
        Engine.Run(5.2f);
        Assert.True(ads.canShowInterstitialAd());
        RaiseRewardedVideoReceivedReward(Rewarded, "reward", 1);
        Assert.False(ads.canShowInterstitialAd());
        AdManager.adIntervalChange = 0;
    }

    [Fact]
    public void RewardActionRunsOnce()
    {
        // Runs once as the player and once in the editor. The reward callback calls the action
        // once; a second show with _rewardedAvailable cleared must not call it again, while
        // isRewardedReady still reports true.
        foreach (bool editor in new[] { false, true })
        {
            Engine.Reset();
            Application.isEditor = editor;
            var ads = Ads();
            int rewards = 0;
            ads.showRewarded(() => rewards++);
            RaiseRewardedVideoReceivedReward(Rewarded, "reward", 1);
            Assert.Equal(1, rewards);
            AdManager._rewardedAvailable = false;
            ads.showRewarded(() => rewards++);
            Assert.True(rewards == 1 && ads.isRewardedReady());
        }
    }

    [Fact]
    public void BannerBackdropFollowsDpiSafeAreaAndHeight()
    {
        // Screen of 2400 px at 320 dpi with the safe area starting 60 px up: the backdrop must be
        // 128 high, sitting at y 64.
        Screen.dpi = 320;
        Screen.height = 2400;
        Screen.safeArea = new Rect(0, 60, 1080, 2300);
        var ads = Ads();
        var bg = ads.bannerBackgroundGo;
        Assert.True(bg.gameObject.activeSelf && HasBanner(Banner));
        Assert.Equal(128f, bg.rectTransform.sizeDelta.y, 3);
        Assert.Equal(64f, bg.rectTransform.anchoredPosition3D.y, 3);
        Application.platform = RuntimePlatform.IPhonePlayer;
        // On iPhone, a 50-high banner load makes the backdrop 134.4 high, and 120 once the safe
        // area starts 50 px up.
        RaiseAdLoaded(Banner, 50);
        Assert.Equal(134.4f, bg.rectTransform.sizeDelta.y, 3);
        Screen.safeArea = new Rect(0, 50, 1080, 2300);
        RaiseAdLoaded(Banner, 50);
        Assert.Equal(120f, bg.rectTransform.sizeDelta.y, 3);
        // A failed banner load hides the backdrop, and NoAdsBuy removes the banner itself.
        RaiseAdFailed(Banner, "no fill");
        Assert.False(bg.gameObject.activeSelf);
        ads.NoAdsBuy();
        Assert.False(HasBanner(Banner));
    }

    [Fact]
    public void ConsentValuesFollowTheSdk()
    {
        // SDK values set before start are copied into AdManager's private fields.
        CanCollectPersonalInfo = false;
        CurrentConsentStatus = Status.Denied;
        ShouldShowConsentDialog = true;
        IsGdprApplicable = true;
        var ads = Ads();
        Assert.Equal("False,Denied,True,True", Consent(ads));
        ShouldShowConsentDialog = false;
        // After the callback from Denied to Consented with true as the last argument, the fields
        // read True,Consented,False,True. The last line then puts three SDK statics back for later
        // tests.
        RaiseConsentStatusChanged(Status.Denied, Status.Consented, true);
        Assert.Equal("True,Consented,False,True", Consent(ads));
        (CanCollectPersonalInfo, CurrentConsentStatus, IsGdprApplicable) = (true, Status.Unknown, false);
    }

    [Fact]
    public void ShownAndClickedAdsAreTracked()
    {
        // Events are compared in order, so each show must be logged before its click.
        var ads = Ads(30.2f);
        ads.showInterstitial();
        RaiseInterstitialClicked(Inter);
        ads.showRewarded(null);
        RaiseRewardedVideoClicked(Rewarded);
        Assert.Equal(new[] { "TrackInterstitialsShown", "TrackInterstitialsClicked", "TrackRewardedVideoShown", "TrackRewardedVideoClicked" },
            TalkingDataGA.Events.Select(e => e.Key));
    }

    [Fact]
    public void VendorCallbacksLoggedAndDuplicateRemovesOnlyItself()
    {
        // Each of the 14 callbacks is sent as an Emit<name>Event message with the payload [i].
        // Each must show up in the console as "i+1.[i]", for example "1.[0]" for VAdClicked.
        var names = ("VAdClicked VAdFailed VAdReady VInterstitialClicked VInterstitialClose VInterstitialFailed VInterstitialReady VInterstitialShown " +
            "VideoAdLoad VideoCompletion VideoClose VideoFailed VideoFailedToPlay VideoCloseAfterComplete").Split(' ');
        var vivo = new GameObject("vivo").AddComponent<VivoAdManager>();
        var dup = new GameObject("dup");
        dup.AddComponent<VivoAdManager>();
        var log = new StringWriter();
        var console = Console.Out;
        // Console.Out is swapped for a StringWriter and restored in finally, so a failing send
        // does not leave the console redirected.
        Console.SetOut(log);
        try
        {
            for (int i = 0; i < names.Length; i++)
                vivo.gameObject.SendMessage("Emit" + names[i] + "Event", $"[{i}]");
            Engine.Step();
        }
        finally
        {
            Console.SetOut(console);
        }
        for (int i = 0; i < names.Length; i++)
            Assert.Contains($"{i + 1}.[{i}]", log.ToString());
        // After one step the second VivoAdManager has been removed while its GameObject stays, and
        // Instance is still the first one.
        Assert.True(dup && !dup.GetComponent<VivoAdManager>());
        Assert.Same(vivo, VivoAdManager.Instance);
    }

    [Fact]
    public void BackHomeMenuKeysExitThroughVendor()
    {
        // The first step has no key pressed, so no quit may be requested.
        new GameObject("exit").AddComponent<AppExit>();
        Engine.Step();
        Assert.False(Application.QuitRequested);
        foreach (var key in new[] { KeyCode.Escape, KeyCode.Home, KeyCode.Menu })
        {
            Application.QuitRequested = false;
            // Escape, Home and Menu must each request a quit on the frame they are pressed.
            Input.SetKey(key, true);
            Engine.Step();
            Assert.True(Application.QuitRequested, key.ToString());
            Application.QuitRequested = false;
            Engine.Run(0.1f); // held: one exit call per press
            Assert.False(Application.QuitRequested, key.ToString());
            Input.SetKey(key, false);
        }
    }
}
