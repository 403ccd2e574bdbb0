using UnityEngine;
using Xunit;

public class DataTests : Harness
{
    [Fact]
    public void TheShippedTablesLoadForEveryStageAndLanguage()
    {
        Assert.Equal(Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT, UserData.Get.GetStageData().Count);
        Assert.True(UserData.Get.GetStageData(299).GetShotCount() > 0);
        foreach (LANGUAGE language in new[] { LANGUAGE.JAPANES, LANGUAGE.KOREAN, LANGUAGE.CHINES_TRADITINAL, LANGUAGE.ENGLISH, LANGUAGE.SPANISH, LANGUAGE.RUSIAN })
        {
            SystemData.Get.ChangeLanguage(language);
            Assert.False(string.IsNullOrEmpty(SystemData.Get.GetLanguageString("Popup_Ok")));
            Assert.Equal(Constants.MAX_CHARACTER_COUNT, UserData.Get.GetCharacterInfo().Count);
        }
    }
}
