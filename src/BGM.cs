using UnityEngine;

public enum BGMType
{
    LOBBY,
    GAME,
    GMAE_LAST5,
}

/// <summary>
/// Values follow declaration order, so add new kinds at the end to keep existing integer values
/// unchanged.
/// </summary>
public enum BUBBLE_TYPE
{
    BLUE,
    GREEN,
    PUPPLE,
    RED,
    YELLOW,
    RANDOM,
    REMOVE,
    BUCHAIKU,
    KOROCKE,
    BEE_BLUE,
    BEE_GREEN,
    BEE_PUPPLE,
    BEE_RED,
    BEE_YELLOW,
    INGAME_ITEM_RAINBOW,
    INGAME_ITEM_WARTER,
    INGAME_ITEM_SAMESAME,
    NINJA_BAMBOO,
    NINJA_DAGGER,
    SKILL_BOMB,
    OIL,
    HONEYCOMB,
    EMPTY,
    CLOUD,
    CAMELEON_BLUE,
    CAMELEON_GREEN,
    CAMELEON_PUPPLE,
    CAMELEON_RED,
    CAMELEON_YELLOW,
    DUST,
    QUESTION_BOX,
    QUESTION_BOX_CHILD,
    ICE,
    BUNDLE,
    PLUS_1,
    PLUS_2,
    PLUS_3,
    DARK_CLOUD,
    BULLET_LEFT,
    BULLET_RIGHT,
    // Other names for the values above. YELLOW, the last base colour, stands in the purple place;
    // BONUS is the bee run (+9), BOMB the chameleon run (+24).
    ONE = BLUE,
    PURPLE = YELLOW,
    BONUS_BLUE = BEE_BLUE,
    BONUS_PURPLE = BEE_YELLOW,
    BOMB_BLUE = CAMELEON_BLUE,
    BOMB_PURPLE = CAMELEON_YELLOW,
    CAMELEON_PURPLE = CAMELEON_YELLOW,
    // No run of these kinds here: each range below is empty (its first name above its last), so
    // the branches that test it select nothing.
    SAMESAME_1 = INGAME_ITEM_SAMESAME,
    SAMESAME_5 = INGAME_ITEM_WARTER,
    MISSILE_LEFT = BULLET_LEFT,
    NORMAL_MISSILE_LEFT = BULLET_LEFT,
    PUZZLE_28 = CAMELEON_YELLOW,
}

/// <summary>
/// Left-side directions come first, then right-side ones with matching step counts.
/// </summary>
public enum BULLET_DIRECTION
{
    ELEVEN, //11시-1칸
    NINE, //9시-2칸
    SEVEN, //7시-3칸
    TWO, //2시-1칸
    THREE, //3시-2칸
    FIVE, //5시-3칸
    ONE = ELEVEN,
}
