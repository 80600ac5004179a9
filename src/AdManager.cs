/*
 * Runs one persistent controller for banner, interstitial and rewarded-video ads through the MoPub
 * Android bridge. Start initializes the SDK, and the SDK-initialized callback waits 0.1 s, reads
 * the consent values, then requests a rewarded video, an interstitial and a banner. After that,
 * the SDK event handlers keep the static availability flags in step and request a fresh ad
 * whenever one fails, expires, is dismissed or pays out. Callers check isRewardedReady or
 * canShowInterstitialAd and call the show methods. Interstitials are held back by a cooldown
 * counted from _lastInterstitialTime, which both a dismissed interstitial and a granted reward
 * restart.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using System.Collections.Generic;


using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class AdManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first AdManager to wake. Any later copy destroys itself in Awake, so this always
    /// points to the surviving object.
    /// </summary>
    public static AdManager instance;

    /// <summary>
    /// Seconds that must pass after _lastInterstitialTime before another interstitial may show.
    /// Start overwrites it from FirebaseController, and showInterstitial grows it.
    /// </summary>
    public static float interstitialCooldown = 30f;
    public static float adIntervalChange = 0f;
    public static float defaultAdInterval = 30;

    public static bool rewardedCompleted = false;

    /// <summary>
    /// True from the moment showRewarded asks the SDK to play until the video closes or fails to
    /// play. It is false when no video was loaded.
    /// </summary>
    public static bool rewardedOpened = false;
    public static int remoteInitialNoAd=1;

    /// <summary>
    /// These consent fields are filled by UpdateConsentValues after SDK init and refreshed by
    /// ConsentStatusChanged.
    /// </summary>
    private MoPubBase.Consent.Status _currentConsentStatus;
    private bool _canCollectPersonalInfo;
    private bool _shouldShowConsentDialog;

    /// <summary>
    /// Only index 0 of each array is ever read. That unit is used for every request and show, and
    /// every event handler compares against it.
    /// </summary>
    private readonly string[] _bannerAdUnits = { "YOUR_BANNER_AD_UNIT_ID" };
    private readonly string[] _interstitialAdUnits = { "YOUR_INTERSTITIAL_AD_UNIT_ID" };
    private readonly string[] _rewardedVideoAdUnits = { "YOUR_REWARDED_VIDEO_AD_UNIT_ID" };
    private bool? _isGdprApplicable = false;

    /// <summary>
    /// Backdrop behind the banner. OnAdLoadedEvent shows and sizes it, and it is hidden when the
    /// banner fails or collapses.
    /// </summary>
    public Image bannerBackgroundGo;

    /// <summary>
    /// Holds the reward action passed to showRewarded. It is invoked once and then set to null, so
    /// repeated reward events from one show cannot pay twice.
    /// </summary>
    public event Action OnRewardedVideoWatched = () => { };
    /// <summary>
    /// Fired each time a rewarded video finishes loading, so UI can enable reward buttons.
    /// </summary>
    public static Action OnRewardedReady;

    /// <summary>
    /// Both flags are true only between a loaded event and the show, failure, expiry or close that
    /// clears them.
    /// </summary>
    public static bool _rewardedAvailable = false;
    public static bool _interstitialAvailable = false;
    /// <summary>
    /// Counted in Time.realtimeSinceStartup, so the cooldown keeps running while the game is paused
    /// or timeScale is 0.
    /// </summary>
    private static float _lastInterstitialTime = 0;

    /// <summary>
    /// Set true when a reward is granted and reset to false when the video closes.
    /// </summary>
    private bool isRewardedGet = false;

    /// <summary>
    /// A single slot: a newer showInterstitial call replaces any callback still waiting. It is
    /// cleared after running once.
    /// </summary>
    private Action interstitialCloseCallback = null;

    /// <summary>
    /// Keeps one instance across scene loads. A duplicate still gets OnEnable before its deferred
    /// destruction, and its OnDisable then removes the handlers it added.
    /// </summary>
    private void Awake()
    {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
            Init();
        }
        else {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Starts the cooldown clock at wake-up. With a cooldown of 30, a showInterstitial call at 12 s
    /// is skipped, while one at 31 s shows if an ad is loaded.
    /// </summary>
    private void Init()
    {
        _lastInterstitialTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Subscribes to every MoPubManager static event. OnDisable removes exactly the same set, so a
    /// destroyed object is not left attached to static events.
    /// </summary>
    private void OnEnable()
    {
        MoPubManager.OnSdkInitializedEvent += OnSdkInitializedEvent;
        MoPubManager.OnConsentStatusChangedEvent += OnConsentStatusChangedEvent;
        MoPubManager.OnConsentDialogLoadedEvent += OnConsentDialogLoadedEvent;
        MoPubManager.OnConsentDialogFailedEvent += OnConsentDialogFailedEvent;
        MoPubManager.OnConsentDialogShownEvent += OnConsentDialogShownEvent;
        MoPubManager.OnAdLoadedEvent += OnAdLoadedEvent;
        MoPubManager.OnAdFailedEvent += OnAdFailedEvent;
        MoPubManager.OnAdClickedEvent += OnAdClickedEvent;
        MoPubManager.OnAdExpandedEvent += OnAdExpandedEvent;
        MoPubManager.OnAdCollapsedEvent += OnAdCollapsedEvent;
        MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailedEvent;
        MoPubManager.OnInterstitialShownEvent += OnInterstitialShownEvent;
        MoPubManager.OnInterstitialClickedEvent += OnInterstitialClickedEvent;
        MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissedEvent;
        MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpiredEvent;
        MoPubManager.OnRewardedVideoLoadedEvent += OnRewardedVideoLoadedEvent;
        MoPubManager.OnRewardedVideoFailedEvent += OnRewardedVideoFailedEvent;
        MoPubManager.OnRewardedVideoExpiredEvent += OnRewardedVideoExpiredEvent;
        MoPubManager.OnRewardedVideoShownEvent += OnRewardedVideoShownEvent;
        MoPubManager.OnRewardedVideoClickedEvent += OnRewardedVideoClickedEvent;
        MoPubManager.OnRewardedVideoFailedToPlayEvent += OnRewardedVideoFailedToPlayEvent;
        MoPubManager.OnRewardedVideoReceivedRewardEvent += OnRewardedVideoReceivedRewardEvent;
        MoPubManager.OnRewardedVideoClosedEvent += OnRewardedVideoClosedEvent;
        MoPubManager.OnRewardedVideoLeavingApplicationEvent += OnRewardedVideoLeavingApplicationEvent;
    }

    private void OnDisable()
    {
        MoPubManager.OnSdkInitializedEvent -= OnSdkInitializedEvent;
        MoPubManager.OnConsentStatusChangedEvent -= OnConsentStatusChangedEvent;
        MoPubManager.OnConsentDialogLoadedEvent -= OnConsentDialogLoadedEvent;
        MoPubManager.OnConsentDialogFailedEvent -= OnConsentDialogFailedEvent;
        MoPubManager.OnConsentDialogShownEvent -= OnConsentDialogShownEvent;
        MoPubManager.OnAdLoadedEvent -= OnAdLoadedEvent;
        MoPubManager.OnAdFailedEvent -= OnAdFailedEvent;
        MoPubManager.OnAdClickedEvent -= OnAdClickedEvent;
        MoPubManager.OnAdExpandedEvent -= OnAdExpandedEvent;
        MoPubManager.OnAdCollapsedEvent -= OnAdCollapsedEvent;
        MoPubManager.OnInterstitialLoadedEvent -= OnInterstitialLoadedEvent;
        MoPubManager.OnInterstitialFailedEvent -= OnInterstitialFailedEvent;
        MoPubManager.OnInterstitialShownEvent -= OnInterstitialShownEvent;
        MoPubManager.OnInterstitialClickedEvent -= OnInterstitialClickedEvent;
        MoPubManager.OnInterstitialDismissedEvent -= OnInterstitialDismissedEvent;
        MoPubManager.OnInterstitialExpiredEvent -= OnInterstitialExpiredEvent;
        MoPubManager.OnRewardedVideoLoadedEvent -= OnRewardedVideoLoadedEvent;
        MoPubManager.OnRewardedVideoFailedEvent -= OnRewardedVideoFailedEvent;
        MoPubManager.OnRewardedVideoExpiredEvent -= OnRewardedVideoExpiredEvent;
        MoPubManager.OnRewardedVideoShownEvent -= OnRewardedVideoShownEvent;
        MoPubManager.OnRewardedVideoClickedEvent -= OnRewardedVideoClickedEvent;
        MoPubManager.OnRewardedVideoFailedToPlayEvent -= OnRewardedVideoFailedToPlayEvent;
        MoPubManager.OnRewardedVideoReceivedRewardEvent -= OnRewardedVideoReceivedRewardEvent;
        MoPubManager.OnRewardedVideoClosedEvent -= OnRewardedVideoClosedEvent;
        MoPubManager.OnRewardedVideoLeavingApplicationEvent -= OnRewardedVideoLeavingApplicationEvent;
    }
    /// <summary>
    /// Initializes the SDK with the interstitial unit as the configuration unit. No ad is requested
    /// until OnSdkInitializedEvent arrives.
    /// </summary>
    void Start()
    {        
        MoPubBase.SdkConfiguration sdkConfiguration;

        sdkConfiguration = new MoPubBase.SdkConfiguration();
        sdkConfiguration.AdUnitId = _interstitialAdUnits[0];
        MoPubAndroid.InitializeSdk(sdkConfiguration);
        // Resets the static cooldown to the remote value, dropping any growth still held in the
        // static field.
        interstitialCooldown = FirebaseController.InterstitialCooldown;
    }

    /// <summary>
    /// Consent values are read first, and then the three ad types are requested in a fixed order:
    /// rewarded, interstitial, banner.
    /// </summary>
    private void SdkInitialized() {

        UpdateConsentValues();

        RequestRewarded();

        RequestInterstitial();

        RequestBanner();
    }

    private void OnSdkInitializedEvent(string adUnitId)
    {
        Debug.Log("OnSdkInitializedEvent: " + adUnitId);
        StartCoroutine(SDKInitializeDelayed());
    }
    /// <summary>
    /// WaitForSeconds counts scaled time, so if Time.timeScale is 0 the first ad requests wait
    /// until time runs again.
    /// </summary>
    IEnumerator SDKInitializeDelayed()
    {
        yield return new WaitForSeconds(0.1f);
        SdkInitialized();
    }

    private void OnConsentStatusChangedEvent(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollectPersonalInfo)
    {
        Debug.Log("OnConsetStatusChangedEvent: old=" + oldStatus + " new=" + newStatus + " personalInfoOk=" + canCollectPersonalInfo);
        ConsentStatusChanged(newStatus, canCollectPersonalInfo);
    }

    private void OnConsentDialogLoadedEvent()
    {
        Debug.Log("OnConsentDialogLoadedEvent: dialog loaded");
    }

    private void OnConsentDialogFailedEvent(string err)
    {
        Debug.Log("OnConsentDialogFailedEvent: " + err);
    }

    private void OnConsentDialogShownEvent()
    {
        Debug.Log("OnConsentDialogShownEvent: dialog shown");
    }

    /// <summary>
    /// Converts density-independent height to pixels with 160 dpi as scale 1. A 50-unit banner at
    /// 480 dpi gives scale 3 and 150 px, and the cast truncates any fraction.
    /// </summary>
    private int CalculateBannerHeight(float bannerHeight)
    {
        float dpiScale = Screen.dpi / 160;
        return (int) (bannerHeight * dpiScale);
    }

    private void OnAdLoadedEvent(string adUnitId, float height)
    {
        Debug.Log("OnAdLoadedEvent: " + adUnitId + " height: " + height);

        // Only the banner unit drives the backdrop; loaded events for other units are just logged.
        if (_bannerAdUnits[0].Equals(adUnitId))
        {

            Debug.Log(" OPENING BG ");

            bannerBackgroundGo.gameObject.SetActive(true);

            // On iPhone, a bottom safe-area inset above 50 px forces the banner height to 54
            // before scaling.
            if (Application.platform==RuntimePlatform.IPhonePlayer)
            {
                if (Screen.safeArea.yMin>50)
                {
                   height=54; 
                }
            }

            // Adds the bottom inset (safeArea.yMin) so the backdrop also covers the area below the
            // banner.
            float backdropPixels= CalculateBannerHeight(height)+Screen.safeArea.yMin;

            // Scales screen pixels to a layout 1920 units high. A 150 px banner with no inset on a
            // 2400 px screen gives 1920 × 150 / 2400 = 120 units.
            var backdropHeight = 1920f * backdropPixels / Screen.height;
            bannerBackgroundGo.rectTransform.sizeDelta = new Vector2(0, backdropHeight);
            // Puts the centre at half the height, so with a centred pivot the box spans from its
            // anchor up to backdropHeight.
            bannerBackgroundGo.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0,backdropHeight/ 2, 0);
        }
    }

    private void OnAdFailedEvent(string adUnitId, string error)
    {
        Debug.Log("OnAdFailedEvent: " + adUnitId);



        if (_bannerAdUnits[0].Equals(adUnitId))
        {
            Debug.Log(" CLOSING BANNER BG ");
            bannerBackgroundGo.gameObject.SetActive(false);
        }
    }

    private void OnAdClickedEvent(string adUnitId)
    {
        Debug.Log("OnAdClickedEvent: " + adUnitId);
    }

    private void OnAdExpandedEvent(string adUnitId)
    {
        Debug.Log("OnAdExpandedEvent: " + adUnitId);
    }

    private void OnAdCollapsedEvent(string adUnitId)
    {
        Debug.Log("OnAdCollapsedEvent: " + adUnitId);

        if (_bannerAdUnits[0].Equals(adUnitId))
        {
            Debug.Log(" CLOSING BANNER BG ");
            bannerBackgroundGo.gameObject.SetActive(false);
        }
    }

    private void OnInterstitialLoadedEvent(string adUnitId)
    {
        _interstitialAvailable = true;
        Debug.Log("OnInterstitialLoadedEvent: " + adUnitId);
    }

    /// <summary>
    /// The flag is cleared before requesting because RequestInterstitial only sends a request while
    /// _interstitialAvailable is false.
    /// </summary>
    private void OnInterstitialFailedEvent(string adUnitId, string error)
    {

        _interstitialAvailable = false;
        RequestInterstitial();
    }

    private void OnInterstitialShownEvent(string adUnitId)
    {
        Debug.Log("************INTERSTITIAL SUCCESS************");
        Tracker.TrackInterstitialsShown();
    }

    private void OnInterstitialClickedEvent(string adUnitId)
    {
        Debug.Log("************ INTERSTITIAL CLICKED**********");
        Tracker.TrackInterstitialsClicked();   
    }

    /// <summary>
    /// Restarts the cooldown, clears the flag so the new request passes RequestInterstitial's
    /// guard, then runs the caller's callback once.
    /// </summary>
    private void OnInterstitialDismissedEvent(string adUnitId)
    {
        Debug.Log("************INTERSTITIAL CLOSED************");
        _lastInterstitialTime = Time.realtimeSinceStartup;
        _interstitialAvailable = false;
        RequestInterstitial();

        if (interstitialCloseCallback != null)
        {
            interstitialCloseCallback();
            interstitialCloseCallback = null;
        }
    }


    /// <summary>
    /// An expired ad can no longer be shown, so it is treated like a failure: the flag is cleared
    /// and a new ad is requested.
    /// </summary>
    private void OnInterstitialExpiredEvent(string adUnitId)
    {
        Debug.Log("OnInterstitialExpiredEvent: " + adUnitId);
        _interstitialAvailable = false;
        RequestInterstitial();
    }

    private void OnRewardedVideoLoadedEvent(string adUnitId)
    {
        _rewardedAvailable = true;
        Debug.Log("*************REWARDED VIDEO READY********** :");
        if (OnRewardedReady != null)
            OnRewardedReady();
    }

    private void OnRewardedVideoFailedEvent(string adUnitId, string error)
    {
        Debug.Log("************ FAILED TO LOAD REWARDED ; REASON " + error + " ***********");
        _rewardedAvailable = false;
        RequestRewarded();
    }

    private void OnRewardedVideoExpiredEvent(string adUnitId)
    {
        _rewardedAvailable = false;
        RequestRewarded();
        Debug.Log("OnRewardedVideoExpiredEvent: " + adUnitId);
    }

    /// <summary>
    /// In the Editor, the reward action runs here on show and is cleared, and a new video is
    /// requested at once.
    /// </summary>
    private void OnRewardedVideoShownEvent(string adUnitId)
    {
        _rewardedAvailable = false;

        Debug.Log("*************REWARDED VIDEO ENDED**********");

        Tracker.TrackRewardedVideoShown();
        if (Application.isEditor)
        {
            if (OnRewardedVideoWatched != null) {
                OnRewardedVideoWatched ();
                OnRewardedVideoWatched = null;
            }
            RequestRewarded();
        }
    }

    private void OnRewardedVideoClickedEvent(string adUnitId)
    {
        Debug.Log("*************REWARDED VIDEO CLICKED**********");
        Tracker.TrackRewardedVideoClicked();
    }

    /// <summary>
    /// Only rewardedOpened is reset here; no new request is made.
    /// </summary>
    private void OnRewardedVideoFailedToPlayEvent(string adUnitId, string error) {
        rewardedOpened = false;
    }


    /// <summary>
    /// Restarts the interstitial cooldown, so no interstitial can show for interstitialCooldown
    /// seconds after a reward. The action then runs once, and the next video is requested.
    /// </summary>
    private void OnRewardedVideoReceivedRewardEvent(string adUnitId, string label, float amount){

        _lastInterstitialTime = Time.realtimeSinceStartup;
        isRewardedGet = true;
        if (OnRewardedVideoWatched != null) {
            OnRewardedVideoWatched ();
            OnRewardedVideoWatched = null;
        }
        _rewardedAvailable = false;

        RequestRewarded();

        Debug.Log("*************REWARDED VIDEO REWARDED**********");
    }





    /// <summary>
    /// Clears both flags and requests again, whether or not a reward was paid.
    /// </summary>
    private void OnRewardedVideoClosedEvent(string adUnitId)
    {
        rewardedOpened = false;
        _rewardedAvailable = false;
        RequestRewarded();

        isRewardedGet = false;

        Debug.Log("*************REWARDED VIDEO CLOSED**********");
    }

    private void OnRewardedVideoLeavingApplicationEvent(string adUnitId)
    {
        Debug.Log("OnRewardedVideoLeavingApplicationEvent: " + adUnitId);
    }

    /// <summary>
    /// Reflects only the loaded flag. It does not check whether a video is already open.
    /// </summary>
    public bool isRewardedReady() {
        return _rewardedAvailable;
    }

    /// <summary>
    /// When nothing is loaded, rewardAction is not stored and never runs. A new video is requested
    /// instead, and the caller gets no callback.
    /// </summary>
    public void showRewarded(Action rewardAction) {
        
        if(_rewardedAvailable){
            OnRewardedVideoWatched = rewardAction;

            Debug.Log("************ SHOWING REWARDED*************");
            
            rewardedOpened = true;
            MoPubAndroid.ShowRewardedVideo(_rewardedVideoAdUnits[0]);

        }
        else {
            RequestRewarded();
            rewardedOpened = false;
            Debug.Log("************ REWARDED NOT LOADED*************");
        }
    }

    /// <summary>
    /// The callback runs at once when the cooldown blocks or no ad is loaded. Otherwise it runs on
    /// dismissal, so callers can use it as a continuation either way.
    /// </summary>
    public void showInterstitial(Action closeCallback = null)
    {
        Debug.Log("showInterstitial called");

        interstitialCloseCallback = closeCallback;

        // The cooldown is checked before availability, so a loaded ad is kept for a later call.
        // With the last ad at 100 s, a cooldown of 30 and now at 120 s, 20 < 30 and the call is
        // skipped.
        if (Time.realtimeSinceStartup - _lastInterstitialTime < interstitialCooldown) {
            Debug.Log("... but cooldown is not reached");
            if (interstitialCloseCallback != null)
            {
                interstitialCloseCallback();
                interstitialCloseCallback = null;
            }

            return;
        }

        if (_interstitialAvailable) {

            Debug.Log("Do SHOW ADS");
            MoPubAndroid.ShowInterstitialAd(_interstitialAdUnits[0]);

            // Each shown interstitial lengthens the next wait. From the remote default of 30 s,
            // adIntervalChange = 10 makes the waits run 30, 40, 50 s; the default 0 keeps them.
            interstitialCooldown += adIntervalChange;
        }
        else
        {
            if (interstitialCloseCallback != null)
            {
                interstitialCloseCallback();
                interstitialCloseCallback = null;
            }
            Debug.Log("*******************INTERSTITIAL NOT READY*******************");
        }
    }

    /// <summary>
    /// Makes the same two checks as showInterstitial without side effects, letting callers test
    /// before calling.
    /// </summary>
    public bool canShowInterstitialAd()
    {
        if (Time.realtimeSinceStartup - _lastInterstitialTime < interstitialCooldown)
        {
            return false;
        }
        else
        {
            if (_interstitialAvailable)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    public void showRewardedForColor()
    {
    }

    /// <summary>
    /// When offline, retries by method name every 10 s until the network is reachable. Renaming
    /// this method would silently stop that retry, and the same holds for the other request
    /// methods.
    /// </summary>
    public void RequestInterstitial()
    {

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Invoke("RequestInterstitial", 10f);
            return;
        }

        // Skips the request while an interstitial is already loaded.
        if (!_interstitialAvailable)
            MoPubAndroid.RequestInterstitialAd(_interstitialAdUnits[0], "", "");
    }

    /// <summary>
    /// Unlike RequestInterstitial, this sends a request even when a video is already loaded.
    /// </summary>
    public void RequestRewarded()
    {

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Invoke("RequestRewarded", 10f);
            return;
        }

        MoPubAndroid.RequestRewardedVideo(_rewardedVideoAdUnits[0]);

    }

    public void RequestBanner()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Invoke("RequestBanner", 10f);
            return;
        }

        MoPubAndroid.CreateBanner(_bannerAdUnits[0]);
    }   

    /// <summary>
    /// Takes a snapshot of the SDK's consent state once initialization has finished.
    /// </summary>
    private void UpdateConsentValues()
    {
        Debug.Log("SDK调用追踪_14");

        _canCollectPersonalInfo = MoPubAndroid.CanCollectPersonalInfo;
        _currentConsentStatus = MoPubAndroid.CurrentConsentStatus;
        _shouldShowConsentDialog = MoPubAndroid.ShouldShowConsentDialog;
        _isGdprApplicable = MoPubAndroid.IsGdprApplicable;
    }

    /// <summary>
    /// Status and permission come from the event arguments, while the dialog flag is re-read from
    /// the SDK. _isGdprApplicable is not refreshed here.
    /// </summary>
    public void ConsentStatusChanged(MoPubBase.Consent.Status newStatus, bool canCollectPersonalInfo)
    {
        Debug.Log("SDK调用追踪_14.5");
        _canCollectPersonalInfo = canCollectPersonalInfo;
        _currentConsentStatus = newStatus;
        _shouldShowConsentDialog = MoPubAndroid.ShouldShowConsentDialog;
    }

    /// <summary>
    /// Removes only the banner. The interstitial and rewarded flows keep running.
    /// </summary>
    public void NoAdsBuy() {
        
        MoPubAndroid.DestroyBanner(_bannerAdUnits[0]);
    }

}
