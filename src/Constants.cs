using UnityEngine;

/// <summary>
/// Game-wide rule values, prefab paths and ids. The stage and character rules below are tied to
/// the counts written into the code (10 stage buttons a page, a hidden character at stage 5 and
/// every 15th stage, one timer key per unlock slot).
/// </summary>
public static class Constants
{
    // Stages
    public const int MAX_STAGE_COUNT = 10;                 // stage buttons on one map page
    public const int MAX_MAP_PAGE_COUNT = 30;              // 300 stages in all

    // Hearts and gifts
    public const int MAX_HEART_COUNT = 5;
    public const int MAX_PRESENT_COUNT = 5;                // gift boxes in the daily gift popup

    // Characters: 0 is the starting one, 1 is found at stage 5, n >= 2 at stage 15 * (n - 1).
    public const int MAX_CHARACTER_COUNT = 21;
    public const int MAX_FLUID_NEKO_COUNT = 21;            // one menu slot per character
    public const int MAX_USED_CHARACTER_COUNT = 3;
    public const int MAX_UNLOCK_SLOT_COUNT = 3;
    public static readonly int[] OPEN_SLOT_STAR_COUNT = { 15, 150, 300 };

    // Last cleared stage from which the in-game items open: rainbow bomb, water cannon, colour
    // bomb. Each item's tutorial runs on the stage after (26, 36, 48).
    public const int ITEM_READY_STAGE_1 = 25;
    public const int ITEM_READY_STAGE_2 = 35;
    public const int ITEM_READY_STAGE_3 = 47;

    // Screen and look
    public const bool IPHONE_X = false;
    public const float LOGO_DURATION = 2.0f;               // seconds
    public static readonly Color LOCK_COLOR = new Color(0.2f, 0.2f, 0.2f, 1f);

    public const string PUBLISER_NAME = "Publisher";
    public const string TITLE_ANIMATION_PATH = "Title.mp4";

    // Achievements
    public const string ACHIEVEMENTS_1 = GPGSIds.achievement;
    public const string ACHIEVEMENTS_2 = GPGSIds.achievement_2;
    public const string ACHIEVEMENTS_3 = GPGSIds.achievement_3;
    public const string ACHIEVEMENTS_4 = GPGSIds.achievement_4;
    public const string ACHIEVEMENTS_5 = GPGSIds.achievement_5;
    public const string ACHIEVEMENTS_6 = GPGSIds.achievement_6;
    public const string ACHIEVEMENTS_7 = GPGSIds.achievement_7;

    // Prefabs (Resources paths)
    public const string MAP_TYPE_A = "Prefabs/Map/Map_Type_A";
    public const string MAP_TYPE_B = "Prefabs/Map/Map_Type_B";
    public const string SPRITE_MANAGER_PATH = "Prefabs/MenuSpriteManager";
    public const string AUDIO_PLAY_MANAGER_PATH = "Prefabs/AudioPlayManager";
    public const string LOADING_PATH = "Prefabs/Loading";
    public const string SETTING_PATH = "Prefabs/Setting";
    public const string HOW_TO_PLAY_PATH = "Prefabs/HowToPlay";
    public const string CHARACTER_ITEM_PATH = "Prefabs/CharacterItem";
    public const string STAGE_CLEAR_FX_PATH = "Prefabs/Fx/Fx_StageClear";
    public const string FX_HEART_USE_PATH = "Prefabs/Fx/Fx_HeartUse";
    public const string POPUP_DEFAULT_PATH = "Prefabs/Popup/Popup_Default";
    public const string POPUP_ANIMATION_PATH = "Prefabs/Popup/Popup_Animation";
    public const string POPUP_GET_ITEM_PATH = "Prefabs/Popup/Popup_GetItem";
    public const string POPUP_BUY_PLUS_BALL_PATH = "Prefabs/Popup/Popup_BuyPlusBall";
    public const string POPUP_BUY_BOMB_PATH = "Prefabs/Popup/Popup_BuyBomb";
    public const string POPUP_BUY_GUIDE_PATH = "Prefabs/Popup/Popup_BuyGuide";
    public const string POPUP_BUY_HEART_PATH = "Prefabs/Popup/Popup_BuyHeart";
    public const string POPUP_ADS_PRESENT_PATH = "Prefabs/Popup/Popup_AdsPresent";
    public const string POPUP_SUCCESS_PLAY_ADS_PATH = "Prefabs/Popup/Popup_SuccessPlayAds";
    public const string POPUP_CLEAR_GIFT_BOX_PATH = "Prefabs/Popup/Popup_ClearGiftBox";
    public const string POPUP_LANGUAGE_PATH = "Prefabs/Popup/Popup_Language";
    public const string POPUP_STAGE_START_PATH = "Prefabs/Popup/Popup_StageStart";
    public const string POPUP_NEKO_PATH = "Prefabs/Popup/Popup_Neko";
    public const string POPUP_NEKO_INFO_PATH = "Prefabs/Popup/Popup_NekoInfo";
    public const string POPUP_LOCK_NEKO_INFO_PATH = "Prefabs/Popup/Popup_LockNekoInfo";
    public const string POPUP_CHANGE_NEKO_PATH = "Prefabs/Popup/Popup_ChangeNeko";
}
