// The start: does the Unity player's part and no more. It registers each scene's scene-placed
// root components (the scripts that nothing else creates), loads scene 0, runs frames in real
// time, and reads typed commands that stand for a player's hands and eyes.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    private const float FrameSeconds = 1f / 60f;

    public static int Main(string[] args)
    {
        bool offline = args.Contains("--offline");
        string script = args.FirstOrDefault(a => !a.StartsWith("--"));

        if (!offline)
        {
            string saves = Path.Combine(Application.persistentDataPath, "mapserver");
            string url = GameServer.Start(saves, Path.Combine(AppContext.BaseDirectory, "Resources", "Map"));
            Environment.SetEnvironmentVariable(WWW.ServerSetting, url);
            Console.WriteLine("stand-in server at " + url);
        }

        Engine.SceneLoader = Scenes.Build;
        Engine.LoadSceneNow((int)SceneType.SCENE_LOGO);

        BlockingCollection<string> commands = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null) commands.Add(line);
            commands.Add("quit");
        }) { IsBackground = true };
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        double waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;

            if (now >= waitUntil && !Input.Pending && commands.TryTake(out string command))
            {
                Console.WriteLine("> " + command);
                waitUntil = Run(command.Trim(), now);
            }
            Thread.Sleep(Math.Max(0, (int)((FrameSeconds - (clock.Elapsed.TotalSeconds - now)) * 1000)));
        }

        PlayerPrefs.Save();
        if (!offline) GameServer.Stop();
        return 0;
    }

    /// <summary>Carries out one command; returns the time until which no further command is read.</summary>
    private static double Run(string command, double now)
    {
        string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return now;
        switch (words[0])
        {
            case "wait":
                return now + float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
            case "click":
                Click(command.Substring(command.IndexOf(' ') + 1).Trim());
                break;
            case "touch":
                Vector3 point = new Vector3(float.Parse(words[2]), float.Parse(words[3]), 0f);
                if (words[1] == "down") { Input.QueueMouse(point, false); Input.QueueMouse(point, true); }
                else Input.QueueMouse(point, words[1] != "up");
                break;
            case "key":
                Input.QueueKey(KeyCode.Escape);
                break;
            case "print":
                Print();
                break;
            case "scene":
                Console.WriteLine("scene " + Engine.ActiveScene + " " + (SceneType)Engine.ActiveScene);
                break;
            case "quit":
                Engine.QuitRequested = true;
                break;
            default:
                Console.WriteLine("commands: wait SECONDS | click PATH | touch down|move|up X Y | key escape | print | scene | quit");
                break;
        }
        return now;
    }

    /// <summary>Taps the button of the active object at that path, or of the newest active object with that name.</summary>
    private static void Click(string path)
    {
        GameObject target = null;
        foreach (GameObject root in Engine.Roots())
            foreach (GameObject go in Walk(root.transform))
                if (go.activeInHierarchy && go.GetComponents<Button>().Length > 0 && (PathOf(go) == path || PathOf(go).EndsWith("/" + path) || go.name == path))
                    target = go;
        if (target == null) { Console.WriteLine("no active button at " + path); return; }
        Button button = target.GetComponents<Button>()[0];
        Console.WriteLine(button.Click() ? "clicked " + PathOf(target) : "not clickable: " + PathOf(target));
    }

    /// <summary>
    /// What a player sees: the active buttons and texts, the bubbles and other spawned objects,
    /// each with its screen point.
    /// </summary>
    private static void Print()
    {
        foreach (GameObject root in Engine.Roots())
            foreach (GameObject go in Walk(root.transform))
            {
                if (!go.activeInHierarchy) continue;
                Text text = go.GetComponents<Text>().FirstOrDefault();
                Bubble bubble = go.GetComponents<Bubble>().FirstOrDefault();
                bool button = go.GetComponents<Button>().Length > 0;
                string kind = button ? "[button] " : bubble != null ? "[bubble " + bubble.GetBubbleType() + "] " : go.name.EndsWith("(Clone)") || PathOf(go).StartsWith("AimController/") && go.GetComponents<SpriteRenderer>().Length > 0 ? "[object] " : null;
                if (kind == null && (text == null || string.IsNullOrEmpty(text.text))) continue;
                Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
                string at = bubble != null || kind == "[object] " ? string.Format(" at {0:F0} {1:F0}", p.x, p.y) : "";
                Console.WriteLine((kind ?? "         ") + PathOf(go) + at + (text != null && text.text.Length > 0 ? " : " + text.text : ""));
            }
    }

    private static IEnumerable<GameObject> Walk(Transform t)
    {
        yield return t.gameObject;
        for (int i = 0; i < t.childCount; ++i)
            foreach (GameObject go in Walk(t.GetChild(i)))
                yield return go;
    }

    private static string PathOf(GameObject go)
    {
        StringBuilder sb = new StringBuilder(go.name);
        for (Transform t = go.transform.parent; t != null; t = t.parent) sb.Insert(0, t.name + "/");
        return sb.ToString();
    }
}

/// <summary>The scene-placed roots of each scene, by build index (SceneType).</summary>
public static class Scenes
{
    public static void Build(int index)
    {
        switch ((SceneType)index)
        {
            case SceneType.SCENE_LOGO:
                Root<LogoSceneController>("Logo");
                break;
            case SceneType.SCENE_ANIMATION:
                Root<AnimationController>("Animation");
                break;
            case SceneType.SCENE_TITLE:
                Root<TitleSceneController>("Canvas");
                break;
            case SceneType.SCENE_MENU:
                Menu();
                break;
            case SceneType.SCENE_GAME:
                Game();
                break;
            case SceneType.SCENE_MAPTOOL:
                Maptool();
                break;
            default:
                UnityEngine.Debug.LogError("no scene with build index " + index);
                break;
        }
    }

    private static T Root<T>(string name) where T : Component
    {
        return Blank(name).AddComponent<T>();
    }

    /// <summary>A scene object: its content isn't written anywhere, so it hands out blanks.</summary>
    private static GameObject Blank(string name)
    {
        return Engine.SceneObject(name);
    }

    private static void Menu()
    {
        MenuSceneController menu = Root<MenuSceneController>("Canvas");
        Transform panel = menu.transform.Find("Panel");
        panel.Find("TV_EVENT_POPUP").gameObject.AddComponent<ImagePopupManager>();
        GameObject tutorial = panel.Find("Tutorial_Lobby").gameObject;
        tutorial.SetActive(false);
        tutorial.AddComponent<LobbyTutorialController>();
        panel.Find("ReservationGift").gameObject.AddComponent<ReservationGiftController>();
    }

    private static void Game()
    {
        PlayManager play = Root<PlayManager>("PlayManager");
        IngameUIController ui = Root<IngameUIController>("Canvas");
        // The pause popup waits off screen, as the scene places it; its first opening wires its buttons.
        ui._pauseView = ui.transform.Find("_pauseView").gameObject;
        ui._pauseView.transform.localPosition = new Vector3(2000f, 0f, 0f);
        // Each popup view holds its Popup first; the clear popup's OK button sits in it; the cheat
        // and map-tool buttons start hidden.
        ui._continueView = View(ui, "_continueView");
        ui._gameoverView = View(ui, "_gameoverView");
        ui._ingameShopRainbowBombView = View(ui, "_ingameShopRainbowBombView");
        ui._ingameShopWaterBombView = View(ui, "_ingameShopWaterBombView");
        ui._ingameShopSameSameBombView = View(ui, "_ingameShopSameSameBombView");
        ui._clearView = ui.transform.Find("_clearView").gameObject;
        ui._clearView.transform.Find("Popup/Button_OK").gameObject.AddComponent<Button>();
        ui._clearView.SetActive(false);
        ui._maptoolBackButton = Hidden(ui, "_maptoolBackButton").AddComponent<Button>();
        ui._cheatSubBubbleButton = Hidden(ui, "_cheatSubBubbleButton").AddComponent<Button>();
        ui._clearCheatButton = Hidden(ui, "_clearCheatButton").AddComponent<Button>();
        Root<InputController>("InputController");
        BoardController board = Root<BoardController>("BoardController");
        Launcher(board);
        Effects(board);
        Aim(Root<AimController>("AimController"));
        // The tutorial's overlay, balloon and panels wait hidden until a step shows them.
        TutorialController tutorial = Root<TutorialController>("TutorialController");
        tutorial._blackout = Hidden(tutorial, "_blackout");
        tutorial._textBalloon = Hidden(tutorial, "_textBalloon");
        tutorial._descriptionUI = Hidden(tutorial, "_descriptionUI");
        Root<FallingNeko>("FallingNeko");
        Root<ShotProcess>("ShotProcess");
        Root<MoveCollisionProcess>("MoveCollisionProcess");
        Root<MissionScoreProcess>("MissionScoreProcess");
        Root<BackButtonManager>("BackButtonManager");
        Root<ShotMitanex>("ShotMitanex");
        Root<GunNeko>("GunNeko");
        play._resultNekoParent = Blank("ResultNeko").transform;
        for (int i = 0; i < 4; ++i)
        {
            GameObject neko = play._resultNekoParent.Find(i.ToString()).gameObject;
            neko.SetActive(false);
            neko.AddComponent<ResultNeko>();
        }
    }

    /// <summary>The launcher stands in the touch zone below the board (world y -3 to -5.3).</summary>
    private static void Launcher(BoardController board)
    {
        board._shotPoint = board.transform.Find("ShotPoint");
        board._shotPoint.position = new Vector3(0f, -4.2f, 0f);
        board._subPoint = board.transform.Find("SubPoint");
        board._subPoint.position = new Vector3(-1.3f, -4.6f, 0f);
    }

    private static GameObject View(Component owner, string name)
    {
        Transform view = owner.transform.Find(name);
        view.Find("Popup");
        return view.gameObject;
    }

    private static GameObject Hidden(Component owner, string name)
    {
        GameObject go = owner.transform.Find(name).gameObject;
        go.SetActive(false);
        return go;
    }

    /// <summary>The effect prefabs that the code finds by their instance names.</summary>
    private static void Effects(BoardController board)
    {
        board._shotSubBubbleBackground = board.transform.Find("Fx_BubbleBackground").gameObject;
        board._samesameItemIdleEffect = board.transform.Find("Fx_Item_Bomb_Idle").gameObject;
        board._rainbowItemIdleEffect = board.transform.Find("Fx_Item_RainbowBomb_Idle").gameObject;
        board._bulletIdle = board.transform.Find("Fx_Bullet_Idle").gameObject;
    }

    /// <summary>The aim line's dots (one every 0.4 along the arrow and the bounce trail) and the laser under one holder, hidden until aiming.</summary>
    private static void Aim(AimController aim)
    {
        aim._arrow = Hidden(aim, "Arrow");
        aim._bounceDash = Hidden(aim, "BounceDash");
        aim._goal = Hidden(aim, "Goal");
        aim._waterLaserGuide = Hidden(aim, "Laser/Guide");
        aim._waterLaserActive = Hidden(aim, "Laser/Active");
        foreach (GameObject line in new[] { aim._arrow, aim._bounceDash })
            for (int i = 1; i <= 20; ++i)
                line.transform.Find("Dot" + i).localPosition = new Vector3(0f, 0.4f * i, 0f);
    }

    private static void Maptool()
    {
        Root<MaptoolManager>("MaptoolManager");
        Root<BoardController>("BoardController");
        Root<MaptoolUIController>("Canvas");
        Root<PalletController>("PalletController");
        Root<InputController>("InputController");
    }
}
