/*
 * Drives the menu from the logo and title screens and checks its map, stage panels, heart and gift
 * counters, shops and popups. Cleared writes a saved progress through DefineManager, and OpenMenu
 * then loads the logo so the menu reads that save on opening. Drag and Tap feed queued mouse input
 * and run the engine for a set time. Paths such as Map, StagePanel and HeartShop name objects in
 * the loaded scene hierarchy. MenuStageTests opens stages directly and checks the tutorial's Next
 * panel and the in-stage shops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Harness
{
    /// <summary>The save of a player who cleared the first stages with these stars, as UserData stores it.</summary>
    private static void Cleared(params int[] stars)
    {
        // One "1" per star entry marks that many stages as cleared, with the star counts in the
        // same order: Cleared(3, 2, 1) writes "1,1,1" and "3,2,1".
        DefineManager.Instance().SetDefine(DefineType.CLEAR_STAGE, string.Join(",", stars.Select(s => "1")));
        DefineManager.Instance().SetDefine(DefineType.CLEAR_STAR, string.Join(",", stars));
    }

    /// <summary>Starts the game from its logo and taps the title's start, as a player on a later run does.</summary>
    private static void OpenMenu()
    {
        // Sets the FIRST_RUN preference before the logo loads. The logo then gets 10 s to reach
        // the title, the start tap must reach the menu within 2 s, and a final 0.2 s run follows.
        PlayerPrefs.SetInt(DefineType.FIRST_RUN.ToString(), 1);
        Load(SceneType.SCENE_LOGO);
        Assert.True(RunUntil(() => Engine.ActiveScene == (int)SceneType.SCENE_TITLE, 10f));
        Tap("Canvas/Panel/Button_Gameplay_Apple");
        Assert.True(RunUntil(() => Engine.ActiveScene == (int)SceneType.SCENE_MENU, 2f));
        Run(0.2f);
    }

    private static string TextAt(string path) { return Find(path).GetComponent<Text>().text; }

    private static bool Shown(string path) { return Find(path).activeInHierarchy; }

    private static void Drag(float fromX, float toX)
    {
        // Presses at fromX, moves to toX with the button held and releases there, all at height
        // 700. The 1 s run lets the map settle before the caller reads its position.
        Input.QueueMouse(new Vector3(fromX, 700f, 0f), false);
        Input.QueueMouse(new Vector3(fromX, 700f, 0f), true);
        Input.QueueMouse(new Vector3(toX, 700f, 0f), true);
        Input.QueueMouse(new Vector3(toX, 700f, 0f), false);
        Run(1f);
    }

    private const string Map = "Canvas/Panel/Scroll View/Viewport/Content/";
    /// <summary>
    /// These popups appear as clones under Canvas, hence the "(Clone)" in their paths.
    /// </summary>
    private const string StagePanel = "Canvas/Popup_StageStart(Clone)/Popup/";
    private const string HeartShop = "Canvas/Popup_BuyHeart(Clone)/Popup/";

    [Fact]
    public void TitleStartPlaysStageOneOnAFirstRunThenOpensTheMenuAndTheBackKeyAsksToQuit()
    {
        Load(SceneType.SCENE_TITLE);
        // On the title the back key opens the quit question, and a second back key closes it,
        // leaving no popup.
        Escape();
        Assert.Equal("Quit the game?", TextAt("Canvas/Popup_Default(Clone)/Popup/Text_Message"));
        Escape();
        Assert.True(RunUntil(() => PopupController.GetInstance() == null, 1f));

        // With no progress saved, the first start button goes straight into the game.
        Assert.True(Tap("Canvas/Panel/Button_Gameplay_Apple"));
        Assert.True(RunUntil(() => Engine.ActiveScene == (int)SceneType.SCENE_GAME, 5f));

        // Once stage 1 is cleared, the other start button leads to the menu instead.
        UserData.Get.ClearStageInfo(1, 3);
        Load(SceneType.SCENE_TITLE);
        Run(1.2f);
        Assert.True(Tap("Canvas/Panel/Button_Gameplay_Google"));
        Assert.True(RunUntil(() => Engine.ActiveScene == (int)SceneType.SCENE_MENU, 5f));
    }

    [Fact]
    public void MapShowsStarsCurrentAndLockDragsPagesOpensStagesUpToTheNextAndTheBackKeyClosesThenAsksToQuit()
    {
        // Twelve cleared stages with 3+2+1+3×7+2+2 = 31 stars, so the top bar shows 31, stage 13
        // is the current one and stage 14 is locked.
        Cleared(3, 2, 1, 3, 3, 3, 3, 3, 3, 3, 2, 2);
        OpenMenu();
        Sprite[] marks = MenuSpriteManager.GetSharedInstance().StageSprite;
        Assert.Equal("31 / 900", TextAt("Canvas/Panel/Panel_Top/STAR/Text"));
        // A cleared stage's sprite is the StageSprite entry at its star count: stage 2 has 2
        // stars, so it shows marks[2].
        Assert.Same(marks[2], Find(Map + "Map_1/Stage_2/Image").GetComponent<Image>().sprite);
        Assert.Same(marks[(int)StageButtonType.CURRENT], Find(Map + "Map_2/Stage_13/Image").GetComponent<Image>().sprite);
        Assert.True(Shown(Map + "Map_2/Stage_13/Outline"));
        Assert.Same(marks[(int)StageButtonType.LOCK], Find(Map + "Map_2/Stage_14/Image").GetComponent<Image>().sprite);

        RectTransform content = (RectTransform)Find(Map.TrimEnd('/')).transform;
        // The map opens at x = -750. Dragging 300 pixels left moves it to -1500, a 50-pixel drag
        // back leaves it at -1500, and a 300-pixel drag right returns it to -750, so pages are 750
        // apart.
        Assert.Equal(-750f, content.anchoredPosition.x);
        Drag(600f, 300f);
        Assert.Equal(-1500f, content.anchoredPosition.x, 0);
        Drag(100f, 150f);
        Assert.Equal(-1500f, content.anchoredPosition.x, 0);
        Drag(100f, 400f);
        Assert.Equal(-750f, content.anchoredPosition.x, 0);

        // A locked stage opens no panel; the current one does.
        Assert.True(Tap(Map + "Map_2/Stage_14"));
        Assert.True(StagePanelController.GetInstance() == null);
        Assert.True(Tap(Map + "Map_2/Stage_13"));
        Assert.True(StagePanelController.GetInstance() != null);
        // The back key closes the stage panel first, and only the next back key asks to quit.
        Escape();
        Assert.True(RunUntil(() => StagePanelController.GetInstance() == null, 1f));
        Escape();
        Assert.Equal("Quit the game?", TextAt("Canvas/Popup_Default(Clone)/Popup/Text_Message"));
    }

    [Fact]
    public void StagePanelShowsTheMissionGetsAGuideFromAnAdAndPlaySpendsAHeart()
    {
        Cleared(3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3, 3);
        OpenMenu();
        Tap(Map + "Map_2/Stage_13");
        // The panel reads the shot count from stage data index 12, the zero-based index of stage
        // 13.
        Assert.Equal(UserData.Get.GetStageData(12).GetShotCount().ToString(), TextAt(StagePanel + "Text_BubbleCount"));
        // The gauge text and its fill agree: 7 of 10 gives a fill of 0.7.
        Assert.Equal("7 / 10", TextAt(StagePanel + "Gauge/Text (1)"));
        Assert.Equal(0.7f, Find(StagePanel + "Gauge/Image_GaugeFull").GetComponent<Image>().fillAmount, 3);

        // With no guide owned, tapping the guide item opens the buy-guide popup inside the stage
        // panel. An ad there raises the guide count to 1, and a second tap selects the guide.
        Tap(StagePanel + "START_ITEM_GUIDE");
        Assert.True(Tap(StagePanel.Replace("Popup/", "Popup_BuyGuide(Clone)/Popup/Button_Buy_Ads")));
        Assert.True(RunUntil(() => TextAt(StagePanel + "START_ITEM_GUIDE/Count/Text") == "1", 5f));
        Tap(StagePanel + "START_ITEM_GUIDE");
        Assert.True(Shown(StagePanel + "START_ITEM_GUIDE/Image_Selected"));

        // Play spends a heart and the selected guide, so hearts end at 4 and guides at 0 once the
        // game scene has run 0.5 s.
        Tap(StagePanel + "Button_Play");
        Assert.True(RunUntil(() => Engine.ActiveScene == (int)SceneType.SCENE_GAME, 6f));
        Run(0.5f);
        Assert.Equal(4, UserData.Get.CurrentHeart());
        Assert.Equal(0, UserData.Get.GetCountGuide());
    }

    [Fact]
    public void HeartsRefillEveryHalfHourAndTheShopsFifthAdIsTheLastOfTheDay()
    {
        Cleared(3, 3, 3, 3, 3, 3);
        // Two hearts saved with a heart time 45 minutes ago, and four heart ads already watched
        // today.
        DefineManager.Instance().SetDefine(DefineType.HEART, 2);
        DefineManager.Instance().SetDefine(DefineType.HEART_TIME, DateTime.Now.AddMinutes(-45).ToString());
        DefineManager.Instance().SetDefine(DefineType.HEART_AD_COUNT, 4);
        DefineManager.Instance().SetDefine(DefineType.HEART_AD_RESET_DATE, DateTime.Today.ToString());
        OpenMenu();
        // The menu shows 4 of 5 hearts, and after a second the refill timer text starts with
        // "14:".
        Assert.Equal("4 / 5", TextAt("Canvas/Panel/Panel_Top/HEART/Text"));
        Run(1.1f);
        Assert.StartsWith("14:", TextAt("Canvas/Panel/Panel_Top/HEART/Text_Time"));

        Tap("Canvas/Panel/Panel_Top/HEART/Button_More");
        // Four ads watched leaves one, as the badge shows. Watching it fills hearts to 5, the top
        // bar shows MAX, and the ad button gives way to a countdown whose hours match the time
        // left until midnight.
        Assert.Equal("1", TextAt(HeartShop + "AD_BuyHeart/Button_Buy_Ads/Noti/Text"));
        Tap(HeartShop + "AD_BuyHeart/Button_Buy_Ads");
        Assert.True(RunUntil(() => UserData.Get.CurrentHeart() == 5, 5f));
        Run(1f);
        Assert.Equal("MAX", TextAt("Canvas/Panel/Panel_Top/HEART/Text"));
        Assert.False(Shown(HeartShop + "AD_BuyHeart/Button_Buy_Ads"));
        TimeSpan left = DateTime.Today.AddDays(1) - DateTime.Now;
        Assert.Contains(left.Hours.ToString("00"), TextAt(HeartShop + "AD_BuyHeart/Disabled/Text_Time"));
    }

    [Fact]
    public void DailyGiftsResetOnANewDayAndAnAdOpensTheNextBoxWithAPresent()
    {
        Cleared(3, 3, 3, 3, 3, 3);
        // A saved count of 5 with a reset date of yesterday is set back to 0 when the menu opens.
        DefineManager.Instance().SetDefine(DefineType.PRESENTS_COUNT, 5);
        DefineManager.Instance().SetDefine(DefineType.PRESENTS_RESET_DATE, DateTime.Today.AddDays(-1).ToString());
        OpenMenu();
        Run(1.1f);
        Assert.Equal(0, UserData.Get.GetPresentCount());

        Tap("Canvas/Panel/Panel_Bottom/Button_Ads_Item");
        string box = "Canvas/Popup_AdsPresent(Clone)/Popup/Item_GiftBox_";
        // Boxes open in order: box 1 refuses a tap while box 0 is unopened.
        Assert.False(Tap(box + "1"));
        // Sums the eight counters a present could add to, so the check holds whichever item the
        // box gives.
        int before = UserData.Get.CurrentHeart() + UserData.Get.GetCountPlusBall() + UserData.Get.GetCountStartBomb() + UserData.Get.GetCountGuide()
            + UserData.Get.GetPlusBall5() + UserData.Get.GetRainbowBomb() + UserData.Get.GetWaterCannon() + UserData.Get.GetColorBomb();
        Assert.True(Tap(box + "0"));
        Assert.True(RunUntil(() => UserData.Get.GetPresentCount() == 1, 5f));
        int after = UserData.Get.CurrentHeart() + UserData.Get.GetCountPlusBall() + UserData.Get.GetCountStartBomb() + UserData.Get.GetCountGuide()
            + UserData.Get.GetPlusBall5() + UserData.Get.GetRainbowBomb() + UserData.Get.GetWaterCannon() + UserData.Get.GetColorBomb();
        Assert.True(after > before);
        // Box 0 is marked opened, box 1 becomes the next to open, and the badge shows 4 left.
        Assert.True(Shown(box + "0/Alreay"));
        Assert.True(Shown(box + "1/Set"));
        Assert.Equal("4", TextAt("Canvas/Panel/Panel_Bottom/Button_Ads_Item/Noti/Text"));
    }

    [Fact]
    public void ReservationGiftsAreHiddenAfterTheEvent()
    {
        Cleared(3, 3, 3, 3, 3, 3);
        OpenMenu();
        Assert.False(Shown("Canvas/Panel/Reservation_Gift"));
    }

    [Fact]
    public void RefusedPurchasesGrantNothingNoHeartOpensTheHeartShopAndStartItemsWaitForStageSix()
    {
        Cleared(3, 3, 3, 3, 3, 3);
        // No hearts, with the next heart 20 minutes away, so Play cannot start stage 7.
        DefineManager.Instance().SetDefine(DefineType.HEART, 0);
        DefineManager.Instance().SetDefine(DefineType.HEART_TIME, DateTime.Now.AddMinutes(20).ToString());
        OpenMenu();
        Tap(Map + "Map_1/Stage_7");
        Tap(StagePanel + "START_ITEM_BOMB");
        Assert.True(Tap(StagePanel.Replace("Popup/", "Popup_BuyBomb(Clone)/Popup/Button_3_Buy")));
        string failed = StagePanel.Replace("Popup/", "Popup_Default(Clone)/Popup/");
        // The refused purchase shows the default popup inside the stage start popup, and the bomb
        // count stays 0.
        Assert.True(RunUntil(() => Find("Canvas/Popup_StageStart(Clone)").transform.Find("Popup_Default(Clone)") != null, 2f));
        Run(0.5f);
        Assert.Equal("The purchase did not go through.", TextAt(failed + "Text_Message"));
        Assert.True(Tap(failed + "Button_OnlyOk"));
        Assert.Equal(0, UserData.Get.GetCountStartBomb());

        // Without hearts, Play stays on the menu and opens the heart shop. A refused purchase
        // there adds neither a heart nor infinite hearts.
        Tap(StagePanel + "Button_Play");
        Run(1f);
        Assert.Equal((int)SceneType.SCENE_MENU, Engine.ActiveScene);
        Assert.True(Tap(StagePanel.Replace("Popup/", "Popup_BuyHeart(Clone)/Popup/Button_Buy")));
        Run(0.5f);
        Assert.Equal(0, UserData.Get.CurrentHeart());
        Assert.False(UserData.Get.GetInfinityHeart());

        // Two back keys with short runs close the open popups before stage 5's panel is opened,
        // where the guide item only reports that it is not ready.
        Escape();
        Run(0.3f);
        Escape();
        Run(0.3f);
        Tap(Map + "Map_1/Stage_5");
        Tap(StagePanel + "START_ITEM_GUIDE");
        Assert.Equal("This item is not ready yet.", TextAt(failed + "Text_Message"));
    }

    [Fact]
    public void InfiniteHeartsCountDownAndEndWhenTheirTimeIsUp()
    {
        Cleared(3, 3, 3, 3, 3, 3);
        // Infinite hearts end 30 minutes from now, so the timer shows 00:29 and the plain heart
        // counter is hidden.
        DefineManager.Instance().SetDefine(DefineType.HEART_INFINITY, 1);
        DefineManager.Instance().SetDefine(DefineType.HEART_INFINITY_TIME, DateTime.Now.AddMinutes(30).ToString());
        OpenMenu();
        Assert.StartsWith("00:29:", TextAt("Canvas/Panel/Panel_Top/HEART_Infinite/Text"));
        Assert.False(Shown("Canvas/Panel/Panel_Top/HEART"));

        // Moving the end one second into the past turns infinite hearts off within the 1.1 s run,
        // and the plain counter returns.
        UserData.Get.SetInfinityHeart(DateTime.Now.AddSeconds(-1));
        Run(1.1f);
        Assert.False(UserData.Get.GetInfinityHeart());
        Assert.True(Shown("Canvas/Panel/Panel_Top/HEART"));
    }

    [Fact]
    public void TheTouchObjectFollowsTheFingerOnAScreenOfAnotherSize()
    {
        Cleared(3, 3, 3, 3, 3, 3);
        OpenMenu();
        Screen.width = 1080;
        Screen.height = 1920;
        try
        {
            // A 1080 × 1920 screen against the 1334-high canvas scales by 1334 / 1920. The press
            // starts at the screen's centre, and dragging to the corner (1080, 1920) puts the
            // object at 540 × 1334 / 1920 ≈ 375.2 across and 667 up.
            Input.QueueMouse(new Vector3(540f, 960f, 0f), false);
            Input.QueueMouse(new Vector3(540f, 960f, 0f), true);
            Input.QueueMouse(new Vector3(1080f, 1920f, 0f), true);
            Run(0.1f);
            // The screen's top right corner is the corner of the 1334-high canvas.
            Vector2 at = Find("Canvas/Panel/NekoShake/TouchObject").GetComponent<RectTransform>().anchoredPosition;
            Assert.Equal(540f * 1334f / 1920f, at.x, 1);
            Assert.Equal(667f, at.y, 1);
        }
        finally
        {
            // Releases the finger and restores the 750 × 1334 screen even when an assertion fails,
            // so later tests see the usual size and no held button.
            Input.QueueMouse(new Vector3(1080f, 1920f, 0f), false);
            Run(0.1f);
            Screen.width = 750;
            Screen.height = 1334;
        }
    }

    [Fact]
    public void APopupOpenedFromAPopupsCallbackKeepsItsCallbackAndItsLookWhenTheFirstCloses()
    {
        Cleared(3);
        OpenMenu();
        Transform canvas = Find("Canvas").transform;
        bool confirmed = false;
        PopupController second = null;
        // The second popup is opened from inside the first one's positive callback, while the
        // first is still closing.
        PopupController first = PopupController.Instance(canvas, PopupType.OPEN_SLOT,
            () => second = PopupController.Instance(canvas, PopupType.CONFIRM_CHANGE, () => confirmed = true));
        Animation firstLook = first.GetComponent<Animation>();
        Assert.True(first.transform.Find("Popup/Button_Positive").GetComponent<Button>().Click());
        Run(0.5f);
        // Only the first popup plays its closing animation; the second stays current, and its own
        // button still runs its own callback.
        Assert.Contains("Popup_Disappear", firstLook.Played);
        Assert.DoesNotContain("Popup_Disappear", second.GetComponent<Animation>().Played);
        Assert.Same(second, PopupController.GetInstance());
        Assert.True(second.transform.Find("Popup/Button_Positive").GetComponent<Button>().Click());
        Assert.True(confirmed);
    }
}

/// <summary>Stages as the menu's Play opens them: the first tutorial panel and the shops inside a stage.</summary>
public class MenuStageTests : StageHarness
{
    [Fact]
    public void TapsOnTheFirstTutorialPanelLeaveOneCloseForNext()
    {
        Open(1);
        TutorialController tutorial = Play.GetTutorialController();
        // Taps the newest finger marker of the tutorial until its description panel shows, at most
        // ten times, falling back to a fixed point when no marker exists. Each tap gets 4 s for
        // the next step to appear.
        for (int step = 0; step < 10 && !tutorial._descriptionUI.activeSelf; ++step)
        {
            Transform finger = Enumerable.Range(0, tutorial.transform.childCount).Select(tutorial.transform.GetChild)
                .LastOrDefault(t => t.name == "_fingerPrefab(Clone)");
            Touch(finger != null ? Camera.main.WorldToScreenPoint(finger.position) : new Vector3(375f, 900f));
            Run(4f);
        }
        // Two more touches on the panel before Next; the log captured during the Next tap must
        // still hold exactly one tutorial line.
        Touch(new Vector3(375f, 700f));
        Touch(new Vector3(375f, 700f));
        List<string> sent = new List<string>();
        // Debug.Sink is swapped for a collector of tutorial log lines and restored in finally, so
        // a failing tap does not leave later logs captured.
        Action<LogType, string> sink = Debug.Sink;
        Debug.Sink = (type, text) => { if (text.StartsWith("MobileInsight: tutorial")) sent.Add(text); };
        try { Assert.True(Tap("TutorialController/_descriptionUI/Button_NEXT")); } finally { Debug.Sink = sink; }
        Assert.Equal(new[] { "MobileInsight: tutorial 1 True" }, sent);

        // Once the shots run out, the back key finds no close of the panel that Next closed.
        Lay(null, (9, 5, BUBBLE_TYPE.BLUE));
        ShootOut();
        Run(1.5f);
        Debug.Sink = (type, text) => { if (text.StartsWith("MobileInsight: tutorial")) sent.Add(text); };
        try { Escape(); } finally { Debug.Sink = sink; }
        Assert.Single(sent);
        Assert.False(Play.IsPlayable());
    }

    private static int Refusals()
    {
        // Counts the default popups directly under Canvas, one per refused purchase.
        Transform canvas = Find("Canvas").transform;
        return Enumerable.Range(0, canvas.childCount).Count(i => canvas.GetChild(i).name == "Popup_Default(Clone)");
    }

    [Fact]
    public void AShopOpenedAgainAfterItsCloseStartsOnePurchaseForOneTap()
    {
        Open(7);
        const string water = "Canvas/_ingameShopWaterBombView/Popup/";
        // The water bomb shop is opened, closed and opened again, and a single buy tap must still
        // yield exactly one refusal popup.
        Assert.True(Tap("Canvas/_itemButton/1"));
        Assert.True(Tap(water + "Button_Close"));
        Run(0.3f);
        Assert.True(Tap("Canvas/_itemButton/1"));
        Assert.True(Tap(water + "Button_3_Buy"));
        Run(1f);
        Assert.Equal(1, Refusals());
        Assert.True(Tap("Canvas/Popup_Default(Clone)/Popup/Button_OnlyOk"));
        Run(0.5f);

        // Shooting continues until the continue view shows. The plus-shot shop is then opened and
        // closed twice before one buy tap, again with exactly one refusal.
        Lay(null, (8, 8, BUBBLE_TYPE.BLUE));
        ShootUntil(() => Text("Canvas/_continueView/Popup/Text_Title") == "Continue");
        const string store = "Canvas/_ingameShopPlusShotView/Popup/";
        for (int i = 0; i < 2; ++i)
        {
            Assert.True(Tap("Canvas/_continueView/Popup/Button_Bubble_5"));
            Assert.True(Tap(store + "Button_Close"));
            Run(0.3f);
        }
        Assert.True(Tap("Canvas/_continueView/Popup/Button_Bubble_5"));
        Assert.True(Tap(store + "Button_3_Buy"));
        Run(1f);
        Assert.Equal(1, Refusals());
    }
}
