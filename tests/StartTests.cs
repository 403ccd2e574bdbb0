using UnityEngine;
using Xunit;

public class StartTests : Harness
{
    [Fact]
    public void TheLogoLeadsThroughTheMovieToTheTitle()
    {
        Load(SceneType.SCENE_LOGO);
        Assert.True(RunUntil(() => Engine.ActiveScene == (int)SceneType.SCENE_TITLE, 10f));
    }

    [Fact]
    public void ADeviceInSimplifiedChineseStartsWithTheJapaneseTexts()
    {
        Application.systemLanguage = SystemLanguage.ChineseSimplified;
        try
        {
            Load(SceneType.SCENE_LOGO);
            Assert.True(RunUntil(() => Engine.ActiveScene == (int)SceneType.SCENE_TITLE, 10f));
            Assert.Equal("設定", SystemData.Get.GetLanguageString("Setting_Setting"));
        }
        finally
        {
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void AFreshInstallHasNoUserId()
    {
        Assert.False(UserData.Get.IsUserId());
    }
}
