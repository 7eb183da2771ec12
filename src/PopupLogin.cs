/*
 * Login screen that offers social login, guest login, fast login with a stored token, and offline
 * play. Start decides the first step from network reachability and whether a token is stored. The
 * Social callbacks and OnLoginSuccess update the status text and the buttons. Both success and
 * offline play fade the panel out and deactivate it. Connect sends the Google Play Games identity
 * to the network manager, and gameCenterLoginCallback is the static entry that native iOS code
 * calls.
 */
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

public class PopupLogin : MonoBehaviour {
    public Button loginButton;
    public Button guestButton;
    public Button offlineButton;
    public Text statusText;

    void Start() {
        var reachability = Application.internetReachability;
        // With no network, both login paths are disabled and only the offline button remains.
        if (reachability == NetworkReachability.NotReachable) {
            loginButton.interactable = false;
            guestButton.interactable = false;
            offlineButton.gameObject.SetActive(true);
        }
        else if (tokenExists) {
            guestButton.gameObject.SetActive(false);
            T1NetworkManager.instance.LoginFast();
        }
    }

    public static bool tokenExists {
        get {
            return !string.IsNullOrEmpty(Global.userData.token);
        }
    }

    public void OnSocialAuthenticating() {
        statusText.text = Global.desc.getStrings("ui.authenticating").text;
        loginButton.interactable = false;
        guestButton.interactable = false;
    }

    public void OnSocialLoginFailed() {
        statusText.text = string.Empty;
        loginButton.interactable = true;
        guestButton.interactable = true;
        // After a failed social login, both buttons are enabled again and offline play is offered
        // as a fallback.
        offlineButton.gameObject.SetActive(true);
    }

    public void OnSocialAuthenticated() {
        statusText.text =  Global.desc.getStrings("ui.retreiving").text;
        Connect();
    }

    public void OnLoginSuccess() {
        loginButton.interactable = false;
        guestButton.interactable = false;
        statusText.text = Global.desc.getStrings("ui.login_complete").text;
        StartCoroutine(FadeIn());
    }

    IEnumerator FadeIn() {
        // The two-second pause leaves the status message readable before the panel fades.
        yield return new WaitForSeconds(2);

        var canvasGroup = GetComponent<CanvasGroup>();
        yield return StartCoroutine(Util.DoFade(0.5f, (t) => {
            // Alpha follows 1 - t, so the panel becomes transparent as t grows.
            canvasGroup.alpha = 1 - t;
        }));

        gameObject.SetActive(false);
    }

    public void OnLogin() {
        // A stored token takes priority over a new platform login.
        if (tokenExists) {
            T1NetworkManager.instance.LoginFast();
        }
        else {
            App.Login();
        }
    }

    public void OnGuest() {
        T1NetworkManager.instance.LoginGuest();
    }

    public void OnOffline() {
        loginButton.interactable = false;
        guestButton.interactable = false;
        statusText.text = Global.desc.getStrings("ui.offline").text;
        StartCoroutine(FadeIn());
    }

    public static void Connect() {
        string serverAuthCode = GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode();
        // Sends the Play Games user id, the local social user name and the server auth code to the
        // server.
        T1NetworkManager.instance.LoginAndroid(
            GooglePlayGames.PlayGamesPlatform.Instance.GetUserId(),
            UnityEngine.Social.localUser.userName, serverAuthCode);
    }

    delegate void GameCenterCallback();

    /// <summary>
    /// Imports a native function from the statically linked iOS plugin, which is passed the
    /// callback below.
    /// </summary>
    [DllImport("__Internal", EntryPoint = "_GameCenterSetup")]
    private static extern bool _GameCenterSetup(GameCenterCallback callback);

    /// <summary>
    /// Native code can only call a static method marked this way when the build is ahead-of-time
    /// compiled, as it is on iOS.
    /// </summary>
    [MonoPInvokeCallback(typeof(GameCenterCallback))]
    public static void gameCenterLoginCallback() {
        T1NetworkManager.instance.LoginIOS();
    }
}
