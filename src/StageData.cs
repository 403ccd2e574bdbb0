using System.Collections.Generic;

/// <summary>
/// One stage's entry in the mission table (Resources/Map/mission).
/// </summary>
public class StageData
{
    private int _stageIndex;
    private MISSION_TYPE _type;
    private int _shotCount;
    private List<int> _missionCounts;

    public StageData(int stageIndex, MISSION_TYPE type, int shotCount, List<int> missionCounts)
    {
        _stageIndex = stageIndex;
        _type = type;
        _shotCount = shotCount;
        _missionCounts = missionCounts;
    }

    public int GetShotCount()
    {
        return _shotCount;
    }

    /// <summary>
    /// The stage's mission type. Hides object.GetType, which callers reach only through this.
    /// </summary>
    public new MISSION_TYPE GetType()
    {
        return _type;
    }
}
