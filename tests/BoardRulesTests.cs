/*
 * Checks the board's bubble rules one scenario at a time. Each case uses Lay to empty stage 7's
 * board and place a few bubbles at board indices, then Shoot or Touch fires the loaded shot at a
 * cell's screen point and waits out the turn. What stays is then read through Left, At, the cloud,
 * ice and korocke lists, the score texts and the mission counters. Several tests run more than one
 * scenario on the same opened stage, so each later Lay replaces what the previous turn left, while
 * score, play count and mission progress carry over.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The board's rules, each on a small board laid under the roof row (8) of stage 7.</summary>
public class BoardRulesTests : StageHarness
{
    /// <summary>
    /// Types of every bubble still on the board, sorted by enum value, so the expected arrays below
    /// are written in enum order rather than board order.
    /// </summary>
    static BUBBLE_TYPE[] Left() { return Board.GetBubbleList().Select(b => b.GetBubbleType()).OrderBy(t => t).ToArray(); }

    [Fact]
    public void ThreeOfAColourPopTwoDoNotAndWhatLosesTheRoofFallsUnlessHoneycombHoldsIt()
    {
        Open(7);
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.BLUE));
        Shoot(Cell(9, 7));
        // Only two reds, the laid one at (8,8) and the shot landing at (9,7), so both stay; the
        // blue at (10,8) breaks the run.
        Assert.Equal(new BUBBLE_TYPE?[] { BUBBLE_TYPE.RED, BUBBLE_TYPE.RED }, new[] { At(8, 8), At(9, 7) });

        // Three reds now match. The green at (12,8) holds to the roof row and the yellow at (11,7)
        // hangs from it. The blue at (7,7) and the oil at (6,6) hang only from the popped red at
        // (8,8) and are expected to fall.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.RED), (12, 8, BUBBLE_TYPE.GREEN),
            (11, 7, BUBBLE_TYPE.YELLOW), (7, 7, BUBBLE_TYPE.BLUE), (6, 6, BUBBLE_TYPE.OIL));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.GREEN, BUBBLE_TYPE.YELLOW }, Left());

        // The blue at (6,6) touches only the honeycomb at (7,7), so its staying shows the
        // honeycomb holding it once the reds go; of the two honeycombs bordering the match, just
        // one is expected to remain.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.RED), (7, 7, BUBBLE_TYPE.HONEYCOMB),
            (6, 6, BUBBLE_TYPE.BLUE), (11, 7, BUBBLE_TYPE.HONEYCOMB));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE, BUBBLE_TYPE.HONEYCOMB }, Left());
    }

    [Fact]
    public void BeesAndChameleonsMatchTheirColourAndAPoppedBeeStingsAHoneycombFirstWhichSendsOneMore()
    {
        Open(7);
        // The red shot at (9,7) meets a red bee and a red chameleon, making three reds; six other
        // bubbles stay on row 8, one of them a honeycomb.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.BEE_RED), (10, 8, BUBBLE_TYPE.CAMELEON_RED), (0, 8, BUBBLE_TYPE.BLUE), (2, 8, BUBBLE_TYPE.GREEN),
            (4, 8, BUBBLE_TYPE.BLUE), (14, 8, BUBBLE_TYPE.GREEN), (16, 8, BUBBLE_TYPE.HONEYCOMB), (18, 8, BUBBLE_TYPE.BLUE));
        Shoot(Cell(9, 7));
        // Six, minus the stung honeycomb, minus the one more it sends, leaves four, and none of
        // them is the honeycomb.
        Assert.Equal(4, Left().Length);
        Assert.DoesNotContain(BUBBLE_TYPE.HONEYCOMB, Left());
    }

    [Fact]
    public void NinjaBambooClearsItsRowDaggerItsNeighboursAndABulletItsLine()
    {
        Open(7);
        // The blue shot lands at (8,6) against the ninja at (9,7). Row 7 holds the red at (3,7),
        // the ninja and the yellow at (15,7). Only the four row-8 bubbles are expected afterwards,
        // so the shot goes too.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.GREEN), (4, 8, BUBBLE_TYPE.RED), (14, 8, BUBBLE_TYPE.YELLOW),
            (9, 7, BUBBLE_TYPE.NINJA_BAMBOO), (3, 7, BUBBLE_TYPE.RED), (15, 7, BUBBLE_TYPE.YELLOW));
        Shoot(Cell(8, 6));
        Assert.Equal(new[] { BUBBLE_TYPE.GREEN, BUBBLE_TYPE.GREEN, BUBBLE_TYPE.RED, BUBBLE_TYPE.YELLOW }, Left());

        // A dagger at (9,7) has the greens at (8,8) and (10,8) and the red at (11,7) as
        // neighbours, and they go with it; the yellow at (12,8), two cells from it, is the one
        // bubble expected to stay.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.GREEN), (12, 8, BUBBLE_TYPE.YELLOW),
            (9, 7, BUBBLE_TYPE.NINJA_DAGGER), (11, 7, BUBBLE_TYPE.RED));
        Shoot(Cell(8, 6));
        Assert.Equal(new[] { BUBBLE_TYPE.YELLOW }, Left());

        // With the bullet set to NINE and hit from (10,6), the red at (5,7) and the yellow at
        // (3,7) on row 7 to its left are expected gone along with it. The blue at (4,8) and both
        // greens on row 8 stay.
        Lay(BUBBLE_TYPE.BLUE, (4, 8, BUBBLE_TYPE.BLUE), (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.GREEN),
            (9, 7, BUBBLE_TYPE.BULLET_LEFT), (5, 7, BUBBLE_TYPE.RED), (3, 7, BUBBLE_TYPE.YELLOW));
        Board.GetBubbleList().First(b => b.GetBubbleType() == BUBBLE_TYPE.BULLET_LEFT).SetBulletDirection(BULLET_DIRECTION.NINE);
        // The player's music setting is turned off first, so the later check shows that this
        // setting, not the shot's own muting, decides the end state.
        SystemData.Get.SetBGM(false);
        Shoot(Cell(10, 6));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE, BUBBLE_TYPE.GREEN, BUBBLE_TYPE.GREEN }, Left());
        // The cowboy's shot mutes the music and then gives back the player's setting: still off.
        Run(3.5f);
        // Only audio sources that ignore the listener volume are checked, and each of them must be
        // muted.
        Assert.All(AudioManager.GetSharedInstance().GetComponentsInChildren<AudioSource>().Where(a => a.ignoreListenerVolume), a => Assert.True(a.mute));
    }

    [Fact]
    public void PlusBubblesAddShotsCloudsLiftNextToAMatchDarkCloudsSpreadAndIceBreaksInsteadOfItsBubble()
    {
        Open(7);
        // Laying CLOUD on (12,8) and DARK_CLOUD on (2,8) puts them over the yellow and the blue
        // already laid there; PLUS_2 at (7,7) hangs from the red at (8,8).
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.RED), (7, 7, BUBBLE_TYPE.PLUS_2),
            (12, 8, BUBBLE_TYPE.YELLOW), (12, 8, BUBBLE_TYPE.CLOUD), (2, 8, BUBBLE_TYPE.BLUE), (2, 8, BUBBLE_TYPE.DARK_CLOUD), (4, 8, BUBBLE_TYPE.GREEN));
        Shoot(Cell(9, 7));
        // The count starts at 20, loses 1 for this shot and gains 2 from the plus bubble that goes
        // with the match, giving 21; the counter text must match.
        Assert.Equal((21, "21"), (Score.GetPlayCount(), Text("Canvas/_playCountText")));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE, BUBBLE_TYPE.GREEN, BUBBLE_TYPE.YELLOW }, Left());
        // The list is sorted descending so the dark cloud comes first. One plain cloud stays
        // beside it, and the next line expects that cloud on the green at (4,8), so the yellow's
        // cloud beside the match at (10,8) is gone.
        Assert.Equal(new[] { BUBBLE_TYPE.DARK_CLOUD, BUBBLE_TYPE.CLOUD }, Board.GetCloudList().Select(c => c.GetBubbleType()).OrderByDescending(t => t));
        Assert.NotNull(Board.GetBubbleList().First(b => b.GetBubbleType() == BUBBLE_TYPE.GREEN).GetCloud());

        // Ice is laid over the red at (8,8). The match is expected to break the ice and leave that
        // red in place as the only bubble.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (8, 8, BUBBLE_TYPE.ICE), (10, 8, BUBBLE_TYPE.RED));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.RED }, Left());
        Assert.Null(Board.GetBubbleList()[0].GetIce());
        Assert.Empty(Board.GetIceList());
    }

    [Fact]
    public void ABundleBurstsIntoColoursEmptiesTakeTheMatchedColourAndDustGoesByTouch()
    {
        Open(7);
        // The blue shot lands beside the bundle. Afterwards (10,8), (11,7) and (12,8) must each
        // hold a type ordered below RANDOM, which the test treats as a plain colour. A null from
        // At fails the lifted comparison, so each cell must also be occupied.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.BUNDLE), (14, 8, BUBBLE_TYPE.YELLOW));
        Shoot(Cell(9, 7));
        Assert.DoesNotContain(BUBBLE_TYPE.BUNDLE, Left());
        Assert.True(At(10, 8) < BUBBLE_TYPE.RANDOM && At(11, 7) < BUBBLE_TYPE.RANDOM && At(12, 8) < BUBBLE_TYPE.RANDOM);

        // The empty at (12,8) touches the matched red at (10,8) and turns red; the one at (14,8)
        // touches no matched bubble and stays EMPTY.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.RED), (12, 8, BUBBLE_TYPE.EMPTY), (14, 8, BUBBLE_TYPE.EMPTY));
        Shoot(Cell(9, 7));
        Assert.Equal(new BUBBLE_TYPE?[] { BUBBLE_TYPE.RED, BUBBLE_TYPE.EMPTY }, new[] { At(12, 8), At(14, 8) });

        // The shot touches only the dust at (10,8). The dust at (12,8) touches that dust, not the
        // landing, yet both are expected gone, leaving the shot and the green.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.DUST), (12, 8, BUBBLE_TYPE.DUST));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE, BUBBLE_TYPE.GREEN }, Left());
    }

    [Fact]
    public void AFreedQuestionBoxAFallenChubbyCatAndAFreedCroquetteCountForTheirMissions()
    {
        // Stage 5's description panel is dismissed with its NEXT button before the board takes
        // shots.
        Open(5);
        Tap("TutorialController/_descriptionUI/Button_NEXT");
        // A question box at (9,7) is ringed by its six children, with reds at (9,5) and (11,5)
        // below; the red shot aimed at (10,4) touches both reds.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.QUESTION_BOX_CHILD), (10, 8, BUBBLE_TYPE.QUESTION_BOX_CHILD), (7, 7, BUBBLE_TYPE.QUESTION_BOX_CHILD),
            (9, 7, BUBBLE_TYPE.QUESTION_BOX), (11, 7, BUBBLE_TYPE.QUESTION_BOX_CHILD), (8, 6, BUBBLE_TYPE.QUESTION_BOX_CHILD),
            (10, 6, BUBBLE_TYPE.QUESTION_BOX_CHILD), (9, 5, BUBBLE_TYPE.RED), (11, 5, BUBBLE_TYPE.RED));
        Touch(Cell(10, 4));
        // Waits up to 5 seconds for mission counter 7 to reach zero, then expects the whole board
        // gone.
        Assert.True(RunUntil(() => Score.GetMission().missionRemainCount[7] == 0, 5f));
        Assert.Empty(Board.GetBubbleList());

        Open(10);
        Tap("TutorialController/_descriptionUI/Button_NEXT");
        // The chubby cat at (7,7) hangs only from the red at (8,8) and the landing cell, so it
        // falls when the three reds pop, moving the first mission to 1/2.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.RED), (7, 7, BUBBLE_TYPE.BUCHAIKU));
        Shoot(Cell(9, 7));
        Assert.Equal("1/2", Text("Canvas/_missions/0"));

        Open(6);
        // The blue at (13,7) has no neighbour on the board. The mission text is polled for up to 3
        // seconds, and the korocke objects left are expected to be named "2" and "6".
        Lay(BUBBLE_TYPE.RED, (7, 7, BUBBLE_TYPE.RED), (9, 7, BUBBLE_TYPE.RED), (13, 7, BUBBLE_TYPE.BLUE));
        Shoot(Cell(8, 6));
        Assert.True(RunUntil(() => Text("Canvas/_missions/0") == "1/3", 3f));
        Assert.Equal(new[] { "2", "6" }, Board.GetKorockeList().Select(k => k.name));
    }

    [Fact]
    public void RandomCellsAndChameleonsTakeOnlyColoursTheMapWeighsAndChameleonsChangeEveryTurn()
    {
        // Stage 8 opens with its shipped layout. After its tutorial panel is dismissed, the three
        // chameleons are recorded with their starting types.
        Open(8);
        Tap("TutorialController/_descriptionUI/Button_NEXT");
        var chameleons = Board.GetBubbleList().Where(b => b.GetBubbleType() >= BUBBLE_TYPE.CAMELEON_BLUE && b.GetBubbleType() <= BUBBLE_TYPE.CAMELEON_YELLOW)
            .ToDictionary(b => b, b => b.GetBubbleType());
        Assert.Equal(3, chameleons.Count);
        // The shipped board must show no purple, chameleon purple or RANDOM type.
        Assert.DoesNotContain(Left(), t => t == BUBBLE_TYPE.PUPPLE || t == BUBBLE_TYPE.CAMELEON_PUPPLE || t == BUBBLE_TYPE.RANDOM);

        Shoot(new Vector3(40f, 700f));
        // At least one recorded chameleon must survive the shot, and every surviving one must have
        // changed type.
        Assert.Contains(chameleons.Keys, k => k != null);
        Assert.All(chameleons.Where(c => c.Key != null), c => Assert.NotEqual(c.Value, c.Key.GetBubbleType()));
        Assert.DoesNotContain(Left(), t => t == BUBBLE_TYPE.PUPPLE || t == BUBBLE_TYPE.CAMELEON_PUPPLE);
    }

    [Fact]
    public void ConsecutiveMatchesScoreMoreEachAMissResetsTheComboDropsScoreAndMissionsStopAtZero()
    {
        Open(7);
        // Two blues plus the blue shot make three pops, scoring 30 and moving the first mission to
        // 3/5.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.BLUE), (10, 8, BUBBLE_TYPE.BLUE));
        Shoot(Cell(9, 7));
        Assert.Equal(("30", "3/5"), (Text("Canvas/_score"), Text("Canvas/_missions/0")));
        // The second match in a row adds 60 rather than 30, for 90. The first mission reads 5/5
        // although six blues have popped, and its remaining count is checked at zero below.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.BLUE), (10, 8, BUBBLE_TYPE.BLUE));
        Shoot(Cell(9, 7));
        Assert.Equal(("90", "5/5"), (Text("Canvas/_score"), Text("Canvas/_missions/0")));
        // The red shot beside a lone green makes no match, ending the run of matches before the
        // yellow turn.
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.GREEN));
        Shoot(Cell(9, 7));
        Lay(BUBBLE_TYPE.YELLOW, (8, 8, BUBBLE_TYPE.YELLOW), (10, 8, BUBBLE_TYPE.YELLOW), (7, 7, BUBBLE_TYPE.OIL), (11, 7, BUBBLE_TYPE.BLUE));
        Shoot(Cell(9, 7));
        // Four shots from 20 leave 16. The blue at (11,7) leaving the board in the yellow turn
        // does not push the finished first mission past 5/5.
        Assert.Equal(("420", "5/5", "3/4", "16"), (Text("Canvas/_score"), Text("Canvas/_missions/0"), Text("Canvas/_missions/1"), Text("Canvas/_playCountText")));
        Assert.Equal(0, Score.GetMission().missionRemainCount[0]);
    }

    [Fact]
    public void StarsNeedAScoreAboveEachMarkAndAReplayKeepsTheBestStarsAndScore()
    {
        Open(7);
        // One shot left, so the clearing touch below is the stage's last shot.
        Score.SetPlayCount(1);
        // Five blue pops at 10 and four falling yellows at 100 make 450. That is above the first
        // mark and equal to the second, and the test expects two stars.
        Play.GetMapData().starScore = new[] { 449, 450 };
        Lay(BUBBLE_TYPE.BLUE, (10, 8, BUBBLE_TYPE.BLUE), (12, 8, BUBBLE_TYPE.BLUE), (14, 8, BUBBLE_TYPE.BLUE), (16, 8, BUBBLE_TYPE.BLUE),
            (11, 7, BUBBLE_TYPE.YELLOW), (13, 7, BUBBLE_TYPE.YELLOW), (15, 7, BUBBLE_TYPE.YELLOW), (17, 7, BUBBLE_TYPE.YELLOW));
        Touch(Cell(8, 8));
        Assert.True(RunUntil(() => Find("Canvas/_clearView").activeSelf, 20f));
        Assert.Equal("450", Text("Canvas/_clearView/Popup/Text_Score"));
        // Stage 7 is stored at index 6; the clear also sets the new-stage-cleared flag.
        Assert.Equal((2, 450, true), (UserData.Get.GetClearStageStar(6), UserData.Get.GetPlayerData().ClearScoreList[6], UserData.Get.GetClearNewStage()));

        // A replay result of 1 star and 100 points is recorded. After reloading the stored prefs
        // and resetting the engine, the saved 2 stars and 450 must remain.
        UserData.Get.ClearStageInfo(7, 1, 100);
        PlayerPrefs.Reload();
        Engine.Reset();
        Assert.Equal((2, 450), (UserData.Get.GetClearStageStar(6), UserData.Get.GetPlayerData().ClearScoreList[6]));
    }

    [Fact]
    public void BubblesThatFallWhenANinjaOrABulletHitsNothingScoreAndCountForTheMission()
    {
        Open(7);
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.GREEN), (9, 7, BUBBLE_TYPE.NINJA_BAMBOO));
        Shoot(Cell(8, 6));
        // The ninja's row holds only the ninja, so its hit reaches nothing else; the score of 200
        // and the first mission's 1/5 come from what falls afterwards, and one shot is spent.
        Assert.Equal(("200", "1/5", "19"), (Text("Canvas/_score"), Text("Canvas/_missions/0"), Text("Canvas/_playCountText")));

        // Same layout with a bullet set to NINE and hit from (10,6). The totals are cumulative, so
        // this turn adds another 200, one mission step and one spent shot.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.GREEN), (9, 7, BUBBLE_TYPE.BULLET_LEFT));
        Board.GetBubbleList().First(b => b.GetBubbleType() == BUBBLE_TYPE.BULLET_LEFT).SetBulletDirection(BULLET_DIRECTION.NINE);
        Shoot(Cell(10, 6));
        Assert.Equal(("400", "2/5", "18"), (Text("Canvas/_score"), Text("Canvas/_missions/0"), Text("Canvas/_playCountText")));
    }

    [Fact]
    public void ABulletHitByANinjaFiresAfterTheNinjasTargetsWhichCountOnce()
    {
        Open(7);
        // The ninja at (9,7) clears row 7, reaching the yellow at (5,7) and the bullet at (13,7);
        // the bullet, set to NINE, is expected to fire only after that.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.GREEN), (9, 7, BUBBLE_TYPE.NINJA_BAMBOO), (5, 7, BUBBLE_TYPE.YELLOW),
            (13, 7, BUBBLE_TYPE.BULLET_LEFT), (14, 8, BUBBLE_TYPE.GREEN));
        Board.GetBubbleList().First(b => b.GetBubbleType() == BUBBLE_TYPE.BULLET_LEFT).SetBulletDirection(BULLET_DIRECTION.NINE);
        Shoot(Cell(8, 6));
        // Three greens remain on row 8, at (8,8), (10,8) and (14,8).
        Assert.Equal(new[] { BUBBLE_TYPE.GREEN, BUBBLE_TYPE.GREEN, BUBBLE_TYPE.GREEN }, Left());
        // The yellow counts once on the second mission counter, giving 1/4.
        Assert.Equal("1/4", Text("Canvas/_missions/1"));
    }

    [Fact]
    public void IceOnABundleTakesTheLandingAloneAndPlusPiecesGoWithTheDustALandingTouches()
    {
        Open(7);
        // Ice is laid over the bundle. The blue landing breaks only the ice; the bundle stays
        // unburst, the turn scores 100 and no ice is left.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.BUNDLE), (10, 8, BUBBLE_TYPE.ICE));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE, BUBBLE_TYPE.GREEN, BUBBLE_TYPE.BUNDLE }, Left());
        Assert.Equal("100", Text("Canvas/_score"));
        Assert.Empty(Board.GetIceList());

        // The dust at (10,8) and the PLUS_2 at (7,7) both touch the landing cell (9,7), and both
        // are expected gone, leaving only the shot and the green.
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (10, 8, BUBBLE_TYPE.DUST), (7, 7, BUBBLE_TYPE.PLUS_2));
        Shoot(Cell(9, 7));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE, BUBBLE_TYPE.GREEN }, Left());
    }

    [Fact]
    public void AWaterBombLeavesAloneTheDustNextToTheLastShotsBubble()
    {
        // The water cannon is owned before opening, so item button 1 is live.
        UserData.Get.AddReceiveItem(ITEM_TYPE.WATER_CANNON, 1);
        Open(7);
        Lay(BUBBLE_TYPE.BLUE, (8, 8, BUBBLE_TYPE.GREEN), (6, 8, BUBBLE_TYPE.GREEN), (7, 7, BUBBLE_TYPE.BUCHAIKU), (9, 7, BUBBLE_TYPE.NINJA_BAMBOO),
            (14, 8, BUBBLE_TYPE.YELLOW));
        // The blue shot lands at (8,6) beside the ninja. The dust generated next at (9,5) touches
        // that blue, and the water bomb is then fired at the yellow; the expected leftovers keep
        // the dust, so the yellow is the only bubble the bomb takes.
        Shoot(Cell(8, 6));
        Board.GenerateBubble(new Point(9, 5), BUBBLE_TYPE.DUST);
        Tap("Canvas/_itemButton/1");
        Shoot(Cell(14, 8));
        Assert.Equal(new[] { BUBBLE_TYPE.BLUE, BUBBLE_TYPE.GREEN, BUBBLE_TYPE.GREEN, BUBBLE_TYPE.BUCHAIKU, BUBBLE_TYPE.DUST }, Left());
    }

    [Fact]
    public void AShotAtAPointFliesItsBouncePathAndMatchesWhereItLands()
    {
        Open(7);
        Lay(BUBBLE_TYPE.RED, (8, 8, BUBBLE_TYPE.RED), (10, 8, BUBBLE_TYPE.RED), (14, 8, BUBBLE_TYPE.GREEN));
        // The loaded shot is fired straight through the move-and-collision process at a screen
        // point, with no touch input; 3 seconds of play let it land at (9,7) and pop the reds.
        Play.GetMoveCollisionProcess().ShotBubble(Board.GetShotBubble(), Cell(9, 7));
        Run(3f);
        Assert.Equal(new[] { BUBBLE_TYPE.GREEN }, Left());
    }
}
