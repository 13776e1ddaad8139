/*
 * Connects the game to an Android ad and platform layer. A single persistent object uses the
 * current Unity player activity to register ad units chosen by symbol, to show or close ads by a
 * numeric type, and to quit. The activity reports ad events back through the public on* methods.
 * The videoState string links the two directions: game code sets it before a rewarded show, and
 * onAdComplete or onAdFailed reads it to run the matching game method or show a toast, then clears
 * it. Update also limits interstitials to one per 60 seconds and handles Escape, either passing
 * exit to the activity or requiring a second press within a cooldown.
 */
using UnityEngine;

public class SDKManager : MonoBehaviour
{
    /// <summary>
    /// symbol selects the ad unit set in Start, the Escape behaviour in Update and the type 4
    /// variant. Start reads it only once, so it must be set before Start runs.
    /// </summary>
    public string symbol = "";
    /// <summary>
    /// Set by callers before a rewarded ad. Empty means nothing is pending, and only the eight
    /// names checked in onAdComplete and onAdFailed have any effect.
    /// </summary>
    public string videoState = "";
    private static SDKManager instance;
    public int winCount;

    private SDKManager()
    {
    }

    /// <summary>
    /// Returns the cached instance if there is one, otherwise the first SDKManager found in the
    /// scene, otherwise a newly constructed one. The result is cached in instance.
    /// </summary>
    public static SDKManager GetInstance()
    {
        if (instance == null)
        {
            instance = FindObjectOfType<SDKManager>() ?? new SDKManager();
        }
        return instance;
    }

    private void Awake()
    {
        // Unity messages sent from native code address a GameObject by name, so this fixed name
        // lets the on* callbacks below be reached.
        gameObject.name = "SDKManager";
        // A later copy destroys itself at once, so only the first instance survives scene loads
        // and receives callbacks.
        if (instance && instance != this)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
            instance = this;
        }
    }

    private AndroidJavaClass ac;
    private AndroidJavaObject ao;

    private void Start()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaClass playerClass = ac = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // ac is disposed when Start ends, but ao stays cached and is later used for toasts in
            // Update and onAdFailed. Off Android, ao stays null.
            ao = ac.GetStatic<AndroidJavaObject>("currentActivity");

            // Each branch registers a banner, two interstitials, usually a full video and a reward
            // video. The fourth argument is passed on unchanged, and 201 matches the value the
            // banner calls in AdShowRequest_Unity use. A symbol matching no branch registers
            // nothing.
            if (symbol == "锤子")
            {
                InitializeAds("initBanner", "12891", "12891", 201, -1);
                InitializeAds("initInterstitialAd", "12892", "12892", 1001, -1);
                InitializeAds("initInterstitialAd", "12893", "12893", 1002, -1);
                InitializeAds("initFullVideo", "12894", "12894", 2001, -1);
                InitializeAds("initRewardVideo", "jili", "jili", 3001, -1);
            }
            else if (symbol == "糖果")
            {
                InitializeAds("initBanner", "12887", "12887", 201, -1);
                InitializeAds("initInterstitialAd", "12888", "12888", 1001, -1);
                InitializeAds("initInterstitialAd", "12889", "12889", 1002, -1);
                InitializeAds("initFullVideo", "12890", "12890", 2001, -1);
                InitializeAds("initRewardVideo", "jili", "jili", 3001, -1);
            }
            else if (symbol == "BMQD")
            {
                InitializeAds("initBanner", "12935", "12935", 201, -1);
                InitializeAds("initInterstitialAd", "12937", "12937", 1001, -1);
                InitializeAds("initInterstitialAd", "12956", "12956", 1002, -1);
                InitializeAds("initFullVideo", "12936", "12936", 2001, -1);
                InitializeAds("initRewardVideo", "jili", "jili", 3001, -1);
            }
            else if (symbol == "2345")
            {
                InitializeAds("initBanner", "12958", "12958", 201, -1);
                InitializeAds("initInterstitialAd", "12960", "12960", 1001, -1);
                InitializeAds("initInterstitialAd", "12968", "12968", 1002, -1);
                InitializeAds("initFullVideo", "12959", "12959", 2001, -1);
                InitializeAds("initRewardVideo", "jili", "jili", 3001, -1);
            }
            else if (symbol == "爱奇艺")
            {
                InitializeAds("initBanner", "13017", "13017", 201, -1);
                InitializeAds("initInterstitialAd", "13018", "13018", 1001, -1);
                InitializeAds("initInterstitialAd", "13019", "13019", 1002, -1);
                InitializeAds("initFullVideo", "13020", "13020", 2001, -1);
                InitializeAds("initRewardVideo", "jili", "jili", 3001, -1);
                // Only this branch also calls the activity's login method after registering.
                ao.Call("login");
            }
            else if (symbol == "小米")
            {
                // This branch registers no full video, which matches AdShowRequest_Unity returning
                // early on type 4 for the same symbol.
                InitializeAds("initBanner", "YOUR_BANNER_AD_UNIT_ID", "13075", 201, -1);
                InitializeAds("initInterstitialAd", "YOUR_INTERSTITIAL_AD_UNIT_ID", "13076", 1001, -1);
                InitializeAds("initInterstitialAd", "YOUR_INTERSTITIAL_AD_UNIT_ID", "13077", 1002, -1);
                InitializeAds("initRewardVideo", "YOUR_REWARD_VIDEO_AD_UNIT_ID", "jili", 3001, -1);
            }
            else if (symbol == "酷比")
            {
                InitializeAds("initBanner", "13078", "13078", 201, -1);
                InitializeAds("initInterstitialAd", "13080", "13080", 1001, -1);
                InitializeAds("initInterstitialAd", "13086", "13086", 1002, -1);
                InitializeAds("initFullVideo", "13079", "13079", 2001, -1);
                InitializeAds("initRewardVideo", "jili", "jili", 3001, -1);
            }
        }
    }

    /// <summary>
    /// Seconds after a first Escape press during which a second press quits.
    /// </summary>
    public float backButtonCooldown;
    private float backButtonTimer;
    private bool backButtonPressed;

    private bool showReady = true;
    private float showTime;

    private void Update()
    {
        // Counts time since the last interstitial. Example: if one is shown at 0 s, a type 3
        // request at 45 s is dropped and one at 61 s goes through.
        if (showReady == false)
        {
            showTime += Time.deltaTime;
            if (showTime > 60)
            {
                showReady = true;
                showTime = 0;
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // For these symbols exit is handed to the activity's onQuitGame. Off Android that call
            // does nothing.
            if (symbol == "OPPO" || symbol == "VIVO" || symbol == "爱奇艺" || symbol == "联想" || symbol == "美图")
            {
                Quit_Unity();
            }
            else
            {
                // Double-press exit: the first press arms backButtonPressed and restarts the
                // timer, and a second press before the cooldown ends quits.
                if (backButtonPressed)
                {
                    Debug.Log("OTHER第二次点击退出");
                    Application.Quit();
                }
                else
                {
                    Debug.Log("OTHER第一次点击退出");
                    backButtonPressed = true;
                    backButtonTimer = 0.0f;
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        AndroidJavaClass makeToast = new AndroidJavaClass("android.widget.Toast");
                        // The Toast is built and shown inside runOnUiThread so that it runs on the
                        // Android UI thread.
                        ao.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                            makeToast.CallStatic<AndroidJavaObject>("makeText", ao, "再按一次退出",makeToast.GetStatic<int>("LENGTH_SHORT")).Call("show");
                        }));
                    }
                }
            }
        }

        // Runs the timer up to the cooldown, then clamps it and disarms the press. Example: with a
        // cooldown of 2, a first press resets the timer to 0, and about 2 s later
        // backButtonPressed clears. With a cooldown of 0 this block never runs, so a first press
        // stays armed.
        if (backButtonTimer < backButtonCooldown)
        {
            backButtonTimer += Time.deltaTime;
            if (backButtonTimer >= backButtonCooldown)
            {
                backButtonTimer = backButtonCooldown;
                backButtonPressed = false;
            }
        }
    }

    /// <summary>
    /// Shortcut for showing the banner. Type 1 ignores the param value.
    /// </summary>
    public void ShowB()
    {
        AdShowRequest_Unity(1, 201);
    }

    /// <summary>
    /// Calls the named Java method on the cached activity with all four values. ao must already be
    /// set, so this is only called from Start's Android branch.
    /// </summary>
    private void InitializeAds(string Method, string adId, string openId, int param, int limit)
    {
        ao.Call(Method, adId, openId, param, limit);
    }

    /// <summary>
    /// Dispatches on Type: 1 and 2 show or close the banner at a fixed 201, 11 and 22 handle the
    /// native banner, 3 is the throttled interstitial, 4 the full video, 5 the reward video, 33 the
    /// native interstitial and 6 the splash. Other values do nothing. The activity is looked up
    /// afresh rather than taken from ao.
    /// </summary>
    public void AdShowRequest_Unity(int Type, int param)
    {
        Debug.Log("展示广告  " + Type + "   " + param);
        if (Application.platform == RuntimePlatform.Android)
        {
            using AndroidJavaClass ac = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = ac.GetStatic<AndroidJavaObject>("currentActivity");
            if (currentActivity != null)
            {
                if (Type == 1)
                {
                    //AD_Banner_Show
                    currentActivity.Call("showBanner", 201);
                }
                else if (Type == 2)
                {
                    currentActivity.Call("closeBanner", 201);
                }
                else if (Type == 11)
                {
                    currentActivity.Call("showNativeBanner", param);
                }
                else if (Type == 22)
                {
                    currentActivity.Call("closeNativeBanner", param);
                }
                else if (Type == 3)
                {
                    // Requests that arrive while showReady is false are dropped, and Update sets
                    // the flag back after 60 seconds.
                    if (showReady == true)
                    {
                        currentActivity.Call("showInterstitialAd", param);
                        showReady = false;
                    }
                    //AD_Interstitial_Show
                }
                else if (Type == 4)
                {
                    // For one symbol, type 4 shows an interstitial instead, outside the 60 s
                    // limit. For another symbol it shows nothing.
                    if (symbol == "魅族")
                    {
                        currentActivity.Call("showInterstitialAd", param);
                        return;
                    }
                    else if (symbol == "小米")
                    {
                        return;
                    }
                    currentActivity.Call("showFullVideo", param);
                }
                else if (Type == 5)
                {
                    currentActivity.Call("showRewardVideo", param);
                }
                else if (Type == 33)
                {
                    currentActivity.Call("showNativeInterstitialAd", param);
                }
                else if (Type == 6)
                {
                    currentActivity.Call("showSplashAd");
                }
            }
        }
    }


    /// <summary>
    /// Leaves quitting to the activity, because Application.Quit is not called on this path.
    /// </summary>
    public void Quit_Unity()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            using (AndroidJavaClass ac = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                AndroidJavaObject currentActivity = ac.GetStatic<AndroidJavaObject>("currentActivity");
                currentActivity.Call("onQuitGame");
            }
        }
    }

    #region 接收广告事件

    /// <summary>
    /// The activity calls these handlers with event data, and most of them only log it.
    /// </summary>
    public void onAdReady(System.Object obj)
    {
        Debug.Log("WDunity_onAdReady:" + obj.ToString());
    }

    public void onAdClose(System.Object obj)
    {
        Debug.Log("WDunity_onAdClose:" + obj.ToString());
    }

    public void onAdShow(System.Object obj)
    {
        Debug.Log("WDunity_onAdShow:" + obj.ToString());
    }

    /// <summary>
    /// For the rewarded states, a failed ad shows a toast and clears videoState, so a later
    /// completion grants nothing. Other states are left unchanged.
    /// </summary>
    public void onAdFailed(System.Object obj)
    {
        Debug.Log("WDunity_onAdFailed:" + obj.ToString());
        if (videoState == "DailyReward" || videoState == "Revive" || videoState == "win*3" || videoState == "reviveWeapon" || videoState == "UpdateShop" || videoState == "FreeSpin" || videoState == "FreeDia" || videoState == "FreeGold")
        {
            AndroidJavaClass makeToast = new AndroidJavaClass("android.widget.Toast");
            ao.Call("runOnUiThread", new AndroidJavaRunnable(() => {
                makeToast.CallStatic<AndroidJavaObject>("makeText", ao, "广告未准备好，请稍后再试！", makeToast.GetStatic<int>("LENGTH_SHORT")).Call("show");
            }));
            videoState = "";
        }
    }

    public void onAdClick(System.Object obj)
    {
        Debug.Log("WDunity_onAdClick:" + obj.ToString());
    }

    public void onAdComplete(System.Object obj)
    {
        Debug.Log("WDunity_onAdComplete:" + obj.ToString());
        // Each branch finds its target by GameObject name, calls one method and clears videoState
        // so the action runs once per ad.
        if (videoState == "DailyReward")
        {
            GameObject.Find("DailyReward(Clone)").GetComponent<GetResources>().DailyReward();
            videoState = "";
        }
        else if (videoState == "Revive")
        {
            GameObject.Find("_MainConfig").GetComponent<MainConfig>().StoryModeRevive();
            videoState = "";
        }
        else if (videoState == "win*3")
        {
            // Called twice, so the resource is applied twice for this state.
            GameObject.Find("GetResourcesPlayMode").GetComponent<GetResources>().SetResource();
            GameObject.Find("GetResourcesPlayMode").GetComponent<GetResources>().SetResource();
            videoState = "";
        }
        else if (videoState == "reviveWeapon")
        {
            GameObject.Find("_MainConfig").GetComponent<MainConfig>().ReviveWEA();
            videoState = "";
        }
        else if (videoState == "UpdateShop")
        {
            GameObject.Find("ShopMenu").GetComponent<ShopMainMenu>().Refresh();
            videoState = "";
        }
        else if (videoState == "FreeSpin")
        {
            GameObject.Find("400.Ruletka").GetComponent<Spin>().DoSpin();
            videoState = "";
        }
        else if (videoState == "FreeDia")
        {
            // FreeDia and FreeGold call the same method with their amounts in opposite argument
            // positions.
            GameObject.Find("Menu").GetComponent<Menu>().SetGoldGem(0, 200);
            videoState = "";
        }
        else if (videoState == "FreeGold")
        {
            GameObject.Find("Menu").GetComponent<Menu>().SetGoldGem(10000, 0);
            videoState = "";
        }
    }

    #endregion
}
