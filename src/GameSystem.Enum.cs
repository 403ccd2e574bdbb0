/// <summary>
/// Names each piece of player and app state the game keeps, from first run and sound settings
/// through hearts, items, stage progress, slots and dated rewards.
/// </summary>
public enum DefineType
{
    FIRST_RUN,
    USER_ID,
    LOCAL_USER,
    REGIST_USER,

    TITLE_ANIMATION,

    SOUND_BGM,
    SOUND_SFX,
    LANGUAGE,
    LANGUAGE_STRING,
    PUSH,

    LOBBY_TUTORIAL,

    FIRST_PAYMENT,

    HEART_PAY,
    HEART_AD_COUNT,
    HEART_AD_RESET_DATE,
    HEART,
    HEART_TIME,
    HEART_INFINITY,
    HEART_INFINITY_TIME,

    PLUS_BALL,
    START_BOMB,
    GUIDE,

    /// <summary>
    /// A count and its reset date come in pairs, one pair for each of the three items above.
    /// </summary>
    PLUS_BALL_AD_COUNT,
    PLUS_BALL_AD_RESET_DATE,
    START_BOMB_AD_COUNT,
    START_BOMB_AD_RESET_DATE,
    GUIDE_AD_COUNT,
    GUIDE_AD_RESET_DATE,

    PLUS_BALL_5,
    RAINBOW_BOMB,
    WATER_CANNON,
    COLOR_BOMB,

    CURRENT_STAGE,
    LAST_STAGE,
    CLEAR_STAGE,
    CLEAR_STAR,
    CLEAR_SCORE,

    CHARACTER,
    USED_CHARACTER,

    UNLOCK_SLOT,
    SLOT_TIMER_1,
    SLOT_TIMER_2,
    SLOT_TIMER_3,

    PRESENTS_COUNT,
    PRESENTS_RESET_DATE,
    TV_DATE,
    TV_ITEM_1,
    TV_ITEM_2,
    TV_ITEM_3,

    ANNOUNCEMENT_ONCE,
    ANNOUNCEMENT_DATE,

    HAPPY_BIRTHDAY,

    FIRST_ITEM_READY_STAGE_1,
    FIRST_ITEM_READY_STAGE_2,
    FIRST_ITEM_READY_STAGE_3,

    NEKO_NOTI_COUNT,
    /// <summary>
    /// Values number from zero in declaration order, so new entries belong at the end; inserting
    /// one earlier shifts every later value.
    /// </summary>
    ADD_BONUS_COLORBOMB_ONE,
}
