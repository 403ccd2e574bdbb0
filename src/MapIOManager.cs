/*
 * Reads and writes stage maps as JSON. Load picks a source by platform. On WebGL, the Windows
 * player and the macOS editor, it posts a load request to a web endpoint from a coroutine;
 * elsewhere it reads a TextAsset from Resources. Both routes hand the text to ParsingData, which
 * builds a Map and passes it to the callback, or pass null when the text can't be fetched. Save
 * turns a Map back into JSON with the same keys and posts it to the same endpoint. Map and Mission
 * are the plain data carriers passed between this class and the editor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data for one stage. The editor's Save fills bubbles, clouds and ices, while ParsingData fills
/// bubblesData with the raw JSON entries instead, so a Map built by either path has only one of the
/// two sets.
/// </summary>
public class Map
{
    public int stageIndex;
    public Mission mission;

    public int[] starScore = new int[2];
    public List<int> korockeIndexes = new List<int>();
    public Bubble[] bubbles;
    public Bubble[] clouds;
    public Bubble[] ices;
    /// <summary>
    /// Five weights each; when a stage file has no map_ratio, ParsingData sets all five entries of
    /// mapRandomRatio to 1.
    /// </summary>
    public int[] randomRatio = new int[5];
    public int[] mapRandomRatio = new int[5];
    /// <summary>
    /// Defaults to 1. When the editor saves, bubbleSeed is sized to this value, one seed type per
    /// shot.
    /// </summary>
    public int shotCount = 1;
    public int[] bubbleSeed;

    public MinimalJson.JsonArray bubblesData;
}

public class Mission
{
    public MISSION_TYPE missionType;
    /// <summary>
    /// Eight count slots. ParsingData writes the same value into missionCount and
    /// missionRemainCount for each slot, and the editor's Save treats slot 6 as the korocke count.
    /// </summary>
    public int[] missionCount = new int[8];
    public int[] missionRemainCount = new int[8];

    public Mission()
    {
        for(int i = 0; i < missionCount.Length; i++)
        {
            missionCount[i] = 0;
            missionRemainCount[i] = 0;
        }
    }
}


public class MapIOManager : MonoBehaviour
{
    static MapIOManager _instance = null;


    /// <summary>
    /// Created lazily on a new GameObject because StartCoroutine is a MonoBehaviour method and the
    /// load and save coroutines need a component to run on; later calls return that same component.
    /// </summary>
    public static MapIOManager GetSharedInstance()
    {
        if (_instance == null)
        {
            GameObject mapIO = new GameObject();
            mapIO.name = "MapIOManager";
            _instance = mapIO.AddComponent<MapIOManager>();
        }
        return _instance;
    }

    /// <summary>
    /// The callback may run before Load returns (Resources route) or some frames later (web route),
    /// and gets null when the asset is missing or the request reports an error. Names are the stage
    /// index padded to four digits, e.g. stage 7 gives 0007 and the Resources path Map/0007.
    /// </summary>
    public void Load(int stageIndex, System.Action<Map> action)
    {
        string path = string.Format("{0}", Application.streamingAssetsPath);
        string file = string.Format("{0}/{1:0000}.json", path, stageIndex);
        string filename = string.Format("{0:0000}", stageIndex);
        if (Application.platform == RuntimePlatform.WebGLPlayer || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.OSXEditor)
        {
            NLOG.Nlog("MapIOManager", "Load", "LoadDataFromWeb");
            StartCoroutine(LoadDataFromWeb(filename, action));
        }
        else
        {
            TextAsset textAsset = Resources.Load(string.Format("Map/{0:0000}", stageIndex)) as TextAsset;
            if (textAsset != null)
                ParsingData(textAsset.text, action);
            else
                action.Invoke(null);
        }
    }

    /// <summary>
    /// Posts action=load with the padded file name and waits for the response. Any error text means
    /// the callback gets null; otherwise the response body is parsed as the map JSON.
    /// </summary>
    private IEnumerator LoadDataFromWeb(string filename, System.Action<Map> action)
    {
        string url = "https://mapserver.example/mitanex/mapio.php";

        WWWForm form = new WWWForm();
        form.AddField("action", "load");
        form.AddField("filename", filename);

        using WWW www = new WWW(url, form);

        // Yielding the request suspends the coroutine until the download has finished.
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            ParsingData(www.text, action);
        }
        else
        {
            action.Invoke(null);
        }
    }

    /// <summary>
    /// Every key except map_ratio is read without a presence check: stageIndex, shotCount,
    /// starScore, bubbleSeed, mission with missionType and missionCounts, ratio, korocke and map.
    /// Fixed-size arrays are filled in order from index 0, while bubbleSeed is first sized to its
    /// JSON array.
    /// </summary>
    private void ParsingData(string data, System.Action<Map> action)
    {
        var jsonObject = MinimalJson.JsonObject.readFrom(data);
        var map = new Map();
        map.stageIndex = jsonObject.get("stageIndex").asInt();
        map.shotCount = jsonObject.get("shotCount").asInt();
        int count;
        count = 0;
        foreach (var score in jsonObject.get("starScore").asArray())
        {
            map.starScore[count++] = score.asInt();
        }

        // Sized from the JSON array, so a stage keeps however many seeds it was saved with.
        map.bubbleSeed = new int[jsonObject.get("bubbleSeed").asArray().size()];
        count = 0;
        foreach (var seed in jsonObject.get("bubbleSeed").asArray())
        {
            map.bubbleSeed[count++] = seed.asInt();
        }

        var jsonMission = jsonObject.get("mission").asObject();
        map.mission = new Mission();
        map.mission.missionType = (MISSION_TYPE)jsonMission.get("missionType").asInt();
        count = 0;
        foreach (var missionCount in jsonMission.get("missionCounts").asArray())
        {
            map.mission.missionCount[count] = missionCount.asInt();
            map.mission.missionRemainCount[count++] = missionCount.asInt();
        }


        count = 0;
        foreach (var ratio in jsonObject.get("ratio").asArray())
        {
            map.randomRatio[count++] = ratio.asInt();
        }

        // When map_ratio is absent, every weight becomes 1, giving [1,1,1,1,1].
        if (jsonObject.HasKey("map_ratio"))
        {
            count = 0;
            foreach (var mapRatio in jsonObject.get("map_ratio").asArray())
            {
                map.mapRandomRatio[count++] = mapRatio.asInt();
            }
        }
        else
        {
            for (int i = 0; i < 5; i++)
            {
                map.mapRandomRatio[i] = 1;
            }
        }

        foreach (var index in jsonObject.get("korocke").asArray())
        {
            map.korockeIndexes.Add(index.asInt());
        }


        // Kept as raw JSON; the editor reads x, y and type from each entry when rebuilding the
        // board.
        map.bubblesData = jsonObject.get("map").asArray();
        action.Invoke(map);
    }

    /// <summary>
    /// Same parsing as ParsingData, but reading the file from StreamingAssets through a file URL,
    /// and here map_ratio is read without a presence check.
    /// </summary>
    private IEnumerator LoadData(string filename, System.Action<Map> action)
    {
        WWW data = new WWW("file:///" + Application.streamingAssetsPath + "/" + filename + ".json");
        yield return data;

        if (string.IsNullOrEmpty(data.error))
        {
            var jsonObject = MinimalJson.JsonObject.readFrom(data.text);
            var map = new Map();
            map.stageIndex = jsonObject.get("stageIndex").asInt();
            map.shotCount = jsonObject.get("shotCount").asInt();
            int count;
            count = 0;
            foreach (var score in jsonObject.get("starScore").asArray())
            {
                map.starScore[count++] = score.asInt();
            }

            map.bubbleSeed = new int[jsonObject.get("bubbleSeed").asArray().size()];
            count = 0;
            foreach (var seed in jsonObject.get("bubbleSeed").asArray())
            {
                map.bubbleSeed[count++] = seed.asInt();
            }


            var jsonMission = jsonObject.get("mission").asObject();
            map.mission = new Mission();
            map.mission.missionType = (MISSION_TYPE)jsonMission.get("missionType").asInt();
            count = 0;
            foreach (var missionCount in jsonMission.get("missionCounts").asArray())
            {
                map.mission.missionCount[count] = missionCount.asInt();
                map.mission.missionRemainCount[count++] = missionCount.asInt();
            }


            count = 0;
            foreach (var ratio in jsonObject.get("ratio").asArray())
            {
                map.randomRatio[count++] = ratio.asInt();
            }


            count = 0;
            foreach (var mapRatio in jsonObject.get("map_ratio").asArray())
            {
                map.mapRandomRatio[count++] = mapRatio.asInt();
            }

            foreach (var index in jsonObject.get("korocke").asArray())
            {
                map.korockeIndexes.Add(index.asInt());
            }


            map.bubblesData = jsonObject.get("map").asArray();
            action.Invoke(map);
        }
        else
            action.Invoke(null);
    }


    /// <summary>
    /// Needs map.mission, bubbleSeed, bubbles, ices and clouds all set, since each is read without
    /// a null check. Emits the same keys ParsingData reads, so a saved stage loads back with the
    /// same values. The JSON is built before the upload coroutine starts, and the upload's outcome
    /// is not reported to the caller.
    /// </summary>
    public void Save(Map map)
    {

        var jsonObject = new MinimalJson.JsonObject();
        jsonObject.add("stageIndex", map.stageIndex);
        jsonObject.add("shotCount", map.shotCount);

        var jsonStarScoreArray = new MinimalJson.JsonArray();
        for (int i = 0; i < map.starScore.Length; i++)
        {
            jsonStarScoreArray.add(map.starScore[i]);
        }
        jsonObject.add("starScore", jsonStarScoreArray);

        var jsonSeedArray = new MinimalJson.JsonArray();
        for (int i = 0; i < map.bubbleSeed.Length; i++)
        {
            jsonSeedArray.add(map.bubbleSeed[i]);
        }
        jsonObject.add("bubbleSeed", jsonSeedArray);




        var jsonMission = new MinimalJson.JsonObject();
        jsonMission.add("missionType", (int)map.mission.missionType);
        var jsonMissionArray = new MinimalJson.JsonArray();
        for (int i = 0; i < map.mission.missionCount.Length; i++)
        {
            jsonMissionArray.add(map.mission.missionCount[i]);
        }
        jsonMission.add("missionCounts", jsonMissionArray);
        jsonObject.add("mission", jsonMission);

        var jsonRatioArray = new MinimalJson.JsonArray();
        for (int i = 0; i < map.randomRatio.Length; i++)
        {
            jsonRatioArray.add(map.randomRatio[i]);
        }
        jsonObject.add("ratio", jsonRatioArray);

        var jsonMapRatioArray = new MinimalJson.JsonArray();
        for (int i = 0; i < map.mapRandomRatio.Length; i++)
        {
            jsonMapRatioArray.add(map.mapRandomRatio[i]);
        }
        jsonObject.add("map_ratio", jsonMapRatioArray);

        var jsonKorockeArray = new MinimalJson.JsonArray();
        for (int i = 0; i < map.korockeIndexes.Count; i++)
        {
            jsonKorockeArray.add(map.korockeIndexes[i]);
        }
        jsonObject.add("korocke", jsonKorockeArray);



        // Plain bubbles, then ices, then clouds, all go into one map array as x, y and type. On
        // load they are generated in this order, so base bubbles exist before the ice and cloud
        // entries; BoardProcess only places those on a unit that already holds a bubble.
        var jsonArray = new MinimalJson.JsonArray();
        for (int i = 0; i < map.bubbles.Length; i++)
        {
            var json = new MinimalJson.JsonObject();
            json.add("x", map.bubbles[i].GetPositionIndex().x);
            json.add("y", map.bubbles[i].GetPositionIndex().y);
            json.add("type", (int)map.bubbles[i].GetBubbleType());
            jsonArray.add(json);
        }

        for (int i = 0; i < map.ices.Length; i++)
        {
            var json = new MinimalJson.JsonObject();
            json.add("x", map.ices[i].GetPositionIndex().x);
            json.add("y", map.ices[i].GetPositionIndex().y);
            json.add("type", (int)map.ices[i].GetBubbleType());
            jsonArray.add(json);
        }

        for (int i = 0; i < map.clouds.Length; i++)
        {
            var json = new MinimalJson.JsonObject();
            json.add("x", map.clouds[i].GetPositionIndex().x);
            json.add("y", map.clouds[i].GetPositionIndex().y);
            json.add("type", (int)map.clouds[i].GetBubbleType());
            jsonArray.add(json);
        }
        jsonObject.add("map", jsonArray);


        // Four-digit padded name, e.g. stageIndex 12 saves as 0012, matching what Load requests.
        string filename = string.Format("{0:0000}", map.stageIndex);
        StartCoroutine(SaveWeb(filename, jsonObject.ToString()));
    }

    /// <summary>
    /// Posts action=save with the name and the JSON text. The response is awaited, but neither its
    /// text nor its error is read.
    /// </summary>
    private IEnumerator SaveWeb(string filename, string data)
    {
        string url = "https://mapserver.example/mitanex/mapio.php";

        WWWForm form = new WWWForm();
        form.AddField("action", "save");
        form.AddField("filename", filename);
        form.AddField("data", data);

        using WWW www = new WWW(url, form);

        yield return www;
    }

    /// <summary>
    /// Writes the text as UTF-8 to filename.json in the StreamingAssets folder under the data path,
    /// or under Resources/Data/StreamingAssets in the macOS player.
    /// </summary>
    public void SaveLocal(string filename, string data)
    {
        string path = string.Format("{0}/StreamingAssets", Application.dataPath);
        if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            path = string.Format("{0}/Resources/Data/StreamingAssets", Application.dataPath);
        }

        string file = string.Format("{0}/{1}.json", path, filename);
        // The old file is deleted first because OpenOrCreate does not truncate; without this step,
        // writing shorter text would leave the tail of the previous content in the file.
        if (System.IO.File.Exists(file))
        {
            System.IO.File.Delete(file);
        }

        try
        {
            System.IO.FileStream filestream = new System.IO.FileStream(file, System.IO.FileMode.OpenOrCreate);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(filestream);

            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);

            bw.Write(bytes);
            bw.Flush();
            bw.Close();
            filestream.Close();
        }
        catch (System.Exception e)
        {
            // Errors go to the editor's system log instead of propagating, so this path depends on
            // a MaptoolManager instance being registered.
            MaptoolManager.GetSharedInstance().GetUIController().SetSystemLog(e.Message);
        }

        
    }
}
