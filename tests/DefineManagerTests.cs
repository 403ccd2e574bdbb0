/*
 * Stores a zero int and a string in the define store and reloads the player prefs as a restart
 * would. Both values must come back, the stored zero must still count as defined, and a key never
 * set must be undefined.
 */
using UnityEngine;
using Xunit;

public class DefineManagerTests : Harness
{
    [Fact]
    public void IntsAndStringsSurviveARestartAndAStoredZeroIsDefined()
    {
        DefineManager.Instance().SetDefine(DefineType.HEART, 0);
        DefineManager.Instance().SetDefine(DefineType.CLEAR_SCORE, "120,0,3400");
        PlayerPrefs.Reload();

        Assert.True(DefineManager.Instance().IsDefine(DefineType.HEART));
        Assert.Equal(0, (int)DefineManager.Instance().GetDefine(DefineType.HEART));
        Assert.Equal("120,0,3400", DefineManager.Instance().GetDefine(DefineType.CLEAR_SCORE));
        Assert.False(DefineManager.Instance().IsDefine(DefineType.GUIDE));
    }
}
