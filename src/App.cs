/*
 * Persistent singleton that boots the game's services and owns the ad flow. Awake keeps the first
 * instance across scenes, initialises AdMob and Unity Ads and activates Play Games. Start checks
 * Firebase dependencies, calls Global.Initialize, applies audio settings, starts music and signs
 * in. Sign-in and ad outcomes reach the UI only as UICommon.BroadcastMessage names, and static
 * timestamps throttle the between-game ad and stamp roulette rewards.
 */
using System;
using Firebase;
using Firebase.Messaging;
using GoogleMobileAds.Api;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Networking;
using UnityEngine.UI;

using Newtonsoft.Json.Linq;
using Stores;
using UnityEngine.SocialPlatforms;
using UnityEngine.Audio;

public class App : MonoBehaviour
{
    public static App instance;
    public AudioMixer mixer; 
    Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;

    void Awake()
    {
        // A second App destroys itself before touching any service, so initialisation runs once.
        if (instance != null && instance.gameObject != gameObject)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        InitAd();
        Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");

        Application.targetFrameRate = 60;
        // Play Games is activated here in Awake, before Start calls Login, so Social.localUser
        // goes through the Play Games platform.
        InitializeGooglePlayService();

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        DontDestroyOnLoad(gameObject);
    }

    void InitializeGooglePlayService()
    {
        // Requests no server auth code; only client-side sign-in is configured.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(false)
            .Build();

        GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
        // Activate the Google Play Games platform
        GooglePlayGames.PlayGamesPlatform.Activate();
    }

    public static bool isLogin
    {
        get
        {
            if (Social.localUser.authenticated)
            {
                return true;
            }
            return false;
        }
    }

    public static void Login()
    {
        if (isLogin)
        {
            return;
        }
        // Listeners get OnSocialAuthenticating at once, then exactly one of OnSocialAuthenticated
        // or OnSocialLoginFailed from the callback; an already signed-in player gets none.
        UICommon.BroadcastMessage("OnSocialAuthenticating", null);
        Social.localUser.Authenticate(loginSuccess => {
            Debug.Log("Login : " + loginSuccess);
            if (loginSuccess)
            {
                UICommon.BroadcastMessage("OnSocialAuthenticated", null);
            }
            else
            {
                UICommon.BroadcastMessage("OnSocialLoginFailed", null);
            }
        });
    }

    public void ApplySettings()
    {
        // Mixer levels in decibels; -80 is the off level for every group, while the on levels
        // differ: 0 for effects, -10 for driving, -12 for music.
        mixer.SetFloat("VolumeSFX", Global.userData.settingSound ? 0f : -80f);
        mixer.SetFloat("VolumeDriving", Global.userData.settingSound ? -10f : -80f);
        mixer.SetFloat("VolumeMusic", Global.userData.settingMusic ? -12f : -80f);
    }

    void Start()
    {
        // With missing dependencies the messaging handlers attach only after the async fix
        // succeeds; Global.Initialize and the steps below do not wait for it.
        this.dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
        if (this.dependencyStatus != Firebase.DependencyStatus.Available)
        {
            Firebase.FirebaseApp.FixDependenciesAsync().ContinueWith(task => {
                this.dependencyStatus = Firebase.FirebaseApp.CheckDependencies();
                if (this.dependencyStatus == Firebase.DependencyStatus.Available)
                {
                    InitializeFirebase();
                }
                else
                {
                    Debug.LogError(
                        "Could not resolve all Firebase dependencies: " + this.dependencyStatus);
                }
            });
        }
        else
        {
            InitializeFirebase();
        }

        Global.Initialize();

        ApplySettings();
        // Music starts through Invoke 0.1 s later, after ApplySettings has set the mixer levels.
        Invoke("StartBGM", 0.1f);

        Login();
    }

    void InitializeFirebase()
    {
        Firebase.Messaging.FirebaseMessaging.MessageReceived += OnMessageReceived;
        Firebase.Messaging.FirebaseMessaging.TokenReceived += OnTokenReceived;
    }

    public void OnMessageReceived(object sender, Firebase.Messaging.MessageReceivedEventArgs e)
    {
    }

    public void OnTokenReceived(object sender, Firebase.Messaging.TokenReceivedEventArgs token)
    {
    }

    void StartBGM()
    {
        GetComponent<AudioSource>().Play();
    }

    void Update()
    {
        // Global.touch is checked every frame because it can be null; its ticks are skipped until
        // it exists.
        if (Global.touch != null)
        {
            Global.touch.Update();
        }

        UICommon.Update();
    }

    void FixedUpdate()
    {
        if (Global.touch != null)
        {
            Global.touch.FixedUpdate();
        }
    }
    
    public static void PlayAdAndBackToLobby()
    {
        // The fader is shown first on every path, including when ads were removed by purchase.
        SetFaderActive();

        if (IAP.purchasedRemoveAd) {
            instance.OnBackToLobby();
            return;
        }

        // lastAdPlayedTime starts at 0, so no ad plays in the first 300 s of Time.time, and
        // afterwards at most one per 300 s; when blocked, the player goes straight back to the
        // lobby.
        bool canPlayAd = Time.time >= lastAdPlayedTime + AD_TIME_INTERVAL;

        if (canPlayAd) {
            lastAdPlayedTime = Time.time;
            instance.PlayAd();
        } else {
            instance.OnBackToLobby();
        }
    }

    public static void SetFaderActive()
    {
        GameObject go = GameObject.Find("UI");
        Transform fader = go.transform.Find("Fader");
        if (fader)
        {
            fader.gameObject.SetActive(true);
        }
    }

    public void OnBackToLobby()
    {
        StopGame();
    }

    public static void StopGame()
    {
        // Stops whichever of server and client is active, both for a host, before
        // GameManager.Clear.
        if (NetworkServer.active)
        {
            NetworkManager.singleton.StopServer();
        }
        if (NetworkClient.active)
        {
            NetworkManager.singleton.StopClient();
        }
        GameManager.Clear();
    }
    
    /// <summary>
    /// Starting at minus the cooltime puts the last roulette ad a full 300 s before launch, so a
    /// cooldown measured from it is already over.
    /// </summary>
    public static float lastRouletteAdPlayedTime = -ROULETTE_AD_COOLTIME;

    public void PlayRewardedAd()
    {
        if (Advertisement.IsReady("rewardedVideoZone"))
        {
            // HandleRewardedResult runs for any ShowResult; if Unity Ads is not ready the AdMob
            // interstitial is tried, whose close handler sends the same OnContinueAdPlayed.
            var options = new ShowOptions { resultCallback = HandleRewardedResult };
            Advertisement.Show("rewardedVideoZone", options);
        }
        else
        {
			Debug.Log("rewarded fallback");
			ShowInterstitialAd();
		}
    }

    public void PlayRouletteRewardedAd()
    {
        if (Advertisement.IsReady("rewardedVideoZone"))
        {
            var options = new ShowOptions {resultCallback = result =>
                {
                    // Only a finished Unity video counts; the AdMob fallback rewards on close
                    // through HandleOnRouletteAdClosed, and if neither is loaded nothing is shown
                    // or broadcast.
                    if (result == ShowResult.Finished) {
                        CallbackRouletteAdPlayed();
                    }
                }};
            Advertisement.Show("rewardedVideoZone", options);
        }
        else
        {
            Debug.Log("roulette rewarded fallback");
            if (rewardBasedVideo.IsLoaded())
            {
                rewardBasedVideo.Show();
            }
        }
    }

    void HandleRewardedResult(ShowResult result)
    {
        // Also stamps the ad time, so PlayAdAndBackToLobby waits 300 s after a continue ad too.
        lastAdPlayedTime = Time.time;
        CallbackAdPlayed();
    }

    public static void HandleOnRouletteAdClosed(object sender, EventArgs args)
    {
        // Reloads first so the next roulette request has an ad, then stamps the roulette time and
        // notifies the UI.
        RequestRewardedAd();
        CallbackRouletteAdPlayed();
    }

    public void PlayAd()
    {
        // The return to the lobby happens before the ad is shown, so it does not depend on the
        // ad's result.
        OnBackToLobby();
        // A 50/50 roll picks which network goes first, Unity Ads video or AdMob interstitial, each
        // falling back to the other; if both fail only an error is logged.
        if (UnityEngine.Random.Range(0, 100) < 50)
        {
            if (Advertisement.IsReady("video"))
            {
                ShowOptions options;
                options = new ShowOptions();
                options.resultCallback = HandleShowResultVideo;
                Advertisement.Show("video", options);
            }
            else
            {
                if (!ShowInterstitialAd())
                {
                    Debug.LogError("ads not ready");
                }
            }
        }
        else // admob
        {
            if (!ShowInterstitialAd())
            {
                if (Advertisement.IsReady("video"))
                {
                    ShowOptions options = new ShowOptions();
                    options.resultCallback = HandleShowResultVideo;
                    Advertisement.Show("video", options);
                }
                else
                {
                    Debug.LogError("ads not ready");
                }
            }
        }
    }

    void HandleShowResultVideo(ShowResult result)
    {
        lastAdPlayedTime = Time.time;
    }
    
    public static void HandleOnAdClosed(object sender, EventArgs args)
    {
        // An interstitial close can follow PlayAd or the PlayRewardedAd fallback, and in both
        // cases it reloads and broadcasts OnContinueAdPlayed.
        lastAdPlayedTime = Time.time;
        RequestInterstitial();
        CallbackAdPlayed();
    }

    static void CallbackAdPlayed()
    {
        UICommon.BroadcastMessage("OnContinueAdPlayed", null);
    }

    static void CallbackRouletteAdPlayed()
    {
        lastRouletteAdPlayedTime = Time.time;
        UICommon.BroadcastMessage("OnRouletteAdPlayed", null);
    }

    /// <summary>
    /// Written by every ad result and close handler; read only by PlayAdAndBackToLobby.
    /// </summary>
    static float lastAdPlayedTime;
    const float AD_TIME_INTERVAL = 300f; // 5min
    const string interstitialAdUnitId = "YOUR_INTERSTITIAL_AD_UNIT_ID";// store upload id
    const string bannerAdUnitId = "YOUR_BANNER_AD_UNIT_ID"; // store upload id
    const string rouletteAdId = "YOUR_REWARDED_AD_UNIT_ID";
    static InterstitialAd interstitial;
    static BannerView bannerView;
    static RewardBasedVideoAd rewardBasedVideo;
    
    public const float ROULETTE_AD_COOLTIME = 300f;

    // smart banner
    public static void InitAd()
    {
        // The banner is loaded once and hidden at once; ShowBannerAd and HideBannerAd only toggle
        // it and do nothing before InitAd.
        bannerView = new BannerView(bannerAdUnitId, AdSize.SmartBanner, AdPosition.Bottom);
        AdRequest request = new AdRequest.Builder().Build();
        bannerView.LoadAd(request);
        HideBannerAd();

        interstitial = new InterstitialAd(interstitialAdUnitId);
        // Close handlers are subscribed once here, and both full-screen ads are preloaded so they
        // can be ready at first use.
        interstitial.OnAdClosed += HandleOnAdClosed;
        RequestInterstitial();

        rewardBasedVideo = RewardBasedVideoAd.Instance;
        rewardBasedVideo.OnAdClosed += HandleOnRouletteAdClosed;
        RequestRewardedAd();
    }

    static void RequestInterstitial()
    {
        AdRequest request = new AdRequest.Builder()
            .Build();
        interstitial.LoadAd(request);
    }

    static void RequestRewardedAd()
    {
        AdRequest request = new AdRequest.Builder()
            .Build();
        rewardBasedVideo.LoadAd(request, rouletteAdId);
    }

    public static void ShowBannerAd()
    {
        if (bannerView != null)
        {
            bannerView.Show();
        }
    }

    public static void HideBannerAd()
    {
        if (bannerView != null)
        {
            bannerView.Hide();
        }
    }

    public static bool ShowInterstitialAd()
    {
        // Returns false before InitAd or when no interstitial has loaded, letting callers fall
        // back to Unity Ads.
        if (interstitial != null && interstitial.IsLoaded())
        {
            interstitial.Show();
            return true;
        }
        return false;
    }
}
