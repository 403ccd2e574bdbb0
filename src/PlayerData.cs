using System;
using System.Collections.Generic;

/// <summary>
/// The save state behind UserData._playerState, stored through DefineManager by UserData.Save.
/// The defaults are a new player's: full free hearts, no items, nothing cleared. Load replaces
/// every list, fitted to the stage, character and slot counts.
/// </summary>
public class PlayerData
{
    // Hearts
    public int Heart = Constants.MAX_HEART_COUNT;      // free hearts
    public int HeartPay = 0;                           // bought hearts
    public int heartAdCount = 0;                       // rewarded ads seen today
    public DateTime HeartTime = DateTime.Now;          // when the next free heart is due
    public bool isInfinityHeart = false;
    public DateTime infinityHeartTime = DateTime.Now;

    // Start items and their rewarded ads seen today
    public int PlusBall = 0;
    public int PlusBallAdCount = 0;
    public int StartBomb = 0;
    public int StartBombAdCount = 0;
    public int Guide = 0;
    public int GuideAdCount = 0;
    public int PlusBall_5 = 0;

    // In-game items
    public int RainbowBomb = 0;
    public int WaterCannon = 0;
    public int ColorBomb = 0;
    public bool IsAddColorBomb = false;

    // Stages: CurrentStage is 1-based, LastStage the 0-based index of the first stage not cleared.
    public int CurrentStage = 0;
    public int LastStage = 0;
    public List<bool> ClearStageList = new List<bool>();
    public List<int> ClearStarList = new List<int>();
    public List<int> ClearScoreList = new List<int>();

    // Characters and their slots (-1 is an empty slot)
    public List<bool> CharacterList = new List<bool>();
    public List<int> UsedCharacterList = new List<int>();
    public List<bool> UnlockSlotList = new List<bool>();
    public DateTime SlotTimer1 = DateTime.Now;
    public DateTime SlotTimer2 = DateTime.Now;
    public DateTime SlotTimer3 = DateTime.Now;

    // Daily gift boxes opened today
    public int PresentCount = 0;

    // Reservation (TV) gifts
    public bool IsReservationDate = false;
    public bool TV_Item1 = false;
    public bool TV_Item2 = false;
    public bool TV_Item3 = false;
}
