/*
 * Names the purchasable offers for boosters, hearts, unlimited time, bombs and continues; values
 * number from zero in order, so reordering entries changes each name's number.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public enum BUY_TYPE
{
    START_BUBBLE_X3,
    START_BUBBLE_X45,
    START_CHICK_X5,
    START_CHICK_X75,
    START_GUIDE_X3,
    START_GUIDE_X45,
    HEART_X5,
    HEART_DEFAULT,
    HEART_EVENT_3,
    HEART_EVENT_4,
    HEART_EVENT_5,
    UNLIMIT_3,
    UNLIMIT_24,
    RAINBOW_BOMB_5,
    RAINBOW_BOMB_75,
    WATER_BOMB_3,
    WATER_BOMB_45,
    COLOR_BOMB_3,
    COLOR_BOMB_45,
    CONTINUE_X3,
    CONTINUE_X45,
}
