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
using UnityEngine.EventSystems;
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
                // "scene N" loads build index N, as a build that opens on that scene would.
                if (words.Length > 1) Engine.LoadScene(int.Parse(words[1]));
                else Console.WriteLine("scene " + Engine.ActiveScene + " " + (SceneType)Engine.ActiveScene);
                break;
            case "type":
                Type(words[1], words.Length > 2 ? command.Substring(command.IndexOf(words[1], 4) + words[1].Length).Trim() : "");
                break;
            case "quit":
                Engine.QuitRequested = true;
                break;
            default:
                Console.WriteLine("commands: wait SECONDS | click PATH | type PATH TEXT | touch down|move|up X Y | key escape | print | scene [N] | quit");
                break;
        }
        return now;
    }

    /// <summary>
    /// Taps the button (or flips the toggle) of the active object at that path, or of the newest
    /// active object with that name; "PATH #N" taps the N-th of several alike, in the order print lists them.
    /// </summary>
    private static void Click(string path)
    {
        GameObject target = Active<Button>(path) ?? Active<Toggle>(path);
        if (target == null) { Console.WriteLine("no active button at " + path); return; }
        Toggle toggle = target.GetComponents<Toggle>().FirstOrDefault();
        if (toggle != null && target.GetComponents<Button>().Length == 0)
        {
            if (toggle.interactable) toggle.isOn = !toggle.isOn;
            Console.WriteLine("toggled " + PathOf(target) + (toggle.isOn ? " on" : " off"));
            return;
        }
        Button button = target.GetComponents<Button>()[0];
        // As in Unity, an exception thrown by a click's listener is logged and the game goes on.
        try { Console.WriteLine(button.Click() ? "clicked " + PathOf(target) : "not clickable: " + PathOf(target)); }
        catch (Exception ex) { UnityEngine.Debug.LogException(ex); }
    }

    /// <summary>Types the text into the input field of the active object at that path.</summary>
    private static void Type(string path, string text)
    {
        GameObject target = Active<InputField>(path);
        if (target == null) { Console.WriteLine("no active input field at " + path); return; }
        target.GetComponents<InputField>()[0].text = text;
        Console.WriteLine("typed into " + PathOf(target) + ": " + text);
    }

    private static GameObject Active<T>(string path) where T : Component
    {
        GameObject target = null;
        int nth = path.Contains(" #") ? int.Parse(path.Substring(path.LastIndexOf(" #") + 2)) : 0;
        bool pick = nth > 0;
        if (pick) path = path.Substring(0, path.LastIndexOf(" #"));
        foreach (GameObject root in Engine.Roots())
            foreach (GameObject go in Walk(root.transform))
                if (go.activeInHierarchy && go.GetComponents<T>().Length > 0 && (PathOf(go) == path || PathOf(go).EndsWith("/" + path) || go.name == path)
                    && (!pick || --nth == 0))
                    target = go;
        return target;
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
                foreach (ScrollRect scroll in go.GetComponents<ScrollRect>())
                    Console.WriteLine(string.Format("[scroll] {0} : content at {1:F0} {2:F0}", PathOf(go), scroll.content.anchoredPosition.x, scroll.content.anchoredPosition.y));
                Text text = go.GetComponents<Text>().FirstOrDefault();
                Bubble bubble = go.GetComponents<Bubble>().FirstOrDefault();
                bool button = go.GetComponents<Button>().Length > 0;
                InputField field = go.GetComponents<InputField>().FirstOrDefault();
                Toggle toggle = go.GetComponents<Toggle>().FirstOrDefault();
                string kind = button ? "[button] " : field != null ? "[field] " : toggle != null ? (toggle.isOn ? "[toggle on] " : "[toggle off] ")
                    : bubble != null ? "[bubble " + bubble.GetBubbleType() + "] " : go.name.EndsWith("(Clone)") || PathOf(go).StartsWith("AimController/") && go.GetComponents<SpriteRenderer>().Length > 0 ? "[object] " : null;
                string shown = field != null ? field.text : text != null ? text.text : null;
                if (kind == null && string.IsNullOrEmpty(shown)) continue;
                Vector3 p = Camera.main.WorldToScreenPoint(go.transform.position);
                // Off-screen bubbles and the map tool's faint cell grid aren't seen.
                if (bubble != null && (p.x < 0 || p.x > Screen.width || p.y < 0 || p.y > Screen.height || PathOf(go).Contains("/_backBoard/"))) continue;
                string at = bubble != null || kind == "[object] " ? string.Format(" at {0:F0} {1:F0}", p.x, p.y) : "";
                Console.WriteLine((kind ?? "         ") + PathOf(go) + at + (!string.IsNullOrEmpty(shown) ? " : " + shown : ""));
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
                Title();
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

    private static void Title()
    {
        TitleSceneController title = Root<TitleSceneController>("Canvas");
        // The second start button waits hidden; DelayButton shows it.
        Hidden(title, "Panel/Button_Gameplay_Google");
    }

    private static void Menu()
    {
        MenuSceneController menu = Root<MenuSceneController>("Canvas");
        Transform panel = menu.transform.Find("Panel");
        // The scene holds these hidden; the code shows them when due (the back key reads them).
        GameObject tvEvent = panel.Find("TV_EVENT_POPUP").gameObject;
        tvEvent.SetActive(false);
        // Its "don't show again today" box, unticked, shown with the popup.
        tvEvent.transform.Find("Popup/Toggle").gameObject.AddComponent<Toggle>().isOn = false;
        tvEvent.AddComponent<ImagePopupManager>();
        panel.Find("POPUP_BANNER").gameObject.SetActive(false);
        panel.Find("Panel_Top/STAR/INFO").gameObject.SetActive(false);
        GameObject tutorial = panel.Find("Tutorial_Lobby").gameObject;
        tutorial.SetActive(false);
        tutorial.AddComponent<LobbyTutorialController>();
        // The gift panel that the menu shows or hides by the reservation date.
        panel.Find("Reservation_Gift").gameObject.AddComponent<ReservationGiftController>();
        StageScroll(menu, panel.Find("Scroll View"));
        Root<EventSystem>("EventSystem");
    }

    /// <summary>The map pages scroll sideways; the drag's start and end reach the menu through an event trigger.</summary>
    private static void StageScroll(MenuSceneController menu, Transform view)
    {
        ScrollRect scroll = view.gameObject.AddComponent<ScrollRect>();
        scroll.content = (RectTransform)view.Find("Viewport/Content");
        scroll.vertical = false;
        EventTrigger trigger = view.gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry begin = new EventTrigger.Entry { eventID = EventTriggerType.BeginDrag };
        begin.callback.AddListener(data => menu.StartDrag());
        EventTrigger.Entry end = new EventTrigger.Entry { eventID = EventTriggerType.EndDrag };
        end.callback.AddListener(data => menu.EndDrag());
        trigger.triggers.Add(begin);
        trigger.triggers.Add(end);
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
        // Each item button's only label is its count under Amount/Text.
        ui._itemButton = Fields<Button>(ui.transform.Find("_itemButton"), 3);
        foreach (Button item in ui._itemButton) item.transform.Find("Amount/Text").gameObject.AddComponent<Text>();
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

    /// <summary>
    /// The map tool's bands (MaptoolManager.BoardProcess, world x): pallet below -7.2, shot seeds
    /// -6.3 to -4.8, board within 3.8 of 0 (y -3 to 6.7), korocke row above. The camera shows them all.
    /// </summary>
    private static void Maptool()
    {
        Camera camera = Blank("Main Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(-2.9f, 2f, -10f);
        camera.orthographicSize = 12f;

        MaptoolManager tool = Root<MaptoolManager>("MaptoolManager");
        Root<BoardController>("BoardController");
        Root<InputController>("InputController");

        // One pallet item per PALLET_TYPE, 0.8 apart downwards from (-9, 6); "active" marks the pick.
        // Every other child is an item, so the prefab is an asset, not a child.
        PalletController pallet = Root<PalletController>("PalletController");
        pallet._bubblePrefab = Resources.Load<GameObject>("Bubble");
        pallet._active = pallet.transform.Find("active").gameObject;
        pallet._active.SetActive(false);
        PALLET_TYPE[] types = (PALLET_TYPE[])Enum.GetValues(typeof(PALLET_TYPE));
        for (int i = 0; i < types.Length; ++i)
        {
            Transform item = pallet.transform.Find(types[i].ToString());
            item.localPosition = new Vector3(-9f, 6f - 0.8f * i, 0f);
            item.gameObject.AddComponent<Bubble>()._bubbleType = (BUBBLE_TYPE)types[i];
        }

        // The seed template is shot slot 0 of its column; the tool copies it below.
        tool._bubbleSeed = Blank("BubbleSeed").transform.Find("Seed").gameObject;
        tool._bubbleSeed.transform.localPosition = new Vector3(-5.55f, 6f, 0f);
        tool._bubbleSeed.AddComponent<Bubble>()._bubbleType = BUBBLE_TYPE.RANDOM;

        // A korocke anchor above each of the ten roof columns, named by its index.
        Transform korockes = Blank("Korocke").transform;
        tool._korockes = new Transform[10];
        for (int i = 0; i < tool._korockes.Length; ++i)
        {
            tool._korockes[i] = korockes.Find(i.ToString());
            tool._korockes[i].position = new Vector3(-3.33f + 0.74f * i, 7.12f, 0f);
        }

        // The fields as many as the map holds: 8 mission counts, 5 ratios of each kind, a toggle per mission.
        MaptoolUIController ui = Root<MaptoolUIController>("Canvas");
        ui._missionCount = Fields<InputField>(ui.transform.Find("_missionCount"), 8);
        ui._randomRatio = Fields<InputField>(ui.transform.Find("_randomRatio"), 5);
        ui._mapRandomRatio = Fields<InputField>(ui.transform.Find("_mapRandomRatio"), 5);
        ui._missionToggles = Fields<Toggle>(ui.transform.Find("_missionToggles"), 4);
        for (int i = 1; i < ui._missionToggles.Length; ++i) ui._missionToggles[i].isOn = false;
        ui._saveMissionButton = ui.transform.Find("_saveMissionButton").gameObject.AddComponent<Button>();
        ui._saveMissionButton.gameObject.SetActive(false);
    }

    private static T[] Fields<T>(Transform parent, int count) where T : Component
    {
        T[] fields = new T[count];
        for (int i = 0; i < count; ++i) fields[i] = parent.Find(i.ToString()).gameObject.AddComponent<T>();
        return fields;
    }
}
