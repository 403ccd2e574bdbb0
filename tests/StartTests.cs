/*
 * Checks the start of the game: the logo's path to the title, the language chosen from the device
 * language, a fresh install's missing user id, and the volume and spatial blend of sources added
 * to the audio manager.
 */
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
        // The device language is set before the logo loads and put back to English in finally, so
        // later tests start in English.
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

    [Fact]
    public void AddedSourcesKeepTheirVolumeAndThe3DOnesPlayIn3D()
    {
        AudioManager audio = AudioManager.GetSharedInstance();
        audio.Add2DAudioClip("Sound/none", "flat", 0.4f);
        audio.Add3DAudioClip("Sound/none", "spot", new Vector3(3f, 0f), 0.5f);
        audio.Add3DAudioClip("Sound/none", "follow", audio.transform, 0.6f);

        // Sources added as 2D keep spatialBlend 0, and the 3D ones get 1 whether placed at a point
        // or following a transform; each keeps its given volume.
        Assert.Equal((0.4f, 0f), (audio.GetAudioSource("flat").volume, audio.GetAudioSource("flat").spatialBlend));
        Assert.Equal((0.5f, 1f), (audio.GetAudioSource("spot").volume, audio.GetAudioSource("spot").spatialBlend));
        Assert.Equal((0.6f, 1f), (audio.GetAudioSource("follow").volume, audio.GetAudioSource("follow").spatialBlend));
    }
}
