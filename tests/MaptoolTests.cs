/*
 * Drives the map tool scene through simulated taps and typed fields, then checks the tool's board,
 * its pallet and the stages it saves. The constructor loads a fresh tool scene for each test. The
 * helpers turn a pallet item, a board cell, a korocke slot or a seed slot into a world point and
 * tap it, so a test reads as the clicks a user would make. Saved stages are read back with Saved
 * and compared with shipped stages from LoadShipped. Play hands control to the game scene with the
 * typed stage index.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The map tool scene, loaded by its build index (nothing opens it on mobile builds).</summary>
public class MaptoolTests : MapServerHarness
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets the map tool scene loaded
    /// anew.
    /// </summary>
    public MaptoolTests()
    {
        Load(SceneType.SCENE_MAPTOOL);
    }

    /// <summary>
    /// Looked up on every use rather than cached, so after Reset replaces the manager this returns
    /// the new one, which ResetReloadsAnEmptyTool depends on.
    /// </summary>
    private static MaptoolManager Tool { get { return MaptoolManager.GetSharedInstance(); } }

    /// <summary>A finger's tap on the screen point of this world point.</summary>
    private static void Touch(Vector3 world)
    {
        // Projects through the main camera to a screen point. The three queued frames (released,
        // pressed, released) give a single press at that point, and the 0.1 s run lets the tool
        // handle it.
        Vector3 p = Camera.main.WorldToScreenPoint(world);
        Input.QueueMouse(p, false);
        Input.QueueMouse(p, true);
        Input.QueueMouse(p, false);
        Run(0.1f);
    }

    /// <summary>
    /// Taps the child of PalletController whose name is the enum value's name, so an item whose
    /// object name differs from its PALLET_TYPE name cannot be found here.
    /// </summary>
    private static void Brush(PALLET_TYPE type)
    {
        Touch(Find("PalletController/" + type).transform.position);
    }

    /// <summary>
    /// World point the tests touch for board cell (x, y): x steps by 0.37 and y by 0.64 from the
    /// cell (0, 0) point, so CellPoint(8, 4) gives (-0.37, 0.72).
    /// </summary>
    private static Vector3 CellPoint(int x, int y)
    {
        return new Vector3(-3.33f + 0.37f * x, -1.84f + 0.64f * y);
    }

    private static Bubble CellBubble(int x, int y)
    {
        // Reads the board array as [x, y]. The cell's bubble is null once everything is removed
        // from it, as the removal test asserts.
        return Tool.GetBoardController().GetBoardArray()[x, y].bubble;
    }

    private static Transform Seed(int slot)
    {
        // Seed slots are the children of BubbleSeed in order, so slot 0 is its first child.
        return Find("BubbleSeed").transform.GetChild(slot);
    }

    private static void Type(string path, string text)
    {
        // Sets the InputField text directly, without keystrokes, so the field holds exactly this
        // text when Save or Load reads it.
        Find("Canvas/" + path).GetComponent<InputField>().text = text;
    }

    [Fact]
    public void TouchingAPalletItemPicksItsBrush()
    {
        Brush(PALLET_TYPE.CLOUD);

        // Picking a brush also moves the active marker onto the picked item's position.
        Assert.Equal(PALLET_TYPE.CLOUD, Tool.GetPalletController().GetSelectedPalletType());
        GameObject marker = Find("PalletController/active");
        Assert.True(marker.activeSelf);
        Assert.Equal(Find("PalletController/CLOUD").transform.position, marker.transform.position);
    }

    [Fact]
    public void ThePalletItemNearestAWorldPointIsTheOneThere()
    {
        Assert.Equal(PALLET_TYPE.CLOUD, Tool.GetPalletController().GetCloseTouchPalletItem(Find("PalletController/CLOUD").transform.position));
    }

    [Fact]
    public void BrushesPaintAndRemoveErasesBubblesLayersKorockeAndSeeds()
    {
        Brush(PALLET_TYPE.BLUE);
        Touch(CellPoint(0, 0));
        // Cloud and ice are layered onto the blue bubble already at cell (0, 0), so the cell ends
        // up with three layers.
        Brush(PALLET_TYPE.CLOUD);
        Touch(CellPoint(0, 0));
        Brush(PALLET_TYPE.ADD_ICE);
        Touch(CellPoint(0, 0));
        Brush(PALLET_TYPE.QUESTIONBOX_PARENT);
        // A question box placed at (8, 4) also fills (7, 5) with a question-box child, as the
        // assertion below shows.
        Touch(CellPoint(8, 4));
        Brush(PALLET_TYPE.RED);
        // The red brush on a korocke slot places a KOROCKE bubble there, while on seed slot 0 it
        // sets the seed to RED.
        Touch(Find("Korocke/3").transform.position);
        Touch(Seed(0).position);

        Assert.Equal(BUBBLE_TYPE.BLUE, CellBubble(0, 0).GetBubbleType());
        Assert.NotNull(CellBubble(0, 0).GetCloud());
        Assert.NotNull(CellBubble(0, 0).GetIce());
        Assert.Equal(BUBBLE_TYPE.QUESTION_BOX, CellBubble(8, 4).GetBubbleType());
        Assert.Equal(BUBBLE_TYPE.QUESTION_BOX_CHILD, CellBubble(7, 5).GetBubbleType());
        Assert.Equal(BUBBLE_TYPE.KOROCKE, Find("Korocke/3").transform.GetChild(0).GetComponent<Bubble>().GetBubbleType());
        Assert.Equal(BUBBLE_TYPE.RED, Seed(0).GetComponent<Bubble>().GetBubbleType());

        // Remove takes one layer a touch: cloud, then ice, then the bubble.
        Brush(PALLET_TYPE.REMOVE);
        Touch(CellPoint(0, 0));
        Assert.Null(CellBubble(0, 0).GetCloud());
        Assert.NotNull(CellBubble(0, 0).GetIce());
        // The second and third touches take the ice and then the bubble itself, leaving the cell
        // null.
        Touch(CellPoint(0, 0));
        Touch(CellPoint(0, 0));
        Touch(Find("Korocke/3").transform.position);
        Touch(Seed(0).position);

        Assert.Null(CellBubble(0, 0));
        Assert.Empty(Tool.GetBoardController().GetCloudList());
        Assert.Empty(Tool.GetBoardController().GetIceList());
        Assert.Equal(0, Find("Korocke/3").transform.childCount);
        // Removing a seed resets it to RANDOM rather than deleting the slot.
        Assert.Equal(BUBBLE_TYPE.RANDOM, Seed(0).GetComponent<Bubble>().GetBubbleType());
    }

    [Fact]
    public void TheFieldsGoIntoTheSavedStage()
    {
        Toggle questionBox = Find("Canvas/_missionToggles/3").GetComponent<Toggle>();
        // The mission toggles act as a group: turning toggle 3 on leaves toggle 0 off, and toggle
        // 3 saves as QUESTION_BOX.
        questionBox.isOn = true;
        Assert.False(Find("Canvas/_missionToggles/0").GetComponent<Toggle>().isOn);
        // Each typed field is one element of its array. Index 2 of randomRatio becomes 0 and index
        // 4 of mapRandomRatio becomes 3, while the untyped elements save as the 1s asserted below.
        // Likewise _startScore/1 gives starScore [200, 2500].
        Type("_randomRatio/2", "0");
        Type("_mapRandomRatio/4", "3");
        Type("_startScore/1", "2500");
        Type("_playCount", "4");
        // The stage index field picks the save slot, so Saved(11) below reads what this save
        // wrote.
        Type("_stageIndexInput", "11");
        Assert.True(Tap("Canvas/_saveButton"));

        Map saved = Saved(11);
        Assert.Equal(MISSION_TYPE.QUESTION_BOX, saved.mission.missionType);
        Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 1 }, saved.mission.missionCount);
        Assert.Equal(new[] { 1, 1, 0, 1, 1 }, saved.randomRatio);
        Assert.Equal(new[] { 1, 1, 1, 1, 3 }, saved.mapRandomRatio);
        Assert.Equal(new[] { 200, 2500 }, saved.starScore);
        Assert.Equal(4, saved.shotCount);
        Assert.Equal(new[] { 5, 5, 5, 5 }, saved.bubbleSeed);
    }

    [Fact]
    public void AStageLoadedIntoTheToolSavesToTheMapServerTheSame()
    {
        Type("_stageIndexInput", "9");
        Assert.True(Tap("Canvas/_loadButton"));
        // Stage 9 has three clouds, three ices and a play count of 22, and the fields are filled
        // as soon as the load tap returns.
        Assert.Equal(3, Tool.GetBoardController().GetCloudList().Count);
        Assert.Equal(3, Tool.GetBoardController().GetIceList().Count);
        Assert.Equal("22", Find("Canvas/_playCount").GetComponent<InputField>().text);

        Type("_stageIndexInput", "12");
        Assert.True(Tap("Canvas/_saveButton"));

        // Stage 9 loaded and saved as 12 must match the shipped stage 9 in every compared field,
        // so the round trip through the tool loses none of them.
        Map shipped = LoadShipped(9), saved = Saved(12);
        Assert.Equal(Cells(shipped), Cells(saved));
        Assert.Equal(shipped.mission.missionCount, saved.mission.missionCount);
        Assert.Equal((shipped.mission.missionType, shipped.shotCount), (saved.mission.missionType, saved.shotCount));
        Assert.Equal(shipped.starScore, saved.starScore);
        Assert.Equal(shipped.randomRatio, saved.randomRatio);
        Assert.Equal(shipped.mapRandomRatio, saved.mapRandomRatio);
        Assert.Equal(shipped.korockeIndexes, saved.korockeIndexes);
    }

    [Fact]
    public void ALoadReplacesWhatAnEarlierLoadPlaced()
    {
        Type("_stageIndexInput", "6");
        Assert.True(Tap("Canvas/_loadButton"));
        Type("_stageIndexInput", "9");
        Assert.True(Tap("Canvas/_loadButton"));
        // The second load empties korocke slot 2, so nothing placed by stage 6 remains, and the
        // saved korocke indexes match stage 9 alone.
        Assert.Equal(0, Find("Korocke/2").transform.childCount);

        Type("_stageIndexInput", "12");
        Assert.True(Tap("Canvas/_saveButton"));

        Map shipped = LoadShipped(9), saved = Saved(12);
        Assert.Equal(shipped.korockeIndexes, saved.korockeIndexes);
        Assert.Equal(Cells(shipped), Cells(saved));
    }

    [Fact]
    public void PlayOpensTheGameOnTheTypedStage()
    {
        // With the index field empty, Play only writes a prompt to the system log and the scene
        // stays the map tool.
        Assert.True(Tap("Canvas/_playButton"));
        Assert.Equal("Input enable stage index", Find("Canvas/_systemLog").GetComponent<Text>().text);
        Assert.Equal((int)SceneType.SCENE_MAPTOOL, Engine.ActiveScene);

        Type("_stageIndexInput", "6");
        Assert.True(Tap("Canvas/_playButton"));
        Assert.Equal((int)SceneType.SCENE_GAME, Engine.ActiveScene);
        Assert.Equal(6, UserData.Get.GetCurrentStageIndex());
        // The game board's korocke appear after the scene switch, so the test waits for three of
        // them instead of checking at once.
        Assert.True(RunUntil(() => PlayManager.GetSharedInstance().GetBoardController().GetKorockeList().Count == 3));
    }

    [Fact]
    public void ResetReloadsAnEmptyTool()
    {
        MaptoolManager before = Tool;
        Brush(PALLET_TYPE.BLUE);
        Touch(CellPoint(0, 0));
        Type("_playCount", "30");

        Assert.True(Tap("Canvas/_resetButton"));

        // Reset gives a new manager, an empty board and the play count field back at 10.
        Assert.NotSame(before, Tool);
        Assert.Empty(Tool.GetBoardController().GetBubbleList());
        Assert.Equal("10", Find("Canvas/_playCount").GetComponent<InputField>().text);
    }
}
