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
}
