using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Puts the engine stand-in back to a fresh install (an empty save folder, no objects, offline)
/// and drives it as the host does: frames, touches, keys and taps.
/// </summary>
public abstract class Harness : IDisposable
{
    protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected Harness()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Environment.SetEnvironmentVariable(WWW.ServerSetting, null);
        PlayerPrefs.Reload();
        Engine.Reset();
        Engine.SceneLoader = Scenes.Build;
    }

    /// <summary>Stars won on the first stages, three a stage and the rest on the last one, as the server sync stores them.</summary>
    protected static void Stars(int total)
    {
        List<bool> clear = new List<bool>();
        List<int> star = new List<int>();
        List<int> score = new List<int>();
        for (int i = 0; i < Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT; ++i)
        {
            int won = Math.Min(3, Math.Max(0, total - i * 3));
            clear.Add(won > 0);
            star.Add(won);
            score.Add(0);
        }
        UserData.Get.SetPlayerStage(clear, star, score);
    }

    /// <summary>Loads a scene as the player does, with the host's scene-placed scripts.</summary>
    protected static void Load(SceneType scene)
    {
        Engine.LoadSceneNow((int)scene);
        Run(0.1f);
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }

    /// <summary>Runs frames of a sixtieth of a second for this many seconds.</summary>
    protected static void Run(float seconds)
    {
        for (float t = 0f; t < seconds; t += 1f / 60f) Engine.Step(1f / 60f);
    }

    /// <summary>Runs frames until the condition holds, at most the given seconds of game time.</summary>
    protected static bool RunUntil(Func<bool> condition, float seconds = 10f)
    {
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            if (condition()) return true;
            Engine.Step(1f / 60f);
        }
        return condition();
    }

    /// <summary>RunUntil at the pace of real time, for requests to the stand-in server.</summary>
    protected static bool RunUntilReal(Func<bool> condition, float seconds = 10f)
    {
        for (float t = 0f; t < seconds; t += 1f / 60f)
        {
            if (condition()) return true;
            System.Threading.Thread.Sleep(16);
            Engine.Step(1f / 60f);
        }
        return condition();
    }

    protected static GameObject Find(string path)
    {
        foreach (GameObject root in Engine.Roots())
        {
            Transform t = root.name == path.Split('/')[0] ? root.transform : null;
            if (t == null) continue;
            string rest = path.Contains('/') ? path.Substring(path.IndexOf('/') + 1) : null;
            return rest == null ? root : t.Find(rest).gameObject;
        }
        return null;
    }

    /// <summary>A player's tap on the button at that path; false when it can't be tapped.</summary>
    protected static bool Tap(string path)
    {
        Button button = Find(path)?.GetComponents<Button>().FirstOrDefault();
        bool tapped = button != null && button.Click();
        Run(0.1f);
        return tapped;
    }

    protected static void Escape()
    {
        Input.QueueKey(KeyCode.Escape);
        Run(0.1f);
    }
}
