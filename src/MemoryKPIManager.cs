using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
using WebProtocol;
using ToServer = WebProtocol.Memory.ToServer;

/// <summary>
/// The backend session behind WebProtocol.Memory: who this client is and the calls it makes. Each
/// call sends its request through a new WebProtocolManager to the request's own URL. The api key is
/// kept in PlayerPrefs, so a later run can log in with it.
/// </summary>
public class MemoryKPIManager
{
    public enum ENVIRONMENT
    {
        DEVELOPMENT,
        PRODUCTION,
    }

    /// <summary>
    /// The order indexes the state strings of ToServer.Movie.
    /// </summary>
    public enum MOVIE_STATE
    {
        PLAY_BUTTON,
        WATCHING_START,
        WATCHING_FINISH,
        WATCHING_FAIL,
        GET_FAIL,
        ALL_GET_FAIL,
    }

    public class UserStageData
    {
        public int stage;
        public bool clear;
        public int score;
        public int stars;
    }

    private const string _apiKeyPrefsKey = "MEMORY_API_KEY";

    private const int _gameId = 6;
    private const ENVIRONMENT _environment = ENVIRONMENT.PRODUCTION;
    private const string _aesKey = "YOUR_AES_KEY";

    private static MemoryKPIManager _sharedInstance;

    private string _userId = string.Empty;
    private bool _isAuthorized;

    public static MemoryKPIManager GetSharedInstance()
    {
        if (_sharedInstance == null)
        {
            _sharedInstance = new MemoryKPIManager();
        }

        return _sharedInstance;
    }

    public int GetGameID()
    {
        return _gameId;
    }

    public ENVIRONMENT GetEnvironment()
    {
        return _environment;
    }

    public int GetCountryCodeIndex()
    {
        return (int)SystemData.Get.GetLanguage();
    }

    public string GetUserId()
    {
        return _userId;
    }

    public string GetApiKey()
    {
        return PlayerPrefs.GetString(_apiKeyPrefsKey, string.Empty);
    }

    public void SetApiKey(string apiKey)
    {
        PlayerPrefs.SetString(_apiKeyPrefsKey, apiKey);
        PlayerPrefs.Save();
    }

    public bool GetIsAuthorized()
    {
        return _isAuthorized;
    }

    public void SetIsAuthorized(bool isAuthorized)
    {
        _isAuthorized = isAuthorized;
    }

    public string GetAesKey()
    {
        return _aesKey;
    }

    /// <summary>
    /// 16 hex digits of fresh randomness: the 16 bytes of an AES IV as Encoder reads the string.
    /// </summary>
    public string GetRandomHexString()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLower();
    }

    public void Join(string userId, WebProtocolManager.ResponseDelegate callback)
    {
        _userId = userId;

        ToServer.Join request = new ToServer.Join();
        request.userid = userId;
        Send(request, callback);
    }

    public void Login(string userId, WebProtocolManager.ResponseDelegate callback)
    {
        _userId = userId;

        ToServer.Login request = new ToServer.Login();
        request.userid = userId;
        Send(request, callback);
    }

    public void SetUserStatus(ToServer.SetUserStatus request, WebProtocolManager.ResponseDelegate callback)
    {
        Send(request, callback);
    }

    public void GetUserStatus(WebProtocolManager.ResponseDelegate callback)
    {
        Send(new ToServer.GetUserStatus(), callback);
    }

    public void SetUserStage(UserStageData stageData, WebProtocolManager.ResponseDelegate callback)
    {
        ToServer.SetUserStage request = new ToServer.SetUserStage();
        request.stage = stageData.stage;
        request.clear = stageData.clear;
        request.score = stageData.score;
        request.stars = stageData.stars;
        Send(request, callback);
    }

    public void SetUserStages(List<UserStageData> stageDataList, WebProtocolManager.ResponseDelegate callback)
    {
        ToServer.SetUserStages request = new ToServer.SetUserStages();
        request.stageDataList = stageDataList;
        Send(request, callback);
    }

    public void GetUserStage(int fromIndex, int toIndex, WebProtocolManager.ResponseDelegate callback)
    {
        ToServer.GetUserStage request = new ToServer.GetUserStage();
        request.fromIndex = fromIndex;
        request.toIndex = toIndex;
        Send(request, callback);
    }

    /// <summary>
    /// Reports an ad event; the reply is not used.
    /// </summary>
    public void Movie(string adName, MOVIE_STATE state)
    {
        ToServer.Movie request = new ToServer.Movie();
        request.adName = adName;
        request.state = state;
        Send(request, delegate (Response response) { });
    }

    /// <summary>
    /// Asks the billing server to verify a purchase. The callback gets a ToClient.CoinCharge whose
    /// code is 0 only when the receipt was accepted.
    /// </summary>
    public void CoinCharge(string itemId, string receipt, WebProtocolManager.ResponseDelegate callback)
    {
        ToServer.CoinCharge request = new ToServer.CoinCharge();
        request.itemId = itemId;
        request.receipt = receipt;
        Send(request, callback);
    }

    private void Send(Request request, WebProtocolManager.ResponseDelegate callback)
    {
        WebProtocolManager.Instance().SendRequest(request.GetURL(), request, callback);
    }
}
