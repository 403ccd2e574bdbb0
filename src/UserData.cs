/*
 * Keeps one player-progress object alive across scenes and mirrors it to key/value storage through
 * DefineManager and PlayerPrefs. The Get accessor creates it on first use, and Awake then runs
 * Load, Save and Init in that order: Load copies stored keys into _playerState, Save writes every
 * field back, and Init builds the stage table from a JSON resource and a weighted pool of present
 * items. Public mutators change _playerState and then call Save, and many also push the new status
 * through ServerDataManager. Cleared stages, stars and scores are stored as comma-separated
 * strings padded to MAX_MAP_PAGE_COUNT * MAX_STAGE_COUNT entries. An Update loop checks about once
 * per second whether the daily ad and present counters should be reset.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using MinimalJson;
using System;
using System.Collections.Generic;
using System.Xml;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

public class UserData : MonoBehaviour {

    /// <summary>
    /// Lazily creates a GameObject named UserData carrying this component the first time it is
    /// read. Unity runs Awake inside AddComponent for an active object, so the first access has
    /// already done Load, Save and Init before it returns. DontDestroyOnLoad keeps the object and
    /// its state through scene changes.
    /// </summary>
    public static UserData Get
    {
        get
        {
            if(instance == null)
            {
                GameObject obj = new GameObject();
                obj.name = "UserData";
                instance = obj.AddComponent<UserData>();
                DontDestroyOnLoad(obj);
            }
            return instance;
        }
    }

    /// <summary>
    /// Returns the stored singleton without creating it, so it yields null while Get has never been
    /// read; instance is assigned only by Get.
    /// </summary>
    public UserData GetInstance()
    {
        return instance;
    }

    /// <summary>
    /// Load runs first so the following Save writes back loaded values rather than PlayerData
    /// defaults; that Save writes every key, so keys missing from storage now hold defaults, and
    /// Init then reads the TV keys that exist from this point on.
    /// </summary>
    void Awake()
    {
        NLOG.Nlog("UserData", "Awake", string.Empty);
        Load();
        Save();
        Init();
    }

    /// <summary>
    /// Runs once before the first Update. Activating PlayGamesPlatform with a default configuration
    /// makes it the active Social platform, which the achievement reports in SetClearNewStage and
    /// OpenSlot go through.
    /// </summary>
    void Start()
    {
        NLOG.Nlog("UserData", "Start", string.Empty);
        PushController.Get.Init();

        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
    }

    public void Init()
    {
        NLOG.Nlog("UserData", "Init", string.Empty);
        // Init replaces both of its lists instead of appending, so calling it again rebuilds them
        // from scratch.
        _stageDataList = new List<StageData>();
        // Each element of Resources/Map/mission must carry integer stageIndex, missionType and
        // shotCount plus an integer array missionCounts. Entries are kept in file order, so
        // GetStageData(i) returns the i-th element, not the one whose stageIndex is i.
        TextAsset asset = Resources.Load("Map/mission") as TextAsset;
        JsonArray array = JsonArray.readFrom(asset.ToString());

        for(int i = 0; i < array.size(); ++i)
        {
            int stage = array[i]["stageIndex"].asInt();
            // The number is cast straight to the enum with no range check, so an unlisted number
            // becomes an unnamed MISSION_TYPE value.
            MISSION_TYPE type = (MISSION_TYPE)array[i]["missionType"].asInt();
            int shotCount = array[i]["shotCount"].asInt();
            List<int> missionCounts = new List<int>();
            JsonArray countArray = array[i]["missionCounts"].asArray();
            for(int j = 0; j < countArray.size(); ++j)
                missionCounts.Add(countArray[j].asInt());

            StageData data = new StageData(stage, type, shotCount, missionCounts);
            _stageDataList.Add(data);
        }

        // TV Image
        if(DateTime.Now < DateTime.Parse("2018-02-01 00:00:00"))
            _playerState.IsReservationDate = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_DATE).ToString()) == 0 ? false : true;
        else
        {
            // Before a fixed cutoff moment the reservation flag comes from the stored TV_DATE
            // value; from the cutoff on it is forced true and 1 is written back, so the next Load
            // reads true as well. IsReservationDate repeats the same test.
            _playerState.IsReservationDate = true;
            DefineManager.Instance().SetDefine(DefineType.TV_DATE, 1);
        }


        // Only while the reservation flag is false are the three TV item flags re-read from
        // storage; once it is true they keep what Load read.
        if(_playerState.IsReservationDate == false)
        {
            _playerState.TV_Item1 = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_ITEM_1).ToString()) == 0 ? false : true; ;
            _playerState.TV_Item2 = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_ITEM_2).ToString()) == 0 ? false : true; ;
            _playerState.TV_Item3 = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_ITEM_3).ToString()) == 0 ? false : true; ;
        }
        
        // Builds a weighted pool: GetPresentItem picks a random index, so each entry's share of
        // the list is its chance. Block sizes: hearts 138 + 50 + 10 = 198; start-item triples 50 +
        // 25 + 5 passes add 240 (running total 438); PLUS_BALL_5 20 + 15 + 3 brings it to 476;
        // bomb triples 20 + 15 + 3 passes add 114, for 590 in all. Order matters because
        // GetPresentItem draws from fixed-length prefixes of this list.
        _presentItemType = new List<PresentItemType>();
        // 1 stage
        for (int i = 0; i < 138; ++i)
        {
            // This block passes 1 as the second value and the next two pass 2 and 3; the same 1,
            // 2, 3 split repeats for every item type that follows.
            PresentItemType type = new PresentItemType(ITEM_TYPE.HEART, 1);
            _presentItemType.Add(type);
        }
        // 2 stage
        for (int i = 0; i < 50; ++i)
        {
            PresentItemType type = new PresentItemType(ITEM_TYPE.HEART, 2);
            _presentItemType.Add(type);
        }
        // 3 stage
        for(int i = 0; i < 10; ++i)
        {
            PresentItemType type = new PresentItemType(ITEM_TYPE.HEART, 3);
            _presentItemType.Add(type);
        }

        // Each pass adds one entry for each of the three start items, so 50 passes add 150
        // entries.
        for(int i = 0; i < 50; ++i)
        {
            PresentItemType type1 = new PresentItemType(ITEM_TYPE.PLUS_BALL, 1);
            PresentItemType type2 = new PresentItemType(ITEM_TYPE.START_BOMB, 1);
            PresentItemType type3 = new PresentItemType(ITEM_TYPE.GUIDE, 1);

            _presentItemType.Add(type1);
            _presentItemType.Add(type2);
            _presentItemType.Add(type3);
        }
        for(int i = 0; i < 25; ++i)
        {
            PresentItemType type1 = new PresentItemType(ITEM_TYPE.PLUS_BALL, 2);
            PresentItemType type2 = new PresentItemType(ITEM_TYPE.START_BOMB, 2);
            PresentItemType type3 = new PresentItemType(ITEM_TYPE.GUIDE, 2);

            _presentItemType.Add(type1);
            _presentItemType.Add(type2);
            _presentItemType.Add(type3);
        }
        for(int i = 0; i < 5; ++i)
        {
            PresentItemType type1 = new PresentItemType(ITEM_TYPE.PLUS_BALL, 3);
            PresentItemType type2 = new PresentItemType(ITEM_TYPE.START_BOMB, 3);
            PresentItemType type3 = new PresentItemType(ITEM_TYPE.GUIDE, 3);

            _presentItemType.Add(type1);
            _presentItemType.Add(type2);
            _presentItemType.Add(type3);
        }

        // PLUS_BALL_5 entries occupy indices 438 to 475.
        for(int i = 0; i < 20; ++i)
        {
            PresentItemType type = new PresentItemType(ITEM_TYPE.PLUS_BALL_5, 1);
            _presentItemType.Add(type);
        }
        for(int i = 0; i < 15; ++i)
        {
            PresentItemType type = new PresentItemType(ITEM_TYPE.PLUS_BALL_5, 2);
            _presentItemType.Add(type);
        }
        for(int i = 0; i < 3; ++i)
        {
            PresentItemType type = new PresentItemType(ITEM_TYPE.PLUS_BALL_5, 3);
            _presentItemType.Add(type);
        }

        // These bomb triples fill indices 476 to 589, the tail of the list, so the narrower draws
        // in GetPresentItem reach only part of them.
        for(int i = 0; i < 20; ++i)
        {
            PresentItemType type1 = new PresentItemType(ITEM_TYPE.COLOR_BOMB, 1);
            PresentItemType type2 = new PresentItemType(ITEM_TYPE.WATER_CANNON, 1);
            PresentItemType type3 = new PresentItemType(ITEM_TYPE.RAINBOW_BOMB, 1);

            _presentItemType.Add(type1);
            _presentItemType.Add(type2);
            _presentItemType.Add(type3);
        }
        for(int i = 0; i < 15; ++i)
        {
            PresentItemType type1 = new PresentItemType(ITEM_TYPE.COLOR_BOMB, 2);
            PresentItemType type2 = new PresentItemType(ITEM_TYPE.WATER_CANNON, 2);
            PresentItemType type3 = new PresentItemType(ITEM_TYPE.RAINBOW_BOMB, 2);

            _presentItemType.Add(type1);
            _presentItemType.Add(type2);
            _presentItemType.Add(type3);

        }
        for(int i = 0; i < 3; ++i)
        {
            PresentItemType type1 = new PresentItemType(ITEM_TYPE.COLOR_BOMB, 3);
            PresentItemType type2 = new PresentItemType(ITEM_TYPE.WATER_CANNON, 3);
            PresentItemType type3 = new PresentItemType(ITEM_TYPE.RAINBOW_BOMB, 3);

            _presentItemType.Add(type1);
            _presentItemType.Add(type2);
            _presentItemType.Add(type3);
        }
    }
    
    /// <summary>
    /// Tests the cached _userId that Load or SetUserId filled, not storage.
    /// </summary>
    public bool IsUserId()
    {
        // The text "Null" counts as no id, matching the fallback that GetUserId returns.
        if (string.IsNullOrEmpty(_userId) || _userId == "Null")
            return false;
        else return true;
    }

    /// <summary>
    /// Reads storage on every call instead of the cached _userId, returning the text Null when no
    /// USER_ID key exists.
    /// </summary>
    public string GetUserId()
    {
        if (DefineManager.Instance().IsDefine(DefineType.USER_ID))
            return DefineManager.Instance().GetDefine(DefineType.USER_ID).ToString();
        return "Null";
    }

    /// <summary>
    /// Updates the cached field and the stored key together, so IsUserId and GetUserId agree right
    /// away.
    /// </summary>
    public void SetUserId(string userId)
    {
        _userId = userId;
        DefineManager.Instance().SetDefine(DefineType.USER_ID, _userId);
        NLOG.Nlog("UserData", "SetUserId", userId);
    }

    /// <summary>
    /// Only the presence of the REGIST_USER key matters; its stored value is never read.
    /// </summary>
    public bool IsRegistUser()
    {
        if (DefineManager.Instance().IsDefine(DefineType.REGIST_USER))
        {
            NLOG.Nlog("UserData", "IsRegistUser", "Already Regist User Account");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Passing false deletes the key rather than storing 0, because IsRegistUser tests presence
    /// only.
    /// </summary>
    public void SetRegistUser(bool isRegist = true)
    {
        if (isRegist)
            DefineManager.Instance().SetDefine(DefineType.REGIST_USER, 1);
        else
            DefineManager.Instance().RemoveDefine(DefineType.REGIST_USER);
    }

    /// <summary>
    /// Rebuilds the character table from an XML resource chosen by the stored LANGUAGE value. Awake
    /// does not call it, so GetCharacterInfo returns the empty initial list until this has run.
    /// </summary>
    public void InitCharacterInfo()
    {
        int characterIndex = 0;
        _characterInfoList = new List<CharacterInfo>();

        XmlDocument doc = new XmlDocument();

        // If LANGUAGE matches none of the six branches, no XML is loaded and neko below is null.
        if (int.Parse(DefineManager.Instance().GetDefine(DefineType.LANGUAGE).ToString()) == (int)LANGUAGE.KOREAN)
        {
            TextAsset charAsset = Resources.Load("NEKO_INFO/Neko_Char_Data_kor") as TextAsset;
            doc.LoadXml(charAsset.text);
        }
        else if (int.Parse(DefineManager.Instance().GetDefine(DefineType.LANGUAGE).ToString()) == (int)LANGUAGE.JAPANES)
        {
            TextAsset charAsset = Resources.Load("NEKO_INFO/Neko_Char_Data_jpn") as TextAsset;
            doc.LoadXml(charAsset.text);
        }
        else if (int.Parse(DefineManager.Instance().GetDefine(DefineType.LANGUAGE).ToString()) == (int)LANGUAGE.CHINES_TRADITINAL)
        {
            TextAsset charAsset = Resources.Load("NEKO_INFO/Neko_Char_Data_chs_td") as TextAsset;
            doc.LoadXml(charAsset.text);
        }
        else if (int.Parse(DefineManager.Instance().GetDefine(DefineType.LANGUAGE).ToString()) == (int)LANGUAGE.ENGLISH)
        {
            TextAsset charAsset = Resources.Load("NEKO_INFO/Neko_Char_Data_eng") as TextAsset;
            doc.LoadXml(charAsset.text);
        }
        else if (int.Parse(DefineManager.Instance().GetDefine(DefineType.LANGUAGE).ToString()) == (int)LANGUAGE.SPANISH)
        {
            TextAsset charAsset = Resources.Load("NEKO_INFO/Neko_Char_Data_esp") as TextAsset;
            doc.LoadXml(charAsset.text);
        }
        else if (int.Parse(DefineManager.Instance().GetDefine(DefineType.LANGUAGE).ToString()) == (int)LANGUAGE.RUSIAN) //rus
        {
            TextAsset charAsset = Resources.Load("NEKO_INFO/Neko_Char_Data_rus") as TextAsset;
            doc.LoadXml(charAsset.text);
        }


        // Expects a root element NEKO whose child nodes are the characters; characterIndex follows
        // their order in the file, starting at 0.
        XmlNode neko = doc.SelectSingleNode("NEKO");

        foreach(XmlNode node in neko)
        {
            // Fields are read by position, not by element name: 0 name, 1 a flag, 2 item code, 3
            // item value, 4 grade, 5 bonus, 6 info text. A character node with fewer than seven
            // child nodes, or with a comment node among them, shifts or breaks this mapping.
            string name = node.ChildNodes[0].InnerText;
            // The flag is inverted: stored 0 gives isKind true and any other number gives false.
            bool isKind = int.Parse(node.ChildNodes[1].InnerText) == 0 ? true : false;
            ITEM_TYPE itemType;
            // Item code text "0" to "9" maps to the types below; any other text, such as "10",
            // falls through to UNLIMITE_60.
            if (node.ChildNodes[2].InnerText == "0")
                itemType = ITEM_TYPE.HEART;
            else if (node.ChildNodes[2].InnerText == "1")
                itemType = ITEM_TYPE.PLUS_BALL;
            else if (node.ChildNodes[2].InnerText == "2")
                itemType = ITEM_TYPE.START_BOMB;
            else if (node.ChildNodes[2].InnerText == "3")
                itemType = ITEM_TYPE.GUIDE;
            else if (node.ChildNodes[2].InnerText == "4")
                itemType = ITEM_TYPE.PLUS_BALL_5;
            else if (node.ChildNodes[2].InnerText == "5")
                itemType = ITEM_TYPE.RAINBOW_BOMB;
            else if (node.ChildNodes[2].InnerText == "6")
                itemType = ITEM_TYPE.WATER_CANNON;
            else if (node.ChildNodes[2].InnerText == "7")
                itemType = ITEM_TYPE.COLOR_BOMB;
            else if (node.ChildNodes[2].InnerText == "8")
                itemType = ITEM_TYPE.UNLIMITE_15;
            else if (node.ChildNodes[2].InnerText == "9")
                itemType = ITEM_TYPE.UNLIMITE_30;
            else
                itemType = ITEM_TYPE.UNLIMITE_60;

            // int.Parse throws on non-numeric text, which stops the build and leaves only the
            // characters added before it.
            int itemValue = int.Parse(node.ChildNodes[3].InnerText);

            int grade = int.Parse(node.ChildNodes[4].InnerText);

            int bonus = int.Parse(node.ChildNodes[5].InnerText);

            string info = node.ChildNodes[6].InnerText;

            CharacterInfo cInfo = new CharacterInfo(characterIndex, name, isKind, itemType, itemValue, grade, bonus, info);
            _characterInfoList.Add(cInfo);
            characterIndex++;
        }
    }

    /// <summary>
    /// Returns the live list, so a caller that edits it changes what GetCharacterInfo(index)
    /// returns.
    /// </summary>
    public List<CharacterInfo> GetCharacterInfo()
    {
        return _characterInfoList;
    }

    /// <summary>
    /// Zero-based position from InitCharacterInfo; an index outside the list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public CharacterInfo GetCharacterInfo(int index)
    {
        return _characterInfoList[index];
    }

    public List<StageData> GetStageData()
    {
        return _stageDataList;
    }

    /// <summary>
    /// Zero-based position in the mission file, not a lookup by the stageIndex field.
    /// </summary>
    public StageData GetStageData(int index)
    {
        return _stageDataList[index];
    }

    /// <summary>
    /// Copies stored values into _playerState key by key; keys read under an IsDefine test keep the
    /// PlayerData value when absent. Timestamps round-trip through DateTime.ToString in Save and
    /// DateTime.Parse here, both using the current culture.
    /// </summary>
    public void Load()
    {
        NLOG.Nlog("UserData", "Load", string.Empty);
        if(DefineManager.Instance().IsDefine(DefineType.USER_ID))
            _userId = DefineManager.Instance().GetDefine(DefineType.USER_ID).ToString();

        if(DefineManager.Instance().IsDefine(DefineType.HEART_PAY))
            _playerState.HeartPay = int.Parse(DefineManager.Instance().GetDefine(DefineType.HEART_PAY).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.HEART_AD_COUNT))
            _playerState.heartAdCount = int.Parse(DefineManager.Instance().GetDefine(DefineType.HEART_AD_COUNT).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.HEART))
            _playerState.Heart = int.Parse(DefineManager.Instance().GetDefine(DefineType.HEART).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.HEART_TIME))
            _playerState.HeartTime = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.HEART_TIME).ToString());
        // Any nonzero stored number reads as true for this and the other integer flags below.
        _playerState.isInfinityHeart = int.Parse(DefineManager.Instance().GetDefine(DefineType.HEART_INFINITY).ToString()) == 0 ? false : true;
        if (DefineManager.Instance().IsDefine(DefineType.HEART_INFINITY_TIME))
            _playerState.infinityHeartTime = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.HEART_INFINITY_TIME).ToString());

        if (DefineManager.Instance().IsDefine(DefineType.PLUS_BALL))
            _playerState.PlusBall = int.Parse(DefineManager.Instance().GetDefine(DefineType.PLUS_BALL).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.PLUS_BALL_AD_COUNT))
            _playerState.PlusBallAdCount = int.Parse(DefineManager.Instance().GetDefine(DefineType.PLUS_BALL_AD_COUNT).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.START_BOMB))
            _playerState.StartBomb = int.Parse(DefineManager.Instance().GetDefine(DefineType.START_BOMB).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.START_BOMB_AD_COUNT))
            _playerState.StartBombAdCount = int.Parse(DefineManager.Instance().GetDefine(DefineType.START_BOMB_AD_COUNT).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.GUIDE))
            _playerState.Guide = int.Parse(DefineManager.Instance().GetDefine(DefineType.GUIDE).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.GUIDE_AD_COUNT))
            _playerState.GuideAdCount = int.Parse(DefineManager.Instance().GetDefine(DefineType.GUIDE_AD_COUNT).ToString());

        if (DefineManager.Instance().IsDefine(DefineType.PLUS_BALL_5))
            _playerState.PlusBall_5 = int.Parse(DefineManager.Instance().GetDefine(DefineType.PLUS_BALL_5).ToString());

        if (DefineManager.Instance().IsDefine(DefineType.RAINBOW_BOMB))
            _playerState.RainbowBomb = int.Parse(DefineManager.Instance().GetDefine(DefineType.RAINBOW_BOMB).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.WATER_CANNON))
            _playerState.WaterCannon = int.Parse(DefineManager.Instance().GetDefine(DefineType.WATER_CANNON).ToString());
        if (DefineManager.Instance().IsDefine(DefineType.COLOR_BOMB))
            _playerState.ColorBomb = int.Parse(DefineManager.Instance().GetDefine(DefineType.COLOR_BOMB).ToString());

        // The stored LastStage is only a starting value; GetLastStageIndex later recomputes it
        // from the clear list.
        if (DefineManager.Instance().IsDefine(DefineType.LAST_STAGE))
            _playerState.LastStage = int.Parse(DefineManager.Instance().GetDefine(DefineType.LAST_STAGE).ToString());

        _playerState.IsReservationDate = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_DATE).ToString()) == 0 ? false : true;
        _playerState.TV_Item1 = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_ITEM_1).ToString()) == 0 ? false : true;
        _playerState.TV_Item2 = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_ITEM_2).ToString()) == 0 ? false : true;
        _playerState.TV_Item3 = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_ITEM_3).ToString()) == 0 ? false : true;
        // Each progress list is rebuilt with exactly MAX_STAGE_COUNT * MAX_MAP_PAGE_COUNT entries:
        // stored entries are copied, the rest padded, and extra stored entries dropped. Example
        // with a total of 4 and stored text "1,0": true, false, false, false.
        _playerState.ClearStageList = new List<bool>();

        if (DefineManager.Instance().IsDefine(DefineType.CLEAR_STAGE))
        {
            NLOG.Nlog("UserData", "Load", "CLEAR_STAGE : " + DefineManager.Instance().GetDefine(DefineType.CLEAR_STAGE).ToString());
            string[] entries = DefineManager.Instance().GetDefine(DefineType.CLEAR_STAGE).ToString().Split(',');
            for (int i = 0; i < Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT; ++i)
            {
                // Any text other than "1" reads as not cleared.
                if (i < entries.Length)
                    _playerState.ClearStageList.Add(entries[i] == "1" ? true : false);
                else
                    _playerState.ClearStageList.Add(false);
            }
        }
        else
        {
            for(int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
                _playerState.ClearStageList.Add(false);
        }

        // Same padding as the clear list, but each entry goes through int.Parse, so a blank or
        // non-numeric entry throws.
        _playerState.ClearStarList = new List<int>();
        if (DefineManager.Instance().IsDefine(DefineType.CLEAR_STAR))
        {
            NLOG.Nlog("UserData", "Load", "CLEAR_STAR : " + DefineManager.Instance().GetDefine(DefineType.CLEAR_STAR).ToString());
            string[] entries = DefineManager.Instance().GetDefine(DefineType.CLEAR_STAR).ToString().Split(',');
            for (int i = 0; i < Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT; ++i)
            {
                if (i < entries.Length)
                    _playerState.ClearStarList.Add(int.Parse(entries[i]));
                else
                    _playerState.ClearStarList.Add(0);
            }
        }
        else
        {
            for (int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
                _playerState.ClearStarList.Add(0);
        }

        // Scores follow the same copy-then-pad rule and the same int.Parse requirement as stars.
        _playerState.ClearScoreList = new List<int>();
        if(DefineManager.Instance().IsDefine(DefineType.CLEAR_SCORE))
        {
            NLOG.Nlog("UserData", "Load", "CLEAR_SCORE : " + DefineManager.Instance().GetDefine(DefineType.CLEAR_SCORE).ToString());
            string[] entries = DefineManager.Instance().GetDefine(DefineType.CLEAR_SCORE).ToString().Split(',');
            for(int i = 0; i < Constants.MAX_STAGE_COUNT * Constants.MAX_MAP_PAGE_COUNT; ++i)
            {
                if (i < entries.Length)
                    _playerState.ClearScoreList.Add(int.Parse(entries[i]));
                else
                    _playerState.ClearScoreList.Add(0);
            }
        }
        else
        {
            for(int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
                _playerState.ClearScoreList.Add(0);
        }

        // 마지막 스테이지 검색
        GetLastStageIndex();

        // Unlocked characters are derived from progress rather than read from the CHARACTER key
        // that Save writes. Entry 0 mirrors TV_Item3; LastStage below 5 opens nothing else, 5 to
        // 14 opens entry 1, and from 15 on LastStage / 15 + 1 entries open. Example: LastStage 32
        // gives 32 / 15 + 1 = 3, so entries 1 to 3 are true. This must follow GetLastStageIndex so
        // LastStage reflects the clear list.
        _playerState.CharacterList = new List<bool>();
        if (_playerState.LastStage < 5)
        {
            _playerState.CharacterList.Add(_playerState.TV_Item3);
            for (int i = 1; i < Constants.MAX_CHARACTER_COUNT; ++i)
                _playerState.CharacterList.Add(false);
        }
        else if (_playerState.LastStage < 15)
        {
            _playerState.CharacterList.Add(_playerState.TV_Item3);
            for (int i = 1; i < Constants.MAX_CHARACTER_COUNT; ++i)
                _playerState.CharacterList.Add(i == 1);
        }
        else
        {
            _playerState.CharacterList.Add(_playerState.TV_Item3);
            int count = (_playerState.LastStage / 15) + 1;
            for (int i = 1; i < Constants.MAX_CHARACTER_COUNT; ++i)
                _playerState.CharacterList.Add(i <= count ? true : false);
        }
       
        // The used-character list takes the stored length as it is, with no padding; with no key
        // it gets MAX_USED_CHARACTER_COUNT entries of -1. SetPlayerStatus writes positions 0 to 2,
        // so it needs at least three entries.
        _playerState.UsedCharacterList = new List<int>();
        if (DefineManager.Instance().IsDefine(DefineType.USED_CHARACTER))
        {
            string[] entries = DefineManager.Instance().GetDefine(DefineType.USED_CHARACTER).ToString().Split(',');
            for(int i = 0; i < entries.Length; ++i)
            {
                _playerState.UsedCharacterList.Add(int.Parse(entries[i]));
            }
        }
        else
        {
            for (int i = 0; i < Constants.MAX_USED_CHARACTER_COUNT; ++i)
                _playerState.UsedCharacterList.Add(-1);
        }

        // Unlock slots likewise keep the stored length; with no key they get MAX_UNLOCK_SLOT_COUNT
        // closed entries.
        _playerState.UnlockSlotList = new List<bool>();
        if(DefineManager.Instance().IsDefine(DefineType.UNLOCK_SLOT))
        {
            string[] entries = DefineManager.Instance().GetDefine(DefineType.UNLOCK_SLOT).ToString().Split(',');
           
            for (int i = 0; i < entries.Length; ++i)
            {
                _playerState.UnlockSlotList.Add(entries[i] == "1" ? true : false);
            }
        }
        else
        {
            for (int i = 0; i < Constants.MAX_UNLOCK_SLOT_COUNT; ++i)
                _playerState.UnlockSlotList.Add(false);
        }

        // Slot timers, like HEART_TIME, keep the PlayerData defaults when their keys are absent.
        if(DefineManager.Instance().IsDefine(DefineType.SLOT_TIMER_1))
        {
            _playerState.SlotTimer1 = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.SLOT_TIMER_1).ToString());
        }
        if (DefineManager.Instance().IsDefine(DefineType.SLOT_TIMER_2))
        {
            _playerState.SlotTimer2 = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.SLOT_TIMER_2).ToString());
        }
        if (DefineManager.Instance().IsDefine(DefineType.SLOT_TIMER_3))
        {
            _playerState.SlotTimer3 = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.SLOT_TIMER_3).ToString());
        }

        if(DefineManager.Instance().IsDefine(DefineType.PRESENTS_COUNT))
        {
            _playerState.PresentCount = int.Parse(DefineManager.Instance().GetDefine(DefineType.PRESENTS_COUNT).ToString());
        }

        // A missing key means the one-time color bomb bonus has not been given.
        if (DefineManager.Instance().IsDefine(DefineType.ADD_BONUS_COLORBOMB_ONE))
        {
            _playerState.IsAddColorBomb = int.Parse(DefineManager.Instance().GetDefine(DefineType.ADD_BONUS_COLORBOMB_ONE).ToString()) == 0 ? false : true;
        }
        else
            _playerState.IsAddColorBomb = false;
        NLOG.Nlog("UserData", "Load", "End");
    }

    /// <summary>
    /// Writes every field of _playerState to storage and ends with PlayerPrefs.Save, which writes
    /// modified preferences to disk. Most mutators call this after a single change, so each change
    /// rewrites all keys.
    /// </summary>
    public void Save()
    {
        NLOG.Nlog("UserData", "Save", string.Empty);
        DefineManager.Instance().SetDefine(DefineType.HEART_PAY, _playerState.HeartPay);
        DefineManager.Instance().SetDefine(DefineType.HEART_AD_COUNT, _playerState.heartAdCount);

        DefineManager.Instance().SetDefine(DefineType.HEART, _playerState.Heart);
        DefineManager.Instance().SetDefine(DefineType.HEART_TIME, _playerState.HeartTime.ToString());
        DefineManager.Instance().SetDefine(DefineType.HEART_INFINITY, _playerState.isInfinityHeart ? 1 : 0);
        DefineManager.Instance().SetDefine(DefineType.HEART_INFINITY_TIME, _playerState.infinityHeartTime.ToString());

        DefineManager.Instance().SetDefine(DefineType.PLUS_BALL, _playerState.PlusBall);
        DefineManager.Instance().SetDefine(DefineType.START_BOMB, _playerState.StartBomb);
        DefineManager.Instance().SetDefine(DefineType.GUIDE, _playerState.Guide);

        // ad count
        DefineManager.Instance().SetDefine(DefineType.PLUS_BALL_AD_COUNT, _playerState.PlusBallAdCount);
        DefineManager.Instance().SetDefine(DefineType.START_BOMB_AD_COUNT, _playerState.StartBombAdCount);
        DefineManager.Instance().SetDefine(DefineType.GUIDE_AD_COUNT, _playerState.GuideAdCount);

        DefineManager.Instance().SetDefine(DefineType.PLUS_BALL_5, _playerState.PlusBall_5);

        DefineManager.Instance().SetDefine(DefineType.RAINBOW_BOMB, _playerState.RainbowBomb);
        DefineManager.Instance().SetDefine(DefineType.WATER_CANNON, _playerState.WaterCannon);
        DefineManager.Instance().SetDefine(DefineType.COLOR_BOMB, _playerState.ColorBomb);

        // CurrentStage
        DefineManager.Instance().SetDefine(DefineType.CURRENT_STAGE, _playerState.CurrentStage);
        DefineManager.Instance().SetDefine(DefineType.LAST_STAGE, _playerState.LastStage);

        // Clear Stage
        string clearStage = string.Empty;
        // Serializes the clear list as comma-separated 1 and 0 padded to the full stage count;
        // with a total of 4 and list true, false the text is "1,0,0,0". The comma test uses the
        // fixed total, so the text has total - 1 commas whatever the list length.
        for(int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
        {
            if (i < _playerState.ClearStageList.Count)
                clearStage += (_playerState.ClearStageList[i] == false ? 0 : 1);
            else
                clearStage += "0";

            if (i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT - 1)
                clearStage += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.CLEAR_STAGE, clearStage);

        // Clear Star
        string clearStar = string.Empty;
        for(int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
        {
            if (i < _playerState.ClearStarList.Count)
                clearStar += _playerState.ClearStarList[i];
            else
                clearStar += "0";

            if (i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT - 1)
                clearStar += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.CLEAR_STAR, clearStar);

        
        // Clear Score
        string clearScore = string.Empty;
        for(int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
        {
            if (i < _playerState.ClearScoreList.Count)
                clearScore += _playerState.ClearScoreList[i];
            else
                clearScore += "0";

            if (i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT - 1)
                clearScore += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.CLEAR_SCORE, clearScore);

        // Character
        string character = string.Empty;
        // The comma test here uses the list's own Count rather than MAX_CHARACTER_COUNT; when the
        // list is exactly MAX_CHARACTER_COUNT long, as Load and InitCharacterList build it, the
        // output has the same comma-separated 1 and 0 form.
        for(int i = 0; i < Constants.MAX_CHARACTER_COUNT; ++i)
        {
            if (i < _playerState.CharacterList.Count)
                character += (_playerState.CharacterList[i] == false ? 0 : 1);
            else
                character += "0";

            if (i < _playerState.CharacterList.Count - 1)
                character += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.CHARACTER, character);

        // Used Character
        string usedCharacter = string.Empty;
        // Used characters and unlock slots are written at their current length without padding,
        // matching how Load reads them back.
        for(int i = 0; i < _playerState.UsedCharacterList.Count; ++i)
        {
            usedCharacter += _playerState.UsedCharacterList[i].ToString();

            if (i < _playerState.UsedCharacterList.Count - 1)
                usedCharacter += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.USED_CHARACTER, usedCharacter);

        // Unlock Slot
        string unlockSlot = string.Empty;
        for(int i = 0; i < _playerState.UnlockSlotList.Count; ++i)
        {
            unlockSlot += _playerState.UnlockSlotList[i] == false ? 0 : 1;

            if (i < _playerState.UnlockSlotList.Count - 1)
                unlockSlot += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.UNLOCK_SLOT, unlockSlot);

        // Slot timers are stored as culture-formatted text and parsed back by Load with
        // DateTime.Parse.
        DefineManager.Instance().SetDefine(DefineType.SLOT_TIMER_1, _playerState.SlotTimer1.ToString());
        DefineManager.Instance().SetDefine(DefineType.SLOT_TIMER_2, _playerState.SlotTimer2.ToString());
        DefineManager.Instance().SetDefine(DefineType.SLOT_TIMER_3, _playerState.SlotTimer3.ToString());

        DefineManager.Instance().SetDefine(DefineType.PRESENTS_COUNT, _playerState.PresentCount);

        // TV Item
        DefineManager.Instance().SetDefine(DefineType.TV_DATE, _playerState.IsReservationDate ? 1 : 0);
        DefineManager.Instance().SetDefine(DefineType.TV_ITEM_1, _playerState.TV_Item1 ? 1 : 0);
        DefineManager.Instance().SetDefine(DefineType.TV_ITEM_2, _playerState.TV_Item2 ? 1 : 0);
        DefineManager.Instance().SetDefine(DefineType.TV_ITEM_3, _playerState.TV_Item3 ? 1 : 0);

        // AddBonus
        DefineManager.Instance().SetDefine(DefineType.ADD_BONUS_COLORBOMB_ONE, _playerState.IsAddColorBomb ? 1 : 0);

        PlayerPrefs.Save();
        NLOG.Nlog("UserData", "Save", "End");
    }

    public bool GetClearNewStage()
    {
        return _isClearNewStage;
    }

    /// <summary>
    /// Besides setting the flag, reports ACHIEVEMENTS_3 at 100 percent when the current stage
    /// index, not the stage just cleared, is 5 or more. The PlayerPrefs key is written only in the
    /// success callback, so an unauthenticated or failed report is tried again on the next call,
    /// and once the key exists no report is made.
    /// </summary>
    public void SetClearNewStage(bool isClearNewStage)
    {
        _isClearNewStage = isClearNewStage;

        if (GetCurrentStageIndex() >= 5)
        {
            if (!PlayerPrefs.HasKey(Constants.ACHIEVEMENTS_3))
            {
                if (Social.localUser.authenticated == true)
                {
                    Social.ReportProgress(Constants.ACHIEVEMENTS_3, 100.0, (bool success) =>
                    {
                        if (success == true)
                        {
                            PlayerPrefs.SetInt(Constants.ACHIEVEMENTS_3, 1);
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// prevStarCount keeps the best star count from before this clear, for GetClearPrevStar; both
    /// values stay until the next call.
    /// </summary>
    public void SetClearNewStar(bool isClearNewStar, int prevStarCount = 0)
    {
        _prevStarCount = prevStarCount;
        _isClearNewStar = isClearNewStar;
    }

    public bool GetClearNewStar()
    {
        return _isClearNewStar;
    }

    public int GetClearPrevStar()
    {
        return _prevStarCount;
    }

    public bool GetRetry()
    {
        return _isRetry;
    }

    public int GetRetryStageIndex()
    {
        return _retryStageIndex;
    }

    /// <summary>
    /// Stores which stage to retry together with the flag; both stay until the next call.
    /// </summary>
    public void SetRetry(bool isRetry, int stageIndex)
    {
        _isRetry = isRetry;
        _retryStageIndex = stageIndex;
    }

    /// <summary>
    /// Returns the live PlayerData; changes made through it are kept in memory and stored on the
    /// next Save.
    /// </summary>
    public PlayerData GetPlayerData()
    {
        return _playerState;
    }

    /// <summary>
    /// heart fills HeartPay and heartFree fills Heart. Each SetUsedCharacter call saves on its own,
    /// so with the final Save this writes storage four times.
    /// </summary>
    public void SetPlayerStatus(int heart, int heartFree, int plusBall, int startBomb, int guide, int rainbow, int water, int color,
        int slot1, int slot2, int slot3, bool tv_1, bool tv_2, bool tv_3, bool first_payment, bool isAddColorBomb)
    {
        _playerState.Heart = heartFree;
        _playerState.HeartPay = heart;
        _playerState.PlusBall = plusBall;
        _playerState.StartBomb = startBomb;
        _playerState.Guide = guide;
        _playerState.RainbowBomb = rainbow;
        _playerState.WaterCannon = water;
        _playerState.ColorBomb = color;

        SetUsedCharacter(0, slot1);
        SetUsedCharacter(1, slot2);
        SetUsedCharacter(2, slot3);

        _playerState.TV_Item1 = tv_1;
        _playerState.TV_Item2 = tv_2;
        _playerState.TV_Item3 = tv_3;

        _playerState.IsAddColorBomb = isAddColorBomb;
        DefineManager.Instance().SetDefine(DefineType.ADD_BONUS_COLORBOMB_ONE, _playerState.IsAddColorBomb ? 1 : 0);

        // Stored directly in PlayerPrefs under the enum's name rather than through DefineManager.
        PlayerPrefs.SetInt(DefineType.FIRST_PAYMENT.ToString(), first_payment ? 1 : 0);

        Save();
    }

    /// <summary>
    /// Takes the caller's three lists by reference: the old lists are emptied first, which also
    /// empties them for anyone still holding them, and later edits by the caller show up here. The
    /// new lists are not padded. SetLastStageIndex recomputes LastStage and saves everything, then
    /// SaveStageData writes the stage keys again.
    /// </summary>
    public void SetPlayerStage(List<bool> clear, List<int> star, List<int> score)
    {
        _playerState.ClearStageList.Clear();
        _playerState.ClearStarList.Clear();
        _playerState.ClearScoreList.Clear();

        _playerState.ClearStageList = clear;
        _playerState.ClearStarList = star;
        _playerState.ClearScoreList = score;

        SetLastStageIndex();

        SaveStageData();
    }

    /// <summary>
    /// Writes only the three stage keys, padded to the full stage count the same way Save does; it
    /// does not call PlayerPrefs.Save.
    /// </summary>
    void SaveStageData()
    {
        string clearStage = string.Empty;
        for (int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
        {
            if (i < _playerState.ClearStageList.Count)
                clearStage += (_playerState.ClearStageList[i] == false ? 0 : 1);
            else
                clearStage += "0";

            if (i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT - 1)
                clearStage += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.CLEAR_STAGE, clearStage);

        // Clear Star
        string clearStar = string.Empty;
        for (int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
        {
            if (i < _playerState.ClearStarList.Count)
                clearStar += _playerState.ClearStarList[i];
            else
                clearStar += "0";

            if (i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT - 1)
                clearStar += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.CLEAR_STAR, clearStar);


        // Clear Score
        string clearScore = string.Empty;
        for (int i = 0; i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT; ++i)
        {
            if (i < _playerState.ClearScoreList.Count)
                clearScore += _playerState.ClearScoreList[i];
            else
                clearScore += "0";

            if (i < Constants.MAX_MAP_PAGE_COUNT * Constants.MAX_STAGE_COUNT - 1)
                clearScore += ",";
        }
        DefineManager.Instance().SetDefine(DefineType.CLEAR_SCORE, clearScore);
    }

    /// <summary>
    /// Tests only whether the key exists; the stored 1 or 0 is not read.
    /// </summary>
    public bool GetFirstPayment()
    {
        if (PlayerPrefs.HasKey(DefineType.FIRST_PAYMENT.ToString()))
            return true;
        return false;
    }

    public int GetHeartAdCount()
    {
        return _playerState.heartAdCount;
    }

    /// <summary>
    /// The first increment after a reset stores today's date, which CheckResetDate uses to zero the
    /// count on a later day. The count caps at 5: at 5 the pre-increment gives 6 and Mathf.Min
    /// brings it back to 5.
    /// </summary>
    public void AddHeartAdCount()
    {
        if (_playerState.heartAdCount == 0)
            DefineManager.Instance().SetDefine(DefineType.HEART_AD_RESET_DATE, DateTime.Today.ToString());

        _playerState.heartAdCount = Mathf.Min(5, ++_playerState.heartAdCount);
        Save();
    }

    public bool GetInfinityHeart()
    {
        return _playerState.isInfinityHeart;
    }

    public DateTime GetInfinityHeartTime()
    {
        return _playerState.infinityHeartTime;
    }

    /// <summary>
    /// Overwrites the end time with the one given, even if an existing end time is later, and does
    /// not save.
    /// </summary>
    public void SetInfinityHeart(DateTime time)
    {
        _playerState.isInfinityHeart = true;
        _playerState.infinityHeartTime = time;
    }

    /// <summary>
    /// Clears the infinite flag, then calls SetHeart with the unchanged counts to get a Save.
    /// </summary>
    public void InfinityTimeOver()
    {
        _playerState.isInfinityHeart = false;
        SetHeart(_playerState.Heart, _playerState.HeartPay);
    }

    public int CurrentHeart()
    {
        return _playerState.Heart + _playerState.HeartPay;
    }

    /// <summary>
    /// Spends paid hearts before free ones and does nothing at zero. When a spend leaves exactly 4
    /// hearts in total, the refill time is set 30 minutes ahead: 5 to 4 starts it, while 4 to 3
    /// leaves the running time alone.
    /// </summary>
    void UseHeart()
    {
        if (_playerState.Heart + _playerState.HeartPay > 0)
        {
            // 하트 하나 사용
            if (_playerState.HeartPay > 0)
                _playerState.HeartPay--;
            else
                _playerState.Heart--;

            if (_playerState.Heart + _playerState.HeartPay == 4)
                _playerState.HeartTime = DateTime.Now.AddMinutes(30.0f);

            Save();
        }
    }

    /// <summary>
    /// Overwrites both counts without any cap.
    /// </summary>
    public void SetHeart(int freeCount, int payCount)
    {
        _playerState.Heart = freeCount;
        _playerState.HeartPay = payCount;
        Save();
    }

    public void AddHeartFromTime(int count)
    {
        // Only the free count is capped, and paid hearts do not count toward the cap; with a cap
        // of 5, Heart 3 plus 4 gives 5.
        _playerState.Heart = Mathf.Min(Constants.MAX_HEART_COUNT, _playerState.Heart + count);
        Save();
    }

    public void SetHeartTime(DateTime time)
    {
        _playerState.HeartTime = time;
        Save();
    }

    public DateTime GetHeartTime()
    {
        return _playerState.HeartTime;
    }

    /// <summary>
    /// Sums every entry of the star list, including stages never cleared, which hold 0.
    /// </summary>
    public int CurrentStar()
    {
        int star = 0;
        for(int i = 0; i < _playerState.ClearStarList.Count; ++i)
        {
            star += _playerState.ClearStarList[i];
        }

        return star;
    }

    /// <summary>
    /// Not saved here; it reaches storage as CURRENT_STAGE on the next Save.
    /// </summary>
    public void SetCurrentStageIndex(int index)
    {
        _playerState.CurrentStage = index;
    }

    public int GetCurrentStageIndex()
    {
        return _playerState.CurrentStage;
    }

    /// <summary>
    /// stageIndex is one-based, so stage 1 updates list entry 0; an index above the list length
    /// returns early, and stageIndex must be at least 1.
    /// </summary>
    public void ClearStageInfo(int stageIndex, int starCount, int score = 0)
    {
        NLOG.Nlog("UserData", "ClearStageInfo", "stageIndex : " + stageIndex.ToString() + " starCount : " + starCount.ToString() + " score : " + score.ToString());
        if (_playerState.ClearStageList.Count < stageIndex)
            return;
        // A first clear raises the new-stage flag; a repeat clear with more stars than stored
        // raises the new-star flag with the old count. Example: the entry holds 2 and this clear
        // earned 3, so SetClearNewStar(true, 2) runs and the entry becomes Mathf.Max(2, 3) = 3. A
        // repeat with equal or fewer stars raises neither flag.
        if (_playerState.ClearStageList[stageIndex - 1] == false)
            SetClearNewStage(true);
        else if(starCount > _playerState.ClearStarList[stageIndex-1])
            SetClearNewStar(true, _playerState.ClearStarList[stageIndex-1]);
        
        // Stars and score only rise, via Mathf.Max, so a weaker replay cannot lower the record.
        _playerState.ClearStageList[stageIndex - 1] = true;
        _playerState.ClearStarList[stageIndex - 1] = Mathf.Max(_playerState.ClearStarList[stageIndex - 1], starCount);
        _playerState.ClearScoreList[stageIndex - 1] = Mathf.Max(_playerState.ClearScoreList[stageIndex - 1], score);

        // The stage upload runs unless _isLocalUser is set, and it runs before the local Save.
        if(!_isLocalUser)
            ServerDataManager.Get.UploadStage(stageIndex);

        // 하트 1개 증가
        if (!_playerState.isInfinityHeart && (_playerState.Heart + _playerState.HeartPay) < Constants.MAX_HEART_COUNT)
            _playerState.Heart++;
        // The heart added above is granted only outside infinite mode and while the total is below
        // MAX_HEART_COUNT.
        Save();
    }

    /// <summary>
    /// Sets LastStage to the index of the first uncleared stage, or to Count when all are cleared:
    /// true, true, false, true gives 2; four trues give 4. It starts from 0, so an empty list gives
    /// 0, and it saves.
    /// </summary>
    public void SetLastStageIndex()
    {
        _playerState.LastStage = 0;
        for(int i = 0; i < _playerState.ClearStageList.Count; ++i)
        {
            if(_playerState.ClearStageList[i] == false)
            {
                _playerState.LastStage = i;
                break;
            }

            if (i == _playerState.ClearStageList.Count - 1)
                _playerState.LastStage = _playerState.ClearStageList.Count;
        }
        Save();
    }

    /// <summary>
    /// Same scan without saving; with an empty list LastStage keeps its previous value. Load and
    /// GetPresentItem rely on it to refresh LastStage.
    /// </summary>
    public int GetLastStageIndex()
    {
        for (int i = 0; i < _playerState.ClearStageList.Count; ++i)
        {

            if (_playerState.ClearStageList[i] == false)
            {
                _playerState.LastStage = i;
                break;
            }

            if (i == _playerState.ClearStageList.Count - 1)
                _playerState.LastStage = _playerState.ClearStageList.Count;
        }
        return _playerState.LastStage;
    }

    /// <summary>
    /// Zero-based, unlike ClearStageInfo's one-based stageIndex.
    /// </summary>
    public int GetClearStageStar(int stageIndex)
    {
        return _playerState.ClearStarList[stageIndex];
    }

    /// <summary>
    /// Records which start items were picked; UseStartItem spends one of each flagged item, and the
    /// flags stay as set until the next call.
    /// </summary>
    public void SetPlayItem(bool plusBall, bool startBomb, bool guide)
    {
        isPlusBall = plusBall;
        isGuide = guide;
        isStartBomb = startBomb;
    }

    public bool IsUsedPlusBall()
    {
        return isPlusBall;
    }

    public bool IsUsedBomb()
    {
        return isStartBomb;
    }

    public bool IsUsedGuide()
    {
        return isGuide;
    }

    public int GetCountPlusBall()
    {
        return _playerState.PlusBall;
    }

    public int GetCountStartBomb()
    {
        return _playerState.StartBomb;
    }

    public int GetCountGuide()
    {
        return _playerState.Guide;
    }

    public int GetPlusBall5()
    {
        return _playerState.PlusBall_5;
    }

    public int GetRainbowBomb()
    {
        return _playerState.RainbowBomb;
    }

    public int GetWaterCannon()
    {
        return _playerState.WaterCannon;
    }

    public int GetColorBomb()
    {
        return _playerState.ColorBomb;
    }

    public bool UsePossiblePlusBall()
    {
        return _playerState.PlusBall > 0 ? true : false;
    }

    public bool UsePossibleStartBomb()
    {
        return _playerState.StartBomb > 0 ? true : false;
    }

    public bool UsePossibleGuide()
    {
        return _playerState.Guide > 0 ? true : false;
    }

    /// <summary>
    /// HEART counts as usable whenever infinite mode is on, whatever the count; types without a
    /// case, such as the UNLIMITE types, report false.
    /// </summary>
    public bool PossibleToUseItem(ITEM_TYPE type)
    {
        switch (type)
        {
            case ITEM_TYPE.HEART:
                {
                    if (_playerState.isInfinityHeart)
                        return true;

                    return (_playerState.Heart + _playerState.HeartPay) > 0 ? true : false;
                }
            case ITEM_TYPE.PLUS_BALL:
                return _playerState.PlusBall > 0 ? true : false;
            case ITEM_TYPE.START_BOMB:
                return _playerState.StartBomb > 0 ? true : false;
            case ITEM_TYPE.GUIDE:
                return _playerState.Guide > 0 ? true : false;
            case ITEM_TYPE.PLUS_BALL_5:
                return _playerState.PlusBall_5 > 0 ? true : false;
            case ITEM_TYPE.RAINBOW_BOMB:
                return _playerState.RainbowBomb > 0 ? true : false;
            case ITEM_TYPE.WATER_CANNON:
                return _playerState.WaterCannon > 0 ? true : false;
            case ITEM_TYPE.COLOR_BOMB:
                return _playerState.ColorBomb > 0 ? true : false;
        }

        return false;
    }

    /// <summary>
    /// Order: a heart first, skipped in infinite mode, then one of each flagged start item, then
    /// the ad play counter, the server upload and finally Save, so the upload comes before local
    /// storage is written.
    /// </summary>
    public void UseStartItem()
    {
        if (!_playerState.isInfinityHeart)
            UseHeart();               // 하트 소모

        // 아이템 소모
        if (isPlusBall)
            _playerState.PlusBall--;
        if (isStartBomb)
            _playerState.StartBomb--;
        if (isGuide)
            _playerState.Guide--;

        IncreaseAdPlayCount();

        ServerDataManager.Get.UploadStatus();

        // 저장
        Save();
    }

    /// <summary>
    /// HEART takes from the free count only, unlike UseHeart, which spends paid hearts first; types
    /// without a case change nothing but still upload and save.
    /// </summary>
    public void UseItem(ITEM_TYPE type)
    {
        switch (type)
        {
            case ITEM_TYPE.HEART:
                _playerState.Heart--;
                break;
            case ITEM_TYPE.PLUS_BALL:
                _playerState.PlusBall--;
                break;
            case ITEM_TYPE.START_BOMB:
                _playerState.StartBomb--;
                break;
            case ITEM_TYPE.GUIDE:
                _playerState.Guide--;
                break;
            case ITEM_TYPE.PLUS_BALL_5:
                _playerState.PlusBall_5--;
                break;
            case ITEM_TYPE.RAINBOW_BOMB:
                _playerState.RainbowBomb--;
                break;
            case ITEM_TYPE.WATER_CANNON:
                _playerState.WaterCannon--;
                break;
            case ITEM_TYPE.COLOR_BOMB:
                _playerState.ColorBomb--;
                break;
        }
        ServerDataManager.Get.UploadStatus();

        Save();
    }

    public void UsePlusBall()
    {
        _playerState.PlusBall--;
        ServerDataManager.Get.UploadStatus();
        Save();
    }

    /// <summary>
    /// HEART_X5 adds to paid hearts while HEART_DEFAULT adds to free hearts. The three unlimited
    /// types fill free hearts to MAX_HEART_COUNT and switch on infinite mode ending 3 hours, 24
    /// hours or 30 minutes from now, replacing any existing end time. Types without a case change
    /// nothing but still upload and save.
    /// </summary>
    public void AddItem(BUY_TYPE type)
    {
        switch (type)
        {
            case BUY_TYPE.HEART_X5:
                _playerState.HeartPay += 5;
                break;
            case BUY_TYPE.HEART_DEFAULT:
                _playerState.Heart += 5;
                break;
            case BUY_TYPE.UNLIMIT_3:
                _playerState.Heart = Constants.MAX_HEART_COUNT;
                _playerState.isInfinityHeart = true;
                _playerState.infinityHeartTime = DateTime.Now.AddHours(3.0f);
                break;
            case BUY_TYPE.UNLIMIT_24:
                _playerState.Heart = Constants.MAX_HEART_COUNT;
                _playerState.isInfinityHeart = true;
                _playerState.infinityHeartTime = DateTime.Now.AddHours(24f);
                break;
            case BUY_TYPE.HEART_EVENT_3:
                _playerState.Heart = Constants.MAX_HEART_COUNT;
                _playerState.isInfinityHeart = true;
                _playerState.infinityHeartTime = DateTime.Now.AddMinutes(30f);
                break;

            case BUY_TYPE.START_BUBBLE_X3:
                _playerState.PlusBall += 3;
                break;
            case BUY_TYPE.START_BUBBLE_X45:
                _playerState.PlusBall += 45;
                break;

            case BUY_TYPE.START_CHICK_X5:
                _playerState.StartBomb += 5;
                break;
            case BUY_TYPE.START_CHICK_X75:
                _playerState.StartBomb += 75;
                break;

            case BUY_TYPE.START_GUIDE_X3:
                _playerState.Guide += 3;
                break;
            case BUY_TYPE.START_GUIDE_X45:
                _playerState.Guide += 45;
                break;
            case BUY_TYPE.CONTINUE_X3:
                _playerState.PlusBall_5 += 3;
                break;
            case BUY_TYPE.CONTINUE_X45:
                _playerState.PlusBall_5 += 45;
                break;
            case BUY_TYPE.RAINBOW_BOMB_5:
                _playerState.RainbowBomb += 5;
                break;
            case BUY_TYPE.RAINBOW_BOMB_75:
                _playerState.RainbowBomb += 75;
                break;
            case BUY_TYPE.WATER_BOMB_3:
                _playerState.WaterCannon += 3;
                break;
            case BUY_TYPE.WATER_BOMB_45:
                _playerState.WaterCannon += 45;
                break;
            case BUY_TYPE.COLOR_BOMB_3:
                _playerState.ColorBomb += 3;
                break;
            case BUY_TYPE.COLOR_BOMB_45:
                _playerState.ColorBomb += 45;
                break;

              
                
        }
        ServerDataManager.Get.UploadStatus();
        Save();
    }

    /// <summary>
    /// The pack type only picks which counter grows, so START_BUBBLE_X3 with amount 10 adds 10 to
    /// PlusBall. The unlimited types ignore amount, and HEART_X5 and the larger pack types have no
    /// case here.
    /// </summary>
    public void AddItem(BUY_TYPE type, int amount)
    {
        switch (type)
        {
            case BUY_TYPE.HEART_DEFAULT:
                _playerState.Heart += amount;
                break;
            case BUY_TYPE.UNLIMIT_3:
                _playerState.Heart = Constants.MAX_HEART_COUNT;
                _playerState.isInfinityHeart = true;
                _playerState.infinityHeartTime = DateTime.Now.AddHours(3.0f);
                break;
            case BUY_TYPE.UNLIMIT_24:
                _playerState.Heart = Constants.MAX_HEART_COUNT;
                _playerState.isInfinityHeart = true;
                _playerState.infinityHeartTime = DateTime.Now.AddHours(24f);
                break;
            case BUY_TYPE.HEART_EVENT_3:
                _playerState.Heart = Constants.MAX_HEART_COUNT;
                _playerState.isInfinityHeart = true;
                _playerState.infinityHeartTime = DateTime.Now.AddMinutes(30f);
                break;

            case BUY_TYPE.START_BUBBLE_X3:
                _playerState.PlusBall += amount;
                break;
            case BUY_TYPE.START_CHICK_X5:
                _playerState.StartBomb += amount;
                break;
            case BUY_TYPE.START_GUIDE_X3:
                _playerState.Guide += amount;
                break;
            case BUY_TYPE.CONTINUE_X3:
                _playerState.PlusBall_5 += amount;
                break;
            case BUY_TYPE.RAINBOW_BOMB_5:
                _playerState.RainbowBomb += amount;
                break;
            case BUY_TYPE.WATER_BOMB_3:
                _playerState.WaterCannon += amount;
                break;
            case BUY_TYPE.COLOR_BOMB_3:
                _playerState.ColorBomb += amount;
                break;
        }
        ServerDataManager.Get.UploadStatus();
        Save();
    }

    /// <summary>
    /// Only saves; no item counts are changed.
    /// </summary>
    public void ClearItems()
    {
        Save();
    }

    public void ResetPresentsCount()
    {
        _playerState.PresentCount = 0;
        Save();
    }

    public int GetPresentCount()
    {
        return _playerState.PresentCount;
    }

    /// <summary>
    /// Same daily pattern as the ad counters: the first present after a reset stores today's date,
    /// and the count is capped at MAX_PRESENT_COUNT.
    /// </summary>
    public void AddPresentCount()
    {
        if (_playerState.PresentCount == 0)
            DefineManager.Instance().SetDefine(DefineType.PRESENTS_RESET_DATE, DateTime.Today.ToString());
        _playerState.PresentCount++;
        _playerState.PresentCount = Mathf.Min(_playerState.PresentCount, Constants.MAX_PRESENT_COUNT);
        Save();
    }

    /// <summary>
    /// The UNLIMITE types ignore amount and set infinite mode to end 15, 30 or 60 minutes from now
    /// through SetInfinityHeart, replacing any existing end time.
    /// </summary>
    public void AddReceiveItem(ITEM_TYPE type, int amount)
    {
        switch (type)
        {
            case ITEM_TYPE.HEART:
                _playerState.Heart += amount;
                break;
            case ITEM_TYPE.PLUS_BALL:
                _playerState.PlusBall += amount;
                break;
            case ITEM_TYPE.START_BOMB:
                _playerState.StartBomb += amount;
                break;
            case ITEM_TYPE.GUIDE:
                _playerState.Guide += amount;
                break;
            case ITEM_TYPE.PLUS_BALL_5:
                _playerState.PlusBall_5 += amount;
                break;
            case ITEM_TYPE.RAINBOW_BOMB:
                _playerState.RainbowBomb += amount;
                break;
            case ITEM_TYPE.WATER_CANNON:
                _playerState.WaterCannon += amount;
                break;
            case ITEM_TYPE.COLOR_BOMB:
                _playerState.ColorBomb += amount;
                break;
            case ITEM_TYPE.UNLIMITE_15:
                SetInfinityHeart(DateTime.Now.AddMinutes(15.0f));
                break;
            case ITEM_TYPE.UNLIMITE_30:
                SetInfinityHeart(DateTime.Now.AddMinutes(30.0f));
                break;
            case ITEM_TYPE.UNLIMITE_60:
                SetInfinityHeart(DateTime.Now.AddMinutes(60.0f));
                break;
        }

        ServerDataManager.Get.UploadStatus();
        Save();
    }

    /// <summary>
    /// Same daily rule as AddHeartAdCount: the date is stored on the first increment and the count
    /// caps at 5.
    /// </summary>
    public void AddPlusBallAdCount()
    {
        if (_playerState.PlusBallAdCount == 0)
            DefineManager.Instance().SetDefine(DefineType.PLUS_BALL_AD_RESET_DATE, DateTime.Today.ToString());

        _playerState.PlusBallAdCount = Mathf.Min(5, ++_playerState.PlusBallAdCount);
        Save();
    }

    public int GetPlusBallAdCount()
    {
        return _playerState.PlusBallAdCount;
    }

    public void AddStartBombAdCount()
    {
        if (_playerState.StartBombAdCount == 0)
            DefineManager.Instance().SetDefine(DefineType.START_BOMB_AD_RESET_DATE, DateTime.Today.ToString());

        _playerState.StartBombAdCount = Mathf.Min(5, ++_playerState.StartBombAdCount);
        Save();
    }

    public int GetStartBombAdCount()
    {
        return _playerState.StartBombAdCount;
    }

    public void AddGuideAdCount()
    {
        if (_playerState.GuideAdCount == 0)
            DefineManager.Instance().SetDefine(DefineType.GUIDE_AD_RESET_DATE, DateTime.Today.ToString());

        _playerState.GuideAdCount = Mathf.Min(5, ++_playerState.GuideAdCount);
        Save();
    }

    public int GetGuideAdCount()
    {
        return _playerState.GuideAdCount;
    }

    /// <summary>
    /// Marks the one-time color bomb bonus as given, stored as ADD_BONUS_COLORBOMB_ONE on Save, and
    /// adds one bomb without checking the flag first.
    /// </summary>
    public void AddBonusColorBomb()
    {
        _playerState.IsAddColorBomb = true;
        _playerState.ColorBomb++;
        ServerDataManager.Get.UploadStatus();
        Save();
    }

    /// <summary>
    /// Applies the same LastStage rules as Load but reads LastStage as it stands without rescanning
    /// the clear list, and does not save.
    /// </summary>
    public void InitCharacterList()
    {
        _playerState.CharacterList = new List<bool>();
        if (_playerState.LastStage < 5)
        {
            _playerState.CharacterList.Add(_playerState.TV_Item3);
            for (int i = 1; i < Constants.MAX_CHARACTER_COUNT; ++i)
                _playerState.CharacterList.Add(false);
        }
        else if (_playerState.LastStage < 15)
        {
            _playerState.CharacterList.Add(_playerState.TV_Item3);
            for (int i = 1; i < Constants.MAX_CHARACTER_COUNT; ++i)
                _playerState.CharacterList.Add(i == 1);
        }
        else
        {
            _playerState.CharacterList.Add(_playerState.TV_Item3);
            // LastStage 45 gives 45 / 15 + 1 = 4, so entries 1 to 4 open.
            int count = (_playerState.LastStage / 15) + 1;
            for (int i = 1; i < Constants.MAX_CHARACTER_COUNT; ++i)
                _playerState.CharacterList.Add(i <= count ? true : false);
        }
    }

    public List<bool> GetCharacter()
    {
        return _playerState.CharacterList;
    }

    public bool GetCharacter(int index)
    {
        return _playerState.CharacterList[index];
    }

    /// <summary>
    /// Counts true entries, including entry 0 when TV_Item3 is set.
    /// </summary>
    public int GetOpenCharacterCount()
    {
        int count = 0;
        for(int i = 0; i < _playerState.CharacterList.Count; ++i)
        {
            if (_playerState.CharacterList[i])
                count++;
        }
        return count;
    }

    /// <summary>
    /// index must lie inside CharacterList; the change is saved at once.
    /// </summary>
    public void OpenHiddenCharacter(int index)
    {
        _playerState.CharacterList[index] = true;
        Save();
    }

    /// <summary>
    /// Opening slot 1 also reports ACHIEVEMENTS_4, guarded by a PlayerPrefs key that is written
    /// only on success, as in SetClearNewStage.
    /// </summary>
    public void OpenSlot(int index)
    {
        _playerState.UnlockSlotList[index] = true;
        Save();

        if(index == 1)
        {
            if (!PlayerPrefs.HasKey(Constants.ACHIEVEMENTS_4))
            {
                if (Social.localUser.authenticated == true)
                {
                    Social.ReportProgress(Constants.ACHIEVEMENTS_4, 100.0, (bool success) =>
                    {
                        if (success == true)
                        {
                            PlayerPrefs.SetInt(Constants.ACHIEVEMENTS_4, 1);
                        }
                    });
                }
            }
        }
    }

    public bool GetUnlockSlot(int index)
    {
        return _playerState.UnlockSlotList[index];
    }

    public List<bool> GetUnlockSlotList()
    {
        return _playerState.UnlockSlotList;
    }

    /// <summary>
    /// Returns the star cost of the first locked slot. When every slot is open, the index stays 0
    /// and the cost of slot 0 is returned. OPEN_SLOT_STAR_COUNT needs at least as many entries as
    /// the slot list.
    /// </summary>
    public int GetUnlockSlotStarCount()
    {
        // Example: open, open, closed gives slotIndex 2 and returns OPEN_SLOT_STAR_COUNT[2].
        int slotIndex = 0;
        for(int i = 0; i < GetUnlockSlotList().Count; ++i)
        {
            if(GetUnlockSlot(i) == false)
            {
                slotIndex = i;
                break;
            }
        }
        return Constants.OPEN_SLOT_STAR_COUNT[slotIndex];
    }

    public int GetUsedCharacter(int index)
    {
        return _playerState.UsedCharacterList[index];
    }

    public List<int> GetUsedCharacterList()
    {
        return _playerState.UsedCharacterList;
    }

    /// <summary>
    /// index is a position in UsedCharacterList and must lie inside it; charIndex is stored as
    /// given and saved at once.
    /// </summary>
    public void SetUsedCharacter(int index, int charIndex)
    {
        _playerState.UsedCharacterList[index] = charIndex;
        Save();
    }

    /// <summary>
    /// Only 0 to 2 map to timers; any other index changes nothing but still saves.
    /// </summary>
    public void SetSlotTimer(int index, DateTime time)
    {
        if (index == 0)
            _playerState.SlotTimer1 = time;
        else if (index == 1)
            _playerState.SlotTimer2 = time;
        else if (index == 2)
            _playerState.SlotTimer3 = time;
        Save();
    }

    public DateTime GetSlotTimer(int index)
    {
        if (index == 0)
            return _playerState.SlotTimer1;
        else if (index == 1)
            return _playerState.SlotTimer2;
        else if (index == 2)
            return _playerState.SlotTimer3;

        // Indices other than 0 to 2 get the current time.
        return DateTime.Now;
    }

    /// <summary>
    /// Re-evaluates the reservation rule on every call with the same cutoff as Init; past the
    /// cutoff it also writes 1 to TV_DATE.
    /// </summary>
    public bool IsReservationDate()
    {
        if (DateTime.Now < DateTime.Parse("2018-02-01 00:00:00"))
            _playerState.IsReservationDate = int.Parse(DefineManager.Instance().GetDefine(DefineType.TV_DATE).ToString()) == 0 ? false : true;
        else
        {
            _playerState.IsReservationDate = true;
            DefineManager.Instance().SetDefine(DefineType.TV_DATE, 1);
        }

        return _playerState.IsReservationDate;
    }
    public bool IsTVItem1()
    {
        return _playerState.TV_Item1;
    }

    public bool IsTVItem2()
    {
        return _playerState.TV_Item2;
    }

    public bool IsTVItem3()
    {
        return _playerState.TV_Item3;
    }

    /// <summary>
    /// One-based: 1 to 3 set TV_Item1 to TV_Item3; any other value only saves.
    /// </summary>
    public void SetTvItem(int index)
    {
        if(index == 1)
            _playerState.TV_Item1 = true;
        else if(index == 2)
            _playerState.TV_Item2 = true;
        else if(index == 3)
            _playerState.TV_Item3 = true;
        
        Save();
    }
    /// <summary>
    /// Draws a random entry from the pool that Init built, over a prefix that widens with progress.
    /// Random.Range with int arguments excludes the upper bound, so 486 means indices 0 to 485.
    /// </summary>
    public PresentItemType GetPresentItem()
    {
        // The thresholds are compared with the first uncleared stage index. Of the 590 entries,
        // 486 covers every heart, start-item and PLUS_BALL_5 entry (476) plus the first 10 bomb
        // entries; 524 and 562 reach 48 and 86 bomb entries, and past ITEM_READY_STAGE_3 the whole
        // list is used.
        if (GetLastStageIndex() < Constants.ITEM_READY_STAGE_1)
        {
            // 1 stage
            return _presentItemType[UnityEngine.Random.Range(0, 486)];
        }
        else if (GetLastStageIndex() < Constants.ITEM_READY_STAGE_2)
        {
            // 2 stage
            return _presentItemType[UnityEngine.Random.Range(0, 524)];
        }
        else if (GetLastStageIndex() < Constants.ITEM_READY_STAGE_3)
        {
            // 3 stage
            return _presentItemType[UnityEngine.Random.Range(0, 562)];
        }
        return _presentItemType[UnityEngine.Random.Range(0, _presentItemType.Count)];
    }

    /// <summary>
    /// Sets the ceiling for the play counter; neither value is saved, so both start at 0 each run.
    /// </summary>
    public void SetAdViewCount(int count = 0)
    {
        _adViewCount = count;
    }

    public int GetAdViewCount()
    {
        return _adViewCount;
    }

    public int GetAdPlayCount()
    {
        return _adPlayCount;
    }

    public void IncreaseAdPlayCount()
    {
        // The play count never passes the view count: with 3 views and 3 plays, the pre-increment
        // gives 4 and Mathf.Min brings it back to 3; with no views it stays 0.
        _adPlayCount = Mathf.Min(_adViewCount, ++_adPlayCount);
    }

    public void ClearAdPlayCount()
    {
        _adPlayCount = 0;
    }

    void Update()
    {
        // Subtracting 1 instead of zeroing keeps the leftover fraction, so checks stay close to
        // once per second; a single frame of several seconds still triggers only one check.
        timer += Time.deltaTime;
        if(timer >= 1.0f)
        {
            timer -= 1.0f;
            CheckResetDate();
        }
    }

    /// <summary>
    /// For each daily counter, a stored reset date earlier than today zeroes the counter, removes
    /// the date and saves, and the next increment from zero stores a fresh date. A date from
    /// yesterday gives Days = 1 and a reset; today's date gives 0 and nothing happens.
    /// </summary>
    void CheckResetDate()
    {
        // heart count
        if(DefineManager.Instance().IsDefine(DefineType.HEART_AD_RESET_DATE))
        {
            DateTime date = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.HEART_AD_RESET_DATE).ToString());
            if ((DateTime.Today - date).Days > 0)
            {
                DefineManager.Instance().RemoveDefine(DefineType.HEART_AD_RESET_DATE);
                _playerState.heartAdCount = 0;
                // The heart shop is refreshed only if an instance currently exists.
                if (HeartShopController.GetInstance() != null)
                {
                    HeartShopController.GetInstance().UpdateHeartAdCount();
                    HeartShopController.GetInstance().RefreshTimer();
                }
                    
                Save();
            }
        }

        // The start-item counters follow the same rule without any UI refresh.
        if(DefineManager.Instance().IsDefine(DefineType.PLUS_BALL_AD_RESET_DATE))
        {
            DateTime date = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.PLUS_BALL_AD_RESET_DATE).ToString());
            if((DateTime.Today - date).Days > 0)
            {
                DefineManager.Instance().RemoveDefine(DefineType.PLUS_BALL_AD_RESET_DATE);
                _playerState.PlusBallAdCount = 0;
                Save();
            }
        }

        if(DefineManager.Instance().IsDefine(DefineType.START_BOMB_AD_RESET_DATE))
        {
            DateTime date = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.START_BOMB_AD_RESET_DATE).ToString());
            if (((DateTime.Today) - date).Days > 0)
            {

                DefineManager.Instance().RemoveDefine(DefineType.START_BOMB_AD_RESET_DATE);
                _playerState.StartBombAdCount = 0;
                Save();
            }
        }

        if(DefineManager.Instance().IsDefine(DefineType.GUIDE_AD_RESET_DATE))
        {
            DateTime date = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.GUIDE_AD_RESET_DATE).ToString());
            if (((DateTime.Today) - date).Days > 0)
            {
                DefineManager.Instance().RemoveDefine(DefineType.GUIDE_AD_RESET_DATE);
                _playerState.GuideAdCount = 0;
                Save();
            }
        }

        // Resetting presents also refreshes the present panel and the menu badge when those exist.
        if (DefineManager.Instance().IsDefine(DefineType.PRESENTS_RESET_DATE))
        {
            DateTime date = DateTime.Parse(DefineManager.Instance().GetDefine(DefineType.PRESENTS_RESET_DATE).ToString());
            if (((DateTime.Today) - date).Days > 0)
            {
                DefineManager.Instance().RemoveDefine(DefineType.PRESENTS_RESET_DATE);
                _playerState.PresentCount = 0;
                if (PresentPanelController.GetInstance() != null)
                {
                    PresentPanelController.GetInstance().UpdatePresentCount();
                    PresentPanelController.GetInstance().RefreshTimer();
                }
                if (MenuSceneController.Get != null)
                {
                    MenuSceneController.Get.RefreshAdNotiCount();
                }
                Save();
            }
        }
    }

    /// <summary>
    /// Marks the first index stages cleared with 3 stars and resets the rest to uncleared with 0
    /// stars; scores are left as they are, and LastStage is not recomputed. Characters follow
    /// index: entry 0 and entries up to index / 15 + 1 open, so index 20 opens entries 0 to 2. It
    /// then saves and uploads all stages.
    /// </summary>
    public void CheatClearStage(int index)
    {
        for(int i = 0; i < _playerState.ClearStageList.Count; ++i)
        {
            if(i < index)
            {
                _playerState.ClearStageList[i] = true;
                _playerState.ClearStarList[i] = 3;
            }
            else
            {
                _playerState.ClearStageList[i] = false;
                _playerState.ClearStarList[i] = 0;
            }
        }

        for(int i = 0; i < _playerState.CharacterList.Count; ++i)
        {
            if (i == 0)
                _playerState.CharacterList[i] = true;
            else if (i <= (index / 15) + 1)
                _playerState.CharacterList[i] = true;
            else
                _playerState.CharacterList[i] = false;
        }
        Save();

        ServerDataManager.Get.UploadStages();
    }
    /// <summary>
    /// Assigned only by the Get accessor.
    /// </summary>
    static UserData instance = null;
    // local data
    private bool _isLocalUser = false;

    /// <summary>
    /// Filled by Load from USER_ID or by SetUserId.
    /// </summary>
    private string _userId = "Null";

    /// <summary>
    /// Start-item choices set by SetPlayItem and read by UseStartItem and the IsUsed methods.
    /// </summary>
    private bool isPlusBall = false;
    private bool isGuide = false;
    private bool isStartBomb = false;

    /// <summary>
    /// Results of the latest stage clear and retry request, kept only in memory.
    /// </summary>
    private bool _isClearNewStage = false;
    private bool _isRetry = false;
    private int _retryStageIndex = 0;

    private bool _isClearNewStar = false;
    private int _prevStarCount = 0;

    public Sprite _tvImage = null;

    // player state save data
     public PlayerData _playerState = new PlayerData();

    /// <summary>
    /// Ad counters live only in memory and are never written by Save.
    /// </summary>
    private int _adViewCount = 0;
    private int _adPlayCount = 0;
    /// <summary>
    /// _stageDataList and _presentItemType are replaced by Init and _characterInfoList by
    /// InitCharacterInfo; these empty lists only apply before those run.
    /// </summary>
    List<StageData> _stageDataList = new List<StageData>();
    List<CharacterInfo> _characterInfoList = new List<CharacterInfo>();
    List<PresentItemType> _presentItemType = new List<PresentItemType>();
    /// <summary>
    /// Seconds gathered by Update toward the next CheckResetDate call.
    /// </summary>
    float timer = 0.0f;
}
