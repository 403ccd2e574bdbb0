/*
 * Names the menu entries; NONE, at value zero, is the default.
 */
using System;


[Serializable]
public enum MenuType
{
    NONE,
    ANIMATION,
    MORE_GAMES,
    CHARACTER,
    GIFT,
    SETTING,
}
