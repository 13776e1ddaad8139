/*
 * Runs one battle scene. It keeps the joystick and release button off until the startFight flag is
 * raised, then turns them on and starts every player's Controll. Each frame it adds scaled time to
 * a level clock, reacts to taps on 2D colliders tagged Button by their object name (pause, exit,
 * restart, chest and revive popups, ad requests) and shows the death count in survival. When
 * deathNum equals deathForWin, Victory runs once, guarded by gameEnd; Defeat is public. Both end
 * screens are cloned under the main camera, update PlayerPrefs progress and stats, and pass ad
 * requests to SDKManager, whose winCount both of them share.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainConfig : MonoBehaviour
{
    /// <summary>
    /// Each mode flag is tested in its own if, so only one should be set per scene. With two set,
    /// the level record would add level_number twice, and Dictionary.Add throws on a duplicate key.
    /// </summary>
    public bool StoryMode;
    public bool multiplayerMode;
    public bool survival;
    /// <summary>
    /// Element 0 is the fallback copied into any slot that turns null. The parent of element 1
    /// carries the Stats used for the enemy HP percentage in story and multiplayer, so those modes
    /// need at least two entries.
    /// </summary>
    public GameObject[] players;
    /// <summary>
    /// Public trigger. Update calls StartFight once while it is true and then clears it, so raising
    /// it again re-runs StartFight.
    /// </summary>
    public bool startFight;
    /// <summary>
    /// Compared with deathForWin each frame. Victory fires on the frame the two are equal.
    /// </summary>
    public int deathNum;
    public int deathForWin;
    /// <summary>
    /// A prefab named Dialog takes a separate path in Victory, and it must carry NewWeaponBonus or
    /// NewWeaponBonusScroll.
    /// </summary>
    public GameObject victoryMainPrefab;
    public GameObject defeatMainPrefab;

    /// <summary>
    /// Set by Victory and Defeat so the per-frame victory check cannot fire again after the level
    /// has ended.
    /// </summary>
    bool gameEnd = false;

    GameObject joy;
    GameObject releaseButton;
    GameObject Canvas;
    GameObject t_death;
    /// <summary>
    /// Hidden end screen created by Victory's Dialog branch. The chest popup buttons re-show it, so
    /// it stays null until that branch has run.
    /// </summary>
    GameObject tempWin;

    /// <summary>
    /// GameObject.Find only returns active objects, so Joystick and Canvas must be active when the
    /// scene loads. The joystick is hidden here and shown again in StartFight.
    /// </summary>
    void Awake()
    {
        joy = GameObject.Find("Joystick");
        Canvas = GameObject.Find("Canvas");
        if (survival)
        {
            t_death = GameObject.Find("t_death");
        }
        // Counts levels started across sessions; the raised total is what level_count reports.
        PlayerPrefs.SetInt("numLvlPlayer", PlayerPrefs.GetInt("numLvlPlayer") + 1);

        //统计
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        // Builds a key/value record of the level mode. Story mode parses the StoryLevel string as
        // an int, so it must hold a number.
        if (StoryMode) {
            parameters.Add("level_number", int.Parse(PlayerPrefs.GetString("StoryLevel")));
            parameters.Add("level_name", "Story");
        }
        if (multiplayerMode) {
            parameters.Add("level_number", 0);
            parameters.Add("level_name", "Multiplayer");
        }
        if (survival) {
            parameters.Add("level_number", 0);
            parameters.Add("level_name", "Survival");
        }
        parameters.Add("level_count", PlayerPrefs.GetInt("numLvlPlayer"));
        parameters.Add("level_random", 0);

        releaseButton = GameObject.Find("releaseButton");
        // Movement input stays hidden and the release button stays disabled until StartFight turns
        // them back on.
        joy.active = false;
        if (releaseButton)
        {
            releaseButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
        }
    }

	void Start ()
    {
        // Default target is every player but one dying, e.g. 4 players gives 3.
        if (deathForWin == 0)
        {
            deathForWin = players.Length - 1;
        }
        // Clears the noads flag on story level 3, and in survival while StoryLevel is below 3. The
        // survival test also needs StoryLevel to parse as an int.
        if (StoryMode && PlayerPrefs.GetString("StoryLevel") == "3")
        {
            PlayerPrefs.SetInt("noads", 0);
        }
        if (survival && int.Parse(PlayerPrefs.GetString("StoryLevel")) < 3)
        {
            PlayerPrefs.SetInt("noads", 0);
        }
	}

    /// <summary>
    /// Called only from Update, on the frame startFight is seen as true.
    /// </summary>
    void StartFight()
    {
        joy.active = true;
        if (releaseButton)
        {
            releaseButton.GetComponent<UnityEngine.UI.Button>().enabled = true;
        }
        foreach (GameObject player in players)
        {
            player.GetComponent<Controll>().StartFight();
        }
    }

    /// <summary>
    /// Seconds since the scene started. It uses scaled deltaTime, so time with timeScale at 0 is
    /// not counted, and the records truncate it to whole seconds.
    /// </summary>
    float levelTime;

	void Update ()
    {
        levelTime += Time.deltaTime;
        if (startFight)
        {
            StartFight();
            startFight = false;
        }
        // Fills slots left by destroyed players with players[0], e.g. [A, null, C] becomes [A, A,
        // C]. Nothing changes while players[0] itself is null.
        int cellCount = 0;
        foreach (GameObject g in players)
        {
            if (players[0] != null && g == null)
            {
                players[cellCount] = players[0];
            }
            cellCount++;
        }
        // A click or tap is cast into 2D physics from the main camera, and only colliders tagged
        // Button react. Each name test is its own if, so the object's name alone picks the branch.
        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit2D hit2D = Physics2D.GetRayIntersection(Camera.main.ScreenPointToRay(Input.mousePosition));
            if (hit2D)
            {
                if (hit2D.collider.tag == "Button")
                {
                    hit2D.collider.gameObject.AddComponent<ButtonClickEffect>();
                    if (hit2D.collider.name == "b_exit")
                    {
                        // timeScale persists across scene loads, so it is restored before leaving.
                        // Otherwise a pause's 0 would carry into the menu.
                        Time.timeScale = 1;
						Debug.Log(StoryMode.ToString() + "   " + multiplayerMode.ToString() + "   " + survival.ToString());
                        Dictionary<string, object> parameters = new Dictionary<string, object>();
                        if (StoryMode) {
                            parameters.Add("level_number", int.Parse(PlayerPrefs.GetString("StoryLevel")));
                            parameters.Add("level_name", "Story");
                        }
                        if (multiplayerMode) {
                            parameters.Add("level_number", 0);
                            parameters.Add("level_name", "Multiplayer");
                        }
                        if (survival) {
                            parameters.Add("level_number", 0);
                            parameters.Add("level_name", "Survival");
                        }
                        parameters.Add("level_count", PlayerPrefs.GetInt("numLvlPlayer"));
                        parameters.Add("level_random", 0);
                        parameters.Add("result", "leave");
                        parameters.Add("time", (int)levelTime);
                        if (StoryMode || multiplayerMode) {
                            // Reads hp and maxHp from the Stats on the parent of players[1] to
                            // record the enemy's remaining health as a percentage.
                            parameters.Add("progress(enemyHPcurrent)" , (int)(players[1].transform.parent.gameObject.GetComponent<Stats>().hp / players[1].transform.parent.gameObject.GetComponent<Stats>().maxHp * 100));
                        }

                        Application.LoadLevel("MainMenu");
                        Debug.Log("点击菜单");
                        SDKManager.GetInstance().AdShowRequest_Unity(3, (int)InterstitialViewSceneType.MENU);
                    }
                    if (hit2D.collider.name == "b_play")
                    {
                        Time.timeScale = 1;
                        // Undoes PauseStart by pushing the menu 999 units up, out of the camera
                        // view, rather than destroying it, so PauseStart can find it again.
                        GameObject.Find("pauseMenu").transform.localPosition = Vector3.up * 999;
                        Canvas.active = true;
                    }
                    if (hit2D.collider.name == "b_nextLevel")
                    {
                        // Victory has already raised StoryLevel, so this loads the next level's
                        // scene, named by its number. From 18 on, it loads a random scene named 18
                        // to 22, since the int Random.Range excludes its upper bound.
                        if (int.Parse(PlayerPrefs.GetString("StoryLevel")) < 18)
                        {
                            Application.LoadLevel(PlayerPrefs.GetString("StoryLevel"));
                        }
                        else
                        {
                            Application.LoadLevel("" + Random.Range(18, 23));
                        }
                    }
                    if (hit2D.collider.name == "b_restart")
                    {
                        // Reloads the current scene by index; which ad type is requested depends
                        // on the SDK's symbol value.
                        Application.LoadLevel(Application.loadedLevel);
                        if (SDKManager.GetInstance().symbol == "小米") {
                            SDKManager.GetInstance().AdShowRequest_Unity(3, (int)InterstitialViewSceneType.PASSLEVEL);
                        } else {
                            SDKManager.GetInstance().AdShowRequest_Unity(4, (int)RewardViewSceneType.RESTART);
                        }
                    }
                    if (hit2D.collider.name == "b_receive2")
                    {
                        SDKManager.GetInstance().videoState = "win*3";
                        SDKManager.GetInstance().AdShowRequest_Unity(5, (int)VideoViewSceneType.WIN_MULTIPLE_GET_RESOURCES);
                    }
                    // These three buttons close the chest popup and reveal the end screen Victory
                    // stored in tempWin. b_equip first saves lastItem as the weapon string.
                    if (hit2D.collider.name == "b_destroyParent")
                    {
                        Destroy(GameObject.Find("ChestOpenInGame(Clone)"));
                        tempWin.active = true;
                    }
                    if (hit2D.collider.name == "b_equip")
                    {
                        PlayerPrefs.SetString("weapon" , "" + PlayerPrefs.GetInt("lastItem"));
						Destroy(GameObject.Find("ChestOpenInGame(Clone)"));
                        tempWin.active = true;
                    }
                    if (hit2D.collider.name == "b_destroyParent2")
                    {
                        Destroy(GameObject.Find("ChestOpenScrollInGame(Clone)"));
                        tempWin.active = true;
                    }
                    if (hit2D.collider.name == "b_notNeed")
                    {
                        // The button sits two levels below the popup root, so its grandparent is
                        // destroyed, and timeScale is set back to 1.
                        Destroy(hit2D.collider.transform.parent.transform.parent.gameObject);
                        Time.timeScale = 1;
                    }
                    if (hit2D.collider.name == "b_receiveWeapon")
                    {
                        Destroy(hit2D.collider.transform.parent.transform.parent.gameObject);
                        Time.timeScale = 1;
                        SDKManager.GetInstance().videoState = "reviveWeapon";
                        SDKManager.GetInstance().AdShowRequest_Unity(5, (int)VideoViewSceneType.WIN_MULTIPLE_GET_RESOURCES);
                    }
                    if (hit2D.collider.name == "b_notNeedRevive")
                    {
                        // Declining revival applies DoDamage(1, 1) to HERO, closes the popup and
                        // requests an interstitial. Accepting only destroys the button and
                        // requests a video with videoState set to Revive.
                        GameObject.Find("HERO").GetComponent<Stats>().DoDamage(1, 1);
                        Destroy(hit2D.collider.transform.parent.transform.parent.gameObject);
                        Time.timeScale = 1;
                        SDKManager.GetInstance().AdShowRequest_Unity(3, (int)InterstitialViewSceneType.PASSLEVEL);
                    }
                    if (hit2D.collider.name == "b_receiveRevive")
                    {
                        Destroy(hit2D.collider.transform.gameObject);
                        SDKManager.GetInstance().videoState = "Revive";
                        SDKManager.GetInstance().AdShowRequest_Unity(5, (int)VideoViewSceneType.WIN_MULTIPLE_GET_RESOURCES);
                    }
                }
            }
        }
        // t_death was looked up in Awake only when survival was set.
        if (survival)
        {
            t_death.GetComponent<TextMesh>().text = "" + deathNum;
        }

        // Exact equality: Victory fires on the frame the counts match, and gameEnd blocks any
        // repeat.
        if (deathForWin == deathNum && !gameEnd)
        {
            Victory();
        }
    }

    public void ReviveWEA()
    {
        Time.timeScale = 1;
        // Example: scene "7" gives 12, which is raised to 16, so minWeapon is 6 and the index is
        // drawn from 6 to 15. Scene "30" gives 35, which is capped at 24, so the index runs from
        // 14 to 23. The scene name must parse as an int, and Weapons needs at least 24 entries.
        int maxWeapon = int.Parse(Application.loadedLevelName) + 5;
        int minWeapon = 0;
        if (maxWeapon > 24)
        {
            maxWeapon = 24;
        }
		if (maxWeapon < 16)
		{
			maxWeapon = 16;
		}
		minWeapon = maxWeapon - 10;
        if (minWeapon < 2)
        {
            minWeapon = 2;
        }
        // Clones a weapon prefab from the WeaponCollector list, indexed as in the example above,
        // 4.5 units right of HERO, then places a copy of the weaponHere object at the same spot.
        GameObject weaponThere = Instantiate(GameObject.Find("_WeaponCollector").GetComponent<WeaponCollector>().Weapons[Random.Range(minWeapon, maxWeapon)], GameObject.Find("HERO").transform.position + new Vector3(4.5f, 0, 0), transform.rotation);

        Instantiate(GameObject.Find("weaponHere"), weaponThere.transform.position, weaponThere.transform.rotation);
    }

    /// <summary>
    /// Revives HERO through its Stats, sets timeScale back to 1 and removes the reviveHero object.
    /// </summary>
    public void StoryModeRevive()
    {
        GameObject.Find("HERO").GetComponent<Stats>().Revive();
        Time.timeScale = 1;
        Destroy(GameObject.Find("reviveHero"));
    }

    public void Victory()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        if (StoryMode) {
            parameters.Add("level_number", int.Parse(PlayerPrefs.GetString("StoryLevel")));
            parameters.Add("level_name", "Story");
        }
        if (multiplayerMode) {
            parameters.Add("level_number", 0);
            parameters.Add("level_name", "Multiplayer");
        }
        if (survival) {
            parameters.Add("level_number", 0);
            parameters.Add("level_name", "Survival");
        }
        parameters.Add("level_count", PlayerPrefs.GetInt("numLvlPlayer"));
        parameters.Add("level_random", 0);
        parameters.Add("result", "win");
        parameters.Add("time", (int)levelTime);
        if (StoryMode || multiplayerMode) {
            parameters.Add("progress(enemyHPcurrent)" , (int)(players[1].transform.parent.gameObject.GetComponent<Stats>().hp / players[1].transform.parent.gameObject.GetComponent<Stats>().maxHp * 100));
        }

        gameEnd = true;
        // Tested first because Canvas may already be hidden, and Find does not return inactive
        // objects.
        if (GameObject.Find("Canvas"))
        {
            GameObject.Find("Canvas").active = false;
        }
        GameObject victoryMain;
        // Ordinary end screens are cloned and pinned to the camera at local zero. For Dialog, the
        // object itself is switched on, and its bonus component's endLevelPref is cloned as the
        // end screen. That clone is kept hidden in tempWin until a chest popup button reveals it.
        if (victoryMainPrefab.name != "Dialog")
        {
            victoryMain = Instantiate(victoryMainPrefab, Camera.main.transform.position, victoryMainPrefab.transform.rotation);
            victoryMain.transform.parent = Camera.main.transform;
            victoryMain.transform.localPosition = Vector3.zero;
            victoryMain.name = "victoryMainPrefab";
        }
        else
        {
            victoryMainPrefab.active = true;

            if (victoryMainPrefab.GetComponent<NewWeaponBonus>())
            {
                victoryMain = Instantiate(victoryMainPrefab.GetComponent<NewWeaponBonus>().endLevelPref, Camera.main.transform.position, victoryMainPrefab.transform.rotation);
            }
            else
            {
                victoryMain = Instantiate(victoryMainPrefab.GetComponent<NewWeaponBonusScroll>().endLevelPref, Camera.main.transform.position, victoryMainPrefab.transform.rotation);
            }
            victoryMain.transform.parent = Camera.main.transform;
            victoryMain.transform.localPosition = Vector3.zero;
            victoryMain.name = "victoryMainPrefab";
            tempWin = victoryMain;
            victoryMain.active = false;
        }

        if (StoryMode)
        {
            // Advances story progress, e.g. 5 becomes 6; b_nextLevel later loads the scene with
            // this new number.
            string newStoryLevel = "" + (int.Parse(PlayerPrefs.GetString("StoryLevel")) + 1);
            PlayerPrefs.SetString("StoryLevel", newStoryLevel);
            victoryMain.GetComponent<victoryMainPrefab>().resurces.GetComponent<GetResources>().StoryModeRes();
        }
        if (multiplayerMode)
        {
            PlayerPrefs.SetInt("wins", PlayerPrefs.GetInt("wins") + 1);
            // rank rises by 9 to 21, because Random.Range excludes 22. winCoef rises by one per
            // win up to 15, and Defeat lowers it but never below 0.
            PlayerPrefs.SetInt("rank", PlayerPrefs.GetInt("rank") + Random.Range(9, 22));
            victoryMain.GetComponent<victoryMainPrefab>().resurces.GetComponent<GetResources>().MultiplayerModeRes(1);
            if (PlayerPrefs.GetInt("winCoef") < 15)
            {
                PlayerPrefs.SetInt("winCoef", PlayerPrefs.GetInt("winCoef") + 1);
            }
        }

		Debug.Log("胜利结算   " + StoryMode.ToString() + "   " + multiplayerMode.ToString() + "   " + survival.ToString());

        // A type 2 request is sent on every win.
        SDKManager.GetInstance().AdShowRequest_Unity(2,
                                                     (int)GameCompleteType.COMPLETE);
        // In story mode the counter key rises on each result, and the ad cycle starts only once it
        // passes 3, i.e. from the fourth result. winCount then cycles: 1 and 2 request an
        // interstitial (type 3), and 3 requests a reward ad (type 4) and resets to 0. Defeat uses
        // the same counters, so wins and losses share one cycle.
        if (StoryMode)
        {
            PlayerPrefs.SetInt("故事模式结算", PlayerPrefs.GetInt("故事模式结算") + 1);
            if (PlayerPrefs.GetInt("故事模式结算") > 3)
            {
                SDKManager.GetInstance().winCount++;
                if (SDKManager.GetInstance().winCount < 3)
                {
                    SDKManager.GetInstance().AdShowRequest_Unity(3,
                                                                 (int)
                                                                 InterstitialViewSceneType.
                                                                     PASSLEVEL);
                }
                else
                {
                    SDKManager.GetInstance().AdShowRequest_Unity(4,
                                                                 (int)
                                                                 RewardViewSceneType.
                                                                     RESTART);
                    SDKManager.GetInstance().winCount = 0;
                }
            }
        }
        else
        {
            SDKManager.GetInstance().winCount++;
            if (SDKManager.GetInstance().winCount < 3)
            {
                SDKManager.GetInstance().AdShowRequest_Unity(3,
                                                             (int)
                                                             InterstitialViewSceneType.
                                                                 PASSLEVEL);
            }
            else
            {
                SDKManager.GetInstance().AdShowRequest_Unity(4,
                                                             (int)
                                                             RewardViewSceneType.
                                                                 RESTART);
                SDKManager.GetInstance().winCount = 0;
            }
        }
    }

    public void Defeat()
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        if (StoryMode) {
            parameters.Add("level_number", int.Parse(PlayerPrefs.GetString("StoryLevel")));
            parameters.Add("level_name", "Story");
        }
        if (multiplayerMode) {
            parameters.Add("level_number", 0);
            parameters.Add("level_name", "Multiplayer");
        }
        if (survival) {
            parameters.Add("level_number", 0);
            parameters.Add("level_name", "Survival");
        }
        parameters.Add("level_count", PlayerPrefs.GetInt("numLvlPlayer"));
        parameters.Add("level_random", 0);
        parameters.Add("result", "lose");
        parameters.Add("time", (int)levelTime);
        if (StoryMode || multiplayerMode) {
            parameters.Add("progress(enemyHPcurrent)", (int)(players[1].transform.parent.gameObject.GetComponent<Stats>().hp / players[1].transform.parent.gameObject.GetComponent<Stats>().maxHp * 100));
        }
        Debug.Log("失败结算   " + StoryMode.ToString() + "   " + multiplayerMode.ToString() + "   " + survival.ToString());
        SDKManager.GetInstance().AdShowRequest_Unity(2,
                                                     (int)GameCompleteType.COMPLETE);
        if (StoryMode)
        {
            PlayerPrefs.SetInt("故事模式结算", PlayerPrefs.GetInt("故事模式结算") + 1);
            if (PlayerPrefs.GetInt("故事模式结算") > 3)
            {
                SDKManager.GetInstance().winCount += 1;
                if (SDKManager.GetInstance().winCount < 3)
                {
                    SDKManager.GetInstance().AdShowRequest_Unity(3,
                                                                 (int)
                                                                 InterstitialViewSceneType.
                                                                     PASSLEVEL);
                }
                else
                {
                    SDKManager.GetInstance().AdShowRequest_Unity(4,
                                                                 (int)
                                                                 RewardViewSceneType.
                                                                     RESTART);
                    SDKManager.GetInstance().winCount = 0;
                }
            }
        }
        else
        {
            SDKManager.GetInstance().winCount += 1;
            if (SDKManager.GetInstance().winCount < 3)
            {
                SDKManager.GetInstance().AdShowRequest_Unity(3,
                                                             (int)
                                                             InterstitialViewSceneType.
                                                                 PASSLEVEL);
            }
            else
            {
                SDKManager.GetInstance().AdShowRequest_Unity(4,
                                                             (int)
                                                             RewardViewSceneType.
                                                                 RESTART);
                SDKManager.GetInstance().winCount = 0;
            }
        }

        // gameEnd is set here too, so a later matching death count cannot raise a victory screen
        // over the defeat screen.
        gameEnd = true;

        // Unlike in Victory, Canvas is not checked first, so it must exist and be active when
        // Defeat runs.
        GameObject.Find("Canvas").active = false;

        // Cloned and pinned to the camera at local zero, like an ordinary victory screen.
        GameObject defeatMain = Instantiate(defeatMainPrefab, Camera.main.transform.position, defeatMainPrefab.transform.rotation);
        defeatMain.transform.parent = Camera.main.transform;
        defeatMain.transform.localPosition = Vector3.zero;
        defeatMain.name = "defeatMainPrefab";
        if (StoryMode)
        {
            // The defeat screen carries the same victoryMainPrefab component as the win screen.
            // Its resurces object hands out each mode's rewards.
            defeatMain.GetComponent<victoryMainPrefab>().resurces.GetComponent<GetResources>().StoryModeResDefeat();
        }
        if (multiplayerMode)
        {
            PlayerPrefs.SetInt("lose", PlayerPrefs.GetInt("lose") + 1);
            defeatMain.GetComponent<victoryMainPrefab>().resurces.GetComponent<GetResources>().MultiplayerModeRes(2);
            if (PlayerPrefs.GetInt("winCoef") > 0)
            {
                PlayerPrefs.SetInt("winCoef", PlayerPrefs.GetInt("winCoef") - 1);
            }
        }
        if (survival)
        {
            defeatMain.GetComponent<victoryMainPrefab>().resurces.GetComponent<GetResources>().SurvivalModeRes(deathNum);
            // Keeps the best survival result, so SurvDeath only grows: a stored 7 stays when this
            // run reached 5.
            if (PlayerPrefs.GetInt("SurvDeath") < deathNum)
            {
                PlayerPrefs.SetInt("SurvDeath", deathNum);
            }
        }
        
    }

    /// <summary>
    /// Pins pauseMenu to the camera at local zero so it sits in view, hides the Canvas and sets
    /// timeScale to 0. b_play reverses all three.
    /// </summary>
    public void PauseStart()
    {
        Canvas.active = false;
        GameObject.Find("pauseMenu").transform.parent = Camera.main.transform;
        GameObject.Find("pauseMenu").transform.localPosition = Vector3.zero;
        Time.timeScale = 0;
    }
}
