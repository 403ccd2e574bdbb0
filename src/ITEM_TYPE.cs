using UnityEngine;


/// <summary>
/// Members take implicit values from 0, so inserting or reordering shifts every stored integer
/// after that point.
/// </summary>
public enum ITEM_TYPE
{
    HEART, 
    PLUS_BALL, 
    START_BOMB, 
    GUIDE, 
    PLUS_BALL_5, 
    RAINBOW_BOMB, 
    WATER_CANNON, 
    COLOR_BOMB, 
    /// <summary>
    /// The three UNLIMITE entries grant unlimited hearts for 15, 30 and 60 minutes.
    /// </summary>
    UNLIMITE_15, //15분제한 하트 무한
    UNLIMITE_30, //30분제한 하트 무한
    UNLIMITE_60 //60분제한 하트 무한
}
