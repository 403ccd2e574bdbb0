/*
 * Drives the stage editor scene. Start wires the UI's scroll, load/save and play callbacks and the
 * touch listener, then builds the seed column. Touch move and end positions are turned into world
 * points, and BoardProcess routes each one by region: pallet, seed column, board grid or korocke
 * row. Load rebuilds the board, korockes and seeds from a Map returned by MapIOManager, and Save
 * collects the same pieces from the UI and board into a new Map. The list of placed korocke
 * indexes and the seed objects under the template's parent are the state shared by editing,
 * loading and saving.
 */
using System.Collections.Generic;
using MinimalJson;
using UnityEngine;

public class MaptoolManager : MonoBehaviour
{
    static MaptoolManager _instance = null;

    public BoardController _boardController;
    public MaptoolUIController _uiController;
    public PalletController _palletController;
    public InputController _inputController;
    public Transform[] _korockes;
    public GameObject _bubbleSeed;



    /// <summary>
    /// Set on each touch begin; BoardProcess only ever receives the move and end positions.
    /// </summary>
    Vector2 _beginTouch = Vector2.zero;

    /// <summary>
    /// Korocke slot numbers that currently hold a korocke. Save hands this same list instance to
    /// the Map, and Load empties it before refilling.
    /// </summary>
    List<int> _korockeIndexes = new List<int>();

    public static MaptoolManager GetSharedInstance()
    {
        return _instance;
    }

    static void SetInstance(MaptoolManager instance)
    {
        _instance = instance;
    }

    /// <summary>
    /// Registering in Awake makes GetSharedInstance usable from other components' Start methods and
    /// from MapIOManager.SaveLocal's error path, since every Awake runs before any Start.
    /// </summary>
    void Awake()
    {
        SetInstance(this);
    }

    // Start is called before the first frame update
    void Start()
    {
        GetBoardController().Init();
        GetUIController().SetPalletScrollListener(OnPalletScroll);
        GetUIController().SetMapScrollListener(OnMapScroll);


        GetUIController().SetSeedScrollListener(OnSeedScroll);


        GetUIController().SetLoadSaveListener(Load, Save);
        // Stage 0 is refused; any other index is stored for the game scene, which is then loaded.
        GetUIController().SetPlayListener((index) =>
        {
            if (index == 0)
            {
                GetUIController().SetSystemLog("Input enable stage index");
            }
            else
            {
                UserData.Get.SetCurrentStageIndex(index);
                SceneManager.Get.LoadScene(SceneType.SCENE_GAME);
            }
        });
        GetInputController().AddTouchListener(OnTouchBegin, OnTouchMove, OnTouchEnd);

        InitBubbleSeed();
    }

    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Adds 100 copies of the seed template next to it, each 0.8 units lower than the one before,
    /// e.g. copy 0 at -0.8 and copy 99 at -80 relative to the template. Load and Save treat child i
    /// of the shared parent as the seed for shot i.
    /// </summary>
    void InitBubbleSeed()
    {
        for(int i = 0; i < 100; i++)
        {
            GameObject seed = Instantiate(_bubbleSeed, _bubbleSeed.transform.parent);
            seed.transform.localPosition = _bubbleSeed.transform.localPosition + new Vector3(0, (i + 1) * -0.8f);
        }
    }

    /// <summary>
    /// Shifts the whole seed column by one 0.8 step, the same spacing InitBubbleSeed uses.
    /// </summary>
    void OnSeedScroll(bool up)
    {
        Debug.Log("up " + up);
        if (up)
        {
            _bubbleSeed.transform.parent.localPosition += new Vector3(0, 0.8f);
        }
        else
        {
            _bubbleSeed.transform.parent.localPosition += new Vector3(0, -0.8f);
        }
    }

    /// <summary>
    /// Picks the seed child nearest to the point; starting at 1000 means any child within 1000
    /// units can win. REMOVE resets it to RANDOM. Any other selection casts the pallet value
    /// straight to a bubble type, so the choice relies on both enums sharing numeric values.
    /// </summary>
    void AddSeedBubble(Vector2 position)
    {

        float min = 1000;
        Bubble bubble = null;
        for (int i = 0; i < _bubbleSeed.transform.parent.childCount; i++)
        {
            float distance = Vector3.Distance(position, _bubbleSeed.transform.parent.GetChild(i).position);
            if (distance < min)
            {
                min = distance;
                bubble = _bubbleSeed.transform.parent.GetChild(i).GetComponent<Bubble>();
            }
        }

        if (GetPalletController().GetSelectedPalletType() == PALLET_TYPE.REMOVE)
        {
            bubble.SetType(BUBBLE_TYPE.RANDOM);
        }
        else
        {
            bubble.SetType((BUBBLE_TYPE)GetPalletController().GetSelectedPalletType());
            bubble.GetComponent<SpriteRenderer>().color = Color.white;

        }

    }

    /// <summary>
    /// Stage 0 is refused. The callback replaces the editor state with the loaded map; on the
    /// Resources route it runs before this method returns.
    /// </summary>
    void Load(int stageIndex)
    {

        if (stageIndex == 0)
        {
            GetUIController().SetSystemLog("Input enable stage index");
            return;
        }
        MapIOManager.GetSharedInstance().Load(stageIndex, delegate(Map map)
            {
                if (map == null)
                {
                    GetUIController().SetSystemLog("Load map failed");
                    return;
                }

                GetUIController().SetStarScore(map.starScore);
                GetUIController().SetPlayCount(map.shotCount);
                GetUIController().SetRandomRatio(map.randomRatio);
                GetUIController().SetMapRandomRatio(map.mapRandomRatio);
                GetUIController().SetMission(map.mission.missionType);
                GetUIController().SetMissionCounts(map.mission.missionCount);

                // What an earlier load or the brushes placed goes first, so the tool shows and
                // saves only this stage.
                while (_korockeIndexes.Count > 0)
                {
                    // Each call removes the current first entry, so the loop ends once the list is
                    // empty.
                    DeleteKorocke(_korockeIndexes[0]);
                }
                foreach (BoardUnit unit in GetBoardController().GetBoardArray())
                {
                    // Repeats until the unit reports no bubble, rather than assuming one
                    // DeleteBubble call clears it.
                    while (unit.bubble != null)
                    {
                        GetBoardController().DeleteBubble(unit);
                    }
                }

                for (int i = 0; i < map.korockeIndexes.Count; i++)
                {
                    AddKorocke(map.korockeIndexes[i]);
                }




                // Each entry is one x, y, type object as written by MapIOManager.Save.
                foreach (JsonObject row in map.bubblesData)
                {
                    GetBoardController().GenerateBubble(new Point(row.get("x").asInt(), row.get("y").asInt()), (BUBBLE_TYPE)row.get("type").asInt());
                }

                // Only the first bubbleSeed.Length seed children are rewritten; later ones keep
                // whatever they showed before. A 20-shot stage, for example, updates children 0 to
                // 19.
                for (int i = 0; i < map.bubbleSeed.Length; i++)
                {
                    _bubbleSeed.transform.parent.GetChild(i).GetComponent<SpriteRenderer>().color = Color.white;
                    _bubbleSeed.transform.parent.GetChild(i).GetComponent<Bubble>().SetType((BUBBLE_TYPE)map.bubbleSeed[i]);
                }
            }
        );

    }


    /// <summary>
    /// Stage 0 is refused. Builds a Map from the UI fields, board contents, korocke list and seed
    /// column, then passes it to MapIOManager for upload.
    /// </summary>
    void Save(int stageIndex)
    {
        if (stageIndex == 0)
        {
            GetUIController().SetSystemLog("Input enable stage index");
            return;
        }

        var missionCounts = GetUIController().GetMissionCounts();
        var parsedCounts = new int[missionCounts.Length];
        for (int i = 0; i < missionCounts.Length; i++)
        {
            // Empty and non-numeric text both yield 0, since TryParse writes 0 on failure: "12"
            // gives 12, while "" and "abc" give 0.
            if (string.IsNullOrEmpty(missionCounts[i]) == false)
            {
                int.TryParse(missionCounts[i], out parsedCounts[i]);
            }
            else
            {
                parsedCounts[i] = 0;
            }
        }

        Mission mission = new Mission();
        mission.missionType = (MISSION_TYPE)GetUIController().GetSelectedMissionIndex();
        mission.missionCount = parsedCounts;

        // A korocke mission needs a nonzero count in slot 6; otherwise nothing is saved.
        if (mission.missionType == MISSION_TYPE.KOROCKE && parsedCounts[6] == 0)
        {
            GetUIController().SetSystemLog("Korocke count is zero");
            return;
        }

        Map saveMap = new Map();


        saveMap.stageIndex = stageIndex;
        saveMap.starScore = GetUIController().GetStarScore();
        saveMap.mission = mission;
        // Shares the live list, not a copy; MapIOManager.Save serialises it within this same call,
        // before any later edits.
        saveMap.korockeIndexes = _korockeIndexes;

        saveMap.bubbles = GetBoardController().GetBubbleArray();
        saveMap.clouds = GetBoardController().GetCloudList().ToArray();
        saveMap.ices = GetBoardController().GetIceList().ToArray();

        saveMap.randomRatio = GetUIController().GetRandomRatio();
        saveMap.mapRandomRatio = GetUIController().GetMapRandomRatio();

        saveMap.shotCount = GetUIController().GetPlayCount();
        // One seed per shot, read from seed child i; a play count of 15, for example, saves the
        // types of children 0 to 14.
        saveMap.bubbleSeed = new int[saveMap.shotCount];

        for(int i = 0; i < saveMap.shotCount; i++)
        {
            saveMap.bubbleSeed[i] = (int)_bubbleSeed.transform.parent.GetChild(i).GetComponent<Bubble>().GetBubbleType();
        }


        MapIOManager.GetSharedInstance().Save(saveMap);
    }




    /// <summary>
    /// Routes a world point by region. Below x -7.2 it selects a pallet entry; between -6.3 and
    /// -4.8 it edits a seed. The box -3.8 &lt; x &lt; 3.8, -3 &lt; y &lt; 6.7 edits the board, and
    /// the same x range with y at or above 6.7 edits the korocke row. Points elsewhere, such as x =
    /// -7.0 or x = -4.0, do nothing. Both touch move and touch end call this, so dragging repeats
    /// the action at every position passed.
    /// </summary>
    void BoardProcess(Vector2 worldPoint)
    {

        if (worldPoint.x < -7.2f)
        {
            GetPalletController().SelectPallet(worldPoint);
        }
        else if (worldPoint.x < -4.8 && worldPoint.x > -6.3)
        {
            AddSeedBubble(worldPoint);
        }
        else if (worldPoint.x > -3.8f && worldPoint.y > -3.0f && worldPoint.x < 3.8f && worldPoint.y < 6.7f)
        {
            if (GetPalletController().GetSelectedPalletType() == PALLET_TYPE.REMOVE)
            {
                var boardUnit = GetBoardController().GetCloseBoardUnit(worldPoint, false);
                if (boardUnit != null)
                {
                    GetBoardController().DeleteBubble(boardUnit);
                }
            }
            else if (GetPalletController().GetSelectedPalletType() == PALLET_TYPE.CLOUD || GetPalletController().GetSelectedPalletType() == PALLET_TYPE.QUESTIONBOX_CHILD)
            {
                var boardUnit = GetBoardController().GetCloseBoardUnit(worldPoint, false);
                // Cloud and question-box-child need an existing bubble that has no cloud, which
                // also keeps repeated calls at one spot from generating again.
                if (boardUnit != null && boardUnit.bubble != null && boardUnit.bubble.GetCloud() == null)
                {
                    GetBoardController().GenerateBubble(boardUnit.point, (BUBBLE_TYPE)GetPalletController().GetSelectedPalletType());
                }
            }
            else if (GetPalletController().GetSelectedPalletType() == PALLET_TYPE.ADD_ICE)
            {
                var boardUnit = GetBoardController().GetCloseBoardUnit(worldPoint, false);
                if (boardUnit != null && boardUnit.bubble != null && boardUnit.bubble.GetIce() == null)
                {
                    GetBoardController().GenerateBubble(boardUnit.point, (BUBBLE_TYPE)GetPalletController().GetSelectedPalletType());

                    // After the ice is generated, the unit's bubble is drawn at half alpha.
                    boardUnit.bubble.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.5f);
                }
            }
            else
            {
                var boardUnit = GetBoardController().GetCloseBoardUnit(worldPoint, true);
                if (boardUnit != null)
                {
                    GetBoardController().GenerateBubble(boardUnit.point, (BUBBLE_TYPE)GetPalletController().GetSelectedPalletType());

                    // Surrounds the parent with six QUESTION_BOX_CHILD bubbles; a parent at (4,5),
                    // for example, gets (3,6), (5,6), (2,5), (6,5), (3,4) and (5,4).
                    if (GetPalletController().GetSelectedPalletType() == PALLET_TYPE.QUESTIONBOX_PARENT)
                    {
                        List<Point> pointsList = new List<Point>();
                        pointsList.Add(new Point(boardUnit.point.x - 1, boardUnit.point.y + 1));
                        pointsList.Add(new Point(boardUnit.point.x + 1, boardUnit.point.y + 1));

                        pointsList.Add(new Point(boardUnit.point.x - 2, boardUnit.point.y + 0));
                        pointsList.Add(new Point(boardUnit.point.x + 2, boardUnit.point.y + 0));

                        pointsList.Add(new Point(boardUnit.point.x - 1, boardUnit.point.y - 1));
                        pointsList.Add(new Point(boardUnit.point.x + 1, boardUnit.point.y - 1));

                        for (int i = 0; i < 6; i++)
                        {
                            GetBoardController().GenerateBubble(pointsList[i], BUBBLE_TYPE.QUESTION_BOX_CHILD);
                        }

                    }
                }
            }
        }
        else if (worldPoint.x > -3.8f && worldPoint.y >= 6.7f && worldPoint.x < 3.8f)
        {
            // Picks the nearest korocke slot. Add and delete both ignore repeats, so dragging over
            // one slot acts only once.
            int selectIndex = 0;
            float min = 1000;
            for (int i = 0; i < _korockes.Length; i++)
            {
                float distance = Vector3.Distance(_korockes[i].position, worldPoint);
                if (distance < min)
                {
                    min = distance;
                    selectIndex = i;
                }
            }

            if (GetPalletController().GetSelectedPalletType() == PALLET_TYPE.REMOVE)
            {
                DeleteKorocke(selectIndex);
            }
            else
            {
                AddKorocke(selectIndex);
            }

        }
    }

    void OnTouchBegin(Vector2 point)
    {
        SetBeginTouch(point);
    }

    void OnTouchMove(Vector2 point)
    {
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(point);
        BoardProcess(worldPos);
    }

    void OnTouchEnd(Vector2 point)
    {
        Vector2 worldPos = Camera.main.ScreenToWorldPoint(point);
        BoardProcess(worldPos);
    }


    /// <summary>
    /// Does nothing when the value is not listed; otherwise it drops the value and destroys the
    /// first child of that slot.
    /// </summary>
    void DeleteKorocke(int index)
    {
        if (_korockeIndexes.Exists(korockeIndex => korockeIndex == index) == false)
        {
            return;
        }
        _korockeIndexes.Remove(index);
        GameObject.Destroy(_korockes[index].transform.GetChild(0).gameObject);
    }

    /// <summary>
    /// Clones slot 0's object into slot index, shows it as a white KOROCKE and records the slot's
    /// name parsed as an integer. The duplicate check and DeleteKorocke compare against index, so
    /// they agree only when each slot is named with its own index, e.g. "3" for slot 3. A
    /// non-numeric name makes int.Parse throw.
    /// </summary>
    void AddKorocke(int index)
    {
        if (_korockeIndexes.Exists(korockeIndex => korockeIndex == index) == true)
        {
            return;
        }

        GameObject korocke = GameObject.Instantiate(_korockes[0].gameObject, _korockes[index].transform);
        korocke.GetComponent<Bubble>().SetType(BUBBLE_TYPE.KOROCKE);
        korocke.GetComponent<SpriteRenderer>().color = Color.white;
        korocke.transform.position = _korockes[index].position;

        _korockeIndexes.Add(int.Parse(_korockes[index].name));
    }

    /// <summary>
    /// Moves the pallet by one 0.8 step per scroll.
    /// </summary>
    void OnPalletScroll(bool up)
    {
        if (up)
        {
            _palletController.transform.localPosition += new Vector3(0, 0.8f);
        }
        else
        {
            _palletController.transform.localPosition += new Vector3(0, -0.8f);
        }
    }

    /// <summary>
    /// Passes +1 for up and -1 for down to the board.
    /// </summary>
    void OnMapScroll(bool up)
    {
        if (up)
        {
            GetBoardController().MoveBoardFromMaptool(1);
        }
        else
        {
            GetBoardController().MoveBoardFromMaptool(-1);
        }
    }

    void SetBeginTouch(Vector2 point)
    {
        _beginTouch = point;
    }

    Vector2 GetBeginTouch()
    {
        return _beginTouch;
    }

    public BoardController GetBoardController()
    {
        return _boardController;
    }

    public MaptoolUIController GetUIController()
    {
        return _uiController;
    }

    public PalletController GetPalletController()
    {
        return _palletController;
    }

    public InputController GetInputController()
    {
        return _inputController;
    }





}
