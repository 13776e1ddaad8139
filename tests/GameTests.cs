/*
 * Drives the game scripts the way the example host does: Program.Start takes a space-separated
 * start line, and Program.Command takes text commands such as hit, tap, wait, pause, back, fight
 * and video. Each test then checks scene objects, PlayerPrefs, Time.timeScale and the activity
 * calls printed to the console. xUnit builds a new GameTests instance for every test, so the
 * constructor's EngineHost.Reset and Console redirect give each test fresh state. Play and Run
 * return all output gathered so far, so tests that need only new text note its length first and
 * take a Substring afterwards. EarlyCaller exists only for the test of SDKManager.GetInstance
 * being called before the manager's Awake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What the scripts do, started as the example host starts it, then the rules that this rests on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// Collects everything the scripts print during one test; it only grows and is never cleared,
    /// which is why later checks compare lengths or count matching lines.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    /// <summary>
    /// Runs before every test, so PlayerPrefs, objects, time and quit state start empty; with
    /// parallel runs disabled, no other test can redirect Console between the reset and the
    /// assertions.
    /// </summary>
    public GameTests()
    {
        EngineHost.Reset();
        Console.SetOut(output);
    }

    /// <summary>
    /// Splits the start line on single spaces, so "story 2 BMQD chest" becomes four arguments
    /// (mode, level, channel, victory kind); a doubled space would pass an empty argument.
    /// </summary>
    string Play(string start, params string[] lines)
    {
        Program.Start(start.Split(' '));
        return Run(lines);
    }

    /// <summary>
    /// Commands run strictly in order, and the returned string is the whole output since the
    /// constructor, not just what these lines printed.
    /// </summary>
    string Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Program.Command(line);
        }
        return output.ToString();
    }

    /// <summary>
    /// Looked up again on every access, so after a restart reloads the scene it returns the new
    /// scene's config rather than a stale one.
    /// </summary>
    static MainConfig Config
    {
        get { return GameObject.Find("_MainConfig").GetComponent<MainConfig>(); }
    }

    static bool Shown(string name)
    {
        return GameObject.Find(name) != null;
    }

    /// <summary>
    /// True only when the result screen has been parented to the main camera; if the name is not
    /// found, the Find result is null and the test fails with an exception rather than a false.
    /// </summary>
    static bool BeforeCamera(string name)
    {
        return GameObject.Find(name).transform.parent == Camera.main.transform;
    }

    static int Pref(string key)
    {
        return PlayerPrefs.GetInt(key);
    }

    /// <summary>
    /// With numLvlPlayer at 4 before the start, the opened fight leaves it at 5; noads drops to 0
    /// for story 4 and survival 3 but stays 1 for story 3 and survival 2.
    /// </summary>
    [Theory]
    [InlineData("story 3", 0)]
    [InlineData("story 4", 1)]
    [InlineData("survival 2", 0)]
    [InlineData("survival 3", 1)]
    public void OpenFight_LocksTheControlsCountsTheFightAndClearsNoadsEarly(string start, int noads)
    {
        PlayerPrefs.SetInt("noads", 1);
        PlayerPrefs.SetInt("numLvlPlayer", 4);
        Play(start);
        Assert.False(Shown("Joystick"));
        Assert.False(GameObject.Find("releaseButton").GetComponent<UnityEngine.UI.Button>().enabled);
        Assert.Equal(5, Pref("numLvlPlayer"));
        Assert.Equal(2, Config.deathForWin);
        Assert.Equal(noads, Pref("noads"));
    }

    [Fact]
    public void Fight_UnlocksTheControlsAndStartsEveryFighterOnce()
    {
        Play("story 1", "fight");
        Assert.True(Shown("Joystick"));
        Assert.True(GameObject.Find("releaseButton").GetComponent<UnityEngine.UI.Button>().enabled);
        Assert.All(Config.players, player => Assert.True(player.GetComponent<Controll>().enabled));
        // Cleared once the fight begins, so the fighters are not started a second time.
        Assert.False(Config.startFight);
    }

    [Fact]
    public void StoryWin_ShowsTheVictoryScreenAdvancesTheLevelAndRewardsIt()
    {
        // Two 100-damage hits end both enemies; at story level 5 the reward is 5 ×
        // StoryGoldPerLevel, and the stored level string becomes "6".
        string printed = Play("story 5", "hit Enemy1 100", "hit Enemy2 100");
        Assert.False(Shown("Canvas"));
        Assert.True(BeforeCamera("victoryMainPrefab"));
        Assert.Equal("6", PlayerPrefs.GetString("StoryLevel"));
        Assert.Equal(5 * GetResources.StoryGoldPerLevel, Pref("gold"));
        Assert.Contains("activity.closeBanner(201)", printed);
    }

    // In survival, whose players may hold the hero alone.
    [Fact]
    public void SurvivalWin_ShowsTheVictoryScreen()
    {
        Play("survival 1");
        // Replaces the players array with a one-element array that holds only the first player, so
        // the win must be reached without any fighter other than the hero.
        Config.players = new[] { Config.players[0] };
        Run("hit Enemy1 100", "hit Enemy2 100");
        Assert.True(BeforeCamera("victoryMainPrefab"));
    }

    [Theory]
    [InlineData("chest", "b_destroyParent", "ChestOpenInGame(Clone)")]
    [InlineData("chest", "b_equip", "ChestOpenInGame(Clone)")]
    [InlineData("scroll", "b_destroyParent2", "ChestOpenScrollInGame(Clone)")]
    public void ChestWin_ShowsTheDialogWhoseButtonsCloseItForTheEndScreen(string victory, string button, string chest)
    {
        // The chest dialog replaces the victory screen until one of its buttons is tapped.
        Play("story 2 BMQD " + victory, "hit Enemy1 100", "hit Enemy2 100");
        Assert.True(Shown("Dialog") && Shown(chest) && !Shown("victoryMainPrefab"));
        Run("tap " + button);
        Assert.False(Shown(chest));
        Assert.True(BeforeCamera("victoryMainPrefab"));
        // Equipping stores lastItem as the weapon string, e.g. lastItem 3 gives "3"; closing
        // without equipping leaves it empty.
        Assert.Equal(button == "b_equip" ? "" + Pref("lastItem") : "", PlayerPrefs.GetString("weapon"));
    }

    // The fallen hero is hit once more.
    [Theory]
    [InlineData(0, 1)]
    [InlineData(5, 5)]
    public void SurvivalDefeat_RewardsTheKillsOnceAndKeepsTheBestCount(int best, int kept)
    {
        PlayerPrefs.SetInt("SurvDeath", best);
        // One kill against a best of 0 gives 1, while a best of 5 stays 5. The second hit on the
        // fallen hero checks that gold is still a single SurvivalGoldPerKill.
        Play("survival 1", "hit Enemy1 100", "hit HERO 100", "hit HERO 100");
        Assert.True(BeforeCamera("defeatMainPrefab"));
        Assert.Equal(GetResources.SurvivalGoldPerKill, Pref("gold"));
        Assert.Equal(kept, Pref("SurvDeath"));
    }

    [Fact]
    public void EnemyFall_CountsOnceAndItsSlotThenPointsAtTheHero()
    {
        Play("story 1");
        Stats enemy = GameObject.Find("Enemy1").GetComponent<Stats>();
        // The second DoDamage lands on an enemy that has already fallen; the short wait lets any
        // delayed removal finish before the count is read.
        enemy.DoDamage(100, 1);
        enemy.DoDamage(100, 1);
        Run("wait 0.1");
        Assert.Equal(1, Config.deathNum);
        Assert.False(Shown("Enemy1"));
        // The fallen enemy's slot now references the same object as slot 0.
        Assert.Same(Config.players[0], Config.players[1]);
    }

    [Fact]
    public void SurvivalCounter_ShowsTheDeaths()
    {
        Play("survival 1", "hit Enemy1 100");
        Assert.Equal("1", GameObject.Find("t_death").GetComponent<TextMesh>().text);
    }

    [Fact]
    public void PauseAndPlay_StopAndRunTime()
    {
        // Pausing stops time, hides Canvas and moves pauseMenu under the camera; resuming restores
        // all three and parks the menu at local y 999.
        Play("story 1", "pause");
        Assert.Equal(0, Time.timeScale);
        Assert.False(Shown("Canvas"));
        Assert.True(BeforeCamera("pauseMenu"));
        Run("tap b_play");
        Assert.Equal(1, Time.timeScale);
        Assert.True(Shown("Canvas"));
        Assert.Equal(999, GameObject.Find("pauseMenu").transform.localPosition.y);
    }

    [Fact]
    public void Exit_LoadsTheMenuWithInterstitial1001()
    {
        // Leaving through the pause menu must also set timeScale back to 1, or the menu scene
        // would load frozen.
        string printed = Play("story 1", "pause", "tap b_exit");
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(1, Time.timeScale);
        Assert.Contains("activity.showInterstitialAd(1001)", printed);
    }

    /// <summary>
    /// Level 5 leads to level 6; from level 18 on, e.g. level 25, the next level is a random one in
    /// 18 to 22.
    /// </summary>
    [Theory]
    [InlineData("5", 6, 6)]
    [InlineData("25", 18, 22)]
    public void NextLevel_LoadsTheStoryLevelOrFrom18OnARandomOne(string level, int min, int max)
    {
        Play("story " + level, "hit Enemy1 100", "hit Enemy2 100", "tap b_nextLevel");
        Assert.InRange(int.Parse(Application.loadedLevelName), min, max);
    }

    [Theory]
    [InlineData("BMQD", "activity.showFullVideo(2001)")]
    [InlineData("小米", "activity.showInterstitialAd(1002)")]
    public void Restart_ReloadsTheSceneWithTheChannelsAd(string channel, string ad)
    {
        Play("story 3 " + channel);
        // Captured before the reload; afterwards the old reference compares equal to null while a
        // new HERO exists, which shows the scene was rebuilt.
        GameObject hero = GameObject.Find("HERO");
        string printed = Run("tap b_restart");
        Assert.Equal("3", Application.loadedLevelName);
        Assert.True(hero == null && Shown("HERO"));
        Assert.Contains(ad, printed);
    }

    [Fact]
    public void ReceiveTwice_CreditsTheRewardThreeTimesInAll()
    {
        // The win pays once, and the receive2 button adds it twice more, giving 3 × the gold and
        // gem amounts.
        Play("multiplayer", "hit Enemy1 100", "hit Enemy2 100", "tap b_receive2");
        Assert.Equal(3 * GetResources.MultiplayerWinGold, Pref("gold"));
        Assert.Equal(3 * GetResources.MultiplayerWinGem, Pref("gem"));
    }

    [Theory]
    [InlineData("b_notNeed", 0)]
    [InlineData("b_receiveWeapon", 1)]
    public void WeaponOffer_ClosesResumesAndTheVideoSpawnsAWeaponRightOfTheHero(string button, int weapons)
    {
        Play("story 7");
        // Time is stopped first so the check that both buttons resume it means something.
        Time.timeScale = 0;
        Run("tap " + button);
        Assert.False(Shown("weaponOffer"));
        // A spawned weapon sits at x 1.5, to the hero's right; each one brings a weaponHere
        // marker, so one weapon counts as 2 objects.
        Assert.Equal(1, Time.timeScale);
        // The weapon and its weaponHere marker.
        Assert.Equal(2 * weapons, EngineHost.objects.Count(found => found.name.StartsWith("weapon") && found.name.EndsWith("(Clone)") && found.transform.position.x == 1.5f));
    }

    // The hero falls again after a revive.
    [Theory]
    [InlineData("b_receiveRevive")]
    [InlineData("b_notNeedRevive")]
    public void ReviveOffer_RevivesOnTheVideoOrEndsTheFight(string button)
    {
        // The hero's fall stops time and offers a revive instead of ending the fight at once.
        Play("story 4", "hit HERO 100");
        Assert.Equal(0, Time.timeScale);
        Assert.True(BeforeCamera("reviveHero"));
        string printed = Run("tap " + button);
        bool revived = button == "b_receiveRevive";
        Assert.Equal(revived, GameObject.Find("HERO").GetComponent<Stats>().hp == 100);
        Assert.False(Shown("reviveHero"));
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(!revived, Shown("defeatMainPrefab"));
        // Declining ends the fight with a defeat that pays 4 × StoryDefeatGoldPerLevel at story
        // level 4; reviving pays nothing yet.
        Assert.Equal(revived ? 0 : 4 * GetResources.StoryDefeatGoldPerLevel, Pref("gold"));
        Assert.Equal(!revived, printed.Contains("activity.showInterstitialAd(1002)"));
        // A revived hero who falls again gets the defeat screen, not a second offer.
        Run("hit HERO 100");
        Assert.True(Shown("defeatMainPrefab"));
    }

    [Fact]
    public void Tap_ShrinksTheButtonForAMomentInUnscaledTime()
    {
        Play("story 1", "tap b_play");
        GameObject button = GameObject.Find("b_play");
        Assert.True(button.GetComponent<ButtonClickEffect>() != null && button.transform.localScale.x < 1);
        // With time stopped, the shrink still ends within the 1 s wait, which shows it runs on
        // unscaled time.
        Time.timeScale = 0;
        Run("wait 1");
        Assert.True(button.GetComponent<ButtonClickEffect>() == null && button.transform.localScale.x == 1);
    }

    [Fact]
    public void SdkManager_OneCopyIsKeptAcrossScenes()
    {
        Play("story 1");
        SDKManager first = SDKManager.GetInstance();
        // After the reload, the same instance must be the one in the scene, and only one object
        // with that name may exist.
        Run("tap b_restart");
        Assert.Same(first, SDKManager.GetInstance());
        Assert.Same(first, GameObject.Find("SDKManager").GetComponent<SDKManager>());
        Assert.Equal(1, EngineHost.objects.Count(found => found.name == "SDKManager"));
    }

    // Asked for from an Awake that runs before the manager's own.
    [Fact]
    public void SdkManager_GetInstanceBeforeItsAwakeReturnsTheScenesCopy()
    {
        // The inactive parent holds back both Awakes until it is activated; EarlyCaller is added
        // before the manager.
        GameObject scene = new GameObject("scene");
        scene.active = false;
        scene.AddComponent<EarlyCaller>();
        GameObject sdk = new GameObject("SDKManager");
        sdk.transform.parent = scene.transform;
        SDKManager manager = sdk.AddComponent<SDKManager>();
        scene.active = true;
        Assert.Same(manager, EarlyCaller.found);
        // The implicit bool check fails if this manager was destroyed, so the scene's copy must
        // survive and also be the instance returned.
        Assert.True(manager && SDKManager.GetInstance() == manager);
    }

    [Theory]
    [InlineData("BMQD", 5)]
    [InlineData("小米", 4)]
    [InlineData("OPPO", 0)]
    public void Start_RegistersTheChannelsSlots(string channel, int slots)
    {
        // The channel decides how many slots are registered: 5, 4 or none.
        string printed = Play("MainMenu 1 " + channel);
        Assert.Equal(slots, printed.Split('\n').Count(line => line.StartsWith("activity.init")));
    }

    [Theory]
    [InlineData("BMQD", 1, 0, "showBanner(201)")]
    [InlineData("BMQD", 2, 0, "closeBanner(201)")]
    [InlineData("BMQD", 11, 7, "showNativeBanner(7)")]
    [InlineData("BMQD", 22, 7, "closeNativeBanner(7)")]
    [InlineData("BMQD", 3, 1001, "showInterstitialAd(1001)")]
    [InlineData("BMQD", 4, 2001, "showFullVideo(2001)")]
    [InlineData("魅族", 4, 2001, "showInterstitialAd(2001)")]
    [InlineData("小米", 4, 2001, "")]
    [InlineData("BMQD", 5, 3001, "showRewardVideo(3001)")]
    [InlineData("BMQD", 33, 7, "showNativeInterstitialAd(7)")]
    [InlineData("BMQD", 6, 0, "showSplashAd()")]
    [InlineData("BMQD", 7, 0, "")]
    public void AdRequest_CallsTheActivityByType(string channel, int type, int param, string call)
    {
        Play("MainMenu 1 " + channel);
        // Only output printed after this point counts, so the activity.init lines from Start are
        // left out.
        int before = output.ToString().Length;
        SDKManager.GetInstance().AdShowRequest_Unity(type, param);
        string[] calls = output.ToString().Substring(before).Split('\n').Where(line => line.StartsWith("activity.")).ToArray();
        // An empty expected call means the request must print no activity line. For type 4, one
        // channel uses an interstitial and another shows nothing.
        Assert.Equal(call == "" ? "" : "activity." + call, string.Join(" ", calls));
    }

    // The interstitial's 60 s limit.
    [Fact]
    public void Interstitial_AfterOneIsShownWaitsMoreThan60Seconds()
    {
        Play("MainMenu");
        // Shown at time 0, refused at 30 s, and shown again at 61 s, which gives exactly 2 shows.
        SDKManager.GetInstance().AdShowRequest_Unity(3, 1001);
        Run("wait 30");
        SDKManager.GetInstance().AdShowRequest_Unity(3, 1001);
        Run("wait 31");
        SDKManager.GetInstance().AdShowRequest_Unity(3, 1001);
        Assert.Equal(2, output.ToString().Split('\n').Count(line => line == "activity.showInterstitialAd(1001)"));
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("3", false)]
    public void BackKey_ToastsThenQuitsOnASecondPressWithinTheCooldown(string pause, bool quits)
    {
        // The first press only toasts. A second press 1 s later quits, but 3 s later it does not,
        // so the cooldown ends somewhere between those two.
        string printed = Play("story 1", "back");
        Assert.False(EngineHost.quit);
        Assert.Contains("toast: 再按一次退出", printed);
        Run("wait " + pause, "back");
        Assert.Equal(quits, EngineHost.quit);
    }

    [Fact]
    public void BackKey_HandsTheExitToTheActivityOnSomeChannels()
    {
        // On this channel the first press hands the exit to the activity and quits at once, with
        // no toast.
        string printed = Play("story 1 OPPO", "back");
        Assert.Contains("activity.onQuitGame()", printed);
        Assert.True(EngineHost.quit);
    }

    [Theory]
    [InlineData("FreeGold", "", true)]
    [InlineData("custom", "custom", false)]
    public void FailedAd_ToastsAndClearsOnlyARewardState(string state, string left, bool toast)
    {
        // The XX channel makes the video fail. The FreeGold reward state is cleared and a toast is
        // shown, while a custom state is kept with no toast; no gold is paid in either case.
        string printed = Play("MainMenu 1 XX", "video " + state);
        Assert.Equal(left, SDKManager.GetInstance().videoState);
        Assert.Equal(toast, printed.Contains("toast: 广告未准备好"));
        Assert.Equal(0, Pref("gold"));
    }

    [Theory]
    [InlineData("DailyReward", GetResources.DailyRewardGold, GetResources.DailyRewardGem)]
    [InlineData("FreeDia", 0, 200)]
    [InlineData("FreeGold", 10000, 0)]
    public void MenuVideo_GrantsItsReward(string state, int gold, int gem)
    {
        Play("MainMenu", "video " + state);
        Assert.Equal(gold, Pref("gold"));
        Assert.Equal(gem, Pref("gem"));
        // The state is cleared after paying, so the same reward is not granted again.
        Assert.Equal("", SDKManager.GetInstance().videoState);
    }

    [Fact]
    public void FreeSpin_GrantsOneSectorsPrize()
    {
        Play("MainMenu", "video FreeSpin");
        // The XOR requires exactly one currency to be positive, so a sector pays gold or gems but
        // never both.
        Assert.True(Pref("gold") > 0 ^ Pref("gem") > 0);
    }

    [Fact]
    public void ShopRefresh_DrawsEveryOfferAnew()
    {
        int[] offers = { 0, 1, 2 };
        foreach (int offer in offers)
        {
            // The value -1 lies outside 0 to 23, so each offer passes only if it was drawn again.
            PlayerPrefs.SetInt("shopOffer" + offer, -1);
        }
        Play("MainMenu", "video UpdateShop");
        Assert.All(offers, offer => Assert.InRange(Pref("shopOffer" + offer), 0, 23));
    }

    // The ad cadence, Victory and Defeat taking turns.
    [Theory]
    [InlineData("multiplayer", "3 3 4 3 3 4")]
    [InlineData("story 1", "- - - 3 3 4")]
    public void Results_AskForTwoInterstitialsThenAFullVideo(string start, string cadence)
    {
        Play(start);
        GameObject canvas = GameObject.Find("Canvas");
        List<string> asked = new List<string>();
        for (int i = 0; i < 6; i++)
        {
            int before = output.ToString().Length;
            // The Canvas is reactivated before each result, since a result screen hides it.
            canvas.active = true;
            if (i % 2 == 0)
            {
                Config.Victory();
            }
            else
            {
                Config.Defeat();
            }
            string printed = output.ToString().Substring(before);
            // Results alternate Victory and Defeat, and each is classed by the logged type 3/1002
            // or type 4/2001 line, or "-" if neither appears.
            asked.Add(printed.Contains("展示广告  3   1002") ? "3" : printed.Contains("展示广告  4   2001") ? "4" : "-");
        }
        Assert.Equal(cadence, string.Join(" ", asked));
    }

    // In multiplayer: one result each, and winCoef kept within 0 to 15.
    [Theory]
    [InlineData("Enemy1", 3, 4)]
    [InlineData("Enemy1", 15, 15)]
    [InlineData("HERO", 3, 2)]
    [InlineData("HERO", 0, 0)]
    public void MultiplayerResult_CountsOnceAndKeepsWinCoefWithin0To15(string fallen, int winCoef, int left)
    {
        // A win raises winCoef by 1 and a loss lowers it by 1, capped at 15 and floored at 0: 3
        // becomes 4 or 2, 15 stays 15, and 0 stays 0.
        PlayerPrefs.SetInt("winCoef", winCoef);
        // The extra hit on Enemy2 after the result and the 1 s wait check that a late fall adds no
        // second result or count.
        Play("multiplayer", "hit " + fallen + " 100", "hit Enemy2 100", "wait 1");
        bool won = fallen == "Enemy1";
        Assert.Equal(won ? 1 : 0, Pref("wins"));
        Assert.Equal(won ? 0 : 1, Pref("lose"));
        Assert.InRange(Pref("rank"), won ? 9 : 0, won ? 21 : 0);
        Assert.Equal(won ? GetResources.MultiplayerWinGold : GetResources.MultiplayerLoseGold, Pref("gold"));
        Assert.Equal(left, Pref("winCoef"));
        Assert.Equal(1, EngineHost.objects.Count(found => found.name == (won ? "victoryMainPrefab" : "defeatMainPrefab")));
    }

    // ReviveWEA's index range by level.
    [Theory]
    [InlineData("7", 6, 15)]
    [InlineData("30", 14, 23)]
    public void ReviveWeapon_DrawsFromTheLevelsRange(string level, int min, int max)
    {
        Play("story " + level);
        // 300 draws make it all but certain that both ends of the range come up.
        for (int i = 0; i < 300; i++)
        {
            Config.ReviveWEA();
        }
        // Weapon clones are named "weapon" plus the index plus "(Clone)", so Substring(6, Length −
        // 13) removes the 6-letter prefix and the 7-letter suffix; "weapon12(Clone)" gives 12.
        int[] drawn = EngineHost.objects.Where(found => found.name != "weaponHere(Clone)" && found.name.StartsWith("weapon") && found.name.EndsWith("(Clone)")).Select(found => int.Parse(found.name.Substring(6, found.name.Length - 13))).ToArray();
        // Level 7 draws indexes 6 to 15, and level 30 draws 14 to 23.
        Assert.Equal(min, drawn.Min());
        Assert.Equal(max, drawn.Max());
    }
}

// A script whose Awake asks for the SDK manager.
public class EarlyCaller : MonoBehaviour
{
    /// <summary>
    /// Written by Awake so the test can see what GetInstance returned at that moment.
    /// </summary>
    public static SDKManager found;

    void Awake()
    {
        found = SDKManager.GetInstance();
    }
}
