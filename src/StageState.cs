/*
 * Names the states of a stage; LOCKED, at value zero, is the default.
 */
using UnityEngine;


public enum StageState
{
    LOCKED,
    CLEAR_START_COPPER,
    CLEAR_START_SILVER,
    CLEAR_START_GOLD,
    CURRENT
}
