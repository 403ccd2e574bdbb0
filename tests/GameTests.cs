/*
 * Holds StageHarness, the helpers the stage tests share, and GameTests, which plays whole turns.
 * Open seeds Unity's random generator with the stage number, sets up the store and ads, loads the
 * game scene and waits until the mission preview closes. Lay then replaces the board, and Cell
 * turns a board index into a screen point. Touch, Shoot, Aim, ShootUntil and ShootOut queue mouse
 * input and run the engine until the game is playable again. Every helper reads board, score and
 * mission state through the shared PlayManager instance, so each test works on whatever stage Open
 * loaded last.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A stage opened as the stage panel opens it, and the player's touches on it.</summary>
public abstract class StageHarness : Harness
{
    /// <summary>
    /// These shortcuts re-read the shared PlayManager on every access, so they follow whichever
    /// scene instance Open loaded last.
    /// </summary>
    protected static PlayManager Play { get { return PlayManager.GetSharedInstance(); } }
    protected static BoardController Board { get { return Play.GetBoardController(); } }
    protected static MissionScoreProcess Score { get { return Play.GetMissionScoreProcess(); } }

    /// <summary>The store and the ads set up as the logo and title scenes do, then the stage.</summary>
    protected static void Open(int stage, bool guide = false)
    {
        // Seeding with the stage number makes a stage's random colours repeat from run to run.
        Random.InitState(stage);
        UnityInAppPurchaseManager.GetSharedInstance().InitInAppPurchase();
        AdGenerationManager.Get.InitAdGeneration();
        UserData.Get.SetCurrentStageIndex(stage);
        // The third argument passes the guide flag; the other two play items are switched off.
        UserData.Get.SetPlayItem(false, false, guide);
        Load(SceneType.SCENE_GAME);
        // Waits up to 5 seconds for the mission preview to close, then runs 0.6 seconds more
        // before the caller lays or shoots.
        RunUntil(() => !Play.GetUIController()._missionPreview.activeSelf, 5f);
        Run(0.6f);
    }

    protected static Vector3 Cell(int x, int y)
    {
        // The board cell's world position projected through the main camera, so shots aim at cell
        // centres.
        return Camera.main.WorldToScreenPoint(Board.GetBoardArray()[x, y].position);
    }

    protected static void Touch(Vector3 point)
    {
        // An unpressed sample, a pressed one and another unpressed one at the same point make one
        // tap; running 0.1 seconds lets the game read them.
        Input.QueueMouse(point, false);
        Input.QueueMouse(point, true);
        Input.QueueMouse(point, false);
        Run(0.1f);
    }

    /// <summary>Fires at a screen point and waits for the turn to end.</summary>
    protected static void Shoot(Vector3 point)
    {
        Touch(point);
        // A turn counts as over once the game is playable again, with 15 seconds as the limit.
        RunUntil(() => Play.IsPlayable(), 15f);
    }

    /// <summary>Presses at one point and, after the aim delay, drags to another.</summary>
    protected static void Aim(Vector3 from, Vector3 to)
    {
        Input.QueueMouse(from, false);
        Input.QueueMouse(from, true);
        Run(0.05f);
        // Blocks the thread for 110 ms of wall-clock time, so the press has lasted past the aim
        // delay before the drag arrives.
        System.Threading.Thread.Sleep(110);
        Input.QueueMouse(to, true);
        Run(0.05f);
    }

    /// <summary>Stacks red and green shots under one bubble, never three alike, until the condition holds.</summary>
    protected static void ShootUntil(System.Func<bool> condition)
    {
        // Fires at most 30 shots, alternating red and green on even and odd turns so that
        // neighbouring shots never match.
        for (int i = 0; i < 30 && !condition(); ++i)
        {
            // The shot is recoloured only when one is loaded.
            if (Board.GetShotBubble() != null) Board.GetShotBubble().SetType(i % 2 == 0 ? BUBBLE_TYPE.RED : BUBBLE_TYPE.GREEN);
            Shoot(new Vector3(375f, 1200f));
        }
        // One last wait of up to 10 seconds covers a view that opens after the final turn ends.
        RunUntil(condition, 10f);
    }

    /// <summary>Fires red and green shots up the screen until none are left; returns as the last one lands, before the result.</summary>
    protected static void ShootOut()
    {
        // Stops when the play count reaches zero or after 30 shots.
        for (int i = 0; i < 30 && Score.GetPlayCount() > 0; ++i)
        {
            Board.GetShotBubble().SetType(i % 2 == 0 ? BUBBLE_TYPE.RED : BUBBLE_TYPE.GREEN);
            Touch(new Vector3(375f, 1200f));
            // Unlike Shoot, this also stops waiting at zero shots left, so it returns before the
            // result view the caller waits for.
            RunUntil(() => Play.IsPlayable() || Score.GetPlayCount() == 0, 15f);
        }
    }

    protected static string Text(string path)
    {
        return Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    /// <summary>Empties the board and lays these bubbles, with this shot loaded.</summary>
    protected static void Lay(BUBBLE_TYPE? shot, params (int x, int y, BUBBLE_TYPE type)[] cells)
    {
        // Each cell is deleted until it reports no bubble, emptying the board whatever it held.
        foreach (BoardUnit unit in Board.GetBoardArray())
            while (unit.bubble != null) Board.DeleteBubble(unit);
        // A second entry on an occupied cell, as the cloud and ice entries in the tests are, is
        // laid over the bubble already there.
        foreach (var c in cells) Board.GenerateBubble(new Point(c.x, c.y), c.type);
        // A null shot keeps whatever is loaded, such as a skill bomb.
        if (shot != null) Board.GetShotBubble().SetType(shot.Value);
        Run(0.1f);
    }

    protected static BUBBLE_TYPE? At(int x, int y)
    {
        // Null when no bubble sits at that index.
        Bubble b = Board.GetBubbleList().FirstOrDefault(bb => bb.GetPositionIndex().x == x && bb.GetPositionIndex().y == y);
        return b == null ? (BUBBLE_TYPE?)null : b.GetBubbleType();
    }
}

public class GameTests : StageHarness
{
    [Fact]
    public void TheAimShowsDotsBounceAndLandingMarkInFullOnlyWithTheGuide()
    {
        // Opened with the guide item on.
        Open(7, guide: true);
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.BLUE));
        AimController aim = Play.GetAimController();
        // Counts the arrow's child transforms other than the arrow itself, one per aim dot.
        int Dots() { return aim._arrow.GetComponentsInChildren<Transform>().Count(t => t != aim._arrow.transform); }

        // This drag is expected to show both the bounce dash and the landing mark, and more than
        // five dots.
        Aim(new Vector3(375f, 900f), new Vector3(50f, 500f));
        Assert.True(aim._bounceDash.activeSelf && aim._goal.activeSelf);
        Assert.True(Dots() > 5);
        // The landing mark must sit exactly on the centre of its closest board cell.
        BoardUnit landing = Board.GetCloseBoardUnit(aim._goal.transform.position, true);
        Assert.Equal(aim._goal.transform.position, landing.position);

        // Releasing the press low on the screen must hide the arrow and the goal without firing,
        // so the board still holds only the laid blue.
        Input.QueueMouse(new Vector3(375f, 150f), false);
        Run(0.1f);
        Assert.False(aim._arrow.activeSelf || aim._goal.activeSelf);
        Assert.Equal(1, Board.GetBubbleList().Count);

        // With the guide switched off mid-stage, the same drag must show neither bounce nor
        // landing mark, and only one to five dots.
        UserData.Get.SetPlayItem(false, false, false);
        Aim(new Vector3(375f, 900f), new Vector3(50f, 500f));
        Assert.False(aim._bounceDash.activeSelf || aim._goal.activeSelf);
        Assert.InRange(Dots(), 1, 5);
    }

    [Fact]
    public void TheSkillBombsMarkersGoWhenTheAimTurnsToBounceOffBothWalls()
    {
        Open(7);
        Lay(BUBBLE_TYPE.SKILL_BOMB, (8, 8, BUBBLE_TYPE.BLUE), (10, 8, BUBBLE_TYPE.GREEN), (12, 8, BUBBLE_TYPE.RED));
        Transform pool = Play.GetAimController()._waterLaserGuide.transform.parent;
        // Markers are the active "(Clone)" children of the water-laser guide's parent.
        int Markers() { return Enumerable.Range(0, pool.childCount).Select(pool.GetChild).Count(t => t.name.EndsWith("(Clone)") && t.gameObject.activeSelf); }

        // Aiming at a laid bubble shows markers. Dragging to the left edge, where the shot would
        // bounce off both walls, must hide them all.
        Aim(new Vector3(375f, 900f), Cell(10, 8));
        Assert.True(Markers() > 0);
        Input.QueueMouse(new Vector3(0f, 400f), true);
        Run(0.05f);
        Assert.Equal(0, Markers());
    }

    [Fact]
    public void AShotFliesToTheBoardAttachesAndSpendsAShot()
    {
        Open(7);
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.BLUE), (10, 8, BUBBLE_TYPE.BLUE));
        // The sub bubble's type is read before the shot, so the test can check that it moves up to
        // the launcher afterwards.
        BUBBLE_TYPE next = Board.GetSubBubble().GetBubbleType();
        Shoot(Cell(9, 7));
        Assert.Equal(BUBBLE_TYPE.RED, At(9, 7));
        Assert.Equal(next, Board.GetShotBubble().GetBubbleType());
        // One shot spent, from 20 to 19.
        Assert.Equal("19", Text("Canvas/_playCountText"));
    }

    [Fact]
    public void ATapOnTheLauncherSwapsShotAndSub()
    {
        Open(7);
        Board.GetShotBubble().SetType(BUBBLE_TYPE.RED);
        Board.GetSubBubble().SetType(BUBBLE_TYPE.BLUE);
        // A tap at this point must swap the shot and sub types without spending a shot, so the
        // count stays 20.
        Touch(new Vector3(375f, 247f));
        RunUntil(() => Play.IsPlayable(), 3f);
        Assert.Equal(BUBBLE_TYPE.BLUE, Board.GetShotBubble().GetBubbleType());
        Assert.Equal(BUBBLE_TYPE.RED, Board.GetSubBubble().GetBubbleType());
        Assert.Equal("20", Text("Canvas/_playCountText"));
    }

    [Fact]
    public void AMatchPopsWhatHangsFromItFallsAndBothScoreAndCount()
    {
        Open(7);
        // Three blues, a red on the roof row, and a yellow at (11,7) hanging from (10,8) and
        // (12,8).
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.BLUE), (10, 8, BUBBLE_TYPE.BLUE), (12, 8, BUBBLE_TYPE.BLUE),
            (14, 8, BUBBLE_TYPE.RED), (11, 7, BUBBLE_TYPE.YELLOW));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { "RED" }, Board.GetBubbleList().Select(b => b.GetBubbleType().ToString()));
        // Four blue pops at 10 plus the falling yellow at 100 make 140. The first mission counts
        // the four blues and the second counts the yellow.
        Assert.Equal("140", Text("Canvas/_score"));
        Assert.Equal("4/5", Text("Canvas/_missions/0"));
        Assert.Equal("1/4", Text("Canvas/_missions/1"));
        Assert.Equal("19", Text("Canvas/_playCountText"));
    }

    [Fact]
    public void TheBoardScrollsDownToTheRoofLineAndUpWhenBubblesReachTheBottom()
    {
        Open(7);
        // A column runs from row 10 down to row 5, and the blue shot at (8,4) matches the blues at
        // (8,6) and (9,5).
        Lay(BUBBLE_TYPE.BLUE, (8, 10, BUBBLE_TYPE.GREEN), (9, 9, BUBBLE_TYPE.YELLOW), (8, 8, BUBBLE_TYPE.RED),
            (9, 7, BUBBLE_TYPE.YELLOW), (8, 6, BUBBLE_TYPE.BLUE), (9, 5, BUBBLE_TYPE.BLUE));
        Shoot(Cell(8, 4));
        // The board then scrolls two rows down: the green from (8,10) ends on the roof row at
        // (8,8), the red from (8,8) ends at (8,6), and (8,10) is empty.
        Assert.Equal(8, Board.GetRoofIndex());
        Assert.Equal(new BUBBLE_TYPE?[] { BUBBLE_TYPE.GREEN, BUBBLE_TYPE.RED, null }, new[] { At(8, 8), At(8, 6), At(8, 10) });

        // This column reaches row 1, and the green shot lands at (8,0). The board moves one row
        // up, so the shot ends at (8,1) and the red from (8,8) at (8,9).
        Lay(BUBBLE_TYPE.GREEN, (8, 8, BUBBLE_TYPE.RED), (9, 7, BUBBLE_TYPE.BLUE), (8, 6, BUBBLE_TYPE.RED), (9, 5, BUBBLE_TYPE.BLUE),
            (8, 4, BUBBLE_TYPE.RED), (9, 3, BUBBLE_TYPE.BLUE), (8, 2, BUBBLE_TYPE.RED), (9, 1, BUBBLE_TYPE.BLUE));
        Shoot(Cell(8, 0));
        Assert.Equal(new BUBBLE_TYPE?[] { BUBBLE_TYPE.GREEN, BUBBLE_TYPE.RED }, new[] { At(8, 1), At(8, 9) });
    }

    [Fact]
    public void TheItemButtonsLoadRainbowWaterAndColourBombsAndOpenTheShopWhenNoneAreLeft()
    {
        // One of each bomb is granted before opening, so all three buttons are live.
        foreach (ITEM_TYPE item in new[] { ITEM_TYPE.RAINBOW_BOMB, ITEM_TYPE.WATER_CANNON, ITEM_TYPE.COLOR_BOMB })
            UserData.Get.AddReceiveItem(item, 1);
        Open(7);
        Lay(BUBBLE_TYPE.YELLOW, (6, 8, BUBBLE_TYPE.RED), (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.BLUE), (14, 8, BUBBLE_TYPE.GREEN));
        Assert.True(Tap("Canvas/_itemButton/0"));
        // Item button 0 swaps the yellow shot for the rainbow bomb, whose shot at (9,7) leaves
        // only the green at (14,8).
        Assert.Equal(BUBBLE_TYPE.INGAME_ITEM_RAINBOW, Board.GetShotBubble().GetBubbleType());
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.GREEN }, Board.GetBubbleList().Select(b => b.GetBubbleType()));

        // The water cannon aimed at the last green empties the board.
        Tap("Canvas/_itemButton/1");
        Shoot(Cell(14, 8));
        Assert.Empty(Board.GetBubbleList());

        Lay(BUBBLE_TYPE.RED, (4, 8, BUBBLE_TYPE.YELLOW), (8, 8, BUBBLE_TYPE.BLUE), (12, 8, BUBBLE_TYPE.YELLOW), (16, 8, BUBBLE_TYPE.YELLOW));
        // The colour bomb hits a yellow and clears all three yellows, leaving the blue. All items
        // are then spent, and the count of 20 shows that the item shots spent no shots.
        Tap("Canvas/_itemButton/2");
        Shoot(Cell(12, 8));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE }, Board.GetBubbleList().Select(b => b.GetBubbleType()));
        Assert.Equal(0, UserData.Get.GetRainbowBomb() + UserData.Get.GetWaterCannon() + UserData.Get.GetColorBomb());
        Assert.Equal("20", Text("Canvas/_playCountText"));

        // With no colour bomb left, the button opens the shop. The purchase does not go through:
        // the shop closes, no bomb is added and a "Purchase failed" popup shows.
        Tap("Canvas/_itemButton/2");
        Assert.True(Tap("Canvas/_ingameShopSameSameBombView/Popup/Button_3_Buy"));
        Run(0.5f);
        Assert.False(Find("Canvas/_ingameShopSameSameBombView").activeSelf);
        Assert.Equal(0, UserData.Get.GetColorBomb());
        Assert.Equal("Purchase failed", Text("Canvas/Popup_Default(Clone)/Popup/Text_Title"));
    }

    [Fact]
    public void TheFreeBombsOfTheFirstPlayAfterStage25ShowInTheButtonsOneCount()
    {
        // Stars is given 25 × 3 before stage 26 opens, and button 0 must then show a single text
        // reading "3".
        Stars(25 * 3);
        Open(26);
        Assert.Equal(new[] { "3" }, Find("Canvas/_itemButton/0").GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text));
    }

    [Fact]
    public void MatchesInARowFillTheSkillGaugeWhichLoadsASkillBombThatClearsTwoRings()
    {
        Open(7);
        // Each match in a row raises the gauge text by 5, 10, 15, 20, 20, 20 and a last 10 points,
        // ending at 100%.
        foreach (string gauge in new[] { "5%", "15%", "30%", "50%", "70%", "90%", "100%" })
        {
            Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.RED));
            Shoot(Cell(9, 7));
            Assert.Equal(gauge, Text("Canvas/_skillGague"));
        }
        // A full gauge loads a skill bomb, waited for up to 3 seconds.
        Assert.True(RunUntil(() => Board.GetShotBubble().GetBubbleType() == BUBBLE_TYPE.SKILL_BOMB && Play.IsPlayable(), 3f));

        // A null shot keeps the skill bomb loaded. It clears the blue, green and yellow around the
        // landing at (9,7), leaves the red at (16,8) and empties the gauge.
        Lay(null, (8, 8, BUBBLE_TYPE.BLUE), (10, 8, BUBBLE_TYPE.GREEN), (12, 8, BUBBLE_TYPE.YELLOW), (16, 8, BUBBLE_TYPE.RED));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.RED }, Board.GetBubbleList().Select(b => b.GetBubbleType()));
        Assert.Equal(0, Score.GetSkillGauge());
    }

    [Fact]
    public void TheFirstFourStagesTeachByTapsAndStagesFiveEightAndTenShowTheirPanels()
    {
        foreach (int stage in new[] { 1, 2, 3, 4, 5, 8, 10 })
        {
            Open(stage);
            TutorialController tutorial = Play.GetTutorialController();
            int taught = 0;
            // Runs up to 10 steps while the tutorial is in progress. Each step taps NEXT on a
            // description panel, or else touches the last finger marker or a fixed point, and then
            // runs 4 seconds.
            for (int step = 0; step < 10 && tutorial.IsTutorialProgressing(stage); ++step)
            {
                Transform finger = Enumerable.Range(0, tutorial.transform.childCount).Select(tutorial.transform.GetChild)
                    .LastOrDefault(t => t.name == "_fingerPrefab(Clone)");
                taught += tutorial._descriptionUI.activeSelf || tutorial._textBalloon.activeSelf ? 1 : 0;
                if (tutorial._descriptionUI.activeSelf) Tap("TutorialController/_descriptionUI/Button_NEXT");
                else Touch(finger != null ? Camera.main.WorldToScreenPoint(finger.position) : new Vector3(375f, 900f));
                Run(4f);
            }
            // Every listed stage must finish its tutorial, have shown at least one panel or
            // balloon, and be playable afterwards.
            Assert.False(tutorial.IsTutorialProgressing(stage), "stage " + stage);
            Assert.True(taught > 0 && Play.IsPlayable(), "stage " + stage);
        }
    }

    [Fact]
    public void EscapePausesWithMusicAndSoundSwitchesAndTheExitLeavesForTheMenu()
    {
        Open(7);
        bool bgm = SystemData.Get.GetBGM(), sfx = SystemData.Get.GetSFX();
        // Escape opens the pause view, stops time and blocks play; the two switches must flip the
        // stored music and sound settings.
        Escape();
        Assert.True(Find("Canvas/_pauseView").activeSelf && Time.timeScale == 0f && !Play.IsPlayable());
        Tap("Canvas/_pauseView/Popup/Button_Music");
        Tap("Canvas/_pauseView/Popup/Button_SFX");
        Assert.Equal((!bgm, !sfx), (SystemData.Get.GetBGM(), SystemData.Get.GetSFX()));
        Escape();
        Assert.True(!Find("Canvas/_pauseView").activeSelf && Time.timeScale == 1f && Play.IsPlayable());

        // Exit asks for confirmation, and confirming loads the menu scene with the time scale back
        // at 1.
        Escape();
        Tap("Canvas/_pauseView/Popup/Button_Exit");
        Tap("Canvas/Popup_Default(Clone)/Popup/Button_Positive");
        Assert.Equal((int)SceneType.SCENE_MENU, Engine.ActiveScene);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ClearingPopsTheRestPaysForShotsLeftAndSavesStarsAndTheStageScoreThroughARestart()
    {
        Open(7);
        // The same blues and yellows as the star test, plus a red at (2,8) that the clear must
        // also take.
        Lay(BUBBLE_TYPE.BLUE, (10, 8, BUBBLE_TYPE.BLUE), (12, 8, BUBBLE_TYPE.BLUE), (14, 8, BUBBLE_TYPE.BLUE), (16, 8, BUBBLE_TYPE.BLUE),
            (11, 7, BUBBLE_TYPE.YELLOW), (13, 7, BUBBLE_TYPE.YELLOW), (15, 7, BUBBLE_TYPE.YELLOW), (17, 7, BUBBLE_TYPE.YELLOW),
            (2, 8, BUBBLE_TYPE.RED));
        Touch(Cell(8, 8));
        Assert.True(RunUntil(() => Find("Canvas/_clearView").activeSelf, 20f));
        Assert.Empty(Board.GetBubbleList());
        string score = Text("Canvas/_clearView/Popup/Text_Score").Replace(",", "");
        // The pops and falls here score at least 450, so a total above 450 + 19 × 400 = 8,050
        // needs the 19 unspent shots to pay over 400 each on average; commas are removed before
        // parsing.
        Assert.True(int.Parse(score) > 450 + 19 * 400);
        Tap("Canvas/_clearView/Popup/Button_OK");
        Assert.Equal((int)SceneType.SCENE_MENU, Engine.ActiveScene);

        // After a restart and a prefs reload, index 6 must keep 3 stars, the displayed score and
        // the cleared flag.
        Engine.Reset();
        PlayerPrefs.Reload();
        Assert.Equal(3, UserData.Get.GetClearStageStar(6));
        Assert.Equal(score, UserData.Get.GetPlayerData().ClearScoreList[6].ToString());
        Assert.True(UserData.Get.GetPlayerData().ClearStageList[6]);
    }

    [Fact]
    public void OutOfShotsAPlusFiveItemContinuesWithFiveShotsAndTheBackKeyLeavesTheTakenOffer()
    {
        UserData.Get.AddReceiveItem(ITEM_TYPE.PLUS_BALL_5, 1);
        Open(7);
        // Red and green shots alternating under a lone blue never match, so the shots run out.
        Lay(null, (9, 7, BUBBLE_TYPE.BLUE));
        ShootUntil(() => Text("Canvas/_continueView/Popup/Text_Title") == "Continue");
        Tap("Canvas/_continueView/Popup/Button_Bubble_5");
        Assert.True(RunUntil(() => Play.IsPlayable(), 5f));
        // The item is spent, 5 shots show on the counter and in the score process, and a shot is
        // loaded.
        Assert.Equal((0, "5", 5), (UserData.Get.GetPlusBall5(), Text("Canvas/_playCountText"), Score.GetPlayCount()));
        Assert.NotNull(Board.GetShotBubble());

        // The back key during the next failure no longer closes the offer that was taken.
        Run(3f);
        ShootOut();
        Run(1.5f);
        Escape();
        Run(0.5f);
        Assert.Equal("", Text("Canvas/_gameoverView/Popup/Text_Title"));
    }

    [Fact]
    public void OutOfShotsAnUnpaidPurchaseGivesNothingAnAdGivesThreeShotsAndThenGameOverRetries()
    {
        Open(7);
        Lay(null, (9, 7, BUBBLE_TYPE.BLUE));
        ShootUntil(() => Text("Canvas/_continueView/Popup/Text_Title") == "Continue");
        // Without the item, the button opens the shop. The failed purchase gives no item, and the
        // game stays unplayable under the continue offer.
        Tap("Canvas/_continueView/Popup/Button_Bubble_5");
        Tap("Canvas/_ingameShopPlusShotView/Popup/Button_3_Buy");
        Assert.Equal("Purchase failed", Text("Canvas/Popup_Default(Clone)/Popup/Text_Title"));
        Assert.Equal(0, UserData.Get.GetPlusBall5());
        Assert.False(Play.IsPlayable());

        // The ad button gives exactly 3 shots. Spending them leads to the Failed view, and its
        // retry goes to the menu with the retry flag and stage 7 stored.
        Tap("Canvas/_continueView/Popup/Button_Bubble_3_Ads");
        Assert.True(RunUntil(() => Play.IsPlayable(), 5f));
        Assert.Equal(3, Score.GetPlayCount());
        ShootUntil(() => Text("Canvas/_gameoverView/Popup/Text_Title") == "Failed");
        Tap("Canvas/_gameoverView/Popup/Button_RETRY");
        Assert.Equal((int)SceneType.SCENE_MENU, Engine.ActiveScene);
        Assert.True(UserData.Get.GetRetry() && UserData.Get.GetRetryStageIndex() == 7);
    }

    [Fact]
    public void ChameleonsKeepTheOnlyColourTheMapWeightsAndTakeAnyWhenItWeightsNone()
    {
        Open(7);
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.CAMELEON_RED), (10, 8, BUBBLE_TYPE.GREEN));
        // Only one slot of the map's random weights is non-zero; after a far shot, the red
        // chameleon must still be CAMELEON_RED.
        Play.GetMapData().mapRandomRatio = new[] { 0, 0, 0, 1, 0 };
        Shoot(Cell(16, 8));
        Assert.True(Play.IsPlayable());
        Assert.Equal(BUBBLE_TYPE.CAMELEON_RED, At(8, 8));

        Lay(null);
        // With every weight zero, a map holding a single entry is laid through InitMap and must
        // still yield exactly one chameleon.
        Play.GetMapData().mapRandomRatio = new int[5];
        Play.GetMapData().bubblesData = MinimalJson.JsonArray.readFrom("[{\"x\": 8, \"y\": 8, \"type\": 24}]");
        Board.InitMap(Play.GetMapData());
        Assert.Single(Board.GetBubbleList(), b => b.GetBubbleType() >= BUBBLE_TYPE.CAMELEON_BLUE && b.GetBubbleType() <= BUBBLE_TYPE.CAMELEON_YELLOW);
    }

    [Fact]
    public void AnImmediateBoardMoveTakesTheKorockeCloudsAndIceAlong()
    {
        Open(6);
        Bubble[] held = Board.GetBubbleList().Take(2).ToArray();
        // Cloud and ice are laid over the first two bubbles of stage 6's board.
        Board.GenerateBubble(held[0].GetPositionIndex(), BUBBLE_TYPE.CLOUD);
        Board.GenerateBubble(held[1].GetPositionIndex(), BUBBLE_TYPE.ICE);
        Transform korocke = Board.GetKorockeList()[0].transform;
        float gap = korocke.position.y - Board._shelf.transform.position.y;

        // An immediate two-row move must keep the korocke's height above the shelf to three
        // decimals and leave the cloud and ice at their bubbles' indices.
        Board.MoveBoard(2, true);
        Assert.Equal(gap, korocke.position.y - Board._shelf.transform.position.y, 3);
        Assert.Equal(held[0].GetPositionIndex(), held[0].GetCloud().GetPositionIndex());
        Assert.Equal(held[1].GetPositionIndex(), held[1].GetIce().GetPositionIndex());
    }

    [Fact]
    public void TheShippedStagesFiveToTenLayTheirSpecialBubblesAndPlayATurn()
    {
        // Each shipped stage is paired with the special types its layout must contain.
        var specials = new (int stage, BUBBLE_TYPE[] types)[] {
            (5, new[] { BUBBLE_TYPE.QUESTION_BOX, BUBBLE_TYPE.QUESTION_BOX_CHILD }),
            (6, new[] { BUBBLE_TYPE.BEE_BLUE, BUBBLE_TYPE.HONEYCOMB, BUBBLE_TYPE.KOROCKE }),
            (7, new[] { BUBBLE_TYPE.NINJA_BAMBOO, BUBBLE_TYPE.NINJA_DAGGER, BUBBLE_TYPE.BULLET_LEFT, BUBBLE_TYPE.BULLET_RIGHT, BUBBLE_TYPE.PLUS_1, BUBBLE_TYPE.BEE_RED }),
            (8, new[] { BUBBLE_TYPE.EMPTY, BUBBLE_TYPE.OIL, BUBBLE_TYPE.DUST }),
            (9, new[] { BUBBLE_TYPE.CLOUD, BUBBLE_TYPE.DARK_CLOUD, BUBBLE_TYPE.ICE, BUBBLE_TYPE.BUNDLE, BUBBLE_TYPE.PLUS_3 }),
            (10, new[] { BUBBLE_TYPE.BUCHAIKU }) };
        foreach (var (stage, types) in specials)
        {
            Open(stage);
            if (Play.GetTutorialController()._descriptionUI.activeSelf) Tap("TutorialController/_descriptionUI/Button_NEXT");
            // Clouds, ice and korocke sit in lists of their own, so all four lists are searched.
            var laid = Board.GetBubbleList().Concat(Board.GetCloudList()).Concat(Board.GetIceList()).Concat(Board.GetKorockeList())
                .Select(b => b.GetBubbleType()).ToList();
            Assert.All(types, t => Assert.Contains(t, laid));
            // One shot up the screen must end with the game playable and a shot loaded.
            Shoot(new Vector3(375f, 1200f));
            Assert.True(Play.IsPlayable() && Board.GetShotBubble() != null, "stage " + stage);
        }
    }
}
