using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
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

    [Fact]
    public void EveryStageTheMenuShowsLoadsABoardWithTheShotsAndMissionOfItsTableEntry()
    {
        JsonArray table = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Map", "mission.json"))).AsArray();
        for (int stage = 1; stage <= Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT; ++stage)
        {
            Map map = null;
            MapIOManager.GetSharedInstance().Load(stage, m => map = m);
            StageData entry = UserData.Get.GetStageData(stage - 1);

            Assert.True(map != null && map.bubblesData.size() > 0, "stage " + stage);
            Assert.Equal((stage, entry.GetShotCount(), entry.GetType()), (map.stageIndex, map.shotCount, map.mission.missionType));
            Assert.Equal(table[stage - 1]["missionCounts"].AsArray().Select(n => (int)n), map.mission.missionCount);
        }
    }
}
