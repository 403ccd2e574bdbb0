using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

public class DataTests : Harness
{
    [Fact]
    public void TheShippedTablesLoadForEveryStageAndEachLanguageHasItsOwnTexts()
    {
        Assert.Equal(Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT, UserData.Get.GetStageData().Count);
        Assert.True(UserData.Get.GetStageData(299).GetShotCount() > 0);
        XmlDocument english = new XmlDocument();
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
                Assert.Equal(key.InnerText.Count(c => c == '*'), text.Count(c => c == '*'));
                Assert.Equal(key.InnerText.Count(c => c == '@'), text.Count(c => c == '@'));
            }
            Assert.NotEqual(english.SelectSingleNode("text/MITANEX/Setting_Setting").InnerText, SystemData.Get.GetLanguageString("Setting_Setting"));
            CharacterInfo[] cats = UserData.Get.GetCharacterInfo().ToArray();
            Assert.Equal(englishCats.Select(c => (c.GetItemType(), c.GetAmount(), c.GetTime())), cats.Select(c => (c.GetItemType(), c.GetAmount(), c.GetTime())));
            Assert.NotEqual(englishCats[0].GetSubscript(), cats[0].GetSubscript());
        }
    }
}
