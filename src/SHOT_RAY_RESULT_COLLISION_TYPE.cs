/*
 * Names the four kinds of collision a shot ray's result can report.
 */
using UnityEngine;


public enum SHOT_RAY_RESULT_COLLISION_TYPE
{
    LEFT,
    RIGHT,
    ROOF,
    BUBBLE
}
