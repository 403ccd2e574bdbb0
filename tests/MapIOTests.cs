using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Tests that talk to the stand-in map server (mapio.php) in real time.</summary>
public abstract class MapServerHarness : Harness
{
    protected MapServerHarness()
    {
        // The server folder sits under DataPath, so Harness's cleanup removes it.
        string url = GameServer.Start(Path.Combine(DataPath, "mapserver"), Path.Combine(AppContext.BaseDirectory, "Resources", "Map"));
        Environment.SetEnvironmentVariable(WWW.ServerSetting, url);
    }

    public override void Dispose()
    {
        // The server is stopped first, and base.Dispose then resets the engine and deletes the
        // data folder.
        GameServer.Stop();
        base.Dispose();
    }

    /// <summary>Runs frames in real time until the condition holds (at most 5 s), for answers over HTTP.</summary>
    protected static bool WaitFor(Func<bool> condition)
    {
        Stopwatch clock = Stopwatch.StartNew();
        // The limit is five seconds of wall-clock time, not game time. Each round steps one frame
        // and sleeps briefly while the HTTP answer is awaited.
        while (!condition() && clock.Elapsed.TotalSeconds < 5)
        {
            Engine.Step(1f / 60f);
            Thread.Sleep(1);
        }
        return condition();
    }

    /// <summary>
    /// Loads a stage from the map server through MapIOManager's web load, the branch Load takes on
    /// non-mobile builds only (this engine reports Android, where Load reads the shipped stages).
    /// </summary>
    protected static Map LoadFromMapServer(int stage)
    {
        Map map = null;
        bool answered = false;
        MapIOManager io = MapIOManager.GetSharedInstance();
        MethodInfo web = typeof(MapIOManager).GetMethod("LoadDataFromWeb", BindingFlags.Instance | BindingFlags.NonPublic);
        // The stage is passed as four digits (13 becomes "0013"), the same form as the shipped
        // file names. The callback sets answered even when the map is null, so a missing stage
        // returns null instead of timing out.
        io.StartCoroutine((IEnumerator)web.Invoke(io, new object[] { stage.ToString("0000"), (Action<Map>)(m => { map = m; answered = true; }) }));
        Assert.True(WaitFor(() => answered));
        return map;
    }

    /// <summary>Waits until a save of this (new) stage has reached the map server, and loads it back.</summary>
    protected static Map Saved(int stage)
    {
        Map map = null;
        // Each load may come back null until the save has reached the server, so the load is
        // repeated until a map arrives.
        Assert.True(WaitFor(() => (map = LoadFromMapServer(stage)) != null));
        return map;
    }

    protected static Map LoadShipped(int stage)
    {
        Map map = null;
        // Reads map right after Load, so this expects Load to call back before it returns.
        // Otherwise the result is null.
        MapIOManager.GetSharedInstance().Load(stage, m => map = m);
        return map;
    }

    protected static (int, int, int)[] Cells(Map map)
    {
        return map.bubblesData.Select(c => (c.asObject().get("x").asInt(), c.asObject().get("y").asInt(), c.asObject().get("type").asInt())).OrderBy(c => c).ToArray();
    }
}

public class MapIOTests : MapServerHarness
{
    [Fact]
    public void AShippedStageParsesIntoAMapWithItsCellsSeedsAndMission()
    {
        foreach (int stage in new[] { 3, 6, 9 })
        {
            // The raw JSON is read separately and used as the expected values for the parsed Map.
            JsonObject json = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Map", stage.ToString("0000") + ".json"))).AsObject();
            Map map = LoadShipped(stage);

            Assert.Equal(stage, map.stageIndex);
            Assert.Equal((int)json["shotCount"], map.shotCount);
            Assert.Equal(Ints(json["starScore"]), map.starScore);
            Assert.Equal(Ints(json["bubbleSeed"]), map.bubbleSeed);
            Assert.Equal((int)json["mission"]["missionType"], (int)map.mission.missionType);
            Assert.Equal(Ints(json["mission"]["missionCounts"]), map.mission.missionCount);
            // A freshly loaded mission starts with its remaining counts equal to its targets.
            Assert.Equal(map.mission.missionCount, map.mission.missionRemainCount);
            Assert.Equal(Ints(json["ratio"]), map.randomRatio);
            Assert.Equal(Ints(json["map_ratio"]), map.mapRandomRatio);
            Assert.Equal(Ints(json["korocke"]), map.korockeIndexes.ToArray());
            // Both sides are sorted, so the cells must match regardless of their order in the
            // file.
            Assert.Equal(json["map"].AsArray().Select(c => ((int)c["x"], (int)c["y"], (int)c["type"])).OrderBy(c => c), Cells(map));
        }
        // Stage 9 holds clouds (23, 37) and ices (32) over its bubbles.
        (int, int, int)[] cells = Cells(LoadShipped(9));
        Assert.Equal(3, cells.Count(c => c.Item3 == (int)BUBBLE_TYPE.CLOUD || c.Item3 == (int)BUBBLE_TYPE.DARK_CLOUD));
        Assert.Equal(3, cells.Count(c => c.Item3 == (int)BUBBLE_TYPE.ICE));
    }

    [Fact]
    public void AStageThatIsNowhereLoadsAsNull()
    {
        // No shipped file exists for 999, and the server has none either. Once the server setting
        // is cleared, even stage 1 gives null from the web load.
        Assert.Null(LoadShipped(999));
        Assert.Null(LoadFromMapServer(999));
        Environment.SetEnvironmentVariable(WWW.ServerSetting, null);
        Assert.Null(LoadFromMapServer(1));
    }

    [Fact]
    public void ASavedMapLoadsBackTheSame()
    {
        // The cloud sits on the blue bubble's cell and the ice on the red one's, so the save must
        // write cell layers as well as bubbles.
        Bubble blue = Cell(4, 2, BUBBLE_TYPE.BLUE), red = Cell(5, 3, BUBBLE_TYPE.RED);
        Map map = new Map
        {
            stageIndex = 13, shotCount = 3, starScore = new[] { 100, 900 }, bubbleSeed = new[] { 0, 3, 5 },
            mission = new Mission { missionType = MISSION_TYPE.KOROCKE }, korockeIndexes = { 1, 8 },
            bubbles = new[] { blue, red }, clouds = new[] { Cell(4, 2, BUBBLE_TYPE.CLOUD) }, ices = new[] { Cell(5, 3, BUBBLE_TYPE.ICE) },
            randomRatio = new[] { 1, 0, 2, 0, 1 }, mapRandomRatio = new[] { 0, 1, 0, 3, 1 },
        };
        // Only mission slot 6 gets a count, and the round trip must keep that slot's value.
        map.mission.missionCount[6] = 2;

        MapIOManager.GetSharedInstance().Save(map);
        Map back = Saved(13);

        Assert.Equal((13, 3), (back.stageIndex, back.shotCount));
        Assert.Equal(map.starScore, back.starScore);
        Assert.Equal(map.bubbleSeed, back.bubbleSeed);
        Assert.Equal((MISSION_TYPE.KOROCKE, 2), (back.mission.missionType, back.mission.missionCount[6]));
        Assert.Equal(map.korockeIndexes, back.korockeIndexes);
        Assert.Equal(map.randomRatio, back.randomRatio);
        Assert.Equal(map.mapRandomRatio, back.mapRandomRatio);
        // Bubbles come before their ice and cloud, so a load builds the cell before its layers.
        Assert.Equal(new[] { (4, 2, 0), (5, 3, 3), (5, 3, 32), (4, 2, 23) }, back.bubblesData.Select(c => (c.asObject().get("x").asInt(), c.asObject().get("y").asInt(), c.asObject().get("type").asInt())));
    }

    private static Bubble Cell(int x, int y, BUBBLE_TYPE type)
    {
        // Builds a real Bubble component on a new scene object, placed and typed, as input for
        // Save.
        Bubble bubble = Engine.SceneObject("bubble").AddComponent<Bubble>();
        bubble.SetPositionIndex(x, y);
        bubble.SetType(type);
        return bubble;
    }

    private static int[] Ints(JsonNode array)
    {
        // Each element is cast to int, giving an array that Assert.Equal compares element by
        // element.
        return array.AsArray().Select(n => (int)n).ToArray();
    }
}
