// The example host's scenes, the engine's part: each is built as the game's Unity scene holds it,
// with every object that the scripts look up or are handed. The game's rules stay in src/.
using UnityEngine;

public static class Scenes
{
    public static string channel;
    // The victory screen of story mode: plain, chest or scroll.
    public static string victory;
    static int buttons;

    public static void Build(string name)
    {
        buttons = 0;
        GameObject camera = Make("Main Camera", null, 0);
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.AddComponent<Camera>();
        // Each scene has its copy; SDKManager.Awake keeps the first one across loads.
        GameObject sdk = Make("SDKManager", null, 0);
        sdk.active = false;
        SDKManager manager = sdk.AddComponent<SDKManager>();
        manager.symbol = channel;
        manager.backButtonCooldown = 2;
        sdk.active = true;
        if (name == "MainMenu")
        {
            Make("Menu", null, 0).AddComponent<Menu>();
            Make("ShopMenu", null, 0).AddComponent<ShopMainMenu>();
            Make("400.Ruletka", null, 0).AddComponent<Spin>();
            Make("DailyReward(Clone)", null, 0).AddComponent<GetResources>();
            return;
        }

        // Prefabs are assets, not scene objects: an inactive holder keeps them from being found
        // or run, while their copies come out active.
        GameObject prefabs = Make("prefabs", null, 0);
        prefabs.active = false;
        Make("Joystick", null, 0);
        Make("releaseButton", Make("Canvas", null, 0), 0).AddComponent<UnityEngine.UI.Button>();
        if (name == "survival")
        {
            Make("t_death", null, 0).AddComponent<TextMesh>();
        }
        GameObject[] players = { Fighter("HERO", -3), Fighter("Enemy1", 3), Fighter("Enemy2", 6) };
        GameObject pauseMenu = Make("pauseMenu", null, 0);
        pauseMenu.transform.localPosition = Vector3.up * 999;
        MakeButtons(pauseMenu, "b_play", "b_exit", "b_restart");
        GameObject[] weapons = new GameObject[24];
        for (int i = 0; i < weapons.Length; i++)
        {
            weapons[i] = Make("weapon" + i, prefabs, 0);
        }
        Make("_WeaponCollector", null, 0).AddComponent<WeaponCollector>().Weapons = weapons;
        Make("weaponHere", null, 0);
        MakeButtons(Make("panel", Make("weaponOffer", null, 0), 0), "b_notNeed", "b_receiveWeapon");
        GameObject reviveHero = Make("reviveHero", null, 0);
        reviveHero.transform.localPosition = Vector3.up * 999;
        MakeButtons(Make("panel", reviveHero, 0), "b_notNeedRevive", "b_receiveRevive");

        GameObject config = Make("_MainConfig", null, 0);
        config.active = false;
        MainConfig mainConfig = config.AddComponent<MainConfig>();
        mainConfig.StoryMode = int.TryParse(name, out _);
        mainConfig.multiplayerMode = name == "multiplayer";
        mainConfig.survival = name == "survival";
        mainConfig.players = players;
        mainConfig.victoryMainPrefab = EndScreen("victory", prefabs);
        mainConfig.defeatMainPrefab = EndScreen("defeat", prefabs);
        if (mainConfig.StoryMode && victory != "plain")
        {
            mainConfig.victoryMainPrefab = Dialog(mainConfig.victoryMainPrefab);
        }
        config.active = true;
    }

    static GameObject Make(string name, GameObject parent, float x)
    {
        GameObject made = new GameObject(name);
        made.transform.parent = parent ? parent.transform : null;
        made.transform.localPosition = new Vector3(x, 0, 0);
        return made;
    }

    // Every button has a spot of its own.
    static void MakeButtons(GameObject parent, params string[] names)
    {
        foreach (string name in names)
        {
            GameObject button = Make(name, parent, 2 * ++buttons);
            button.tag = "Button";
            button.AddComponent<BoxCollider2D>().size = new Vector2(1, 1);
        }
    }

    // A parent with Stats and a child fighter with Controll; the child goes into players.
    static GameObject Fighter(string name, float x)
    {
        GameObject fighter = Make(name, null, x);
        fighter.AddComponent<Stats>();
        GameObject body = Make(name + "Fighter", fighter, 0);
        body.AddComponent<Controll>();
        return body;
    }

    static GameObject EndScreen(string name, GameObject prefabs)
    {
        GameObject screen = Make(name, prefabs, 0);
        GameObject resources = Make("GetResourcesPlayMode", screen, 0);
        resources.AddComponent<GetResources>();
        resources.AddComponent<TextMesh>();
        screen.AddComponent<victoryMainPrefab>().resurces = resources;
        MakeButtons(screen, "b_nextLevel", "b_restart", "b_exit", "b_receive2");
        return screen;
    }

    // The scene's chest dialog, inactive until Victory; its end screen is the victory prefab.
    static GameObject Dialog(GameObject endScreen)
    {
        GameObject dialog = Make("Dialog", null, 0);
        dialog.active = false;
        if (victory == "chest")
        {
            dialog.AddComponent<NewWeaponBonus>().endLevelPref = endScreen;
            MakeButtons(Make("ChestOpenInGame(Clone)", dialog, 0), "b_destroyParent", "b_equip");
        }
        else
        {
            dialog.AddComponent<NewWeaponBonusScroll>().endLevelPref = endScreen;
            MakeButtons(Make("ChestOpenScrollInGame(Clone)", dialog, 0), "b_destroyParent2");
        }
        // The chest's own code is not in the project: it writes the weapon it gives here.
        PlayerPrefs.SetInt("lastItem", Random.Range(0, 24));
        return dialog;
    }
}
