/*
 * Checks the localisation tables and the shipped stage data. Every listed language must have each
 * English key with the same counts of '*' and '@' marks and the same character rewards, but with
 * its own wording. Every stage the menu reaches must load a non-empty board whose index, shot
 * count, mission type and mission counts agree with the user stage data and mission.json.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml;
using UnityEngine;
using Xunit;

public class DataTests : Harness
{
    [Fact]
    public void EachLanguageHasEveryEnglishKeyWithItsMarksInItsOwnWordsAndTheSameCats()
    {
        XmlDocument english = new XmlDocument();
        // The English table is read straight from its resource, and the children of its MITANEX
        // node give the keys every other language is checked against.
        english.LoadXml(((TextAsset)Resources.Load("LocalizationText/Mit_eng")).text);
        SystemData.Get.ChangeLanguage(LANGUAGE.ENGLISH);
        CharacterInfo[] englishCats = UserData.Get.GetCharacterInfo().ToArray();
        foreach (LANGUAGE language in new[] { LANGUAGE.JAPANES, LANGUAGE.KOREAN, LANGUAGE.CHINES_TRADITINAL, LANGUAGE.SPANISH, LANGUAGE.RUSIAN })
        {
            SystemData.Get.ChangeLanguage(language);
            foreach (XmlNode key in english.SelectSingleNode("text/MITANEX"))
            {
                string text = SystemData.Get.GetLanguageString(key.LocalName);
                Assert.False(string.IsNullOrEmpty(text), language + " " + key.LocalName);
                // Mark counts must agree key by key, so a translation cannot drop or add any of
                // these marks.
                Assert.Equal(key.InnerText.Count(c => c == '*'), text.Count(c => c == '*'));
                Assert.Equal(key.InnerText.Count(c => c == '@'), text.Count(c => c == '@'));
            }
            // One key whose text differs shows that the language switch took effect.
            Assert.NotEqual(english.SelectSingleNode("text/MITANEX/Setting_Setting").InnerText, SystemData.Get.GetLanguageString("Setting_Setting"));
            CharacterInfo[] cats = UserData.Get.GetCharacterInfo().ToArray();
            // Item, amount and time must match the English list entry by entry; only the text may
            // differ.
            Assert.Equal(englishCats.Select(c => (c.GetItemType(), c.GetAmount(), c.GetTime())), cats.Select(c => (c.GetItemType(), c.GetAmount(), c.GetTime())));
            Assert.NotEqual(englishCats[0].GetSubscript(), cats[0].GetSubscript());
        }
    }

    [Fact]
    public void ALanguageIsNamedInTheCurrentLanguage()
    {
        SystemData.Get.ChangeLanguage(LANGUAGE.ENGLISH);
        // With English current, the Korean option is named in English.
        Assert.Equal("Korean", SystemData.Get.GetLanguage(LANGUAGE.KOREAN));
    }

    [Fact]
    public void EveryStageTheMenuShowsLoadsABoardWithTheShotsAndMissionOfItsTableEntry()
    {
        JsonArray table = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Map", "mission.json"))).AsArray();
        // Runs from stage 1 to MAX_STAGE_COUNT × MAX_MAP_PAGE_COUNT.
        for (int stage = 1; stage <= Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT; ++stage)
        {
            Map map = null;
            // The assertions straight after Load expect its callback to have run already.
            MapIOManager.GetSharedInstance().Load(stage, m => map = m);
            // Stage data is indexed from zero.
            StageData entry = UserData.Get.GetStageData(stage - 1);

            Assert.True(map != null && map.bubblesData.size() > 0, "stage " + stage);
            Assert.Equal((stage, entry.GetShotCount(), entry.GetType()), (map.stageIndex, map.shotCount, map.mission.missionType));
            Assert.Equal(table[stage - 1]["missionCounts"].AsArray().Select(n => (int)n), map.mission.missionCount);
        }
    }
}
