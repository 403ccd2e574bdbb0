using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby's character panel, settings, and what the menu shows after a stage is cleared.</summary>
public class LobbyTests : Harness
{
    /// <summary>
    /// Path prefixes for the lobby panel and the two popups. Popups created at run time carry
    /// Unity's "(Clone)" suffix in their names.
    /// </summary>
    private const string Panel = "Canvas/Panel/";
    private const string Neko = "Canvas/Popup_Neko(Clone)/";
    private const string Setting = "Canvas/Setting(Clone)/";

    /// <summary>The stages before it won with three stars, then this one won now: back in the menu.</summary>
    private static void JustCleared(int stage)
    {
        // Stages before this one get three stars each, and ClearStageInfo adds three for this one.
        // For example, JustCleared(5) gives Stars(12) plus 3, which is the "15 / 900" checked
        // later, and JustCleared(3) gives 6 + 3 = 9.
        Stars((stage - 1) * 3);
        UserData.Get.SetCurrentStageIndex(stage);
        UserData.Get.ClearStageInfo(stage, 3);
        // The save is written before the menu loads, so the menu comes up already in the
        // just-cleared state.
        Load(SceneType.SCENE_MENU);
    }

    private static bool Shown(string path)
    {
        // activeInHierarchy also counts an object as hidden when any parent is inactive. The path
        // must exist, because Find resolves it.
        return Find(path).activeInHierarchy;
    }

    private static string TextAt(string path)
    {
        return Find(path).GetComponent<Text>().text;
    }

    /// <summary>Whether the canvas holds a popup of that name (without making a blank of it).</summary>
    private static bool Popup(string name)
    {
        // Looks only at the Canvas's direct children and returns false when no child matches, so a
        // popup that never opened can be checked without resolving its path.
        Transform canvas = Find("Canvas").transform;
        for (int i = 0; i < canvas.childCount; ++i)
            if (canvas.GetChild(i).name == name && canvas.GetChild(i).gameObject.activeInHierarchy) return true;
        return false;
    }

    [Fact]
    public void TheLobbyTutorialLeadsToTheCharacterPanelWhereACatIsPlacedAndItsItemCollected()
    {
        JustCleared(5);
        // Three seconds let the post-clear sequence bring up the gift box that the next tap
        // closes.
        Run(3f);
        Assert.True(Tap("Canvas/Popup_ClearGiftBox(Clone)/Popup/Set/2_RESULT/Button_OK"));
        Assert.True(Shown(Panel + "Tutorial_Lobby"));
        Assert.True(Tap(Panel + "Tutorial_Lobby/Button_Neko"));
        Run(0.5f);

        // With 15 stars the first slot is open and empty, and the second slot's open button shows
        // its 150-star price.
        Assert.Equal("15 / 900", TextAt(Neko + "Popup/Panel_Top/STAR/Text"));
        Assert.True(Shown(Neko + "Popup/SlotObject/Slot1/Character/EmptySlotMessage"));
        Assert.Equal("150", TextAt(Neko + "Popup/SlotObject/Slot2/Unlock/Button_Open/Text"));
        Assert.Equal("Cats found: 1 / 21", TextAt(Neko + "Popup/NekoCount/Text_Count"));

        // Taps the first character in the list. Before anything is placed it opens the locked-cat
        // popup, not the cat's info.
        Assert.True(Tap(Neko + "Popup/Scroll View/Viewport/Content/CharacterItem(Clone)"));
        Assert.Equal("Not found yet", TextAt(Neko + "Popup_LockNekoInfo(Clone)/Popup/Text_Title"));
        Assert.True(Tap(Neko + "Popup_LockNekoInfo(Clone)/Popup/Button_USE"));
        Run(0.3f);
        Assert.True(Tap(Panel + "Tutorial_Lobby/Neko_Item_New"));
        Assert.Equal("Kuro", TextAt(Neko + "Popup_NekoInfo(Clone)/Popup/Text_Title"));
        Assert.True(Tap(Neko + "Popup_NekoInfo(Clone)/Popup/Button_USE"));
        Assert.True(Tap(Neko + "Popup_ChangeNeko(Clone)/Popup/Item_ChangeGuide_1"));
        // Slot 0 now holds character 1, the one whose info popup showed "Kuro".
        Assert.Equal(1, UserData.Get.GetUsedCharacter(0));
        Assert.True(Shown(Neko + "Popup/SlotObject/Slot1/Character/Product"));

        // Two hours on, the panel opened again offers the item.
        UserData.Get.SetSlotTimer(0, DateTime.Now.AddSeconds(-1));
        Assert.True(Tap(Neko + "Popup/Panel_Top/Button_Exit"));
        Run(0.5f);
        Assert.True(Tap(Panel + "Panel_Bottom/Button_Neko"));
        int plusBalls = UserData.Get.GetCountPlusBall();
        Assert.True(Tap(Neko + "Popup/SlotObject/Slot1/Character/RecieveProductButton"));
        Assert.True(Tap(Neko + "Popup_GetItem(Clone)/Popup/Button_OK"));
        Assert.Equal(plusBalls + 1, UserData.Get.GetCountPlusBall());
        // Collecting the item restarts the slot timer more than an hour ahead.
        Assert.True(UserData.Get.GetSlotTimer(0) > DateTime.Now.AddHours(1));
    }

    [Fact]
    public void SettingsSwitchesLanguagesHowToPlayHelpAndFeatureLinks()
    {
        Stars(3);
        Load(SceneType.SCENE_MENU);
        Assert.True(Tap(Panel + "Panel_Bottom/Button_Setting"));
        Assert.True(Tap(Setting + "Popup/BGM/Button_Switch_On"));
        Assert.True(Tap(Setting + "Popup/SFX/Button_Switch_On"));
        Assert.True(Tap(Setting + "Popup/PUSH/Button_Switch_On"));
        // One tap on each switch turns all three settings off, so they start on.
        Assert.False(SystemData.Get.GetBGM() || SystemData.Get.GetSFX() || SystemData.Get.GetPUSH());
        // Only looping sources are checked, and each of them must be muted.
        Assert.True(AudioManager.GetSharedInstance().GetComponentsInChildren<AudioSource>().Where(a => a.loop).All(a => a.mute));
        Assert.Equal(0f, AudioListener.volume);

        // The button ids and displayed names are paired by index. The loop ends on English.
        string[] buttons = { "kor", "jpn", "chi_td", "esp", "rus", "eng" };
        string[] names = { "한국어", "日本語", "中文（繁體）", "Español", "Русский", "English" };
        for (int i = 0; i < buttons.Length; ++i)
        {
            Assert.True(Tap(Setting + "Popup/LANGUAGE_CHANGE/Button"));
            Assert.True(Tap(Setting + "Popup_Language(Clone)/Popup/" + buttons[i]));
            Assert.Equal(names[i], TextAt(Setting + "Popup/LANGUAGE_CHANGE/Button/Text"));
            Run(0.2f);
        }

        Assert.True(Tap(Setting + "Popup/LANGUAGE/Button"));
        // Five NEXT taps page through the guide, and OK then closes it, leaving no HowToPlay
        // instance.
        for (int i = 0; i < 5; ++i) Assert.True(Tap(Setting + "HowToPlay(Clone)/Button_NEXT"));
        Assert.True(Tap(Setting + "HowToPlay(Clone)/Button_OK"));
        Assert.Null(HowToPlay.GetInstance());

        Assert.True(Tap(Setting + "Popup/HELP/Button"));
        Assert.NotNull(WebviewManager.GetInstance());
        // The first Escape closes only the help webview. The second closes the settings panel, so
        // the order of the two checks matters.
        Escape();
        Assert.Null(WebviewManager.GetInstance());
        Escape();
        Run(0.3f);
        Assert.Null(SettingPanelController.GetInstance());

        // The URL list is cleared so that the count covers only the four links below, and Distinct
        // requires each link to open a different URL.
        Application.OpenedURLs.Clear();
        Assert.True(Tap(Panel + "Panel_Bottom/Button_Animation"));
        foreach (string link in new[] { "Cartoon/Button_Go", "Animation/Button_Go", "Button_Youtube", "Button_Twitter" })
            Assert.True(Tap("Canvas/Popup_Animation(Clone)/Popup/" + link));
        Assert.Equal(4, Application.OpenedURLs.Distinct().Count());
    }

    [Fact]
    public void AfterAClearTheMenuShowsTheNewStarsAndOpensTheNextStage()
    {
        JustCleared(3);
        Assert.Equal("9 / 900", TextAt(Panel + "Panel_Top/STAR/Text"));
        // Before the clear animation runs, stage 4 still shows its locked text.
        Assert.True(Shown(Panel + "Scroll View/Viewport/Content/Map_1/Stage_4/Text"));
        Run(2f);
        Assert.True(Shown(Panel + "Scroll View/Viewport/Content/Map_1/Stage_3/Text_Clear"));
        Assert.True(Shown(Panel + "Scroll View/Viewport/Content/Map_1/Stage_4/Text_Play"));
        Assert.False(Shown(Panel + "Scroll View/Viewport/Content/Map_1/Stage_4/Text"));
        // After the animation the new-stage flag has been used up.
        Assert.False(UserData.Get.GetClearNewStage());
        // Harness clears the server setting, and with no feed here the TV popup stays hidden.
        Assert.False(Shown(Panel + "TV_EVENT_POPUP"));

        Assert.True(Tap(Panel + "Scroll View/Viewport/Content/Map_1/Stage_4"));
        Assert.NotNull(StagePanelController.GetInstance());
    }

    [Fact]
    public void SlotsOpenAtExactlyFifteenOneHundredFiftyAndThreeHundredStars()
    {
        // Each threshold is checked one star below (for example, Stars(14) is four stages of 3
        // plus 2) and then at exactly the count.
        int[] counts = { 15, 150, 300 };
        for (int slot = 0; slot < 3; ++slot)
        {
            Stars(counts[slot] - 1);
            Load(SceneType.SCENE_MENU);
            Assert.False(UserData.Get.GetUnlockSlot(slot));
            Stars(counts[slot]);
            Load(SceneType.SCENE_MENU);
            Assert.True(UserData.Get.GetUnlockSlot(slot));
        }
        Assert.True(Tap(Panel + "Panel_Bottom/Button_Neko"));
        // Slot objects are named from 1, while slot indices start at 0.
        for (int slot = 1; slot <= 3; ++slot)
            Assert.True(Shown(Neko + "Popup/SlotObject/Slot" + slot + "/Character/EmptySlotMessage"));
    }

    [Fact]
    public void ASlotsItemIsReadyOnlyOnceItsTimeHasPassed()
    {
        Stars(15);
        UserData.Get.OpenSlot(0);
        UserData.Get.SetUsedCharacter(0, 1);
        // Slot 0 is given character 1 and an item due two minutes from now.
        UserData.Get.SetSlotTimer(0, DateTime.Now.AddMinutes(2));
        Load(SceneType.SCENE_MENU);
        Assert.True(Tap(Panel + "Panel_Bottom/Button_Neko"));
        const string slot = Neko + "Popup/SlotObject/Slot1/Character/";
        Assert.False(Shown(slot + "RecieveProductButton"));
        Assert.Equal("00:01", TextAt(slot + "Product/Text_Time"));

        // Makes the item due now. A little over a second of frames lets the panel show the collect
        // button in place of the countdown.
        UserData.Get.SetSlotTimer(0, DateTime.Now);
        Run(1.1f);
        Assert.True(Shown(slot + "RecieveProductButton"));
        Assert.False(Shown(slot + "Product"));
    }

    [Fact]
    public void TheClearOfStageNineAsksForAReviewAndEachFifteenthOpensTheBoxOfACatNotYetFound()
    {
        JustCleared(9);
        Run(2f);
        // The first positive answer on the stage-9 dialog leads to a second dialog, and its
        // positive answer opens exactly one URL.
        Assert.True(Tap("Canvas/Popup_Default(Clone)/Popup/Button_Positive"));
        Application.OpenedURLs.Clear();
        Assert.True(Tap("Canvas/Popup_Default(Clone)/Popup/Button_Positive"));
        Assert.Single(Application.OpenedURLs);

        JustCleared(10);
        Run(2f);
        // The stage-10 clear opens neither the dialog nor the gift box.
        Assert.False(Popup("Popup_Default(Clone)") || Popup("Popup_ClearGiftBox(Clone)"));

        JustCleared(15);
        Run(2f);
        Assert.Equal("Shiro", TextAt("Canvas/Popup_ClearGiftBox(Clone)/Popup/Set/2_RESULT/Text_NekoName"));
        // The box after stage 15 gives character 2, whose name is shown as "Shiro".
        Assert.True(UserData.Get.GetCharacter(2));

        // With character 3 already opened, the clear of stage 30 brings no gift box.
        UserData.Get.OpenHiddenCharacter(3);
        JustCleared(30);
        Run(2f);
        Assert.False(Popup("Popup_ClearGiftBox(Clone)"));
    }

    [Fact]
    public void ThePopupBannerComesAfterTheCountedPlaysAndHoldsTheClearUntilItCloses()
    {
        Load(SceneType.SCENE_TITLE);
        // The title scene loads first. With the view count at 2, one counted play gives no banner,
        // and the second play does.
        UserData.Get.SetAdViewCount(2);
        UserData.Get.IncreaseAdPlayCount();
        JustCleared(3);
        Run(2f);
        Assert.False(Shown(Panel + "POPUP_BANNER"));

        UserData.Get.IncreaseAdPlayCount();
        JustCleared(4);
        Run(2f);
        const string stage = Panel + "Scroll View/Viewport/Content/Map_1/Stage_4/";
        Assert.True(Shown(Panel + "POPUP_BANNER"));
        // While the banner is open, stage 4 still shows Text_Play, so the clear animation waits.
        // Closing the banner resets the play count to 0, and the stage then shows as cleared.
        Assert.True(Shown(stage + "Text_Play"));

        Assert.True(Tap(Panel + "POPUP_BANNER/Popup/Button_Close"));
        Assert.False(Shown(Panel + "POPUP_BANNER"));
        Assert.Equal(0, UserData.Get.GetAdPlayCount());
        Run(2f);
        Assert.True(Shown(stage + "Text_Clear"));
    }

    [Fact]
    public void TheTvEventPopupShowsTheServedBannerOncePerDay()
    {
        // The server keeps its data under DataPath. The finally block stops it even when an
        // assertion fails.
        Environment.SetEnvironmentVariable(WWW.ServerSetting, GameServer.Start(Path.Combine(DataPath, "maps")));
        try
        {
            // The first call creates the banner manager before any frames run.
            ImageBannerManager.GetSharedInstance();
            // The feed comes over real HTTP: frames run while the answer is awaited in real time.
            for (int i = 0; i < 300 && !ImageBannerManager.GetSharedInstance().IsOpenDate(); ++i)
            {
                Run(0.02f);
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(ImageBannerManager.GetSharedInstance().IsOpenDate());
            Stars(3);
            Load(SceneType.SCENE_MENU);
            Assert.True(Shown(Panel + "TV_EVENT_POPUP"));
            Application.OpenedURLs.Clear();
            Assert.True(Tap(Panel + "TV_EVENT_POPUP/Popup/Button_Go"));
            Assert.Equal(ImageBannerManager.GetSharedInstance().GetURL(), Application.OpenedURLs.Single());

            // The toggle is set directly rather than tapped. Closing the popup with it on keeps
            // the popup hidden on the next menu load.
            Find(Panel + "TV_EVENT_POPUP/Popup/Toggle").GetComponent<Toggle>().isOn = true;
            Assert.True(Tap(Panel + "TV_EVENT_POPUP/Popup/Button_Close"));
            Load(SceneType.SCENE_MENU);
            Assert.False(Shown(Panel + "TV_EVENT_POPUP"));
        }
        finally
        {
            GameServer.Stop();
        }
    }

    [Fact]
    public void ACatPlacedInAnEmptySlotShowsItsItemAndIsCollectedOnTheSameVisit()
    {
        Stars(15);
        UserData.Get.OpenHiddenCharacter(10);
        Load(SceneType.SCENE_MENU);
        Assert.True(Tap(Panel + "Panel_Bottom/Button_Neko"));
        // The list entry at index 10 is the character opened above, and it is clicked through the
        // controller's list rather than by path.
        Assert.True(CharacterPanelController.GetInstance()._characterList[10].GetComponent<Button>().Click());
        Run(0.1f);
        Assert.Equal("Coco", TextAt(Neko + "Popup_NekoInfo(Clone)/Popup/Text_Title"));
        Assert.True(Tap(Neko + "Popup_NekoInfo(Clone)/Popup/Button_USE"));
        Assert.True(Tap(Neko + "Popup_ChangeNeko(Clone)/Popup/Item_ChangeGuide_1"));
        const string slot = Neko + "Popup/SlotObject/Slot1/Character/";
        Run(1.1f);
        // The 15-minute item's icon lies two places further on, as the panel's setup picks it.
        Assert.Same(MenuSpriteManager.GetSharedInstance().ItemSpriteSuperSamll[(int)ITEM_TYPE.UNLIMITE_15 + 2],
            Find(slot + "Product/Image_ProductItem").GetComponent<Image>().sprite);

        // Makes the item due, then runs frames so the collect button can appear.
        UserData.Get.SetSlotTimer(0, DateTime.Now.AddSeconds(-1));
        Run(1.1f);
        Assert.True(Tap(slot + "RecieveProductButton"));
        Assert.True(Tap(Neko + "Popup_GetItem(Clone)/Popup/Button_OK"));
        // Collecting the 15-minute item turns on infinite hearts.
        Assert.True(UserData.Get.GetInfinityHeart());
    }
}
