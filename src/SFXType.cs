/*
 * Names each sound effect. Values count up from zero in declaration order, so inserting a member
 * moves every later value.
 */
using UnityEngine;


public enum SFXType
{
    /// <summary>
    /// BUTTON, at value zero, is the default of any SFXType field.
    /// </summary>
    BUTTON,       // 버튼이나 아이템 누를때 효과음
    POPUP, // 모달 창 누를떄 효과음

    ITEM_OFF,
    ITEM_ON, 
    
    MAP_SWIPE, // 맵툴 스테이지 이동

    /// <summary>
    /// STAR1 to STAR3 hold consecutive values, as do FALLING_01 to FALLING_04 below.
    /// </summary>
    STAR1,
    STAR2,
    STAR3,
    BOX_GET,
    BOX_OPEN,
    BOX_START,
    GIFT_GET,
    GIFT_OPEN,
    BUBBLE_CHANGE,
    BUBBLE_POP,
    BUBBLE_STACK,
    BUBBLE_SHOT,
    FALLING_01,
    FALLING_02,
    FALLING_03,
    FALLING_04,
    INGAME_CLEAR,
    CLEAR_BUBBLE_EFFECT,
    CLEAR_SHOT_COUNT,
    CLEAR_DOOR_OPEN,
    FAIL, 
    GOT_STAR,
    RETRY,
    BEE_START,
    HONEYCOMB,
    QUESTION_BOX,
    BUCHAIKU,
    CAMELEON_CHANGE,
    CAMELEON_POP,
    DUST_POP,
    ENTER_EMPTY,
    KOROCKE,
    ITEM_BOMB_SET,
    ITEM_RAINBOW,
    ITEM_WATER,
    ITEM_COLOR,
    NINJA_BAMBOO,
    NINJA_DAGGER,
    OIL,
    SKILL_BOMB_SET,
    GOT_QUESTION_BOX,
    WALK_QUESTION_BOX,
    USE_HEART,
    TITLE,
    READY_GO,
    STAGE_CLEAR,
    STAGE_FAILED,
    /// <summary>
    /// These three cat foot sounds also hold consecutive values.
    /// </summary>
    CLEAR_CAT_FOOT_1,
    CLEAR_CAT_FOOT_2,
    CLEAR_CAT_FOOT_3,
    LOADING,
    COWBOY,
    COWBOY_SHOT,  
}
