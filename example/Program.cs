// The example host, the engine's part: it starts the game's scene, runs frames, and turns typed
// lines into what the device and the scene would deliver. The game's rules stay in src/.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Program
{
    static readonly string[] stringPrefs = { "StoryLevel", "weapon" };
    static readonly string[] intPrefs = { "numLvlPlayer", "noads", "gold", "gem", "wins", "lose", "rank", "winCoef", "SurvDeath", "lastItem", "故事模式结算", "shopOffer0", "shopOffer1", "shopOffer2" };
    static bool built;

    // MODE [LEVEL] [CHANNEL] [VICTORY], then one typed line a step.
    public static void Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: MODE(story|multiplayer|survival|MainMenu) [LEVEL] [CHANNEL] [VICTORY(plain|chest|scroll)]");
            return;
        }
        Start(args);
        string line;
        while (!EngineHost.quit && (line = Console.ReadLine()) != null)
        {
            Command(line);
        }
        if (EngineHost.quit)
        {
            Console.WriteLine("quit");
        }
    }

    // Loads the scene of the mode and runs its first frame.
    public static void Start(string[] args)
    {
        EngineHost.levels = new[] { "MainMenu", "multiplayer", "survival" }.Concat(Enumerable.Range(1, 99).Select(level => "" + level)).ToArray();
        EngineHost.buildLevel = name =>
        {
            Scenes.Build(name);
            built = true;
            Console.WriteLine("scene: " + name);
        };
        Scenes.channel = args.Length > 2 ? args[2] : "BMQD";
        Scenes.victory = args.Length > 3 ? args[3] : "plain";
        PlayerPrefs.SetString("StoryLevel", args.Length > 1 ? args[1] : "1");
        Application.LoadLevel(args[0] == "story" ? PlayerPrefs.GetString("StoryLevel") : args[0]);
        EngineHost.RunFrame();
        EngineHost.RunFrame();
    }

    // Runs one line, then a frame, and more while the activity's answers wait; prints what came
    // on (+) and went off (-) in view, and the texts shown anew.
    public static void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        HashSet<GameObject> before = Shown();
        Dictionary<GameObject, string> textsBefore = Texts();
        built = false;
        int frames = 1;
        try
        {
            switch (words[0])
            {
                case "fight":
                    GameObject.Find("_MainConfig").GetComponent<MainConfig>().startFight = true;
                    break;
                case "tap":
                    Tap(words[1]);
                    break;
                case "hit":
                    GameObject.Find(words[1]).GetComponent<Stats>().DoDamage(float.Parse(words[2]), 1);
                    break;
                case "pause":
                    GameObject.Find("_MainConfig").GetComponent<MainConfig>().PauseStart();
                    break;
                case "back":
                    Input.keyDown = KeyCode.Escape;
                    break;
                case "wait":
                    frames = (int)Math.Round(float.Parse(words[1]) / EngineHost.frameTime);
                    break;
                case "video":
                    // A menu button's reward offer, as the fight's own reward buttons ask for it.
                    SDKManager.GetInstance().videoState = words[1];
                    SDKManager.GetInstance().AdShowRequest_Unity(5, (int)VideoViewSceneType.WIN_MULTIPLE_GET_RESOURCES);
                    break;
                case "prefs":
                    Console.WriteLine(string.Join("  ", stringPrefs.Select(key => key + "=" + PlayerPrefs.GetString(key)).Concat(intPrefs.Select(key => key + "=" + PlayerPrefs.GetInt(key)))));
                    break;
                default:
                    Console.WriteLine("lines: fight, tap NAME, hit NAME DAMAGE, pause, back, wait SECONDS, video STATE, prefs");
                    break;
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("error: " + e.Message);
        }
        for (int i = 0; i < frames || EngineHost.nextFrame.Count > 0; i++)
        {
            EngineHost.RunFrame();
        }
        if (built)
        {
            return;
        }
        HashSet<GameObject> after = Shown();
        foreach (GameObject on in after.Where(found => Changed(found, after, before)))
        {
            Console.WriteLine("+ " + on.name + " at " + on.transform.position);
        }
        foreach (GameObject off in before.Where(found => Changed(found, before, after)))
        {
            Console.WriteLine("- " + off.name);
        }
        foreach (KeyValuePair<GameObject, string> text in Texts().Where(text => after.Contains(text.Key) && (!before.Contains(text.Key) || textsBefore[text.Key] != text.Value)))
        {
            Console.WriteLine(text.Key.name + " shows " + text.Value);
        }
    }

    // In one set and not the other, and its parent not changed with it.
    static bool Changed(GameObject found, HashSet<GameObject> from, HashSet<GameObject> to)
    {
        Transform parent = found.transform.parent;
        return from.Contains(found) && !to.Contains(found) && !((object)parent != null && from.Contains(parent.gameObject) && !to.Contains(parent.gameObject));
    }

    // A touch where the button stands; of buttons of that name, the one in view.
    static void Tap(string name)
    {
        float cameraY = Camera.main.transform.position.y;
        GameObject button = EngineHost.objects.Where(found => found.name == name && found.activeInHierarchy && found.GetComponent<BoxCollider2D>() != null).OrderBy(found => Math.Abs(found.transform.position.y - cameraY)).FirstOrDefault();
        if (button == null)
        {
            Console.WriteLine("no button " + name);
            return;
        }
        Input.mousePosition = button.transform.position;
        Input.mouseButtonDown = true;
    }

    static Dictionary<GameObject, string> Texts()
    {
        return EngineHost.objects.Where(found => found.GetComponent<TextMesh>() != null).ToDictionary(found => found, found => found.GetComponent<TextMesh>().text);
    }

    // In view: active, switched on, and not moved away (999 up) from the camera.
    static HashSet<GameObject> Shown()
    {
        float cameraY = Camera.main ? Camera.main.transform.position.y : 0;
        return new HashSet<GameObject>(EngineHost.objects.Where(found => found.activeInHierarchy && Math.Abs(found.transform.position.y - cameraY) < 500 && (found.GetComponent<Behaviour>() == null || found.GetComponent<Behaviour>().enabled)));
    }
}
