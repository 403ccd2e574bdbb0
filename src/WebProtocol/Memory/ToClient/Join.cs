/*
 * Response types that the web protocol manager fills from a reply's "data" object once the reply's
 * code is 0, each paired with the request of the same name. Join and Login store the returned api
 * key in the shared MemoryKPIManager and mark it authorized. HeartBeat, ApiKeyUpdate and
 * DataUpdate only replace the key. GetUserStage and GetUserStatus copy values into public fields
 * for the caller's delegate to read, and CoinCharge raises a flag. The Set* and Movie responses
 * read nothing, so their callers learn the outcome only from the code the manager sets.
 */
using MinimalJson;

namespace WebProtocol.Memory.ToClient
{
    public class Join : Response
    {
        public Join()
        {

        }

        /// <summary>
        /// Expects data shaped as {"detail":{"user":{"api_key":...}}}; the key is stored before the
        /// authorized flag is set.
        /// </summary>
        public override void ProcessResponse(JsonObject response)
        {
            string api_key = response["detail"]["user"]["api_key"].asString();

            MemoryKPIManager.GetSharedInstance().SetApiKey(api_key);
            MemoryKPIManager.GetSharedInstance().SetIsAuthorized(true);
        }
    }

    public class Login : Response
    {
        public Login()
        {

        }

        /// <summary>
        /// Same path and effect as Join, so a login reply also marks the shared manager authorized.
        /// </summary>
        public override void ProcessResponse(JsonObject response)
        {
            string api_key = response["detail"]["user"]["api_key"].asString();

            MemoryKPIManager.GetSharedInstance().SetApiKey(api_key);
            MemoryKPIManager.GetSharedInstance().SetIsAuthorized(true);
        }
    }

    public class HeartBeat : Response
    {
        public HeartBeat()
        {

        }

        /// <summary>
        /// Only the key is replaced; the authorized flag keeps whatever value it had.
        /// </summary>
        public override void ProcessResponse(JsonObject response)
        {
            string api_key = response["detail"]["user"]["api_key"].asString();

            MemoryKPIManager.GetSharedInstance().SetApiKey(api_key);
        }
    }

    public class ApiKeyUpdate : Response
    {
        public ApiKeyUpdate()
        {

        }

        /// <summary>
        /// Reads the same "detail"."user"."api_key" path as HeartBeat and likewise leaves the
        /// authorized flag alone.
        /// </summary>
        public override void ProcessResponse(JsonObject response)
        {
            string api_key = response["detail"]["user"]["api_key"].asString();

            MemoryKPIManager.GetSharedInstance().SetApiKey(api_key);
        }
    }

    public class DataUpdate : Response
    {
        public DataUpdate()
        {

        }

        /// <summary>
        /// Same key refresh as HeartBeat; nothing else in the reply is read.
        /// </summary>
        public override void ProcessResponse(JsonObject response)
        {
            string api_key = response["detail"]["user"]["api_key"].asString();
            MemoryKPIManager.GetSharedInstance().SetApiKey(api_key);
        }
    }

    public class SetUserStage : Response
    {
        public SetUserStage()
        {

        }

        /// <summary>
        /// Nothing in data is read; only the code assigned by the manager tells the caller the
        /// result.
        /// </summary>
        public override void ProcessResponse(JsonObject response)
        {
        }
    }

    public class SetUserStages : Response
    {
        public SetUserStages()
        {

        }

        /// <summary>
        /// Like SetUserStage, the reply body is ignored.
        /// </summary>
        public override void ProcessResponse(JsonObject response)
        {
        }
    }

    public class GetUserStage : Response
    {
        /// <summary>
        /// Filled by ProcessResponse; each call appends to the list without clearing it first.
        /// </summary>
        public System.Collections.Generic.List<MemoryKPIManager.UserStageData> userStageList = new System.Collections.Generic.List<MemoryKPIManager.UserStageData>();


        public GetUserStage()
        {

        }

        public override void ProcessResponse(JsonObject response)
        {
            // "detail" must be an array whose entries each carry stage, score, stars and clear.
            foreach (JsonObject stageObj in response["detail"].asArray())
            {
                MemoryKPIManager.UserStageData userStage = new MemoryKPIManager.UserStageData();
                userStage.stage = stageObj["stage"].asInt();
                userStage.score = stageObj["score"].asInt();
                userStage.stars = stageObj["stars"].asInt();
                userStage.clear = stageObj["clear"].asBool();


                userStageList.Add(userStage);
            }

            // Orders the list by stage number, ascending: stages 5, 2, 9 arrive and end up as 2,
            // 5, 9. List.Sort is not stable, so entries with the same stage may come out in either
            // order.
            userStageList.Sort(delegate (MemoryKPIManager.UserStageData a, MemoryKPIManager.UserStageData b)
            {
                return a.stage.CompareTo(b.stage);
            });

        }
    }

    public class SetUserStatus : Response
    {
        public SetUserStatus()
        {

        }

        public override void ProcessResponse(JsonObject response)
        {
        }
    }

    public class GetUserStatus : Response
    {
        /// <summary>
        /// Values copied from "detail"."items"; apart from heart, a key the reply leaves out keeps
        /// its field's default.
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
        /// -1 stays when the reply has no "characterSlotIndex".
        /// </summary>
        public int slot_1 = -1;
        public int slot_2 = -1;
        public int slot_3 = -1;


        public bool earlyHeart;
        public bool earlyItem;
        public bool earlyCat;
        public bool purchased;

        /// <summary>
        /// Read from the "addColorBomb" key.
        /// </summary>
        public bool isAddColorBomb;


        public GetUserStatus()
        {

        }

        public override void ProcessResponse(JsonObject response)
        {
            // heart is the only item read without a presence check, so the reply must carry it.
            heart = response["detail"]["items"]["heart"].asInt();

            if (response["detail"]["items"]["heart_free"] != null)
            {
                heart_free = response["detail"]["items"]["heart_free"].asInt();
            }

            if (response["detail"]["items"]["beginPlusShot"] != null)
            {
                beginPlusShot = response["detail"]["items"]["beginPlusShot"].asInt();
            }

            if (response["detail"]["items"]["beginBomb"] != null)
            {
                beginBomb = response["detail"]["items"]["beginBomb"].asInt();
            }

            if (response["detail"]["items"]["beginGuide"] != null)
            {
                beginGuide = response["detail"]["items"]["beginGuide"].asInt();
            }

            if (response["detail"]["items"]["rainbowBomb"] != null)
            {
                rainbowBomb = response["detail"]["items"]["rainbowBomb"].asInt();
            }

            if (response["detail"]["items"]["waterBomb"] != null)
            {
                waterBomb = response["detail"]["items"]["waterBomb"].asInt();
            }

            if (response["detail"]["items"]["samesameBomb"] != null)
            {
                samesameBomb = response["detail"]["items"]["samesameBomb"].asInt();
            }

            // Slots stay -1 unless the checked key is present. In that case the first three
            // entries of the "characterSlotIndex" array are read, and it needs at least three.
            if (response["detail"]["items"]["characterSlotIndex"] != null)
            {
                slot_1 = response["detail"]["items"]["characterSlotIndex"].asArray()[0].asInt();
                slot_2 = response["detail"]["items"]["characterSlotIndex"].asArray()[1].asInt();
                slot_3 = response["detail"]["items"]["characterSlotIndex"].asArray()[2].asInt();
            }

            if (response["detail"]["items"]["earlyHeart"] != null)
            {
                earlyHeart = response["detail"]["items"]["earlyHeart"].asBool();
            }

            if (response["detail"]["items"]["earlyItem"] != null)
            {
                earlyItem = response["detail"]["items"]["earlyItem"].asBool();
            }

            if (response["detail"]["items"]["earlyCat"] != null)
            {
                earlyCat = response["detail"]["items"]["earlyCat"].asBool();
            }

            if (response["detail"]["items"]["purchased"] != null)
            {
                purchased = response["detail"]["items"]["purchased"].asBool();
            }

            if (response["detail"]["items"]["addColorBomb"] != null)
            {
                isAddColorBomb = response["detail"]["items"]["addColorBomb"].asBool();
            }
        }
    }

    public class Movie : Response
    {
        public Movie()
        {

        }

        public override void ProcessResponse(JsonObject response)
        {
        }
    }

    public class CoinCharge : Response
    {
        /// <summary>
        /// Set only inside ProcessResponse, which the manager calls only when the reply code is 0,
        /// so true means the charge reply came back with code 0.
        /// </summary>
        public bool isVerify = false;

        public CoinCharge()
        {

        }

        public override void ProcessResponse(JsonObject response)
        {
            isVerify = true;
        }
    }

    /// <summary>
    /// Defines no ProcessResponse of its own, so a successful reply goes to the base Response
    /// handling.
    /// </summary>
    public class Banner : Response
    {
        public Banner()
        {

        }
    }
}
