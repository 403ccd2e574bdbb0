using UnityEngine;


/// <summary>
/// Implicit values run from COLLECT at 0 to QUESTION_BOX at 3.
/// </summary>
public enum MISSION_TYPE
{
    COLLECT,
    KOROCKE,
    BUCHAIKU,
    QUESTION_BOX,
    // Other names of the first mission type.
    NORMAL = COLLECT,
    SCORE = COLLECT
}
