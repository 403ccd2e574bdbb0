/*
 * Persists named settings and counters in PlayerPrefs, using each DefineType member's name as its
 * key. Each member belongs to an int group or a string group, and SetDefine and GetDefine must
 * agree on that group. The setter expects a boxed int or a string. The getter returns a boxed int
 * (default 0) or a string (default empty), which callers cast back. Every write and every removal
 * is followed by PlayerPrefs.Save.
 */
using UnityEngine;

public class DefineManager
{
    private static DefineManager _instance = null;

    /// <summary>
    /// The class holds no fields of its own, so any instance reads and writes the same PlayerPrefs
    /// keys.
    /// </summary>
    public static DefineManager Instance()
    {
        if (_instance == null)
        {
            _instance = new DefineManager();
        }
        return _instance;
    }

    /// <summary>
    /// Keys come from type.ToString(), so renaming an enum member leaves its stored value under the
    /// old name.
    /// </summary>
    public void SetDefine(DefineType type, object data)
    {
        switch (type)
        {
            case DefineType.LOCAL_USER:
            case DefineType.REGIST_USER:
            case DefineType.TITLE_ANIMATION:
            case DefineType.SOUND_BGM:
            case DefineType.SOUND_SFX:
            case DefineType.LANGUAGE:
            case DefineType.PUSH:
            case DefineType.LOBBY_TUTORIAL:
            case DefineType.HEART_PAY:
            case DefineType.HEART_AD_COUNT:
            case DefineType.HEART:
            case DefineType.HEART_INFINITY:
            case DefineType.PLUS_BALL:
            case DefineType.START_BOMB:
            case DefineType.GUIDE:
            case DefineType.PLUS_BALL_AD_COUNT:
            case DefineType.START_BOMB_AD_COUNT:
            case DefineType.GUIDE_AD_COUNT:
            case DefineType.PLUS_BALL_5:
            case DefineType.RAINBOW_BOMB:
            case DefineType.WATER_CANNON:
            case DefineType.COLOR_BOMB:
            case DefineType.CURRENT_STAGE:
            case DefineType.LAST_STAGE:
            case DefineType.PRESENTS_COUNT:
            case DefineType.TV_DATE:
            case DefineType.TV_ITEM_1:
            case DefineType.TV_ITEM_2:
            case DefineType.TV_ITEM_3:
            case DefineType.ANNOUNCEMENT_ONCE:
            case DefineType.HAPPY_BIRTHDAY:
            case DefineType.FIRST_ITEM_READY_STAGE_1:
            case DefineType.FIRST_ITEM_READY_STAGE_2:
            case DefineType.FIRST_ITEM_READY_STAGE_3:
            case DefineType.NEKO_NOTI_COUNT:
            case DefineType.ADD_BONUS_COLORBOMB_ONE:
                // data must be a boxed int; SetDefine(DefineType.HEART, 5) works, but passing 5L
                // throws InvalidCastException when it is unboxed.
                PlayerPrefs.SetInt(type.ToString(), (int)data);
                break;
            case DefineType.USER_ID:
            case DefineType.LANGUAGE_STRING:
            case DefineType.HEART_AD_RESET_DATE:
            case DefineType.HEART_TIME:
            case DefineType.HEART_INFINITY_TIME:
            case DefineType.PLUS_BALL_AD_RESET_DATE:
            case DefineType.START_BOMB_AD_RESET_DATE:
            case DefineType.GUIDE_AD_RESET_DATE:
            case DefineType.CLEAR_STAGE:
            case DefineType.CLEAR_STAR:
            case DefineType.CLEAR_SCORE:
            case DefineType.CHARACTER:
            case DefineType.USED_CHARACTER:
            case DefineType.UNLOCK_SLOT:
            case DefineType.SLOT_TIMER_1:
            case DefineType.SLOT_TIMER_2:
            case DefineType.SLOT_TIMER_3:
            case DefineType.PRESENTS_RESET_DATE:
            case DefineType.ANNOUNCEMENT_DATE:
                // The caller chooses the text format of dates, timers and lists; data that is not
                // a string becomes null through the as cast.
                PlayerPrefs.SetString(type.ToString(), data as string);
                break;
            // A member in neither group stores nothing, but Save still runs.
            default:
                break;
        }
        PlayerPrefs.Save();
    }

    public object GetDefine(DefineType type)
    {
        switch (type)
        {
            case DefineType.LOCAL_USER:
            case DefineType.REGIST_USER:
            case DefineType.TITLE_ANIMATION:
            case DefineType.SOUND_BGM:
            case DefineType.SOUND_SFX:
            case DefineType.LANGUAGE:
            case DefineType.PUSH:
            case DefineType.LOBBY_TUTORIAL:
            case DefineType.HEART_PAY:
            case DefineType.HEART_AD_COUNT:
            case DefineType.HEART:
            case DefineType.HEART_INFINITY:
            case DefineType.PLUS_BALL:
            case DefineType.START_BOMB:
            case DefineType.GUIDE:
            case DefineType.PLUS_BALL_AD_COUNT:
            case DefineType.START_BOMB_AD_COUNT:
            case DefineType.GUIDE_AD_COUNT:
            case DefineType.PLUS_BALL_5:
            case DefineType.RAINBOW_BOMB:
            case DefineType.WATER_CANNON:
            case DefineType.COLOR_BOMB:
            case DefineType.CURRENT_STAGE:
            case DefineType.LAST_STAGE:
            case DefineType.PRESENTS_COUNT:
            case DefineType.TV_DATE:
            case DefineType.TV_ITEM_1:
            case DefineType.TV_ITEM_2:
            case DefineType.TV_ITEM_3:
            case DefineType.ANNOUNCEMENT_ONCE:
            case DefineType.HAPPY_BIRTHDAY:
            case DefineType.FIRST_ITEM_READY_STAGE_1:
            case DefineType.FIRST_ITEM_READY_STAGE_2:
            case DefineType.FIRST_ITEM_READY_STAGE_3:
            case DefineType.NEKO_NOTI_COUNT:
            case DefineType.ADD_BONUS_COLORBOMB_ONE:
                // An unset key also reads as 0, so IsDefine is needed to tell an unset value from
                // a stored zero.
                return PlayerPrefs.GetInt(type.ToString(), 0);
            // This key is written through SetDefine's string group but read separately here, so an
            // unset key gets a language default instead of empty.
            case DefineType.LANGUAGE_STRING:
                return PlayerPrefs.GetString(type.ToString(), "日本語"); // 일본어가 기본
            case DefineType.USER_ID:
            case DefineType.HEART_AD_RESET_DATE:
            case DefineType.HEART_TIME:
            case DefineType.HEART_INFINITY_TIME:
            case DefineType.PLUS_BALL_AD_RESET_DATE:
            case DefineType.START_BOMB_AD_RESET_DATE:
            case DefineType.GUIDE_AD_RESET_DATE:
            case DefineType.CLEAR_STAGE:
            case DefineType.CLEAR_STAR:
            case DefineType.CLEAR_SCORE:
            case DefineType.CHARACTER:
            case DefineType.USED_CHARACTER:
            case DefineType.UNLOCK_SLOT:
            case DefineType.SLOT_TIMER_1:
            case DefineType.SLOT_TIMER_2:
            case DefineType.SLOT_TIMER_3:
            case DefineType.PRESENTS_RESET_DATE:
            case DefineType.ANNOUNCEMENT_DATE:
                return PlayerPrefs.GetString(type.ToString(), string.Empty);
            default:
                // Members outside both groups always read as boxed int 0.
                return 0;
        }
    }

    /// <summary>
    /// True once a key has been written, even if its value equals the getter's default.
    /// </summary>
    public bool IsDefine(DefineType type)
    {
        return PlayerPrefs.HasKey(type.ToString());
    }

    public void RemoveDefine(DefineType type)
    {
        do
        {
            // The loop body runs exactly once, and deleting only a present key keeps removal of an
            // absent key a no-op.
            if (this.IsDefine(type)) { PlayerPrefs.DeleteKey(type.ToString()); }
        } while (false);
        PlayerPrefs.Save();
    }

    public void RemoveAll()
    {
        // Wipes every PlayerPrefs key in the app, not just the DefineType ones, including
        // IsBgmMute and IsSfxMute written by AudioManager.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }
}
