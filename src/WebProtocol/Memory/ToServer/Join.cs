/*
 * Request types that each build the JSON body for one server call and name the Response type that
 * will parse its reply. Most read the game id, user id, environment and api key from the shared
 * MemoryKPIManager when GetRequestData runs, so the values current at send time are what go out.
 * Join and ApiKeyUpdate instead AES-encrypt their inner payload with the manager's key and a fresh
 * random hex string, which is sent as "iv", leaving only game_id in clear. Callers set the public
 * fields before handing an instance to the manager, which adds an "api" entry to whatever object
 * is returned.
 */
using UnityEngine;
using MinimalJson;

namespace WebProtocol.Memory.ToServer
{
    public class Join : Request
    {
        /// <summary>
        /// Sent as user_id; Join and Login take the user id from this field, while the other
        /// requests take it from the manager.
        /// </summary>
        public string userid = string.Empty;

        public Join()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/user/v1/join";
        }

        // request data
        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            // A new string for each call; it is passed to the encryptor and also sent in clear as
            // "iv".
            string randHexString = mkm.GetRandomHexString();

            JsonObject json = new JsonObject();
            json.add("user_id", userid);
            // The environment enum's name in lower case.
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            // 0 on an iPhone player, 1 on any other platform, the editor included.
            json.add("os", Application.platform == RuntimePlatform.IPhonePlayer ? 0 : 1);
            // The manager's country code index, sent as a number.
            json.add("lang", mkm.GetCountryCodeIndex());

            JsonObject outer = new JsonObject();
            outer.add("game_id", mkm.GetGameID());
            // The whole inner JSON text is encrypted, and the result is sent as "data" in place of
            // the plain fields.
            outer.add("data", Encoder.AES_encrypt(json.ToString(), mkm.GetAesKey(), randHexString));
            outer.add("iv", randHexString);

            return outer;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.Join();
        }
    }

    public class Login : Request
    {
        public string userid = string.Empty;

        public Login()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/user/v1/login";
        }

        /// <summary>
        /// Unlike Join, the body is plain JSON and carries the api key the manager holds at this
        /// point.
        /// </summary>
        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", userid);
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("api_key", mkm.GetApiKey());

            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.Login();
        }
    }

    public class HeartBeat : Request
    {
        public HeartBeat()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/user/v1/heart-beat";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            // From here on, requests take the user id from the manager instead of a field.
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("api_key", mkm.GetApiKey());

            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.HeartBeat();
        }
    }

    public class ApiKeyUpdate : Request
    {
        public ApiKeyUpdate()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/user/v1/key-update";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            // Same scheme as Join: a fresh random string serves as the IV and goes out as "iv"
            // next to the encrypted "data".
            string randHexString = mkm.GetRandomHexString();

            JsonObject json = new JsonObject();
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());

            Debug.Log(json.ToString());

            JsonObject outer = new JsonObject();
            outer.add("game_id", mkm.GetGameID());
            outer.add("data", Encoder.AES_encrypt(json.ToString(), mkm.GetAesKey(), randHexString));
            outer.add("iv", randHexString);

            return outer;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.ApiKeyUpdate();
        }
    }

    public class DataUpdate : Request
    {
        public DataUpdate()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/user/v1/data-update";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            // Plain JSON with the key, plus the same os and lang values Join encrypts.
            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", mkm.GetUserId());
            json.add("api_key", mkm.GetApiKey());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("os", Application.platform == RuntimePlatform.IPhonePlayer ? 0 : 1);
            json.add("lang", mkm.GetCountryCodeIndex());

            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.DataUpdate();
        }
    }

    public class SetUserStatus : Request
    {
        /// <summary>
        /// Mirrors the fields GetUserStatus reads back, plus lastStageIndex.
        /// </summary>
        public int heart;
        public int heart_free;

        public int beginPlusShot;
        public int beginBomb;
        public int beginGuide;

        public int rainbowBomb;
        public int waterBomb;
        public int samesameBomb;

        /// <summary>
        /// Sent only by this request; GetUserStatus has no matching field.
        /// </summary>
        public int lastStageIndex;
        /// <summary>
        /// -1 marks an empty slot, the same default GetUserStatus uses.
        /// </summary>
        public int slot_1 = -1;
        public int slot_2 = -1;
        public int slot_3 = -1;


        public bool earlyHeart;
        public bool earlyItem;
        public bool earlyCat;
        public bool purchased;

        public bool addColorBomb;

        public SetUserStatus()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/game/v1/set-user-status";
        }

        /// <summary>
        /// Item values are nested under "items", while identity and key sit at the top level of the
        /// returned object.
        /// </summary>
        public override JsonObject GetRequestData()
        {
            JsonObject inner = new JsonObject();
            inner.add("heart", heart);
            inner.add("heart_free", heart_free);

            inner.add("beginPlusShot", beginPlusShot);
            inner.add("beginBomb", beginBomb);
            inner.add("beginGuide", beginGuide);

            inner.add("rainbowBomb", rainbowBomb);
            inner.add("waterBomb", waterBomb);
            inner.add("samesameBomb", samesameBomb);

            inner.add("lastStageIndex", lastStageIndex);

            // Always three entries in slot order, the count GetUserStatus reads back.
            JsonArray slotArray = new JsonArray();
            slotArray.add(slot_1);
            slotArray.add(slot_2);
            slotArray.add(slot_3);
            inner.add("characterSlotIndex", slotArray);

            // Each of these four flags is added only when true, so false goes out as an absent
            // key; GetUserStatus leaves an absent flag false.
            if (earlyHeart)
            {
                inner.add("earlyHeart", earlyHeart);
            }

            if (earlyItem)
            {
                inner.add("earlyItem", earlyItem);
            }

            if (earlyCat)
            {
                inner.add("earlyCat", earlyCat);
            }

            if (purchased)
            {
                inner.add("purchased", purchased);
            }

            // Sent whether true or false.
            inner.add("addColorBomb", addColorBomb);

            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject outer = new JsonObject();
            outer.add("game_id", mkm.GetGameID());
            outer.add("user_id", mkm.GetUserId());
            outer.add("env", mkm.GetEnvironment().ToString().ToLower());
            outer.add("api_key", mkm.GetApiKey());
            outer.add("items", inner);

            return outer;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.SetUserStatus();
        }
    }

    public class GetUserStatus : Request
    {
        public GetUserStatus()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/game/v1/get-user-status";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("api_key", mkm.GetApiKey());

            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.GetUserStatus();
        }
    }

    public class SetUserStage : Request
    {
        public int stage;
        public bool clear;
        public int score;
        /// <summary>
        /// Starts at 1, so a caller who sets only stage, clear and score sends one star.
        /// </summary>
        public int stars = 1;

        public SetUserStage()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/game/v1/set-user-stage";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("api_key", mkm.GetApiKey());

            json.add("stage", stage);
            json.add("clear", clear);
            json.add("stars", stars);
            json.add("score", score);


            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.SetUserStage();
        }
    }

    public class SetUserStages : Request
    {
        public System.Collections.Generic.List<MemoryKPIManager.UserStageData> stageDataList = new System.Collections.Generic.List<MemoryKPIManager.UserStageData>();

        public SetUserStages()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/game/v1/set-user-stages";
        }

        public override JsonObject GetRequestData()
        {
            // One object per list entry, in list order; an empty list sends an empty "stages"
            // array.
            JsonArray stageArray = new JsonArray();
            for (int i = 0; i < stageDataList.Count; i++)
            {
                JsonObject stageObj = new JsonObject();
                stageObj.add("stage", stageDataList[i].stage);
                stageObj.add("clear", stageDataList[i].clear);
                stageObj.add("score", stageDataList[i].score);
                stageObj.add("stars", stageDataList[i].stars);
                stageArray.add(stageObj);
            }

            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("api_key", mkm.GetApiKey());

            json.add("stages", stageArray);


            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.SetUserStages();
        }
    }

    public class GetUserStage : Request
    {
        /// <summary>
        /// Sent unchanged as "from" and "to".
        /// </summary>
        public int fromIndex;
        public int toIndex;


        public GetUserStage()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/game/v1/get-user-stage";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("api_key", mkm.GetApiKey());

            json.add("from", fromIndex);
            json.add("to", toIndex);


            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.GetUserStage();
        }
    }

    public class Movie : Request
    {
        public string adName = string.Empty;
        public MemoryKPIManager.MOVIE_STATE state = MemoryKPIManager.MOVIE_STATE.WATCHING_FINISH;


        public Movie()
        {

        }

        public override string GetURL()
        {
            return "https://api.game-backend.example/ad/movie-kpi";
        }

        public override JsonObject GetRequestData()
        {
            // The label sent is the one at the enum's integer position, so the enum members have
            // to line up with this order; a value outside 0 to 5 throws IndexOutOfRangeException.
            string[] moviestate = { "play-button", "watching-start", "watching-finish", "watching-fail", "get-fail", "all-get-fail" };

            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            json.add("api_key", mkm.GetApiKey());
            json.add("gbn", moviestate[(int)state]);
            // ToLower is called on adName, so it must not be null; it starts as an empty string.
            json.add("ad_com", adName.ToLower());


            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.Movie();
        }
    }

    public class CoinCharge : Request
    {
        public string itemId = string.Empty;
        public string receipt = string.Empty;


        public CoinCharge()
        {

        }

        public override string GetURL()
        {
            return "https://billing.game-backend.example/v1/coin-charge";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            json.add("game_id", mkm.GetGameID());
            json.add("user_id", mkm.GetUserId());
            json.add("env", mkm.GetEnvironment().ToString().ToLower());
            // 0 on an iPhone player, 1 elsewhere, as in Join.
            json.add("os", Application.platform == RuntimePlatform.IPhonePlayer ? 0 : 1);
            json.add("api_key", mkm.GetApiKey());
            json.add("item_id", itemId);


            // On an iPhone player the receipt string goes out as "receipt"; on other platforms the
            // same string is sent as "token", with a fixed package name and itemId repeated as
            // "productId".
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                json.add("receipt", receipt);
            }
            else
            {
                json.add("packageName", "com.example.IGMNB");
                json.add("productId", itemId);
                json.add("token", receipt);
            }

            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.CoinCharge();
        }
    }

    public class Banner : Request
    {
        public Banner()
        {

        }

        public override string GetURL()
        {
            // A fixed static path; nothing read from the manager changes it.
            return "https://cs-static.game-backend.example/banner/jsons/production/product_6/lang_1/1.json";
        }

        public override JsonObject GetRequestData()
        {
            MemoryKPIManager mkm = MemoryKPIManager.GetSharedInstance();

            JsonObject json = new JsonObject();
            // Only game_id is sent, with no user id or key.
            json.add("game_id", mkm.GetGameID());

            return json;
        }

        public override Response GetResponseInstance()
        {
            return new WebProtocol.Memory.ToClient.Banner();
        }
    }
}
